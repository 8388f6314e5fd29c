/*
 * Answers licence, role and SharePoint queries for Office 365 tenants from the store and, for
 * subscriptions, from Partner Center through Office365Tenants.Run, copying the online fields back
 * into the stored rows. Each method stands alone and shares no state with the others, so they can
 * be called in any order.
 */
using System.Linq;
using System.Net;
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Models.Office365;
using BRARENEX.Workflow.Apis.Models.ServerResourcesReport;
using BRARENEX.Workflow.Apis.Models.ServerRoles;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// The tenants' users, subscriptions, licences and Skype Online organizations, over the store
    /// and the online services.
    /// </summary>
    public partial class Office365Transaction : IMicrosoftAzureTransaction, IResourceTransaction,
        IOffice365SharePointSiteTransaction, IOffice365SkypeUserTransaction
    {
        public ServiceResult<AzureConfigurationDto> GetAzureConfigurationByOrgId(int organizationId)
        {
            // A tenant missing from the store gives NotFound before any online licence lookup is
            // made.
            if (DataStore.Find<O365OrganizationDto>(organizationId) == null)
            {
                return new ServiceResult<AzureConfigurationDto> { HttpStatusCode = HttpStatusCode.NotFound };
            }
            // Free licences are summed as Available minus Consumed for each licence; for example
            // 10 available with 7 consumed and 5 with 5 give 3 + 0 = 3, and a licence consumed
            // beyond its count lowers the total.
            return ServiceResult.Ok(new AzureConfigurationDto { AvailableLicenses = Office365Tenants.Licenses(organizationId).Sum(l => l.Available - l.Consumed) });
        }

        public void SyncOrganizationLicenses(int organizationId)
        {
            foreach (var subscription in DataStore.Where<SubscriptionDto>(s => s.O365OrganizationId == organizationId))
            {
                // Single throws unless Partner Center returns exactly one record for the id, which
                // ends the loop with the earlier subscriptions already updated.
                var online = Office365Tenants.Read<SubscriptionDto>(Office365Tenants.Run("Get-PartnerSubscription", new { Identity = subscription.SubscriptionId }).Single());
                subscription.OfferId = online.OfferId;
                subscription.Quantity = online.Quantity;
                subscription.Status = online.Status;
                DataStore.Update(subscription);
            }
        }

        public int? GetUserAllowedCount(int ownerId, string roleName)
        {
            var role = DataStore.Find<ServerRoleDto>(r => r.Name == roleName);
            // An unknown role skips the resource lookup, so an unknown role and an owner without
            // that role both give null.
            var resource = role == null ? null : DataStore.Find<ServerResourceDto>(r => r.OwnerId == ownerId && r.ServerRoleId == role.ServerRoleId);
            return resource == null ? (int?)null : resource.UserAllowedCount;
        }

        public int GetServerRoleId(string roleName)
        {
            var role = DataStore.Find<ServerRoleDto>(r => r.Name == roleName);
            // 0 is returned for a role name the store does not hold.
            return role == null ? 0 : role.Id;
        }

        public ServiceResult<O365OrganizationDto> GetOffice365SharepointDetailsAsync(int organizationId)
        {
            return ServiceResult.Ok(Office365Tenants.Find(organizationId));
        }
    }
}
