/*
 * Declares the SharePoint site contract: importing and adding sites, reading active sites and
 * sub-sites, paged listings of sites, sub-sites and roles, deletions, the hosting server, and site
 * users with their passwords and properties. It mixes DAL entities such as SharePointSite, Server
 * and SiteRole with API DTOs, so callers of the entity members work with the stored types
 * directly. The listings return a tuple of the rows and a Total count, and take skip with a page
 * size or take rather than a page number.
 */
using System.Collections.Generic;
using BRARENEX.DAL.Models;
using BRARENEX.Workflow.Apis.Models.ActiveDirectory;
using BRARENEX.Workflow.Apis.Models.SharePoint;
using BRARENEX.Workflow.Apis.Wrappers;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    public interface ISharePointSiteTransaction
    {
        SharePointSiteDto ImportSharePointSite(SharePointSiteDto input);
        /// <summary>
        /// Takes the entity and answers an int, while ImportSharePointSite takes a DTO and answers
        /// one.
        /// </summary>
        int AddSharePointSite(SharePointSite site);
        SharePointSite GetActiveSharePointSite(int sharePointSiteId);
        SharePointSite GetActiveSharePointSubSite(int sharePointSubSiteId);
        SharePointSite GetSharePointSite(int siteId);
        (IEnumerable<SharePointSite> Result, int Total) GetAllSharePointSite(int skip, int pageSize, int userId, string searchText, bool onlyPrimary, int organizationId, int sharePointSiteId, int status, string sort, string sortType);
        (IEnumerable<SharePointSite> Result, int Total) GetAllSharePointSubSites(int skip, int pageSize, int userId, string searchText, int organizationId, int parentSiteId);
        (IEnumerable<SiteRole> Result, int Total) GetSharePointSiteRoles(int siteId, int skip, int take);
        /// <summary>
        /// Here userId comes with the site to delete; in DeleteSharePointSiteUser userId is the
        /// user removed and deletedBy a second id.
        /// </summary>
        void DeleteSharePointSite(int sharePointSiteId, int userId);
        void DeleteSharePointSubSite(int sharePointSubSiteId, int userId);
        Server GetServer(int serverId);
        SharePointUserDto AddSharePointUser(SharePointUserDto input, int siteId, int createdBy);
        SharePointUserDto GetSharePointUserDetails(int sharePointUserId);
        ResponseDto DeleteSharePointSiteUser(int userId, int deletedBy);
        ResponseDto ChangeSharePointUserPassword(int siteId, int userId, SharePointUserChangePasswordDto passwordDto);
        UserGeneralProfileDto UpdateSharePointUserProperties(int siteId, int userId, SharePointGeneralProfileDto userProfileDto);
        UserGeneralProfileDto GetSharePointUserProperties(int siteId, int userId);
        /// <summary>
        /// Answers a plain list, not a tuple with a total.
        /// </summary>
        List<ActiveDirectoryObjectDto> GetExistingSharePointUsers(int siteId);
    }
}
