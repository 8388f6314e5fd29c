using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using BRARENEX.Common.Helpers;
using BRARENEX.Workflow.Apis.Models.Organization;

namespace BRARENEX.Workflow.Apis.Models.Exchange
{
    public class ExgMailboxDatabaseSearchDto : OrganizationExistingRecipientsDto
    {
    }

    public class OrganizationSyncSearchDto : OrganizationExistingRecipientsDto
    {
    }

    public class ExgUpdateMailboxDatabaseDto
    {
        [Required]
        public string MailboxDatabaseName { get; set; }
        public string ProhibitSendReceiveQuota { get; set; }
        public bool IsExcludedFromProvisioning { get; set; }
    }

    public class ExgAddMailboxDatabaseDto : ExgUpdateMailboxDatabaseDto
    {
        public string EdbFilePath { get; set; }
        public string LogFolderPath { get; set; }
    }

    /// <summary>
    /// A mailbox database of an Exchange server role and the users it is the default or the
    /// archive database of.
    /// </summary>
    public class ExgMailboxDatabaseDto : ExgAddMailboxDatabaseDto
    {
        public int Id { get; set; }
        public int ServerRoleId { get; set; }
        public List<int> UserIds { get; set; } = new List<int>();
        public List<int> ArchiveUserIds { get; set; } = new List<int>();
    }

    /// <summary>
    /// The names of the databases to be the user's default and archive databases.
    /// </summary>
    public class AssignExgMailboxDatabasesDto
    {
        [Required]
        public List<string> AssignExgMailboxDatabases { get; set; }
        public List<string> AssignExgArchiveMailboxDatabases { get; set; }
    }

    public class AssignExgMailboxResultDto
    {
        public ResponseCodes ErrorCode { get; set; }
        public string Message { get; set; }
    }

    public class AssignExgMailboxResultDtos
    {
        public AssignExgMailboxResultDto assign2DefaultResult { get; set; }
        public AssignExgMailboxResultDto assign2ArchiveResult { get; set; }
    }

    public class UpdateExchangePfMailboxDto
    {
        [Required]
        public string PfMailboxName { get; set; }
        public string ProhibitSendReceiveQuota { get; set; }
        public bool IsExcludedFromServingHierarchy { get; set; }
    }

    public class ExchangePfMailboxDto : UpdateExchangePfMailboxDto
    {
        public string MailboxDatabaseName { get; set; }
    }

    /// <summary>
    /// A public-folder mailbox of an Exchange server role and the users it is given to.
    /// </summary>
    public class ExgPfMailboxDto : ExchangePfMailboxDto
    {
        public int Id { get; set; }
        public int ServerRoleId { get; set; }
        public List<int> UserIds { get; set; } = new List<int>();
    }

    /// <summary>
    /// The public-folder mailboxes the user is to have.
    /// </summary>
    public class AssignExchangePfMailboxDto
    {
        public int UserId { get; set; }
        public List<string> PfMailboxNames { get; set; }
    }

    public class ActiveSyncPolicyDto
    {
        [Required]
        public string Name { get; set; }
        public bool DevicePasswordEnabled { get; set; }
        public int? MinDevicePasswordLength { get; set; }
        public bool AllowNonProvisionableDevices { get; set; }
        public bool IsDefault { get; set; }
    }

    public class DefaultASyncPolicyDto
    {
        [Required]
        public string Name { get; set; }
    }

    /// <summary>
    /// Outlook Anywhere of a client access server.
    /// </summary>
    public class OutlookAnywhrDto
    {
        public string Server { get; set; }
        public string HostName { get; set; }
        public string ExternalClientAuthenticationMethod { get; set; }
        public bool SSLOffloading { get; set; }
    }

    public class ExgUpdateOrganizationADSyncDto
    {
        public string MailboxDatabaseName { get; set; }
        public bool IsResourceSync { get; set; }
        public bool IsADSync { get; set; }
    }

    /// <summary>
    /// An Exchange organization's mailbox database and whether its resources and its directory
    /// users are synchronized.
    /// </summary>
    public class ExgOrganizationSyncDto : ExgUpdateOrganizationADSyncDto
    {
        public int Id { get; set; }
        public int OrganizationId { get; set; }
        public string SystemName { get; set; }
        public string OrganizationName { get; set; }
    }
}
