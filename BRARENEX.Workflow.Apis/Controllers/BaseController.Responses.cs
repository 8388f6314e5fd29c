using System.Net;
using System.Net.Http;

namespace BRARENEX.Workflow.Apis.Controllers
{
    /// <summary>
    /// Answers as HttpResponseMessage, so that an action can choose between them with ?:.
    /// </summary>
    public abstract partial class BaseController
    {
        protected new HttpResponseMessage Ok()
        {
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        protected new HttpResponseMessage Ok<T>(T content)
        {
            return Request.CreateResponse(HttpStatusCode.OK, content);
        }

        protected HttpResponseMessage CreateErrorResponse(HttpStatusCode statusCode, string message)
        {
            return Request.CreateErrorResponse(statusCode, message);
        }
    }
}
