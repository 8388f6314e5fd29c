/*
 * Manages Skype accounts of directory users. Each operation loads or creates a SkypeUserDto
 * record, sends a command to the Skype server through ManagedServers.Run, and only then writes the
 * record to DataStore, so a server call that throws leaves the store untouched. Most updates go
 * through Change, which loads the record by Id, applies a delegate, stamps UpdatedBy and stores
 * it; delegate and team-member edits go through Member, which is built on Change. Forwarding,
 * delegates and team members share one server command, SendCallingSettings, so changing any of
 * them resends all three. SIP addresses share one namespace with response-group workflows through
 * SkypeSipAddressTaken.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using BRARENEX.Common.ActionResultTransformer;
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Exceptions;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.ActiveDirectory;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Models.Skype;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// Skype users: directory users of a Skype organization enabled on the Skype server (known
    /// there by sip:address), with their settings kept in the store.
    /// </summary>
    public class SkypeUserTransaction : ISkypeUserTransaction
    {
        /// <summary>
        /// Status that blocks deletion and that UserHasProvisioningIssued counts; it is also one of
        /// the three statuses UpdateSkypeUserProvStatus accepts, and one that keeps the user
        /// enabled on the server.
        /// </summary>
        private const string Issued = "Issued";

        /// <summary>
        /// Scoped to one organization, unlike SkypeSipAddressTaken, which checks every organization
        /// and also workflow primary URIs.
        /// </summary>
        public bool UserSpecifiedSipExists(int organizationId, string sipAddress)
        {
            return DataStore.Find<SkypeUserDto>(u => u.OrganizationId == organizationId && SkypeSipDomainTransaction.Same(u.SipAddress, sipAddress)) != null;
        }

        /// <summary>
        /// Enables the directory user on the Skype server, with the dial plan and the registrar
        /// pool of the hosting provider when they are given. A directory user has one Skype account.
        /// </summary>
        public AddUpdateActionResult AddSkypeUser(SkypeUserDto input, IPrincipal user)
        {
            return AddUpdateActionResult.Of(() =>
            {
                // The organization is resolved first because the address check, the directory
                // lookup and the server command all need it.
                var organization = Organizations.Find(input.OrganizationId, null);
                SkypeSipDomainTransaction.CheckAddress(organization, input.SipAddress);
                var account = DirectoryObjects.Find(input.UserId, organization.Id, ActiveDirectoryObjectDto.User);
                // Two rejections: the directory account already has a record in any organization
                // (only UserId is compared), or a user or workflow of any organization already
                // holds the SIP address.
                if (DataStore.Find<SkypeUserDto>(u => u.UserId == account.Id) != null || SkypeSipAddressTaken(input.SipAddress))
                {
                    throw new SystemLevelException("The directory user or the SIP address has a Skype account already.", ErrorCodes.AlreadyExist);
                }
                var servers = new ServerResourcesReportTransaction();
                // A DialPlanId that matches none of the organization's dial plans gives null, and
                // the command is then sent with DialPlan null rather than failing.
                var dialPlan = servers.ListDialPlansByOrgId(organization.Id).ListDialPlans.FirstOrDefault(d => d.DialPlanId == input.DialPlanId);
                // A HostingProviderId of 0 never matches, so no registrar pool is chosen. For
                // example, HostingProviderId 3 picks the organization's first pool whose
                // HostingProviderId is 3.
                var pool = servers.ListRegistrarPoolsByOrgId(organization.Id).ListRegistrarPools.FirstOrDefault(p => input.HostingProviderId != 0 && p.HostingProviderId == input.HostingProviderId);
                // The server command runs before any store write, so if it throws no record is
                // inserted. Identity and SipAddress are both the sip:-prefixed address.
                ManagedServers.Run(ManagedServers.Skype, "New-CsUser", new
                {
                    Identity = Identity(input),
                    SamAccountName = account.SystemName,
                    Organization = organization.SystemName,
                    SipAddress = Identity(input),
                    RegistrarPool = pool == null ? null : pool.Fqdn,
                    DialPlan = dialPlan == null ? null : dialPlan.Name,
                    Enabled = true
                });
                // Overwrites any caller-supplied Id and server-owned fields before the insert, so
                // the stored record reflects the directory account and this call rather than the
                // request body.
                input.Id = 0;
                input.DisplayName = account.DisplayName;
                input.ProvisioningStatus = "Provisioned";
                input.ServerId = ManagedServers.ServerOf(ManagedServers.Skype).Id;
                input.CreatedBy = NameOf(user);
                // The lists must be non-null: SendCallingSettings and DeleteSkypeUser enumerate
                // Delegates and TeamMembers without null checks.
                input.Delegates = new List<string>();
                input.TeamMembers = new List<string>();
                return DataStore.Insert(input).Id;
            });
        }

        public PagedResultDto<SkypeUserDto> ListSkypeUsers(SkypeUserSearchDto searchDetails)
        {
            // OrganizationId 0 lists users of every organization; the search term is tried against
            // both the SIP address and the display name.
            return QueryExtensions.Paged(DataStore.Where<SkypeUserDto>(u => (searchDetails.OrganizationId == 0 || u.OrganizationId == searchDetails.OrganizationId)
                                                                            && (u.SipAddress.Matches(searchDetails.SearchTerm) || u.DisplayName.Matches(searchDetails.SearchTerm))), searchDetails);
        }

        public SkypeUserDto GetSkypeUserDetails(int skypeUserId)
        {
            var user = DataStore.Find<SkypeUserDto>(skypeUserId);
            ExceptionFactory.ThrowIfNull(user, "Skype user not found.");
            return user;
        }

        /// <summary>
        /// A user whose provisioning is issued to the engineers is not deleted; a deleted user
        /// leaves the other users' delegates and team-call groups.
        /// </summary>
        public OperationStatus DeleteSkypeUser(int skypeUserId)
        {
            return OperationStatus.Of(() =>
            {
                var user = GetSkypeUserDetails(skypeUserId);
                // Checked before the server call, so an Issued user stays both on the server and
                // in the store.
                ExceptionFactory.ThrowIfTrue(user.ProvisioningStatus == Issued, "The user's provisioning is in progress.");
                // The order is server disable, then store delete, then cleanup of other users; a
                // throw from the disable leaves everything unchanged.
                ManagedServers.Run(ManagedServers.Skype, "Disable-CsUser", new { Identity = Identity(user) });
                DataStore.Delete<SkypeUserDto>(skypeUserId);
                // Finds every user that lists the deleted address as a delegate or team member, by
                // exact string equality against the stored address. Member stores the member's own
                // SipAddress spelling, so the values match. Each such user has the address removed
                // from both lists, gets its calling settings resent, and is stored.
                foreach (var other in DataStore.Where<SkypeUserDto>(o => o.Delegates.Concat(o.TeamMembers).Contains(user.SipAddress)))
                {
                    other.Delegates.Remove(user.SipAddress);
                    other.TeamMembers.Remove(user.SipAddress);
                    SendCallingSettings(other);
                    DataStore.Update(other);
                }
            });
        }

        public int UserHasProvisioningIssued(int skypeUserId)
        {
            // Returns a count rather than a bool: 0 when no record has that Id or its status is
            // not Issued.
            return DataStore.Where<SkypeUserDto>(u => u.Id == skypeUserId && u.ProvisioningStatus == Issued).Count;
        }

        public OperationStatus ChangeSkypeUserPassword(int userId, SkypeUserChangePasswordDto passwordDto)
        {
            // Only the directory password changes; the Skype record is not rewritten, so UpdatedBy
            // is untouched.
            return OperationStatus.Of(() => DirectoryObjects.SetPassword(Account(GetSkypeUserDetails(userId)), passwordDto.Password));
        }

        public OperationStatus UpdateSkypeUserGeneralSettings(int userId, SkypeUserGeneralProfileDto userProfileDto, IPrincipal user)
        {
            // Passes the caller so that Change stamps UpdatedBy. The telephony, advanced, status
            // and forwarding updates pass null and keep the previous author.
            return Change(userId, user, u =>
            {
                var account = Account(u);
                DirectoryObjects.ApplyProfile(account, userProfileDto);
                DirectoryObjects.Update(account);
                // The display name is copied after the directory update so that the stored
                // DisplayName, which ListSkypeUsers searches, follows the directory.
                u.DisplayName = account.DisplayName;
            });
        }

        public UserGeneralProfileDto GetSkypeUserGeneralSettings(int userId)
        {
            return DirectoryObjects.ToProfile(Account(GetSkypeUserDetails(userId)));
        }

        public SkypeUserAdvancedPropertiesDto GetSkypeUserAdvancedSettings(int userId)
        {
            // When nothing is stored, returns a new empty settings object without storing it.
            return GetSkypeUserDetails(userId).Advanced ?? new SkypeUserAdvancedPropertiesDto();
        }

        /// <summary>
        /// A line URI belongs to one user.
        /// </summary>
        public OperationStatus UpdateSkypeUserTelephonySettings(int userId, SkypeUserTelephonySettingsDto userTelephonySettingsDto)
        {
            return Change(userId, null, u =>
            {
                var option = userTelephonySettingsDto.TelephonyOption;
                // The uniqueness check runs only for a non-empty line URI and skips the user's own
                // record, so saving the same URI again is allowed; users with no Telephony are
                // skipped.
                if (!string.IsNullOrEmpty(userTelephonySettingsDto.LineUri) && DataStore.Find<SkypeUserDto>(o => o.Id != u.Id && o.Telephony != null
                                                                                                               && SkypeSipDomainTransaction.Same(o.Telephony.LineUri, userTelephonySettingsDto.LineUri)) != null)
                {
                    throw new SystemLevelException("The line URI is another user's.", ErrorCodes.AlreadyExist);
                }
                // The option string sets three flags. For example, "EnterpriseVoice" makes
                // EnterpriseVoiceEnabled true and the other two false, and any option starting
                // with "RemoteCallControl" enables remote call control.
                ManagedServers.Run(ManagedServers.Skype, "Set-CsUser", new
                {
                    Identity = Identity(u),
                    AudioVideoDisabled = option == "AudioVideoDisabled",
                    EnterpriseVoiceEnabled = option == "EnterpriseVoice",
                    RemoteCallControlTelephonyEnabled = option.StartsWith("RemoteCallControl"),
                    LineURI = userTelephonySettingsDto.LineUri,
                    LineServerURI = userTelephonySettingsDto.LineServerUri
                });
                // The whole request DTO replaces the stored telephony settings, but only after the
                // server has accepted them.
                u.Telephony = userTelephonySettingsDto;
            });
        }

        public OperationStatus UpdateSkypeUserAdvancedSettings(int userId, SkypeUserAdvancedPropertiesDto userPropDto)
        {
            return Change(userId, null, u =>
            {
                // The anonymous object takes its parameter names from the DTO properties
                // PrivateLine, HostedVoiceMail and ExchangeArchivingPolicy.
                ManagedServers.Run(ManagedServers.Skype, "Set-CsUser", new
                {
                    Identity = Identity(u),
                    userPropDto.PrivateLine,
                    userPropDto.HostedVoiceMail,
                    userPropDto.ExchangeArchivingPolicy
                });
                u.Advanced = userPropDto;
            });
        }

        /// <summary>
        /// A Disabled user is disabled on the Skype server; the other statuses enable it.
        /// </summary>
        public OperationStatus UpdateSkypeUserProvStatus(int userId, SkypeUserStatusDto userStatusDto)
        {
            return Change(userId, null, u =>
            {
                // Maps the caller's text onto one of the three known statuses, so the stored value
                // always uses the list's spelling. A status that matches none makes First throw
                // InvalidOperationException before the server is called.
                var status = new[] { "Provisioned", Issued, "Disabled" }.First(s => SkypeSipDomainTransaction.Same(s, userStatusDto.ProvisioningStatus));
                // Enabled is true for Provisioned and Issued, and false only for Disabled.
                ManagedServers.Run(ManagedServers.Skype, "Set-CsUser", new { Identity = Identity(u), Enabled = status != "Disabled" });
                u.ProvisioningStatus = status;
            });
        }

        public OperationStatus UpdateSkypeUserForwardingSettings(int userId, SkypeUserForwardingSettingsDto userForwardingDto)
        {
            return Change(userId, null, u =>
            {
                // The new forwarding settings are put on the record before SendCallingSettings so
                // the server receives them; Change stores the record afterwards.
                u.Forwarding = userForwardingDto;
                SendCallingSettings(u);
            });
        }

        public SkypeUserForwardingSettingsDto GetSkypeUserForwardingSettings(int userId)
        {
            // With no stored settings the caller sees forwarding Off, the same default
            // SendCallingSettings sends; this default is not stored.
            return GetSkypeUserDetails(userId).Forwarding ?? new SkypeUserForwardingSettingsDto { ForwardingType = "Off" };
        }

        /// <summary>
        /// Adds each user on its own: Success when all were added, Warning when some, Error when none.
        /// </summary>
        public AddUpdateActionResult AddBulkSkypeUsers(SkypeBulkUsersListDto input, IPrincipal user)
        {
            // ToList runs AddSkypeUser exactly once per entry; without it, the two queries below
            // would each re-run the adds. Each entry is added on its own, so one failure does not
            // stop the rest, and Item1 keeps the requested SIP address for the error text.
            var results = input.Users.Select(u => Tuple.Create(u.SipAddress, AddSkypeUser(u, user))).ToList();
            var ids = results.Where(r => r.Item2.Status == AddUpdateActionStatus.Success).Select(r => r.Item2.Id).ToList();
            var errors = results.Where(r => r.Item2.Status == AddUpdateActionStatus.Error).Select(r => r.Item1 + ": " + r.Item2.Message).ToList();
            // Example: three users, two added and one failing, give Warning with two Ids and an
            // Exception whose message is the failing address, a colon and its message. Results
            // whose status is neither Success nor Error count in neither list.
            return new AddUpdateActionResult
            {
                Status = errors.Count == 0 ? AddUpdateActionStatus.Success : ids.Count == 0 ? AddUpdateActionStatus.Error : AddUpdateActionStatus.Warning,
                Ids = ids,
                Exception = errors.Count == 0 ? null : new Exception(string.Join(" ", errors))
            };
        }

        /// <summary>
        /// Grants each named policy (Grant-CsVoicePolicy, Grant-CsDialPlan, ...) once all are on the server.
        /// </summary>
        public OperationStatus UpdateSkypeUserPolicySettings(int userId, SkypeUserPolicySettingsDto userPolicySettingsDto)
        {
            return Change(userId, null, u =>
            {
                // Creates the stored policy holder on first use so that SetValue below has a
                // target.
                u.Policies = u.Policies ?? new SkypeUserPolicySettingsDto();
                // Reflection selects the properties set in the request; a null property leaves
                // that policy as it is. The cast below assumes every such property is a string.
                var named = typeof(SkypeUserPolicySettingsDto).GetProperties().Where(p => p.GetValue(userPolicySettingsDto) != null).ToList();
                // All requested policies are checked together against the role's policy kinds
                // before any grant is sent.
                SkypeServerTransaction.Check(SkypeServerTransaction.RoleId(), SkypeServerTransaction.PolicyKinds,
                    named.Select(p => new SkypeUserPolicyDto { Kind = p.Name, Name = (string)p.GetValue(userPolicySettingsDto) }).ToList());
                foreach (var policy in named)
                {
                    // The command and parameter names come from the property name: a property
                    // VoicePolicy gives Grant-CsVoicePolicy with a VoicePolicy parameter. That is
                    // why a dictionary is used instead of an anonymous object.
                    ManagedServers.Run(ManagedServers.Skype, "Grant-Cs" + policy.Name, new Dictionary<string, object>
                    {
                        { "Identity", Identity(u) },
                        { policy.Name, policy.GetValue(userPolicySettingsDto) }
                    });
                    // Each granted value is copied into the stored policies; properties not named
                    // keep their stored values.
                    policy.SetValue(u.Policies, policy.GetValue(userPolicySettingsDto));
                }
            });
        }

        /// <summary>
        /// Whether the user has a PIN and when it was set; the PIN itself is not kept.
        /// </summary>
        public object GetSkypeUserPinPolicySettings(int skypeUserId)
        {
            var user = GetSkypeUserDetails(skypeUserId);
            // PinLastSet is null when no PIN was ever set through this class.
            return new { SkypeUserId = user.Id, IsPinSet = user.PinLastSet != null, user.PinLastSet };
        }

        public OperationStatus UpdateSkypeUserPinPolicySettings(SkypeUserPinPolicySettingsDto dto)
        {
            return Change(dto.SkypeUserId, null, u =>
            {
                // The PIN goes only to the server; the store records just the UTC time it was set,
                // which GetSkypeUserPinPolicySettings reports.
                ManagedServers.Run(ManagedServers.Skype, "Set-CsClientPin", new { Identity = Identity(u), dto.Pin });
                u.PinLastSet = DateTime.UtcNow;
            });
        }

        public OperationStatus AddSkypeUserDelegate(SkypeUserDelegateDto dto, IPrincipal user)
        {
            // The four delegate and team-member methods differ only in which list Member edits and
            // whether it adds or removes.
            return Member(dto.SkypeUserId, user, u => u.Delegates, dto.DelegateSipAddress, true);
        }

        public OperationStatus RemoveSkypeUserDelegate(SkypeUserDelegateDto dto, IPrincipal user)
        {
            return Member(dto.SkypeUserId, user, u => u.Delegates, dto.DelegateSipAddress, false);
        }

        public OperationStatus AddSkypeUserTeamMember(SkypeUserTeamDto dto, IPrincipal user)
        {
            return Member(dto.SkypeUserId, user, u => u.TeamMembers, dto.MemberSipAddress, true);
        }

        public OperationStatus RemoveSkypeUserTeamMember(SkypeUserTeamDto dto, IPrincipal user)
        {
            return Member(dto.SkypeUserId, user, u => u.TeamMembers, dto.MemberSipAddress, false);
        }

        /// <summary>
        /// Whether a Skype user or a response-group workflow has the SIP address.
        /// </summary>
        internal static bool SkypeSipAddressTaken(string sipAddress)
        {
            // Not scoped to an organization: an address held by a user or workflow of any
            // organization counts as taken.
            return DataStore.Find<SkypeUserDto>(u => SkypeSipDomainTransaction.Same(u.SipAddress, sipAddress)) != null
                   || DataStore.Find<SkypeWorkflowDto>(w => SkypeSipDomainTransaction.Same(w.PrimaryUri, sipAddress)) != null;
        }

        /// <summary>
        /// Adds to or removes from the user's list another Skype user of its organization.
        /// </summary>
        private OperationStatus Member(int skypeUserId, IPrincipal user, Func<SkypeUserDto, List<string>> list, string sipAddress, bool add)
        {
            return Change(skypeUserId, user, u =>
            {
                // The address must belong to a different user of the same organization, so a user
                // cannot list itself.
                var member = DataStore.Find<SkypeUserDto>(m => m.Id != u.Id && m.OrganizationId == u.OrganizationId && SkypeSipDomainTransaction.Same(m.SipAddress, sipAddress));
                ExceptionFactory.ThrowIfNull(member, "The address is no other Skype user of the organization.");
                // When presence equals add, there is a conflict: adding an address already listed
                // gives AlreadyExist, and removing one not listed gives NotFound.
                if (list(u).Any(s => SkypeSipDomainTransaction.Same(s, sipAddress)) == add)
                {
                    throw new SystemLevelException(add ? "The user is in the list already." : "The user is not in the list.", add ? ErrorCodes.AlreadyExist : ErrorCodes.NotFound);
                }
                // Removes every entry matching the address under Same, then on add appends the
                // member's stored SipAddress. The list therefore holds the stored spelling that
                // DeleteSkypeUser's exact comparison relies on.
                list(u).RemoveAll(s => SkypeSipDomainTransaction.Same(s, sipAddress));
                if (add)
                {
                    list(u).Add(member.SipAddress);
                }
                // Delegates and team members are pushed together with forwarding, so every change
                // resends the full calling settings.
                SendCallingSettings(u);
            });
        }

        /// <summary>
        /// Makes the change to the user and stores it, naming the caller (when given) as its author.
        /// </summary>
        private OperationStatus Change(int skypeUserId, IPrincipal user, Action<SkypeUserDto> change)
        {
            return OperationStatus.Of(() =>
            {
                var skypeUser = GetSkypeUserDetails(skypeUserId);
                change(skypeUser);
                // A null principal keeps the previous UpdatedBy.
                skypeUser.UpdatedBy = user == null ? skypeUser.UpdatedBy : NameOf(user);
                // The store is written only after the change delegate returns, so a throw from a
                // server call inside it leaves the stored record unchanged.
                DataStore.Update(skypeUser);
            });
        }

        /// <summary>
        /// Forwarding, delegates and the team-call group go to the server together.
        /// </summary>
        private static void SendCallingSettings(SkypeUserDto user)
        {
            // Null forwarding is sent as Off. The delegate and team lists are sent as
            // sip:-prefixed addresses, so x becomes sip:x.
            var forwarding = user.Forwarding ?? new SkypeUserForwardingSettingsDto { ForwardingType = "Off" };
            ManagedServers.Run(ManagedServers.Skype, "Set-CsUserCallingSettings", new
            {
                Identity = Identity(user),
                forwarding.ForwardingType,
                forwarding.ForwardingTarget,
                forwarding.UnansweredDelay,
                Delegates = user.Delegates.Select(d => "sip:" + d).ToList(),
                CallGroupTargets = user.TeamMembers.Select(d => "sip:" + d).ToList()
            });
        }

        private static ActiveDirectoryObjectDto Account(SkypeUserDto user)
        {
            // The directory account is looked up by the record's UserId within the record's own
            // organization.
            return DirectoryObjects.Find(user.UserId, user.OrganizationId, ActiveDirectoryObjectDto.User);
        }

        private static string Identity(SkypeUserDto user)
        {
            // The server knows a user by its SIP address with the sip: prefix, and every command
            // in this class identifies users this way.
            return "sip:" + user.SipAddress;
        }

        private static string NameOf(IPrincipal user)
        {
            // Returns null when the principal or its identity is missing.
            return user == null || user.Identity == null ? null : user.Identity.Name;
        }
    }
}
