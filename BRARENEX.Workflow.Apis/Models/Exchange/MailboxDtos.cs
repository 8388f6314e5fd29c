using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using BRARENEX.Workflow.Apis.Models.ActiveDirectory;

namespace BRARENEX.Workflow.Apis.Models.Exchange
{
    /// <summary>
    /// A mailbox as the grid shows it.
    /// </summary>
    public class ExgMailboxGridDto
    {
        [Key]
        public int ExgMailboxId { get; set; }
        public string DisplayName { get; set; }
        public string Alias { get; set; }
        public string PrimarySmtpAddress { get; set; }
        public string MailboxType { get; set; }
        public bool IsEnabled { get; set; }
    }

    /// <summary>
    /// A user mailbox: its directory user, its identity on the Exchange server, and the PST file
    /// of its last export.
    /// </summary>
    public class ExgMailboxDto : ExgMailboxGridDto
    {
        public int OrganizationId { get; set; }
        public int ObjectId { get; set; }
        public string Identity { get; set; }
        public string BillingCategory { get; set; }
        public string FilePath { get; set; }
        public string ActualPstFileName { get; set; }
    }

    /// <summary>
    /// A new mailbox on a directory user; the display name defaults to the user's.
    /// </summary>
    public class ExgAddMailboxDto
    {
        [Range(1, int.MaxValue)]
        public int ObjectId { get; set; }
        public string DisplayName { get; set; }
    }

    public class ExgMailboxSearchDto
    {
        public int OrganizationId { get; set; }
        public string SearchTerm { get; set; }
        public int PageNo { get; set; }
        public int PageSize { get; set; }
        public string SortColumn { get; set; }
        public string SortOrder { get; set; }
    }

    public class ExgMailboxEnableDisableDto
    {
        public bool IsEnabled { get; set; }
    }

    public class UpdateMailboxASyncDto
    {
        [Required]
        public string ActiveSyncMailboxPolicy { get; set; }
    }

    public class ActiveSyncPoliciesDto : UpdateMailboxASyncDto
    {
    }

    public class CreateArchiveMailboxDto
    {
        [Required]
        public string ArchiveName { get; set; }
        public string ArchiveQuota { get; set; }
        public string ArchiveWarningQuota { get; set; }
    }

    public class UpdateArchiveMailboxDto : CreateArchiveMailboxDto
    {
    }

    public class ExgArchiveMailboxDto : CreateArchiveMailboxDto
    {
        public bool Archive { get; set; }
    }

    public class UpdateArchiveMailboxStatusDto
    {
        public bool Archive { get; set; }
        /// <summary>
        /// What a resource mailbox's caller sends instead of Archive.
        /// </summary>
        public bool IsDisabledArchiveMailbox { get; set; }
        /// <summary>
        /// What an Office 365 resource mailbox's caller sends instead of Archive.
        /// </summary>
        public bool Enable { get; set; }
    }

    public class UpdateUserGeneralPropertiesDto : UserGeneralProfileDto
    {
    }

    public class ExgGeneralPropertiesDto : UserGeneralProfileDto
    {
        public string PrimarySmtpAddress { get; set; }
    }

    public class UserMailboxPasswordDto : ActiveDirectoryChangePasswordDto
    {
    }

    public class AddUserMailboxEmailAddressDto
    {
        [Required]
        public List<string> EmailAddresses { get; set; }
        /// <summary>
        /// The addresses as one text, as the Office 365 resource mailbox's answer echoes them.
        /// </summary>
        public string EmailAddress
        {
            get { return EmailAddresses == null ? null : string.Join(",", EmailAddresses); }
        }
    }

    public class DeleteUserMailboxEmailAddressDto : AddUserMailboxEmailAddressDto
    {
    }

    public class SetPrimaryEmailAddressDto
    {
        [Required]
        public string EmailAddress { get; set; }
    }

    public class ExchangeMailboxEmailAddressResultDto
    {
        public string PrimarySmtpAddress { get; set; }
        public List<string> EmailAddresses { get; set; }
    }

