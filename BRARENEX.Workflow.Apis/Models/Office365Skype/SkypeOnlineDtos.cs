/*
 * Request and response shapes for a tenant's Skype Online settings: privacy and meeting
 * configuration, push notifications, per-user policies, federated domains, federation switches and
 * a user's audio and video switch. The classes only hold data. Their two Required properties are
 * enforced wherever data-annotation validation runs on the model.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using BRARENEX.Workflow.Amazon.Office365.Models;

namespace BRARENEX.Workflow.Apis.Models.Office365Skype
{
    /// <summary>
    /// Members take the values 0 to 7 in the order they are written, so inserting or reordering one
    /// changes the number of every member after it.
    /// </summary>
    public enum UserPoliciesTypesEnum
    {
        Dialplan,
        Voice,
        Conferencing,
        ExternalAccess,
        Archiving,
        Location,
        Client,
        Mobility
    }

    public class SkypeOnlinePrivacyConfigDto
    {
        /// <summary>
        /// Required rejects only a missing list; an empty list still passes validation.
        /// </summary>
        [Required]
        public List<AnonymousUserActions> AnonymousUserHandling { get; set; }
    }

    public class SkypeOnlineMeetingConfigDto
    {
        public string MeetingUrl { get; set; }
        public bool LiveMeetingConfigured { get; set; }
        public bool PresentationModesRestricted { get; set; }
    }

    /// <summary>
    /// The tenant's push notifications; Identity is the tenant's Skype Online identity.
    /// </summary>
    public class SkypeOnlinePushNotificationConfigDto
    {
        public string Identity { get; set; }
        public bool IosPush { get; set; }
        public bool AndroidPush { get; set; }
        public bool LivePush { get; set; }
        public string Instance { get; set; }
        public List<string> PushNotificationLicenseMap { get; set; }
    }

    public class SkypeOnlineUserPolicyDto
    {
        /// <summary>
        /// Picks which of the eight policy kinds PolicyName applies to.
        /// </summary>
        public UserPoliciesTypesEnum Type { get; set; }
        /// <summary>
        /// "-" clears the user's policy.
        /// </summary>
        [Required]
        public string PolicyName { get; set; }
    }

    public class SkypeOnlineFederatedDomainDto
    {
        public List<string> AllowedFederatedDomains { get; set; }
        public List<string> BlockedFederatedDomains { get; set; }
    }

    public class SkypeOnlineFederationSettingsDto
    {
        public bool AllowUnknownDomains { get; set; }
        public bool PartnerDomainSearchEnabled { get; set; }
        public bool PartnerDomainPresenceEnabled { get; set; }
    }

    public class SkypeOnlineUserAudioVideoSettingsDto
    {
        public bool AudioVideoDisabled { get; set; }
        public string Identity { get; set; }
    }
}
