/*
 * Declares the Office 365 resource mailbox operations. A mailbox is created from an
 * O365ResourceMailboxDto and the call returns an int. The mailbox is then loaded as an
 * ExchangeResourceMailboxForAdminResponseDto, which most later calls take in place of an id.
 * Writes return nothing, and most also take apiUserId and the AuthenticatedUser request
 * information. Recipient lists follow a get, add and remove pattern for send-on-behalf, accepted
 * and rejected senders, full access, send-as, delegates and the booking policies.
 */
using System.Collections.Generic;
using BRARENEX.Workflow.Apis.Models.Authentication;
using BRARENEX.Workflow.Apis.Models.Exchange;
using BRARENEX.Workflow.Apis.Models.ExchangeServer;
using BRARENEX.Workflow.Apis.Models.Office365;
using BRARENEX.Workflow.Apis.Models.Organization;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    /// <summary>
    /// Room and equipment mailboxes in Exchange Online (the Office 365 server role).
    /// </summary>
    public interface IOffice365ResourceMailboxTransaction
    {
        /// <summary>
        /// Returns a plain int rather than a dto, and apiUserId is passed alongside the input.
        /// </summary>
        int AddExchangeResourceMailbox(O365ResourceMailboxDto input, int apiUserId);
        /// <summary>
        /// Two lookups produce the mailbox dto that the other calls need: this one takes
        /// exgMailboxId, and GetExchangeResourceMailbox takes mailboxId.
        /// </summary>
        ExchangeResourceMailboxForAdminResponseDto GetOffice365ResourceMailboxDetail(int exgMailboxId);
        /// <summary>
        /// Paging comes in a separate PagingDto beside the search dto, and the page is returned as
        /// a PaginationDataModel.
        /// </summary>
        PaginationDataModel<O365ResourceMailboxDto> GetExchangeResourceMailboxs(O365ResourceMailboxSearchDto searchDto, PagingDto pagingDto);
        void DeleteExchangeResourceMailbox(ExchangeResourceMailboxForAdminResponseDto exGMailbox);
        /// <summary>
        /// EnableArchiveMailbox takes apiUserId, while EnableDisableArchiveMailbox takes a bool
        /// enable and no user id.
        /// </summary>
        void EnableArchiveMailbox(ExchangeResourceMailboxForAdminResponseDto exGMailbox, int apiUserId);
        void EnableDisableArchiveMailbox(ExchangeResourceMailboxForAdminResponseDto exGMailbox, bool enable);
        ExchangeResourceMailboxForAdminResponseDto GetExchangeResourceMailbox(int mailboxId);
        /// <summary>
        /// The writes identify the mailbox in different ways. This one takes mailboxId and
        /// AuthenticatedUser but no loaded mailbox dto, while the advanced-properties update takes
        /// both the id and the dto.
        /// </summary>
        void UpdateResourceMailboxProperties(int mailboxId, UpdateUserGeneralPropertiesDto input, AuthenticatedUser apiUserInformation);
        O365GeneralPropertiesDto GetResourceMailboxGeneralProperties(ExchangeResourceMailboxForAdminResponseDto exgMailbox);
        /// <summary>
        /// Reading advanced properties also needs the request information and the OrganizationDto.
        /// </summary>
        ExgMailboxAdvancedPropertiesDto GetExchangeResourceMailboxAdvancedProperties(ExchangeResourceMailboxForAdminResponseDto exgMailbox, AuthenticatedUser requestInfo, OrganizationDto org);
        void UpdateResourceMailboxAdvancedProperties(int mailboxId, UserMailboxAdvancedPropertiesDto input, ExchangeResourceMailboxForAdminResponseDto exgMailbox, AuthenticatedUser apiUserInformation);
        ExchangeMailboxEmailAddressResultDto GetResourceMailboxEmailAddresses(ExchangeResourceMailboxForAdminResponseDto exgMailbox, AuthenticatedUser requestInfo);
        /// <summary>
        /// Adding addresses is keyed by mailboxId, but delete and set-primary take the loaded
        /// mailbox dto. All three take apiUserId and none takes AuthenticatedUser.
        /// </summary>
        void AddResourceMailboxEmailAddresses(int mailboxId, AddUserMailboxEmailAddressDto mbxDet, int apiUserId);
        void DeleteResourceMailboxEmailAddresses(ExchangeResourceMailboxForAdminResponseDto exgMailbox, DeleteUserMailboxEmailAddressDto mbxDet, int apiUserId);
        void SetPrimaryEmailAddresses(ExchangeResourceMailboxForAdminResponseDto exgMailbox, SetPrimaryEmailAddressDto mbxDet, int apiUserId);
        /// <summary>
        /// Reads delegate users. GetDelegatesForResourceMailbox below is a separate member with the
        /// same signature shape.
        /// </summary>
        List<ExchangeRecipientDto> GetResourceMailboxDelegateUsers(ExchangeResourceMailboxForAdminResponseDto exgMailbox);
        void AddResourceMailboxSendOnBehalfUsers(ExchangeResourceMailboxForAdminResponseDto exgMailbox, ExchangeRecipientListDto input, int apiUserId, AuthenticatedUser requestInfo);
        void RemoveResourceMailboxSendOnBehalfUsers(ExchangeResourceMailboxForAdminResponseDto exgMailbox, ExchangeRecipientListDto input, int apiUserId, AuthenticatedUser requestInfo);
        List<ExchangeRecipientDto> GetResourceMailboxAcceptedSenders(ExchangeResourceMailboxForAdminResponseDto exgMailbox);
        void AddResourceMailboxAcceptedSenders(ExchangeResourceMailboxForAdminResponseDto exgMailbox, ExchangeRecipientListDto input, int apiUserId, AuthenticatedUser requestInfo);
        void RemoveResourceMailboxAcceptedSenders(ExchangeResourceMailboxForAdminResponseDto exgMailbox, ExchangeRecipientListDto input, int apiUserId, AuthenticatedUser requestInfo);
        List<ExchangeRecipientDto> GetResourceMailboxRejectedSenders(ExchangeResourceMailboxForAdminResponseDto exgMailbox);
        void AddResourceMailboxRejectedSenders(ExchangeResourceMailboxForAdminResponseDto exgMailbox, ExchangeRecipientListDto input, int apiUserId, AuthenticatedUser requestInfo);
        void RemoveResourceMailboxRejectedSenders(ExchangeResourceMailboxForAdminResponseDto exgMailbox, ExchangeRecipientListDto input, int apiUserId, AuthenticatedUser requestInfo);
        /// <summary>
        /// Full-access and send-as reads return plain recipient lists here, not the grid results
        /// that the user mailbox interface returns.
        /// </summary>
        List<ExchangeRecipientDto> GetUserFullAccessPermission(ExchangeResourceMailboxForAdminResponseDto exgMailbox);
        void AddUserFullAccessPermission(ExchangeResourceMailboxForAdminResponseDto exgMailbox, ExchangeRecipientListDto input, int apiUserId, AuthenticatedUser requestInfo);
        void RemoveUserFullAccessPermission(ExchangeResourceMailboxForAdminResponseDto exgMailbox, ExchangeRecipientListDto input, int apiUserId, AuthenticatedUser requestInfo);
        List<ExchangeRecipientDto> GetUserSendAsPermission(ExchangeResourceMailboxForAdminResponseDto exgMailbox);
        void AddUserSendAsPermission(ExchangeResourceMailboxForAdminResponseDto exgMailbox, ExchangeRecipientListDto input, int apiUserId, AuthenticatedUser requestInfo);
        void RemoveUserSendAsPermission(ExchangeResourceMailboxForAdminResponseDto exgMailbox, ExchangeRecipientListDto input, int apiUserId, AuthenticatedUser requestInfo);
        /// <summary>
        /// Forwarding reads return an ExchangeMailboxForwardingDto, and the update takes the same
        /// type.
        /// </summary>
        ExchangeMailboxForwardingDto GetUserForwardingAddress(ExchangeResourceMailboxForAdminResponseDto exgMailbox);
        void UpdateUserForwardingAddresses(ExchangeResourceMailboxForAdminResponseDto exgMailbox, ExchangeMailboxForwardingDto mbxDet, int apiUserId, AuthenticatedUser requestInfo);
        /// <summary>
        /// Statistics come back as ExchangeUserStatsDto, the same type that user mailbox statistics
        /// use.
        /// </summary>
        ExchangeUserStatsDto GetResourceMailboxStatistics(ExchangeResourceMailboxForAdminResponseDto exgMailbox);
        /// <summary>
        /// Adding delegates takes mailboxId, and it puts AuthenticatedUser before apiUserId, the
        /// reverse of the order in the other writes.
        /// </summary>
        void AddDelegatesForResourceMailbox(int mailboxId, ExchangeRecipientListDto input, AuthenticatedUser requestInfo, int apiUserId);
        List<ExchangeRecipientDto> GetDelegatesForResourceMailbox(ExchangeResourceMailboxForAdminResponseDto exgMailbox);
        void RemoveDelegatesFromResourceMailbox(ExchangeResourceMailboxForAdminResponseDto exgMailbox, ExchangeRecipientListDto input, int apiUserId, AuthenticatedUser requestInfo);
        /// <summary>
        /// The book-in, request-in and out-policy groups each have an add, a get and a remove, and
        /// each takes its recipients in an ExchangeRecipientListDto.
        /// </summary>
        void AddResourceMailboxBookInPolicyForUsers(ExchangeResourceMailboxForAdminResponseDto exgMailbox, ExchangeRecipientListDto input, int apiUserId, AuthenticatedUser requestInfo);
        List<ExchangeRecipientDto> GetResourceMailboxBookInPolicyUsers(ExchangeResourceMailboxForAdminResponseDto exgMailbox);
        void RemoveResourceMailboxBookInPolicyUsers(ExchangeResourceMailboxForAdminResponseDto exgMailbox, ExchangeRecipientListDto input, int apiUserId, AuthenticatedUser requestInfo);
        void AddResourceMailboxRequestInPolicyForUsers(ExchangeResourceMailboxForAdminResponseDto exgMailbox, ExchangeRecipientListDto input, int apiUserId, AuthenticatedUser requestInfo);
        List<ExchangeRecipientDto> GetResourceMailboxRequestInPolicyUsers(ExchangeResourceMailboxForAdminResponseDto exgMailbox);
        void RemoveResourceMailboxRequestInPolicyForUsers(ExchangeResourceMailboxForAdminResponseDto exgMailbox, ExchangeRecipientListDto input, int apiUserId, AuthenticatedUser requestInfo);
        void AddResourceMailboxOutPolicyRequestInPolicyForUsers(ExchangeResourceMailboxForAdminResponseDto exgMailbox, ExchangeRecipientListDto input, int apiUserId, AuthenticatedUser requestInfo);
        List<ExchangeRecipientDto> GetResourceMailboxOutPolicyUsers(ExchangeResourceMailboxForAdminResponseDto exgMailbox);
        void RemoveResourceMailboxAndUserMBXOutPolicyUsers(ExchangeResourceMailboxForAdminResponseDto exgMailbox, ExchangeRecipientListDto input, int apiUserId, AuthenticatedUser requestInfo);
        /// <summary>
        /// Policy settings take mailboxId, the input, the loaded mailbox, apiUserId, affiliateId
        /// and the request information. It is the only member here that takes affiliateId.
        /// </summary>
        void UpdateResourceMaiboxPolicySettings(int mailboxId, ResourceMailboxPropertiesDto input, ExchangeResourceMailboxForAdminResponseDto exgMailbox, int apiUserId, int affiliateId, AuthenticatedUser requestInfo);
        /// <summary>
        /// Returns the same ResourceMailboxPropertiesDto type that
        /// UpdateResourceMaiboxPolicySettings takes.
        /// </summary>
        ResourceMailboxPropertiesDto GetExchangeResourceMailboxPolicySettings(ExchangeResourceMailboxForAdminResponseDto exgMailbox);
        /// <summary>
        /// Returns the mailbox's lists as ExchangeRecipientDto entries.
        /// </summary>
        List<ExchangeRecipientDto> GetUserMailboxLists(ExchangeResourceMailboxForAdminResponseDto exgMailbox);
    }
}
