namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    /// <summary>
    /// Exchange user mailboxes. ActiveDirectoryObjectController takes it; its members come with the
    /// mailboxes.
    /// </summary>
    public interface IExgMailboxTransaction
    {
    }
}
