using System.Collections.Generic;
using BRARENEX.Workflow.Apis.Models.Authentication;
using BRARENEX.Workflow.Apis.Models.Shared;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    /// <summary>
    /// The panel's configuration sections, host panel access and login providers.
    /// </summary>
    public interface IHcConfigurationsTransaction
    {
        object GetConfigurations(string section, bool metadata);
        List<ConfigurationItemDto> SaveConfigurations(string section, ConfigurationItemsInputDto settings, int apiUserId);

        List<HostPanelAccessListDto> GetHostPanelAccess(string accessType);
        HostPanelAccessConfDto GetHostPanelAccessConf();
        HostPanelAccessConfDto SaveHostPanelAccessConf(HostPanelAccessConfDto conf, int apiUserId);
        HostPanelAccessListDto PermitHostPanelAccess(HostPanelAccessListDto input, int apiUserId);
        void DeleteHostPanelAccess(int hostPanelAccessId, int apiUserId);

        List<AuthSettingTypeDto> GetAuthSettingTypes();
        AuthSettingTypeDto GetActiveAuthSettingType();
        object GetAuthSettings(string sectionName, bool metadata, int apiUserId);

        /// <summary>
        /// Saves the provider's settings and makes it the active one.
        /// </summary>
        List<ConfigurationItemDto> SaveAuthSettings(ConfigurationItemsInputDto settings, string authType, int apiUserId);

        /// <summary>
        /// Looks the account up in the directory through the provider's settings.
        /// </summary>
        StatusDto VerifyAuthSettings(VerifyAuthSettingsDto settings, int apiUserId);

        List<TwoFactorAuthTypeDto> Get2FactorAuthTypes(bool isActive);

        /// <summary>
        /// Activates the named types (only those) and saves the section's settings.
        /// </summary>
        List<ConfigurationItemDto> Save2FactorAuthSettings(List<string> activeTypes, ConfigurationItemsInputDto settings, int apiUserId);
    }
}
