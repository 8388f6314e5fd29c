/*
 * Lists, creates and changes a tenant's Partner Center subscriptions. Every change goes through
 * Change, which sends Set-PartnerSubscription first and only then stamps and updates the stored
 * row. Status changes and upgrades are checked first. A status equal to the current one, or an
 * offer that Get-PartnerOffer does not list, is refused before anything is sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.Office365;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    public partial class Office365Transaction : IO365SubscriptionTransaction
    {
        public ServiceResult<DataDto<List<SubscriptionDto>>> GetSubscriptionsByOrgAsync(int organizationId, int apiUserId, int apiRoleId)
        {
            // This call is made only for its check. It throws NotFound when the tenant is missing,
            // or when it belongs to another customer and the user is not an administrator.
            Office365Tenants.Find(organizationId, apiUserId);
            return ServiceResult.Data(DataStore.Where<SubscriptionDto>(s => s.O365OrganizationId == organizationId));
        }

        public ServiceResult<List<SubscriptionDto>> AddSubscriptionAsync(SubscriptionListDto input, int apiUserId, string accessToken)
        {
            var organization = Office365Tenants.Find(input.O365OrganizationId, apiUserId);
            // ToList runs Subscribe for each entry in order. An exception on one entry leaves the
            // subscriptions before it already made and stored.
            return ServiceResult.Ok(input.Subscriptions.Select(s => Office365Tenants.Subscribe(organization, s.OfferId, s.Quantity)).ToList());
        }

        /// <summary>
        /// Sets the number of licences of the subscription.
        /// </summary>
        public ServiceResult<SubscriptionDto> UpdateSubscriptionAcync(SubscriptionDto input, int apiUserId)
        {
            var subscription = Office365Tenants.FindSubscription(input.O365SubscriptionId);
            // The new quantity is set on the loaded row before Change, which sends it and then
            // saves the row.
            subscription.Quantity = input.Quantity;
            return Change(subscription, apiUserId, new { Identity = subscription.SubscriptionId, subscription.Quantity });
        }

        public ServiceResult<DataDto<SubscriptionDto>> GetSubscriptionDetailsAsync(int subscriptionId)
        {
            var subscription = DataStore.Find<SubscriptionDto>(subscriptionId);
            // A missing id raises no exception here. The answer carries NotFound with Data set to
            // null.
            return new ServiceResult<DataDto<SubscriptionDto>>
            {
                HttpStatusCode = subscription == null ? HttpStatusCode.NotFound : HttpStatusCode.OK,
                Value = new DataDto<SubscriptionDto> { Data = subscription }
            };
        }

        public ServiceResult<SubscriptionDto> ResumeActivationStatusAsync(int subscriptionId, int apiUserId)
        {
            return SetStatus(subscriptionId, apiUserId, Office365Tenants.Active);
        }

        public ServiceResult<SubscriptionDto> SuspendActivationStatusAsync(int subscriptionId, int apiUserId)
        {
            return SetStatus(subscriptionId, apiUserId, Office365Tenants.Suspended);
        }

        public ServiceResult<List<Dictionary<string, object>>> GetSubscriptionAvailableUpgradesAsync(int subscriptionId)
        {
            return ServiceResult.Ok(Upgrades(Office365Tenants.FindSubscription(subscriptionId)));
        }

        public ServiceResult<SubscriptionDto> UpgradeOffice365SubscriptionOpsAsync(int subscriptionId, string upgradeType, string planId)
        {
            var subscription = Office365Tenants.FindSubscription(subscriptionId);
            // planId must equal the Identity of one of the listed offers. Equals compares the
            // boxed value, so a string id matches only an equal string.
            if (!Upgrades(subscription).Any(o => Equals(o["Identity"], planId)))
            {
                throw new SystemLevelException("The subscription cannot be upgraded to " + planId + ".", ErrorCodes.InvalidData);
            }
            subscription.OfferId = planId;
            // No user is passed here, so ModifiedBy is cleared.
            return Change(subscription, null, new { Identity = subscription.SubscriptionId, OfferId = planId, UpgradeType = upgradeType });
        }

        public int CountSubscriptions(int? customerId)
        {
            // A null customerId takes every tenant. The tenant ids are gathered first, and the
            // subscriptions are then filtered against them.
            var organizations = DataStore.Where<O365OrganizationDto>(o => customerId == null || o.CustomerId == customerId).Select(o => o.Id).ToList();
            return DataStore.Where<SubscriptionDto>(s => organizations.Contains(s.O365OrganizationId)).Count;
        }

        private static List<Dictionary<string, object>> Upgrades(SubscriptionDto subscription)
        {
            // Asks for the offers listed with UpgradeOfOfferId set to the current offer. The rows
            // come back as dictionaries.
            return Office365Tenants.Run("Get-PartnerOffer", new { UpgradeOfOfferId = subscription.OfferId });
        }

        private static ServiceResult<SubscriptionDto> SetStatus(int subscriptionId, int apiUserId, string status)
        {
            var subscription = Office365Tenants.FindSubscription(subscriptionId);
            // Example: suspending a subscription that is already suspended fails with
            // PreconditionFailed, and nothing is sent.
            if (subscription.Status == status)
            {
                throw new SystemLevelException("The subscription is " + status + " already.", ErrorCodes.PreconditionFailed);
            }
            subscription.Status = status;
            return Change(subscription, apiUserId, new { Identity = subscription.SubscriptionId, Status = status });
        }

        /// <summary>
        /// Sends the change to Partner Center and keeps the subscription as changed.
        /// </summary>
        private static ServiceResult<SubscriptionDto> Change(SubscriptionDto subscription, int? apiUserId, object parameters)
        {
            // The command runs before the store is touched. If it throws, the stored row keeps its
            // old values, even though the object in memory has already changed.
            Office365Tenants.Run("Set-PartnerSubscription", parameters);
            subscription.ModifiedBy = apiUserId;
            subscription.ModifiedDate = DateTime.UtcNow;
            DataStore.Update(subscription);
            return ServiceResult.Ok(subscription);
        }
    }
}
