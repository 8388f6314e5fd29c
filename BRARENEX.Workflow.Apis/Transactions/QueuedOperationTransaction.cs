/*
 * Runs bulk mailbox jobs through the operation queue and reports on queued mailbox operations.
 * Both bulk methods hand CarryOut an item count and an action per index. CarryOut queues a master
 * record holding the serialized input, then for each index queues a child, runs the action at once
 * and stores the child's outcome, and marks the master failed if anything failed. The actions
 * create or change directory users and mailboxes through the shared ExchangeServicesTransaction
 * and ManagedServers commands, saving through DataStore. The other methods read the remote request
 * through QueuedOperations.Request to refresh failure text, report status or cancel it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRARENEX.DAL;
using BRARENEX.Exchange.Jobs.Constants;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.ActiveDirectory;
using BRARENEX.Workflow.Apis.Models.Exchange;
using BRARENEX.Workflow.Apis.Models.QueuedOperation;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Transactions.Implementations;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;
using Newtonsoft.Json;

namespace BRARENEX.Workflow.Apis.Transactions
{
    /// <summary>
    /// The operation queue: bulk mailbox jobs, carried out as they are queued, and PST requests.
    /// </summary>
    public class QueuedOperationTransaction : IQueuedOperationTransaction, IExchangePstFileTransaction
    {
        /// <summary>
        /// One ExchangeServicesTransaction per instance, shared by every item of a bulk job for
        /// mailbox creation, primary address and type changes.
        /// </summary>
        private readonly ExchangeServicesTransaction _mailboxes = new ExchangeServicesTransaction();

        public ProcessResult<List<QueuedOperationDto>> AddExgBulkMailboxQueueOperation(ExgBulkMailboxesDto input)
        {
            // A null recipient list counts as empty, so CarryOut then queues the master and no
            // children.
            var recipients = input.Recipients ?? new List<ExchangeRecipientDto>();
            return CarryOut(ExchangeOperationTypeConstants.BulkMailboxCreate, input, recipients.Count, i =>
            {
                // CarryOut queues child i with i.ToString() as its last argument, so a child can
                // be matched back to recipients[i].
                var recipient = recipients[i];
                // The directory user comes first because the mailbox is created for its Id; the
                // recipient's alias becomes the SystemName.
                var user = DirectoryObjects.Add(new ActiveDirectoryObjectDto
                {
                    OrganizationId = input.OrganizationId,
                    SystemName = recipient.Alias,
                    DisplayName = recipient.DisplayName,
                    Password = recipient.Password
                }, ActiveDirectoryObjectDto.User);
                var mailbox = _mailboxes.AddExgMailbox(new ExgAddMailboxDto { ObjectId = user.Id, DisplayName = recipient.DisplayName }).Result;
                // The comparison ignores case, so an address differing only in letter case, A@d
                // against a@d, is left alone, and SetPrimaryAddress runs only for a real change.
                var address = ExchangeServicesTransaction.BulkAddress(recipient);
                if (!string.Equals(address, mailbox.PrimarySmtpAddress, StringComparison.OrdinalIgnoreCase))
                {
                    _mailboxes.SetPrimaryAddress(mailbox, address);
                }
                // This id is what CarryOut stores as the child's MailboxId.
                return mailbox.ExgMailboxId;
            });
        }

        public ProcessResult<List<QueuedOperationDto>> UpdateExgBulkMailboxQueueOperation(ExgEditBulkMailboxDto inputDto)
        {
            // A null id list counts as empty. Recipients is read at the same index as MbxIds, so
            // with ChangeSAMAccountName set an index past its end throws an exception that is not
            // a SystemLevelException and leaves CarryOut.
            var mailboxIds = inputDto.MbxIds ?? new List<int>();
            return CarryOut(ExchangeOperationTypeConstants.BulkMailboxEdit, inputDto, mailboxIds.Count, i =>
            {
                var mailbox = ExchangeServicesTransaction.FindMailbox(mailboxIds[i]);
                if (inputDto.ChangeSAMAccountName)
                {
                    var alias = inputDto.Recipients[i].Alias;
                    // The account is renamed on the directory server and the alias on the Exchange
                    // server before any record is saved, so a command that throws stops the item
                    // with nothing stored.
                    ManagedServers.Run(ManagedServers.ActiveDirectory, "Set-ADUser", new { Identity = ExchangeServicesTransaction.IdentityOn(mailbox, ManagedServers.ActiveDirectory), SamAccountName = alias });
                    ManagedServers.Run(ManagedServers.Exchange, "Set-Mailbox", new { Identity = mailbox.Identity, Alias = alias });
                    mailbox.Alias = alias;
                    // The user record is saved here; the mailbox's new alias is saved with the
                    // other changes at the end of the item.
                    var user = DataStore.Find<ActiveDirectoryObjectDto>(mailbox.ObjectId);
                    user.SystemName = alias;
                    DataStore.Update(user);
                }
                // The local part is taken once, before any address change: for x@d1 it is x, and
                // with PrimarySmtpAddressDomain set and d2 as the text the new address is x@d2. An
                // address without '@' makes IndexOf return -1, and Substring then throws.
                var local = mailbox.PrimarySmtpAddress.Substring(0, mailbox.PrimarySmtpAddress.IndexOf('@'));
                if (inputDto.PrimarySmtpAddressDomain)
                {
                    _mailboxes.SetPrimaryAddress(mailbox, local + "@" + inputDto.PrimarySmtpAddressDomainText);
                }
                if (inputDto.RenameEmailAddress)
                {
                    // The rename reads PrimarySmtpAddress again and replaces every ordinal,
                    // case-sensitive match: searching ab for cd turns ab.ab@d into cd.cd@d. It
                    // sees the domain step's result only if SetPrimaryAddress updated the object;
                    // a null SearchPhrase makes Replace throw.
                    _mailboxes.SetPrimaryAddress(mailbox, mailbox.PrimarySmtpAddress.Replace(inputDto.SearchPhrase, inputDto.ReplacePhrase));
                }
                if (inputDto.SetMailBoxType)
                {
                    _mailboxes.ChangeMailboxType(mailbox, inputDto.MailboxType);
                }
                // The billing category changes only the stored record; no server command runs for
                // it.
                if (inputDto.SetMailboxBillingCategory)
                {
                    mailbox.BillingCategory = inputDto.BillingCategory;
                }
                // One update saves the alias and billing category set on the mailbox object above.
                DataStore.Update(mailbox);
                return mailbox.ExgMailboxId;
            });
        }

        /// <summary>
        /// Queues the master operation and carries out its children, one per item: each ends
        /// completed with its mailbox, or failed with the reason.
        /// </summary>
        private static ProcessResult<List<QueuedOperationDto>> CarryOut(string operationType, object input, int count, Func<int, int> carryOutItem)
        {
            // The master is queued with 0 in both numeric positions and the whole input as JSON;
            // each child passes the master's QueuedOperationId in the first of those positions.
            var master = QueuedOperations.Queue(operationType, 0, 0, JsonConvert.SerializeObject(input));
            var operations = new List<QueuedOperationDto> { master };
            for (var i = 0; i < count; i++)
            {
                var child = QueuedOperations.Queue(operationType, master.QueuedOperationId, 0, i.ToString());
                // Only SystemLevelException marks a child failed and moves on to the next index;
                // any other exception leaves the loop and the method, so neither that child nor
                // the master is updated.
                try
                {
                    child.MailboxId = carryOutItem(i);
                    child.OperationState = GridOperationStateConstants.Completed;
                }
                catch (SystemLevelException e)
                {
                    child.OperationState = GridOperationStateConstants.Failed;
                    child.ExceptionDetails = e.Message;
                }
                DataStore.Update(child);
                operations.Add(child);
            }
            // The check runs over the whole list, master included: one failed child out of ten
            // makes the master Failed while the other nine stay Completed.
            master.OperationState = operations.Any(o => o.OperationState == GridOperationStateConstants.Failed)
                ? GridOperationStateConstants.Failed
                : GridOperationStateConstants.Completed;
            // The master is saved while Data still holds the input; only afterwards is Data
            // cleared on the object returned.
            DataStore.Update(master);
            // The stored input holds the server's credentials; the answer leaves it out.
            master.Data = null;
            // The list starts with the master, followed by the children in index order.
            return new ProcessResult<List<QueuedOperationDto>>(operations);
        }

        public IEnumerable<QueuedOperationDto> GetQueuedOperations(int apiUserId, ExgMailboxDto mailbox)
        {
            // Only the mailbox id is passed, with null as the second argument.
            var operations = QueuedOperations.Active(mailbox.ExgMailboxId, null);
            foreach (var operation in operations)
            {
                // A FailureMessage on the remote request is copied into ExceptionDetails and saved
                // only when it differs, so unchanged operations cause no write.
                var request = QueuedOperations.Request(operation);
                object failure;
                if (request != null && request.TryGetValue("FailureMessage", out failure) && Convert.ToString(failure) != operation.ExceptionDetails)
                {
                    operation.ExceptionDetails = Convert.ToString(failure);
                    DataStore.Update(operation);
                }
            }
            // The same operations are answered, carrying any refreshed failure text.
            return operations;
        }

        /// <summary>
        /// The state of the parent operation while the Exchange server still holds its request;
        /// empty once the request is gone.
        /// </summary>
        public string GetQueuedOperationStatus(int masterId, int parentId, int apiUserId)
        {
            // A missing record also gives the empty string, so a caller cannot tell it from a
            // request that is gone.
            var operation = DataStore.Find<QueuedOperationDto>(parentId);
            return operation == null || QueuedOperations.Request(operation) == null ? "" : operation.OperationState;
        }

        public void SetOperationDisabled(int queuedOperationId, int operationId)
        {
            var operation = DataStore.Find<QueuedOperationDto>(operationId);
            if (operation == null)
            {
                throw new SystemLevelException("Queued operation not found.", ErrorCodes.NotFound);
            }
            // The Exchange request is removed only while it still exists; the command is Remove-
            // followed by the kind RequestKind gives for the operation type.
            if (QueuedOperations.Request(operation) != null)
            {
                ManagedServers.Run(ManagedServers.Exchange, "Remove-" + QueuedOperations.RequestKind(operation.OperationType), new { Identity = operation.RemoteIdentity });
            }
            // The record is marked only after the remote removal, so if the Remove command throws,
            // the record stays as it was.
            operation.IsDisabled = true;
            operation.OperationState = GridOperationStateConstants.Disabled;
            DataStore.Update(operation);
        }
    }
}
