/*
 * Exposes HTTP endpoints under the office365 route prefix for Office 365 organizations, their
 * users and licenses, subscriptions and add-ons, Skype Online organization settings, offers,
 * customers and notification settings. Most actions hand off to an injected transaction object and
 * turn its HttpStatusCode and Value into the response, sometimes reshaping the data into anonymous
 * objects whose property names become the JSON keys. Skype settings updates first read the
 * organization's current Skype details to get its Identity and ServiceInstance, then send only the
 * changed values. Per-user Skype reads and writes run in two stages over XML-RPC: a PowerShell
 * command produces a result file, and a second call reads that file using the credentials of a
 * provisioned server. License changes pass a 25 percent gate against the available licenses, and
 * afterwards a low-stock check may send an email.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using AutoMapper;
using CookComputing.XmlRpc;
using BRARENEX.Common.Constants;
using BRARENEX.Common.Helpers;
using BRARENEX.DAL;
using BRARENEX.Workflow.Amazon.Office365.Models;
using BRARENEX.Workflow.Amazon.Office365.Parameters;
using BRARENEX.Workflow.Amazon.Office365.Result;
using BRARENEX.Workflow.Apis.Attributes.Filters;
using BRARENEX.Workflow.Apis.Models.Customer;
using BRARENEX.Workflow.Apis.Models.Office365;
using BRARENEX.Workflow.Apis.Models.Office365.CloudAgreement;
using BRARENEX.Workflow.Apis.Models.Office365.LicenseOffers;
using BRARENEX.Workflow.Apis.Models.Office365Skype;
using BRARENEX.Workflow.Apis.Models.Organization;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Models.User;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;
using Amazon.Office365.Helpers;

namespace BRARENEX.Workflow.Apis.Controllers
{
    [ValidateRights]
    [RoutePrefix("office365")]
    public partial class O365OrganizationsController : BaseController
    {
        /// <summary>
        /// Organization-level data: listing, adding, deleting, transferring and detail lookups,
        /// Exchange operation data, offers, customers and cloud agreement status.
        /// </summary>
        private readonly IOrganizationTransaction _organizationTransaction;
        private readonly IUserPermissionsTransaction _userPermissionsTransaction;
        /// <summary>
        /// Subscription store: listing per organization, details, add, update, suspend, resume and
        /// upgrades. Its details also supply the SubscriptionId that the add-on calls need.
        /// </summary>
        private readonly IO365SubscriptionTransaction _subscriptionsTransaction;
        /// <summary>
        /// Used only in the second stage of the per-user Skype calls, to get the login name and
        /// password of the provisioned server that holds the PowerShell result file.
        /// </summary>
        private readonly IServersTransaction _serversTransaction;
        /// <summary>
        /// Reads and saves the per-user notification settings behind the o365-noti-settings
        /// endpoints.
        /// </summary>
        private readonly ICustomerSettingTransaction _customerSettingTransaction;
        /// <summary>
        /// Per-user operations inside an organization: add, delete, details, password changes and
        /// license changes. Its GetO365UserDetails result supplies the user identity sent to Skype
        /// Online.
        /// </summary>
        private readonly IO365UserTransaction _o365UserTransaction;
        /// <summary>
        /// Supplies the SharePoint details whose AzureTenantId scopes the web template lookup.
        /// </summary>
        private readonly IOffice365SharePointSiteTransaction _o365SharepointSiteTransaction;
        /// <summary>
        /// Used only to read the caller's profile, so that its Email can key the notification
        /// settings lookup.
        /// </summary>
        private readonly IUserTransaction _panelUserTransaction;
        private readonly IServerResourcesReportTransaction _serverResourceTransaction;
        /// <summary>
        /// Reads a snapshot of an organization's Skype Online settings, which almost every Skype
        /// endpoint starts from. It also performs the organization-wide Skype updates and the
        /// federation domain changes.
        /// </summary>
        private readonly IOffice365SkypeOrganizationTransaction _skypeOrganizationTransaction;
        private readonly IOffice365SkypeUserTransaction _skypeUserTransaction;
        /// <summary>
        /// Gives an organization's Azure configuration. Its AvailableLicenses feeds the 25 percent
        /// gate, and a non-OK status means the gate is skipped.
        /// </summary>
        private readonly IMicrosoftAzureTransaction _azureTransaction;
        private readonly IResourceTransaction _resourceTransaction;

        /// <summary>
        /// Each dependency is stored as given, with no null checks. A null dependency therefore
        /// surfaces only as an exception in the first action that uses that field.
        /// </summary>
        public O365OrganizationsController(IOrganizationTransaction organizationTransaction,
            IUserPermissionsTransaction userPermissionsTransaction, IO365SubscriptionTransaction subscriptionsTransaction,
            IServersTransaction serversTransaction, ICustomerSettingTransaction customerSettingTransaction,
            IO365UserTransaction o365UserTransaction, IOffice365SharePointSiteTransaction o365SharepointSiteTransaction,
            IUserTransaction panelUserTransaction, IServerResourcesReportTransaction serverResourceTransaction,
            IMicrosoftAzureTransaction azureTransaction, IResourceTransaction resourceTransaction,
            IOffice365SkypeOrganizationTransaction skypeOrganizationTransaction, IOffice365SkypeUserTransaction skypeUserTransaction)
        {
            _organizationTransaction = organizationTransaction;
            _userPermissionsTransaction = userPermissionsTransaction;
            _subscriptionsTransaction = subscriptionsTransaction;
            _serversTransaction = serversTransaction;
            _customerSettingTransaction = customerSettingTransaction;
            _o365UserTransaction = o365UserTransaction;
            _o365SharepointSiteTransaction = o365SharepointSiteTransaction;
            _panelUserTransaction = panelUserTransaction;
            _serverResourceTransaction = serverResourceTransaction;
            _skypeOrganizationTransaction = skypeOrganizationTransaction;
            _skypeUserTransaction = skypeUserTransaction;
            _azureTransaction = azureTransaction;
            _resourceTransaction = resourceTransaction;
        }

        /// <summary>
        /// Lists the caller's organizations one page at a time, newest first. The result carries no
        /// total count.
        /// </summary>
        [Route("organizations")]
        [HttpGet]
        [ValidateModel]
        public HttpResponseMessage GetAllO365Organizations([FromUri] O365OrganizationSearchDto orgSearch)
        {
            // The call is scoped by the caller's user id and role id, so the transaction decides
            // which organizations are visible.
            var org = _organizationTransaction.GetO365OrganizationsAsync(ApiUserInformation.ApiUserId, ApiUserInformation.ApiRoleId);

            // Sorting happens before paging, so pages follow AddedDate order. With PageSize 10 and
            // PageNumber 3, Skip(20).Take(10) returns items 21 to 30. PageNumber 1 skips nothing,
            // and a page past the end yields an empty list.
            var data = new
            {
                Data = org.Value.Data.Select(a => new
                {
                    AddedDate = a.AddedDate,
                    Title = a.Title,
                    NumberOfAccounts = a.NoOfAccounts,
                    ResourceId = a.ResourceId,
                    Id = a.Id,
                    Domain = a.Domain,
                    CloudAgreementStatus = a.CloudAgreementStatus,
                }).OrderByDescending(a => a.AddedDate).Skip(orgSearch.PageSize * (orgSearch.PageNumber - 1)).Take(orgSearch.PageSize).ToList()
            };
            // The transaction's status code is kept even though its payload is replaced by the
            // reshaped page.
            return Request.CreateResponse(org.HttpStatusCode, data);
        }

        /// <summary>
        /// Creates an organization together with its subscriptions after two separate subscription
        /// count checks. The audit entry records input.SystemName as custom data.
        /// </summary>
        [ValidateModel]
        [Audit("O365Organizations", "AddO365Organizations", resourceId: "", customData: "input.SystemName")]
        [Route("organizations")]
        [HttpPost]
        public HttpResponseMessage AddO365Organizations(O365OrganizationDto input)
        {
            // Both checks take the number of requested subscription ids and must return true. They
            // run before anything is created, so a rejected request creates nothing.
            if (!CheckSubscriptionQuota(input.SubscriptionIds.Count))
            {
                // Both count failures answer 404 with the same message text rather than a
                // validation status.
                return Request.CreateResponse(HttpStatusCode.NotFound, new { Message = "Number of subscriptions exceed your subscriptions quota" });
            }
            if (!CheckSubscriptionLimit(input.SubscriptionIds.Count))
            {
                return Request.CreateResponse(HttpStatusCode.NotFound, new { Message = "Number of subscriptions exceed your subscriptions quota" });
            }
            // Creation runs under the caller's own user id and access token. The transaction's
            // status and value are returned unchanged.
            var organization = _organizationTransaction.AddO365OrganizationsAsync(input, ApiUserInformation.ApiUserId, ApiUserInformation.AccessToken);
            return Request.CreateResponse(organization.HttpStatusCode, organization.Value);
        }

        /// <summary>
        /// Deletes an organization. Ids below 0 do not match this route template, so routing
        /// rejects them before the action runs.
        /// </summary>
        [Route("organizations/{organizationId:int:min(0)}")]
        [HttpDelete]
        [ValidateModel]
        [Audit("O365Organizations", "DeleteO365Organization", resourceId: "organizationId")]
        public HttpResponseMessage DeleteO365Organization(int organizationId)
        {
            // Deletion is done under the parent API user id, whereas the listing and creation
            // above use the caller's own id.
            var organization = _organizationTransaction.DeleteOrganizationAsync(organizationId, ApiUserInformation.ParentApiUserId);
            return Request.CreateResponse(organization.HttpStatusCode, organization.Value);
        }

        /// <summary>
        /// Flattens an organization's details into a single Data object. The route name lets other
        /// actions build links to this endpoint.
        /// </summary>
        [Route("organizations/{organizationId:int:min(0)}", Name = "GetO365OrganizationDetails")]
        [HttpGet]
        public HttpResponseMessage GetO365OrganizationDetails(int organizationId)
        {
            // A non-OK result is passed through as is, before O365OrgDetails is touched, so the
            // mapping below only runs on success.
            var result = _organizationTransaction.GetO365OrgDetailsAsync(organizationId);
            var response = result.Value;

            if (result.HttpStatusCode != HttpStatusCode.OK)
                return Request.CreateResponse(result.HttpStatusCode, result.Value);

            // These property names become JSON keys, spellings such as DirectoryResoureceId
            // included, so renaming one changes the contract seen by clients. Every value is
            // copied one to one, with no conversion or defaulting.
            var responseData = new
            {
                Data = new
                {
                    OrganizationId = response.O365OrgDetails.O365OrganizationId,
                    DirectoryServerId = response.O365OrgDetails.DirectoryServerId,
                    InboundMailServerId = response.O365OrgDetails.InboundMailServerId,
                    Title = response.O365OrgDetails.Title,
                    Description = response.O365OrgDetails.Description,
                    AddedBy = response.O365OrgDetails.AddedBy,
                    ModifiedBy = response.O365OrgDetails.ModifiedBy,
                    ModifiedDate = response.O365OrgDetails.ModifiedDate,
                    AddedDate = response.O365OrgDetails.AddedDate,
                    Activated = response.O365OrgDetails.Activated,
                    IsArchived = response.O365OrgDetails.IsArchived,
                    IsDeleted = response.O365OrgDetails.IsDeleted,
                    Domain = response.O365OrgDetails.Domain,
                    ResourceId = response.O365OrgDetails.ResourceId,
                    DirectoryResoureceId = response.O365OrgDetails.DirectoryResoureceId,
                    ExchangeResoureceId = response.O365OrgDetails.ExchangeResoureceId,
                    SkypeResoureceId = response.O365OrgDetails.SkypeResoureceId,
                    OneDriveResoureceId = response.O365OrgDetails.OneDriveResoureceId,
                    SharePointResoureceId = response.O365OrgDetails.SharePointResoureceId,
                    ExchangeCustomerLevel = response.O365OrgDetails.ExchangeCustomerLevel,
                    ExchangePartnerLevel = response.O365OrgDetails.ExchangePartnerLevel,
                    SkypeCustomerLevel = response.O365OrgDetails.SkypeCustomerLevel,
                    SkypePartnerLevel = response.O365OrgDetails.SkypePartnerLevel,
                    SharePointCustomerLevel = response.O365OrgDetails.SharePointCustomerLevel,
                    SharePointPartnerLevel = response.O365OrgDetails.SharePointPartnerLevel,
                    OneDriveCustomerLevel = response.O365OrgDetails.OneDriveCustomerLevel,
                    OneDrivePartnerLevel = response.O365OrgDetails.OneDrivePartnerLevel,
                }
            };
            return Request.CreateResponse(result.HttpStatusCode, responseData);
        }

        /// <summary>
        /// Moves an organization to the subscriptions in the request. Duplicate ids are removed
        /// before the transaction sees them.
        /// </summary>
        [Audit("O365Organizations", "TransferO365Organization", resourceId: "organizationId")]
        [Route("organizations/{organizationId:int:min(0)}/transfer")]
        [HttpPut]
        [ValidateModel]
        public HttpResponseMessage TransferO365Organization(int organizationId, TransferO365Organization input)
        {
            // Repeated subscription ids are dropped and first-seen order is kept, so [3, 3, 5]
            // becomes [3, 5]. SubscriptionIds must be non-null here.
            input.SubscriptionIds = input.SubscriptionIds.Distinct().ToList();
            var organization = _organizationTransaction.TransferO365OrganizationAsync(organizationId, input, ApiUserInformation.ApiUserId);
            return Request.CreateResponse(organization.HttpStatusCode, organization.Value);
        }

        /// <summary>
        /// Summarizes an organization's Skype Online settings, turning several lists into counts.
        /// The route requires an id of at least 1.
        /// </summary>
        [Route("organizations/{organizationId:int:min(1)}/skype", Name = "GetOffice365SkypeOrganizationDetails")]
        [HttpGet]
        public HttpResponseMessage GetOffice365SkypeOrganizationDetails(int organizationId)
        {
            var organization = _skypeOrganizationTransaction.GetOffice365SkypeOrganizationDetails(organizationId: organizationId);
            if (organization.HttpStatusCode == HttpStatusCode.OK)
            {
                // Every field below is read from this one settings object. The response assumes
                // its Federation, Conferencing, AnonymousUserHandling and
                // PushNotificationConfiguration sections are all present.
                var skypeOnlineCsOrganizationSettingsInfo = organization.Value.Data.Office365SkypeCsOrganizationSettingsInfo;

                // Only the first 12 characters of Organization are returned, and a shorter value
                // yields an empty string rather than the short value. A 20-character value gives
                // its first 12 characters; an 11-character value gives an empty string.
                var organizationData = skypeOnlineCsOrganizationSettingsInfo.Organization.Length >= 12 ? skypeOnlineCsOrganizationSettingsInfo.Organization.Substring(0, 12) : string.Empty;
                // A null AudioVideoDisabled becomes an empty array and null entries are filtered
                // out. Only the count of non-null entries reaches the response, so [a, null, b]
                // reports 2.
                string[] audioVideoDisabledUsers = skypeOnlineCsOrganizationSettingsInfo.AudioVideoDisabled == null ? new string[] { } : skypeOnlineCsOrganizationSettingsInfo.AudioVideoDisabled.Where(w => w != null).Select(a => a.ToString()).ToArray();

                // Lists are reported as counts: UnassignedNumberTreatment, AudioVideoDisabledUsers
                // and both federated domain totals. The domain totals count distinct names, so
                // allowed entries a, a and b count as 2. SubscriptionOrgId echoes the route id.
                return Request.CreateResponse(organization.HttpStatusCode, new
                {
                    Data = new
                    {
                        Organization = organizationData,
                        HostedVoicemailPolicyIdentity = skypeOnlineCsOrganizationSettingsInfo.HostedVoicemailPolicyIdentity,
                        UnassignedNumberTreatment = skypeOnlineCsOrganizationSettingsInfo.UnassignedNumberTreatments.Count,
                        ExternalUserEnabled = skypeOnlineCsOrganizationSettingsInfo.ExternalUsersEnabled,
                        AudioVideoDisabledUsers = audioVideoDisabledUsers.Length,
                        SubscriptionOrgId = organizationId,
                        MeetingUrl = skypeOnlineCsOrganizationSettingsInfo.MeetingUrl,
                        Identity = skypeOnlineCsOrganizationSettingsInfo.Identity,
                        LiveMeetingConfigured = skypeOnlineCsOrganizationSettingsInfo.LiveMeetingConfigured,
                        PresentationModesRestricted = skypeOnlineCsOrganizationSettingsInfo.PresentationModesRestricted,
                        AllowAnonymousUsersToJoinMeeting = skypeOnlineCsOrganizationSettingsInfo.AllowAnonymousUsersToJoinMeeting,
                        AllowAnonymousUsersToStartMeeting = skypeOnlineCsOrganizationSettingsInfo.AllowAnonymousUsersToStartMeeting,
                        RestrictAnonymousUsersToChatInMeetings = skypeOnlineCsOrganizationSettingsInfo.RestrictAnonymousUsersToChatInMeetings,
                        AllowedFederatedDomains = skypeOnlineCsOrganizationSettingsInfo.Federation.AllowedDomains.Select(a => a.Domain).Distinct().Count(),
                        BlockedFederatedDomains = skypeOnlineCsOrganizationSettingsInfo.Federation.BlockedDomains.Select(a => a.Domain).Distinct().Count(),
                        AllowFederationWithUnknownDomains = skypeOnlineCsOrganizationSettingsInfo.Federation.AllowUnknownDomains,
                        PartnerDomainSearchIsEnabled = skypeOnlineCsOrganizationSettingsInfo.Federation.PartnerDomainSearchEnabled,
                        PartnerDomainPresenceIsEnabled = skypeOnlineCsOrganizationSettingsInfo.Federation.PartnerDomainPresenceEnabled,
                        NAT = skypeOnlineCsOrganizationSettingsInfo.Conferencing.AnonymousUserHandling.NAT,
                        Wifi = skypeOnlineCsOrganizationSettingsInfo.Conferencing.AnonymousUserHandling.Wifi,
                        RemovableMedia = skypeOnlineCsOrganizationSettingsInfo.Conferencing.AnonymousUserHandling.RemovableMedia,
                        NetworkShare = skypeOnlineCsOrganizationSettingsInfo.Conferencing.AnonymousUserHandling.NetworkShare,
                        PublicNetwork = skypeOnlineCsOrganizationSettingsInfo.Conferencing.AnonymousUserHandling.PublicNetwork,
                        WindowsPhone = skypeOnlineCsOrganizationSettingsInfo.Conferencing.AnonymousUserHandling.WindowsPhone,
                        Android = skypeOnlineCsOrganizationSettingsInfo.Conferencing.AnonymousUserHandling.Android,
                        Ipad = skypeOnlineCsOrganizationSettingsInfo.Conferencing.AnonymousUserHandling.Ipad,
                        Iphone = skypeOnlineCsOrganizationSettingsInfo.Conferencing.AnonymousUserHandling.Iphone,
                        Mobile = skypeOnlineCsOrganizationSettingsInfo.Conferencing.AnonymousUserHandling.Mobile,
                        Web = skypeOnlineCsOrganizationSettingsInfo.Conferencing.AnonymousUserHandling.Web,
                        IosPush = skypeOnlineCsOrganizationSettingsInfo.PushNotificationConfiguration.IosPush,
                        AndroidPush = skypeOnlineCsOrganizationSettingsInfo.PushNotificationConfiguration.AndroidPush,
                        LivePush = skypeOnlineCsOrganizationSettingsInfo.PushNotificationConfiguration.LivePush
                    }
                });
            }
            // Any non-OK status returns the transaction's value unchanged, with no reshaping.
            return Request.CreateResponse(organization.HttpStatusCode, organization.Value);
        }

        /// <summary>
        /// Applies per-device anonymous user handling to an organization's Skype Online privacy
        /// settings.
        /// </summary>
        [ValidateModel]
        [Audit("O365Organizations", "UpdateOffice365OrganizationPrivacySettings", resourceId: "organizationId")]
        [Route("organizations/{organizationId:int:min(1)}/skype-privacy")]
        [HttpPut]
        public HttpResponseMessage UpdateOffice365OrganizationPrivacySettings(int organizationId, SkypeOnlinePrivacyConfigDto input)
        {
            // Validation runs before any remote call. If any entry has both Actions and Transfers
            // equal to 1, the whole request gets 412 Precondition Failed and nothing is changed.
            if (input.AnonymousUserHandling.Any(a => a.Actions == 1 && a.Transfers == 1))
                return Request.CreateResponse(HttpStatusCode.PreconditionFailed,
                    new { Message = "External users with file transfer capabilites can not be enabled because the Block action for external users with file transfer capabilities is selected." });

            // The current details are read only to obtain the Identity and ServiceInstance that
            // the update must target.
            var organizationSkypePrivacyConfig = _skypeOrganizationTransaction.GetOffice365SkypeOrganizationDetails(organizationId);
            var skypePrivacyConfig = organizationSkypePrivacyConfig.Value.Data;

            // Instance here is the organization-level ServiceInstance, not the ServiceInstance
            // inside the settings info that the per-user calls use.
            var paramsDto = new SkypeOrganizationParamsDto
            {
                Identity = skypePrivacyConfig.Office365SkypeCsOrganizationSettingsInfo.Identity,
                Instance = skypePrivacyConfig.ServiceInstance,
                AnonymousUserHandling = new List<AnonymousUserActions>()
            };

            // Each input entry is copied field by field into the transaction's own type, in input
            // order. An empty input list sends an empty handling list.
            foreach (var handling in input.AnonymousUserHandling)
            {
                paramsDto.AnonymousUserHandling.Add(new AnonymousUserActions
                {
                    DeviceType = handling.DeviceType,
                    Actions = handling.Actions,
                    Transfers = handling.Transfers
                });
            }

            var organization = _skypeOrganizationTransaction.UpdateOffice365SkypeOrganizationPrivacySettings(paramsDto);
            return Request.CreateResponse(organization.HttpStatusCode, organization.Value);
        }

        /// <summary>
        /// Updates the meeting URL and the meeting mode flags of an organization's Skype Online
        /// settings.
        /// </summary>
        [ValidateModel]
        [Audit("O365Organizations", "UpdateOffice365OrganizationMeetingSettings", resourceId: "organizationId")]
        [Route("organizations/{organizationId:int:min(1)}/skype-meeting")]
        [HttpPut]
        public HttpResponseMessage UpdateOffice365OrganizationMeetingSettings(int organizationId, SkypeOnlineMeetingConfigDto input)
        {
            var organizationSkypePrivacyConfig = _skypeOrganizationTransaction.GetOffice365SkypeOrganizationDetails(organizationId);

            var skypePrivacyConfig = organizationSkypePrivacyConfig.Value.Data;

            // Only MeetingUrl, LiveMeetingConfigured and PresentationModesRestricted come from the
            // request. Identity and Instance come from the stored settings, so clients never send
            // them.
            var organizationMeetingConfigParams = new SkypeOrganizationMeetingConfigParamsDto
            {
                Identity = skypePrivacyConfig.Office365SkypeCsOrganizationSettingsInfo.Identity,
                Instance = skypePrivacyConfig.ServiceInstance,
                MeetingUrl = input.MeetingUrl,
                LiveMeetingConfigured = input.LiveMeetingConfigured,
                PresentationModesRestricted = input.PresentationModesRestricted
            };

            var organization = _skypeOrganizationTransaction.UpdateOffice365OrganizationMeetingSettings(organizationMeetingConfigParams);
            return Request.CreateResponse(organization.HttpStatusCode, organization.Value);
        }

        /// <summary>
        /// Updates push notification settings by completing the request object and forwarding it.
        /// </summary>
        [Route("organizations/{organizationId:int:min(1)}/skype-push-notification-config")]
        [HttpPut]
        [ValidateModel]
        [Audit("O365Organizations", "UpdateOffice365OrganizationPushNotificationSettings", resourceId: "organizationId")]
        public HttpResponseMessage UpdateOffice365OrganizationPushNotificationSettings(int organizationId, SkypeOnlinePushNotificationConfigDto input)
        {
            var organizationSkypePrivacyConfig = _skypeOrganizationTransaction.GetOffice365SkypeOrganizationDetails(organizationId);

            var skypePrivacyConfig = organizationSkypePrivacyConfig.Value.Data;
            // The input is changed in place: Instance and PushNotificationLicenseMap are filled
            // from the stored details, overwriting whatever the client sent in those properties.
            input.Instance = skypePrivacyConfig.ServiceInstance;
            input.PushNotificationLicenseMap = skypePrivacyConfig.UserLicensesMap;

            var organization = _skypeOrganizationTransaction.UpdateOffice365OrganizationPushNotificationSettingsAsync(input);
            return Request.CreateResponse(organization.HttpStatusCode, organization.Value);
        }

        /// <summary>
        /// Returns the anonymous user handling for each device type, plus the identifiers a client
        /// needs to send an update.
        /// </summary>
        [Route("organizations/{organizationId:int:min(1)}/skype-privacy", Name = "GetOffice365SkypeOrganizationPrivacySettings")]
        [HttpGet]
        public HttpResponseMessage GetOffice365SkypeOrganizationPrivacySettings(int organizationId)
        {
            var organization = _skypeOrganizationTransaction.GetOffice365SkypeOrganizationDetails(organizationId: organizationId);
            if (organization.HttpStatusCode == HttpStatusCode.OK)
            {
                var organizationData = organization.Value.Data;
                var skypeOnlineCsOrganizationSettingsInfo = organizationData.Office365SkypeCsOrganizationSettingsInfo;
                // The device fields below come from the Conferencing section's
                // AnonymousUserHandling, which must be present on a successful read.
                var anonymousUserHandling = skypeOnlineCsOrganizationSettingsInfo.Conferencing.AnonymousUserHandling;

                // Unlike the summary endpoint, AudioVideoDisabled is returned as the raw
                // collection, not a count. Organization is the stored OrganizationId rather than a
                // 12-character prefix.
                return Request.CreateResponse(organization.HttpStatusCode, new
                {
                    Data = new
                    {
                        SubscriptionOrgId = organizationData.SubscriptionOrganizationId,
                        Organization = organizationData.OrganizationId,
                        AudioVideoDisabled = skypeOnlineCsOrganizationSettingsInfo.AudioVideoDisabled,
                        Identity = skypeOnlineCsOrganizationSettingsInfo.Identity,
                        NAT = anonymousUserHandling.NAT,
                        Wifi = anonymousUserHandling.Wifi,
                        RemovableMedia = anonymousUserHandling.RemovableMedia,
                        NetworkShare = anonymousUserHandling.NetworkShare,
                        PublicNetwork = anonymousUserHandling.PublicNetwork,
                        WindowsPhone = anonymousUserHandling.WindowsPhone,
                        Android = anonymousUserHandling.Android,
                        Ipad = anonymousUserHandling.Ipad,
                        Iphone = anonymousUserHandling.Iphone,
                        Mobile = anonymousUserHandling.Mobile,
                        Web = anonymousUserHandling.Web
                    }
                });
            }
            return Request.CreateResponse(organization.HttpStatusCode, organization.Value);
        }

        /// <summary>
        /// Reads the meeting settings of an organization's Skype Online configuration.
        /// </summary>
        [Route("organizations/{organizationId:int:min(1)}/skype-meeting", Name = "GetOffice365SkypeOrganizationMeetingSettings")]
        [HttpGet]
        public HttpResponseMessage GetOffice365SkypeOrganizationMeetingSettings(int organizationId)
        {
            var organization = _skypeOrganizationTransaction.GetOffice365SkypeOrganizationDetails(organizationId);
            if (organization.HttpStatusCode == HttpStatusCode.OK)
            {
                var organizationData = organization.Value.Data;
                var office365CsOrganizationSettingsInfo = organizationData.Office365SkypeCsOrganizationSettingsInfo;

                // Returns the three fields that the meeting update accepts, plus the anonymous
                // meeting flags, so a client can read, edit and send them back.
                return Request.CreateResponse(organization.HttpStatusCode, new
                {
                    Data = new
                    {
                        SubscriptionOrgId = organization.Value.Data.SubscriptionOrganizationId,
                        Organization = organization.Value.Data.OrganizationId,
                        MeetingUrl = office365CsOrganizationSettingsInfo.MeetingUrl,
                        Identity = office365CsOrganizationSettingsInfo.Identity,
                        LiveMeetingConfigured = office365CsOrganizationSettingsInfo.LiveMeetingConfigured,
                        PresentationModesRestricted = office365CsOrganizationSettingsInfo.PresentationModesRestricted,
                        AllowAnonymousUsersToJoinMeeting = office365CsOrganizationSettingsInfo.AllowAnonymousUsersToJoinMeeting,
                        AllowAnonymousUsersToStartMeeting = office365CsOrganizationSettingsInfo.AllowAnonymousUsersToStartMeeting,
                        RestrictAnonymousUsersToChatInMeetings = office365CsOrganizationSettingsInfo.RestrictAnonymousUsersToChatInMeetings
                    }
                });
            }
            return Request.CreateResponse(organization.HttpStatusCode, organization.Value);
        }

        /// <summary>
        /// Reads the iOS, Android and Live push notification flags together with the organization
        /// identifiers.
        /// </summary>
        [Route("organizations/{organizationId:int:min(1)}/skype-push-notification-config", Name = "GetOffice365SkypeOrganizationNotificationSettings")]
        [HttpGet]
        public HttpResponseMessage GetOffice365SkypeOrganizationNotificationSettings(int organizationId)
        {
            var organization = _skypeOrganizationTransaction.GetOffice365SkypeOrganizationDetails(organizationId);
            if (organization.HttpStatusCode == HttpStatusCode.OK)
            {
                var organizationData = organization.Value.Data;
                var office365CsOrganizationSettingsInfo = organizationData.Office365SkypeCsOrganizationSettingsInfo;
                return Request.CreateResponse(organization.HttpStatusCode, new
                {
                    Data = new
                    {
                        SubscriptionOrgId = organization.Value.Data.SubscriptionOrganizationId,
                        Organization = organization.Value.Data.OrganizationId,
                        IosPush = office365CsOrganizationSettingsInfo.PushNotificationConfiguration.IosPush,
                        AndroidPush = office365CsOrganizationSettingsInfo.PushNotificationConfiguration.AndroidPush,
                        LivePush = office365CsOrganizationSettingsInfo.PushNotificationConfiguration.LivePush
                    }
                });
            }
            return Request.CreateResponse(organization.HttpStatusCode, organization.Value);
        }

        /// <summary>
        /// Returns the organization's Skype policies of the single kind chosen by the Type query
        /// value.
        /// </summary>
        [Route("organizations/{organizationId:int:min(1)}/user-policies", Name = "GetOffice365SUserPolicies")]
        [HttpGet]
        public HttpResponseMessage GetOffice365SUserPolicies(int organizationId, [FromUri]SkypeOnlineUserPolicyDto userPolicy)
        {
            var organization = _skypeOrganizationTransaction.GetOffice365SkypeOrganizationDetails(organizationId: organizationId);
            if (organization.HttpStatusCode == HttpStatusCode.OK)
            {
                var organizationData = organization.Value.Data;
                var office365CsOrganizationSettingsInfo = organizationData.Office365SkypeCsOrganizationSettingsInfo;
                // Exactly one property is filled, the one whose enum value equals userPolicy.Type,
                // and the rest are null. For example, Type Voice puts VoicePolicies under Voice
                // and null under DialPlan, Conferencing and the other five. A Type matching none
                // of the eight leaves every property null.
                return Request.CreateResponse(organization.HttpStatusCode, new
                {
                    Data = new
                    {
                        DialPlan = userPolicy.Type == UserPoliciesTypesEnum.Dialplan ? office365CsOrganizationSettingsInfo.DialPlanPolicies : null,
                        Voice = userPolicy.Type == UserPoliciesTypesEnum.Voice ? office365CsOrganizationSettingsInfo.VoicePolicies : null,
                        Conferencing = userPolicy.Type == UserPoliciesTypesEnum.Conferencing ? office365CsOrganizationSettingsInfo.ConferencingPolicies : null,
                        ExternalAccess = userPolicy.Type == UserPoliciesTypesEnum.ExternalAccess ? office365CsOrganizationSettingsInfo.ExternalAccessPolicies : null,
                        Archiving = userPolicy.Type == UserPoliciesTypesEnum.Archiving ? office365CsOrganizationSettingsInfo.ArchivingPolicies : null,
                        Location = userPolicy.Type == UserPoliciesTypesEnum.Location ? office365CsOrganizationSettingsInfo.LocationPolicies : null,
                        Client = userPolicy.Type == UserPoliciesTypesEnum.Client ? office365CsOrganizationSettingsInfo.ClientPolicies : null,
                        Mobility = userPolicy.Type == UserPoliciesTypesEnum.Mobility ? office365CsOrganizationSettingsInfo.MobilityPolicies : null
                    }
                });
            }
            return Request.CreateResponse(organization.HttpStatusCode, organization.Value);
        }

        /// <summary>
        /// Adds the domains in AllowedFederatedDomains to the allowed federation list. Only the
        /// domain list and the route id are forwarded.
        /// </summary>
        [ValidateModel]
        [Audit("O365Organizations", "AddAllowedFederatedDomain", resourceId: "organizationId")]
        [Route("organizations/{organizationId:int:min(1)}/skype-federation/allowed-domains")]
        [HttpPut]
        public HttpResponseMessage AddAllowedFederatedDomain(int organizationId, SkypeOnlineFederatedDomainDto input)
        {
            var organization = _skypeOrganizationTransaction.AddAllowedFederatedDomain(input.AllowedFederatedDomains, organizationId);
            return Request.CreateResponse(organization.HttpStatusCode, organization.Value);
        }

        /// <summary>
        /// Adds the domains in BlockedFederatedDomains to the blocked federation list. It uses the
        /// same DTO as the allowed-domain calls but reads the other list.
        /// </summary>
        [ValidateModel]
        [Audit("O365Organizations", "AddBlockedFederatedDomain", resourceId: "organizationId")]
        [Route("organizations/{organizationId:int:min(1)}/skype-federation/blocked-domains")]
        [HttpPut]
        public HttpResponseMessage AddBlockedFederatedDomain(int organizationId, SkypeOnlineFederatedDomainDto input)
        {
            var organization = _skypeOrganizationTransaction.AddBlockedFederatedDomain(input.BlockedFederatedDomains, organizationId);
            return Request.CreateResponse(organization.HttpStatusCode, organization.Value);
        }

        /// <summary>
        /// A DELETE that reads a JSON body: the domains to remove come from the request body, using
        /// the same DTO as the add.
        /// </summary>
        [ValidateModel]
        [Audit("O365Organizations", "RemoveAllowedFederatedDomain", resourceId: "organizationId")]
        [Route("organizations/{organizationId:int:min(1)}/skype-federation/allowed-domains")]
        [HttpDelete]
        public HttpResponseMessage RemoveAllowedFederatedDomain(int organizationId, SkypeOnlineFederatedDomainDto input)
        {
            var organization = _skypeOrganizationTransaction.RemoveAllowedFederatedDomain(input.AllowedFederatedDomains, organizationId);
            return Request.CreateResponse(organization.HttpStatusCode, organization.Value);
        }

        /// <summary>
        /// Removes the domains in BlockedFederatedDomains from the blocked list. Only that list is
        /// read from the body.
        /// </summary>
        [ValidateModel]
        [Audit("O365Organizations", "RemoveBlockedFederatedDomain", resourceId: "organizationId")]
        [Route("organizations/{organizationId:int:min(1)}/skype-federation/blocked-domains")]
        [HttpDelete]
        public HttpResponseMessage RemoveBlockedFederatedDomain(int organizationId, SkypeOnlineFederatedDomainDto input)
        {
            var organization = _skypeOrganizationTransaction.RemoveBlockedFederatedDomain(input.BlockedFederatedDomains, organizationId);
            return Request.CreateResponse(organization.HttpStatusCode, organization.Value);
        }

        /// <summary>
        /// Lists the distinct allowed federated domain names. OrganizationName carries the stored
        /// OrganizationId.
        /// </summary>
        [Route("organizations/{organizationId:int:min(1)}/skype-federation/allowed-domains", Name = "GetAllowedFederatedDomains")]
        [HttpGet]
        public HttpResponseMessage GetAllowedFederatedDomains(int organizationId)
        {
            var organization = _skypeOrganizationTransaction.GetOffice365SkypeOrganizationDetails(organizationId);
            if (organization.HttpStatusCode == HttpStatusCode.OK)
            {
                // Distinct uses default string equality, which is case-sensitive, so entries
                // "a.com" and "A.com" both appear. The sequence is evaluated lazily when the
                // response is serialized.
                var allowedFederatedDomains = organization.Value.Data.Office365SkypeCsOrganizationSettingsInfo.Federation.AllowedDomains.Select(a => a.Domain).Distinct();
                return Request.CreateResponse(organization.HttpStatusCode, new
                {
                    Data = new
                    {
                        OrganizationName = organization.Value.Data.OrganizationId,
                        SubscriptionOrgId = organization.Value.Data.SubscriptionOrganizationId,
                        AllowedDomains = allowedFederatedDomains
                    }
                });
            }
            return Request.CreateResponse(organization.HttpStatusCode, organization.Value);
        }

        /// <summary>
        /// Lists the distinct blocked federated domain names, mirroring the allowed-domain read.
        /// </summary>
        [Route("organizations/{organizationId:int:min(1)}/skype-federation/blocked-domains", Name = "GetBlockedFederatedDomains")]
        [HttpGet]
        public HttpResponseMessage GetBlockedFederatedDomains(int organizationId)
        {
            var organization = _skypeOrganizationTransaction.GetOffice365SkypeOrganizationDetails(organizationId: organizationId);
            if (organization.HttpStatusCode == HttpStatusCode.OK)
            {
                // Same distinct, case-sensitive projection as the allowed list, applied to
                // BlockedDomains.
                var blockedFederatedDomains = organization.Value.Data.Office365SkypeCsOrganizationSettingsInfo.Federation.BlockedDomains.Select(a => a.Domain).Distinct();
                return Request.CreateResponse(organization.HttpStatusCode, new
                {
                    Data = new
                    {
                        OrganizationName = organization.Value.Data.OrganizationId,
                        SubscriptionOrgId = organization.Value.Data.SubscriptionOrganizationId,
                        BlockedDomains = blockedFederatedDomains
                    }
                });
            }
            return Request.CreateResponse(organization.HttpStatusCode, organization.Value);
        }

        /// <summary>
        /// Updates organization-wide federation flags. The request DTO and the route id go to the
        /// transaction unchanged.
        /// </summary>
        [ValidateModel]
        [Audit("O365Organizations", "UpdateFederationSettings", resourceId: "organizationId")]
        [Route("organizations/{organizationId:int:min(1)}/skype-federation")]
        [HttpPut]
        public HttpResponseMessage UpdateFederationSettings(int organizationId, SkypeOnlineFederationSettingsDto input)
        {

            var organization = _skypeOrganizationTransaction.UpdateFederationSettings(input, organizationId);
            return Request.CreateResponse(organization.HttpStatusCode, organization.Value);
        }

        /// <summary>
        /// Creates an Office 365 user. The organization used throughout is input.O365OrganizationId
        /// from the request body.
        /// </summary>
        [Route("{organizationId:int:min(0)}/users")]
        [ValidateModel]
        [Audit("O365Organizations", "AddO365Users", resourceId: "", customData: "input.DisplayName")]
        [HttpPost]
        public HttpResponseMessage AddO365Users(O365UserDto input)
        {
            // If the Azure configuration lookup is not OK, the license gate and the low-stock
            // email are both skipped and the user is added directly below.
            var azureConfigResult = _azureTransaction.GetAzureConfigurationByOrgId(input.O365OrganizationId);
            O365CreateUserResult result;
            if (azureConfigResult.HttpStatusCode == HttpStatusCode.OK)
            {
                // GetPercentage compares the number of ProvisionLicenses entries with
                // AvailableLicenses. Creation proceeds only when the result is 25 or less.
                var requestedPercentage = ProvisionHelper.GetPercentage(input.ProvisionLicenses.Count,
                    azureConfigResult.Value.AvailableLicenses);
                if (requestedPercentage <= 25)
                {
                    result = _o365UserTransaction.AddO365UsersAsync(ApiUserInformation.ParentApiUserId, input);
                    // Called straight after the add, on both paths, with the full result whatever
                    // its outcome.
                    SaveSubscriptionResult(result);

                    // The low-stock check needs a non-null Result, since it reads
                    // LicensesAvailability from it.
                    if (result.Result != null)
                    {
                        // Only the first availability entry is checked. With Available 20 and
                        // Consumed 16 the remainder is 4, below 5, so the email is sent. With
                        // Consumed 15 the remainder is exactly 5 and no email is sent.
                        var lastAvailabeLicense = result.Result.LicensesAvailability.FirstOrDefault();
                        if (lastAvailabeLicense != null && (lastAvailabeLicense.Available - lastAvailabeLicense.Consumed) < 5)
                        {
                            new SendEmailHelper().LicenseReachedMiniThreshholdEmails(lastAvailabeLicense.Available, input.O365OrganizationId);
                        }
                    }

                    return Request.CreateResponse(result.HttpStatusCode, result.Value);
                }

                // Over the gate, the user is not created, yet the status is 200. Clients must read
                // ErrorMessage to see the refusal.
                return Request.CreateResponse(HttpStatusCode.OK, new O365CreateUserResult { ErrorMessage = "25% of availble licenses exceeded." });
            }
            // Path with no Azure configuration: the user is added with no percentage gate and no
            // low-stock email.
            result = _o365UserTransaction.AddO365UsersAsync(ApiUserInformation.ParentApiUserId, input);
            SaveSubscriptionResult(result);
            return Request.CreateResponse(result.HttpStatusCode, result.Value);
        }

        /// <summary>
        /// Changes a user's licenses. It applies the same 25 percent gate as user creation and, on
        /// success, resynchronizes the organization's license counts.
        /// </summary>
        [ValidateModel]
        [Audit("O365Organizations", "AddO365UserLicenses", resourceId: "organizationId")]
        [Route("{organizationId:int:min(0)}/users/{userId:int:min(1)}/licenses")]
        [HttpPut]
        public HttpResponseMessage AddO365UserLicenses(int organizationId, int userId, O365UpdateLicenseDto input)
        {
            var azureConfigResult = _azureTransaction.GetAzureConfigurationByOrgId(organizationId);
            if (azureConfigResult.HttpStatusCode == HttpStatusCode.OK)
            {
                // Quantities are summed as absolute values, so adding 3 of one license and
                // removing 2 of another counts as 5 licenses requested.
                var requestedPercentage = ProvisionHelper.GetPercentage(input.ProvisionLicenses.Sum(x => Math.Abs(x.Quantity)),
                    azureConfigResult.Value.AvailableLicenses);
                if (requestedPercentage <= 25)
                {
                    // The change runs under the parent API user id for the given organization and
                    // user.
                    var result = _o365UserTransaction.AddO365UserLicensesAsync(organizationId, ApiUserInformation.ParentApiUserId, userId, input);
                    if (result.Result != null)
                    {
                        // The sync runs only when the transaction produced a Result, and it runs
                        // before the low-stock check reads the availability entries.
                        SyncOrganizationLicenses(organizationId: organizationId);
                        var lastAvailabeLicense = result.Result.LicensesAvailability.FirstOrDefault();
                        if (lastAvailabeLicense != null && (lastAvailabeLicense.Available - lastAvailabeLicense.Consumed) < 5)
                        {
                            new SendEmailHelper().LicenseReachedMiniThreshholdEmails(lastAvailabeLicense.Available, organizationId);
                        }
                    }

                    return Request.CreateResponse(result.HttpStatusCode, result.Value);
                }

                // Refusal over the gate again answers 200 with ErrorMessage set, and no change is
                // made.
                return Request.CreateResponse(HttpStatusCode.OK, new O365CreateUserResult { ErrorMessage = "25% of availble licenses exceeded." });
            }
            else
            {
                // Without an Azure configuration the change is made ungated, and neither a sync
                // nor a low-stock email follows.
                var result = _o365UserTransaction.AddO365UserLicensesAsync(organizationId, ApiUserInformation.ParentApiUserId, userId, input);
                return Request.CreateResponse(result.HttpStatusCode, result.Value);
            }
        }

        /// <summary>
        /// Removal has no percentage gate. It calls the same AddO365UserLicensesAsync method as the
        /// add endpoint, passing the licenses from the request body.
        /// </summary>
        [ValidateModel]
        [Audit("O365Organizations", "RemoveO365UserLicenses", resourceId: "organizationId")]
        [Route("{organizationId:int:min(0)}/users/{userId:int:min(1)}/licenses")]
        [HttpDelete]
        public HttpResponseMessage RemoveO365UserLicenses(int organizationId, int userId, [FromBody]O365UpdateLicenseDto input)
        {
            var result = _o365UserTransaction.AddO365UserLicensesAsync(organizationId, ApiUserInformation.ParentApiUserId, userId, input);
            // A non-null Result leads to a sync and the low-stock check. A null Result calls
            // HandleLicenseUpdateFailure for the organization instead. Either way, the response
            // carries the transaction's status and value.
            if (result.Result != null)
            {
                SyncOrganizationLicenses(organizationId: organizationId);
                var lastAvailabeLicense = result.Result.LicensesAvailability.FirstOrDefault();
                if (lastAvailabeLicense != null && (lastAvailabeLicense.Available - lastAvailabeLicense.Consumed) < 5)
                {
                    new SendEmailHelper().LicenseReachedMiniThreshholdEmails(lastAvailabeLicense.Available, organizationId);
                }
            }
            else
            {
                HandleLicenseUpdateFailure(organizationId);
            }
            return Request.CreateResponse(result.HttpStatusCode, result.Value);
        }

        /// <summary>
        /// Deletes one user under the parent API user id.
        /// </summary>
        [Route("{organizationId:int:min(1)}/users/{userId:int:min(1)}")]
        [HttpDelete]
        [ValidateModel]
        [Audit("O365Organizations", "DeleteO365Users", resourceId: "organizationId")]
        public HttpResponseMessage DeleteO365Users(int organizationId, int userId)
        {
            var user = _o365UserTransaction.DeleteO365UsersAsync(organizationId, ApiUserInformation.ParentApiUserId, userId);
            return Request.CreateResponse(user.HttpStatusCode, user.Value);
        }

        /// <summary>
        /// Lists users by resolving the organization's directory id and querying it through
        /// UserParameters, not through the user transaction.
        /// </summary>
        [ValidateModel]
        [Route("{organizationId:int:min(1)}/users")]
        [HttpGet]
        public HttpResponseMessage GetAllO365Users(int organizationId, [FromUri]O365UserSearchDto searchDto)
        {
            // The organization is looked up under the caller's user id. A null result gives a bare
            // 404, and any non-OK status is passed through with its value.
            var organizationResult = _organizationTransaction.GetOrganizationByIdAsync(organizationId, ApiUserInformation.ApiUserId);
            if (organizationResult == null)
                return Request.CreateResponse(HttpStatusCode.NotFound);
            if (organizationResult.HttpStatusCode != HttpStatusCode.OK)
                return Request.CreateResponse(organizationResult.HttpStatusCode, organizationResult.Value);
            // The stored ResourceId is turned into organization info, whose AzureDirectoryOrgId
            // scopes the UserParameters object.
            var resultData = ProvisionHelper.GetOrganizationInfo(organizationResult.Value.ResourceId);
            var userParameters = new UserParameters(resultData.AzureDirectoryOrgId);
            var response = userParameters.GetO365UsersAsync(organizationId);
            return Request.CreateResponse(response.HttpStatusCode, response.Value);
        }

        /// <summary>
        /// Returns one user's stored details, keyed only by the user id.
        /// </summary>
        [ValidateModel]
        [Route("users/{o365UserId:int:min(1)}")]
        [HttpGet]
        public HttpResponseMessage GetO365UserDetails(int o365UserId)
        {
            var details = _o365UserTransaction.GetO365UserDetailsAsync(o365UserId);
            return Request.CreateResponse(details.HttpStatusCode, details.Value);
        }

        /// <summary>
        /// Reads a user's Skype Online settings in two stages: a PowerShell lookup that writes a
        /// result file, then a read of that file.
        /// </summary>
        [Route("{organizationId:int:min(1)}/users/{o365UserId:int:min(1)}/skype")]
        [HttpGet]
        [ValidateModel]
        public HttpResponseMessage GetO365UserSkypeDetails(int organizationId, int o365UserId)
        {
            // Files[0].OriginalValue becomes the Skype identity, so the user's details must
            // contain at least one file entry.
            var result = _o365UserTransaction.GetO365UserDetails(o365UserId);
            var userDetail = result.O365UserDetails;
            var skypeOrg = _skypeOrganizationTransaction.GetOffice365SkypeOrganizationDetails(organizationId);
            var skypeOrgData = skypeOrg.Value.Data;
            // An empty ServiceInstance falls back to the SkypeOnline_Web_Services constant. Only
            // an exact empty string triggers the fallback; a null value is passed through.
            var serviceInstance = skypeOrgData.Office365SkypeCsOrganizationSettingsInfo.ServiceInstance == string.Empty ? O365Constants.SkypeOnline_Web_Services : skypeOrg.Value.Data.Office365SkypeCsOrganizationSettingsInfo.ServiceInstance;
            // Stage one runs with the credentials of the organization's directory resource and
            // directory server.
            var userInformation = InformationHelper.GetUserInformationEntity(skypeOrgData.DirectoryResourceId, skypeOrgData.DirectoryServerId);
            var paramsDto = new SkypeOrganizationParamsDto
            {
                PsPath = ExchangeConstants.XmlGetSkypeOnlineUserPath,
                Instance = serviceInstance,
                Identity = result.O365UserDetails.Files[0].OriginalValue.ToString(),

                Username = userInformation.LoginName,
                Password = userInformation.Password,
                UsePowershell = skypeOrgData.Office365SkypeCsOrganizationSettingsInfo.UsePowershell
            };
            // Builds the stage-one PowerShell parameters. The new empty SkypeOrganizationParamsDto
            // only selects the builder; paramsDto carries the actual values.
            var parameters = OnlineParameters.SkypeOnlineForPowershell(new SkypeOrganizationParamsDto()).GetSkypeOnlineUserParamsWithPowershell(paramsDto);
            // The XML-RPC client is disposed on every return path inside this block.
            using (var client = new XmlRpcClient())
            {
                client.Url = O365Constants.PowershellServiceUrl;
                var results = client.PowershellCommands(parameters);
                // Any remote error stops the flow here with 404, returning only the first error
                // message.
                if (results.HasErrors)
                    return Request.CreateResponse(HttpStatusCode.NotFound, new { Error = results.Errors[0] });

                if (results.Response != null && results.Response.Length > 0)
                {
                    // Type is lowercased before the comparison, so FileXmlPath must be stored in
                    // lowercase for any response to match. Only the first response entry is
                    // examined.
                    if (results.Response[0].Type.ToLower() == ExchangeConstants.FileXmlPath)
                    {
                        // GetPassword is called for its out serverId, which selects the
                        // provisioned server whose credentials are used to read the result file.
                        var password = InformationHelper.GetPassword(userDetail.ResourceId,
                            o365UserId,
                            out int serverId);
                        var server = _serversTransaction.GetProvisionedServerAsync(serverId);
                        userInformation = InformationHelper.GetUserInformationEntity(server.LoginName, server.Password);
                        // Stage two points PsPath at the file named in the first response:
                        // SkypeOnlineVmw + SkypeOnlineUsrFile + "/" + MessageFileName. The
                        // server's login replaces the directory credentials, while Identity and
                        // Instance stay as in stage one.
                        paramsDto.PsPath = ExchangeConstants.SkypeOnlineVmw + ExchangeConstants.SkypeOnlineUsrFile + "/" + results.Response[0].MessageFileName;
                        paramsDto.Username = userInformation.LoginName;
                        paramsDto.Password = userInformation.Password;
                        paramsDto.UsePowershell = skypeOrgData.Office365SkypeCsOrganizationSettingsInfo.UsePowershell;
                        // The stage-two result object is returned under Data exactly as produced.
                        return Request.CreateResponse(HttpStatusCode.OK, new
                        {
                            Data = AmazonConfiguration.GetAmazonParameters().GetSkypeOnlineUserParamsWithPowershell(paramsDto)
                        });
                    }
                    // A first entry that is not a file, and a null or empty response, both end in
                    // 500 with the same "No file found." message.
                    return Request.CreateResponse(HttpStatusCode.InternalServerError,
                            new MessageModel { Message = "No file found." });
                }
                return Request.CreateResponse(HttpStatusCode.InternalServerError,
                    new MessageModel { Message = "No file found." });
            }
        }

        /// <summary>
        /// Changes a user's password. The Force flag goes to the transaction together with the new
        /// password.
        /// </summary>
        [Route("{organizationId:int:min(1)}/users/{o365UserId:int:min(1)}/password")]
        [HttpPut]
        [ValidateModel]
        [Audit("O365Organizations", "ChangeO365UserPassword", resourceId: "organizationId")]
        public HttpResponseMessage ChangeO365UserPassword(int organizationId, int o365UserId, Office365UserPasswordDto input)
        {
            var result = _o365UserTransaction.ChangeO365UserPasswordAsync(organizationId, o365UserId, input.Password, input.Force);
            return Request.CreateResponse(result.HttpStatusCode, result.Value);
        }

        /// <summary>
        /// Reads a user's audio and video status with the same two-stage flow as the Skype details
        /// endpoint, using the audio/video settings script path.
        /// </summary>
        [Route("{organizationId:int:min(1)}/users/{o365UserId:int:min(1)}/audio-video-status")]
        [HttpGet]
        [ValidateModel]
        public HttpResponseMessage GetUserAudioVideoStatus(int organizationId, int o365UserId, SkypeOnlineUserAudioVideoSettingsDto userAudioVideoSettingsDto)
        {
            // The organization's Skype details supply both the stage-one credentials and the
            // service instance.
            var skypeOrgResult = _skypeOrganizationTransaction.GetOffice365SkypeOrganizationDetails(organizationId);
            var skypeOrg = skypeOrgResult.Value.Data;
            var userDetailsResult = _o365UserTransaction.GetO365UserDetails(o365UserId);
            var userDetails = userDetailsResult.O365UserDetails;
            var userInformation = InformationHelper.GetUserInformationEntity(skypeOrg.DirectoryResourceId, skypeOrg.DirectoryServerId);
            var paramsDto = new SkypeOrganizationParamsDto
            {
                Username = userInformation.LoginName,
                Password = userInformation.Password,
                UsePowershell = skypeOrg.Office365SkypeCsOrganizationSettingsInfo.UsePowershell,
                Instance = skypeOrg.Office365SkypeCsOrganizationSettingsInfo.ServiceInstance == string.Empty ? O365Constants.SkypeOnline_Web_Services : skypeOrg.Office365SkypeCsOrganizationSettingsInfo.ServiceInstance,
                Identity = userDetailsResult.O365UserDetails.Files[0].OriginalValue.ToString(),
                PsPath = ExchangeConstants.SkypeOnlineUserAudioVideoSettings
            };

            // Builds the stage-one parameters from paramsDto, which carries the audio/video
            // settings script path.
            var parameters = OnlineParameters.SkypeOnlineForPowershell(new SkypeOrganizationParamsDto())
                .GetSkypeOnlineUserAudioVideoStatusWithPowershell(paramsDto);

            using (var client = new XmlRpcClient())
            {
                client.Url = O365Constants.PowershellServiceUrl;
                var results = client.PowershellCommands(parameters);
                if (results.HasErrors)
                    return Request.CreateResponse(HttpStatusCode.NotFound, new { Error = results.Errors[0] });

                if (results.Response != null && results.Response.Length > 0)
                {
                    if (results.Response[0].Type.ToLower() == ExchangeConstants.FileXmlPath)
                    {
                        // Here the password lookup uses the organization's DirectoryResourceId and
                        // the user id; the details endpoint uses the user's own ResourceId.
                        var password = InformationHelper.GetPassword(skypeOrg.DirectoryResourceId, o365UserId,
                            out int serverId);
                        var server = _serversTransaction.GetProvisionedServerAsync(serverId);
                        userInformation = InformationHelper.GetUserInformationEntity(server.LoginName, server.Password);
                        paramsDto.PsPath = ExchangeConstants.SkypeOnlineVmw + ExchangeConstants.SkypeOnlineUsrFile + "/" + results.Response[0].MessageFileName;
                        paramsDto.Username = userInformation.LoginName;
                        paramsDto.Password = userInformation.Password;
                        paramsDto.UsePowershell = skypeOrg.Office365SkypeCsOrganizationSettingsInfo.UsePowershell;

                        // The stage-two result object is returned under Data exactly as produced.
                        return Request.CreateResponse(HttpStatusCode.OK, new
                        {
                            Data = AmazonConfiguration.GetAmazonParameters().GetSkypeOnlineUserAudioVideoStatusWithPowershell(paramsDto)
                        });
                    }
                    return Request.CreateResponse(HttpStatusCode.InternalServerError,
                            new MessageModel { Message = "No file found." });
                }
                return Request.CreateResponse(HttpStatusCode.InternalServerError,
                    new MessageModel { Message = "No file found." });
            }
        }

        /// <summary>
        /// Sets a user's audio and video status through the same two-stage flow, then checks the
        /// stage-two result for errors.
        /// </summary>
        [ValidateModel]
        [Audit("O365Organizations", "UpdateUserAudioVideoStatus", resourceId: "organizationId")]
        [Route("{organizationId:int:min(1)}/users/{o365UserId:int:min(1)}/audio-video-status")]
        [HttpPut]
        public HttpResponseMessage UpdateUserAudioVideoStatus(int organizationId, int o365UserId, SkypeOnlineUserAudioVideoSettingsDto
                userAudioVideoSettingsDto)
        {
            var skypeOrgResult = _skypeOrganizationTransaction.GetOffice365SkypeOrganizationDetails(organizationId);
            var skypeOrg = skypeOrgResult.Value.Data;
            var userDetailsResult = _o365UserTransaction.GetO365UserDetails(o365UserId);
            var userDetails = userDetailsResult.O365UserDetails;
            var userInformation = InformationHelper.GetUserInformationEntity(skypeOrg.DirectoryResourceId, skypeOrg.DirectoryServerId);
            var paramsDto = new SkypeOrganizationParamsDto
            {
                Username = userInformation.LoginName,
                Password = userInformation.Password,
                UsePowershell = skypeOrg.Office365SkypeCsOrganizationSettingsInfo.UsePowershell,
                Instance = skypeOrg.Office365SkypeCsOrganizationSettingsInfo.ServiceInstance == string.Empty ? O365Constants.SkypeOnline_Web_Services : skypeOrg.Office365SkypeCsOrganizationSettingsInfo.ServiceInstance,
                Identity = userDetailsResult.O365UserDetails.Files[0].OriginalValue.ToString(),
                PsPath = ExchangeConstants.SkypeOnlineUserAudioVideoSettings,
                AudioVideoState = "$" + userAudioVideoSettingsDto.AudioVideoDisabled.ToString().ToLower()
            };

            // This uses the same builder as the status read; the only difference in paramsDto is
            // the AudioVideoState value.
            var parameters = OnlineParameters.SkypeOnlineForPowershell(new SkypeOrganizationParamsDto())
                .GetSkypeOnlineUserAudioVideoStatusWithPowershell(paramsDto);
            using (var client = new XmlRpcClient())
            {
                client.Url = O365Constants.PowershellServiceUrl;
                var results = client.PowershellCommands(parameters);
                if (results.HasErrors)
                    return Request.CreateResponse(HttpStatusCode.NotFound, new { Error = results.Errors[0] });

                if (results.Response != null && results.Response.Length > 0)
                {
                    if (results.Response[0].Type.ToLower() == ExchangeConstants.FileXmlPath)
                    {
                        var password = InformationHelper.GetPassword(skypeOrg.DirectoryResourceId, o365UserId,
                            out int serverId);
                        var server = _serversTransaction.GetProvisionedServerAsync(serverId);
                        userInformation = InformationHelper.GetUserInformationEntity(server.LoginName, server.Password);
                        paramsDto.PsPath = ExchangeConstants.SkypeOnlineVmw + ExchangeConstants.SkypeOnlineUsrFile + "/" + results.Response[0].MessageFileName;
                        paramsDto.Username = userInformation.LoginName;
                        paramsDto.Password = userInformation.Password;
                        paramsDto.UsePowershell = skypeOrg.Office365SkypeCsOrganizationSettingsInfo.UsePowershell;

                        // Unlike the read endpoint, stage-two errors are checked here. Any error
                        // gives 404 with the first one; otherwise Data holds the response and
                        // Identity echoes the request DTO.
                        var result = AmazonConfiguration.GetAmazonParameters().GetSkypeOnlineUserAudioVideoStatusWithPowershell(paramsDto);
                        if (result.Errors != null && result.Errors.Length > 0)
                        {
                            return Request.CreateResponse(HttpStatusCode.NotFound, new { Error = result.Errors[0] });
                        }

                        return Request.CreateResponse(HttpStatusCode.OK, new
                        {
                            Data = result.Response,
                            userAudioVideoSettingsDto.Identity
                        });
                    }
                    return Request.CreateResponse(HttpStatusCode.InternalServerError,
                            new MessageModel { Message = "No file found." });
                }
                return Request.CreateResponse(HttpStatusCode.InternalServerError,
                    new MessageModel { Message = "No file found." });
            }

        }

        /// <summary>
        /// Each policy endpoint below hands off to AssignUserPolicy with a fixed kind string. The
        /// string must keep exactly this spelling for AssignUserPolicy to receive the same value.
        /// </summary>
        [ValidateModel]
        [Route("{organizationId:int:min(1)}/users/{o365UserId:int:min(1)}/voice-policy")]
        [HttpPut]
        [Audit("O365Organizations", "AssignVoicePolicyToUser", resourceId: "organizationId")]
        public HttpResponseMessage AssignVoicePolicyToUser(int organizationId, int o365UserId, SkypeOnlineUserPolicyDto userPolicyDto)
        {
            return AssignUserPolicy(organizationId, o365UserId, userPolicyDto, "Voice");
        }

        [ValidateModel]
        [Audit("O365Organizations", "AssignDialPlanPolicyToUser", resourceId: "organizationId")]
        [Route("{organizationId:int:min(1)}/users/{o365UserId:int:min(1)}/dialplan-policy")]
        [HttpPut]
        public HttpResponseMessage AssignDialPlanPolicyToUser(int organizationId, int o365UserId, SkypeOnlineUserPolicyDto userPolicyDto)
        {
            // Assigns a dial plan policy, passing the kind string "DialPlan".
            return AssignUserPolicy(organizationId, o365UserId, userPolicyDto, "DialPlan");
        }

        [Route("{organizationId:int:min(1)}/users/{o365UserId:int:min(1)}/conferencing-policy")]
        [HttpPut]
        [Audit("O365Organizations", "AssignConferencingPolicyToUser")]
        [ValidateModel]
        public HttpResponseMessage AssignConferencingPolicyToUser(int organizationId, int o365UserId, SkypeOnlineUserPolicyDto userPolicyDto)
        {
            // Assigns a conferencing policy, passing the kind string "Conferencing".
            return AssignUserPolicy(organizationId, o365UserId, userPolicyDto, "Conferencing");
        }

        [ValidateModel]
        [Route("{organizationId:int:min(1)}/users/{o365UserId:int:min(1)}/external-access-policy")]
        [HttpPut]
        [Audit("O365Organizations", "AssignExternalAccessPolicyToUser", resourceId: "organizationId")]
        public HttpResponseMessage AssignExternalAccessPolicyToUser(int organizationId, int o365UserId, SkypeOnlineUserPolicyDto userPolicyDto)
        {
            // Assigns an external access policy, passing the kind string "ExternalAccess".
            return AssignUserPolicy(organizationId, o365UserId, userPolicyDto, "ExternalAccess");
        }

        [ValidateModel]
        [Audit("O365Organizations", "AssignArchivingPolicyToUser", resourceId: "organizationId")]
        [Route("{organizationId:int:min(1)}/users/{o365UserId:int:min(1)}/archiving-policy")]
        [HttpPut]
        public HttpResponseMessage AssignArchivingPolicyToUser(int organizationId, int o365UserId, SkypeOnlineUserPolicyDto userPolicyDto)
        {
            // Assigns an archiving policy, passing the kind string "Archiving".
            return AssignUserPolicy(organizationId, o365UserId, userPolicyDto, "Archiving");
        }

        [ValidateModel]
        [Audit("O365Organizations", "AssignLocationPolicyToUser", resourceId: "organizationId")]
        [Route("{organizationId:int:min(1)}/users/{o365UserId:int:min(1)}/location-policy")]
        [HttpPut]
        public HttpResponseMessage AssignLocationPolicyToUser(int organizationId, int o365UserId, SkypeOnlineUserPolicyDto userPolicyDto)
        {
            // Assigns a location policy, passing the kind string "Location".
            return AssignUserPolicy(organizationId, o365UserId, userPolicyDto, "Location");
        }

        [ValidateModel]
        [Audit("O365Organizations", "AssignClientPolicyToUser", resourceId: "organizationId")]
        [Route("{organizationId:int:min(1)}/users/{o365UserId:int:min(1)}/client-policy")]
        [HttpPut]
        public HttpResponseMessage AssignClientPolicyToUser(int organizationId, int o365UserId, SkypeOnlineUserPolicyDto userPolicyDto)
        {
            // Assigns a client policy, passing the kind string "Client".
            return AssignUserPolicy(organizationId, o365UserId, userPolicyDto, "Client");
        }

        [ValidateModel]
        [Audit("O365Organizations", "AssignMobilityPolicyToUser", resourceId: "organizationId")]
        [Route("{organizationId:int:min(1)}/users/{o365UserId:int:min(1)}/mobility-policy")]
        [HttpPut]
        public HttpResponseMessage AssignMobilityPolicyToUser(int organizationId, int o365UserId, SkypeOnlineUserPolicyDto userPolicyDto)
        {
            // Assigns a mobility policy, passing the kind string "Mobility".
            return AssignUserPolicy(organizationId, o365UserId, userPolicyDto, "Mobility");
        }

        /// <summary>
        /// Lists an organization's subscriptions one page at a time and sets the cloud agreement
        /// flag on each one.
        /// </summary>
        [ValidateModel]
        [Route("{organizationId:int:min(0)}/subscriptions")]
        [HttpGet]
        public HttpResponseMessage GetAllSubscriptions(int organizationId, [FromUri]SubscriptionSearchDto subSearchDto)
        {
            var subs = _subscriptionsTransaction.GetSubscriptionsByOrgAsync(organizationId, ApiUserInformation.ApiUserId, ApiUserInformation.ApiRoleId);
            // The total is counted before paging, so clients can work out the number of pages.
            var origLength = subs.Value.Data.Count;
            // The supported domain list comes from application state. If the key is absent or
            // holds another type, the as-cast yields null and IsRequiredToAgree is left as the
            // transaction set it.
            var supportedDomains = HttpContext.Current.Application.Get(BRARENEX.Common.Constants.Constants.Office365DomainsApplicationKey) as List<Office365DomainDto>;
            if (supportedDomains != null)
                foreach (var sub in subs.Value.Data)
                {
                    // The flag is true only when the subscription's domain is in the supported
                    // list and RequiresCloudAgreement is not true; null counts as false. A listed
                    // domain with null gives true, a listed domain with true gives false, and an
                    // unlisted domain gives false.
                    sub.IsRequiredToAgree = supportedDomains.Any(a => a.Name == sub.Domain) && !(sub.RequiresCloudAgreement ?? false);
                }
            // With PageSize 5 and PageNumber 2, Skip(5).Take(5) returns items 6 to 10. The flags
            // were set on every item before paging.
            var subsData = subs.Value.Data.Skip(subSearchDto.PageSize * (subSearchDto.PageNumber - 1)).Take(subSearchDto.PageSize).ToList();
            var data = new
            {
                TotalCount = origLength,
                Data = subsData
            };
            return Request.CreateResponse(subs.HttpStatusCode, data);
        }

        /// <summary>
        /// Adds subscriptions to an organization after the same two count checks used when an
        /// organization is created.
        /// </summary>
        [ValidateModel]
        [Audit("O365Organizations", "AddO365Subscription", resourceId: "")]
        [Route("{organizationId:int:min(0)}/subscriptions")]
        [HttpPost]
        public HttpResponseMessage AddO365Subscription(SubscriptionListDto input)
        {
            // The modification fields are cleared on every incoming subscription before the
            // checks, so values sent by the client never reach the transaction.
            input.Subscriptions.ForEach(a => { a.ModifiedDate = null; a.ModifiedBy = null; });
            // Both checks receive the number of subscriptions in the request. Either one failing
            // answers 404 and adds nothing.
            if (!CheckSubscriptionQuota(input.Subscriptions.Count))
            {
                return Request.CreateResponse(HttpStatusCode.NotFound, new { Message = "Number of subscriptions exceed your subscriptions quota" });
            }
            if (!CheckSubscriptionLimit(input.Subscriptions.Count))
            {
                return Request.CreateResponse(HttpStatusCode.NotFound, new { Message = "Number of subscriptions exceed your subscriptions quota" });
            }
            var result = _subscriptionsTransaction.AddSubscriptionAsync(input, ApiUserInformation.ApiUserId, ApiUserInformation.AccessToken);
            return Request.CreateResponse(result.HttpStatusCode, result.Value);
        }

        /// <summary>
        /// Updates a subscription from the body alone. The audit reads input.O365SubscriptionId.
        /// </summary>
        [Route("subscriptions/{subscriptionId:int:min(1)}")]
        [HttpPut]
        [Audit("O365Organizations", "UpdateO365Subscription", resourceId: "input.O365SubscriptionId")]
        public HttpResponseMessage UpdateO365Subscription(int subscriptionId, SubscriptionDto input)
        {
            // The modification fields are cleared so the update is never sent with values supplied
            // by the client.
            input.ModifiedDate = null;
            input.ModifiedBy = null;
            var result = _subscriptionsTransaction.UpdateSubscriptionAcync(input, ApiUserInformation.ApiUserId);
            return Request.CreateResponse(result.HttpStatusCode, result.Value);
        }

        /// <summary>
        /// Returns one subscription's details, with IsRequiredToAgree recomputed from the supported
        /// domain list.
        /// </summary>
        [Route("subscriptions/{subscriptionId:int:min(0)}")]
        [HttpGet]
        [ValidateModel]
        public HttpResponseMessage GetO365SubscriptionDetails(int subscriptionId)
        {
            var subDet = _subscriptionsTransaction.GetSubscriptionDetailsAsync(subscriptionId);
            // A null Data returns whatever status the transaction gave, with a plain string body
            // instead of a message object.
            if (subDet.Value.Data == null)
                return Request.CreateResponse(subDet.HttpStatusCode, "Subscription ID does not exist.");
            var supportedDomains = HttpContext.Current.Application.Get(BRARENEX.Common.Constants.Constants.Office365DomainsApplicationKey) as List<Office365DomainDto>;
            // Same rule as in the listing: the domain must be in the supported list and
            // RequiresCloudAgreement must not be true.
            if (supportedDomains != null)
                subDet.Value.Data.IsRequiredToAgree = supportedDomains.Any(a => a.Name == subDet.Value.Data.Domain) && !(subDet.Value.Data.RequiresCloudAgreement ?? false);
            return Request.CreateResponse(subDet.HttpStatusCode, subDet.Value);
        }

        /// <summary>
        /// Resumes a suspended subscription under the caller's user id.
        /// </summary>
        [Route("subscriptions/{subscriptionId:int:min(1)}/resume")]
        [HttpPut]
        [Audit("O365Organizations", "ResumeO365SubscriptionActivationStatus", resourceId: "input.O365SubscriptionId")]
        [ValidateModel]
        public HttpResponseMessage ResumeO365SubscriptionActivationStatus(int subscriptionId)
        {
            var result = _subscriptionsTransaction.ResumeActivationStatusAsync(subscriptionId, ApiUserInformation.ApiUserId);
            return Request.CreateResponse(result.HttpStatusCode, result.Value);
        }

        /// <summary>
        /// Suspends a subscription under the caller's user id.
        /// </summary>
        [Route("subscriptions/{subscriptionId:int:min(1)}/suspend")]
        [HttpPut]
        [Audit("O365Organizations", "SuspendO365SubscriptionActivationStatus", resourceId: "input.O365SubscriptionId")]
        [ValidateModel]
        public HttpResponseMessage SuspendO365SubscriptionActivationStatus(int subscriptionId)
        {
            var result = _subscriptionsTransaction.SuspendActivationStatusAsync(subscriptionId, ApiUserInformation.ApiUserId);
            return Request.CreateResponse(result.HttpStatusCode, result.Value);
        }

        /// <summary>
        /// Lists the add-ons a subscription already has.
        /// </summary>
        [Route("subscriptions/addons")]
        [HttpGet]
        public HttpResponseMessage GetSubscribedAddOns([FromUri]SubscriptionDto input)
        {
            // The stored subscription is looked up by its O365SubscriptionId to obtain
            // SubscriptionId, the identifier the add-on calls use.
            var resultData = _subscriptionsTransaction.GetSubscriptionDetailsAsync(input.O365SubscriptionId);
            var result = resultData.Value.Data;

            var subscriptionsParameters = new SubscriptionsParameters();
            var response = subscriptionsParameters.GetSubscribedAddOns(result.SubscriptionId);

            // A null add-on details object answers 404 before the helper runs.
            if (response.Office365AddOnSubscriptionDetails == null)
            {
                return Request.CreateResponse(HttpStatusCode.NotFound, new { Message = "Addons not found" });
            }

            // The helper receives the raw response together with the subscription's SubscriptionId
            // and ExpiryDate, and builds the list returned under Data.
            var addons = OrganizationHelper.GetSubscribedAddOns(response, result.SubscriptionId, result.ExpiryDate);
            return Request.CreateResponse(response.HttpStatusCode, new { Data = addons });
        }

        /// <summary>
        /// Lists every add-on offered for a subscription, resolving its SubscriptionId the same way
        /// as the subscribed list.
        /// </summary>
        [Route("subscriptions/addons/all")]
        [HttpGet]
        public HttpResponseMessage GetAllAddOns([FromUri]SubscriptionDto input)
        {
            var resultData = _subscriptionsTransaction.GetSubscriptionDetailsAsync(input.O365SubscriptionId);
            var result = resultData.Value.Data;
            var subscriptionsParameters = new SubscriptionsParameters();
            var response = subscriptionsParameters.GetAllAddOns(result.SubscriptionId);

            var addons = OrganizationHelper.GetAllAddOns(response);
            return Request.CreateResponse(response.HttpStatusCode, new { Data = addons });
        }

        /// <summary>
        /// Buys add-ons for a subscription. The purchase is addressed only by the stored
        /// SubscriptionId and the orders in the request.
        /// </summary>
        [ValidateModel]
        [Route("subscriptions/addons/purchase/{organizationId:int:min(1)}/{subscriptionId:int:min(1)}")]
        [HttpPost]
        [Audit("O365Organizations", "PurchaseAddOns", resourceId: "")]
        public HttpResponseMessage PurchaseAddOns(Office365AddOnOfferOrdersDto input, int organizationId, int subscriptionId)
        {
            var resultData = _subscriptionsTransaction.GetSubscriptionDetailsAsync(subscriptionId);
            var result = resultData.Value.Data;
            var subscriptionsParameters = new SubscriptionsParameters();
            var response = subscriptionsParameters.PurchaseAddOns(result.SubscriptionId, input.Orders);

            // The purchase answer carries only its status and error code, both in the status line
            // and in the body.
            return Request.CreateResponse(response.HttpStatusCode, new { response.HttpStatusCode, response.ErrorCode });
        }

        /// <summary>
        /// Returns the upgrades available to a subscription.
        /// </summary>
        [Route("subscriptions/upgrade/{subscriptionId:int:min(1)}")]
        [HttpGet]
        public HttpResponseMessage GetSubscriptionAvailableUpgrades(int subscriptionId)
        {
            var upgrades = _subscriptionsTransaction.GetSubscriptionAvailableUpgradesAsync(subscriptionId);
            return Request.CreateResponse(upgrades.HttpStatusCode, upgrades.Value);
        }

        /// <summary>
        /// Upgrades a subscription using the requested upgrade type and plan id.
        /// </summary>
        [ValidateModel]
        [Route("subscriptions/upgrade/{subscriptionId:int:min(1)}")]
        [HttpPut]
        public HttpResponseMessage UpgradeSubscription(int subscriptionId, Office365SubscriptionUpgradesOpsDto inputDto)
        {
            var upgrades = _subscriptionsTransaction.UpgradeOffice365SubscriptionOpsAsync(subscriptionId, inputDto.UpgradeType, inputDto.PlanId);
            return Request.CreateResponse(upgrades.HttpStatusCode, upgrades.Value);
        }

        /// <summary>
        /// Lists public folder mailboxes through the organization's Exchange operation data.
        /// </summary>
        [Route("organizations/{organizationId:int:min(1)}/public-folder-mailboxes")]
        [HttpGet]
        public HttpResponseMessage GetAllExgPfMailBoxes(int organizationId)
        {
            var result = _organizationTransaction.GetO365OrganizationExchangeOperationsAsync(organizationId);
            var orgData = result.Value.OrganizationResultData;
            // A null OrganizationResultData means the Exchange data is unavailable, and the
            // transaction's own result is returned instead.
            if (orgData != null)
            {
                // AzureDirectoryOrgId both constructs the parameters object and is passed again to
                // the call.
                var organizationParameters = new OrganizationParameters(orgData.AzureDirectoryOrgId);
                var response = organizationParameters.GetAllPublicFolderMailboxesAsync(orgData.AzureDirectoryOrgId);
                var data = new
                {
                    Data = response.Object

                };
                return Request.CreateResponse(response.HttpStatusCode, data);
            }
            return Request.CreateResponse(result.HttpStatusCode, result.Value);
        }

        /// <summary>
        /// Lists ActiveSync device policies through the same Exchange operation lookup as the
        /// public folder call. The route accepts an id of 0.
        /// </summary>
        [Route("organizations/{organizationId:int:min(0)}/activesync-policies", Name = "GetO365OrganizationActiveSyncPolicies")]
        [HttpGet]
        public HttpResponseMessage GetO365OrganizationActiveSyncPolicies(int organizationId)
        {
            var result = _organizationTransaction.GetO365OrganizationExchangeOperationsAsync(organizationId);
            var orgData = result.Value.OrganizationResultData;
            if (orgData != null)
            {
                var organizationParameters = new OrganizationParameters(orgData.AzureDirectoryOrgId);
                var response = organizationParameters.GetActiveSyncDevicesPoliciesAsync(orgData.AzureDirectoryOrgId);

                var data = new
                {
                    Data = response.Object
                };
                return Request.CreateResponse(response.HttpStatusCode, data);
            }
            return Request.CreateResponse(result.HttpStatusCode, result.Value);
        }

        /// <summary>
        /// Returns the stored Office 365 offers.
        /// </summary>
        [ValidateModel]
        [Route("offers")]
        [HttpGet]
        public HttpResponseMessage GetOffice365Offers()
        {
            var result = _organizationTransaction.GetOffice365OfferAsync();
            return Request.CreateResponse(result.HttpStatusCode, result.Value);
        }

        /// <summary>
        /// Adds or updates offers in one call. The audit records input.Region.
        /// </summary>
        [ValidateModel]
        [Audit("O365Organizations", "AddUpdateOffice365Offers", resourceId: "", customData: "input.Region")]
        [Route("offers")]
        [HttpPost]
        public HttpResponseMessage AddUpdateOffice365Offers(Office365OffersDto input)
        {
            var result = _organizationTransaction.AddUpdateOffice365OffersAsync(input);
            return Request.CreateResponse(result.HttpStatusCode, result.Value);
        }

        /// <summary>
        /// Sets an organization's cloud agreement status. The organization is identified by the
        /// request body.
        /// </summary>
        [ValidateModel]
        [Audit("O365Organizations", "SetCustomerCloudAgreement", resourceId: "")]
        [Route("organizations/{organizationId:int:min(1)}/cloud-agreement")]
        [HttpPut]
        public HttpResponseMessage SetCustomerCloudAgreement(CustomerCloudAgreementDto input)
        {
            var result = _organizationTransaction.SetOrganizationCloudAgreementStatus(input);
            return Request.CreateResponse(result.HttpStatusCode, result.Value);
        }

        /// <summary>
        /// Returns the cloud agreement for the organization in the route.
        /// </summary>
        [Route("organizations/{organizationId:int:min(1)}/cloud-agreement")]
        [HttpGet]
        public HttpResponseMessage GetCustomerCloudAgreement(int organizationId)
        {
            var result = _organizationTransaction.GetCustomerCloudAgreement(organizationId);
            return Request.CreateResponse(result.HttpStatusCode, result.Value);
        }

        /// <summary>
        /// Takes no input; the transaction decides which offers get their billing cycle updated.
        /// </summary>
        [ValidateModel]
        [Audit("O365Organizations", "UpdateOffersBillingCycle", resourceId: "")]
        [Route("offers/update-billing-cycle")]
        [HttpPut]
        public HttpResponseMessage UpdateOffersBillingCycle()
        {
            var result = _organizationTransaction.UpdateOffersBillingCycleAsync();
            return Request.CreateResponse(result.HttpStatusCode, result.Value);
        }

        /// <summary>
        /// Deletes an offer by its string id. The route places no constraint on offerId.
        /// </summary>
        [Route("offers/{offerId}")]
        [HttpDelete]
        [Audit("O365Organizations", "DeleteOffice365Offers", resourceId: "offerId")]
        public HttpResponseMessage DeleteOffice365Offers(string offerId)
        {
            var result = _organizationTransaction.DeleteOffice365OffersAsync(offerId);
            return Request.CreateResponse(result.HttpStatusCode, result.Value);
        }

        /// <summary>
        /// Searches customers by broker id and company name from the query string.
        /// </summary>
        [ValidateModel]
        [Route("customers")]
        [HttpGet]
        public HttpResponseMessage GetOffice365Customers([FromUri]GetO365CustomerDto customerDto)
        {
            var result = _organizationTransaction.GetO365CustomersAsync(customerDto.BrokerId, customerDto.CompanyName);
            return Request.CreateResponse(result.HttpStatusCode, result.Value);
        }

        /// <summary>
        /// Imports a customer. The audit records input.CompanyName.
        /// </summary>
        [ValidateModel]
        [Route("customers")]
        [HttpPut]
        [Audit("O365Organizations", "ImportOffice365Customer", resourceId: "", customData: "input.CompanyName")]
        public HttpResponseMessage ImportOffice365Customer(O365CustomerDto customerDto)
        {
            var result = _organizationTransaction.ImportOffice365CustomerAsync(customerDto);
            return Request.CreateResponse(result.HttpStatusCode, result.Value);
        }

        /// <summary>
        /// Lists SharePoint web templates. The tenant comes from the SharePoint details of
        /// webTemplateDto.O365OrganizationId, not from the route value.
        /// </summary>
        [ValidateModel]
        [Route("organizations/{organizationId:int:min(1)}/sharepoint-web-templates")]
        [HttpGet]
        public HttpResponseMessage GetOffice365WebTemplates([FromUri]O365SharePointGetWebTemplateDto webTemplateDto)
        {
            var sharepointResource = _o365SharepointSiteTransaction.GetOffice365SharepointDetailsAsync(organizationId: webTemplateDto.O365OrganizationId);
            var organizationParameters = new OrganizationParameters(sharepointResource.Value.AzureTenantId);
            var response = organizationParameters.GetSharepointWebTemplatesAsync(webTemplateDto);
            return Request.CreateResponse(response.HttpStatusCode, response.Object);
        }

        /// <summary>
        /// Returns the caller's Office 365 notification settings. metadata defaults to true and is
        /// passed straight to the settings lookup.
        /// </summary>
        [Route("o365-noti-settings")]
        [HttpGet]
        public HttpResponseMessage GetO365NotiSettings(bool metadata = true)
        {
            var user = _panelUserTransaction.GetUserProfileAsync(ApiUserInformation.ApiUserId);
            // Settings are keyed by the owner id and the email in the caller's profile.
            var notificationSettings = _customerSettingTransaction.GetUserNotificationSettingsAsync(ApiUserInformation.OwnerId, user.Data.Email, metadata);

            // When any item carries AccountEvents, a combined "Account Events" item with ServiceId
            // 2 is appended. Its AccountEvents come from the first item with ServiceId 2, or null
            // if there is none.
            if (notificationSettings.Value.Any(a => a.AccountEvents != null))
            {
                // IsActive is false only when the caller's RoleId is 3 and some item has ServiceId
                // 4 and is inactive; in every other case it is true.
                notificationSettings.Value.Add(new ConfigurationItemDto()
                {
                    EmailAccountId = "accountEventsEmails",
                    IsActive = notificationSettings.Value.All(a => a.ServiceId != 4 || a.ServiceId == 5 || a.IsActive || ApiUserInformation.RoleId != 3),
                    ServiceId = 2,
                    ServiceName = "Account Events",
                    AccountEvents = notificationSettings.Value.Where(a => a.ServiceId == 2).Select(a => a.AccountEvents)
                        .FirstOrDefault()
                });
            }

            // Only items whose ServiceName is exactly "Office365 Service" are returned, with the
            // 200 status that CreateResponse uses by default.
            return Request.CreateResponse(
                 notificationSettings.Value.Where(a => a.ServiceName == "Office365 Service").ToList());
        }

        /// <summary>
        /// Saves the caller's notification settings and returns the transaction's result as the
        /// body.
        /// </summary>
        [Audit("O365Organizations", "SaveO365NotiSettings", resourceId: "")]
        [Route("o365-noti-settings")]
        [HttpPut]
        public HttpResponseMessage SaveO365NotiSettings(ConfigurationItemsInputDto settings)
        {
            // The response status is always 200, whatever the save reports in its return value.
            return Request.CreateResponse(_customerSettingTransaction.SaveUserNotificationSettings(settings));
        }
    }
}
