/*
 * Declares mailbox operations for directory users. Nearly all of them are keyed by an integer
 * mailbox id and wrapped in ProcessResult, with StatusDto for most writes. They cover creation,
 * enabling, deletion and paged search. They also cover archive mailboxes, general and advanced
 * properties, passwords, email addresses, send-on-behalf, delivery restrictions, full-access and
 * send-as permissions, forwarding, statistics, litigation hold, list membership and auto replies.
 * The rest handle PST export and import, mailbox type, account expiry and signatures.
 */
using System;
using System.Collections.Generic;
using BRARENEX.Workflow.Apis.Models.Exchange;
using BRARENEX.Workflow.Apis.Models.QueuedOperation;
using BRARENEX.Workflow.Apis.Models.Server;
using BRARENEX.Workflow.Apis.Models.Shared;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    /// <summary>
    /// Exchange user mailboxes of directory users.
    /// </summary>
    public interface IExgMailboxTransaction
    {
        /// <summary>
        /// Creation returns the new mailbox as an ExgMailboxDto inside a ProcessResult, the same
        /// shape that GetExgMailboxDetails returns.
        /// </summary>
        ProcessResult<ExgMailboxDto> AddExgMailbox(ExgAddMailboxDto input);
        ProcessResult<StatusDto> UpdateExgMailboxEnableDisable(int exgMailboxId, ExgMailboxEnableDisableDto input);
        ProcessResult<ExgMailboxDto> GetExgMailboxDetails(int exgMailboxId);
        ProcessResult<StatusDto> DeleteExgMailbox(int exgMailboxId);
        /// <summary>
        /// The search dto carries the filters, and the result is a GridResultsDto of grid rows
        /// rather than full ExgMailboxDto records.
        /// </summary>
        ProcessResult<GridResultsDto<ExgMailboxGridDto>> GetAllExgUsers(ExgMailboxSearchDto searchDto);
        ProcessResult<StatusDto> UpdateExgMailboxASyncPolicy(int exgMailboxId, UpdateMailboxASyncDto input);
        ProcessResult<ActiveSyncPoliciesDto> GetMailboxASyncPolicy(int exgMailboxId);
        /// <summary>
        /// The archive calls and those after them name their key mailboxId, where the calls above
        /// say exgMailboxId.
        /// </summary>
        ProcessResult<ExgArchiveMailboxDto> AddArchiveMailbox(int mailboxId, CreateArchiveMailboxDto arcMbxDet);
        ProcessResult<ExgArchiveMailboxDto> GetArchiveMailboxSetting(int mailboxId);
        ProcessResult<StatusDto> UpdateExgArchiveMailbox(int mailboxId, UpdateArchiveMailboxDto arcMbxDet);
        /// <summary>
        /// Status changes use their own dto, separate from the archive settings update above.
        /// </summary>
        ProcessResult<StatusDto> UpdateExgArchiveMailboxStatus(int mailboxId, UpdateArchiveMailboxStatusDto arcMbxDet);
        ProcessResult<StatusDto> UpdateExgMailboxGeneralProperties(int mailboxId, UpdateUserGeneralPropertiesDto input);
        ProcessResult<ExgGeneralPropertiesDto> GetUserMailboxGeneralProperties(int mailboxId);
        ProcessResult<StatusDto> ChangeUserMailboxPassword(int mailboxId, UserMailboxPasswordDto input);
        ProcessResult<ExchangeMailboxEmailAddressResultDto> GetExchangeUserMailboxEmailAddresses(int mailboxId);
        ProcessResult<StatusDto> AddExchangeUserMailboxEmailAddresses(int mailboxId, AddUserMailboxEmailAddressDto mbxDet);
        ProcessResult<StatusDto> DeleteExchangeUserMailboxEmailAddresses(int mailboxId, DeleteUserMailboxEmailAddressDto mbxDet);
        ProcessResult<StatusDto> SetPrimaryExchangeUserMailboxEmailAddresses(int mailboxId, SetPrimaryEmailAddressDto mbxDet);
        ProcessResult<ExgAddSendOnBehalfDto> GetUserSendOnBehalfUsers(int mailboxId);
        /// <summary>
        /// Adding send-on-behalf users answers with ProcessResult&lt;bool&gt;, unlike the
        /// neighbouring writes, which answer with StatusDto.
        /// </summary>
        ProcessResult<bool> AddUserSendOnBehalfUsers(int mailboxId, ExchangeRecipientListDto mbxDet);
        ProcessResult<StatusDto> RemoveUserSendOnBehalfUsers(int mailboxId, ExchangeRecipientListDto mbxDet);
        ProcessResult<ExgMailboxAdvancedPropertiesDto> GetUserMailboxAdvancedProperties(int mailboxId);
        ProcessResult<StatusDto> UpdateUserMailboxAdvancedProperties(int mailboxId, UserMailboxAdvancedPropertiesDto input);
        ProcessResult<StatusDto> UpdateRetentionPolicySetting(int mailboxId, ExchangeRetentionPolicySettingDto input);
        ProcessResult<ExchangeMessageDeliveryRestrictionDto> GetUserAcceptedSenders(int mailboxId);
        ProcessResult<StatusDto> AddUserAcceptedSenders(int mailboxId, ExchangeRecipientListDto mbxDet);
        ProcessResult<StatusDto> RemoveUserAcceptedSenders(int mailboxId, ExchangeRecipientListDto mbxDet);
        ProcessResult<ExchangeMessageDeliveryRestrictionDto> GetUserRejectedSenders(int mailboxId);
        ProcessResult<StatusDto> AddUserRejectedSenders(int mailboxId, ExchangeRecipientListDto mbxDet);
        ProcessResult<StatusDto> RemoveUserRejectedSenders(int mailboxId, ExchangeRecipientListDto mbxDet);
        /// <summary>
        /// Full-access and send-as reads return grid rows of
        /// ExchangeMailboxAccessPermissionGridDto, and their writes take an
        /// ExchangeRecipientListDto.
        /// </summary>
        ProcessResult<GridResultsDto<ExchangeMailboxAccessPermissionGridDto>> GetUserFullAccessPermission(int mailboxId);
        ProcessResult<StatusDto> AddUserFullAccessPermission(int mailboxId, ExchangeRecipientListDto mbxDet);
        ProcessResult<StatusDto> RemoveUserFullAccessPermission(int mailboxId, ExchangeRecipientListDto mbxDet);
        ProcessResult<StatusDto> AddUserSendAsPermission(int mailboxId, ExchangeRecipientListDto mbxDet);
        ProcessResult<StatusDto> RemoveUserSendAsPermission(int mailboxId, ExchangeRecipientListDto mbxDet);
        ProcessResult<GridResultsDto<ExchangeMailboxAccessPermissionGridDto>> GetUserSendAsPermission(int mailboxId);
        ProcessResult<ExchangeMailboxForwardingDto> GetUserForwardingAddress(int mailboxId);
        ProcessResult<StatusDto> UpdateUserForwardingAddress(int mailboxId, ExchangeMailboxForwardingDto mbxDet);
        ProcessResult<ExchangeUserStatsDto> GetExchangeUserStatistics(int mailboxId);
        ProcessResult<ExchangeMailboxLitigationHoldDto> GetMailboxLitigationHoldSettings(int mailboxId);
        ProcessResult<StatusDto> UpdateMailboxLitigationHoldSettings(int mailboxId, LitigationHoldSettingsDto mbxLitigationHoldSettingsDto);
        ProcessResult<GridResultsDto<ExchangeMailboxMembershipGridDto>> GetAllListsOfUserMailbox(int mailboxId);
        ProcessResult<StatusDto> AddUserMailboxToList(int mailboxId, ExchangeRecipientListDto input);
        ProcessResult<StatusDto> RemoveUserMailboxFromList(int mailboxId, ExchangeRecipientListDto input);
        /// <summary>
        /// Checks one organization's recipients before a bulk mailbox run and returns the findings
        /// as a list of ExchangeBulkMailboxFeasibilityDto.
        /// </summary>
        ProcessResult<List<ExchangeBulkMailboxFeasibilityDto>> CheckBulkMailboxFeasibility(int organizationId, List<ExchangeRecipientDto> recipients);
        /// <summary>
        /// Keyed by resourceId rather than a mailbox id, it returns the allowed or denied IP
        /// address entries.
        /// </summary>
        ProcessResult<List<AllowOrDenyIpAddressDto>> GetAllowOrDenyIpAddressByResource(int resourceId);
        ProcessResult<StatusDto> SetUserAutoReplyConfiguration(int mailboxId, ExchangeMailboxOutOfOfficeDto mbxDet);
        ProcessResult<ExchangeMailboxOutOfOfficeDto> GetMailboxAutoReplyConfiguration(int mailboxId);
        /// <summary>
        /// The only member here that returns a bare bool rather than a ProcessResult. It takes the
        /// API user, an operation type string and the mailbox.
        /// </summary>
        bool CheckChildOperationPresent(int apiUserId, string operationType, int mailboxId);
        /// <summary>
        /// The export request returns a QueuedOperationDto. GetPstQueuedOp later fetches a
        /// mailbox's queued operation by a type string.
        /// </summary>
        ProcessResult<QueuedOperationDto> CreateExgPstExportRequest(ExchangeMailboxExportRequestDto inputDto);
        /// <summary>
        /// Export and import statistics are looked up by server role id and mailbox id, while the
        /// clean-up settings need only the server role id.
        /// </summary>
        ProcessResult<ExchangePstStatsDto> GetExgMbExportReqStatModel(int serverRoleId, int mailboxId);
        ProcessResult<ExchangePstCleanUpSettingsDto> GetExgMbCleanUpSettings(int serverRoleId);
        /// <summary>
        /// Import returns a StatusDto rather than the QueuedOperationDto that the export request
        /// returns.
        /// </summary>
        ProcessResult<StatusDto> CreateExgPstImportRequest(ExchangeMailboxImportRequestDto inputDto);
        ProcessResult<ExchangePstStatsDto> GetExgMbImportReqStatModel(int serverRoleId, int mailboxId);
        ProcessResult<QueuedOperationDto> GetPstQueuedOp(int mailboxId, string opType);
        /// <summary>
        /// The new mailbox type is passed as a plain string.
        /// </summary>
        ProcessResult<StatusDto> ChangeMailboxType(int mailboxId, string mailboxType);
        /// <summary>
        /// Carries the mailbox inside the dto, as SetEmailSignature does. GetAccountExpiryDate can
        /// yield a null date.
        /// </summary>
        ProcessResult<StatusDto> UpdateAccountExpiryDate(ExchangeUpdateAccountExpiryDateDto accountExpiryDateDto);
        ProcessResult<DateTime?> GetAccountExpiryDate(int mailboxId);
        ProcessResult<ExchangeMailboxEmailSignatureDto> GetEmailSignature(int mailboxId);
        ProcessResult<StatusDto> SetEmailSignature(ExchangeMailboxEmailSignatureDto emailSignatureDto);
    }
}
