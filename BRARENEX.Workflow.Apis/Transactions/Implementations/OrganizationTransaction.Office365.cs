/*
 * Manages Office 365 tenants in two places at once: Partner Center, reached through
 * Office365Tenants.Run with a command name and an argument object, and the local DataStore.
 * Creating, deleting, transferring and importing a tenant, and recording its cloud agreement, each
 * send the Partner Center command first and write the store only after it returns. The private
 * helpers are shared by several methods. Import stamps and inserts a new tenant row, and
 * WithAccounts fills NoOfAccounts from a user list that was loaded once. Refresh reloads an
 * offer's name and billing cycle from Partner Center and then inserts or updates it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.Customer;
using BRARENEX.Workflow.Apis.Models.Office365;
using BRARENEX.Workflow.Apis.Models.Office365.CloudAgreement;
using BRARENEX.Workflow.Apis.Models.Office365.LicenseOffers;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Models.User;
using BRARENEX.Workflow.Apis.Wrappers;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// The Office 365 tenants (Partner Center customers), the offer catalogue and the cloud agreements.
    /// </summary>
    public partial class OrganizationTransaction
    {
        public ServiceResult<DataDto<List<O365OrganizationDto>>> GetO365OrganizationsAsync(int apiUserId, int apiRoleId)
        {
            // Every O365 user is loaded once, so WithAccounts counts each tenant's accounts in
            // memory instead of querying the store once per tenant.
            var user = DataStore.Find<UserDto>(apiUserId);
            var users = DataStore.All<O365UserDto>();
            // Admins see every tenant; any other user sees only the tenants of their own customer.
            return ServiceResult.Data(DataStore.Where<O365OrganizationDto>(o => user.IsAdmin || o.CustomerId == user.CustomerId)
                .Select(o => WithAccounts(o, users)).ToList());
        }

        /// <summary>
        /// Makes the tenant at Partner Center with a subscription of each offer.
        /// </summary>
        public ServiceResult<O365OrganizationDto> AddO365OrganizationsAsync(O365OrganizationDto input, int apiUserId, string accessToken)
        {
            // Domain is always derived from SystemName, replacing any domain supplied; for example
            // SystemName "contoso" gives "contoso.onmicrosoft.com".
            input.Domain = input.SystemName + ".onmicrosoft.com";
            // Any Partner Center customer already holding the domain stops the call before
            // anything is created.
            if (Office365Tenants.Run("Get-PartnerCustomer", new { input.Domain }).Any())
            {
                throw new SystemLevelException("The domain " + input.Domain + " is taken.", ErrorCodes.AlreadyExist);
            }
            // Every requested offer must be in the catalogue. The first unknown id is reported,
            // and because this check runs before New-PartnerCustomer, an unknown offer creates
            // nothing.
            var unknown = input.SubscriptionIds.FirstOrDefault(s => DataStore.Find<Office365OfferDto>(o => o.OfferId == s) == null);
            if (unknown != null)
            {
                throw new SystemLevelException("The offer " + unknown + " is not offered.", ErrorCodes.NotFound);
            }
            // A fresh GUID becomes the tenant's identity at Partner Center and is kept as
            // AzureDirectoryOrgId, which the removal and agreement commands later pass as
            // Identity.
            input.AzureDirectoryOrgId = Guid.NewGuid().ToString();
            // Title falls back to SystemName when none is given.
            input.Title = input.Title ?? input.SystemName;
            Office365Tenants.Run("New-PartnerCustomer", new { Identity = input.AzureDirectoryOrgId, CompanyName = input.Title, input.Domain, Organization = input.Domain });
            // The row is inserted only after New-PartnerCustomer returns, and it belongs to the
            // calling user's customer.
            var organization = Import(input, DataStore.Find<UserDto>(apiUserId).CustomerId, apiUserId);
            // Each offer is subscribed with quantity 1 after the insert, because Subscribe is
            // handed the stored organization.
            input.SubscriptionIds.ForEach(s => Office365Tenants.Subscribe(organization, s, 1));
            return ServiceResult.Ok(organization);
        }

        public ServiceResult<ResponseDto> DeleteOrganizationAsync(int organizationId, int parentApiUserId)
        {
            var organization = Office365Tenants.Find(organizationId, parentApiUserId);
            // The tenant is removed at Partner Center before any local row is touched.
            Office365Tenants.Run("Remove-PartnerCustomer", new { Identity = organization.AzureDirectoryOrgId });
            // Rows that point at the tenant (users, subscriptions and agreements) are deleted
            // before the tenant row itself.
            DataStore.Delete<O365UserDto>(u => u.O365OrganizationId == organizationId);
            DataStore.Delete<SubscriptionDto>(s => s.O365OrganizationId == organizationId);
            DataStore.Delete<CustomerCloudAgreementDto>(a => a.O365OrganizationId == organizationId);
            DataStore.Delete<O365OrganizationDto>(organizationId);
            return ServiceResult.Ok(new ResponseDto { IsSuccess = true, Id = organizationId, Message = organization.Domain + " has been deleted." });
        }

        /// <summary>
        /// The tenant with the server and role that serve each of its services.
        /// </summary>
        public ServiceResult<GetO365OrgDetails> GetO365OrgDetailsAsync(int organizationId)
        {
            var organization = WithAccounts(Office365Tenants.Find(organizationId), DataStore.All<O365UserDto>());
            // Every service field points at the one Office 365 server and role. They are set only
            // on the returned object and never written back to the store.
            var serverId = ManagedServers.ServerOf(ManagedServers.Office365).Id;
            var roleId = DataStore.Find<Models.ServerRoles.ServerRoleDto>(r => r.Name == ManagedServers.Office365).Id;
            organization.DirectoryServerId = organization.InboundMailServerId = serverId;
            organization.DirectoryResoureceId = organization.ExchangeResoureceId = organization.SkypeResoureceId = roleId;
            organization.OneDriveResoureceId = organization.SharePointResoureceId = roleId;
            return ServiceResult.Ok(new GetO365OrgDetails { O365OrgDetails = organization });
        }

        /// <summary>
        /// Gives the tenant to another customer, which pays the named subscriptions of it from then on.
        /// </summary>
        public ServiceResult<O365OrganizationDto> TransferO365OrganizationAsync(int organizationId, TransferO365Organization input, int apiUserId)
        {
            var organization = Office365Tenants.Find(organizationId, apiUserId);
            // The target customer counts as existing when at least one user belongs to it.
            if (DataStore.Find<UserDto>(u => u.CustomerId == input.CustomerId) == null)
            {
                throw new SystemLevelException("Customer not found.", ErrorCodes.NotFound);
            }
            // All ids are resolved first, and one belonging to another tenant aborts the call
            // before any billing changes online.
            var subscriptions = input.SubscriptionIds.Select(Office365Tenants.FindSubscription).ToList();
            if (subscriptions.Any(s => s.O365OrganizationId != organizationId))
            {
                throw new SystemLevelException("Subscription ID does not exist.", ErrorCodes.NotFound);
            }
            // Only the named subscriptions change payer at Partner Center, while the tenant row as
            // a whole moves to the new customer.
            subscriptions.ForEach(s => Office365Tenants.Run("Set-PartnerSubscription", new { Identity = s.SubscriptionId, BillingCustomerId = input.CustomerId }));
            organization.CustomerId = input.CustomerId;
            organization.ModifiedBy = apiUserId;
            organization.ModifiedDate = DateTime.UtcNow;
            DataStore.Update(organization);
            return ServiceResult.Ok(organization);
        }

        public ServiceResult<O365OrganizationDto> GetOrganizationByIdAsync(int organizationId, int apiUserId)
        {
            return ServiceResult.Ok(Office365Tenants.Find(organizationId, apiUserId));
        }

        public ServiceResult<O365OrganizationResultDto> GetO365OrganizationExchangeOperationsAsync(int organizationId)
        {
            var organization = DataStore.Find<O365OrganizationDto>(organizationId);
            // A missing tenant still returns a Value, with null data and a message, alongside
            // NotFound.
            return new ServiceResult<O365OrganizationResultDto>
            {
                HttpStatusCode = organization == null ? HttpStatusCode.NotFound : HttpStatusCode.OK,
                Value = new O365OrganizationResultDto { OrganizationResultData = organization, Message = organization == null ? "Office 365 organization not found." : null }
            };
        }

        public ServiceResult<List<Office365OfferDto>> GetOffice365OfferAsync()
        {
            return ServiceResult.Ok(DataStore.All<Office365OfferDto>());
        }

        /// <summary>
        /// Adds the Partner Center offers to the region's catalogue at their prices, or sets their prices.
        /// </summary>
        public ServiceResult<List<Office365OfferDto>> AddUpdateOffice365OffersAsync(Office365OffersDto input)
        {
            return ServiceResult.Ok(input.Offers.Select(offer =>
            {
                // Offers are keyed by OfferId and Region together, so one offer can be stored once
                // per region. A found row lends its Id, so Refresh updates it; otherwise Id 0
                // makes Refresh insert.
                var stored = DataStore.Find<Office365OfferDto>(o => o.OfferId == offer.OfferId && o.Region == input.Region);
                offer.Id = stored == null ? 0 : stored.Id;
                offer.Region = input.Region;
                // Refresh replaces the name and billing cycle sent in with the ones Partner Center
                // returns.
                return Refresh(offer);
            }).ToList());
        }

        public ServiceResult<CustomerCloudAgreementDto> SetOrganizationCloudAgreementStatus(CustomerCloudAgreementDto input)
        {
            var organization = Office365Tenants.Find(input.O365OrganizationId);
            input.AgreedDate = DateTime.UtcNow;
            // The agreement is recorded at Partner Center first. Its identity is "agreement/"
            // followed by the tenant's AzureDirectoryOrgId.
            Office365Tenants.Run("New-PartnerCustomerAgreement", new { Identity = "agreement/" + organization.AzureDirectoryOrgId, CustomerId = organization.AzureDirectoryOrgId, input.FirstName, input.LastName, input.Email, input.AgreedDate });
            // Any earlier local agreement is removed, so the tenant keeps at most one agreement
            // once the new row is inserted at the end.
            DataStore.Delete<CustomerCloudAgreementDto>(a => a.O365OrganizationId == organization.Id);
            organization.CloudAgreementStatus = true;
            DataStore.Update(organization);
            // Every stored subscription of the tenant is marked as needing the agreement.
            foreach (var subscription in DataStore.Where<SubscriptionDto>(s => s.O365OrganizationId == organization.Id))
            {
                subscription.RequiresCloudAgreement = true;
                DataStore.Update(subscription);
            }
            return ServiceResult.Ok(DataStore.Insert(input));
        }

        public ServiceResult<CustomerCloudAgreementDto> GetCustomerCloudAgreement(int organizationId)
        {
            // The result is discarded; the call is made only for its tenant lookup.
            Office365Tenants.Find(organizationId);
            var agreement = DataStore.Find<CustomerCloudAgreementDto>(a => a.O365OrganizationId == organizationId);
            if (agreement == null)
            {
                throw new SystemLevelException("The organization has not accepted the Microsoft Cloud Agreement.", ErrorCodes.NotFound);
            }
            return ServiceResult.Ok(agreement);
        }

        /// <summary>
        /// Takes the billing cycle of each offer of the catalogue from Partner Center again.
        /// </summary>
        public ServiceResult<List<Office365OfferDto>> UpdateOffersBillingCycleAsync()
        {
            return ServiceResult.Ok(DataStore.All<Office365OfferDto>().Select(Refresh).ToList());
        }

        public ServiceResult<ResponseDto> DeleteOffice365OffersAsync(string offerId)
        {
            // Every region's copy of the offer is removed at once, and a count of zero means no
            // row had that OfferId.
            if (DataStore.Delete<Office365OfferDto>(o => o.OfferId == offerId) == 0)
            {
                throw new SystemLevelException("Offer not found.", ErrorCodes.NotFound);
            }
            return ServiceResult.Ok(new ResponseDto { IsSuccess = true, Message = "The offer " + offerId + " has been deleted." });
        }

        /// <summary>
        /// The Partner Center customers whose reseller and company name hold the words given.
        /// </summary>
        public ServiceResult<List<Dictionary<string, object>>> GetO365CustomersAsync(string brokerId, string companyName)
        {
            // The empty argument dictionary asks Partner Center for all customers. Both text
            // filters are applied in memory, and a customer is kept only when both match.
            return ServiceResult.Ok(Office365Tenants.Run("Get-PartnerCustomer", new Dictionary<string, object>())
                .Where(c => ManagedServers.Text(c, "BrokerId").Matches(brokerId) && ManagedServers.Text(c, "CompanyName").Matches(companyName)).ToList());
        }

        /// <summary>
        /// Takes a Partner Center customer and its subscriptions in as a tenant of the customer given.
        /// </summary>
        public ServiceResult<O365OrganizationDto> ImportOffice365CustomerAsync(O365CustomerDto customerDto)
        {
            // Single requires exactly one Partner Center customer for the tenant id. This lookup
            // runs before the duplicate check.
            var customer = Office365Tenants.Run("Get-PartnerCustomer", new { Identity = customerDto.TenantId }).Single();
            // A tenant whose id is already stored as AzureDirectoryOrgId is refused.
            if (DataStore.Find<O365OrganizationDto>(o => o.AzureDirectoryOrgId == customerDto.TenantId) != null)
            {
                throw new SystemLevelException("The customer is imported already.", ErrorCodes.AlreadyExist);
            }
            var domain = ManagedServers.Text(customer, "Domain");
            // SystemName is the domain's first label, so "contoso.onmicrosoft.com" gives
            // "contoso". AddedBy is 0 because no calling user is passed in.
            var organization = Import(new O365OrganizationDto
            {
                SystemName = domain.Split('.')[0],
                Title = customerDto.CompanyName ?? ManagedServers.Text(customer, "CompanyName"),
                Domain = domain,
                AzureDirectoryOrgId = customerDto.TenantId
            }, customerDto.CustomerId, 0);
            // Subscriptions whose record holds a ParentSubscriptionId key are skipped, so only
            // those without one are stored.
            foreach (var online in Office365Tenants.Run("Get-PartnerSubscription", new { CustomerId = customerDto.TenantId }).Where(s => !s.ContainsKey("ParentSubscriptionId")))
            {
                var subscription = Office365Tenants.Read<SubscriptionDto>(online);
                // The online Identity becomes SubscriptionId, replacing whatever Read filled in.
                subscription.SubscriptionId = ManagedServers.Text(online, "Identity");
                subscription.O365OrganizationId = organization.Id;
                // The first label is dropped, so "contoso.onmicrosoft.com" gives
                // "onmicrosoft.com". With no dot, IndexOf returns -1 and Substring(0) keeps the
                // whole domain.
                subscription.Domain = domain.Substring(domain.IndexOf('.') + 1);
                DataStore.Insert(subscription);
            }
            return ServiceResult.Ok(organization);
        }

        /// <summary>
        /// Marks the tenant as activated, stamps the owner, the adding user and the UTC time on the
        /// given object, and returns the inserted row.
        /// </summary>
        private static O365OrganizationDto Import(O365OrganizationDto organization, int customerId, int apiUserId)
        {
            organization.CustomerId = customerId;
            organization.AddedBy = apiUserId;
            organization.AddedDate = DateTime.UtcNow;
            organization.Activated = true;
            return DataStore.Insert(organization);
        }

        private static O365OrganizationDto WithAccounts(O365OrganizationDto organization, List<O365UserDto> users)
        {
            // Counts the users in the preloaded list that belong to this tenant, then changes and
            // returns the same instance.
            organization.NoOfAccounts = users.Count(u => u.O365OrganizationId == organization.Id);
            return organization;
        }

        private static Office365OfferDto Refresh(Office365OfferDto offer)
        {
            // Single requires exactly one Partner Center offer for the id. Name and BillingCycle
            // are always overwritten from that record.
            var online = Office365Tenants.Run("Get-PartnerOffer", new { Identity = offer.OfferId }).Single();
            offer.Name = ManagedServers.Text(online, "Name");
            offer.BillingCycle = ManagedServers.Text(online, "BillingCycle");
            // Id 0 marks a new offer, which is inserted and returned as stored. Otherwise the row
            // is updated and the same object is returned.
            if (offer.Id == 0)
            {
                return DataStore.Insert(offer);
            }
            DataStore.Update(offer);
            return offer;
        }
    }
}
