using System.Linq;
using System.Net.Http;
using System.Security.Principal;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using BRARENEX.Workflow.Apis.Helper;
using BRARENEX.Workflow.Apis.Models.Authentication;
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
            var tokens = (ITokenTransaction)request.GetDependencyScope().GetService(typeof(ITokenTransaction));
            var user = authorization == null || authorization.Scheme != "Bearer"
                ? null
                : tokens.GetUserByToken(authorization.Parameter);
            if (user == null)
            {
                actionContext.Response = request.CreateUnAuthResponse();
                return;
            }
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
            if (HttpContext.Current != null)
            {
                HttpContext.Current.User = new GenericPrincipal(new GenericIdentity(user.UserName), new string[0]);
            }
        }
    }
}
