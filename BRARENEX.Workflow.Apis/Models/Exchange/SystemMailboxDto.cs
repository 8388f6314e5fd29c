namespace BRARENEX.Workflow.Apis.Models.Exchange
{
    /// <summary>
    /// A mailbox of an organization's system domain, as the Exchange server reports it.
    /// </summary>
    public class SystemMailboxDto
    {
        public string Identity { get; set; }
        public string DisplayName { get; set; }
        public string PrimarySmtpAddress { get; set; }
    }
}
