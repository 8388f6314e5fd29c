using System;
using System.Collections.Generic;
using System.Linq;
using BRARENEX.DAL;
using BRARENEX.Exchange.Jobs.Constants;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.QueuedOperation;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// Queued operations in the store, and the PST requests they stand for on the Exchange server.
    /// </summary>
    internal static class QueuedOperations
    {
        /// <summary>
        /// Stores a new operation; without a master it is its own master and parent.
        /// </summary>
        public static QueuedOperationDto Queue(string operationType, int masterId, int mailboxId, string data)
        {
            var operation = DataStore.Insert(new QueuedOperationDto
            {
                OperationType = operationType,
                MasterId = masterId,
                ParentId = masterId,
                MailboxId = mailboxId,
                OperationState = GridOperationStateConstants.InProgress,
                Data = data,
                CreatedDate = DateTime.UtcNow
            });
            if (masterId == 0)
            {
                operation.MasterId = operation.ParentId = operation.QueuedOperationId;
                DataStore.Update(operation);
            }
            return operation;
        }

        /// <summary>
        /// The mailbox's operations that are not disabled, of the type when one is given.
        /// </summary>
        public static List<QueuedOperationDto> Active(int mailboxId, string operationType)
        {
            return DataStore.Where<QueuedOperationDto>(o => o.MailboxId == mailboxId && !o.IsDisabled
                                                            && (operationType == null || o.OperationType == operationType));
        }

        public static string RequestKind(string operationType)
        {
            return operationType == ExchangeOperationTypeConstants.PstExport ? "MailboxExportRequest" : "MailboxImportRequest";
        }

        /// <summary>
        /// What the Exchange server holds of the operation's request; null when it holds none.
        /// </summary>
        public static Dictionary<string, object> Request(QueuedOperationDto operation)
        {
            if (string.IsNullOrEmpty(operation.RemoteIdentity))
            {
                return null;
            }
            try
            {
                return ManagedServers.Run(ManagedServers.Exchange, "Get-" + RequestKind(operation.OperationType), new { Identity = operation.RemoteIdentity }).Single();
            }
            catch (SystemLevelException)
            {
                return null;
            }
        }
    }
}
