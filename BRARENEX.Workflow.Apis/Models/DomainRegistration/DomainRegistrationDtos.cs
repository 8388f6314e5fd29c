using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using ZARegistry.Dtos;

namespace BRARENEX.Workflow.Apis.Models.DomainRegistration
{
    /// <summary>
    /// A domain the panel registered or added for its owner (a user), under a registrant's TLD.
    /// </summary>
    public class RegisteredDomainDto : RegisterDomainDto
    {
        [Key]
        public int RegisteredDomainId { get; set; }
        public int OwnerId { get; set; }
        public int RegistrantId { get; set; }
        public int TldId { get; set; }
        public int AddedBy { get; set; }
        public DateTime AddedDate { get; set; }
        public DateTime? ExpiryDate { get; set; }
    }

    /// <summary>
    /// A domain registered elsewhere, with its contact handles by type (Registrant, Admin, Tech, Billing).
    /// </summary>
    public class AddRegisteredDomainDto : RegisteredDomainDto
    {
        public List<DomainContactTypeDto> Contacts { get; set; } = new List<DomainContactTypeDto>();
        public Dictionary<string, string> ContactDetails { get; set; } = new Dictionary<string, string>();
    }

    public class DomainContactTypeDto
    {
        public string ContactType { get; set; }
        public string Handle { get; set; }
    }

    public class RegisteredDomainSearchDto
    {
        public string SearchKeyword { get; set; }
        public int RegistrantId { get; set; }
        public int TldId { get; set; }
        public int PageNo { get; set; }
        public int PageSize { get; set; }
        public string OrderBy { get; set; }
        public string OrderDirection { get; set; }
    }

    /// <summary>
    /// The registry's data of a domain, with its sub-domains in the panel.
    /// </summary>
    public class DomainDetailDto : DomainInfoDto
    {
        public List<RegisteredDomainDto> RegisteredDomains { get; set; }
    }

    public class DomainChangePasswordDto
    {
        public int DomainRegistrationId { get; set; }
        [Required]
        public string Password { get; set; }
    }

    /// <summary>
    /// Type is the sub-domain type when the domain takes the nameservers of its parent.
    /// </summary>
    public class DomainNameServersDto : ZARegistry.Dtos.DomainNameServersDto
    {
        public int DomainRegistrationId { get; set; }
        public string Type { get; set; }
    }

    public class DomainLockStatusDto : DomainLockDto
    {
        public int DomainRegistrationId { get; set; }
    }

    public class DomainRenewDto : ZARegistry.Dtos.DomainRenewDto
    {
        public int DomainRegistrationId { get; set; }
    }

    /// <summary>
    /// A contact handle with its data; for a domain's contact role, the domain and the handle.
    /// </summary>
    public class DomainContactDto : ZARegistry.Dtos.DomainContactDto
    {
        public int DomainRegistrationId { get; set; }
        public string DomainName { get; set; }
        public int TldId { get; set; }
    }

    /// <summary>
    /// A registrant's contact handle under one of its TLDs; its data lives at the registry.
    /// </summary>
    public class RegistrantContactDto
    {
        public int Id { get; set; }
        public int RegistrantId { get; set; }
        public int TldId { get; set; }
        public string Handle { get; set; }
    }

    public class DomainContactSearchDto
    {
        public int TldId { get; set; }
        public string SearchKeyword { get; set; }
        public int PageNo { get; set; }
        public int PageSize { get; set; }
    }

    public class CopyContactDto
    {
        [Required]
        public string Handle { get; set; }
        public int ExistingTldId { get; set; }
        public int NewTldId { get; set; }
    }

    public class DomainRegistrantExistenceDto
    {
        public int RegistrantId { get; set; }
        public int TldId { get; set; }
    }

    public class DomainAuthInfoDto
    {
        [Required]
        public string AuthInfo { get; set; }
    }

    public class ConnectivityDto
    {
    }

    public class MigrateDomainRegistrationContactsDto
    {
        public int SourceTldId { get; set; }
        public int DestinationTldId { get; set; }
    }
}
