using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace BRARENEX.Workflow.Apis.Models.Office365
{
    /// <summary>
    /// A tenant: a Partner Center customer the panel keeps. The store's record, a row of the list
    /// and the details; SubscriptionIds are the offers it is made with.
    /// </summary>
    public class O365OrganizationDto
    {
        public int Id { get; set; }
        public int O365OrganizationId
        {
            get { return Id; }
        }
        /// <summary>
        /// The tenant's name in its onmicrosoft.com domain.
        /// </summary>
        [Required, RegularExpression("^[a-z0-9]{3,27}$")]
        public string SystemName { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public List<string> SubscriptionIds { get; set; } = new List<string>();
        public int CustomerId { get; set; }
        public string Domain { get; set; }
        /// <summary>
        /// The tenant's id at Partner Center and in the online services.
        /// </summary>
        public string AzureDirectoryOrgId { get; set; }
        public string AzureTenantId
        {
            get { return AzureDirectoryOrgId; }
        }
        public bool CloudAgreementStatus { get; set; }
        public int NoOfAccounts { get; set; }
        public int AddedBy { get; set; }
        public DateTime AddedDate { get; set; }
        public int? ModifiedBy { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public bool Activated { get; set; }
        public bool IsArchived { get; set; }
        public bool IsDeleted { get; set; }
        public int ResourceId
        {
            get { return Id; }
        }
        public int DirectoryServerId { get; set; }
        public int InboundMailServerId { get; set; }
        public int? DirectoryResoureceId { get; set; }
        public int? ExchangeResoureceId { get; set; }
        public int? SkypeResoureceId { get; set; }
        public int? OneDriveResoureceId { get; set; }
        public int? SharePointResoureceId { get; set; }
        public string ExchangeCustomerLevel { get; set; }
        public string ExchangePartnerLevel { get; set; }
        public string SkypeCustomerLevel { get; set; }
        public string SkypePartnerLevel { get; set; }
        public string SharePointCustomerLevel { get; set; }
        public string SharePointPartnerLevel { get; set; }
        public string OneDriveCustomerLevel { get; set; }
        public string OneDrivePartnerLevel { get; set; }
    }

    public class GetO365OrgDetails
    {
        public O365OrganizationDto O365OrgDetails { get; set; }
    }

    public class O365OrganizationSearchDto
    {
        public int PageNumber { get; set; } = 1;
        public int PageSize { get; set; } = 10;
    }

    public class SubscriptionSearchDto : O365OrganizationSearchDto
    {
    }

    /// <summary>
    /// Moves a tenant and the named subscriptions of it to another customer.
    /// </summary>
    public class TransferO365Organization
    {
        [Range(1, int.MaxValue)]
        public int CustomerId { get; set; }
        [Required]
        public List<int> SubscriptionIds { get; set; }
    }

    /// <summary>
    /// A Partner Center subscription of a tenant to an offer (also the add-on search by O365SubscriptionId).
    /// </summary>
    public class SubscriptionDto
    {
        [Key]
        public int O365SubscriptionId { get; set; }
        public int O365OrganizationId { get; set; }
        /// <summary>
        /// The subscription's id at Partner Center.
        /// </summary>
        public string SubscriptionId { get; set; }
        [Required]
        public string OfferId { get; set; }
        [Range(1, 10000)]
        public int Quantity { get; set; }
        public string Status { get; set; }
        public string Domain { get; set; }
        public bool? RequiresCloudAgreement { get; set; }
        public bool IsRequiredToAgree { get; set; }
        public DateTime? ExpiryDate { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public int? ModifiedBy { get; set; }
    }

    public class SubscriptionListDto
    {
        [Range(1, int.MaxValue)]
        public int O365OrganizationId { get; set; }
        [Required]
        public List<SubscriptionDto> Subscriptions { get; set; }
    }

    /// <summary>
    /// A domain whose subscriptions need the Microsoft Cloud Agreement.
    /// </summary>
    public class Office365DomainDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// A user of a tenant; Password and ProvisionLicenses come only with the request.
    /// </summary>
    public class O365UserDto
    {
        public int Id { get; set; }
        [Range(1, int.MaxValue)]
        public int O365OrganizationId { get; set; }
        [Required, RegularExpression("^[A-Za-z0-9._-]+$")]
        public string UserName { get; set; }
        [Required]
        public string DisplayName { get; set; }
        [Required]
        public string Password { get; set; }
        [Required]
        public List<O365LicenseDto> ProvisionLicenses { get; set; }
        /// <summary>
        /// The user's sign-in name as the online services know it.
        /// </summary>
        public string UserPrincipalName { get; set; }
        public List<string> Licenses { get; set; } = new List<string>();
        public List<O365UserFileDto> Files { get; set; }
        public int ResourceId { get; set; }
    }

    public class O365UserFileDto
    {
        public object OriginalValue { get; set; }
    }

    /// <summary>
    /// A licence (an offer's SKU) given (Quantity above 0) or taken back (below 0).
    /// </summary>
    public class O365LicenseDto
    {
        [Required]
        public string SkuId { get; set; }
        public int Quantity { get; set; } = 1;
    }

    public class O365UpdateLicenseDto
    {
        [Required]
        public List<O365LicenseDto> ProvisionLicenses { get; set; }
    }

    public class O365UserSearchDto
    {
    }

    public class Office365UserPasswordDto
    {
        [Required]
        public string Password { get; set; }
        public bool Force { get; set; }
    }

    public class O365SharePointGetWebTemplateDto
    {
        [Range(1, int.MaxValue)]
        public int O365OrganizationId { get; set; }
        public int? LocaleId { get; set; }
    }

    public class O365UserDetailsResult
    {
        public O365UserDto O365UserDetails { get; set; }
    }

    /// <summary>
    /// The tenant for Exchange Online; null when there is none.
    /// </summary>
    public class O365OrganizationResultDto
    {
        public O365OrganizationDto OrganizationResultData { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// How many licences of its subscriptions the tenant has left.
    /// </summary>
    public class AzureConfigurationDto
    {
        public int AvailableLicenses { get; set; }
    }
}
