using System.Net.Http;
using System.Web.Http;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Models.Shared;
using Newtonsoft.Json;

namespace BRARENEX.Workflow.Apis.Helper
{
    public static class HttpRequestMessageExtensions
    {
        public static HttpResponseMessage CreateNotFoundResponse(this HttpRequestMessage request,
            string errorCode)
        {
            return null;
        }

        public static HttpResponseMessage CreateInvalidAccessResponse(this HttpRequestMessage request)
        {
            return null;
        }

        /// <summary>
        /// Default argument values are compiled into each call site, so changing a default only
        /// reaches callers that are rebuilt afterwards.
        /// </summary>
        public static HttpResponseMessage CreateBadRequestResponse(this HttpRequestMessage request,
            string errorDetail = null,
            string errorCode = "10001030")
        {
            return null;
        }

        public static HttpResponseMessage CreateUnAuthResponse(this HttpRequestMessage request,
            StatusDto _status=null)
        {
            return null;
        }

        public static HttpResponseMessage CreateConflictResponse(this HttpRequestMessage request,
            string errorCode = "10001060")
        {
            return null;
        }

        /// <summary>
        /// errorDesc defaults to an empty string rather than null, while errorCode must always be
        /// supplied.
        /// </summary>
        public static HttpResponseMessage CreatePreConditionFailedResponse(this HttpRequestMessage request,
            string errorCode,string errorDesc="")
        {
            return null;
        }
    }
}
