/*
 * Guards every Web API call as a global authorization filter. An action or controller marked
 * AllowAnonymous passes untouched. Otherwise the Bearer token is looked up through the
 * ITokenTransaction of the request's dependency scope, and no user means an unauthorized answer. A
 * found user is stored in the request properties, becomes the principal, and is then checked for
 * an invoice in default, which gives 402 unless the action carries AllowDefaulter.
 * PermissionPrincipal turns role checks into permission checks, with administrators passing all of
 * them.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Principal;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using BRARENEX.Workflow.Apis.Helper;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Models.Authentication;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Models.User;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;

namespace BRARENEX.Workflow.Apis.Attributes.Filters
{
    /// <summary>
    /// Authenticates the call: the Bearer token of the Authorization header must name a user of the
    /// store. That user goes into the request's properties as the AuthenticatedUser, and is the
    /// host's current user (HttpContext.Current.User) where there is a host.
    /// </summary>
    public class ValidateRightsAttribute : AuthorizationFilterAttribute
    {
        public override void OnAuthorization(HttpActionContext actionContext)
        {
            if (actionContext.ActionDescriptor.GetCustomAttributes<AllowAnonymousAttribute>().Any()
                || actionContext.ControllerContext.ControllerDescriptor.GetCustomAttributes<AllowAnonymousAttribute>().Any())
            {
                return;
            }
            var request = actionContext.Request;
            var authorization = request.Headers.Authorization;
            // Resolved from the request's scope, which is the per-request child container, not
            // from the root.
            var tokens = (ITokenTransaction)request.GetDependencyScope().GetService(typeof(ITokenTransaction));
            // The scheme comparison is case-sensitive, so "bearer" or "Basic" is refused without
            // any token lookup.
            var user = authorization == null || authorization.Scheme != "Bearer"
                ? null
                : tokens.GetUserByToken(authorization.Parameter);
            if (user == null)
            {
                // Setting Response ends the pipeline here; the action never runs.
                actionContext.Response = request.CreateUnAuthResponse();
                return;
            }
            // CorrelationId is the current UTC tick count, and DeviceType is the User-Agent header
            // as text.
            request.Properties[AuthenticatedUser.PropertyKey] = new AuthenticatedUser
            {
                UserId = user.Id,
                UserName = user.UserName,
                CustomerId = user.CustomerId,
                IsAdmin = user.IsAdmin,
                DataSource = user.DataSource,
                DeviceType = request.Headers.UserAgent.ToString(),
                AccessToken = authorization.Parameter,
                CorrelationId = System.DateTime.UtcNow.Ticks
            };
            var principal = new PermissionPrincipal(user);
            actionContext.RequestContext.Principal = principal;
            // HttpContext.Current is null outside IIS hosting, as under self-hosting.
            if (HttpContext.Current != null)
            {
                HttpContext.Current.User = principal;
            }
            var invoices = (IInvoiceTransaction)request.GetDependencyScope().GetService(typeof(IInvoiceTransaction));
            // The principal is set before this check, so a 402 still leaves it in place;
            // AllowDefaulter is read on the action alone, not on the controller.
            if (!actionContext.ActionDescriptor.GetCustomAttributes<AllowDefaulterAttribute>().Any() && invoices.InDefault(user.Id))
            {
                actionContext.Response = request.CreateResponse(HttpStatusCode.PaymentRequired,
                    new StatusDto { ErrorCode = ErrorCodes.InvalidAccess, Message = "The account has an overdue invoice: pay it first." });
            }
        }
    }

    /// <summary>
    /// The caller as a principal: its roles are the permission names it holds; an administrator holds all.
    /// </summary>
    public class PermissionPrincipal : GenericPrincipal
    {
        private readonly bool _isAdmin;

        /// <summary>
        /// A null permission list gives no roles.
        /// </summary>
        public PermissionPrincipal(UserDto user)
            : base(new GenericIdentity(user.UserName), user.Permissions == null ? new string[0] : user.Permissions.ToArray())
        {
            _isAdmin = user.IsAdmin;
        }

        /// <summary>
        /// An administrator passes any role string, even an unknown one.
        /// </summary>
        public override bool IsInRole(string role)
        {
            return _isAdmin || base.IsInRole(role);
        }
    }
}
