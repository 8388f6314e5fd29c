/*
 * Reads and changes a tenant's Skype Online settings. Every call sends a command through
 * Office365Tenants.Run and maps the single row it returns onto SkypeCsOrganizationSettingsDto, and
 * those settings are what the caller gets. The privacy and federation updates first read the
 * current settings, change only the parts asked for, and send the whole block back. Fields the
 * request does not name keep their online values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRARENEX.Workflow.Amazon.Office365.Models;
using BRARENEX.Workflow.Amazon.Office365.Result;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.Office365;
using BRARENEX.Workflow.Apis.Models.Office365Skype;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    public partial class Office365Transaction : IOffice365SkypeOrganizationTransaction
    {
        /// <summary>
        /// The tenant's Skype Online settings, read from Skype Online.
        /// </summary>
        public ServiceResult<DataDto<SkypeOrganizationDataDto>> GetOffice365SkypeOrganizationDetails(int organizationId)
        {
            // The tenant is looked up without a user, so no customer check is made here.
            var organization = Office365Tenants.Find(organizationId);
            var settings = Settings(organization);
            // UserLicensesMap lists the offer ids of the tenant's active subscriptions, one entry
            // per offer.
            return ServiceResult.Data(new SkypeOrganizationDataDto
            {
                Office365SkypeCsOrganizationSettingsInfo = settings,
                ServiceInstance = settings.ServiceInstance,
                UserLicensesMap = Office365Tenants.Licenses(organization.Id).Select(l => l.SkuId).ToList(),
                SubscriptionOrganizationId = organization.Id,
                OrganizationId = organization.SystemName,
                DirectoryResourceId = organization.Id,
                DirectoryServerId = ManagedServers.ServerOf(ManagedServers.Office365).Id
            });
        }

        /// <summary>
        /// Sets how anonymous users are handled on the device types named; the others stay.
        /// </summary>
        public ServiceResult<SkypeCsOrganizationSettingsDto> UpdateOffice365SkypeOrganizationPrivacySettings(SkypeOrganizationParamsDto paramsDto)
        {
            // The current conferencing settings are read first, so device types the request does
            // not name keep their values when the block is sent back.
            var conferencing = Office365Tenants.Read<SkypeCsOrganizationSettingsDto>(Office365Tenants.Run("Get-CsTenant", new { paramsDto.Identity }).Single()).Conferencing;
            foreach (var handling in paramsDto.AnonymousUserHandling)
            {
                // DeviceType must name a property of AnonymousUserHandlingDto exactly, because
                // GetProperty matches names case-sensitively. The entry itself becomes that
                // property's value.
                var device = typeof(AnonymousUserHandlingDto).GetProperty(handling.DeviceType);
                if (device == null)
                {
                    // This is thrown before any command is sent. An unknown name therefore leaves
                    // the online settings unchanged, even if earlier entries were already applied
                    // to the local copy.
                    throw new SystemLevelException("Unknown device type: " + handling.DeviceType, ErrorCodes.InvalidData);
                }
                device.SetValue(conferencing.AnonymousUserHandling, handling);
            }
            return Set("Set-CsPrivacyConfiguration", new { paramsDto.Identity, Conferencing = conferencing });
        }

        public ServiceResult<SkypeCsOrganizationSettingsDto> UpdateOffice365OrganizationMeetingSettings(SkypeOrganizationMeetingConfigParamsDto input)
        {
            return Set("Set-CsMeetingConfiguration", new { input.Identity, input.MeetingUrl, input.LiveMeetingConfigured, input.PresentationModesRestricted });
        }

        public ServiceResult<SkypeCsOrganizationSettingsDto> UpdateOffice365OrganizationPushNotificationSettingsAsync(SkypeOnlinePushNotificationConfigDto input)
        {
            // The three push flags are sent nested under PushNotificationConfiguration, not at the
            // top level.
            return Set("Set-CsPushNotificationConfiguration", new { input.Identity, PushNotificationConfiguration = new { input.IosPush, input.AndroidPush, input.LivePush } });
        }

        public ServiceResult<FederationDto> AddAllowedFederatedDomain(List<string> domains, int organizationId)
        {
            // Adding a domain that is already allowed is no error, and the list stays distinct.
            return Federate(organizationId, f => f.AllowedDomains = Domains(f.AllowedDomains, domains, true));
        }

        public ServiceResult<FederationDto> AddBlockedFederatedDomain(List<string> domains, int organizationId)
        {
            return Federate(organizationId, f => f.BlockedDomains = Domains(f.BlockedDomains, domains, true));
        }

        public ServiceResult<FederationDto> RemoveAllowedFederatedDomain(List<string> domains, int organizationId)
        {
            // Removing a domain that is not in the list is no error.
            return Federate(organizationId, f => f.AllowedDomains = Domains(f.AllowedDomains, domains, false));
        }

        public ServiceResult<FederationDto> RemoveBlockedFederatedDomain(List<string> domains, int organizationId)
        {
            return Federate(organizationId, f => f.BlockedDomains = Domains(f.BlockedDomains, domains, false));
        }

        public ServiceResult<FederationDto> UpdateFederationSettings(SkypeOnlineFederationSettingsDto input, int organizationId)
        {
            // Only these three flags change. The domain lists are sent back as they were read.
            return Federate(organizationId, f =>
            {
                f.AllowUnknownDomains = input.AllowUnknownDomains;
                f.PartnerDomainSearchEnabled = input.PartnerDomainSearchEnabled;
                f.PartnerDomainPresenceEnabled = input.PartnerDomainPresenceEnabled;
            });
        }

        private static SkypeCsOrganizationSettingsDto Settings(O365OrganizationDto organization)
        {
            // Single throws if Get-CsTenant returns no row or more than one. The tenant is
            // addressed by its directory id.
            return Office365Tenants.Read<SkypeCsOrganizationSettingsDto>(Office365Tenants.Run("Get-CsTenant", new { Identity = organization.AzureDirectoryOrgId }).Single());
        }

        private static ServiceResult<SkypeCsOrganizationSettingsDto> Set(string command, object parameters)
        {
            // The result is built from the command's answer, not from the request, so the caller
            // sees what Skype Online holds after the change.
            return ServiceResult.Ok(Office365Tenants.Read<SkypeCsOrganizationSettingsDto>(Office365Tenants.Run(command, parameters).Single()));
        }

        private static ServiceResult<FederationDto> Federate(int organizationId, Action<FederationDto> change)
        {
            // The caller's action changes the federation block in memory, and then the whole block
            // is sent. Only the Federation part of the answer is returned.
            var organization = Office365Tenants.Find(organizationId);
            var federation = Settings(organization).Federation;
            change(federation);
            return ServiceResult.Ok(Set("Set-CsTenantFederationConfiguration", new { Identity = organization.AzureDirectoryOrgId, Federation = federation }).Value.Federation);
        }

        private static List<FederatedDomainDto> Domains(List<FederatedDomainDto> current, List<string> domains, bool add)
        {
            // An empty or null list fails before any command runs, for adding and removing alike.
            if (domains == null || domains.Count == 0)
            {
                throw new SystemLevelException("No domains given.", ErrorCodes.InvalidData);
            }
            var names = current.Select(d => d.Domain);
            // Union keeps each name once and Except drops every given name, both by exact,
            // case-sensitive match. Example: with a.com and b.com held, adding b.com and c.com
            // gives a.com, b.com and c.com, while removing b.com and x.com gives a.com. The
            // entries are rebuilt with only Domain set.
            return (add ? names.Union(domains) : names.Except(domains)).Select(d => new FederatedDomainDto { Domain = d }).ToList();
        }
    }
}
