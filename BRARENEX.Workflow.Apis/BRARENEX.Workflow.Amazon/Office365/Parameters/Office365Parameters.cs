/*
 * Builds and runs the online service calls for Office 365 tenants: each method turns its inputs
 * into a cmdlet name and a parameter set for Office365Tenants, which returns either raw rows (Run)
 * or a ready OnlineResult (Answer). The subscription methods first fetch the parent subscription
 * to learn its OfferId and CustomerId, then list or create add-ons from it. The Skype classes call
 * nothing; they only assemble a PsParams describing a PowerShell script call, with the user's
 * output file named after the identity.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using BRARENEX.Workflow.Amazon.Office365.Models;
using BRARENEX.Workflow.Amazon.Office365.Result;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.Office365;
using BRARENEX.Workflow.Apis.Models.Office365.LicenseOffers;
using BRARENEX.Workflow.Apis.Transactions.Implementations;

namespace BRARENEX.Workflow.Amazon.Office365.Parameters
{
    /// <summary>
    /// Reads of a tenant's Exchange Online and SharePoint Online.
    /// </summary>
    public class OrganizationParameters
    {
        /// <summary>
        /// Set once in the constructor; only GetSharepointWebTemplatesAsync uses it, while the
        /// Exchange reads take their tenant as a parameter.
        /// </summary>
        private readonly string _tenantId;

        public OrganizationParameters(string tenantId)
        {
            _tenantId = tenantId;
        }

        public OnlineResult GetAllPublicFolderMailboxesAsync(string tenantId)
        {
            return Office365Tenants.Answer("Get-Mailbox", new { TenantId = tenantId, RecipientTypeDetails = "PublicFolderMailbox" });
        }

        public OnlineResult GetActiveSyncDevicesPoliciesAsync(string tenantId)
        {
            return Office365Tenants.Answer("Get-MobileDeviceMailboxPolicy", new { TenantId = tenantId });
        }

        public OnlineResult GetSharepointWebTemplatesAsync(O365SharePointGetWebTemplateDto webTemplateDto)
        {
            var parameters = new Dictionary<string, object> { { "TenantId", _tenantId } };
            // LocaleId is added only when it has a value, so a null locale sends TenantId alone.
            if (webTemplateDto.LocaleId != null)
            {
                parameters["LocaleId"] = webTemplateDto.LocaleId;
            }
            return Office365Tenants.Answer("Get-SPOWebTemplate", parameters);
        }
    }

    /// <summary>
    /// The add-ons of Partner Center subscriptions.
    /// </summary>
    public class SubscriptionsParameters
    {
        public AddOnsResult GetSubscribedAddOns(string subscriptionId)
        {
            // The status is always OK; when the subscription has no add-ons the details are null
            // rather than an empty list, so callers must check for null.
            var addOns = Office365Tenants.Run("Get-PartnerSubscription", new { ParentSubscriptionId = subscriptionId });
            return new AddOnsResult { HttpStatusCode = HttpStatusCode.OK, Office365AddOnSubscriptionDetails = addOns.Any() ? addOns : null };
        }

        public OnlineResult GetAllAddOns(string subscriptionId)
        {
            // Single throws unless exactly one subscription has this identity; the offers listed
            // are those whose parent is that subscription's OfferId.
            var subscription = Office365Tenants.Run("Get-PartnerSubscription", new { Identity = subscriptionId }).Single();
            return Office365Tenants.Answer("Get-PartnerOffer", new { ParentOfferId = subscription["OfferId"] });
        }

        /// <summary>
        /// Buys the add-on offers of the subscription's offer that the orders name.
        /// </summary>
        public OnlineResult PurchaseAddOns(string subscriptionId, List<Office365AddOnOrderDto> orders)
        {
            var subscription = Office365Tenants.Run("Get-PartnerSubscription", new { Identity = subscriptionId }).Single();
            var addOns = Office365Tenants.Run("Get-PartnerOffer", new { ParentOfferId = subscription["OfferId"] }).Select(o => o["Identity"].ToString()).ToList();
            // Every order is checked before any purchase, so one unknown offer id returns NotFound
            // naming the first such id and nothing is bought; ids compare case-sensitively.
            var unknown = orders.FirstOrDefault(o => !addOns.Contains(o.OfferId));
            if (unknown != null)
            {
                return new OnlineResult { HttpStatusCode = HttpStatusCode.NotFound, ErrorCode = "No add-on " + unknown.OfferId + " for the subscription's offer." };
            }
            // ToList makes all the New-PartnerSubscription runs happen here, one per order and in
            // order, each with a fresh GUID identity and the parent's customer; an empty order
            // list returns OK with an empty list.
            return new OnlineResult
            {
                HttpStatusCode = HttpStatusCode.OK,
                Object = orders.Select(o => Office365Tenants.Run("New-PartnerSubscription", new
                {
                    Identity = Guid.NewGuid().ToString(),
                    CustomerId = subscription["CustomerId"],
                    ParentSubscriptionId = subscriptionId,
                    o.OfferId,
                    o.Quantity
                }).Single()).ToList()
            };
        }
    }

    public class UserParameters
    {
        private readonly string _tenantId;

        public UserParameters(string tenantId)
        {
            _tenantId = tenantId;
        }

        /// <summary>
        /// The tenant's users as the online services hold them.
        /// </summary>
        public OnlineResult GetO365UsersAsync(int organizationId)
        {
            // Runs Get-MsolUser for the tenant given at construction and passes the rows through
            // Office365Tenants.WithoutPasswords before they are returned with OK.
            return new OnlineResult { HttpStatusCode = HttpStatusCode.OK, Object = Office365Tenants.WithoutPasswords(Office365Tenants.Run("Get-MsolUser", new { TenantId = _tenantId })) };
        }
    }

    public static class OnlineParameters
    {
        public static SkypePsBuilder SkypeOnlineForPowershell(SkypeOrganizationParamsDto dto)
        {
            // Every call gives a fresh SkypePsBuilder, which holds no state of its own.
            return new SkypePsBuilder();
        }
    }

    /// <summary>
    /// A call of the PowerShell service: the script to run, the account to run it as and its
    /// arguments.
    /// </summary>
    public class PsParams
    {
        public string Command { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public Dictionary<string, object> Arguments { get; set; }
    }

    /// <summary>
    /// Builds the PowerShell service's calls for Skype Online users; the service writes what a
    /// script leaves into an XML file of the user.
    /// </summary>
    public class SkypePsBuilder
    {
        public PsParams GetSkypeOnlineUserParamsWithPowershell(SkypeOrganizationParamsDto paramsDto)
        {
            return Build(paramsDto, null, null);
        }

        public PsParams GetSkypeOnlineUserAudioVideoStatusWithPowershell(SkypeOrganizationParamsDto paramsDto)
        {
            // Adds AudioVideoDisabled with the dto's state; when that state is null, Build leaves
            // the argument out and the call matches the plain read.
            return Build(paramsDto, "AudioVideoDisabled", paramsDto.AudioVideoState);
        }

        public PsParams AssignUserPoliciesWithPowershell(SkypeOrganizationParamsDto paramsDto)
        {
            // The argument name comes from the grant type, so a GrantType of Voice sets
            // VoicePolicy to the policy name.
            return Build(paramsDto, paramsDto.GrantType + "Policy", paramsDto.UserPolicyName);
        }

        private static PsParams Build(SkypeOrganizationParamsDto paramsDto, string name, string value)
        {
            // Every call carries Identity, Instance, Type FileXml and a MessageFileName of the
            // identity plus .xml, so all calls for one user name the same output file.
            var arguments = new Dictionary<string, object>
            {
                { "Identity", paramsDto.Identity },
                { "Instance", paramsDto.Instance },
                { "Type", "FileXml" },
                { "MessageFileName", paramsDto.Identity + ".xml" }
            };
            // The extra argument is added only for a non-null value, so a null state or policy
            // name sends the base arguments alone.
            if (value != null)
            {
                arguments[name] = value;
            }
            // Command is only the script's file name without folder or extension, so a PsPath of
            // scripts/Get-User.ps1 gives Get-User.
            return new PsParams
            {
                Command = Path.GetFileNameWithoutExtension(paramsDto.PsPath),
                Username = paramsDto.Username,
                Password = paramsDto.Password,
                Arguments = arguments
            };
        }
    }
}