    /// <summary>
    /// A recipient: one named in a list (by its alias, the account name), or a mailbox of a bulk
    /// create. Alias and Username default to empty, as the bulk checks read them unguarded.
    /// AccountName is the alias under the name the distribution lists use.
    /// </summary>
    public class ExchangeRecipientDto
    {
        public string Alias { get; set; } = "";
        public string AccountName
        {
            get { return Alias; }
            set { Alias = value; }
        }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public string Username { get; set; } = "";
        public string DomainName { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// Recipients read as a list (Count) by some callers and as an array (Length) by others.
    /// </summary>
    public class ExchangeRecipientCollection : List<ExchangeRecipientDto>
    {
        public int Length
        {
            get { return Count; }
        }
    }

    /// <summary>
    /// Data is the recipients under the name the distribution lists use.
    /// </summary>
    public class ExchangeRecipientListDto
    {
        [Required]
        public ExchangeRecipientCollection Recipients { get; set; }

        public IEnumerable<ExchangeRecipientDto> Data
        {
            get { return Recipients; }
            set
            {
                Recipients = null;
                if (value != null)
                {
                    Recipients = new ExchangeRecipientCollection();
                    Recipients.AddRange(value);
                }
            }
        }
    }

    public class ExgAddSendOnBehalfDto
    {
        public List<ExchangeRecipientDto> Recipients { get; set; }
    }

    public class ExchangeMessageDeliveryRestrictionDto : ExgAddSendOnBehalfDto
    {
    }

    public class ExchangeMailboxAccessPermissionGridDto : ExchangeRecipientDto
    {
    }

    public class ExchangeMailboxMembershipGridDto : ExchangeRecipientDto
    {
        public int GroupId { get; set; }
    }

    /// <summary>
    /// The quotas, limits and address-list visibility of a mailbox, named as Exchange names them.
    /// </summary>
    public class UserMailboxAdvancedPropertiesDto
    {
        public string IssueWarningQuota { get; set; }
        public string ProhibitSendQuota { get; set; }
        public string ProhibitSendReceiveQuota { get; set; }
        public string MaxSendSize { get; set; }
        public string MaxReceiveSize { get; set; }
        public bool HiddenFromAddressListsEnabled { get; set; }
    }

    public class ExgMailboxAdvancedPropertiesDto : UserMailboxAdvancedPropertiesDto
    {
    }

    public class ExchangeRetentionPolicySettingDto
    {
        [Required]
        public string RetentionPolicy { get; set; }
        public bool RetentionHoldEnabled { get; set; }
    }

    public class ExchangeMailboxForwardingDto
    {
        public string ForwardingAddress { get; set; }
        public bool DeliverToMailboxAndForward { get; set; }
    }

    /// <summary>
    /// What the Exchange server reports of a mailbox's use.
    /// </summary>
    public class ExchangeUserStatsDto
    {
        public int ItemCount { get; set; }
        public string TotalItemSize { get; set; }
        public DateTime? LastLogonTime { get; set; }
        public string ProhibitSendQuota { get; set; }
    }

    public class LitigationHoldSettingsDto
    {
        public bool LitigationHoldEnabled { get; set; }
        public string LitigationHoldDuration { get; set; }
        public string RetentionComment { get; set; }
    }

    public class ExchangeMailboxLitigationHoldDto : LitigationHoldSettingsDto
    {
    }

    public class ExchangeMailboxOutOfOfficeDto
    {
        [Required]
        public string AutoReplyState { get; set; }
        public string InternalMessage { get; set; }
        public string ExternalMessage { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
    }

    public class ExchangeMailboxUserPhotoDto
    {
        public int MailboxId { get; set; }
        /// <summary>
        /// The picture, base64.
        /// </summary>
        [Required]
        public string PictureData { get; set; }
    }

    public class ExchangeUpdateAccountExpiryDateDto
    {
        public int MailboxId { get; set; }
        public DateTime? AccountExpirationDate { get; set; }
    }

    public class ExchangeMailboxEmailSignatureDto
    {
        public int MailboxId { get; set; }
        public string SignatureHtml { get; set; }
        public string SignatureText { get; set; }
        public bool AutoAddSignature { get; set; }
    }

    /// <summary>
    /// Whether one recipient of a bulk create can be made, and why not.
    /// </summary>
    public class ExchangeBulkMailboxFeasibilityDto
    {
        public string Email { get; set; }
        public bool CanCreate { get; set; }
        public string Message { get; set; }
    }

    public class ExgBulkMailboxesDto
    {
        [Range(1, int.MaxValue)]
        public int OrganizationId { get; set; }
        public string OrganizationName { get; set; }
        public int ServerRoleId { get; set; }
        public string ServerIp { get; set; }
        public string ExchangeUsername { get; set; }
        public string ExchangePassword { get; set; }
        public List<ExchangeRecipientDto> Recipients { get; set; }
    }

    public class SamAccountNameDto
    {
        public string SAMAccountName { get; set; }
    }

    public class ExchangeServiceLocationDto
    {
        public int OrganizationId { get; set; }
        public int ServerRoleId { get; set; }
        public string ServerIp { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class ExchangePolicyResultDto
    {
        public string PolicyType { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// A bulk edit of mailboxes: with ChangeSAMAccountName, Recipients give the new account names
    /// of MbxIds in the same order.
    /// </summary>
    public class ExgEditBulkMailboxDto
    {
        public List<int> MbxIds { get; set; }
        public bool ChangeSAMAccountName { get; set; }
        public bool PrimarySmtpAddressDomain { get; set; }
        public bool RenameEmailAddress { get; set; }
        public bool SetMailBoxType { get; set; }
        public bool SetMailboxBillingCategory { get; set; }
        public List<SamAccountNameDto> DuplicateSamAccountNames { get; set; }
        public List<ExchangeRecipientDto> Recipients { get; set; }
        public string PrimarySmtpAddressDomainText { get; set; }
        public string SearchPhrase { get; set; }
        public string ReplacePhrase { get; set; }
        public string MailboxType { get; set; }
        public string BillingCategory { get; set; }
        public ExchangeServiceLocationDto ServiceLocation { get; set; }
        public List<ExchangePolicyResultDto> ExchangePolicy { get; set; }
    }

    public class ExchangeMailboxExportRequestDto
    {
        [Range(1, int.MaxValue)]
        public int MailboxId { get; set; }
        /// <summary>
        /// The folder the PST file goes to.
        /// </summary>
        [Required]
        public string FilePath { get; set; }
        public string FileFormat { get; set; }
        public bool UseExistingOperation { get; set; }
    }

    public class ExchangeMailboxImportRequestDto
    {
        [Range(1, int.MaxValue)]
        public int MailboxId { get; set; }
        /// <summary>
        /// The PST file to import.
        /// </summary>
        [Required]
        public string FilePath { get; set; }
    }

    /// <summary>
    /// A PST request's file and folder sizes, in bytes, and its state on the Exchange server.
    /// </summary>
    public class ExchangePstStatsDto
    {
        public string FilePath { get; set; }
        public long FileSize { get; set; }
        public long FolderSize { get; set; }
        public string Status { get; set; }
    }

    public class ExchangePstCleanUpSettingsDto
    {
        public int Id { get; set; }
        public int ServerRoleId { get; set; }
        public long MaxFileSize { get; set; }
        public long MaxFolderSize { get; set; }
    }
}
