/*
 * Holds string keys for configuration sections and role platforms, plus a way to give enum members
 * a display text. StringValueAttribute stores a string on a field, and ToFriendlyString finds that
 * attribute by reflection on the matching UsersPermissions field. When no attribute is present, it
 * falls back to the member name. The key holders are static fields that are not readonly, so an
 * assignment anywhere changes what every later reader sees.
 */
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
        /// Despite the Enum suffix these are plain static strings, each holding its own name, and not
        /// usable as switch case labels. The settings of a section are the store's configuration
        /// items under that name.
        /// </summary>
        public static string DisplaySettings = "DisplaySettings";
        public static string DiskUsageSettings = "DiskUsageSettings";
        public static string GeneralSettings = "GeneralSettings";
        public static string BandwidthUsageSettings = "BandwidthUsageSettings";
        public static string ClusterWindowsWeb = "ClusterWindowsWeb";
        public static string ClusterWindowsFtp = "ClusterWindowsFtp";
        public static string ClusterWindowsDns = "ClusterWindowsDns";
        public static string ClusterWindowsMail = "ClusterWindowsMail";
        public static string ClusterWindowsExchange = "ClusterWindowsExchange";
        public static string ClusterWindowsDatabase = "ClusterWindowsDatabase";
        public static string ClusterWindowsSharepoint = "ClusterWindowsSharepoint";
        public static string ClusterWindowsBlackBerry = "ClusterWindowsBlackBerry";
        public static string ClusterWindowsCrm = "ClusterWindowsCrm";
        public static string ClusterWindowsVirtualization = "ClusterWindowsVirtualization";
        public static string ClusterWindowsCommunication = "ClusterWindowsCommunication";
        public static string ClusterLinuxWeb = "ClusterLinuxWeb";
        public static string ClusterLinuxFtp = "ClusterLinuxFtp";
        public static string ClusterLinuxDns = "ClusterLinuxDns";
        public static string ClusterLinuxMail = "ClusterLinuxMail";
        public static string ClusterLinuxDatabase = "ClusterLinuxDatabase";
        public static string ClusterLinuxVirtualization = "ClusterLinuxVirtualization";
        public static string ClusterIaasVirtualization = "ClusterIaasVirtualization";
        public static string ClusterMsOnlineOffice365 = "ClusterMsOnlineOffice365";
        public static string PasswordComplexity = "PasswordComplexity";
        public static string VmWebSetting = "VmWebSetting";
        public static string AddionalServices = "AddionalServices";
        public static string HybridSettings = "HybridSettings";
        public static string O365NotificationSettings = "O365NotificationSettings";
        public static string DeviceNotification = "DeviceNotification";
        public static string TwoFactorAuthSettings = "TwoFactorAuthSettings";
        public static string ClusterRemoteVirtualization = "ClusterRemoteVirtualization";
        public static string ClusterActiveDirectory = "ClusterActiveDirectory";
        public static string ClusterAmazon = "ClusterAmazon";
    }

    /// <summary>
    /// This extension covers only UsersPermissions; other enums marked with StringValueAttribute
    /// have no lookup here.
    /// </summary>
    public static class RolePermissionsEnumExtensions
    {
        public static string ToFriendlyString(this UsersPermissions value)
        {
            // The value's name from ToString selects the field, so a value with no field of that
            // exact name (such as an undefined number) makes GetField return null, and
            // GetCustomAttribute rejects that null with an exception.
            var attribute = (StringValueAttribute)Attribute.GetCustomAttribute(
                typeof(UsersPermissions).GetField(value.ToString()), typeof(StringValueAttribute));
            // A member marked [StringValue("x")] yields "x", while an unmarked member yields its
            // own name.
            return attribute == null ? value.ToString() : attribute.Value;
        }
    }

    /// <summary>
    /// No AttributeUsage is declared, so the defaults apply: any target and at most one per target,
    /// which fits GetCustomAttribute's single-result lookup.
    /// </summary>
    public class StringValueAttribute : Attribute
    {
        private readonly string _value;

        public string Value
        {
            get { return _value; }
        }

        /// <summary>
        /// The text is fixed here and Value only reads it back, so a null argument reaches
        /// ToFriendlyString as a null result rather than the member name.
        /// </summary>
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
        /// The platforms of the cluster roles; the class is not static, but every instance shares
        /// these values.
        /// </summary>
        public static string WindowsRoles = "Windows";
        public static string LinuxRoles = "Linux";
    }
}
