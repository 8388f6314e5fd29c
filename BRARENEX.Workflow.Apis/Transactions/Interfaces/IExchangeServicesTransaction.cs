using System.Collections.Generic;
using BRARENEX.Workflow.Apis.Models.Exchange;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    public interface IExchangeServicesTransaction
    {
        /// <summary>
        /// The mailboxes of the organization's system domain, read from the Exchange server.
        /// </summary>
        List<SystemMailboxDto> GetAllSysDomainMailboxes(int organizationId);
    }
}
