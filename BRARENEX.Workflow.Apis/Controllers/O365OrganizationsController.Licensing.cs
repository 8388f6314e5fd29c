/*
 * Guards and follow-ups for Office 365 subscription and Skype Online policy actions. The two
 * subscription checks add a requested number to the current count and compare it with the
 * customer's resource quota and with the panel licence. A created subscription result and a failed
 * licence change both end in a licence sync of the organization. AssignUserPolicy builds
 * PowerShell parameters from the organization's stored settings and runs them through the
 * PowerShell service over XML-RPC. It then turns the outcome into an HTTP response.
 */
using System.Net;
using System.Net.Http;
using Amazon.Office365.Helpers;
using BRARENEX.Common.Constants;
using BRARENEX.Common.Helpers;
using BRARENEX.Workflow.Amazon.Office365.Models;
using BRARENEX.Workflow.Amazon.Office365.Parameters;
using BRARENEX.Workflow.Amazon.Office365.Result;
using BRARENEX.Workflow.Apis.Models.Office365Skype;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Transactions.Implementations;

namespace BRARENEX.Workflow.Apis.Controllers
{
    /// <summary>
    /// The subscription checks, the licence follow-ups and the policy grant of the Office 365 actions.
    /// </summary>
    public partial class O365OrganizationsController
    {
        /// <summary>
        /// Whether the caller's customer may have that many more subscriptions (its resource of the
        /// Office 365 role; none limits nothing).
        /// </summary>
        private bool CheckSubscriptionQuota(int count)
        {
            var allowed = _resourceTransaction.GetUserAllowedCount(ApiUserInformation.OwnerId, ManagedServers.Office365);
            // No quota set means no limit. With a quota of 10 and 8 subscriptions, a count of 2
            // passes (10 <= 10) and a count of 3 fails.
            return allowed == null || _subscriptionsTransaction.CountSubscriptions(ApiUserInformation.OwnerId) + count <= allowed;
        }

        /// <summary>
        /// Whether the panel's licence of the Office 365 role covers that many more subscriptions.
        /// </summary>
        private bool CheckSubscriptionLimit(int count)
        {
            var role = _serversTransaction.GetValidLicenseInformation(_resourceTransaction.GetServerRoleId(ManagedServers.Office365));
            // Unlike the quota check, missing licence information blocks: null returns false.
            // CountSubscriptions gets null here instead of an owner id.
            return role != null && _subscriptionsTransaction.CountSubscriptions(null) + count <= role.LicenseInformationDto.LicenseCount;
        }

        private void SaveSubscriptionResult(O365CreateUserResult result)
        {
            // Without a created result no organization id is known, so nothing is synced.
            if (result.Result != null)
            {
                SyncOrganizationLicenses(result.Result.O365OrganizationId);
            }
        }

        private void SyncOrganizationLicenses(int organizationId)
        {
            _azureTransaction.SyncOrganizationLicenses(organizationId);
        }

        /// <summary>
        /// After a failed licence change the panel's copy of the subscriptions is taken from Partner Center again.
        /// </summary>
        private void HandleLicenseUpdateFailure(int organizationId)
        {
            SyncOrganizationLicenses(organizationId);
        }

        /// <summary>
        /// Grants the user the Skype Online policy of the kind ("Voice", "DialPlan", ...); "-" clears it.
        /// </summary>
        private HttpResponseMessage AssignUserPolicy(int organizationId, int o365UserId, SkypeOnlineUserPolicyDto userPolicyDto, string grantType)
        {
            var userDetailsResult = _o365UserTransaction.GetO365UserDetails(o365UserId);
            var skypeOrgResult = _skypeOrganizationTransaction.GetOffice365SkypeOrganizationDetails(organizationId);
            var skypeOrg = skypeOrgResult.Value.Data;
            var userInformation = InformationHelper.GetUserInformationEntity(skypeOrg.DirectoryResourceId, skypeOrg.DirectoryServerId);
            // A "-" becomes the three characters quote, space, quote, so the blank value reaches
            // the command as a quoted argument.
            var policyName = userPolicyDto.PolicyName == "-" ? "\" \"" : userPolicyDto.PolicyName;
            // The first run uses the directory credentials. An empty ServiceInstance falls back to
            // O365Constants.SkypeOnline_Web_Services. Identity needs at least one entry in the
            // user's Files.
            var paramsDto = new SkypeOrganizationParamsDto
            {
                Username = userInformation.LoginName,
                Password = userInformation.Password,
                UsePowershell = skypeOrg.Office365SkypeCsOrganizationSettingsInfo.UsePowershell,
                GrantType = grantType,
                Instance = skypeOrg.Office365SkypeCsOrganizationSettingsInfo.ServiceInstance == string.Empty ? O365Constants.SkypeOnline_Web_Services : skypeOrg.Office365SkypeCsOrganizationSettingsInfo.ServiceInstance,
                Identity = userDetailsResult.O365UserDetails.Files[0].OriginalValue.ToString(),
                PsPath = ExchangeConstants.AssignUserPolicies,
                UserPolicyName = policyName
            };
            // The parameter set starts from an empty SkypeOrganizationParamsDto;
            // AssignUserPoliciesWithPowershell then takes the real values from paramsDto.
            var parameters = OnlineParameters.SkypeOnlineForPowershell(new SkypeOrganizationParamsDto())
                .AssignUserPoliciesWithPowershell(paramsDto);
            using (var client = new XmlRpcClient())
            {
                client.Url = O365Constants.PowershellServiceUrl;
                var results = client.PowershellCommands(parameters);
                // Any service error answers 404 with the first error text.
                if (results.HasErrors)
                    return Request.CreateResponse(HttpStatusCode.NotFound, new { Error = results.Errors[0] });

                if (results.Response != null && results.Response.Length > 0)
                {
                    // Only a first response whose lowercased Type equals
                    // ExchangeConstants.FileXmlPath goes on. paramsDto is then pointed at the
                    // returned message file under the Skype Online user folder and given the
                    // provisioned server's login.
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
                        // The answer carries the parameter set built from the updated paramsDto;
                        // the set is returned here, not run.
                        return Request.CreateResponse(HttpStatusCode.OK, new
                        {
                            Data = AmazonConfiguration.GetAmazonParameters().AssignUserPoliciesWithPowershell(paramsDto)
                        });
                    }
                    // A first response that is not a file and an empty response both give 500 with
                    // the same message.
                    return Request.CreateResponse(HttpStatusCode.InternalServerError,
                            new MessageModel { Message = "No file found." });
                }
                return Request.CreateResponse(HttpStatusCode.InternalServerError,
                    new MessageModel { Message = "No file found." });
            }
        }
    }
}
