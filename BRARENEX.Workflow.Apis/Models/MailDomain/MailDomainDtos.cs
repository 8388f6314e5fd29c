using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace BRARENEX.Workflow.Apis.Models.MailDomain
{
    public class MailSearchDto
    {
        public string SearchTerm { get; set; }
        public int PageNo { get; set; }
        public int PageSize { get; set; }
        public string SortColumn { get; set; }
        public string SortOrder { get; set; }
    }

    public class MailDomainSearchDto : MailSearchDto
    {
        public int CustomerId { get; set; }
    }

    public class MailBoxSearchDto : MailSearchDto
    {
    }

    public class MailboxAliasSearchDto : MailSearchDto
    {
    }

    /// <summary>
    /// A mail domain of a customer (the caller's when none is given) on a mail server (the role's
    /// server when none is given).
    /// </summary>
    public class MailDomainDto
    {
        public int Id { get; set; }
        [Required, RegularExpression(@"^([A-Za-z0-9-]+\.)+[A-Za-z]{2,}$")]
        public string MailDomainName { get; set; }
        public int CustomerId { get; set; }
        public int ServerId { get; set; }
    }

    /// <summary>
    /// A domain that exists on the mail server already, taken into the panel with its mailboxes.
    /// </summary>
    public class ImportMailDomainDto : MailDomainDto
    {
    }

    public class TransferMailDomainDto
    {
        [Range(1, int.MaxValue)]
        public int CustomerId { get; set; }
    }

    /// <summary>
    /// A mailbox: its name is the local part of its address at the domain.
    /// </summary>
    public class MailBoxDto
    {
        public int Id { get; set; }
        public int MailDomainId { get; set; }
        [Required, RegularExpression(@"^[A-Za-z0-9][A-Za-z0-9._-]*$")]
        public string MailBoxName { get; set; }
        public string EmailAddress { get; set; }
        public string DisplayName { get; set; }
        [Range(0, 1048576)]
        public int QuotaMB { get; set; }
        [Required, MinLength(8)]
        public string Password { get; set; }
    }

    public class UpdateMailBoxDto
    {
        public int MailBoxId { get; set; }
        public string DisplayName { get; set; }
        [Range(0, 1048576)]
        public int QuotaMB { get; set; }
        [MinLength(8)]
        public string Password { get; set; }
    }

    public class MailboxAliasDto
    {
        [Required, EmailAddress]
        public string EmailAddress { get; set; }
    }

    /// <summary>
    /// A list of the mail server; its address is its name at the domain, its members addresses.
    /// </summary>
    public class DistributionListDto
    {
        [Required, RegularExpression(@"^[A-Za-z0-9][A-Za-z0-9._-]*$")]
        public string DistributionListName { get; set; }
        public string Description { get; set; }
        public List<string> Members { get; set; }
    }

    public class InputMailServerSettingsDto
    {
        /// <summary>
        /// Limits the counts to the domain of that name.
        /// </summary>
        public string MailDomainName { get; set; }
    }

    public class MailServerInfoDto
    {
        public int ServerId { get; set; }
        public string Name { get; set; }
        public string HostName { get; set; }
        public int MailDomainCount { get; set; }
        public int MailboxCount { get; set; }
        public int DistributionListCount { get; set; }
    }
}
