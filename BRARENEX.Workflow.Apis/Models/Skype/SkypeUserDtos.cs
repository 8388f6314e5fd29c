using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using BRARENEX.Workflow.Apis.Models.ActiveDirectory;
using BRARENEX.Workflow.Apis.Models.Organization;

namespace BRARENEX.Workflow.Apis.Models.Skype
{
    /// <summary>
    /// A directory user of an organization enabled for Skype for Business, with its settings. The
    /// input of a new Skype user: the directory user, its SIP address (name@domain, the domain one
    /// of the organization's), and the dial plan and registrar pool (0: the organization's default).
    /// </summary>
    public class SkypeUserDto
    {
        public int Id { get; set; }
        public int OrganizationId { get; set; }
        /// <summary>
        /// The directory user's id.
        /// </summary>
        public int UserId { get; set; }
        public string SipAddress { get; set; }
        public int DialPlanId { get; set; }
        public int HostingProviderId { get; set; }
        /// <summary>
        /// The Skype server that holds the user.
        /// </summary>
        public int ServerId { get; set; }
        public string DisplayName { get; set; }
        /// <summary>
        /// Provisioned, Issued (being processed by the engineers) or Disabled.
        /// </summary>
        public string ProvisioningStatus { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public SkypeUserTelephonySettingsDto Telephony { get; set; }
        public SkypeUserAdvancedPropertiesDto Advanced { get; set; }
        public SkypeUserForwardingSettingsDto Forwarding { get; set; }
        public SkypeUserPolicySettingsDto Policies { get; set; }
        public DateTime? PinLastSet { get; set; }
        public List<string> Delegates { get; set; } = new List<string>();
        public List<string> TeamMembers { get; set; } = new List<string>();
    }

    public class SkypeUserSearchDto : OrganizationExistingRecipientsDto
    {
        [Range(0, int.MaxValue)]
        public int OrganizationId { get; set; }
    }

    public class SkypeUserChangePasswordDto
    {
        public string Password { get; set; }
    }

    /// <summary>
    /// The directory user's general profile, as the directory keeps it.
    /// </summary>
    public class SkypeUserGeneralProfileDto : UserGeneralProfileDto
    {
    }

    /// <summary>
    /// How the user calls: AudioVideoDisabled, PcToPc, EnterpriseVoice, RemoteCallControl or
    /// RemoteCallControlOnly; the last three with a tel: line URI.
    /// </summary>
    public class SkypeUserTelephonySettingsDto
    {
        public string TelephonyOption { get; set; }
        public string LineUri { get; set; }
        public string LineServerUri { get; set; }
    }

    public class SkypeUserAdvancedPropertiesDto
    {
        public string PrivateLine { get; set; }
        public bool HostedVoiceMail { get; set; }
        /// <summary>
        /// Uninitialized, UseLyncArchivingPolicy, NoArchiving or ArchivingToExchange.
        /// </summary>
        public string ExchangeArchivingPolicy { get; set; }
    }

    public class SkypeUserStatusDto
    {
        public string ProvisioningStatus { get; set; }
    }

    /// <summary>
    /// Off, Immediate (calls go to the target) or Simultaneous (the target rings too); unanswered
    /// calls go to voice mail after UnansweredDelay seconds.
    /// </summary>
    public class SkypeUserForwardingSettingsDto
    {
        public string ForwardingType { get; set; }
        public string ForwardingTarget { get; set; }
        public int UnansweredDelay { get; set; }
    }

    public class SkypeBulkUsersFeasibilityDto
    {
        /// <summary>
        /// The ids of the Skype servers the users may go to.
        /// </summary>
        public List<int> Servers { get; set; } = new List<int>();
        public int NumberOfUsers { get; set; }
        /// <summary>
        /// The id of the registrar pool (its grant to a panel user) whose room is asked.
        /// </summary>
        public int PoolId { get; set; }
    }

    /// <summary>
    /// A Skype server with no Skype users yet and the users it has room for.
    /// </summary>
    public class SkypeServerCapacityDto
    {
        public int ServerId { get; set; }
        public int AvailableUsersCount { get; set; }
    }

    public class SkypeBulkUsersListDto
    {
        public List<SkypeUserDto> Users { get; set; }
    }

    /// <summary>
    /// The policies granted to the user, by name; a null one is left as it is.
    /// </summary>
    public class SkypeUserPolicySettingsDto
    {
        public string DialPlan { get; set; }
        public string VoicePolicy { get; set; }
        public string ConferencingPolicy { get; set; }
        public string ExternalAccessPolicy { get; set; }
        public string MobilityPolicy { get; set; }
        public string PinPolicy { get; set; }
        public string LocationPolicy { get; set; }
        public string ArchivingPolicy { get; set; }
        public string PersistentChatPolicy { get; set; }
    }

    /// <summary>
    /// A new dial-in conferencing PIN of the user; it goes only to the server.
    /// </summary>
    public class SkypeUserPinPolicySettingsDto
    {
        public int SkypeUserId { get; set; }
        public string Pin { get; set; }
    }

    public class SkypeUserDelegateDto
    {
        public int SkypeUserId { get; set; }
        public string DelegateSipAddress { get; set; }
    }

    public class SkypeUserTeamDto
    {
        public int SkypeUserId { get; set; }
        public string MemberSipAddress { get; set; }
    }

    /// <summary>
    /// A dial plan of an organization; the primary one is given to new users by default.
    /// </summary>
    public class SkypeDialPlanDto
    {
        [Key]
        public int DialPlanId { get; set; }
        public int OrganizationId { get; set; }
        public string Name { get; set; }
        public bool? IsPrimaryPool { get; set; }
    }

    public class DialPlanListResult
    {
        public List<SkypeDialPlanDto> ListDialPlans { get; set; }
    }

    /// <summary>
    /// A registrar pool of an organization with its hosting provider.
    /// </summary>
    public class SkypeRegistrarPoolDto
    {
        public int Id { get; set; }
        public int OrganizationId { get; set; }
        public string Fqdn { get; set; }
        public int HostingProviderId { get; set; }
        public bool IsPrimaryPool { get; set; }
        public bool IsVerified { get; set; }
    }

    public class RegistrarPoolListResult
    {
        public List<SkypeRegistrarPoolDto> ListRegistrarPools { get; set; }
    }
}
