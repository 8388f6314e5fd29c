using System.Configuration;

namespace BRARENEX.Common.Constants
{
    public static class ProvisioningDefaultsConstants
    {
        public const string RESOURCE_TYPE_SUB_DOMAIN = "SubDomain";
        public const string RESOURCE_REGISTRANT = "Registrant";
        public const string SERVICE_OPENPROVIDER = "OpenProvider";
        public const string RESOURCE_TYPE_CONTACT = "Contact";

        /// <summary>
        /// The EPP address of the domain registry; its host names the registry server.
        /// </summary>
        public static string RegistryAddress
        {
            get { return ConfigurationManager.AppSettings["ZARegistryAddress"] ?? "epp://registry-01:700"; }
        }
    }

    /// <summary>
    /// Domain extensions by the id of the seeded TLD.
    /// </summary>
    public enum ProvisioningDefaultExtensions
    {
        ComUk = 3
    }
}
