using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using BRARENEX.Workflow.Apis.Models.ActiveDirectory;
using BRARENEX.Workflow.Apis.Models.Organization;

namespace BRARENEX.Workflow.Apis.Models.SharePoint
{
    /// <summary>
    /// A new SharePoint organization: a site collection of its own.
    /// </summary>
    public class SharePointOrganizationDto
    {
        [Required]
        [RegularExpression("^[A-Za-z0-9][A-Za-z0-9-]{1,63}$")]
        public string SystemName { get; set; }
        public string OrganizationName { get; set; }
        public int CustomerId { get; set; }
        public int? ConditionalApiUserId { get; set; }
    }

    /// <summary>
    /// A SharePoint site; on import, one that exists on the SharePoint server, of the organization
    /// SystemName names; else a site collection of the organization, named SystemName.
    /// </summary>
    public class SharePointSiteDto
    {
        public int Id { get; set; }
        [Required]
        public string SystemName { get; set; }
        [Required]
        public string Url { get; set; }
        public int CustomerId { get; set; }
        public int OrganizationId { get; set; }
        public int ServerId { get; set; }
        public int ParentSiteId { get; set; }
        public string ActionStatus { get; set; }
        public int StatusId { get; set; }
    }

    public class SharePointSubSiteDto
    {
        [Required]
        [RegularExpression("^[A-Za-z0-9][A-Za-z0-9-]{0,63}$")]
        public string Name { get; set; }
        public int OrganizationId { get; set; }
    }

    public class SharePointSiteSearchDto
    {
        public int OrganizationId { get; set; }
        public int UserId { get; set; }
        public int SharePointSiteId { get; set; }
        public int Status { get; set; }
        public string SearchText { get; set; }
        [Range(0, int.MaxValue)]
        public int Skip { get; set; }
        [Range(0, int.MaxValue)]
        public int PageNumber { get; set; }
        [Range(0, int.MaxValue)]
        public int PageSize { get; set; }
        public string SortColumn { get; set; }
        public string SortDirection { get; set; }
    }

    /// <summary>
    /// A site role definition (permission level) on the SharePoint server.
    /// </summary>
    public class SiteRole
    {
        public string RoleName { get; set; }
        public string RoleDefinition { get; set; }
    }

    /// <summary>
    /// A site collection's usage as last collected from its server.
    /// </summary>
    public class SharePointSiteStats
    {
        public string Url { get; set; }
        public string ServerName { get; set; }
        public int UsersCount { get; set; }
        public int SubSitesCount { get; set; }
        public DateTime CollectedDate { get; set; }
        public bool IsRecentStats { get; set; }
    }

    /// <summary>
    /// A directory user of the site's organization on a site with its roles. The input of a new
    /// one: an existing account (ActiveDirectoryObjectId) or a new one (UserName, Password).
    /// </summary>
    public class SharePointUserDto
    {
        public int Id { get; set; }
        public int SiteId { get; set; }
        public int ActiveDirectoryObjectId { get; set; }
        public string UserName { get; set; }
        public string DisplayName { get; set; }
        public string Password { get; set; }
        public List<string> Roles { get; set; }
        public int CreatedBy { get; set; }
    }

    public class SharePointUserSearchDto : OrganizationExistingRecipientsDto
    {
    }

    public class SharePointRoleListDto
    {
        public List<string> Roles { get; set; }
    }

    public class SharePointUserChangePasswordDto
    {
        public string Password { get; set; }
    }

    /// <summary>
    /// The general profile of a site user's directory account.
    /// </summary>
    public class SharePointGeneralProfileDto : UserGeneralProfileDto
    {
    }
}
