namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    /// <summary>
    /// Resource mailboxes are user mailboxes of the type Room or Equipment; their work is done by
    /// ExchangeResourceMailboxEndPoint over the mailbox transactions.
    /// </summary>
    public interface IExchangeResourceMailboxTransaction
    {
    }
}
