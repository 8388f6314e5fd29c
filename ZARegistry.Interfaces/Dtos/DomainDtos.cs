using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ZARegistry.Dtos
{
    // The requests and answers of IZARegistryClient. Their data comes with domain registration.

    public class RegisterDomainDto
    {
        [Required]
        public string DomainName { get; set; }
        public int Period { get; set; }
        /// <summary>
        /// The domain's password (EPP auth info) the registry keeps.
        /// </summary>
        public string Password { get; set; }
        public List<string> NameServers { get; set; }
        public string RegistrantHandle { get; set; }
        public string AdminHandle { get; set; }
        public string TechHandle { get; set; }
        public string BillingHandle { get; set; }
    }

    /// <summary>
    /// What the registry holds of a domain; Contacts only when asked for.
    /// </summary>
    public class DomainInfoDto : DomainContactsDto
    {
        public List<string> NameServers { get; set; }
        public bool IsLocked { get; set; }
        public DateTime? ExpiryDate { get; set; }
        public string AuthInfo { get; set; }
        public string TransferStatus { get; set; }
        public List<DomainContactDto> Contacts { get; set; }
    }

    /// <summary>
    /// The contact handles of a domain; a handle left null stays as it is.
    /// </summary>
    public class DomainContactsDto
    {
        public string DomainName { get; set; }
        public string RegistrantHandle { get; set; }
        public string AdminHandle { get; set; }
        public string TechHandle { get; set; }
        public string BillingHandle { get; set; }
    }

    public class DomainLockDto
    {
        public string DomainName { get; set; }
        public bool IsLocked { get; set; }
    }

    public class DomainRenewDto
    {
        public string DomainName { get; set; }
        [Range(1, 10)]
        public int Period { get; set; }
    }

    public class DomainNameServersDto
    {
        public string DomainName { get; set; }
        public List<string> NameServers { get; set; }
    }

    public class DomainTransferResultDto
    {
        public string DomainName { get; set; }
        public string TransferStatus { get; set; }
    }

    public class AuthInfoDto
    {
        public string DomainName { get; set; }
        public string AuthInfo { get; set; }
    }

    public class DomainContactDto
    {
        [Required]
        public string Handle { get; set; }
        public string Given { get; set; }
        public string Surname { get; set; }
        public string Organization { get; set; }
        public string Email { get; set; }
        public string Voice { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string PostalCode { get; set; }
        public string CountryCode { get; set; }
    }
}
