/*
 * Declares the list operations that both list interfaces inherit, each keyed by
 * distributionListId. Email addresses are handled by four calls that all return an
 * ExchangeMailboxEmailAddressResultDto. Accepted senders, rejected senders, send-on-behalf and
 * send-as each follow one pattern. A Get returns recipients, and an Update and a Delete take an
 * ExchangeRecipientListDto and answer with an HttpResponseMessage.
 */
using System.Collections.Generic;
using System.Net.Http;
using BRARENEX.Workflow.Apis.Models.Exchange;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    /// <summary>
    /// What distribution and dynamic distribution lists share: email addresses, delivery
    /// restrictions, send-on-behalf and send-as.
    /// </summary>
    public interface IExchangeListTransaction
    {
        ExchangeMailboxEmailAddressResultDto GetListEmailAddresses(int distributionListId);
        /// <summary>
        /// Add, delete and set-primary return the same result type as GetListEmailAddresses, rather
        /// than an HttpResponseMessage.
        /// </summary>
        ExchangeMailboxEmailAddressResultDto AddRecipientEmailAddress(int distributionListId, AddRecipientEmailAddressDto input);
        ExchangeMailboxEmailAddressResultDto DeleteRecipientEmailAddress(int distributionListId, DeleteRecipientEmailAddressDto input);
        ExchangeMailboxEmailAddressResultDto SetRecipientPrimaryEmailAddress(int distributionListId, SetRecipientPrimaryEmailAddressDto input);
        List<ExchangeRecipientDto> GetListAcceptedSenders(int distributionListId);
        HttpResponseMessage UpdateListAcceptedSenders(int distributionListId, ExchangeRecipientListDto input);
        HttpResponseMessage DeleteListAcceptedSenders(int distributionListId, ExchangeRecipientListDto input);
        List<ExchangeRecipientDto> GetListRejectedSenders(int distributionListId);
        HttpResponseMessage UpdateListRejectedSenders(int distributionListId, ExchangeRecipientListDto input);
        HttpResponseMessage DeleteListRejectedSenders(int distributionListId, ExchangeRecipientListDto input);
        List<ExchangeRecipientDto> GetListSendOnBehalfUsers(int distributionListId);
        /// <summary>
        /// Onbehalf is cased differently here than in DeleteListGrantSendOnBehalf, so callers must
        /// use each name exactly as spelled.
        /// </summary>
        HttpResponseMessage UpdateListGrantSendOnbehalf(int distributionListId, ExchangeRecipientListDto input);
        HttpResponseMessage DeleteListGrantSendOnBehalf(int distributionListId, ExchangeRecipientListDto input);
        List<ExchangeRecipientDto> GetListGrantSendAs(int distributionListId);
        HttpResponseMessage UpdateListGrantSendAs(int distributionListId, ExchangeRecipientListDto input);
        HttpResponseMessage DeleteListGrantSendAs(int distributionListId, ExchangeRecipientListDto input);
    }
}
