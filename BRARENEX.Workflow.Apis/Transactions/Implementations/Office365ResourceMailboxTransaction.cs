/*
 * Handles room and equipment mailboxes on the Office 365 server. Each has a panel record in
 * DataStore keyed by an identity built from the alias and TenantDomain, and its server state is
 * read and written through ManagedServers and ExchangeRecipients. Creation checks the panel for
 * that identity, runs New-Mailbox and then stores the record with the tenant's subscription id.
 * Most other methods take a record that is already loaded and pass its Identity to a server
 * command, leaving the record unchanged. The recipient lists share Recipients and Change, which
 * differ only in the object kind and the property they name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.ActiveDirectory;
using BRARENEX.Workflow.Apis.Models.Authentication;
using BRARENEX.Workflow.Apis.Models.Exchange;
using BRARENEX.Workflow.Apis.Models.ExchangeServer;
using BRARENEX.Workflow.Apis.Models.Office365;
using BRARENEX.Workflow.Apis.Models.Organization;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// Exchange Online room and equipment mailboxes: the panel's record, and the mailbox, its
    /// recipient lists and its calendar processing on the Office 365 server, where its identity
    /// is alias@tenant (the organization's onmicrosoft.com domain).
    /// </summary>
    public class Office365ResourceMailboxTransaction : IOffice365ResourceMailboxTransaction, IOffice365MailboxTransaction
    {
        /// <summary>
        /// Object kind for mailbox-level lists and for address reads and writes.
        /// </summary>
        private const string Mailbox = "Mailbox";
        /// <summary>
        /// Also joined with "Get-" and "Set-" to name the calendar processing commands.
        /// </summary>
        private const string CalendarProcessing = "CalendarProcessing";
        /// <summary>
        /// Exchange Online's archive quotas: 100 GB, a warning at 90 GB, sending never stopped (-1).
        /// </summary>
        private const long ArchiveQuota = 107374182400;
        /// <summary>
        /// Sent with ArchiveQuota when the archive is enabled, and stored as the record's archive
        /// warning quota.
        /// </summary>
        private const long ArchiveWarningQuota = 96636764160;

        internal static string TenantDomain(OrganizationDto organization)
        {
            // Lowercases the organization's SystemName; for example, "ABC" gives
            // "abc.onmicrosoft.com".
            return organization.SystemName.ToLowerInvariant() + ".onmicrosoft.com";
        }

        public int AddExchangeResourceMailbox(O365ResourceMailboxDto input, int apiUserId)
        {
            var organization = Organizations.Find(input.OrganizationId, null);
            var identity = input.Alias.ToLowerInvariant() + "@" + TenantDomain(organization);
            // Uniqueness is checked only against the panel's records, before any server call.
            if (DataStore.Find<ExchangeResourceMailboxForAdminResponseDto>(m => m.Identity == identity) != null)
            {
                throw new SystemLevelException("The alias is taken.", ErrorCodes.AlreadyExist);
            }
            // Read before the server call. It is null when the tenant has no active subscription,
            // and then ExchangeId is stored as 0.
            var license = GetOrganizationExchangeLicense(organization.Id);
            // The identity also serves as the primary SMTP address and as the only email address
            // given at creation.
            ManagedServers.Run(ManagedServers.Office365, "New-Mailbox", new
            {
                Identity = identity,
                input.Alias,
                input.DisplayName,
                Type = input.ResourceType,
                PrimarySmtpAddress = identity,
                EmailAddresses = new List<string> { identity }
            });
            // Stored only after the server command returns. Name and SamAccountName take the alias
            // as given, not lowercased, and the method returns the new record's id.
            return DataStore.Insert(new ExchangeResourceMailboxForAdminResponseDto
            {
                OrganizationId = organization.Id,
                Alias = input.Alias,
                Name = input.Alias,
                SamAccountName = input.Alias,
                DisplayName = input.DisplayName,
                ResourceType = input.ResourceType,
                Identity = identity,
                PrimarySmtpAddress = identity,
                ExchangeId = license == null ? 0 : license.Id
            }).Id;
        }

        /// <summary>
        /// An active subscription of the organization's Office 365 tenant; null when it has none.
        /// </summary>
        internal static ExchangeLicense GetOrganizationExchangeLicense(int organizationId)
        {
            // Finds the tenant record whose Domain equals the computed tenant domain, then an
            // active subscription of that tenant.
            var domain = TenantDomain(Organizations.Find(organizationId, null));
            var tenant = DataStore.Find<O365OrganizationDto>(o => o.Domain == domain);
            var subscription = tenant == null ? null : DataStore.Find<SubscriptionDto>(s => s.O365OrganizationId == tenant.Id && s.Status == Office365Tenants.Active);
            // Id carries the subscription's O365SubscriptionId and AffiliateId the tenant's
            // CustomerId. With no tenant or no active subscription, the result is null.
            return subscription == null ? null : new ExchangeLicense { Id = subscription.O365SubscriptionId, OrganizationId = organizationId, AffiliateId = tenant.CustomerId };
        }

        public ExchangeResourceMailboxForAdminResponseDto GetOffice365ResourceMailboxDetail(int exgMailboxId)
        {
            // No not-found check is made; the caller gets Find's result as is.
            return DataStore.Find<ExchangeResourceMailboxForAdminResponseDto>(exgMailboxId);
        }

        public ExchangeResourceMailboxForAdminResponseDto GetExchangeResourceMailbox(int mailboxId)
        {
            // Same lookup as the one above; UpdateResourceMailboxProperties,
            // AddResourceMailboxEmailAddresses and AddDelegatesForResourceMailbox load the record
            // through it.
            return DataStore.Find<ExchangeResourceMailboxForAdminResponseDto>(mailboxId);
        }

        public PaginationDataModel<O365ResourceMailboxDto> GetExchangeResourceMailboxs(O365ResourceMailboxSearchDto searchDto, PagingDto pagingDto)
        {
            // Only the given organization's mailboxes are searched, and a match on display name,
            // alias or primary address counts.
            var found = DataStore.Where<ExchangeResourceMailboxForAdminResponseDto>(m => m.OrganizationId == searchDto.OrganizationId
                && (m.DisplayName.Matches(searchDto.SearchTerm) || m.Alias.Matches(searchDto.SearchTerm) || m.PrimarySmtpAddress.Matches(searchDto.SearchTerm)));
            // Sorts first, then skips Offset records.
            var page = found.SortBy(searchDto.SortColumn, searchDto.SortOrder).Skip(pagingDto.Offset);
            // A Limit below 1 returns every record after the offset; otherwise at most Limit
            // records are returned. For example, 30 matches with Offset 20 and Limit 0 give 10
            // records. totalCount is filled only when Count is set, and is 0 otherwise.
            return new PaginationDataModel<O365ResourceMailboxDto>
            {
                records = (pagingDto.Limit < 1 ? page : page.Take(pagingDto.Limit)).Cast<O365ResourceMailboxDto>().ToList(),
                offset = pagingDto.Offset,
                limit = pagingDto.Limit,
                totalCount = pagingDto.Count ? found.Count : 0
            };
        }

        public void DeleteExchangeResourceMailbox(ExchangeResourceMailboxForAdminResponseDto exGMailbox)
        {
            // The server mailbox is removed before the panel record, so a removal that throws
            // leaves the record in place.
            ManagedServers.Run(ManagedServers.Office365, "Remove-Mailbox", new { exGMailbox.Identity });
            DataStore.Delete<ExchangeResourceMailboxForAdminResponseDto>(exGMailbox.Id);
        }

        public void EnableArchiveMailbox(ExchangeResourceMailboxForAdminResponseDto exGMailbox, int apiUserId)
        {
            // Enables the archive with both quotas on the server, then copies the same state into
            // the panel record.
            ExchangeRecipients.Write(ManagedServers.Office365, "Enable-Mailbox", exGMailbox.Identity, new { Archive = true, ArchiveQuota, ArchiveWarningQuota });
            // ArchiveMailboxId is set to the record's own id.
            exGMailbox.ArchiveMailboxId = exGMailbox.Id;
            exGMailbox.ArchiveState = "Enabled";
            exGMailbox.ArchiveWarningQuotaInBytes = ArchiveWarningQuota;
            exGMailbox.ArchiveProhibitSendQuotaInBytes = -1;
            // The stored prohibit send/receive limit takes ArchiveQuota, matching what was sent.
            exGMailbox.ArchiveProhibitSendReceiveQuotaInBytes = ArchiveQuota;
            DataStore.Update(exGMailbox);
        }

        public void EnableDisableArchiveMailbox(ExchangeResourceMailboxForAdminResponseDto exGMailbox, bool enable)
        {
            // Switches Archive on the server and records Enabled or Disabled; the stored quotas
            // are left as they are.
            ExchangeRecipients.Write(ManagedServers.Office365, "Set-Mailbox", exGMailbox.Identity, new { Archive = enable });
            exGMailbox.ArchiveState = enable ? "Enabled" : "Disabled";
            DataStore.Update(exGMailbox);
        }

        public void UpdateResourceMailboxProperties(int mailboxId, UpdateUserGeneralPropertiesDto input, AuthenticatedUser apiUserInformation)
        {
            // A blank or whitespace display name fails before the mailbox is read.
            if (string.IsNullOrWhiteSpace(input.DisplayName))
            {
                throw new SystemLevelException("The display name is required.", ErrorCodes.InvalidData);
            }
            var mailbox = GetExchangeResourceMailbox(mailboxId);
            // The whole input goes to Set-User, but only DisplayName is copied into the panel
            // record.
            ExchangeRecipients.Write(ManagedServers.Office365, "Set-User", mailbox.Identity, input);
            mailbox.DisplayName = input.DisplayName;
            DataStore.Update(mailbox);
        }

        public O365GeneralPropertiesDto GetResourceMailboxGeneralProperties(ExchangeResourceMailboxForAdminResponseDto exgMailbox)
        {
            return ExchangeRecipients.Read<O365GeneralPropertiesDto>(ManagedServers.Office365, "Get-User", exgMailbox.Identity);
        }

        public UserGeneralProfileDto GetLinkedUserProperties(O365GeneralPropertiesDto o365Mailbox)
        {
            // Looks up the linked master account in Active Directory rather than on the Office 365
            // server.
            return ExchangeRecipients.Read<UserGeneralProfileDto>(ManagedServers.ActiveDirectory, "Get-ADUser", o365Mailbox.LinkedMasterAccount);
        }

        public ExgMailboxAdvancedPropertiesDto GetExchangeResourceMailboxAdvancedProperties(ExchangeResourceMailboxForAdminResponseDto exgMailbox, AuthenticatedUser requestInfo, OrganizationDto org)
        {
            return ExchangeRecipients.Read<ExgMailboxAdvancedPropertiesDto>(ManagedServers.Office365, "Get-Mailbox", exgMailbox.Identity);
        }

        public void UpdateResourceMailboxAdvancedProperties(int mailboxId, UserMailboxAdvancedPropertiesDto input, ExchangeResourceMailboxForAdminResponseDto exgMailbox, AuthenticatedUser apiUserInformation)
        {
            // Sends the whole input to Set-Mailbox; the panel record is not changed.
            ExchangeRecipients.Write(ManagedServers.Office365, "Set-Mailbox", exgMailbox.Identity, input);
        }

        public ExchangeMailboxEmailAddressResultDto GetResourceMailboxEmailAddresses(ExchangeResourceMailboxForAdminResponseDto exgMailbox, AuthenticatedUser requestInfo)
        {
            // Addresses come from the server, not from the panel record.
            return ExchangeRecipients.Addresses(ManagedServers.Office365, Mailbox, exgMailbox.Identity);
        }

        /// <summary>
        /// Addresses of the tenant's domain or of the organization's suffixes.
        /// </summary>
        public void AddResourceMailboxEmailAddresses(int mailboxId, AddUserMailboxEmailAddressDto mbxDet, int apiUserId)
        {
            var mailbox = GetExchangeResourceMailbox(mailboxId);
            var organization = Organizations.Find(mailbox.OrganizationId, null);
            // Passes an OrganizationDto whose SystemDomain is the tenant domain, so AddAddresses
            // sees the tenant's domain in place of the organization's own SystemDomain.
            ExchangeRecipients.AddAddresses(new OrganizationDto { Id = organization.Id, SystemDomain = TenantDomain(organization) },
                ManagedServers.Office365, Mailbox, mailbox.Identity, mbxDet.EmailAddresses);
        }

        public void DeleteResourceMailboxEmailAddresses(ExchangeResourceMailboxForAdminResponseDto exgMailbox, DeleteUserMailboxEmailAddressDto mbxDet, int apiUserId)
        {
            // Removes the addresses on the server only; the panel record keeps its
            // PrimarySmtpAddress.
            ExchangeRecipients.DeleteAddresses(ManagedServers.Office365, Mailbox, exgMailbox.Identity, mbxDet.EmailAddresses);
        }

        public void SetPrimaryEmailAddresses(ExchangeResourceMailboxForAdminResponseDto exgMailbox, SetPrimaryEmailAddressDto mbxDet, int apiUserId)
        {
            // After the change, the primary address is read back from the server and stored, so
            // the record holds what the server reports rather than the requested value.
            ExchangeRecipients.SetPrimary(ManagedServers.Office365, Mailbox, exgMailbox.Identity, mbxDet.EmailAddress);
            exgMailbox.PrimarySmtpAddress = ExchangeRecipients.Addresses(ManagedServers.Office365, Mailbox, exgMailbox.Identity).PrimarySmtpAddress;
            DataStore.Update(exgMailbox);
        }

        private static List<ExchangeRecipientDto> Recipients(ExchangeResourceMailboxForAdminResponseDto mailbox, string kind, string property)
        {
            // Every list read uses the mailbox's organization and the Office 365 server; kind
            // names the object and property names the list on it.
            return ExchangeRecipients.List<ExchangeRecipientDto>(mailbox.OrganizationId, ManagedServers.Office365, kind, mailbox.Identity, property);
        }

        private static void Change(ExchangeResourceMailboxForAdminResponseDto mailbox, string kind, string property, ExchangeRecipientListDto input, bool add, string objectType = null)
        {
            // The recipients are added when add is true and removed otherwise. objectType is
            // passed through, and only the MemberOf calls set it.
            ExchangeRecipients.Change(mailbox.OrganizationId, ManagedServers.Office365, kind, mailbox.Identity, property, input.Recipients, add, objectType);
        }

        public List<ExchangeRecipientDto> GetResourceMailboxDelegateUsers(ExchangeResourceMailboxForAdminResponseDto exgMailbox)
        {
            // Send on behalf is kept on the mailbox itself as GrantSendOnBehalfTo.
            return Recipients(exgMailbox, Mailbox, "GrantSendOnBehalfTo");
        }

        public void AddResourceMailboxSendOnBehalfUsers(ExchangeResourceMailboxForAdminResponseDto exgMailbox, ExchangeRecipientListDto input, int apiUserId, AuthenticatedUser requestInfo)
        {
            Change(exgMailbox, Mailbox, "GrantSendOnBehalfTo", input, true);
        }

        public void RemoveResourceMailboxSendOnBehalfUsers(ExchangeResourceMailboxForAdminResponseDto exgMailbox, ExchangeRecipientListDto input, int apiUserId, AuthenticatedUser requestInfo)
        {
            Change(exgMailbox, Mailbox, "GrantSendOnBehalfTo", input, false);
        }

        public List<ExchangeRecipientDto> GetResourceMailboxAcceptedSenders(ExchangeResourceMailboxForAdminResponseDto exgMailbox)
        {
            // Accepted senders are the mailbox's AcceptMessagesOnlyFrom list.
            return Recipients(exgMailbox, Mailbox, "AcceptMessagesOnlyFrom");
        }

        public void AddResourceMailboxAcceptedSenders(ExchangeResourceMailboxForAdminResponseDto exgMailbox, ExchangeRecipientListDto input, int apiUserId, AuthenticatedUser requestInfo)
        {
            Change(exgMailbox, Mailbox, "AcceptMessagesOnlyFrom", input, true);
        }

        public void RemoveResourceMailboxAcceptedSenders(ExchangeResourceMailboxForAdminResponseDto exgMailbox, ExchangeRecipientListDto input, int apiUserId, AuthenticatedUser requestInfo)
        {
            Change(exgMailbox, Mailbox, "AcceptMessagesOnlyFrom", input, false);
        }

        public List<ExchangeRecipientDto> GetResourceMailboxRejectedSenders(ExchangeResourceMailboxForAdminResponseDto exgMailbox)
        {
            // Rejected senders are the mailbox's RejectMessagesFrom list.
            return Recipients(exgMailbox, Mailbox, "RejectMessagesFrom");
        }

        public void AddResourceMailboxRejectedSenders(ExchangeResourceMailboxForAdminResponseDto exgMailbox, ExchangeRecipientListDto input, int apiUserId, AuthenticatedUser requestInfo)
        {
            Change(exgMailbox, Mailbox, "RejectMessagesFrom", input, true);
        }

        public void RemoveResourceMailboxRejectedSenders(ExchangeResourceMailboxForAdminResponseDto exgMailbox, ExchangeRecipientListDto input, int apiUserId, AuthenticatedUser requestInfo)
        {
            Change(exgMailbox, Mailbox, "RejectMessagesFrom", input, false);
        }

        public List<ExchangeRecipientDto> GetUserFullAccessPermission(ExchangeResourceMailboxForAdminResponseDto exgMailbox)
        {
            // Full access is kept under the MailboxPermission kind rather than on the mailbox.
            return Recipients(exgMailbox, "MailboxPermission", "FullAccess");
        }

        public void AddUserFullAccessPermission(ExchangeResourceMailboxForAdminResponseDto exgMailbox, ExchangeRecipientListDto input, int apiUserId, AuthenticatedUser requestInfo)
        {
            Change(exgMailbox, "MailboxPermission", "FullAccess", input, true);
        }

        public void RemoveUserFullAccessPermission(ExchangeResourceMailboxForAdminResponseDto exgMailbox, ExchangeRecipientListDto input, int apiUserId, AuthenticatedUser requestInfo)
        {
            Change(exgMailbox, "MailboxPermission", "FullAccess", input, false);
        }

        /// <summary>
        /// Exchange Online keeps send-as as a recipient permission (Add-RecipientPermission).
        /// </summary>
        public List<ExchangeRecipientDto> GetUserSendAsPermission(ExchangeResourceMailboxForAdminResponseDto exgMailbox)
        {
            return Recipients(exgMailbox, "RecipientPermission", "SendAs");
        }

        public void AddUserSendAsPermission(ExchangeResourceMailboxForAdminResponseDto exgMailbox, ExchangeRecipientListDto input, int apiUserId, AuthenticatedUser requestInfo)
        {
            Change(exgMailbox, "RecipientPermission", "SendAs", input, true);
        }

        public void RemoveUserSendAsPermission(ExchangeResourceMailboxForAdminResponseDto exgMailbox, ExchangeRecipientListDto input, int apiUserId, AuthenticatedUser requestInfo)
        {
            Change(exgMailbox, "RecipientPermission", "SendAs", input, false);
        }

        public ExchangeMailboxForwardingDto GetUserForwardingAddress(ExchangeResourceMailboxForAdminResponseDto exgMailbox)
        {
            // Reads the forwarding settings from the server's mailbox.
            return ExchangeRecipients.Read<ExchangeMailboxForwardingDto>(ManagedServers.Office365, "Get-Mailbox", exgMailbox.Identity);
        }

        public void UpdateUserForwardingAddresses(ExchangeResourceMailboxForAdminResponseDto exgMailbox, ExchangeMailboxForwardingDto mbxDet, int apiUserId, AuthenticatedUser requestInfo)
        {
            // Forwarding is written through ExchangeServicesTransaction.SetForwarding with the
            // mailbox's organization, not through ExchangeRecipients.
            ExchangeServicesTransaction.SetForwarding(exgMailbox.OrganizationId, ManagedServers.Office365, exgMailbox.Identity, mbxDet);
        }

        public ExchangeUserStatsDto GetResourceMailboxStatistics(ExchangeResourceMailboxForAdminResponseDto exgMailbox)
        {
            // Statistics are read live from the server; nothing is stored.
            return ExchangeRecipients.Read<ExchangeUserStatsDto>(ManagedServers.Office365, "Get-MailboxStatistics", exgMailbox.Identity);
        }

        public void AddDelegatesForResourceMailbox(int mailboxId, ExchangeRecipientListDto input, AuthenticatedUser requestInfo, int apiUserId)
        {
            // Loads the record by id first, while the other calendar methods take a record already
            // loaded.
            Change(GetExchangeResourceMailbox(mailboxId), CalendarProcessing, "ResourceDelegates", input, true);
        }

        public List<ExchangeRecipientDto> GetDelegatesForResourceMailbox(ExchangeResourceMailboxForAdminResponseDto exgMailbox)
        {
            // The calendar lists below use the CalendarProcessing kind and name a property of it.
            return Recipients(exgMailbox, CalendarProcessing, "ResourceDelegates");
        }

        public void RemoveDelegatesFromResourceMailbox(ExchangeResourceMailboxForAdminResponseDto exgMailbox, ExchangeRecipientListDto input, int apiUserId, AuthenticatedUser requestInfo)
        {
            Change(exgMailbox, CalendarProcessing, "ResourceDelegates", input, false);
        }

        public void AddResourceMailboxBookInPolicyForUsers(ExchangeResourceMailboxForAdminResponseDto exgMailbox, ExchangeRecipientListDto input, int apiUserId, AuthenticatedUser requestInfo)
        {
            Change(exgMailbox, CalendarProcessing, "BookInPolicy", input, true);
        }

        public List<ExchangeRecipientDto> GetResourceMailboxBookInPolicyUsers(ExchangeResourceMailboxForAdminResponseDto exgMailbox)
        {
            return Recipients(exgMailbox, CalendarProcessing, "BookInPolicy");
        }

        public void RemoveResourceMailboxBookInPolicyUsers(ExchangeResourceMailboxForAdminResponseDto exgMailbox, ExchangeRecipientListDto input, int apiUserId, AuthenticatedUser requestInfo)
        {
            Change(exgMailbox, CalendarProcessing, "BookInPolicy", input, false);
        }

        public void AddResourceMailboxRequestInPolicyForUsers(ExchangeResourceMailboxForAdminResponseDto exgMailbox, ExchangeRecipientListDto input, int apiUserId, AuthenticatedUser requestInfo)
        {
            Change(exgMailbox, CalendarProcessing, "RequestInPolicy", input, true);
        }

        public List<ExchangeRecipientDto> GetResourceMailboxRequestInPolicyUsers(ExchangeResourceMailboxForAdminResponseDto exgMailbox)
        {
            return Recipients(exgMailbox, CalendarProcessing, "RequestInPolicy");
        }

        public void RemoveResourceMailboxRequestInPolicyForUsers(ExchangeResourceMailboxForAdminResponseDto exgMailbox, ExchangeRecipientListDto input, int apiUserId, AuthenticatedUser requestInfo)
        {
            Change(exgMailbox, CalendarProcessing, "RequestInPolicy", input, false);
        }

        public void AddResourceMailboxOutPolicyRequestInPolicyForUsers(ExchangeResourceMailboxForAdminResponseDto exgMailbox, ExchangeRecipientListDto input, int apiUserId, AuthenticatedUser requestInfo)
        {
            // Writes the RequestOutOfPolicy list, as its getter and remover do.
            Change(exgMailbox, CalendarProcessing, "RequestOutOfPolicy", input, true);
        }

        public List<ExchangeRecipientDto> GetResourceMailboxOutPolicyUsers(ExchangeResourceMailboxForAdminResponseDto exgMailbox)
        {
            return Recipients(exgMailbox, CalendarProcessing, "RequestOutOfPolicy");
        }

        public void RemoveResourceMailboxAndUserMBXOutPolicyUsers(ExchangeResourceMailboxForAdminResponseDto exgMailbox, ExchangeRecipientListDto input, int apiUserId, AuthenticatedUser requestInfo)
        {
            Change(exgMailbox, CalendarProcessing, "RequestOutOfPolicy", input, false);
        }

        public void UpdateResourceMaiboxPolicySettings(int mailboxId, ResourceMailboxPropertiesDto input, ExchangeResourceMailboxForAdminResponseDto exgMailbox, int apiUserId, int affiliateId, AuthenticatedUser requestInfo)
        {
            // Sends the whole input to Set-CalendarProcessing; the panel record is not touched.
            ExchangeRecipients.Write(ManagedServers.Office365, "Set-" + CalendarProcessing, exgMailbox.Identity, input);
        }

        public ResourceMailboxPropertiesDto GetExchangeResourceMailboxPolicySettings(ExchangeResourceMailboxForAdminResponseDto exgMailbox)
        {
            // Reads the settings back through Get-CalendarProcessing on the mailbox's identity.
            return ExchangeRecipients.Read<ResourceMailboxPropertiesDto>(ManagedServers.Office365, "Get-" + CalendarProcessing, exgMailbox.Identity);
        }

        /// <summary>
        /// The organization's groups the mailbox is a member of (MemberOf on the server); only
        /// groups join it.
        /// </summary>
        public List<ExchangeRecipientDto> GetUserMailboxLists(ExchangeResourceMailboxForAdminResponseDto exgMailbox)
        {
            return Recipients(exgMailbox, Mailbox, "MemberOf");
        }

        public void AddUserMailboxToList(ExchangeResourceMailboxForAdminResponseDto exgMailbox, ExchangeRecipientListDto input, int apiUserId, AuthenticatedUser requestInfo)
        {
            // Passes ActiveDirectoryObjectDto.Group as objectType, and so does the removal below.
            Change(exgMailbox, Mailbox, "MemberOf", input, true, ActiveDirectoryObjectDto.Group);
        }

        public void RemoveUserMailboxFromList(ExchangeResourceMailboxForAdminResponseDto exgMailbox, ExchangeRecipientListDto input, int apiUserId, AuthenticatedUser requestInfo)
        {
            Change(exgMailbox, Mailbox, "MemberOf", input, false, ActiveDirectoryObjectDto.Group);
        }
    }
}
