/*
 * Keeps one stored cluster record per configuration section, and picks the section from the exact
 * runtime type of the incoming cluster object. UpdateClusterConfigurations checks that the caller
 * is an administrator and that every listed server exists. It then inserts the record for that
 * section or overwrites the stored one. ListClusterConfigurations and GetPanelConfigurations only
 * read: the first filters by id and section, the second builds a section name from the role and
 * platform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRARENEX.DAL;
using BRARENEX.DAL.Models;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.ClusterConfigurations;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// One cluster per role, stored under the role's configuration section.
    /// </summary>
    public class ClusterConfigurationsTransaction : IClusterConfigurationsTransaction
    {
        /// <summary>
        /// Maps each concrete cluster type to its section. UpdateClusterConfigurations indexes this
        /// with GetType(), so a type not listed here, including a subclass of a listed type, makes
        /// that lookup throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<Type, string> Sections = new Dictionary<Type, string>
        {
            { typeof(WinClusterDns), ConfigurationSectionsEnum.ClusterWindowsDns },
            { typeof(WinClusterWeb), ConfigurationSectionsEnum.ClusterWindowsWeb },
            { typeof(WinClusterMail), ConfigurationSectionsEnum.ClusterWindowsMail },
            { typeof(WinClusterDatabase), ConfigurationSectionsEnum.ClusterWindowsDatabase },
            { typeof(WinClusterVirtualization), ConfigurationSectionsEnum.ClusterWindowsVirtualization },
            { typeof(ClusterSharePoint), ConfigurationSectionsEnum.ClusterWindowsSharepoint },
            { typeof(LinClusterDns), ConfigurationSectionsEnum.ClusterLinuxDns },
            { typeof(LinClusterWeb), ConfigurationSectionsEnum.ClusterLinuxWeb },
            { typeof(LinClusterMail), ConfigurationSectionsEnum.ClusterLinuxMail },
            { typeof(LinClusterDatabase), ConfigurationSectionsEnum.ClusterLinuxDatabase },
            { typeof(LinClusterVirtualization), ConfigurationSectionsEnum.ClusterLinuxVirtualization },
            { typeof(RemoteClusterVirtualization), ConfigurationSectionsEnum.ClusterRemoteVirtualization },
            { typeof(ClusterExchange), ConfigurationSectionsEnum.ClusterWindowsExchange },
            { typeof(ClusterSkype), ConfigurationSectionsEnum.ClusterWindowsCommunication },
            { typeof(ClusterActiveDirectory), ConfigurationSectionsEnum.ClusterActiveDirectory },
            { typeof(ClusterAmazon), ConfigurationSectionsEnum.ClusterAmazon },
            { typeof(CloudClusterVirtualization), ConfigurationSectionsEnum.ClusterIaasVirtualization },
            { typeof(ClusterMsOnline), ConfigurationSectionsEnum.ClusterMsOnlineOffice365 }
        };

        public ClusterConfigurationDto UpdateClusterConfigurations(ClusterConfigurationDto configuration, int apiUserId)
        {
            // Runs before any validation or store access, so a refused caller never reaches the
            // server checks.
            ConfigurationItems.RequireAdministrator(apiUserId);
            if (configuration.ServerIds.Count == 0)
            {
                throw new SystemLevelException("A cluster needs a server.", ErrorCodes.InvalidData);
            }
            // Every id is looked up, so the error lists all unknown ones at once. For example, if
            // ids 4 and 9 are missing, the message is "No server 4, 9."
            var unknown = configuration.ServerIds.Where(id => DataStore.Find<Server>(id) == null).ToList();
            if (unknown.Count > 0)
            {
                throw new SystemLevelException("No server " + string.Join(", ", unknown) + ".", ErrorCodes.NotFound);
            }
            var section = Sections[configuration.GetType()];
            var stored = DataStore.Find<ClusterConfigurationDto>(c => c.Section == section);
            // The new record copies only the servers and settings from the input. Reusing the
            // stored Id turns the write into an overwrite of that section's record, so this method
            // never adds a second record for a section that already has one.
            var record = new ClusterConfigurationDto { Id = stored == null ? 0 : stored.Id, Section = section, ServerIds = configuration.ServerIds, Settings = configuration.Settings };
            if (stored == null)
            {
                return DataStore.Insert(record);
            }
            DataStore.Update(record);
            return record;
        }

        public List<ClusterConfigurationDto> ListClusterConfigurations(ClusterConfigurationSearchDto searchDto)
        {
            // A null search becomes an empty one whose null criteria let every record through.
            var search = searchDto ?? new ClusterConfigurationSearchDto();
            return DataStore.Where<ClusterConfigurationDto>(c => (search.ClusterId == null || c.Id == search.ClusterId)
                                                                 && (search.Section == null || c.Section == search.Section));
        }

        public ClusterConfigurationDto GetPanelConfigurations(string serverRoleType, string platform)
        {
            // For example, platform Linux and role Dns give ClusterLinuxDns. An empty platform
            // puts RolesEnum.WindowsRoles in the middle part instead.
            var section = "Cluster" + (string.IsNullOrEmpty(platform) ? RolesEnum.WindowsRoles : platform) + serverRoleType;
            // Names compare ignoring case. With no platform, a section made of just Cluster plus
            // the role also matches, and whichever matching record Find returns comes back.
            return DataStore.Find<ClusterConfigurationDto>(c => string.Equals(c.Section, section, StringComparison.OrdinalIgnoreCase)
                                                                || string.IsNullOrEmpty(platform) && string.Equals(c.Section, "Cluster" + serverRoleType, StringComparison.OrdinalIgnoreCase));
        }
    }
}
