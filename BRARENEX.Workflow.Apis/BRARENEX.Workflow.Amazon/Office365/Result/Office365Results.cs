/*
 * Holds the result shapes returned by the Office 365 and Skype Online calls; they carry data only,
 * with no logic beyond defaults. OnlineResult and AddOnsResult are what the Office365Tenants calls
 * and add-on methods return, O365CreateUserResult pairs an answer with licence availability, and
 * the Skype settings classes nest federation, conferencing and push notification settings.
 * PsResult and PsResponse describe what the PowerShell service reports for the script calls
 * SkypePsBuilder prepares.
 */
using System.Collections.Generic;
using System.Net;
using BRARENEX.Workflow.Amazon.Office365.Models;
using BRARENEX.Workflow.Apis.Models.Office365Skype;

namespace BRARENEX.Workflow.Amazon.Office365.Result
{
    /// <summary>
    /// What an online service answered: its status and the objects it returned.
    /// </summary>
    public class OnlineResult
    {
        public HttpStatusCode HttpStatusCode { get; set; }
        public object Object { get; set; }
        /// <summary>
        /// A read-only second name for Object: setting Object changes what Value returns, and Value
        /// cannot be set itself.
        /// </summary>
        public object Value
        {
            get { return Object; }
        }
        /// <summary>
        /// Carries a message text rather than a numeric code, as the NotFound result of
        /// PurchaseAddOns shows.
        /// </summary>
        public string ErrorCode { get; set; }
    }

    /// <summary>
    /// The add-on subscriptions of a subscription; null details when it has none.
    /// </summary>
    public class AddOnsResult : OnlineResult
    {
        /// <summary>
        /// Left null, not empty, when the subscription has no add-ons.
        /// </summary>
        public List<Dictionary<string, object>> Office365AddOnSubscriptionDetails { get; set; }
    }

    /// <summary>
    /// A user's creation or licence change: the answer, and the tenant's licences after it (null
    /// when it failed).
    /// </summary>
    public class O365CreateUserResult
    {
        public HttpStatusCode HttpStatusCode { get; set; }
        public object Value { get; set; }
        public O365LicensesResult Result { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class O365LicensesResult
    {
        public int O365OrganizationId { get; set; }
        public List<O365LicenseAvailability> LicensesAvailability { get; set; }
    }

    public class O365LicenseAvailability
    {
        public string SkuId { get; set; }
        public int Available { get; set; }
        public int Consumed { get; set; }
    }

    /// <summary>
    /// The tenant's Skype Online organization as the panel sees it.
    /// </summary>
    public class SkypeOrganizationDataDto
    {
        public SkypeCsOrganizationSettingsDto Office365SkypeCsOrganizationSettingsInfo { get; set; }
        public string ServiceInstance { get; set; }
        public List<string> UserLicensesMap { get; set; }
        public int SubscriptionOrganizationId { get; set; }
        public string OrganizationId { get; set; }
        public int DirectoryResourceId { get; set; }
        public int DirectoryServerId { get; set; }
    }

    /// <summary>
    /// The tenant's Skype Online settings, as Skype Online holds them.
    /// </summary>
    public class SkypeCsOrganizationSettingsDto
    {
        public string Identity { get; set; }
        /// <summary>
        /// Organization and ServiceInstance start as empty strings, and UnassignedNumberTreatments
        /// and the nested settings objects are created with the instance; AudioVideoDisabled and
        /// the policy lists have no default and start null.
        /// </summary>
        public string Organization { get; set; } = "";
        public List<object> AudioVideoDisabled { get; set; }
        public string HostedVoicemailPolicyIdentity { get; set; }
        public List<object> UnassignedNumberTreatments { get; set; } = new List<object>();
        public bool ExternalUsersEnabled { get; set; }
        public string MeetingUrl { get; set; }
        public bool LiveMeetingConfigured { get; set; }
        public bool PresentationModesRestricted { get; set; }
        public bool AllowAnonymousUsersToJoinMeeting { get; set; }
        public bool AllowAnonymousUsersToStartMeeting { get; set; }
        public bool RestrictAnonymousUsersToChatInMeetings { get; set; }
        public string ServiceInstance { get; set; } = "";
        public bool UsePowershell { get; set; }
        /// <summary>
        /// Created with the instance, so callers can set federation, conferencing and push settings
        /// without creating them first.
        /// </summary>
        public FederationDto Federation { get; set; } = new FederationDto();
        public ConferencingDto Conferencing { get; set; } = new ConferencingDto();
        public SkypeOnlinePushNotificationConfigDto PushNotificationConfiguration { get; set; } = new SkypeOnlinePushNotificationConfigDto();
        public List<string> DialPlanPolicies { get; set; }
        public List<string> VoicePolicies { get; set; }
        public List<string> ConferencingPolicies { get; set; }
        public List<string> ExternalAccessPolicies { get; set; }
        public List<string> ArchivingPolicies { get; set; }
        public List<string> LocationPolicies { get; set; }
        public List<string> ClientPolicies { get; set; }
        public List<string> MobilityPolicies { get; set; }
    }

    /// <summary>
    /// Extends the inherited federation settings with allowed and blocked domain lists, both
    /// starting empty rather than null.
    /// </summary>
    public class FederationDto : SkypeOnlineFederationSettingsDto
    {
        public List<FederatedDomainDto> AllowedDomains { get; set; } = new List<FederatedDomainDto>();
        public List<FederatedDomainDto> BlockedDomains { get; set; } = new List<FederatedDomainDto>();
    }

    public class FederatedDomainDto
    {
        public string Domain { get; set; }
    }

    public class ConferencingDto
    {
        /// <summary>
        /// Created with the instance, so the per-device handling can be set at once.
        /// </summary>
        public AnonymousUserHandlingDto AnonymousUserHandling { get; set; } = new AnonymousUserHandlingDto();
    }

    /// <summary>
    /// How anonymous users are handled, per kind of device.
    /// </summary>
    public class AnonymousUserHandlingDto
    {
        /// <summary>
        /// An unset property keeps the enum's default value.
        /// </summary>
        public AnonymousUserActions NAT { get; set; }
        public AnonymousUserActions Wifi { get; set; }
        public AnonymousUserActions RemovableMedia { get; set; }
        public AnonymousUserActions NetworkShare { get; set; }
        public AnonymousUserActions PublicNetwork { get; set; }
        public AnonymousUserActions WindowsPhone { get; set; }
        public AnonymousUserActions Android { get; set; }
        public AnonymousUserActions Ipad { get; set; }
        public AnonymousUserActions Iphone { get; set; }
        public AnonymousUserActions Mobile { get; set; }
        public AnonymousUserActions Web { get; set; }
    }

    /// <summary>
    /// The PowerShell service's answer: its errors, or the objects of the files it wrote.
    /// </summary>
    public class PsResult
    {
        public bool HasErrors { get; set; }
        public string[] Errors { get; set; }
        public PsResponse[] Response { get; set; }
    }

    public class PsResponse
    {
        /// <summary>
        /// Mirrors the Type and MessageFileName arguments SkypePsBuilder sends, FileXml and the
        /// identity plus .xml.
        /// </summary>
        public string Type { get; set; }
        public string MessageFileName { get; set; }
    }
}
