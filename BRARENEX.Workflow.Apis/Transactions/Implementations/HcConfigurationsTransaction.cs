/*
 * Keeps the panel's settings in two stores. Named configuration sections are read and written
 * through ConfigurationItems, and the disk usage, bandwidth and two-factor methods fix the section
 * name. Host panel access data, authentication provider types and two-factor types are kept as
 * rows in DataStore. Every authentication method first resolves the provider through AuthType,
 * which throws NotFound for an unknown name before anything is written. The auth and two-factor
 * saves store the configuration first and only afterwards rewrite the IsActive flags, so a save
 * that throws leaves the flags unchanged. The provider test looks the user up through
 * ManagedServers on ActiveDirectory, using the server saved in that provider's section.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.Authentication;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// The panel's configuration over the store; the login providers' test asks the directory.
    /// </summary>
    public class HcConfigurationsTransaction : IHcConfigurationsTransaction, IDiskUsageTransaction, IBandWidthUsageTransaction, IFormMandatoryFieldsTransaction
    {
        /// <summary>
        /// The metadata flag is passed through unchanged, and the shape of the returned object is
        /// decided by ConfigurationItems.Get.
        /// </summary>
        public object GetConfigurations(string section, bool metadata)
        {
            return ConfigurationItems.Get(section, metadata);
        }

        public List<ConfigurationItemDto> SaveConfigurations(string section, ConfigurationItemsInputDto settings, int apiUserId)
        {
            return ConfigurationItems.Set(section, settings, apiUserId);
        }

        public object GetDiskUsageSettings(bool metadata)
        {
            return GetConfigurations(ConfigurationSectionsEnum.DiskUsageSettings, metadata);
        }

        public List<ConfigurationItemDto> SaveDiskUsageSettings(ConfigurationItemsInputDto settings, int apiUserId)
        {
            return SaveConfigurations(ConfigurationSectionsEnum.DiskUsageSettings, settings, apiUserId);
        }

        public object GetBandwidthUsageSettings(bool metadata)
        {
            return GetConfigurations(ConfigurationSectionsEnum.BandwidthUsageSettings, metadata);
        }

        public List<ConfigurationItemDto> SaveBandwidthUsageSettings(ConfigurationItemsInputDto settings, int apiUserId)
        {
            return SaveConfigurations(ConfigurationSectionsEnum.BandwidthUsageSettings, settings, apiUserId);
        }

        public List<HostPanelAccessListDto> GetHostPanelAccess(string accessType)
        {
            // Entries are filtered by an exact, case-sensitive comparison of AccessType, so the
            // caller must pass the same text that was stored, such as "static".
            return DataStore.Where<HostPanelAccessListDto>(a => a.AccessType == accessType);
        }

        public HostPanelAccessConfDto GetHostPanelAccessConf()
        {
            // The access configuration is treated as a single row: the first stored row, or a new
            // unsaved object whose Id is 0 when nothing is stored yet.
            return DataStore.All<HostPanelAccessConfDto>().FirstOrDefault() ?? new HostPanelAccessConfDto();
        }

        public HostPanelAccessConfDto SaveHostPanelAccessConf(HostPanelAccessConfDto conf, int apiUserId)
        {
            ConfigurationItems.RequireAdministrator(apiUserId);
            if (conf == null)
            {
                throw new SystemLevelException("A configuration is needed.", ErrorCodes.InvalidData);
            }
            // The caller's Id is ignored and replaced by the stored row's Id, so there is never
            // more than one row: with none stored the Id is 0 and the object is inserted,
            // otherwise it overwrites that row.
            conf.Id = GetHostPanelAccessConf().Id;
            if (conf.Id == 0)
            {
                return DataStore.Insert(conf);
            }
            DataStore.Update(conf);
            return conf;
        }

        /// <summary>
        /// A static entry is an IP address, a dynamic one a website.
        /// </summary>
        public HostPanelAccessListDto PermitHostPanelAccess(HostPanelAccessListDto input, int apiUserId)
        {
            ConfigurationItems.RequireAdministrator(apiUserId);
            IPAddress address;
            var valid = input.AccessType == "static" ? IPAddress.TryParse(input.IpAddress ?? "", out address) : !string.IsNullOrWhiteSpace(input.Website);
            if (!valid)
            {
                throw new SystemLevelException("A static entry needs an IP address, a dynamic one a website.", ErrorCodes.InvalidData);
            }
            // The duplicate check compares type, IP text and website exactly. The same IP with a
            // different website counts as a new entry, and IP texts written differently are not
            // matched.
            if (DataStore.Find<HostPanelAccessListDto>(a => a.AccessType == input.AccessType && a.IpAddress == input.IpAddress && a.Website == input.Website) != null)
            {
                throw new SystemLevelException("The entry is already permitted.", ErrorCodes.AlreadyExist);
            }
            return DataStore.Insert(input);
        }

        public void DeleteHostPanelAccess(int hostPanelAccessId, int apiUserId)
        {
            ConfigurationItems.RequireAdministrator(apiUserId);
            // Delete reports whether a row was removed, and a false result becomes NotFound.
            if (!DataStore.Delete<HostPanelAccessListDto>(hostPanelAccessId))
            {
                throw new SystemLevelException("No host panel access " + hostPanelAccessId + ".", ErrorCodes.NotFound);
            }
        }

        public List<AuthSettingTypeDto> GetAuthSettingTypes()
        {
            return DataStore.All<AuthSettingTypeDto>();
        }

        public AuthSettingTypeDto GetActiveAuthSettingType()
        {
            // When no type is active, the caller gets whatever Find yields for no match, which
            // AuthType treats as null.
            return DataStore.Find<AuthSettingTypeDto>(t => t.IsActive);
        }

        public object GetAuthSettings(string sectionName, bool metadata, int apiUserId)
        {
            ConfigurationItems.RequireAdministrator(apiUserId);
            return GetConfigurations(AuthType(sectionName).Name, metadata);
        }

        public List<ConfigurationItemDto> SaveAuthSettings(ConfigurationItemsInputDto settings, string authType, int apiUserId)
        {
            var type = AuthType(authType);
            // Only items that carry a Section naming another provider are rejected. Null items and
            // items without a Section pass and are saved under this provider's section. For
            // example, for provider "A", an item with Section "B" throws, while one with Section
            // null is accepted.
            if (settings.Items.Any(i => i != null && i.Section != null && i.Section != type.Name))
            {
                throw new SystemLevelException("The settings are not of " + type.Name + ".", ErrorCodes.InvalidData);
            }
            var saved = SaveConfigurations(type.Name, settings, apiUserId);
            // After a save, the chosen provider is the only one with IsActive true and every other
            // type is set false. Saving a provider's settings therefore makes it the active one,
            // and every type row is written even if it did not change.
            foreach (var other in GetAuthSettingTypes())
            {
                other.IsActive = other.Id == type.Id;
                DataStore.Update(other);
            }
            return saved;
        }

        public StatusDto VerifyAuthSettings(VerifyAuthSettingsDto settings, int apiUserId)
        {
            ConfigurationItems.RequireAdministrator(apiUserId);
            var type = AuthType(settings.AuthType);
            string server;
            // Server is read from the provider's saved section. If there is no "Server" key,
            // TryGetValue leaves it null and null is passed to the lookup.
            ConfigurationItems.Values(type.Name).TryGetValue("Server", out server);
            // Single throws unless the lookup returns exactly one account, and that exception is
            // not caught here. Success is reported only when one matching user is found.
            var account = ManagedServers.Run(ManagedServers.ActiveDirectory, "Get-ADUser", new { Identity = settings.UserName, Server = server }).Single();
            return new StatusDto { IsSuccess = true, Message = type.DisplayName + " found " + account["Identity"] + "." };
        }

        public List<TwoFactorAuthTypeDto> Get2FactorAuthTypes(bool isActive)
        {
            // With isActive true only active types are returned, and with false every type is
            // returned.
            return DataStore.Where<TwoFactorAuthTypeDto>(t => !isActive || t.IsActive);
        }

        public List<ConfigurationItemDto> Save2FactorAuthSettings(List<string> activeTypes, ConfigurationItemsInputDto settings, int apiUserId)
        {
            var types = Get2FactorAuthTypes(false);
            // Every requested name must equal a stored type name exactly. For example, with only
            // "Sms" stored, ["Sms", "X"] throws "No two-factor type 'X'." before anything is
            // saved.
            var unknown = activeTypes.Where(a => types.All(t => t.Name != a)).ToList();
            if (unknown.Count > 0)
            {
                throw new SystemLevelException("No two-factor type '" + string.Join("', '", unknown) + "'.", ErrorCodes.InvalidData);
            }
            var saved = SaveConfigurations(ConfigurationSectionsEnum.TwoFactorAuthSettings, settings, apiUserId);
            foreach (var type in types)
            {
                // Types missing from activeTypes are deactivated, so an empty list turns every
                // two-factor type off.
                type.IsActive = activeTypes.Contains(type.Name);
                DataStore.Update(type);
            }
            return saved;
        }

        public List<FormMandatoryFieldDto> GetAllMandatoryFields(string formName)
        {
            // An empty result is reported as an unknown form, so a form stored with no mandatory
            // fields cannot be told apart from a missing one.
            var fields = DataStore.Where<FormMandatoryFieldDto>(f => f.FormName == formName);
            if (fields.Count == 0)
            {
                throw new SystemLevelException("No form " + formName + ".", ErrorCodes.NotFound);
            }
            return fields;
        }

        private static AuthSettingTypeDto AuthType(string name)
        {
            // The provider name must match the stored Name exactly.
            var type = DataStore.Find<AuthSettingTypeDto>(t => t.Name == name);
            if (type == null)
            {
                throw new SystemLevelException("No authentication provider " + name + ".", ErrorCodes.NotFound);
            }
            return type;
        }
    }
}
