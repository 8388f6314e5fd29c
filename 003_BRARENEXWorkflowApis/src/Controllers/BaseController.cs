using System.Web.Http;
using BRARENEX.Workflow.Apis.Models.Authentication;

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

        protected int ApiUserId
        {
            get { return CurrentPrincipal.UserId; }
        }
    }
}
