/*
 * Mailbox operations. Each takes a mailbox id, loads the record with FindMailbox (NotFound when
 * absent), then runs or reads an Exchange command by the mailbox's Identity, or works on the
 * mailbox's user in the directory through ObjectId. Read and Write wrap a single server round
 * trip, and IdentityOn picks how each server role names the mailbox. Values the store mirrors
 * (enabled flag, display name, primary address, type) change on the server first and are then
 * written to the record. PST export and import queue an operation, start a server request named
 * after it, and mark it started; PstStats later reads that request back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BRARENEX.DAL;
using BRARENEX.Exchange.Jobs.Constants;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.ActiveDirectory;
using BRARENEX.Workflow.Apis.Models.Exchange;
using BRARENEX.Workflow.Apis.Models.QueuedOperation;
using BRARENEX.Workflow.Apis.Models.Server;
using BRARENEX.Workflow.Apis.Models.ServerRoles;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;
using Newtonsoft.Json.Linq;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// User mailboxes: the panel's record, the mailbox on the Exchange server, and its user in
    /// the directory.
    /// </summary>
    public partial class ExchangeServicesTransaction : IExgMailboxTransaction, IExchangeUserPhotoTransaction, IExchangeResourceMailboxTransaction
    {
        /// <summary>
        /// Noun for the address commands run on user mailboxes.
        /// </summary>
        private const string Mailbox = "Mailbox";
        /// <summary>
        /// Noun used for membership changes on distribution lists, paired with Members.
        /// </summary>
        private const string DistributionGroup = "DistributionGroup";
        private const string Members = "Members";
        /// <summary>
        /// Index 0, Regular, is the type every new mailbox gets; ChangeMailboxType accepts only
        /// these four, compared case-insensitively.
        /// </summary>
        private static readonly string[] MailboxTypes = { "Regular", "Shared", "Room", "Equipment" };
        /// <summary>
        /// Matched case-sensitively by Contains in SetUserAutoReplyConfiguration, so disabled is
        /// rejected while Disabled is accepted.
        /// </summary>
        private static readonly string[] AutoReplyStates = { "Enabled", "Disabled", "Scheduled" };

        /// <summary>
        /// Throws NotFound rather than returning null, which lets callers chain .Identity or
        /// .ObjectId.
        /// </summary>
        internal static ExgMailboxDto FindMailbox(int mailboxId)
        {
            var mailbox = DataStore.Find<ExgMailboxDto>(mailboxId);
            if (mailbox == null)
            {
                throw new SystemLevelException("Mailbox not found.", ErrorCodes.NotFound);
            }
            return mailbox;
        }

        private static ProcessResult<T> Done<T>(T result)
        {
            return new ProcessResult<T>(result);
        }

        /// <summary>
        /// Always reports success; failures leave these methods as SystemLevelException, except the
        /// PST import check, which returns a failed status.
        /// </summary>
        private static ProcessResult<StatusDto> Done(string message)
        {
            return Done(new StatusDto { IsSuccess = true, Message = message });
        }

        /// <summary>
        /// The mailbox as the server knows it: the directory by its user's account name, which a
        /// rename changes; the other servers by the mailbox's identity.
        /// </summary>
        internal static string IdentityOn(ExgMailboxDto mailbox, string role)
        {
            // Every role except the directory gets the stored Identity, which is set to the user's
            // account name when the mailbox is created.
            if (role != ManagedServers.ActiveDirectory)
            {
                return mailbox.Identity;
            }
            // For the directory, the user and its organization are looked up on each call, so the
            // name reflects the user as currently stored.
            var user = DirectoryObjects.Find(mailbox.ObjectId, 0, ActiveDirectoryObjectDto.User);
            return DirectoryObjects.Identity(user, Organizations.Find(user.OrganizationId, null));
        }

        /// <summary>
        /// Reads the mailbox's object from a server as T.
        /// </summary>
        private static ProcessResult<T> Read<T>(int mailboxId, string role, string command)
        {
            // The identity depends on the role, so a directory read such as Get-ADUser uses the
            // account-based name.
            return Done(ExchangeRecipients.Read<T>(role, command, IdentityOn(FindMailbox(mailboxId), role)));
        }

        /// <summary>
        /// Sends the values as the Exchange command for the mailbox.
        /// </summary>
        private static ProcessResult<StatusDto> Write(int mailboxId, string command, object values, string message)
        {
            // Always targets the Exchange role with the stored Identity; directory writes such as
            // the account expiry call ExchangeRecipients.Write directly instead.
            ExchangeRecipients.Write(ManagedServers.Exchange, command, FindMailbox(mailboxId).Identity, values);
            return Done(message);
        }

        public ProcessResult<ExgMailboxDto> AddExgMailbox(ExgAddMailboxDto input)
        {
            var user = DirectoryObjects.Find(input.ObjectId, 0, ActiveDirectoryObjectDto.User);
            var organization = Organizations.FindWithExchange(user.OrganizationId, null);
            // A user may have only one mailbox, checked through the store by ObjectId before
            // anything is sent to the server.
            if (DataStore.Find<ExgMailboxDto>(m => m.ObjectId == user.Id) != null)
            {
                throw new SystemLevelException("The user has a mailbox already.", ErrorCodes.AlreadyExist);
            }
            // Identity and Alias are both the account name, and the address is its lower-cased
            // form; account JSmith gives jsmith@ plus SystemDomain. An empty DisplayName falls
            // back to the user's, and the mailbox starts as Regular and enabled.
            var mailbox = new ExgMailboxDto
            {
                OrganizationId = organization.Id,
                ObjectId = user.Id,
                Identity = user.SystemName,
                Alias = user.SystemName,
                DisplayName = string.IsNullOrEmpty(input.DisplayName) ? user.DisplayName : input.DisplayName,
                PrimarySmtpAddress = user.SystemName.ToLowerInvariant() + "@" + organization.SystemDomain,
                MailboxType = MailboxTypes[0],
                IsEnabled = true
            };
            // Passes false to DatabaseOf for the mailbox database; the archive path below passes
            // true. EmailAddresses holds only the new primary address.
            ManagedServers.Run(ManagedServers.Exchange, "New-Mailbox", new
            {
                mailbox.Identity,
                Organization = organization.SystemName,
                mailbox.Alias,
                mailbox.DisplayName,
                mailbox.PrimarySmtpAddress,
                EmailAddresses = new List<string> { mailbox.PrimarySmtpAddress },
                Database = ExgConfTransaction.DatabaseOf(organization, false)
            });
            // The record is inserted only after the server command, and the caller gets back
            // whatever Insert returns.
            return Done(DataStore.Insert(mailbox));
        }

        public ProcessResult<StatusDto> UpdateExgMailboxEnableDisable(int exgMailboxId, ExgMailboxEnableDisableDto input)
        {
            var mailbox = FindMailbox(exgMailboxId);
            // Asking for the state the mailbox already has fails with PreconditionFailed, so no
            // server call is made.
            if (mailbox.IsEnabled == input.IsEnabled)
            {
                throw new SystemLevelException("The mailbox is " + (input.IsEnabled ? "enabled" : "disabled") + " already.", ErrorCodes.PreconditionFailed);
            }
            // AccountDisabled is the inverse of the requested IsEnabled.
            ManagedServers.Run(ManagedServers.Exchange, "Set-Mailbox", new { mailbox.Identity, AccountDisabled = !input.IsEnabled });
            mailbox.IsEnabled = input.IsEnabled;
            DataStore.Update(mailbox);
            return Done(input.IsEnabled ? "Mailbox enabled." : "Mailbox disabled.");
        }

        public ProcessResult<ExgMailboxDto> GetExgMailboxDetails(int exgMailboxId)
        {
            return Done(FindMailbox(exgMailboxId));
        }

        /// <summary>
        /// Takes the mailbox off the user; the user stays in the directory.
        /// </summary>
        public ProcessResult<StatusDto> DeleteExgMailbox(int exgMailboxId)
        {
            var mailbox = FindMailbox(exgMailboxId);
            // The server command runs first, then the store record is deleted; the directory user
            // is left alone.
            ManagedServers.Run(ManagedServers.Exchange, "Disable-Mailbox", new { mailbox.Identity });
            DataStore.Delete<ExgMailboxDto>(exgMailboxId);
            return Done("Mailbox deleted.");
        }

        public ProcessResult<GridResultsDto<ExgMailboxGridDto>> GetAllExgUsers(ExgMailboxSearchDto searchDto)
        {
            // The filter accepts every mailbox, so only the search terms and organization narrow
            // the result.
            return Done(Search(searchDto, m => true));
        }

        /// <summary>
        /// One page of the mailboxes that the search and the filter find.
        /// </summary>
        internal static GridResultsDto<ExgMailboxGridDto> Search(ExgMailboxSearchDto searchDto, Func<ExgMailboxDto, bool> filter)
        {
            // An OrganizationId of 0 means every organization. The term may match the display
            // name, alias or primary address.
            var found = DataStore.Where<ExgMailboxDto>(m => (searchDto.OrganizationId == 0 || m.OrganizationId == searchDto.OrganizationId)
                                                          && (m.DisplayName.Matches(searchDto.SearchTerm) || m.Alias.Matches(searchDto.SearchTerm) || m.PrimarySmtpAddress.Matches(searchDto.SearchTerm))
                                                          && filter(m));
            // Sorting and paging apply to the page only; TotalCount counts every match, so 45
            // matches with page size 20 give 20 items and a total of 45.
            return new GridResultsDto<ExgMailboxGridDto>
            {
                Items = found.SortBy(searchDto.SortColumn, searchDto.SortOrder).Page(searchDto.PageNo, searchDto.PageSize).Cast<ExgMailboxGridDto>().ToList(),
                TotalCount = found.Count
            };
        }

        public ProcessResult<StatusDto> UpdateExgMailboxASyncPolicy(int exgMailboxId, UpdateMailboxASyncDto input)
        {
            // The input object is sent whole as the Set-CASMailbox parameters.
            return Write(exgMailboxId, "Set-CASMailbox", input, "ActiveSync policy set.");
        }

        public ProcessResult<ActiveSyncPoliciesDto> GetMailboxASyncPolicy(int exgMailboxId)
        {
            return Read<ActiveSyncPoliciesDto>(exgMailboxId, ManagedServers.Exchange, "Get-CASMailbox");
        }

        public ProcessResult<ExgArchiveMailboxDto> AddArchiveMailbox(int mailboxId, CreateArchiveMailboxDto arcMbxDet)
        {
            // Reads the archive without requiring it; a non-null ArchiveName means an archive
            // exists, which fails with AlreadyExist.
            if (Archive(mailboxId, false).ArchiveName != null)
            {
                throw new SystemLevelException("The mailbox has an archive already.", ErrorCodes.AlreadyExist);
            }
            var mailbox = FindMailbox(mailboxId);
            // Enables the archive with its name and quotas in the database that DatabaseOf returns
            // for archives (true) in the mailbox's organization.
            ExchangeRecipients.Write(ManagedServers.Exchange, "Enable-Mailbox", mailbox.Identity, new { Archive = true, arcMbxDet.ArchiveName, arcMbxDet.ArchiveQuota,
                arcMbxDet.ArchiveWarningQuota, ArchiveDatabase = ExgConfTransaction.DatabaseOf(Organizations.Find(mailbox.OrganizationId, null), true) });
            // Reads back with required true, so this throws NotFound if the server still shows no
            // archive name.
            return Done(Archive(mailboxId, true));
        }

        public ProcessResult<ExgArchiveMailboxDto> GetArchiveMailboxSetting(int mailboxId)
        {
            return Done(Archive(mailboxId, true));
        }

        public ProcessResult<StatusDto> UpdateExgArchiveMailbox(int mailboxId, UpdateArchiveMailboxDto arcMbxDet)
        {
            // Serves only as a precondition: it throws NotFound when there is no archive, and its
            // value is discarded.
            Archive(mailboxId, true);
            return Write(mailboxId, "Set-Mailbox", arcMbxDet, "Archive updated.");
        }

        /// <summary>
        /// A disabled archive keeps its settings on the server.
        /// </summary>
        public ProcessResult<StatusDto> UpdateExgArchiveMailboxStatus(int mailboxId, UpdateArchiveMailboxStatusDto arcMbxDet)
        {
            return SetArchiveStatus(mailboxId, arcMbxDet.Archive);
        }

        internal static ProcessResult<StatusDto> SetArchiveStatus(int mailboxId, bool archive)
        {
            // Same precondition, so enabling or disabling needs an archive that already exists on
            // the server.
            Archive(mailboxId, true);
            return Write(mailboxId, "Set-Mailbox", new { Archive = archive }, archive ? "Archive enabled." : "Archive disabled.");
        }

        private static ExgArchiveMailboxDto Archive(int mailboxId, bool required)
        {
            // Archive presence is judged only by ArchiveName from Get-Mailbox.
            var archive = Read<ExgArchiveMailboxDto>(mailboxId, ManagedServers.Exchange, "Get-Mailbox").Result;
            if (required && archive.ArchiveName == null)
            {
                throw new SystemLevelException("The mailbox has no archive.", ErrorCodes.NotFound);
            }
            return archive;
        }

        public ProcessResult<StatusDto> UpdateExgMailboxGeneralProperties(int mailboxId, UpdateUserGeneralPropertiesDto input)
        {
            // Checked before any lookup, so a blank name fails without touching the store or the
            // servers.
            if (string.IsNullOrWhiteSpace(input.DisplayName))
            {
                throw new SystemLevelException("The display name is required.", ErrorCodes.InvalidData);
            }
            var mailbox = FindMailbox(mailboxId);
            var user = DirectoryObjects.Find(mailbox.ObjectId, 0, ActiveDirectoryObjectDto.User);
            // Email is overwritten with the mailbox's primary address, so a profile update cannot
            // change the address.
            input.Email = mailbox.PrimarySmtpAddress;
            // The directory user is updated first, then the Exchange display name, then the store
            // record.
            DirectoryObjects.ApplyProfile(user, input);
            DirectoryObjects.Update(user);
            ManagedServers.Run(ManagedServers.Exchange, "Set-Mailbox", new { mailbox.Identity, input.DisplayName });
            mailbox.DisplayName = input.DisplayName;
            DataStore.Update(mailbox);
            return Done("General properties updated.");
        }

        public ProcessResult<ExgGeneralPropertiesDto> GetUserMailboxGeneralProperties(int mailboxId)
        {
            var mailbox = FindMailbox(mailboxId);
            // Converting through JObject copies the profile's properties into
            // ExgGeneralPropertiesDto by name; properties absent from the profile keep their
            // defaults.
            var properties = JObject.FromObject(DirectoryObjects.ToProfile(DirectoryObjects.Find(mailbox.ObjectId, 0, ActiveDirectoryObjectDto.User))).ToObject<ExgGeneralPropertiesDto>();
            // The address comes from the store record, not from the directory profile.
            properties.PrimarySmtpAddress = mailbox.PrimarySmtpAddress;
            return Done(properties);
        }

        public ProcessResult<StatusDto> ChangeUserMailboxPassword(int mailboxId, UserMailboxPasswordDto input)
        {
            // Only the directory user's password changes; the mailbox record is untouched.
            DirectoryObjects.SetPassword(DirectoryObjects.Find(FindMailbox(mailboxId).ObjectId, 0, ActiveDirectoryObjectDto.User), input.Password);
            return Done("Password changed.");
        }

        public ProcessResult<ExchangeMailboxEmailAddressResultDto> GetExchangeUserMailboxEmailAddresses(int mailboxId)
        {
            return Done(ExchangeRecipients.Addresses(ManagedServers.Exchange, Mailbox, FindMailbox(mailboxId).Identity));
        }

        public ProcessResult<StatusDto> AddExchangeUserMailboxEmailAddresses(int mailboxId, AddUserMailboxEmailAddressDto mbxDet)
        {
            var mailbox = FindMailbox(mailboxId);
            // Adds the addresses on the server only; the stored primary address stays the same.
            ExchangeRecipients.AddAddresses(Organizations.Find(mailbox.OrganizationId, null), ManagedServers.Exchange, Mailbox, mailbox.Identity, mbxDet.EmailAddresses);
            return Done("Email addresses added.");
        }

        public ProcessResult<StatusDto> DeleteExchangeUserMailboxEmailAddresses(int mailboxId, DeleteUserMailboxEmailAddressDto mbxDet)
        {
            ExchangeRecipients.DeleteAddresses(ManagedServers.Exchange, Mailbox, FindMailbox(mailboxId).Identity, mbxDet.EmailAddresses);
            return Done("Email addresses deleted.");
        }

        public ProcessResult<StatusDto> SetPrimaryExchangeUserMailboxEmailAddresses(int mailboxId, SetPrimaryEmailAddressDto mbxDet)
        {
            var mailbox = FindMailbox(mailboxId);
            ExchangeRecipients.SetPrimary(ManagedServers.Exchange, Mailbox, mailbox.Identity, mbxDet.EmailAddress);
            // The primary is read back from the server and stored, so the record matches the
            // server rather than the input.
            mailbox.PrimarySmtpAddress = ExchangeRecipients.Addresses(ManagedServers.Exchange, Mailbox, mailbox.Identity).PrimarySmtpAddress;
            DataStore.Update(mailbox);
            return Done("Primary address set.");
        }

        /// <summary>
        /// Makes the address the mailbox's primary one, adding it first when the mailbox lacks it.
        /// </summary>
        internal void SetPrimaryAddress(ExgMailboxDto mailbox, string address)
        {
            // The membership test ignores case, so an address already present under different
            // capitals is not added again.
            if (!ExchangeRecipients.Addresses(ManagedServers.Exchange, Mailbox, mailbox.Identity).EmailAddresses.Contains(address, StringComparer.OrdinalIgnoreCase))
            {
                ExchangeRecipients.AddAddresses(Organizations.Find(mailbox.OrganizationId, null), ManagedServers.Exchange, Mailbox, mailbox.Identity, new List<string> { address });
            }
            // This looks the mailbox up again by id and updates that stored copy; the next line
            // keeps the caller's object in step.
            SetPrimaryExchangeUserMailboxEmailAddresses(mailbox.ExgMailboxId, new SetPrimaryEmailAddressDto { EmailAddress = address });
            mailbox.PrimarySmtpAddress = address;
        }

        /// <summary>
        /// T sets the result shape, for example the permission grid rows; the identity depends on
        /// the role through IdentityOn.
        /// </summary>
        private static List<T> Recipients<T>(int mailboxId, string role, string kind, string property) where T : ExchangeRecipientDto, new()
        {
            var mailbox = FindMailbox(mailboxId);
            return ExchangeRecipients.List<T>(mailbox.OrganizationId, role, kind, IdentityOn(mailbox, role), property);
        }

        private static ProcessResult<StatusDto> ChangeRecipients(int mailboxId, string role, string kind, string property, ExchangeRecipientListDto input, bool add)
        {
            var mailbox = FindMailbox(mailboxId);
            // Recipients are passed straight through, with no check that they have an address.
            ExchangeRecipients.Change(mailbox.OrganizationId, role, kind, IdentityOn(mailbox, role), property, input.Recipients, add);
            return Done(add ? "Recipients added." : "Recipients removed.");
        }

        public ProcessResult<ExgAddSendOnBehalfDto> GetUserSendOnBehalfUsers(int mailboxId)
        {
            return Done(new ExgAddSendOnBehalfDto { Recipients = Recipients<ExchangeRecipientDto>(mailboxId, ManagedServers.Exchange, Mailbox, "GrantSendOnBehalfTo") });
        }

        public ProcessResult<bool> AddUserSendOnBehalfUsers(int mailboxId, ExchangeRecipientListDto mbxDet)
        {
            // Reports only IsSuccess, which Done(message) always sets to true.
            return Done(ChangeRecipients(mailboxId, ManagedServers.Exchange, Mailbox, "GrantSendOnBehalfTo", mbxDet, true).Result.IsSuccess);
        }

        public ProcessResult<StatusDto> RemoveUserSendOnBehalfUsers(int mailboxId, ExchangeRecipientListDto mbxDet)
        {
            return ChangeRecipients(mailboxId, ManagedServers.Exchange, Mailbox, "GrantSendOnBehalfTo", mbxDet, false);
        }

        public ProcessResult<ExchangeMessageDeliveryRestrictionDto> GetUserAcceptedSenders(int mailboxId)
        {
            return Done(new ExchangeMessageDeliveryRestrictionDto { Recipients = Recipients<ExchangeRecipientDto>(mailboxId, ManagedServers.Exchange, Mailbox, "AcceptMessagesOnlyFrom") });
        }

        public ProcessResult<StatusDto> AddUserAcceptedSenders(int mailboxId, ExchangeRecipientListDto mbxDet)
        {
            return ChangeRecipients(mailboxId, ManagedServers.Exchange, Mailbox, "AcceptMessagesOnlyFrom", mbxDet, true);
        }

        public ProcessResult<StatusDto> RemoveUserAcceptedSenders(int mailboxId, ExchangeRecipientListDto mbxDet)
        {
            return ChangeRecipients(mailboxId, ManagedServers.Exchange, Mailbox, "AcceptMessagesOnlyFrom", mbxDet, false);
        }

        public ProcessResult<ExchangeMessageDeliveryRestrictionDto> GetUserRejectedSenders(int mailboxId)
        {
            return Done(new ExchangeMessageDeliveryRestrictionDto { Recipients = Recipients<ExchangeRecipientDto>(mailboxId, ManagedServers.Exchange, Mailbox, "RejectMessagesFrom") });
        }

        public ProcessResult<StatusDto> AddUserRejectedSenders(int mailboxId, ExchangeRecipientListDto mbxDet)
        {
            return ChangeRecipients(mailboxId, ManagedServers.Exchange, Mailbox, "RejectMessagesFrom", mbxDet, true);
        }

        public ProcessResult<StatusDto> RemoveUserRejectedSenders(int mailboxId, ExchangeRecipientListDto mbxDet)
        {
            return ChangeRecipients(mailboxId, ManagedServers.Exchange, Mailbox, "RejectMessagesFrom", mbxDet, false);
        }

        private static ProcessResult<GridResultsDto<ExchangeMailboxAccessPermissionGridDto>> Permissions(int mailboxId, string role, string kind, string property)
        {
            var holders = Recipients<ExchangeMailboxAccessPermissionGridDto>(mailboxId, role, kind, property);
            // No paging: TotalCount always equals the number of items.
            return Done(new GridResultsDto<ExchangeMailboxAccessPermissionGridDto> { Items = holders, TotalCount = holders.Count });
        }

        public ProcessResult<GridResultsDto<ExchangeMailboxAccessPermissionGridDto>> GetUserFullAccessPermission(int mailboxId)
        {
            // Full access is read as a MailboxPermission on Exchange, while send-as below is an
            // ADPermission on the directory role.
            return Permissions(mailboxId, ManagedServers.Exchange, "MailboxPermission", "FullAccess");
        }

        public ProcessResult<StatusDto> AddUserFullAccessPermission(int mailboxId, ExchangeRecipientListDto mbxDet)
        {
            return ChangeRecipients(mailboxId, ManagedServers.Exchange, "MailboxPermission", "FullAccess", mbxDet, true);
        }

        public ProcessResult<StatusDto> RemoveUserFullAccessPermission(int mailboxId, ExchangeRecipientListDto mbxDet)
        {
            return ChangeRecipients(mailboxId, ManagedServers.Exchange, "MailboxPermission", "FullAccess", mbxDet, false);
        }

        public ProcessResult<StatusDto> AddUserSendAsPermission(int mailboxId, ExchangeRecipientListDto mbxDet)
        {
            // Runs against the directory role, so IdentityOn names the mailbox by its user's
            // account.
            return ChangeRecipients(mailboxId, ManagedServers.ActiveDirectory, "ADPermission", "SendAs", mbxDet, true);
        }

        public ProcessResult<StatusDto> RemoveUserSendAsPermission(int mailboxId, ExchangeRecipientListDto mbxDet)
        {
            return ChangeRecipients(mailboxId, ManagedServers.ActiveDirectory, "ADPermission", "SendAs", mbxDet, false);
        }

        public ProcessResult<GridResultsDto<ExchangeMailboxAccessPermissionGridDto>> GetUserSendAsPermission(int mailboxId)
        {
            return Permissions(mailboxId, ManagedServers.ActiveDirectory, "ADPermission", "SendAs");
        }

        public ProcessResult<ExgMailboxAdvancedPropertiesDto> GetUserMailboxAdvancedProperties(int mailboxId)
        {
            return Read<ExgMailboxAdvancedPropertiesDto>(mailboxId, ManagedServers.Exchange, "Get-Mailbox");
        }

        public ProcessResult<StatusDto> UpdateUserMailboxAdvancedProperties(int mailboxId, UserMailboxAdvancedPropertiesDto input)
        {
            return Write(mailboxId, "Set-Mailbox", input, "Advanced properties updated.");
        }

        public ProcessResult<StatusDto> UpdateRetentionPolicySetting(int mailboxId, ExchangeRetentionPolicySettingDto input)
        {
            return Write(mailboxId, "Set-Mailbox", input, "Retention policy set.");
        }

        public ProcessResult<ExchangeMailboxForwardingDto> GetUserForwardingAddress(int mailboxId)
        {
            return Read<ExchangeMailboxForwardingDto>(mailboxId, ManagedServers.Exchange, "Get-Mailbox");
        }

        /// <summary>
        /// Mail is forwarded to a recipient of the organization, named by its alias; an empty
        /// address stops forwarding.
        /// </summary>
        public ProcessResult<StatusDto> UpdateUserForwardingAddress(int mailboxId, ExchangeMailboxForwardingDto mbxDet)
        {
            var mailbox = FindMailbox(mailboxId);
            SetForwarding(mailbox.OrganizationId, ManagedServers.Exchange, mailbox.Identity, mbxDet);
            return Done("Forwarding set.");
        }

        internal static void SetForwarding(int organizationId, string role, string identity, ExchangeMailboxForwardingDto mbxDet)
        {
            // The forwarding alias is resolved within the organization only when it is given; the
            // resolved objects are not used.
            if (!string.IsNullOrEmpty(mbxDet.ForwardingAddress))
            {
                ExchangeRecipients.Resolve(organizationId, new[] { new ExchangeRecipientDto { Alias = mbxDet.ForwardingAddress } }, null);
            }
            // The whole input is sent, so an empty address goes to the server as well.
            ExchangeRecipients.Write(role, "Set-Mailbox", identity, mbxDet);
        }

        public ProcessResult<ExchangeUserStatsDto> GetExchangeUserStatistics(int mailboxId)
        {
            return Read<ExchangeUserStatsDto>(mailboxId, ManagedServers.Exchange, "Get-MailboxStatistics");
        }

        public ProcessResult<ExchangeMailboxLitigationHoldDto> GetMailboxLitigationHoldSettings(int mailboxId)
        {
            return Read<ExchangeMailboxLitigationHoldDto>(mailboxId, ManagedServers.Exchange, "Get-Mailbox");
        }

        public ProcessResult<StatusDto> UpdateMailboxLitigationHoldSettings(int mailboxId, LitigationHoldSettingsDto mbxLitigationHoldSettingsDto)
        {
            return Write(mailboxId, "Set-Mailbox", mbxLitigationHoldSettingsDto, "Litigation hold set.");
        }

        /// <summary>
        /// The organization's groups and distribution lists the mailbox's user is a member of.
        /// </summary>
        public ProcessResult<GridResultsDto<ExchangeMailboxMembershipGridDto>> GetAllListsOfUserMailbox(int mailboxId)
        {
            var mailbox = FindMailbox(mailboxId);
            // Directory groups whose MemberIds hold the mailbox's user; GroupId is the directory
            // object's id.
            var groups = DataStore.Where<ActiveDirectoryObjectDto>(o => o.ObjectType == ActiveDirectoryObjectDto.Group && o.MemberIds.Contains(mailbox.ObjectId))
                .Select(g =>
                {
                    var list = ExchangeRecipients.ToRecipient<ExchangeMailboxMembershipGridDto>(g);
                    list.GroupId = g.Id;
                    return list;
                }).ToList();
            // The user's account name, matched below against each list's member aliases.
            var member = DataStore.Find<ActiveDirectoryObjectDto>(mailbox.ObjectId).SystemName;
            // Queries the server for the members of every distribution list in the organization,
            // one call per list; aliases are compared with ==, so case must match. GroupId here is
            // the DistributionListId, so the ids come from two different sources.
            groups.AddRange(DataStore.Where<ExchangeDistributionListDto>(l => l.OrganizationId == mailbox.OrganizationId
                    && ExchangeRecipients.List<ExchangeRecipientDto>(l.OrganizationId, ManagedServers.Exchange, DistributionGroup, l.Alias, Members).Any(r => r.Alias == member))
                .Select(l => new ExchangeMailboxMembershipGridDto { Alias = l.Alias, DisplayName = l.DisplayName, Email = l.PrimarySmtpAddress, GroupId = l.DistributionListId }));
            return Done(new GridResultsDto<ExchangeMailboxMembershipGridDto> { Items = groups, TotalCount = groups.Count });
        }

        public ProcessResult<StatusDto> AddUserMailboxToList(int mailboxId, ExchangeRecipientListDto input)
        {
            return ChangeMemberships(mailboxId, input, true);
        }

        public ProcessResult<StatusDto> RemoveUserMailboxFromList(int mailboxId, ExchangeRecipientListDto input)
        {
            return ChangeMemberships(mailboxId, input, false);
        }

        private static ProcessResult<StatusDto> ChangeMemberships(int mailboxId, ExchangeRecipientListDto input, bool add)
        {
            var mailbox = FindMailbox(mailboxId);
            // Recipients whose alias matches a distribution list of the organization (case
            // ignored) are treated as lists; the rest are resolved as directory groups.
            var lists = DataStore.Where<ExchangeDistributionListDto>(l => l.OrganizationId == mailbox.OrganizationId
                                                                        && input.Recipients.Any(r => string.Equals(r.Alias, l.Alias, StringComparison.OrdinalIgnoreCase)));
            var groups = ExchangeRecipients.Resolve(mailbox.OrganizationId, input.Recipients.Where(r => !lists.Any(l => string.Equals(r.Alias, l.Alias, StringComparison.OrdinalIgnoreCase))), ActiveDirectoryObjectDto.Group);
            // On removal, every group must already contain the mailbox; otherwise NotFound is
            // thrown before any list or group changes. Lists are not checked this way.
            if (!add && groups.Any(g => !g.MemberIds.Contains(mailbox.ObjectId)))
            {
                throw new SystemLevelException("The mailbox is not a member of the list.", ErrorCodes.NotFound);
            }
            // The mailbox is named to the lists by its user's account name.
            var member = new[] { new ExchangeRecipientDto { Alias = DataStore.Find<ActiveDirectoryObjectDto>(mailbox.ObjectId).SystemName } };
            // List memberships change on the server before any directory group is updated.
            lists.ForEach(l => ExchangeRecipients.Change(mailbox.OrganizationId, ManagedServers.Exchange, DistributionGroup, l.Alias, Members, member, add));
            foreach (var group in groups)
            {
                // Removing before adding keeps a single entry, so adding a mailbox that is already
                // a member leaves one id instead of two.
                group.MemberIds.Remove(mailbox.ObjectId);
                if (add)
                {
                    group.MemberIds.Add(mailbox.ObjectId);
                }
                DirectoryObjects.Update(group);
            }
            return Done(add ? "Mailbox added to the lists." : "Mailbox removed from the lists.");
        }

        /// <summary>
        /// The address a bulk-created mailbox gets: its alias when that holds "@", else its user
        /// name when that does, else alias@domain.
        /// </summary>
        internal static string BulkAddress(ExchangeRecipientDto recipient)
        {
            // For example, alias ann with a user name without @ and DomainName d gives ann@d; an
            // alias that already holds @ is used as is.
            return recipient.Alias.Contains("@") ? recipient.Alias
                : recipient.Username.Contains("@") ? recipient.Username
                : recipient.Alias + "@" + recipient.DomainName;
        }

        /// <summary>
        /// Judges each recipient of a bulk create or rename: a free account name, a password the
        /// directory takes when one is given, and a free address of the organization's domains.
        /// </summary>
        public ProcessResult<List<ExchangeBulkMailboxFeasibilityDto>> CheckBulkMailboxFeasibility(int organizationId, List<ExchangeRecipientDto> recipients)
        {
            // Looked up outside the per-recipient try, so an unknown organization fails the whole
            // call rather than one row.
            var organization = Organizations.FindWithExchange(organizationId, null);
            return Done(recipients.Select(r =>
            {
                var feasibility = new ExchangeBulkMailboxFeasibilityDto { Email = BulkAddress(r) };
                // Each recipient stops at its first failing check; the exception's message goes
                // into Message and CanCreate stays false. Only SystemLevelException is caught.
                try
                {
                    // The account name checked is the alias, compared with directory names
                    // case-insensitively.
                    if (DataStore.Find<ActiveDirectoryObjectDto>(o => string.Equals(o.SystemName, r.Alias, StringComparison.OrdinalIgnoreCase)) != null)
                    {
                        throw new SystemLevelException("The account name is taken.", ErrorCodes.AlreadyExist);
                    }
                    if (!string.IsNullOrEmpty(r.Password))
                    {
                        // A password is checked only when one is given.
                        DirectoryObjects.CheckPassword(r.Password);
                    }
                    // The domain is checked before the server lookup, so an address outside the
                    // organization's domains never reaches InUse.
                    ExchangeRecipients.CheckDomain(organization, feasibility.Email);
                    if (ExchangeRecipients.InUse(ManagedServers.Exchange, feasibility.Email))
                    {
                        throw new SystemLevelException("The address is in use.", ErrorCodes.AlreadyExist);
                    }
                    feasibility.CanCreate = true;
                }
                catch (SystemLevelException e)
                {
                    feasibility.Message = e.Message;
                }
                return feasibility;
            }).ToList());
        }

        public ProcessResult<List<AllowOrDenyIpAddressDto>> GetAllowOrDenyIpAddressByResource(int resourceId)
        {
            // Filters by ResourceId alone; no mailbox or resource lookup is made.
            return Done(DataStore.Where<AllowOrDenyIpAddressDto>(a => a.ResourceId == resourceId));
        }

        public ProcessResult<StatusDto> SetUserAutoReplyConfiguration(int mailboxId, ExchangeMailboxOutOfOfficeDto mbxDet)
        {
            if (!AutoReplyStates.Contains(mbxDet.AutoReplyState))
            {
                throw new SystemLevelException("The auto-reply state is one of " + string.Join(", ", AutoReplyStates) + ".", ErrorCodes.InvalidData);
            }
            return Write(mailboxId, "Set-MailboxAutoReplyConfiguration", mbxDet, "Auto-reply set.");
        }

        public ProcessResult<ExchangeMailboxOutOfOfficeDto> GetMailboxAutoReplyConfiguration(int mailboxId)
        {
            return Read<ExchangeMailboxOutOfOfficeDto>(mailboxId, ManagedServers.Exchange, "Get-MailboxAutoReplyConfiguration");
        }

        public bool CheckChildOperationPresent(int apiUserId, string operationType, int mailboxId)
        {
            // Counts only operations in the InProgress or RemoteProcessStarted states.
            return QueuedOperations.Active(mailboxId, operationType).Any(o => o.OperationState == GridOperationStateConstants.InProgress
                                                                           || o.OperationState == GridOperationStateConstants.RemoteProcessStarted);
        }

        /// <summary>
        /// Asks the Exchange server to export the mailbox to a PST file in the given folder.
        /// </summary>
        public ProcessResult<QueuedOperationDto> CreateExgPstExportRequest(ExchangeMailboxExportRequestDto inputDto)
        {
            var mailbox = FindMailbox(inputDto.MailboxId);
            // The folder is checked on the machine running this code.
            if (!Directory.Exists(inputDto.FilePath))
            {
                throw new SystemLevelException("The PST folder does not exist.", ErrorCodes.InvalidData);
            }
            mailbox.FilePath = inputDto.FilePath;
            // The file name is always the alias plus .pst, so repeated exports to the same folder
            // use the same name.
            mailbox.ActualPstFileName = mailbox.Alias + ".pst";
            DataStore.Update(mailbox);
            return Done(StartPst(mailbox, ExchangeOperationTypeConstants.PstExport, Path.Combine(mailbox.FilePath, mailbox.ActualPstFileName)));
        }

        public ProcessResult<StatusDto> CreateExgPstImportRequest(ExchangeMailboxImportRequestDto inputDto)
        {
            var mailbox = FindMailbox(inputDto.MailboxId);
            // Unlike export, a missing file returns a failed status instead of throwing, and
            // nothing is queued.
            if (!File.Exists(inputDto.FilePath))
            {
                return Done(new StatusDto { IsSuccess = false, ErrorCode = ErrorCodes.InvalidData, Message = "The PST file does not exist." });
            }
            StartPst(mailbox, ExchangeOperationTypeConstants.PstImport, inputDto.FilePath);
            return Done("PST import started.");
        }

        private static QueuedOperationDto StartPst(ExgMailboxDto mailbox, string operationType, string filePath)
        {
            var operation = QueuedOperations.Queue(operationType, 0, mailbox.ExgMailboxId, filePath);
            // The request name is the mailbox identity, a backslash, the operation type and the
            // queued operation's id; with id 17 it ends in the type followed by 17, so each
            // request gets its own name.
            operation.RemoteIdentity = mailbox.Identity + "\\" + operationType + operation.QueuedOperationId;
            // The command noun comes from RequestKind for the operation type.
            ManagedServers.Run(ManagedServers.Exchange, "New-" + QueuedOperations.RequestKind(operationType), new
            {
                Identity = operation.RemoteIdentity,
                Mailbox = mailbox.Identity,
                FilePath = filePath
            });
            // Set only after the server call has returned; otherwise the operation keeps the state
            // Queue gave it.
            operation.OperationState = GridOperationStateConstants.RemoteProcessStarted;
            DataStore.Update(operation);
            return operation;
        }

        public ProcessResult<ExchangePstStatsDto> GetExgMbExportReqStatModel(int serverRoleId, int mailboxId)
        {
            return PstStats(serverRoleId, mailboxId, ExchangeOperationTypeConstants.PstExport);
        }

        public ProcessResult<ExchangePstStatsDto> GetExgMbImportReqStatModel(int serverRoleId, int mailboxId)
        {
            return PstStats(serverRoleId, mailboxId, ExchangeOperationTypeConstants.PstImport);
        }

        /// <summary>
        /// The PST file and folder of the mailbox's latest request, and the request's status as
        /// the Exchange server reports it (the operation's state while it reports none).
        /// </summary>
        private static ProcessResult<ExchangePstStatsDto> PstStats(int serverRoleId, int mailboxId, string operationType)
        {
            // The role is only checked for existence; its value is not used.
            FindRole(serverRoleId);
            // Latest means the highest QueuedOperationId among the active operations.
            var operation = LatestPst(mailboxId, operationType);
            var request = QueuedOperations.Request(operation);
            object status;
            // The operation's Data holds the PST file path, so the folder is its directory.
            var folder = Path.GetDirectoryName(operation.Data);
            // FileSize is 0 when the file is absent, and FolderSize sums only the files directly
            // in the folder. Status is the request's Status when the server returns one, otherwise
            // the operation's state.
            return Done(new ExchangePstStatsDto
            {
                FilePath = operation.Data,
                FileSize = File.Exists(operation.Data) ? new FileInfo(operation.Data).Length : 0,
                FolderSize = Directory.Exists(folder) ? new DirectoryInfo(folder).GetFiles().Sum(f => f.Length) : 0,
                Status = request != null && request.TryGetValue("Status", out status) ? Convert.ToString(status) : operation.OperationState
            });
        }

        private static ServerRoleDto FindRole(int serverRoleId)
        {
            var role = DataStore.Find<ServerRoleDto>(r => r.ServerRoleId == serverRoleId);
            if (role == null)
            {
                throw new SystemLevelException("Server role not found.", ErrorCodes.NotFound);
            }
            return role;
        }

        private static QueuedOperationDto LatestPst(int mailboxId, string operationType)
        {
            FindMailbox(mailboxId);
            var operation = QueuedOperations.Active(mailboxId, operationType).OrderByDescending(o => o.QueuedOperationId).FirstOrDefault();
            if (operation == null)
            {
                throw new SystemLevelException("The mailbox has no PST request.", ErrorCodes.NotFound);
            }
            return operation;
        }

        public ProcessResult<ExchangePstCleanUpSettingsDto> GetExgMbCleanUpSettings(int serverRoleId)
        {
            // The role lookup runs inside the predicate, so a missing role throws NotFound as soon
            // as a settings record is compared.
            var settings = DataStore.Find<ExchangePstCleanUpSettingsDto>(s => s.ServerRoleId == FindRole(serverRoleId).ServerRoleId);
            if (settings == null)
            {
                throw new SystemLevelException("The server role has no PST clean-up settings.", ErrorCodes.NotFound);
            }
            return Done(settings);
        }

        public ProcessResult<QueuedOperationDto> GetPstQueuedOp(int mailboxId, string opType)
        {
            // Only the export and import types are accepted.
            if (opType != ExchangeOperationTypeConstants.PstExport && opType != ExchangeOperationTypeConstants.PstImport)
            {
                throw new SystemLevelException("The operation type is PstExport or PstImport.", ErrorCodes.InvalidData);
            }
            return Done(LatestPst(mailboxId, opType));
        }

        public ProcessResult<StatusDto> ChangeMailboxType(int mailboxId, string mailboxType)
        {
            ChangeMailboxType(FindMailbox(mailboxId), mailboxType);
            return Done("Mailbox type changed.");
        }

        internal void ChangeMailboxType(ExgMailboxDto mailbox, string mailboxType)
        {
            // The stored and sent type uses the list's spelling, so shared becomes Shared.
            var type = MailboxTypes.FirstOrDefault(t => string.Equals(t, mailboxType, StringComparison.OrdinalIgnoreCase));
            if (type == null)
            {
                throw new SystemLevelException("The mailbox type is one of " + string.Join(", ", MailboxTypes) + ".", ErrorCodes.InvalidData);
            }
            ManagedServers.Run(ManagedServers.Exchange, "Set-Mailbox", new { mailbox.Identity, Type = type });
            mailbox.MailboxType = type;
            DataStore.Update(mailbox);
        }

        public ProcessResult<StatusDto> UpdateAccountExpiryDate(ExchangeUpdateAccountExpiryDateDto accountExpiryDateDto)
        {
            // The expiry is written to the directory under the user's account-based name.
            ExchangeRecipients.Write(ManagedServers.ActiveDirectory, "Set-ADAccountExpiration", IdentityOn(FindMailbox(accountExpiryDateDto.MailboxId), ManagedServers.ActiveDirectory), accountExpiryDateDto);
            return Done("Account expiry set.");
        }

        public ProcessResult<DateTime?> GetAccountExpiryDate(int mailboxId)
        {
            // Get-ADUser is read into the expiry dto, and only AccountExpirationDate is returned.
            return Done(Read<ExchangeUpdateAccountExpiryDateDto>(mailboxId, ManagedServers.ActiveDirectory, "Get-ADUser").Result.AccountExpirationDate);
        }

        public ProcessResult<ExchangeMailboxEmailSignatureDto> GetEmailSignature(int mailboxId)
        {
            var signature = Read<ExchangeMailboxEmailSignatureDto>(mailboxId, ManagedServers.Exchange, "Get-MailboxMessageConfiguration").Result;
            // MailboxId is taken from the argument, not from the server's answer.
            signature.MailboxId = mailboxId;
            return Done(signature);
        }

        public ProcessResult<StatusDto> SetEmailSignature(ExchangeMailboxEmailSignatureDto emailSignatureDto)
        {
            return Write(emailSignatureDto.MailboxId, "Set-MailboxMessageConfiguration", emailSignatureDto, "Signature set.");
        }

        public ProcessResult<StatusDto> SetUserPhoto(ExchangeMailboxUserPhotoDto input)
        {
            try
            {
                // Decoding only validates the data; the decoded bytes are discarded and the input
                // is sent as received.
                Convert.FromBase64String(input.PictureData);
            }
            catch (FormatException)
            {
                throw new SystemLevelException("The picture is not base64.", ErrorCodes.InvalidData);
            }
            return Write(input.MailboxId, "Set-UserPhoto", input, "Photo set.");
        }

        public ProcessResult<ExchangeMailboxUserPhotoDto> GetUserPhoto(int mailboxId)
        {
            var photo = Read<ExchangeMailboxUserPhotoDto>(mailboxId, ManagedServers.Exchange, "Get-UserPhoto").Result;
            // A null picture means there is no photo, reported as NotFound.
            if (photo.PictureData == null)
            {
                throw new SystemLevelException("The mailbox has no photo.", ErrorCodes.NotFound);
            }
            photo.MailboxId = mailboxId;
            return Done(photo);
        }

        /// <summary>
        /// The photo is cleared on the mailbox's object; Remove-UserPhoto would drop the whole
        /// object on the stand-in.
        /// </summary>
        public ProcessResult<StatusDto> RemoveUserPhoto(int mailboxId)
        {
            // Used as a precondition: removing a photo from a mailbox without one throws NotFound.
            GetUserPhoto(mailboxId);
            return Write(mailboxId, "Set-UserPhoto", new { PictureData = (string)null }, "Photo removed.");
        }
    }
}
