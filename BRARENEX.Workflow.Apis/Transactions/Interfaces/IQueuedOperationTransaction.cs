using System.Collections.Generic;
using BRARENEX.Workflow.Apis.Models.Exchange;
using BRARENEX.Workflow.Apis.Models.QueuedOperation;
using BRARENEX.Workflow.Apis.Models.Shared;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    public interface IQueuedOperationTransaction
    {
        /// <summary>
        /// Queues the bulk create and carries it out: the master and one child per mailbox.
        /// </summary>
        ProcessResult<List<QueuedOperationDto>> AddExgBulkMailboxQueueOperation(ExgBulkMailboxesDto input);
        ProcessResult<List<QueuedOperationDto>> UpdateExgBulkMailboxQueueOperation(ExgEditBulkMailboxDto inputDto);
        /// <summary>
        /// The mailbox's operations that are not disabled, with what the Exchange server reports
        /// of their requests.
        /// </summary>
        IEnumerable<QueuedOperationDto> GetQueuedOperations(int apiUserId, ExgMailboxDto mailbox);
    }
}
