/*
 * Adds to the base controller the caller facts that the billing actions read, each taken from
 * CurrentPrincipal on every access. It also adds helpers for responses and logging. MyContext
 * bundles those facts with the stored user's record.
 */
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using BRARENEX.Common.Logging;
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Models.Common;
using BRARENEX.Workflow.Apis.Models.User;

namespace BRARENEX.Workflow.Apis.Controllers
{
    /// <summary>
    /// The caller as the billing controllers read it.
    /// </summary>
    public abstract partial class BaseController
    {
        /// <summary>
        /// The caller's id, or null for an administrator (who sees everyone's records).
        /// </summary>
        protected int? ConditionalApiUserId
        {
            get { return CurrentPrincipal.ConditionalApiUserId; }
        }

        /// <summary>
        /// The caller's level: 1 administrator, 3 customer.
        /// </summary>
        protected int LevelCode
        {
            get { return CurrentPrincipal.ApiRoleId; }
        }

        protected int OwnerId
        {
            get { return CurrentPrincipal.OwnerId; }
        }

        protected string CurrentlyLoggedInUserName
        {
            get { return CurrentPrincipal.UserName; }
        }

        protected int CurrentlyLoggedInUserApiId
        {
            get { return CurrentPrincipal.UserId; }
        }

        protected MyContext MyContext
        {
            get
            {
                // Each read of MyContext looks the user up again and builds a new object. Address,
                // city, state, mobile and zip are not filled. HcVendorId carries the level code.
                var user = DataStore.Find<UserDto>(ApiUserId);
                return new MyContext
                {
                    ConditionalApiUserId = ConditionalApiUserId,
                    HcOrgId = user.CustomerId,
                    HcVendorId = LevelCode,
                    HcUserFirstName = user.UserName,
                    HcUserCountryName = user.Country,
                    HcUserEmail = user.Email
                };
            }
        }

        protected HttpResponseMessage ResolveAuthorizationAndAllowedData(object data)
        {
            // Answers 200 OK with the data exactly as passed.
            return Request.CreateResponse(HttpStatusCode.OK, data);
        }

        protected string GetVendorTypeName(int levelCode)
        {
            // Only 1 maps to "administrator"; 3 and every other value give "customer".
            return levelCode == 1 ? "administrator" : "customer";
        }

        protected void LogForbiddenResponse(string reason)
        {
            Logger.Info("Forbidden: " + reason);
        }

        protected string methodStartingText([CallerMemberName] string method = null)
        {
            // CallerMemberName fills in the calling member's name, and GetType gives the runtime
            // controller rather than BaseController. A call from GetInvoices in InvoicesController
            // therefore yields "InvoicesController.GetInvoices starting".
            return GetType().Name + "." + method + " starting";
        }
    }
}
