using System.Net.Http;
using System.Web;

namespace BRARENEX.Workflow.Apis.Services
{
    public static class RequestExtensions
    {
        /// <summary>
        /// The caller's address as the host reports it; empty when there is no host (in memory).
        /// </summary>
        public static string GetClientIp(this HttpRequestMessage request)
        {
            object context;
            return request.Properties.TryGetValue("MS_HttpContext", out context) && context is HttpContextWrapper
                ? ((HttpContextWrapper)context).Request.UserHostAddress
                : "";
        }
    }
}
