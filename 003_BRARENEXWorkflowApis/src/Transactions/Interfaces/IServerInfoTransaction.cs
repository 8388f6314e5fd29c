namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    /// <summary>
    /// The managed servers' information; the Skype workflow controller takes it but calls nothing of it yet.
    /// </summary>
    public partial interface IServerInfoTransaction
    {
    }
}
