using System.Collections.Generic;
using BRARENEX.Workflow.Apis.Models.Exchange;
using BRARENEX.Workflow.Apis.Models.Shared;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    public interface IExgConfTransaction
    {
        /// <summary>
        /// True when a recipient's alias is already a mailbox of the organization.
        /// </summary>
        ProcessResult<bool> CheckAliasExistance(int organizationId, List<ExchangeRecipientDto> recipients);
    }
}
