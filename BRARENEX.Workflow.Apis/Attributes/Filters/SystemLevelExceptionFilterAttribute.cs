using System.Web.Http.Filters;
using BRARENEX.Workflow.Apis.Helper;
using BRARENEX.Workflow.Apis.Helper.Exceptions;

namespace BRARENEX.Workflow.Apis.Attributes.Filters
{
    /// <summary>
    /// Turns a SystemLevelException of a transaction into the error response its code stands for.
    /// </summary>
    public class SystemLevelExceptionFilterAttribute : ExceptionFilterAttribute
    {
        public override void OnException(HttpActionExecutedContext actionExecutedContext)
        {
            var exception = actionExecutedContext.Exception as SystemLevelException;
            if (exception == null)
            {
                return;
            }
            actionExecutedContext.Response = actionExecutedContext.Request.CreateExceptionResponse(exception);
        }
    }
}
