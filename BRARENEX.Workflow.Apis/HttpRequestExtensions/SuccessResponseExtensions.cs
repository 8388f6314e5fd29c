using System.Net;
using System.Net.Http;
using BRARENEX.Workflow.Apis.Models.Shared;

namespace BRARENEX.Workflow.Apis.HttpRequestExtensions
{
    public static class SuccessResponseExtensions
    {
        /// <summary>
        /// 200 with the content, or with a plain success status when there is none.
        /// </summary>
        public static HttpResponseMessage CreateSuccessResponse(this HttpRequestMessage request, object content = null)
        {
            return request.CreateResponse(HttpStatusCode.OK, content ?? new StatusDto { IsSuccess = true });
        }
    }
}
