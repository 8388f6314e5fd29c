/*
 * Sets, reads and removes a mailbox user's photo. Setting carries the mailbox inside the dto,
 * while get and remove take mailboxId.
 */
using BRARENEX.Workflow.Apis.Models.Exchange;
using BRARENEX.Workflow.Apis.Models.Shared;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    public interface IExchangeUserPhotoTransaction
    {
        ProcessResult<StatusDto> SetUserPhoto(ExchangeMailboxUserPhotoDto input);
        ProcessResult<ExchangeMailboxUserPhotoDto> GetUserPhoto(int mailboxId);
        ProcessResult<StatusDto> RemoveUserPhoto(int mailboxId);
    }
}
