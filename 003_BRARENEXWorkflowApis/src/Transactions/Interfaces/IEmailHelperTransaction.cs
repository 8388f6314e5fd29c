namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    /// <summary>
    /// The panel's e-mails; SharePointSiteController takes it but calls nothing of it yet.
    /// </summary>
    public interface IEmailHelperTransaction
    {
    }
}
