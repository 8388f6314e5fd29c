using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace BRARENEX.Workflow.Apis.Models.Authentication
{
    /// <summary>
    /// A login authentication provider (AD, LDAP, Radius); its settings are the section of its name.
    /// </summary>
    public class AuthSettingTypeDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public bool IsActive { get; set; }
    }

    /// <summary>
    /// The provider to test and the account to look up through it.
    /// </summary>
    public class VerifyAuthSettingsDto
    {
        [Required]
        public string AuthType { get; set; }
        [Required]
        public string UserName { get; set; }
    }

    /// <summary>
    /// A way to give the second factor (AuthApp, Email); only active ones can be chosen.
    /// </summary>
    public class TwoFactorAuthTypeDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public bool IsActive { get; set; }
    }

    public class TwoFactorAuthConfigurationDto
    {
        [Required]
        public bool? IsEnabled { get; set; }
        [Required]
        public List<string> ActiveTypes { get; set; }
    }

    /// <summary>
    /// A user's two-factor choice with its secret; a code to verify comes in as Otp.
    /// </summary>
    public class TwoFASettingDto
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        [Required]
        public string AuthType { get; set; }
        public string Otp { get; set; }
        public bool IsVerified { get; set; }
        public string SecretKey { get; set; }
    }

    /// <summary>
    /// An address (static) or website (dynamic) that may reach the host panel.
    /// </summary>
    public class HostPanelAccessListDto
    {
        public int Id { get; set; }
        [Required, RegularExpression("static|dynamic")]
        public string AccessType { get; set; }
        public string IpAddress { get; set; }
        public string Website { get; set; }
    }

    /// <summary>
    /// Whether the host panel is reached only from the permitted list.
    /// </summary>
    public class HostPanelAccessConfDto
    {
        public int Id { get; set; }
        public bool IsRestricted { get; set; }
        public bool AllowDynamic { get; set; }
    }

    public class HostPanelAccessDeleteDto
    {
        [Range(1, int.MaxValue)]
        public int HostPanelAccessId { get; set; }
    }
}
