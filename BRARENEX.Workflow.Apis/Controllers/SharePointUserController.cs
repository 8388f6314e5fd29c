/*
 * Exposes HTTP endpoints under the sharepoint prefix for managing the users of one SharePoint
 * site: creating, listing, reading, deleting, changing roles, passwords and general-profile
 * properties, and listing existing users. Each action hands its work to an injected transaction
 * service and wraps the returned object with ModelResult. The create, delete and change-password
 * actions first run a shared gate: they load the site, its organization and its server, and if
 * IsOwner is false for the organization's owner and the caller's OrganizationId, they fetch that
 * owner's server resources report. Those callers need a matching non-sync role in the report, and
 * creation also needs a free user slot.
 */
using BRARENEX.Common.Constants;
using BRARENEX.Common.Enums.Services;
using BRARENEX.Common.Helpers;
using BRARENEX.Workflow.Apis.Attributes.Filters;
using BRARENEX.Workflow.Apis.Models.ServerResourcesReport;
using BRARENEX.Workflow.Apis.Models.SharePoint;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Web.Http;

namespace BRARENEX.Workflow.Apis.Controllers
{
    /// <summary>
    /// ValidateRights is placed on the class, so it runs for every action below; the per-action
    /// role checks are added on top of it.
    /// </summary>
    [RoutePrefix("sharepoint")]
    [ValidateRights]
    public class SharePointUserController : BaseController
    {
        /// <summary>
        /// Transaction services supplied through the constructor and only read afterwards; the
        /// controller keeps no other state between requests.
        /// </summary>
        private readonly IUserPermissionsTransaction _userPermTransaction;
        private readonly ISharePointUserTransaction _sharePointUserTransaction;
        private readonly IOrganizationTransaction _organizationTransaction;
        private readonly ISharePointSiteTransaction _sharePointSiteTransaction;
        private readonly IServersTransaction _serversTransaction;
        private readonly IServerResourcesReportTransaction _serverResourceTransaction;

        
        /// <summary>
        /// The parameter order differs from the field order, so each argument is assigned to its
        /// field by name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SharePointUserController(ISharePointUserTransaction sharePointUserTransaction,
            IUserPermissionsTransaction userPermTransaction,
            IOrganizationTransaction organizationTransaction,
            ISharePointSiteTransaction sharePointSiteTransaction, 
            IServerResourcesReportTransaction serverResourceTransaction,
            IServersTransaction serversTransaction
            
            )
        {
            _userPermTransaction = userPermTransaction;
            _sharePointUserTransaction = sharePointUserTransaction;
            _organizationTransaction = organizationTransaction;
            _sharePointSiteTransaction = sharePointSiteTransaction;
            _serverResourceTransaction=serverResourceTransaction;
            _serversTransaction=serversTransaction;
        }

        #region Public HTTP end points

        /// <summary>
        /// Add SharePoint User
        /// </summary>

        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        [Route("sites/{siteId:int:min(1)}/users")]
        [ValidateModel]
        [Audit("SharePointUser", "AddSharePointUser", "siteId", "input.DisplayName")]
        public HttpResponseMessage AddSharePointUser(int siteId,SharePointUserDto input)
        {
            // The site is loaded first because its OrganizationId and ServerId drive every later
            // lookup; the server is fetched here even for owners, though only the gate below uses
            // it.
            var site = _sharePointSiteTransaction.GetSharePointSite(siteId);
            var organization = _organizationTransaction.GetOrganization(site.OrganizationId);
            var server = _sharePointSiteTransaction.GetServer(site.ServerId);
            // When IsOwner returns true, the role and quota checks are skipped entirely and the
            // user is created directly.
            if (!_userPermTransaction.IsOwner(organization.OwnerId, this.OrganizationId))
            {

                // The report is keyed by the server's HcuserName, the organization owner's id and
                // the site's server id, so it describes that owner's resources on this particular
                // server.
                ServerResourcesReportSearchResultDto serverResourcesReport =
                   _serverResourceTransaction.GetServerResourcesReport(server.HcuserName,
                       organization.OwnerId,
                       site.ServerId);

                // A missing create-user role or one flagged IsSyncRole both give the same
                // Unauthorized response with the ServerResourceReportStatus.Unauthorized code.
                RolesListDto createRole = serverResourcesReport.Roles.FirstOrDefault(role => role.RoleName == ServerResourceReportRolesHelper.CreateUserRoleName);
                if (createRole == null || createRole.IsSyncRole)
                {
                    return Unauthorized(Messages.YouAreNotAuthorizedToUseThisEndpoint, (int) ServerResourceReportStatus.Unauthorized);
                }

                // First throws if no resource shares the role's ServerRoleId, so the report is
                // expected to hold a resource for every role it lists.
                ServerResourceDto resource = serverResourcesReport.Resources.First(r => r.ServerRoleId == createRole.ServerRoleId);
                int allowedCount = resource.UserAllowedCount;
                int usedCount = resource.UserUsedCount;
                // For example, allowed 5 and used 5 returns the allocation error, while used 4
                // lets creation proceed; an allowed count of 0 blocks every creation.
                if (usedCount >= allowedCount)
                {
                    return Error("You Have Not Enough Allocated Slot To Create SharePoint Users .", (int)ServerResourceReportStatus.ResourceAllocationIssue);
                }
            }
               
            // The acting user's id is recorded as the creator of the new SharePoint user.
            var createdBy = Identity.UserId;
            var spUser = _sharePointSiteTransaction.AddSharePointUser(input, siteId, createdBy);
            return ModelResult(spUser);
        }

