using System.Collections.Generic;
using BRARENEX.Workflow.Amazon.Office365.Models;
using BRARENEX.Workflow.Amazon.Office365.Result;
using BRARENEX.Workflow.Apis.Models.Office365;
using BRARENEX.Workflow.Apis.Models.Office365Skype;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Wrappers;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    /// <summary>
    /// The Partner Center subscriptions of the tenants.
    /// </summary>
    public interface IO365SubscriptionTransaction
    {
        ServiceResult<DataDto<List<SubscriptionDto>>> GetSubscriptionsByOrgAsync(int organizationId, int apiUserId, int apiRoleId);
        ServiceResult<List<SubscriptionDto>> AddSubscriptionAsync(SubscriptionListDto input, int apiUserId, string accessToken);
        ServiceResult<SubscriptionDto> UpdateSubscriptionAcync(SubscriptionDto input, int apiUserId);
        ServiceResult<DataDto<SubscriptionDto>> GetSubscriptionDetailsAsync(int subscriptionId);
        ServiceResult<SubscriptionDto> ResumeActivationStatusAsync(int subscriptionId, int apiUserId);
        ServiceResult<SubscriptionDto> SuspendActivationStatusAsync(int subscriptionId, int apiUserId);
        ServiceResult<List<Dictionary<string, object>>> GetSubscriptionAvailableUpgradesAsync(int subscriptionId);
        ServiceResult<SubscriptionDto> UpgradeOffice365SubscriptionOpsAsync(int subscriptionId, string upgradeType, string planId);

        /// <summary>
        /// The subscriptions of the customer's tenants, or of all tenants when it is null.
        /// </summary>
        int CountSubscriptions(int? customerId);
    }

    /// <summary>
    /// The users of the tenants and their licences.
    /// </summary>
    public interface IO365UserTransaction
    {
        O365CreateUserResult AddO365UsersAsync(int parentApiUserId, O365UserDto input);
        O365CreateUserResult AddO365UserLicensesAsync(int organizationId, int parentApiUserId, int userId, O365UpdateLicenseDto input);
        ServiceResult<ResponseDto> DeleteO365UsersAsync(int organizationId, int parentApiUserId, int userId);
        ServiceResult<O365UserDto> GetO365UserDetailsAsync(int o365UserId);
        O365UserDetailsResult GetO365UserDetails(int o365UserId);
        ServiceResult<ResponseDto> ChangeO365UserPasswordAsync(int organizationId, int o365UserId, string password, bool force);
    }

    /// <summary>
    /// The Skype Online organization of a tenant.
    /// </summary>
    public interface IOffice365SkypeOrganizationTransaction
    {
        ServiceResult<DataDto<SkypeOrganizationDataDto>> GetOffice365SkypeOrganizationDetails(int organizationId);
        ServiceResult<SkypeCsOrganizationSettingsDto> UpdateOffice365SkypeOrganizationPrivacySettings(SkypeOrganizationParamsDto paramsDto);
        ServiceResult<SkypeCsOrganizationSettingsDto> UpdateOffice365OrganizationMeetingSettings(SkypeOrganizationMeetingConfigParamsDto input);
        ServiceResult<SkypeCsOrganizationSettingsDto> UpdateOffice365OrganizationPushNotificationSettingsAsync(SkypeOnlinePushNotificationConfigDto input);
        ServiceResult<FederationDto> AddAllowedFederatedDomain(List<string> domains, int organizationId);
        ServiceResult<FederationDto> AddBlockedFederatedDomain(List<string> domains, int organizationId);
        ServiceResult<FederationDto> RemoveAllowedFederatedDomain(List<string> domains, int organizationId);
        ServiceResult<FederationDto> RemoveBlockedFederatedDomain(List<string> domains, int organizationId);
        ServiceResult<FederationDto> UpdateFederationSettings(SkypeOnlineFederationSettingsDto input, int organizationId);
    }

    /// <summary>
    /// Skype Online users; the Office 365 controller is given it and calls nothing of it.
    /// </summary>
    public interface IOffice365SkypeUserTransaction
    {
    }

    public interface IOffice365SharePointSiteTransaction
    {
        ServiceResult<O365OrganizationDto> GetOffice365SharepointDetailsAsync(int organizationId);
    }

    /// <summary>
    /// A tenant's licences in its directory.
    /// </summary>
    public interface IMicrosoftAzureTransaction
    {
        ServiceResult<AzureConfigurationDto> GetAzureConfigurationByOrgId(int organizationId);

        /// <summary>
        /// Brings the panel's copy of the tenant's subscriptions in step with Partner Center.
        /// </summary>
        void SyncOrganizationLicenses(int organizationId);
    }

    /// <summary>
    /// What a customer may use of a server role.
    /// </summary>
    public interface IResourceTransaction
    {
        /// <summary>
        /// How many of the role's resources the owner may use; null when nothing limits it.
        /// </summary>
        int? GetUserAllowedCount(int ownerId, string roleName);

        int GetServerRoleId(string roleName);
    }
}
