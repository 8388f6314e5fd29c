namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    /// <summary>
    /// An organization's mail domains on its Exchange server.
    /// </summary>
    public interface IExchangeMailDomainTransaction
    {
        /// <summary>
        /// The organization's mail domain of that name as JSON {id, name}: id 0 is its Exchange
        /// domain, any other its UPN suffix of that id.
        /// </summary>
        string GetExchangeMailDomain(string smtpIpAddress, string mailDomain, int recipientOrganizationId, int mailDomainId);
    }
}
