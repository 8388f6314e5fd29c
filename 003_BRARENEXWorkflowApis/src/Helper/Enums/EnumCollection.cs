using System;
using System.ComponentModel.DataAnnotations;

namespace BRARENEX.Workflow.Apis.Helper.Enums
{
    /// <summary>
    /// Common Configuration sections
    /// </summary>
    public static class ConfigurationSectionsEnum
    {
        /// <summary>
        /// Despite the Enum suffix these are plain static strings: null until assigned, shared
        /// process-wide, and not usable as switch case labels.
        /// </summary>
        public static string DisplaySettings;
        public static string DiskUsageSettings;
        public static string GeneralSettings;
        public static string BandwidthUsageSettings;
        public static string ClusterWindowsWeb;
        public static string ClusterWindowsFtp;
        public static string ClusterWindowsDns;
        public static string ClusterWindowsMail;
        public static string ClusterWindowsExchange;
        public static string ClusterWindowsDatabase;
        public static string ClusterWindowsSharepoint;
        public static string ClusterWindowsBlackBerry;
        public static string ClusterWindowsCrm;
        public static string ClusterWindowsVirtualization;
        public static string ClusterWindowsCommunication;
        public static string ClusterLinuxWeb;
        public static string ClusterLinuxFtp;
        public static string ClusterLinuxDns;
        public static string ClusterLinuxMail;
        public static string ClusterLinuxDatabase;
        public static string ClusterLinuxVirtualization;
        public static string ClusterIaasVirtualization;
        public static string ClusterMsOnlineOffice365;
        public static string PasswordComplexity;
        public static string VmWebSetting;
        public static string AddionalServices;
        public static string HybridSettings;
        public static string O365NotificationSettings;
        public static string DeviceNotification;
        public static string TwoFactorAuthSettings;
    }

    public static class RolePermissionsEnumExtensions
    {
        public static string ToFriendlyString(this UsersPermissions value)
        {
            var attribute = (StringValueAttribute)Attribute.GetCustomAttribute(
                typeof(UsersPermissions).GetField(value.ToString()), typeof(StringValueAttribute));
            return attribute == null ? value.ToString() : attribute.Value;
        }
    }

    /// <summary>
    /// With no AttributeUsage declared, this attribute may go on any target, once per target, and
    /// is inherited.
    /// </summary>
    public class StringValueAttribute : Attribute
    {
        private readonly string _value;

        /// <summary>
        /// Read-only after construction; holds whatever string the constructor received, including
        /// null.
        /// </summary>
        public string Value
        {
            get { return _value; }
        }

        public StringValueAttribute(string value)
        {
            _value = value;
        }
    }
    /// <summary>
    /// Roles
    /// </summary>
    public class RolesEnum
    {
        /// <summary>
        /// Both read null until assigned; the class is not static, but every instance shares these
        /// values.
        /// </summary>
        public static string WindowsRoles;
        public static string LinuxRoles;
    }
}
