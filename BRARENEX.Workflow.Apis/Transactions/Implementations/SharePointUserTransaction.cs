/*
 * Lists a site's SharePoint users and reads or replaces their roles. It reuses FindUser,
 * CheckRoles and Identity from SharePointSiteTransaction, so the same rules hold as for the site
 * methods.
 */
using System.Collections.Generic;
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Models.SharePoint;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// The users of a SharePoint site and their site roles.
    /// </summary>
    public class SharePointUserTransaction : ISharePointUserTransaction
    {
        public PagedResultDto<SharePointUserDto> GetSharePointUsers(int siteId, SharePointUserSearchDto searchDto)
        {
            // The search term is matched against the user name or the display name; TotalCount
            // counts all matches before Page.
            var found = DataStore.Where<SharePointUserDto>(u => u.SiteId == siteId && (u.UserName.Matches(searchDto.SearchTerm) || u.DisplayName.Matches(searchDto.SearchTerm)));
            return new PagedResultDto<SharePointUserDto> { Items = found.SortBy(searchDto.SortColumn, searchDto.SortOrder).Page(searchDto.PageNo, searchDto.PageSize), TotalCount = found.Count };
        }

        public SharePointRoleListDto GetSharePointUserRoles(int siteId, int userId)
        {
            // A record with null roles reads as an empty list.
            return new SharePointRoleListDto { Roles = SharePointSiteTransaction.FindUser(siteId, userId).Roles ?? new List<string>() };
        }

        /// <summary>
        /// Gives the user exactly the roles of the list on the site.
        /// </summary>
        public SharePointRoleListDto UpdateSharePointUserRoles(int siteId, int userId, SharePointRoleListDto roleList)
        {
            var user = SharePointSiteTransaction.FindUser(siteId, userId);
            // The list replaces the user's roles entirely, and null clears them. An unknown role
            // throws before the server or the store changes.
            user.Roles = SharePointSiteTransaction.CheckRoles(roleList.Roles);
            ManagedServers.Run(ManagedServers.SharePoint, "Set-SPUser", new { Identity = SharePointSiteTransaction.Identity(user), user.Roles });
            DataStore.Update(user);
            return new SharePointRoleListDto { Roles = user.Roles };
        }
    }
}
