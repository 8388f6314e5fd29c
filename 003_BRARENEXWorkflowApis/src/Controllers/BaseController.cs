using System;
using System.Net.Http;
using System.Web.Http;
using BRARENEX.Workflow.Apis.Helper;
using BRARENEX.Workflow.Apis.HttpRequestExtensions;
using BRARENEX.Workflow.Apis.Models.Authentication;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Utilities;

namespace BRARENEX.Workflow.Apis.Controllers
{
    /// <summary>
    /// The base of the panel's controllers: the caller that ValidateRights authenticated.
    /// </summary>
    public abstract class BaseController : ApiController
    {
        /// <summary>
        /// The authenticated caller; null on actions that skip ValidateRights.
        /// </summary>
        protected AuthenticatedUser CurrentPrincipal
        {
            get
            {
                object user;
                return Request.Properties.TryGetValue(AuthenticatedUser.PropertyKey, out user) ? (AuthenticatedUser)user : null;
            }
        }

        protected AuthenticatedUser ApiUserInformation
        {
            get { return CurrentPrincipal; }
        }

        protected int ApiUserId
        {
            get { return CurrentPrincipal.UserId; }
        }

        protected AuthenticatedUser Identity
        {
            get { return CurrentPrincipal; }
        }

        /// <summary>
        /// The caller's own customer account, which owns the organizations it made.
        /// </summary>
        protected int OrganizationId
        {
            get { return CurrentPrincipal.CustomerId; }
        }

        /// <summary>
        /// The user whose own resources of the artifact bound what the caller hands out to userId:
        /// 0 (none) for an administrator, else the caller.
        /// </summary>
        protected int GetDelegationRecord(int userId, ArtifactEnum artifact)
        {
            return CurrentPrincipal.ConditionalApiUserId ?? 0;
        }

        protected HttpResponseMessage GetExceptionResponse(Exception exp)
        {
            return Request.CreateExceptionResponse(exp);
        }

        protected HttpResponseMessage ModelResult(object model)
        {
            return Request.CreateSuccessResponse(model);
        }

        protected HttpResponseMessage Unauthorized(string message, int code)
        {
            return Request.CreateUnAuthResponse(new StatusDto { ErrorCode = code.ToString(), Message = message });
        }

        protected HttpResponseMessage Error(string message, int code)
        {
            return Request.CreateBadRequestResponse(message, code.ToString());
        }
    }
}
