using System.Configuration;

namespace BRARENEX.Common.Constants
{
    public static class O365Constants
    {
        public const string SkypeOnline_Web_Services = "SkypeOnlineWebServices";
        public const string NotificationSender = "noreply@panel.local";

        /// <summary>
        /// The remote PowerShell service of the online services (appSetting PowershellServiceUrl).
        /// </summary>
        public static string PowershellServiceUrl
        {
            get { return ConfigurationManager.AppSettings["PowershellServiceUrl"] ?? "http://o365-01/powershell"; }
        }
    }

    /// <summary>
    /// The scripts of the PowerShell service and where it leaves their output.
    /// </summary>
    public static class ExchangeConstants
    {
        public const string XmlGetSkypeOnlineUserPath = "Scripts/SkypeOnline/Export-CsOnlineUser.ps1";
        public const string SkypeOnlineUserAudioVideoSettings = "Scripts/SkypeOnline/Set-CsUserAudioVideo.ps1";
        public const string AssignUserPolicies = "Scripts/SkypeOnline/Grant-CsUserPolicy.ps1";
        public const string FileXmlPath = "filexml";
        public const string SkypeOnlineVmw = "Output/SkypeOnline/";
        public const string SkypeOnlineUsrFile = "Users";
    }

    public static class Constants
    {
        public const string Office365DomainsApplicationKey = "Office365Domains";
    }
}
