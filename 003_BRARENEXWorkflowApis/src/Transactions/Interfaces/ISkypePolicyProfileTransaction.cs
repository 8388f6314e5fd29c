namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    /// <summary>
    /// The Skype policy profiles; the Skype user controller takes it but calls nothing of it yet.
    /// </summary>
    public partial interface ISkypePolicyProfileTransaction
    {
    }
}
