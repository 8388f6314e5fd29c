using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using BRARENEX.Workflow.Apis.Models.Organization;

namespace BRARENEX.Workflow.Apis.Models.Skype
{
    /// <summary>
    /// Connection settings of a Skype for Business deployment: the name or host name of a managed server.
    /// </summary>
    public class SkypeSettingsDto
    {
        [Required]
        public string ServerName { get; set; }
    }

    /// <summary>
    /// A service of the topology (Get-CsService): "Registrar:pool01..." or "ApplicationServer:pool01...".
    /// </summary>
    public class SkypeServiceDto
    {
        public string Identity { get; set; }
        public string Role { get; set; }
        public string PoolFqdn { get; set; }
        public string SiteId { get; set; }
    }

    /// <summary>
    /// A site or a time zone of the server.
    /// </summary>
    public class SkypeTopologyDto
    {
        public string Identity { get; set; }
        public string DisplayName { get; set; }
    }

    public class UserServerPoolSearchDto
    {
        public string SearchTerm { get; set; }
    }

    public class UserServerApplicationServiceSearchDto : UserServerPoolSearchDto
    {
    }

    /// <summary>
    /// The pools (or application services) by FQDN that the user gets on the server role; the others go.
    /// </summary>
    public class AssignSkypeServerPoolListDto
    {
        public int ServerRoleId { get; set; }
        [Required]
        public List<string> Fqdns { get; set; }
    }

    public class AssignSkypeApplicationServiceListDto : AssignSkypeServerPoolListDto
    {
    }

    /// <summary>
    /// A policy by kind (the noun without "Cs": "VoicePolicy", "DialPlan", ...) and name; for a
    /// pool or application service, the service role and the pool FQDN.
    /// </summary>
    public class SkypeUserPolicyDto
    {
        [Required]
        public string Kind { get; set; }
        [Required]
        public string Name { get; set; }
    }

    /// <summary>
    /// What a panel user may hand out on a Skype server role.
    /// </summary>
    public class SkypeUserAssignmentDto : SkypeUserPolicyDto
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int ServerRoleId { get; set; }
    }

    public class SkypeUserPoliciesListDto
    {
        public List<SkypeUserPolicyDto> Policies { get; set; }
    }

    public class AssignSkypeUserPolicyListDto : SkypeUserPoliciesListDto
    {
        public int ServerRoleId { get; set; }
    }

    /// <summary>
    /// A phone number of the panel's stock, free (UserId 0) or assigned to a panel user.
    /// </summary>
    public class LineUriDto
    {
        public int Id { get; set; }
        [Required]
        [RegularExpression("^tel:\\+?[0-9]+(;ext=[0-9]+)?$")]
        public string LineURI { get; set; }
        public int UserId { get; set; }
    }

    public class LineUriSearchDto : OrganizationExistingRecipientsDto
    {
        public int UserId { get; set; }
    }

    /// <summary>
    /// The line URIs the user gets; the user's others are freed.
    /// </summary>
    public class AssignLineUriListDto
    {
        [Required]
        public List<int> LineUriIds { get; set; }
    }

    /// <summary>
    /// A named set of policies given to users together.
    /// </summary>
    public class SkypePolicyProfileDto : AssignSkypeUserPolicyListDto
    {
        public int Id { get; set; }
        [Required]
        public string ProfileName { get; set; }
    }

    public class SkypePolicyProfileSearchDto : OrganizationExistingRecipientsDto
    {
    }

    public class SkypePolicyProfile2UsersDto
    {
        public int Id { get; set; }
        [Range(1, int.MaxValue)]
        public int PolicyProfileId { get; set; }
        [Range(1, int.MaxValue)]
        public int UserId { get; set; }
    }

    public class SkypePolicyProfile2UsersSearchDto
    {
        public int UserId { get; set; }
    }

    /// <summary>
    /// What the policy and configuration transactions keep on a server role; the other properties
    /// are the parameters of the object on the Skype server.
    /// </summary>
    public abstract class SkypeServerObjectDto
    {
        public int ServerRoleId { get; set; }
    }

    public class SkypeFederatedDomainDto : SkypeServerObjectDto
    {
        [Required]
        public string DomainName { get; set; }
        public string ProxyFqdn { get; set; }
        public string Comment { get; set; }
    }

    public class DeleteSkypeFederatedDomainDto
    {
    }

    public class SkypeXmppFederatedPartnerDto : SkypeServerObjectDto
    {
        public string DomainName { get; set; }
        public string PartnerType { get; set; }
        public string ProxyFqdn { get; set; }
    }

    public class MeetingConfigurationDto : SkypeServerObjectDto
    {
        public string Name { get; set; }
        public bool AdmitAnonymousUsersByDefault { get; set; }
        public bool AssignedConferenceTypeByDefault { get; set; }
        public string DesignateAsPresenter { get; set; }
    }

    public abstract class SkypePolicyDto : SkypeServerObjectDto
    {
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class SkypeDialPlanPolicyDto : SkypePolicyDto
    {
        public string SimpleName { get; set; }
        public string DialinConferencingRegion { get; set; }
    }

    public class VoicePolicyDto : SkypePolicyDto
    {
        public bool AllowSimulRing { get; set; }
        public bool AllowCallForwarding { get; set; }
        public bool EnableDelegation { get; set; }
        public List<string> PstnUsages { get; set; }
    }

    public class PersistentChatPolicyDto : SkypePolicyDto
    {
        public bool EnablePersistentChat { get; set; }
    }

    public class MobilityPolicyDto : SkypePolicyDto
    {
        public bool EnableMobility { get; set; }
        public bool EnableOutsideVoice { get; set; }
        public bool AllowIPVideo { get; set; }
    }

    public class PinPolicyDto : SkypePolicyDto
    {
        public int MinPasswordLength { get; set; }
        public int PINHistoryCount { get; set; }
        public bool AllowCommonPatterns { get; set; }
    }

    public class LocationPolicyDto : SkypePolicyDto
    {
        public bool EnhancedEmergencyServicesEnabled { get; set; }
        public string LocationRequired { get; set; }
        public string PstnUsage { get; set; }
    }

    public class ExternalAccessPolicyDto : SkypePolicyDto
    {
        public bool EnableFederationAccess { get; set; }
        public bool EnableXmppAccess { get; set; }
        public bool EnableOutsideAccess { get; set; }
        public bool EnablePublicCloudAccess { get; set; }
    }

    public class ArchivingPolicyDto : SkypePolicyDto
    {
        public bool ArchiveInternal { get; set; }
        public bool ArchiveExternal { get; set; }
    }

    public class ConferencingPolicyDto : SkypePolicyDto
    {
        public bool AllowIPVideo { get; set; }
        public bool AllowAnonymousParticipantsInMeetings { get; set; }
        public int MaxMeetingSize { get; set; }
    }
}
