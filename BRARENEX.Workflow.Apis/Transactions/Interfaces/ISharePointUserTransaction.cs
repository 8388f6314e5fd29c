/*
 * Declares the paged SharePoint user listing for a site, driven by a SharePointUserSearchDto, and
 * reading and replacing a user's roles.
 */
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Models.SharePoint;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    public interface ISharePointUserTransaction
    {
        PagedResultDto<SharePointUserDto> GetSharePointUsers(int siteId, SharePointUserSearchDto searchDto);
        SharePointRoleListDto GetSharePointUserRoles(int siteId, int userId);
        /// <summary>
        /// Takes and answers the same SharePointRoleListDto type.
        /// </summary>
        SharePointRoleListDto UpdateSharePointUserRoles(int siteId, int userId, SharePointRoleListDto roleList);
    }
}
