using System;
using System.Net;
using System.Net.Http;
using BRARENEX.Common.ActionResultTransformer;
using BRARENEX.Workflow.Apis.Common;

namespace BRARENEX.Workflow.Apis.Controllers
{
    /// <summary>
    /// Requests that a validator checks first: an invalid one answers 400 with what it found,
    /// a valid one runs the action.
    /// </summary>
    public abstract partial class BaseController
    {
        protected HttpResponseMessage ProcessGetRequest(Func<HttpResponseMessage> action, ValidationResult validation)
        {
            return validation.IsValid() ? action() : Request.CreateErrorResponse(HttpStatusCode.BadRequest, validation);
        }

        protected HttpResponseMessage ProcessPostRequest(Func<HttpResponseMessage> action, ValidationResult validation)
        {
            return ProcessGetRequest(action, validation);
        }

        protected HttpResponseMessage ProcessPutRequest(Func<HttpResponseMessage> action, ValidationResult validation)
        {
            return ProcessGetRequest(action, validation);
        }

        protected HttpResponseMessage ProcessDeleteRequest(Func<HttpResponseMessage> action, ValidationResult validation)
        {
            return ProcessGetRequest(action, validation);
        }

        /// <summary>
        /// 200 for a change that succeeded; else its refusal's status and message.
        /// </summary>
        protected HttpResponseMessage StatusResponse(OperationStatus status)
        {
            return status.Success ? Request.CreateResponse(HttpStatusCode.OK) : Request.CreateErrorResponse(status.StatusCode, status.Message);
        }
    }
}
