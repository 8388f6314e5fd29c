using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using BRARENEX.Workflow.Apis.Models.Office365Skype;

namespace BRARENEX.Workflow.Amazon.Office365.Models
{
    /// <summary>
    /// What a Skype Online command is run with: the tenant or user, the service instance, the
    /// account to run it as and the command's own values.
    /// </summary>
    public class SkypeOrganizationParamsDto
    {
        public string Identity { get; set; }
        public string Instance { get; set; }
        public List<AnonymousUserActions> AnonymousUserHandling { get; set; }
        public string PsPath { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool UsePowershell { get; set; }
        public string AudioVideoState { get; set; }
        public string GrantType { get; set; }
        public string UserPolicyName { get; set; }
    }

    /// <summary>
    /// How anonymous users on one kind of device are handled (Actions 1 blocks them).
    /// </summary>
    public class AnonymousUserActions
    {
        [Required]
        public string DeviceType { get; set; }
        public int Actions { get; set; }
        public int Transfers { get; set; }
    }

    public class SkypeOrganizationMeetingConfigParamsDto : SkypeOnlineMeetingConfigDto
    {
        public string Identity { get; set; }
        public string Instance { get; set; }
    }
}
