namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    /// <summary>
    /// The line URIs (phone numbers) of the Skype servers; the Skype user controller takes it but calls nothing of it yet.
    /// </summary>
    public partial interface ILineUriTransaction
    {
    }
}
