namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    /// <summary>
    /// The SharePoint servers; SharePointSiteController takes it but calls nothing of it.
    /// </summary>
    public interface ISharePointServerTransaction
    {
    }
}
