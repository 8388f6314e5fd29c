using System.Web.Http.Filters;
using BRARENEX.Workflow.Apis.Helper;
using BRARENEX.Workflow.Apis.Helper.Enums;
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
            var request = actionExecutedContext.Request;
            if (exception.ErrorCode == ErrorCodes.NotFound)
            {
                actionExecutedContext.Response = request.CreateNotFoundResponse(exception.ErrorCode);
            }
            else if (exception.ErrorCode == ErrorCodes.AlreadyExist)
            {
                actionExecutedContext.Response = request.CreateConflictResponse(exception.ErrorCode);
            }
            else if (exception.ErrorCode == ErrorCodes.InvalidAccess)
            {
                actionExecutedContext.Response = request.CreateInvalidAccessResponse();
            }
            else if (exception.ErrorCode == ErrorCodes.PreconditionFailed)
            {
                actionExecutedContext.Response = request.CreatePreConditionFailedResponse(exception.ErrorCode, exception.Message);
            }
            else
            {
                actionExecutedContext.Response = request.CreateBadRequestResponse(exception.Message, exception.ErrorCode);
            }
        }
    }
}
