namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    /// <summary>
    /// Exchange public folders. ExgMailboxController takes it; its members come with the public
    /// folders.
    /// </summary>
    public interface IExchangePublicFolderTransaction
    {
    }
}
