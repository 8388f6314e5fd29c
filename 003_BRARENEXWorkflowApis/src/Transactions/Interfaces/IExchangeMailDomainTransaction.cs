namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    /// <summary>
    /// An organization's mail domains. OrganizationsController takes it; its members come with the
    /// mail domains.
    /// </summary>
    public interface IExchangeMailDomainTransaction
    {
    }
}
