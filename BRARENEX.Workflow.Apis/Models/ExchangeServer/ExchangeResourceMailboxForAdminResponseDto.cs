using BRARENEX.Workflow.Apis.Models.Office365;

namespace BRARENEX.Workflow.Apis.Models.ExchangeServer
{
    /// <summary>
    /// The panel's record of an Exchange Online resource mailbox: its identity on the Office 365
    /// server (its primary address), its Exchange license and its archive. Quotas are in bytes.
    /// </summary>
    public class ExchangeResourceMailboxForAdminResponseDto : O365ResourceMailboxDto
    {
        public string Identity { get; set; }
        public string Name { get; set; }
        public string SamAccountName { get; set; }
        public int ExchangeId { get; set; }
        public int ArchiveMailboxId { get; set; }
        public bool ArchiveHasError { get; set; }
        public string ArchiveState { get; set; }
        public string ArchiveQuotaState { get; set; }
        public string ArchiveStatus { get; set; }
        public string ArchiveQuotaAppliedType { get; set; }
        public bool AutoExpandingArchive { get; set; }
        public long ArchiveWarningQuotaInBytes { get; set; }
        public long ArchiveProhibitSendQuotaInBytes { get; set; }
        public long ArchiveProhibitSendReceiveQuotaInBytes { get; set; }
    }
}
