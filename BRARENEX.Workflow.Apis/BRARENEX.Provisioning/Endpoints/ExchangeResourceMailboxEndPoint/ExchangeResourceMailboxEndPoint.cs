/*
 * Runs every room and equipment mailbox operation for the executing user behind one check. Find
 * loads the mailbox from the store and throws NotFound when it is missing, is not of a Room or
 * Equipment type, or belongs to an organization outside the caller's scope. Mailbox operations
 * then go through Of to the matching ExchangeServicesTransaction method, the same ones user
 * mailboxes use, and return its Result. Calendar operations instead read or write one setting of
 * the resource's CalendarProcessing on the Exchange server through ExchangeRecipients, addressed
 * by the mailbox's Identity. Creation makes a directory user and its mailbox and then sets the
 * type; deletion removes the mailbox before its account.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.ActiveDirectory;
using BRARENEX.Workflow.Apis.Models.Authentication;
using BRARENEX.Workflow.Apis.Models.Exchange;
using BRARENEX.Workflow.Apis.Models.Organization;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Transactions.Implementations;

namespace BRARENEX.Provisioning.Endpoints.ExchangeResourceMailboxEndPoint
{
    /// <summary>
    /// Room and equipment mailboxes of the caller's reach: user mailboxes of those types, with
    /// their own account in the directory, and the calendar processing of the resource on the
    /// Exchange server (delegates, policy user lists, booking settings).
    /// </summary>
    public class ExchangeResourceMailboxEndPoint
    {
        /// <summary>
        /// Joined with Get- or Set- to name the Exchange cmdlet, as in Set-CalendarProcessing.
        /// </summary>
        private const string CalendarProcessing = "CalendarProcessing";
        /// <summary>
        /// A stored MailboxType must equal one of these exactly; only the input to
        /// CreateResourceMailbox is matched without regard to case.
        /// </summary>
        private static readonly string[] ResourceTypes = { "Room", "Equipment" };
        /// <summary>
        /// Supplies both the organization that new mailboxes go into and the scope that every
        /// lookup is checked against.
        /// </summary>
        private readonly AuthenticatedUser _executingUser;
        /// <summary>
        /// One transaction object serves all calls on this endpoint.
        /// </summary>
        private readonly ExchangeServicesTransaction _mailboxes = new ExchangeServicesTransaction();

        /// <summary>
        /// The request and its log entry are the caller's; the endpoint works for the executing user.
        /// </summary>
        public ExchangeResourceMailboxEndPoint(HttpRequestMessage request, AuthenticatedUser executingUser, Guid loggerGuid)
        {
            _executingUser = executingUser;
        }

        private static bool IsResource(ExgMailboxDto mailbox)
        {
            // The match is case-sensitive: a stored type of "room" does not count.
            return ResourceTypes.Contains(mailbox.MailboxType);
        }

        private bool InReach(ExgMailboxDto mailbox)
        {
            // A mailbox whose organization is no longer in the store is out of reach.
            var organization = DataStore.Find<OrganizationDto>(mailbox.OrganizationId);
            return organization != null && Organizations.InScope(organization, _executingUser.ConditionalApiUserId);
        }

        private ExgMailboxDto Find(int mailboxId)
        {
            var mailbox = DataStore.Find<ExgMailboxDto>(mailboxId);
            // Missing, wrong type and out of scope all throw the same NotFound, so callers cannot
            // tell them apart.
            if (mailbox == null || !IsResource(mailbox) || !InReach(mailbox))
            {
                throw new SystemLevelException("Resource mailbox not found.", ErrorCodes.NotFound);
            }
            return mailbox;
        }

        /// <summary>
        /// Runs the mailbox transaction on the resource mailbox.
        /// </summary>
        private T Of<T>(int mailboxId, Func<int, ProcessResult<T>> transaction)
        {
            // Called only to throw when the mailbox may not be touched; the transaction then works
            // from the id alone.
            Find(mailboxId);
            return transaction(mailboxId).Result;
        }

        /// <summary>
        /// The account of the resource in the caller's organization, then its mailbox of the type.
        /// </summary>
        public ExgMailboxDto CreateResourceMailbox(ExchangeResourceMailboxDto input)
        {
            // The organization comes from the caller, not from the input.
            var organization = Organizations.FindWithExchange(_executingUser.OrganizationId, _executingUser.ConditionalApiUserId);
            // Input "room" or "ROOM" maps to "Room", so the type stored later matches IsResource
            // exactly.
            var type = ResourceTypes.FirstOrDefault(t => string.Equals(t, input.ResourceType, StringComparison.OrdinalIgnoreCase));
            // Checked before anything is created, so a bad type leaves no account or mailbox
            // behind.
            if (type == null)
            {
                throw new SystemLevelException("The resource type is Room or Equipment.", ErrorCodes.InvalidData);
            }
            // The alias becomes the account's SystemName.
            var account = DirectoryObjects.Add(new ActiveDirectoryObjectDto { OrganizationId = organization.Id, SystemName = input.Alias, DisplayName = input.DisplayName }, ActiveDirectoryObjectDto.User);
            // The mailbox is made for the new account first and switched to the resource type only
            // afterwards.
            var mailbox = _mailboxes.AddExgMailbox(new ExgAddMailboxDto { ObjectId = account.Id, DisplayName = input.DisplayName }).Result;
            _mailboxes.ChangeMailboxType(mailbox, type);
            return mailbox;
        }

        public ExgMailboxDto GetResourceMailbox(int exgMailboxId)
        {
            // A plain read still goes through Find, so it follows the same NotFound rule.
            return Find(exgMailboxId);
        }

        public GridResultsDto<ExgMailboxGridDto> GetAllResourceMailbox(ExchangeResourceMailboxSearchDto searchDto)
        {
            // InReach looks the organization up in the store each time the filter is asked about a
            // mailbox.
            return ExchangeServicesTransaction.Search(searchDto, m => IsResource(m) && InReach(m));
        }

        public StatusDto UpdateResourceMailbox(int exgMailboxId, ExgMailboxEnableDisableDto input)
        {
            return Of(exgMailboxId, id => _mailboxes.UpdateExgMailboxEnableDisable(id, input));
        }

        /// <summary>
        /// The mailbox goes with its account, which exists only for it.
        /// </summary>
        public void DeleteResourceMailbox(int exgMailboxId)
        {
            var mailbox = Find(exgMailboxId);
            // Find runs first, so the account's ObjectId is known before the mailbox record goes.
            _mailboxes.DeleteExgMailbox(exgMailboxId);
            // The account is deleted only after its mailbox, through a one-item list.
            DirectoryObjects.Delete(new List<ActiveDirectoryObjectDto> { DirectoryObjects.Find(mailbox.ObjectId, 0, ActiveDirectoryObjectDto.User) });
        }

        public ExgArchiveMailboxDto CreateArchiveResourceMailbox(int mailboxId, CreateArchiveMailboxDto arcMbxDet)
        {
            return Of(mailboxId, id => _mailboxes.AddArchiveMailbox(id, arcMbxDet));
        }

        public ExgArchiveMailboxDto GetArchiveResourceMailboxSettings(int mailboxId)
        {
            // A method group: Of hands it the id unchanged.
            return Of(mailboxId, _mailboxes.GetArchiveMailboxSetting);
        }

        public StatusDto UpdateArchiveResourceMailbox(int mailboxId, UpdateArchiveMailboxDto arcMbxDet)
        {
            return Of(mailboxId, id => _mailboxes.UpdateExgArchiveMailbox(id, arcMbxDet));
        }

        public StatusDto UpdateArchiveResourceMailboxStatus(int mailboxId, bool isDisabledArchiveMailbox)
        {
            // The flag is inverted: true disables, so SetArchiveStatus gets false, and false
            // enables.
            return Of(mailboxId, id => ExchangeServicesTransaction.SetArchiveStatus(id, !isDisabledArchiveMailbox));
        }

        public StatusDto UpdateResourceMailboxGeneralProperties(int mailboxId, UpdateUserGeneralPropertiesDto input)
        {
            return Of(mailboxId, id => _mailboxes.UpdateExgMailboxGeneralProperties(id, input));
        }

        public ExgGeneralPropertiesDto GetResourceMailboxGeneralProperties(int mailboxId)
        {
            return Of(mailboxId, _mailboxes.GetUserMailboxGeneralProperties);
        }

        public ExgMailboxAdvancedPropertiesDto GetAdvancedPropertiesOfResourceMailbox(int mailboxId)
        {
            return Of(mailboxId, _mailboxes.GetUserMailboxAdvancedProperties);
        }

        public StatusDto UpdateAdvancedPropertiesOfResourceMailbox(int mailboxId, UserMailboxAdvancedPropertiesDto input)
        {
            return Of(mailboxId, id => _mailboxes.UpdateUserMailboxAdvancedProperties(id, input));
        }

        public ExchangeMailboxEmailAddressResultDto GetResourceMailboxEmailAddresses(int mailboxId)
        {
            return Of(mailboxId, _mailboxes.GetExchangeUserMailboxEmailAddresses);
        }

        public StatusDto AddResourceMailboxEmailAddres(int mailboxId, AddUserMailboxEmailAddressDto mbxDet)
        {
            return Of(mailboxId, id => _mailboxes.AddExchangeUserMailboxEmailAddresses(id, mbxDet));
        }

        public StatusDto DeleteResourceMailboxEmailAddress(int mailboxId, DeleteUserMailboxEmailAddressDto mbxDet)
        {
            return Of(mailboxId, id => _mailboxes.DeleteExchangeUserMailboxEmailAddresses(id, mbxDet));
        }

        public StatusDto SetPrimaryEmailAddressForResourceMailbox(int mailboxId, SetPrimaryEmailAddressDto mbxDet)
        {
            return Of(mailboxId, id => _mailboxes.SetPrimaryExchangeUserMailboxEmailAddresses(id, mbxDet));
        }

        public ExgAddSendOnBehalfDto GetResourceMailboxSendOnBehalfUsers(int mailboxId)
        {
            return Of(mailboxId, _mailboxes.GetUserSendOnBehalfUsers);
        }

        public bool AddResourceMailboxSendOnBehalfUsers(int mailboxId, ExchangeRecipientListDto mbxDet)
        {
            // Unlike the other add calls, this one answers with a bool.
            return Of(mailboxId, id => _mailboxes.AddUserSendOnBehalfUsers(id, mbxDet));
        }

        public StatusDto RemoveResourceMailboxSendOnBehalfUsers(int mailboxId, ExchangeRecipientListDto mbxDet)
        {
            return Of(mailboxId, id => _mailboxes.RemoveUserSendOnBehalfUsers(id, mbxDet));
        }

        public ExchangeMessageDeliveryRestrictionDto GetResourceMailboxAcceptedSenders(int mailboxId)
        {
            return Of(mailboxId, _mailboxes.GetUserAcceptedSenders);
        }

        public StatusDto AddResourceMailboxAcceptedSenders(int mailboxId, ExchangeRecipientListDto mbxDet)
        {
            return Of(mailboxId, id => _mailboxes.AddUserAcceptedSenders(id, mbxDet));
        }

        public StatusDto RemoveResourceMailboxAcceptedSenders(int mailboxId, ExchangeRecipientListDto mbxDet)
        {
            return Of(mailboxId, id => _mailboxes.RemoveUserAcceptedSenders(id, mbxDet));
        }

        public ExchangeMessageDeliveryRestrictionDto GetResourceMailboxRejectedSenders(int mailboxId)
        {
            return Of(mailboxId, _mailboxes.GetUserRejectedSenders);
        }

        public StatusDto AddResourceMailboxRejectedSenders(int mailboxId, ExchangeRecipientListDto mbxDet)
        {
            return Of(mailboxId, id => _mailboxes.AddUserRejectedSenders(id, mbxDet));
        }

        public StatusDto RemoveResourceMailboxRejectedSenders(int mailboxId, ExchangeRecipientListDto mbxDet)
        {
            return Of(mailboxId, id => _mailboxes.RemoveUserRejectedSenders(id, mbxDet));
        }

        public GridResultsDto<ExchangeMailboxAccessPermissionGridDto> GetResourceMailboxFullAccessPermissions(int mailboxId)
        {
            return Of(mailboxId, _mailboxes.GetUserFullAccessPermission);
        }

        public StatusDto AddResourceMailboxFullAccessPermissions(int mailboxId, ExchangeRecipientListDto mbxDet)
        {
            return Of(mailboxId, id => _mailboxes.AddUserFullAccessPermission(id, mbxDet));
        }

        public StatusDto RemoveResourceMailboxFullAccessPermissions(int mailboxId, ExchangeRecipientListDto mbxDet)
        {
            return Of(mailboxId, id => _mailboxes.RemoveUserFullAccessPermission(id, mbxDet));
        }

        public StatusDto AddResourceMailboxSendAsPermissions(int mailboxId, ExchangeRecipientListDto mbxDet)
        {
            return Of(mailboxId, id => _mailboxes.AddUserSendAsPermission(id, mbxDet));
        }

        public StatusDto RemoveResourceMailboxSendAsPermissions(int mailboxId, ExchangeRecipientListDto mbxDet)
        {
            return Of(mailboxId, id => _mailboxes.RemoveUserSendAsPermission(id, mbxDet));
        }

        public GridResultsDto<ExchangeMailboxAccessPermissionGridDto> GetResourceMailboxSendAsPermissions(int mailboxId)
        {
            return Of(mailboxId, _mailboxes.GetUserSendAsPermission);
        }

        public ExchangeMailboxForwardingDto GetResourceMailboxForwardingOptions(int mailboxId)
        {
            return Of(mailboxId, _mailboxes.GetUserForwardingAddress);
        }

        public StatusDto UpdateResourceMailboxForwardingOptions(int mailboxId, ExchangeMailboxForwardingDto mbxDet)
        {
            return Of(mailboxId, id => _mailboxes.UpdateUserForwardingAddress(id, mbxDet));
        }

        public ExchangeUserStatsDto UserMailboxStatistics(int mailboxId)
        {
            return Of(mailboxId, _mailboxes.GetExchangeUserStatistics);
        }

        public GridResultsDto<ExchangeMailboxMembershipGridDto> GetAllListsOfUserMailbox(int mailboxId)
        {
            return Of(mailboxId, _mailboxes.GetAllListsOfUserMailbox);
        }

        public StatusDto AddUserMailboxToList(int mailboxId, ExchangeRecipientListDto input)
        {
            return Of(mailboxId, id => _mailboxes.AddUserMailboxToList(id, input));
        }

        public StatusDto RemoveUserMailboxToList(int mailboxId, ExchangeRecipientListDto input)
        {
            return Of(mailboxId, id => _mailboxes.RemoveUserMailboxFromList(id, input));
        }

        /// <summary>
        /// The recipients of a user list of the resource's calendar processing.
        /// </summary>
        private List<ExchangeRecipientDto> Calendar(int mailboxId, string property)
        {
            // Find runs first, so an out-of-reach mailbox never reaches the Exchange server.
            var mailbox = Find(mailboxId);
            // The property name, such as BookInPolicy, picks which recipient list of the calendar
            // processing is read.
            return ExchangeRecipients.List<ExchangeRecipientDto>(mailbox.OrganizationId, ManagedServers.Exchange, CalendarProcessing, mailbox.Identity, property);
        }

        private void ChangeCalendar(int mailboxId, string property, ExchangeRecipientListDto input, bool add)
        {
            var mailbox = Find(mailboxId);
            // An add of true adds the given recipients and false removes them; all four lists
            // share this one path.
            ExchangeRecipients.Change(mailbox.OrganizationId, ManagedServers.Exchange, CalendarProcessing, mailbox.Identity, property, input.Recipients, add);
        }

        public void AddResourceMailboxDelegates(int mailboxId, ExchangeRecipientListDto input)
        {
            // Property names must match the Exchange CalendarProcessing parameter names exactly.
            ChangeCalendar(mailboxId, "ResourceDelegates", input, true);
        }

        /// <summary>
        /// The delegates become the given recipients.
        /// </summary>
        public void UpdateResourceMailboxDelegates(int mailboxId, ExchangeRecipientListDto input)
        {
            var mailbox = Find(mailboxId);
            // Recipients become their directory SystemNames in the mailbox's organization before
            // they are written.
            var delegates = ExchangeRecipients.Resolve(mailbox.OrganizationId, input.Recipients, null).Select(o => o.SystemName).ToList();
            // The whole list goes in one Set call, so with A and B as delegates an input of C
            // leaves only C.
            ExchangeRecipients.Write(ManagedServers.Exchange, "Set-" + CalendarProcessing, mailbox.Identity, new { ResourceDelegates = delegates });
        }

        public List<ExchangeRecipientDto> GetResourceMailboxDelegates(int mailboxId)
        {
            return Calendar(mailboxId, "ResourceDelegates");
        }

        public void RemoveResourceMailboxDelegates(int mailboxId, ExchangeRecipientListDto input)
        {
            ChangeCalendar(mailboxId, "ResourceDelegates", input, false);
        }

        public void AddResourceMailboxBookInPolicyRequestPolicy(int mailboxId, ExchangeRecipientListDto input)
        {
            ChangeCalendar(mailboxId, "BookInPolicy", input, true);
        }

        public List<ExchangeRecipientDto> GetResourceMailboxBookInPolicyUsersPolicy(int mailboxId)
        {
            return Calendar(mailboxId, "BookInPolicy");
        }

        public void RemoveResourceMailboxBookInPolicyRequestPolicy(int mailboxId, ExchangeRecipientListDto input)
        {
            ChangeCalendar(mailboxId, "BookInPolicy", input, false);
        }

        public void AddResourceMailboxRequestInPolicy(int mailboxId, ExchangeRecipientListDto input)
        {
            ChangeCalendar(mailboxId, "RequestInPolicy", input, true);
        }

        public List<ExchangeRecipientDto> GetResourceMailboxRequestInPolicy(int mailboxId)
        {
            return Calendar(mailboxId, "RequestInPolicy");
        }

        public void RemoveResourceMailboxRequestInPolicy(int mailboxId, ExchangeRecipientListDto input)
        {
            ChangeCalendar(mailboxId, "RequestInPolicy", input, false);
        }

        public void AddResourceMailboxOutPolicyUsers(int mailboxId, ExchangeRecipientListDto input)
        {
            // These out-policy methods work on the RequestOutOfPolicy property.
            ChangeCalendar(mailboxId, "RequestOutOfPolicy", input, true);
        }

        public List<ExchangeRecipientDto> GetResourceMailboxOutPolicyUsers(int mailboxId)
        {
            return Calendar(mailboxId, "RequestOutOfPolicy");
        }

        public void RemoveResourceMailboxOutPolicyUsers(int mailboxId, ExchangeRecipientListDto input)
        {
            ChangeCalendar(mailboxId, "RequestOutOfPolicy", input, false);
        }

        public void UpdateResourceMaiboxPolicySettings(int mailboxId, ResourceMailboxPropertiesDto input)
        {
            // The whole input is passed as the Set-CalendarProcessing parameters; Find runs inside
            // the argument list, so an out-of-reach mailbox throws before the write.
            ExchangeRecipients.Write(ManagedServers.Exchange, "Set-" + CalendarProcessing, Find(mailboxId).Identity, input);
        }

        public ResourceMailboxPropertiesDto GetResourceMaiboxPolicySettings(int mailboxId)
        {
            // The Get-CalendarProcessing output for the mailbox is read into the settings object.
            return ExchangeRecipients.Read<ResourceMailboxPropertiesDto>(ManagedServers.Exchange, "Get-" + CalendarProcessing, Find(mailboxId).Identity);
        }
    }
}
