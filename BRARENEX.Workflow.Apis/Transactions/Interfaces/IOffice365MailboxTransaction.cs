/*
 * Declares operations shared by Exchange Online mailbox types. The membership calls take the
 * mailbox as a loaded ExchangeResourceMailboxForAdminResponseDto, together with the API user id
 * and AuthenticatedUser, and return nothing.
 */
using BRARENEX.Workflow.Apis.Models.ActiveDirectory;
using BRARENEX.Workflow.Apis.Models.Authentication;
using BRARENEX.Workflow.Apis.Models.Exchange;
using BRARENEX.Workflow.Apis.Models.ExchangeServer;
using BRARENEX.Workflow.Apis.Models.Office365;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    /// <summary>
    /// What every Exchange Online mailbox has: its linked master account and its group memberships.
    /// </summary>
    public interface IOffice365MailboxTransaction
    {
        /// <summary>
        /// Builds the linked account's profile from the mailbox's general properties dto.
        /// </summary>
        UserGeneralProfileDto GetLinkedUserProperties(O365GeneralPropertiesDto o365Mailbox);
        void AddUserMailboxToList(ExchangeResourceMailboxForAdminResponseDto exgMailbox, ExchangeRecipientListDto input, int apiUserId, AuthenticatedUser requestInfo);
        void RemoveUserMailboxFromList(ExchangeResourceMailboxForAdminResponseDto exgMailbox, ExchangeRecipientListDto input, int apiUserId, AuthenticatedUser requestInfo);
    }
}
