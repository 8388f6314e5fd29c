/*
 * Shared helpers for the Office 365 transactions. They look up tenants and subscriptions in
 * DataStore and throw NotFound when a lookup fails. Every online command goes through
 * ManagedServers under the Office365 server, and Read turns the rows a command returns into typed
 * objects. Licenses counts licences per offer, and Subscribe creates a subscription online before
 * it stores it. None of these helpers keep state of their own.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using BRARENEX.DAL;
using BRARENEX.Workflow.Amazon.Office365.Result;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.Office365;
using BRARENEX.Workflow.Apis.Models.User;
using Newtonsoft.Json.Linq;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// The tenants, their licences and the commands to the online services (Partner Center,
    /// the directory, Exchange, Skype and SharePoint Online) behind the Office 365 role.
    /// </summary>
    internal static class Office365Tenants
    {
        /// <summary>
        /// These status values are stored on subscriptions and sent to Partner Center. Comparisons
        /// against them are ordinal, so only this exact text counts as active in Licenses.
        /// </summary>
        public const string Active = "active";
        public const string Suspended = "suspended";

        /// <summary>
        /// The tenant; with a user, only one of the user's customer unless the user is an administrator.
        /// </summary>
        public static O365OrganizationDto Find(int organizationId, int? userId = null)
        {
            var organization = DataStore.Find<O365OrganizationDto>(organizationId);
            var user = userId == null ? null : DataStore.Find<UserDto>(userId.Value);
            // A missing tenant and a tenant of another customer both give NotFound, so a
            // non-administrator cannot tell them apart. Without a userId no customer check is
            // made.
            if (organization == null || (user != null && !user.IsAdmin && user.CustomerId != organization.CustomerId))
            {
                throw new SystemLevelException("Office 365 organization not found.", ErrorCodes.NotFound);
            }
            return organization;
        }

        public static SubscriptionDto FindSubscription(int subscriptionId)
        {
            var subscription = DataStore.Find<SubscriptionDto>(subscriptionId);
            if (subscription == null)
            {
                throw new SystemLevelException("Subscription ID does not exist.", ErrorCodes.NotFound);
            }
            return subscription;
        }

        public static List<Dictionary<string, object>> Run(string command, object parameters)
        {
            return ManagedServers.Run(ManagedServers.Office365, command, parameters);
        }

        /// <summary>
        /// The objects without the passwords that were set on them.
        /// </summary>
        public static List<Dictionary<string, object>> WithoutPasswords(List<Dictionary<string, object>> found)
        {
            // Changes the dictionaries in place and returns the same list, so the caller's objects
            // lose these keys too. A missing key is no error.
            found.ForEach(o =>
            {
                o.Remove("Password");
                o.Remove("NewPassword");
            });
            return found;
        }

        public static OnlineResult Answer(string command, object parameters)
        {
            return new OnlineResult { HttpStatusCode = HttpStatusCode.OK, Object = Run(command, parameters) };
        }

        public static T Read<T>(Dictionary<string, object> found)
        {
            // Goes through a JObject so that Json.NET maps the dictionary keys onto the properties
            // of T.
            return JObject.FromObject(found).ToObject<T>();
        }

        /// <summary>
        /// Per offer of the tenant's active subscriptions: the licences bought and those its users hold.
        /// </summary>
        public static List<O365LicenseAvailability> Licenses(int organizationId)
        {
            // The users are read once and then counted for each offer below. Example: active
            // subscriptions of offer X with quantities 5 and 3, and two users holding X, give
            // Available 8 and Consumed 2. Suspended subscriptions add nothing.
            var users = DataStore.Where<O365UserDto>(u => u.O365OrganizationId == organizationId);
            return DataStore.Where<SubscriptionDto>(s => s.O365OrganizationId == organizationId && s.Status == Active)
                .GroupBy(s => s.OfferId)
                .Select(g => new O365LicenseAvailability { SkuId = g.Key, Available = g.Sum(s => s.Quantity), Consumed = users.Count(u => u.Licenses.Contains(g.Key)) })
                .ToList();
        }

        /// <summary>
        /// Makes the subscription at Partner Center and keeps it.
        /// </summary>
        public static SubscriptionDto Subscribe(O365OrganizationDto organization, string offerId, int quantity)
        {
            // An offer that DataStore does not know is refused before anything is sent.
            if (DataStore.Find<Models.Office365.LicenseOffers.Office365OfferDto>(o => o.OfferId == offerId) == null)
            {
                throw new SystemLevelException("The offer " + offerId + " is not offered.", ErrorCodes.NotFound);
            }
            // The subscription id is made here, so the online record and the stored row share it.
            var subscriptionId = System.Guid.NewGuid().ToString();
            Run("New-PartnerSubscription", new { Identity = subscriptionId, CustomerId = organization.AzureDirectoryOrgId, OfferId = offerId, Quantity = quantity, Status = Active });
            // Stores what was sent. Domain is the tenant domain after its first dot, so
            // a.example.com gives example.com. A domain without a dot stays whole, because IndexOf
            // gives -1. The expiry is one year after today's UTC date.
            return DataStore.Insert(new SubscriptionDto
            {
                O365OrganizationId = organization.Id,
                SubscriptionId = subscriptionId,
                OfferId = offerId,
                Quantity = quantity,
                Status = Active,
                Domain = organization.Domain.Substring(organization.Domain.IndexOf('.') + 1),
                RequiresCloudAgreement = organization.CloudAgreementStatus,
                ExpiryDate = System.DateTime.UtcNow.Date.AddYears(1)
            });
        }
    }
}
