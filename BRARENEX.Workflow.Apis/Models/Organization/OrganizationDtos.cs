using System;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace BRARENEX.Workflow.Apis.Models.Organization
{
    /// <summary>
    /// A tenant organization and the services it has: its directory OU, Exchange organization,
    /// SharePoint site collection and Skype SIP domain. The input of a new Exchange organization.
    /// </summary>
    public class OrganizationDto
    {
        public int Id { get; set; }
        [Required]
        [RegularExpression("^[A-Za-z0-9][A-Za-z0-9-]{1,63}$")]
        public string SystemName { get; set; }
        public string OrganizationName { get; set; }
        public int CustomerId { get; set; }
        /// <summary>
        /// The customer account that owns it.
        /// </summary>
        [JsonIgnore]
        public int OwnerId
        {
            get { return CustomerId; }
        }
        /// <summary>
        /// The user who created it; null for an administrator's or an imported organization.
        /// </summary>
        public int? ConditionalApiUserId { get; set; }
        public bool IsActiveDirectory { get; set; }
        public bool IsExchange { get; set; }
        public bool IsSharePoint { get; set; }
        public bool IsSkype { get; set; }
        public bool IsImported { get; set; }
        public string SystemDomain { get; set; }
        public string SharePointUrl { get; set; }
        public string SipDomain { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime? LastSyncDate { get; set; }
        /// <summary>
        /// The id under the name the distribution lists use.
        /// </summary>
        [JsonIgnore]
        public int OrganizationId
        {
            get { return Id; }
        }
    }

    public class OrganizationSearchDto
    {
        public string SearchTerm { get; set; }
        /// <summary>
        /// ActiveDirectory, Exchange, SharePoint or Skype: only organizations with that service.
        /// </summary>
        public string Type { get; set; }
        [Range(0, int.MaxValue)]
        public int PageNo { get; set; }
        [Range(0, int.MaxValue)]
        public int PageSize { get; set; }
        public string SortColumn { get; set; }
        public string SortOrder { get; set; }
        /// <summary>
        /// The caller's own customer's organizations only, also for an administrator.
        /// </summary>
        public bool IsOrganizationView { get; set; }
    }

    /// <summary>
    /// An organization that already exists on the managed servers, to be taken into the panel.
    /// </summary>
    public class ImportOrganizationDto
    {
        [Required]
        public string SystemName { get; set; }
        public int CustomerId { get; set; }
    }

    public class SkypeOrganizationDto
    {
        [Required]
        [RegularExpression("^[A-Za-z0-9][A-Za-z0-9-]{1,63}$")]
        public string SystemName { get; set; }
        public string OrganizationName { get; set; }
        [Required]
        public string SipDomain { get; set; }
        public int CustomerId { get; set; }
        public int? ConditionalApiUserId { get; set; }
    }

    /// <summary>
    /// A SIP domain that exists on the Skype server, to be taken into the organization named here.
    /// </summary>
    public class ImportSkypeOrganizationDto
    {
        [Required]
        public string OrganizationName { get; set; }
        [Required]
        public string SipDomain { get; set; }
        public int CustomerId { get; set; }
    }

    /// <summary>
    /// A customer's defaults for the general profile of new directory users.
    /// </summary>
    public class ProfileDefaultDto
    {
        public int Id { get; set; }
        public int CustomerId { get; set; }
        public string Company { get; set; }
        public string Department { get; set; }
        public string Office { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
    }

    public class OrganizationExistingRecipientsDto
    {
        public string SearchTerm { get; set; }
        public int PageNo { get; set; }
        public int PageSize { get; set; }
        public string SortColumn { get; set; }
        public string SortOrder { get; set; }
    }

    public class OrganizationAdUsersSearchDto : OrganizationExistingRecipientsDto
    {
        public string PrimarySmtpAddress { get; set; }
    }

    /// <summary>
    /// A UPN suffix of an organization's users.
    /// </summary>
    public class OrganizationSuffixDto
    {
        public int Id { get; set; }
        public int OrganizationId { get; set; }
        public string Suffix { get; set; }
    }

    /// <summary>
    /// The search of an organization's UPN suffixes; Suffix is the one to add, SuffixId the one to delete.
    /// </summary>
    public class OrganizationSuffixSearchDto
    {
        public string SearchTerm { get; set; }
        [Range(0, int.MaxValue)]
        public int PageNumber { get; set; }
        [Range(0, int.MaxValue)]
        public int PageSize { get; set; }
        public string SortField { get; set; }
        public string SortOrder { get; set; }
        public int SuffixId { get; set; }
        [RegularExpression(@"^[A-Za-z0-9-]+(\.[A-Za-z0-9-]+)+$")]
        public string Suffix { get; set; }
    }
}