        /// <summary>
        /// Get SharePoint User
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpGet]
        [Route("sites/{siteId:int:min(1)}/users/{sharePointUserId:int:min(1)}", Name = "GetSharePointUserDetails")]
        public HttpResponseMessage GetSharePointUserDetails(int sharePointUserId,int siteId=0)
        {
            // The user is looked up by its own id alone; the siteId route value is not passed to
            // the transaction.
            var user = _sharePointSiteTransaction.GetSharePointUserDetails(sharePointUserId);
            return ModelResult(user);
        }


        /// <summary>
        /// Get Users
        /// </summary>
        /// <param name="siteId">Site Id.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpGet]
        [Route("sites/{siteId:int:min(1)}/users")]
        [ValidateModel]
        public HttpResponseMessage GetSharePointUsers(int siteId,[FromUri]SharePointUserSearchDto searchDto)
        {
            // Search criteria are bound from the query string through FromUri and checked by
            // ValidateModel before the transaction filters the site's users.
            var users = _sharePointUserTransaction.GetSharePointUsers(siteId,searchDto);
            return ModelResult(users);
        }


        /// <summary>
        /// Delete SharePoint User
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpDelete]
        [Route("sites/{siteId:int:min(1)}/users/{userId:int:min(1)}", Name = "DeleteSharePointSiteUser")]
        [Audit("SharePointUser", "DeleteSharePointSiteUser", "siteId", "")]
        public HttpResponseMessage DeleteSharePointSiteUser(int siteId,int userId)
        {
            // Runs the same owner gate as creation, but fetches the server only inside the
            // non-owner branch and applies no slot limit.
            var site = _sharePointSiteTransaction.GetSharePointSite(siteId);
            var organization = _organizationTransaction.GetOrganization(site.OrganizationId);

            if (!_userPermTransaction.IsOwner(organization.OwnerId, this.OrganizationId))
            {
                var server = _sharePointSiteTransaction.GetServer(site.ServerId);
                ServerResourcesReportSearchResultDto serverResourcesReport =
                       _serverResourceTransaction.GetServerResourcesReport(server.HcuserName,
                           organization.OwnerId,
                           site.ServerId);

                // Callers who do not own the organization need a non-sync delete-user role in the
                // report, otherwise Unauthorized is returned.
                RolesListDto deleteRole = serverResourcesReport.Roles.FirstOrDefault(role => role.RoleName == ServerResourceReportRolesHelper.DeleteUserRoleName);
                if (deleteRole == null || deleteRole.IsSyncRole)
                {
                    return Unauthorized(Messages.YouAreNotAuthorizedToUseThisEndpoint, (int)ServerResourceReportStatus.Unauthorized);
                }
            }
            // Deletion is keyed by the user id and the acting user's id; the site id only feeds
            // the permission gate and the audit entry.
            var response = _sharePointSiteTransaction.DeleteSharePointSiteUser(userId, this.Identity.UserId);

            return ModelResult(response);
        }


        /// <summary>
        /// Get SharePoint User Roles
        /// </summary>
        /// <param name="userId">User Id.</param>
        /// <param name="siteId">Site Id.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpGet]
        [Route("sites/{siteId:int:min(1)}/users/{userId:int:min(1)}/roles", Name = "GetSharePointUserRoles")]
        public HttpResponseMessage GetSharePointUserRoles(int siteId, int userId)
        {
            // The roles are read for the given user within the given site.
            var roleListDto = _sharePointUserTransaction.GetSharePointUserRoles(siteId,userId);
            return ModelResult(roleListDto);
        }


        /// <summary>
        /// Update SharePointUser Roles
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        [Route("sites/{siteId:int:min(1)}/users/{userId:int:min(1)}/roles", Name = "UpdateSharePointUserRoles")]
        [Audit("SharePointUser", "UpdateSharePointUserRoles", "siteId", "")]
        public HttpResponseMessage UpdateSharePointUserRoles(int siteId,int userId, SharePointRoleListDto roleList)
        {
            // The role list is passed straight to the transaction; this action has no owner or
            // report-role gate of its own.
            var response =_sharePointUserTransaction.UpdateSharePointUserRoles(siteId,userId,roleList);
            return ModelResult(response);
        }


        /// <summary>
        /// Change SharePoint user's password.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPut]
        [Route("sites/{siteId:int:min(1)}/users/{userId:int:min(1)}/change-password", Name = "ChangeSharePointUserPassword")]
        [Audit("SharePointUser", "ChangeSharePointUserPassword", "siteId", "")]
        public HttpResponseMessage ChangeSharePointUserPassword(int siteId, int userId, SharePointUserChangePasswordDto passwordDto)
        {
            // Same owner gate as deletion, checking for the change-password role instead.
            var site = _sharePointSiteTransaction.GetSharePointSite(siteId);
            var organization = _organizationTransaction.GetOrganization(site.OrganizationId);

            if (!_userPermTransaction.IsOwner(organization.OwnerId, this.OrganizationId))
            {
                var server = _sharePointSiteTransaction.GetServer(site.ServerId);

                ServerResourcesReportSearchResultDto serverResourcesReport =
                       _serverResourceTransaction.GetServerResourcesReport(server.HcuserName,
                           organization.OwnerId,
                           site.ServerId);

                // A missing change-password role or one flagged IsSyncRole rejects callers who do
                // not own the organization.
                RolesListDto changePasswordRole = serverResourcesReport.Roles.FirstOrDefault(role => role.RoleName == ServerResourceReportRolesHelper.ChangePasswordUserRoleName);
                if (changePasswordRole == null || changePasswordRole.IsSyncRole)
                {
                    return Unauthorized(Messages.YouAreNotAuthorizedToUseThisEndpoint, (int)ServerResourceReportStatus.Unauthorized);
                }
            }

            // The password change takes the site id, the user id and the submitted password data.
            var response= _sharePointSiteTransaction.ChangeSharePointUserPassword(siteId, userId, passwordDto);
            return ModelResult(response);
        }


        /// <summary>
        /// Update SharePoint user's properties under general profile tab.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPut]
        [Route("sites/{siteId:int:min(1)}/users/{userId:int:min(1)}/general-profile", Name = "UpdateSharePointUserProperties")]
        [Audit("SharePointUser", "UpdateSharePointUserProperties", "siteId", "")]
        public HttpResponseMessage UpdateSharePointUserProperties(int siteId, int userId, SharePointGeneralProfileDto userProfileDto)
        {
            // The general-profile update goes straight to the transaction, with no ValidateModel
            // attribute and no owner gate here.
            var  response= _sharePointSiteTransaction.UpdateSharePointUserProperties(siteId, userId, userProfileDto);
            return ModelResult(response);
        }



        /// <summary>
        /// Get SharePoint user's properties under general profile tab.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpGet]
        [Route("sites/{siteId:int:min(1)}/users/{userId:int:min(1)}/general-profile", Name = "GetSharePointUserProperties")]
        public HttpResponseMessage GetSharePointUserProperties(int siteId, int userId)
        {
            // Reads the same general-profile properties that the PUT on this route updates.
            var userProfile = _sharePointSiteTransaction.GetSharePointUserProperties(siteId, userId);
            return ModelResult(userProfile);
        }

        /// <summary>
        /// Get Existing SharePoint users.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpGet]
        [Route("sites/{siteId:int:min(1)}/users/existing", Name = "GetExistingSharePointUsers")]
        public HttpResponseMessage GetExistingSharePointUsers(int siteId)
        {
            // Returns the existing users for the site through the site transaction rather than the
            // user transaction.
            var users = _sharePointSiteTransaction.GetExistingSharePointUsers(siteId );
            return ModelResult(users);
        }
        
        #endregion
    }
}
