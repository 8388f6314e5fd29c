/*
 * Exposes the HTTP API under the "organizations" prefix for listing, adding, importing and
 * deleting tenant organizations across Active Directory, Exchange, SharePoint and Skype, and for
 * reading and editing AD objects inside one organization. Nearly every action is a thin
 * pass-through: it takes the customer id, the conditional API user id and, for AD object work, the
 * data source from CurrentPrincipal, hands them with the request values to one injected
 * transaction, and wraps the result with Request.CreateSuccessResponse. Where an action receives a
 * DTO, identity fields on it are overwritten from the principal before the call, so values sent by
 * the client are replaced. Only GetOrganizationDetails combines several sources: it joins
 * organization stats, customer settings and server-resource reports, then pads the role list with
 * placeholders for roles the organization lacks. The controller keeps no state of its own between
 * calls beyond the injected transactions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using AutoMapper;
using BRARENEX.Workflow.Apis.Models.ActiveDirectory;
using BRARENEX.Workflow.Apis.Attributes.Filters;
using BRARENEX.Workflow.Apis.HttpRequestExtensions;
using BRARENEX.Workflow.Apis.Models.Exchange;
using BRARENEX.Workflow.Apis.Models.Organization;
using BRARENEX.Workflow.Apis.Models.Resource;
using BRARENEX.Workflow.Apis.Models.ServerResources;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Models.SharePoint;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;
using BRARENEX.Workflow.Apis.Models.ServerRoles;

namespace BRARENEX.Workflow.Apis.Controllers
{
    /// <summary>
    /// To manage tennat organization: AD, Exchange etc.
    /// </summary>
    [ValidateRights]
    [RoutePrefix("organizations")]
    public class OrganizationsController : BaseController
    {
        /// <summary>
        /// With refrence to transaction
        /// </summary>
        private readonly IOrganizationTransaction _organizationTransaction;
        private readonly IUserPermissionsTransaction _userPermTransaction;
        private readonly IServersTransaction _serversTransaction;
        /// <summary>
        /// Supplies the customer's settings; only GetOrganizationDetails uses it, passing the
        /// settings into the server-resource report query.
        /// </summary>
        private readonly ICustomerSettingTransaction _customerSettingTransaction;

        /// <summary>
        /// Builds per-organization server-resource reports; GetOrganizationDetails also tries to
        /// treat this same object as an IServerRoleTransaction, so one injected instance may serve
        /// both purposes.
        /// </summary>
        private readonly IServerResourcesReportTransaction _serverResourceTransaction;

        /// <summary>
        /// Used only by ImportSharePointOrganization, which imports a site through this transaction
        /// instead of the organization transaction.
        /// </summary>
        private readonly ISharePointSiteTransaction _spSiteTransaction;

        /// <summary>
        /// Used only by ImportSkypeOrganization, which imports a SIP domain through this
        /// transaction.
        /// </summary>
        private readonly ISkypeSipDomainTransaction _sipDomainTransaction;

        /// <summary>
        /// Used only by GetAllExchangeSystemMailboxes to read the mailboxes of system users for one
        /// organization.
        /// </summary>
        private readonly IExchangeServicesTransaction _mailboxServiceTransaction;

        /// <summary>
        /// Initializes new instance of OrganizationsController with refrence to transaction
        /// </summary>
        /// <param name="organizationTransaction"></param>
        public OrganizationsController(IServerResourcesReportTransaction serverResourceTransaction, IOrganizationTransaction organizationTransaction, IUserPermissionsTransaction userPermTransaction, IExchangeMailDomainTransaction mailDomainTransaction, IServersTransaction serversTransaction, ICustomerSettingTransaction customerSettingTransaction, ISharePointSiteTransaction spSiteTransaction, ISkypeSipDomainTransaction sipDomainTransaction, IExchangeServicesTransaction mailboxServiceTransaction)
        {
            // Stores the injected transactions as given. Web API creates a controller for each
            // request, so these fields are read only during that request's action.
            _organizationTransaction = organizationTransaction;
            _userPermTransaction = userPermTransaction;
            _serversTransaction = serversTransaction;
            _customerSettingTransaction = customerSettingTransaction;
            _spSiteTransaction = spSiteTransaction;
            _sipDomainTransaction = sipDomainTransaction;

            _serverResourceTransaction = serverResourceTransaction;
            _mailboxServiceTransaction = mailboxServiceTransaction;
        }

        #region Organization

        #region Main Organization

        /// <summary>
        /// To get all domains list.
        /// </summary>
        /// <returns></returns>
        [Route("")]
        [HttpGet]
        [ValidateModel]
        public HttpResponseMessage GetAllOrganizations([FromUri] OrganizationSearchDto orgSearch)
        {
            // The customer and the conditional API user come from the principal, not the query
            // string, so a caller can only list within its own scope; the search DTO supplies just
            // the text filter, type, paging, sorting and the organization-view flag, forwarded
            // unchanged in that order.
            return Request.CreateSuccessResponse(_organizationTransaction.GetAllOrganizations(CurrentPrincipal.CustomerId,
                CurrentPrincipal.ConditionalApiUserId,
                orgSearch.SearchTerm, orgSearch.Type, orgSearch.PageNo,
                orgSearch.PageSize, orgSearch.SortColumn, orgSearch.SortOrder, orgSearch.IsOrganizationView));
        }

        /// <summary>
        /// To get organization details
        /// </summary>
        /// <param name="organizationId">Organization Id</param>
        [HttpGet]
        [Route("{organizationId:int:min(0)}", Name = "GetOrganizationDetails")]
        public HttpResponseMessage GetOrganizationDetails(int organizationId)
        {
            // Stats are loaded first because the rest of the method rewrites their
            // ResourceDetails.ServerResourcesDetails.ServerResourceRoles list in place before it
            // is returned.
            var organizationStats = _organizationTransaction.GetOrganizationStats(organizationId,
                CurrentPrincipal.ConditionalApiUserId, CurrentPrincipal.CustomerId);
            // Re-maps the role list through AutoMapper into List<ServerRoleDto> and writes it back
            // to the same property, so the later Any, Add and OrderBy calls all work on
            // ServerRoleDto items.
            organizationStats.ResourceDetails.ServerResourcesDetails.ServerResourceRoles =
                Mapper.Map<List<ServerRoleDto>>(
                    organizationStats.ResourceDetails.ServerResourcesDetails.ServerResourceRoles);
            // Customer settings are read only so they can be passed into the server-resource
            // report query on the next step.
            var systemSettings = _customerSettingTransaction.GetCustomerSettings(CurrentPrincipal.CustomerId);
            // The reports are keyed by the route's organization id and scoped by the conditional
            // API user, with the customer settings passed along.
            var serverResourceReports =
                _serverResourceTransaction.GetOrganizationServerResources(organizationId,
                    CurrentPrincipal.ConditionalApiUserId, systemSettings);
            // The response object pairs the (still to be padded) stats with the reports; later
            // steps change the stats through this object.
            var organizationDetailsView = new OrganizationDetailsViewDto
            {
                OrganizationStats = organizationStats,
                ServerResourceReports = serverResourceReports
            };
            // Passed unchanged as the filter type of the role list query below.
            const string filterType = "new";
            // The role merge runs only when the injected server-resource transaction also
            // implements IServerRoleTransaction; otherwise the cast yields null, the whole block
            // is skipped, and the roles stay as mapped, unpadded and unsorted.
            var serverRoleTransaction = _serverResourceTransaction as IServerRoleTransaction;
            if (serverRoleTransaction != null)
            {
                // Asks for page 1 with a page size of int.MaxValue, so a single page can hold
                // every role, together with an empty search term and the "new" filter type.
                var serverRolesDetails = serverRoleTransaction.GetServerRolesList(
                    CurrentPrincipal.ConditionalApiUserId, CurrentPrincipal.CustomerId,
                    "", filterType, 1, int.MaxValue);
                // Guarantees a list exists before Any and Add run below; without this, an
                // organization with no role list would throw instead of getting placeholders.
                if (organizationDetailsView.OrganizationStats.ResourceDetails.ServerResourcesDetails.ServerResourceRoles ==
                    null)
                {
                    organizationDetailsView.OrganizationStats.ResourceDetails.ServerResourcesDetails
                        .ServerResourceRoles = new List<ServerRoleDto>();
                }

                // Adds a placeholder for each role in the full list whose ServerRoleId the
                // organization does not already have. Example: the organization has role 3, the
                // full list has roles 1, 3 and 5, so placeholders for 1 and 5 are appended and
                // role 3 is kept as is. A role id that repeats in the full list is added only
                // once, because the Any check sees the placeholder added on the earlier pass.
                foreach (var role in serverRolesDetails.ServerRolesList)
                {
                    if (!organizationDetailsView.OrganizationStats.ResourceDetails.ServerResourcesDetails
                        .ServerResourceRoles.Any(r => r.ServerRoleId == role.ServerRoleId))
                    {
                        // The placeholder carries only the role id; its name and description are
                        // empty strings and all counts and flags are zero or false.
                        var unassignedRole = CreateUnassignedServerRole(role.ServerRoleId);
                        unassignedRole.IsAssigned = false;
                        organizationDetailsView.OrganizationStats.ResourceDetails.ServerResourcesDetails
                            .ServerResourceRoles.Add(unassignedRole);
                    }
                }

                // Sorting by Name after the merge puts the placeholders first, because their empty
                // names sort ahead of any non-empty name. Example: placeholders 1 and 5 plus role
                // 3 named "Web" give 1, 5, 3. OrderBy is stable, so placeholders keep the order in
                // which they were appended.
                organizationDetailsView.OrganizationStats.ResourceDetails.ServerResourcesDetails.ServerResourceRoles =
                    organizationDetailsView.OrganizationStats.ResourceDetails.ServerResourcesDetails
                        .ServerResourceRoles
                        .OrderBy(r => r.Name).ToList();
            }

            // The response contains the stats with the merged and sorted roles and the
            // server-resource reports; GetOrganizationStats returns the same stats without this
            // role merge.
            return Request.CreateSuccessResponse(organizationDetailsView);
        }

        /// <summary>
        /// Private and marked NonAction, so Web API never exposes it as an endpoint; it only builds
        /// placeholder roles for GetOrganizationDetails.
        /// </summary>
        [NonAction]
        private ServerRoleDto CreateUnassignedServerRole(int serverRoleId)
        {
            // Every field is set to an empty or zero value so the client sees a role with no
            // resources, no organizations and no assignment; only ServerRoleId identifies it.
            var serverRole = new ServerRoleDto();
            serverRole.ServerRoleId = serverRoleId;
            serverRole.Name = "";
            serverRole.Description = "";
            serverRole.IsManagementRole = false;
            serverRole.IsPerUser = false;
            serverRole.IsMonitored = false;
            serverRole.IsAssigned = false;
            serverRole.ResourceCount = 0;
            serverRole.ResourceInUseCount = 0;
            serverRole.AssignedOrganizationsCount = 0;
            return serverRole;
        }

        /// <summary>
        /// To import a new organization as a domain in the system
        /// </summary>
        [Route("import")]
        [HttpPost]
        [ValidateModel]
        [Audit("Organizations", "ImportOrganization", "", "input.SystemName")]
        public HttpResponseMessage ImportOrganization(ImportOrganizationDto input)
        {
            // The customer id is always taken from the principal, replacing anything sent in the
            // body, so an import lands in the caller's own customer.
            input.CustomerId = CurrentPrincipal.CustomerId;
            var response = _organizationTransaction.ImportOrganization(input);
            return Request.CreateSuccessResponse(response);
        }

        #endregion Main Organization

        #region Exchange Server Organizations

        /// <summary>
        /// To add new exchange-specific organization
        /// </summary>
        [Route("exchange")]
        [HttpPost]
        [ValidateModel]
        [Audit("Organizations", "AddExchangeOrganization", "", "input.SystemName")]
        public HttpResponseMessage AddExchangeOrganization(OrganizationDto input)
        {
            // Both the customer id and the conditional API user id are replaced from the principal
            // before the transaction sees the DTO.
            input.CustomerId = CurrentPrincipal.CustomerId;
            input.ConditionalApiUserId = CurrentPrincipal.ConditionalApiUserId;
            var response = _organizationTransaction.AddExchangeOrganization(input);
            return Request.CreateSuccessResponse(response);
        }

        /// <summary>
        /// To delete exchange organization.
        /// </summary>
        [Route("{organizationId:int:min(0)}/exchange")]
        [HttpDelete]
        [ValidateModel]
        [Audit("Organizations", "DeleteExchangeOrganization", "organizationId", "")]
        public HttpResponseMessage DeleteExchangeOrganization(int organizationId)
        {
            // Only the route's organization id and the principal's conditional API user id are
            // passed; the transaction's response object is returned as the body.
            var response = _organizationTransaction.DeleteExchangeOrganization(organizationId,
                CurrentPrincipal.ConditionalApiUserId);

            return Request.CreateSuccessResponse(response);
        }

        /// <summary>
        /// To get all exchange organizations list.
        /// </summary>
        [Route("exchange")]
        [HttpGet]
        [ValidateModel]
        public HttpResponseMessage GetAllExchangeOrganizations([FromUri] OrganizationSearchDto orgSearch)
        {
            // Same argument order as GetAllOrganizations, sent to the Exchange-specific listing
            // instead.
            return Request.CreateSuccessResponse(_organizationTransaction.GetAllExchangeOrganizations(CurrentPrincipal.CustomerId,
                CurrentPrincipal.ConditionalApiUserId,
                orgSearch.SearchTerm, orgSearch.Type, orgSearch.PageNo,
                orgSearch.PageSize, orgSearch.SortColumn, orgSearch.SortOrder, orgSearch.IsOrganizationView));
        }

        /// <summary>
        /// To get all exchange mailboxes for system users
        /// </summary>
        [HttpGet]
        [ValidateModel]
        [Route("{organizationId:int:min(0)}/exchange/mailboxes")]
        public HttpResponseMessage GetAllExchangeSystemMailboxes(int organizationId)
        {
            // Passes only the route's organization id; no principal value goes to this call.
            return Request.CreateSuccessResponse(_mailboxServiceTransaction.GetAllSysDomainMailboxes(organizationId));
        }

        /// <summary>
        /// Runs an Exchange organization transfer using the principal's conditional API user id,
        /// device type and customer id, then returns a success response with no payload.
        /// </summary>
        [Route("exchange/transfer")]
        [HttpPut]
        [Audit("Organizations", "TransferExgOrganization", "organizationId", "")]
        public HttpResponseMessage TransferExgOrganization(OrganizationSearchDto search)
        {
            _organizationTransaction.TransferExgOrganization(CurrentPrincipal.ConditionalApiUserId,
                CurrentPrincipal.DeviceType, CurrentPrincipal.CustomerId);
            return Request.CreateSuccessResponse();
        }

        #endregion Exchange Server Organizations

        #region SharePoint Organizations
        
        /// <summary>
        /// Same argument order as GetAllOrganizations, sent to the SharePoint-specific listing.
        /// </summary>
        [ValidateModel]
        [HttpGet]
        [Route("sharepoint")]
        public HttpResponseMessage GetAllSharePointOrganizations([FromUri] OrganizationSearchDto orgSearch)
        {
            return Request.CreateSuccessResponse(_organizationTransaction.GetAllSharePointOrganizations(CurrentPrincipal.CustomerId,
                 CurrentPrincipal.ConditionalApiUserId,
                 orgSearch.SearchTerm, orgSearch.Type, orgSearch.PageNo,
                 orgSearch.PageSize, orgSearch.SortColumn, orgSearch.SortOrder, orgSearch.IsOrganizationView));
        }

        /// <summary>
        /// To add new Sharepoint-specific organization
        /// </summary>
        [Route("sharepoint")]
        [HttpPost]
        [ValidateModel]
        [Audit("Organizations", "AddSharePointOrganization", "", "input.SystemName")]
        public HttpResponseMessage AddSharePointOrganization(SharePointOrganizationDto input)
        {
            // The customer and conditional API user on the DTO are replaced from the principal
            // before the add.
            input.CustomerId = CurrentPrincipal.CustomerId;
            input.ConditionalApiUserId = CurrentPrincipal.ConditionalApiUserId;
            var response = _organizationTransaction.AddSharePointOrganization(input);
            return Request.CreateSuccessResponse(response);
        }

        /// <summary>
        /// To delete a Sharepoint organization.
        /// </summary>
        [Route("{organizationId:int:min(0)}/sharepoint")]
        [HttpDelete]
        [ValidateModel]
        [Audit("Organizations", "DeleteSharePointOrganization", "organizationId", "")]
        public HttpResponseMessage DeleteSharePointOrganization(int organizationId)
        {
            // Deletes by route id with the conditional API user as scope, like the Exchange and
            // Skype deletes.
            var response = _organizationTransaction.DeleteSharePointOrganization(organizationId,
                CurrentPrincipal.ConditionalApiUserId);

            return Request.CreateSuccessResponse(response);
        }

        /// <summary>
        /// To import a new Sharepoint organization as a domain in system
        /// </summary>
        [Route("sharepoint/import")]
        [HttpPost]
        [Audit("Organizations", "ImportSharePointOrganization", "", "input.SystemName")]
        public HttpResponseMessage ImportSharePointOrganization(SharePointSiteDto input)
        {
            // Only the customer id is overwritten here; the site import goes through the
            // SharePoint site transaction, not the organization transaction.
            input.CustomerId = CurrentPrincipal.CustomerId;
            var response = _spSiteTransaction.ImportSharePointSite(input);
            return Request.CreateSuccessResponse(response);
        }

        #endregion SharePoint Organizations

        #region Skype Organizations

        /// <summary>
        /// To get all skype sip domains list.
        /// </summary>
        [Route("skype")]
        [HttpGet]
        [ValidateModel]
        public HttpResponseMessage GetAllSkypeOrganizations([FromUri] OrganizationSearchDto orgSearch)
        {
            // Same argument order as GetAllOrganizations, sent to the Skype-specific listing.
            return Request.CreateSuccessResponse(_organizationTransaction.GetAllSkypeOrganizations(CurrentPrincipal.CustomerId,
                CurrentPrincipal.ConditionalApiUserId,
                orgSearch.SearchTerm, orgSearch.Type, orgSearch.PageNo,
                orgSearch.PageSize, orgSearch.SortColumn, orgSearch.SortOrder, orgSearch.IsOrganizationView));
        }

        /// <summary>
        /// To add new skype organization
        /// </summary>
        [HttpPost]
        [Audit("Organizations", "AddSkypeOrganization", "", "input.SystemName")]
        [Route("skype")]
        [ValidateModel]
        public HttpResponseMessage AddSkypeOrganization(SkypeOrganizationDto input)
        {
            // The customer and conditional API user on the DTO are replaced from the principal
            // before the add.
            input.CustomerId = CurrentPrincipal.CustomerId;
            input.ConditionalApiUserId = CurrentPrincipal.ConditionalApiUserId;
            var response = _organizationTransaction.AddSkypeOrganization(input);
            return Request.CreateSuccessResponse(response);
        }

        /// <summary>
        /// To delete skype organization.
        /// </summary>
        [Route("{organizationId:int:min(0)}/skype")]
        [HttpDelete]
        [ValidateModel]
        [Audit("Organizations", "DeleteSkypeOrganization", "organizationId", "")]
        public HttpResponseMessage DeleteSkypeOrganization(int organizationId)
        {
            // Deletes by route id with the conditional API user as scope.
            var response = _organizationTransaction.DeleteSkypeOrganization(organizationId,
                CurrentPrincipal.ConditionalApiUserId);

            return Request.CreateSuccessResponse(response);
        }

        /// <summary>
        /// To import a new skype organization (as a domain) in system
        /// </summary>
        [HttpPost]
        [Route("skype/import")]
        [ValidateModel]
        [Audit("Organizations", "ImportSkypeOrganization", "", "input.OrganizationName")]
        public HttpResponseMessage ImportSkypeOrganization(ImportSkypeOrganizationDto input)
        {
            // Only the customer id is overwritten; the import goes through the SIP domain
            // transaction with the DTO otherwise unchanged.
            input.CustomerId = CurrentPrincipal.CustomerId;
            var response = _sipDomainTransaction.ImportSkypeSipDomain(input);
            return Request.CreateSuccessResponse(response);
        }

        #endregion Skype Organizations

        #region Profile Defaults

        /// <summary>
        /// To add/update organization profile defaults
        /// </summary>
        /// <returns></returns>
        [HttpPut]
        [Audit("Organizations", "AddOrgGenProfileDefaults", "", "")]
        [Route("profile-defaults")]
        public HttpResponseMessage AddOrgGenProfileDefaults(ProfileDefaultDto input)
        {
            // PUT serves both add and update; the transaction decides which, and the customer id
            // on the DTO is always the caller's.
            input.CustomerId = CurrentPrincipal.CustomerId;
            var response = _organizationTransaction.AddUpdateOrgGenProfileDefaults(input);
            return Request.CreateSuccessResponse(response);
        }

        #endregion

        #region Active Directory Organizations
        /// <summary>
        /// To gets all AD users for existing domain users.
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="orgAdUsersSearchDto"></param>
        /// <returns></returns>
        [Route("{organizationId:int:min(1)}/existing-users", Name = "GetExistingOrganizationUsers")]
        [HttpGet]
        public HttpResponseMessage GetExistingOrganizationUsers(int organizationId,
            [FromUri] OrganizationAdUsersSearchDto orgAdUsersSearchDto)
        {
            // The route needs organizationId of at least 1, so a request for 0 matches no route
            // here. The customer id goes second and the conditional API user last, an order that
            // differs from the listing actions above.
            var result = _organizationTransaction.GetExistingOrganizationUsers(organizationId, CurrentPrincipal.CustomerId,
                orgAdUsersSearchDto.PrimarySmtpAddress, orgAdUsersSearchDto.SearchTerm, orgAdUsersSearchDto.PageNo,
                orgAdUsersSearchDto.PageSize, orgAdUsersSearchDto.SortColumn, orgAdUsersSearchDto.SortOrder,
                CurrentPrincipal.ConditionalApiUserId);
            return Request.CreateSuccessResponse(result);
        }

        /// <summary>
        /// To gets AD groups list.
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="organizationExistingRecipients"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("{organizationId:int:min(1)}/groups", Name = "GetOrganizationADGroups")]
        public HttpResponseMessage GetOrganizationADGroups(int organizationId, [FromUri] OrganizationExistingRecipientsDto organizationExistingRecipients)
        {
            // Groups are read with the route organization and the caller's customer; paging and
            // sorting come from the query string and the conditional API user is passed last.
            var result = _organizationTransaction.GetOrganizationADGroups(organizationId, CurrentPrincipal.CustomerId,
                organizationExistingRecipients.SearchTerm, organizationExistingRecipients.PageNo,
                organizationExistingRecipients.PageSize, organizationExistingRecipients.SortColumn,
                organizationExistingRecipients.SortOrder, CurrentPrincipal.ConditionalApiUserId);
            return Request.CreateSuccessResponse(result);
        }

        /// <summary>
        /// To gets all domains list.
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("active-directory")]
        [ValidateModel]
        public HttpResponseMessage GetAllActiveDirectoryOrganizations([FromUri] OrganizationSearchDto orgSearch)
        {
            // Same argument order as GetAllOrganizations, sent to the Active Directory listing.
            return Request.CreateSuccessResponse(_organizationTransaction.GetAllActiveDirectoryOrganizations(CurrentPrincipal.CustomerId,
                CurrentPrincipal.ConditionalApiUserId,
                orgSearch.SearchTerm, orgSearch.Type, orgSearch.PageNo,
                orgSearch.PageSize, orgSearch.SortColumn, orgSearch.SortOrder, orgSearch.IsOrganizationView));
        }

        /// <summary>
        /// To add new AD organization in portal
        /// </summary>
        [Route("active-directory")]
        [HttpPost]
        [ValidateModel]
        [Audit("Organizations", "AddActiveDirectoryOrganization", "", "input.SystemName")]
        public HttpResponseMessage AddActiveDirectoryOrganization(ActiveDirectoryOrganizationDto input)
        {
            // The customer and conditional API user on the DTO are replaced from the principal
            // before the add.
            input.CustomerId = CurrentPrincipal.CustomerId;
            input.ConditionalApiUserId = CurrentPrincipal.ConditionalApiUserId;
            var response = _organizationTransaction.AddActiveDirectoryOrganization(input);
            return Request.CreateSuccessResponse(response);
        }

        /// <summary>
        /// To add active directory sub organization
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [Route("{organizationId:int:min(1)}/active-directory/sub-ou")]
        [HttpPost]
        [Audit("Organizations", "AddActiveDirectorySubOrganization", "", "input.SystemName")]
        [ValidateModel]
        public HttpResponseMessage AddActiveDirectorySubOrganization(ActiveDirectorySubOrganizationDto input)
        {
            // Besides the customer and conditional API user on the DTO, this call also passes the
            // principal's UserId, the only action in this controller that does.
            input.CustomerId = CurrentPrincipal.CustomerId;
            input.ConditionalApiUserId = CurrentPrincipal.ConditionalApiUserId;
            var response = _organizationTransaction.AddActiveDirectorySubOrganization(input, CurrentPrincipal.UserId);
            return Request.CreateSuccessResponse(response);
        }

        /// <summary>
        /// To delete AD organization.
        /// </summary>
        [Route("{organizationId:int:min(0)}/active-directory")]
        [HttpDelete]
        [ValidateModel]
        [Audit("Organizations", "DeleteActiveDirectoryOrganization", "organizationId", "")]
        public HttpResponseMessage DeleteActiveDirectoryOrganization(int organizationId)
        {
            // Deletes by route id with the conditional API user as scope; the route allows
            // organization id 0.
            var response = _organizationTransaction.DeleteActiveDirectoryOrganization(organizationId,
                CurrentPrincipal.ConditionalApiUserId);

            return Request.CreateSuccessResponse(response);
        }

        /// <summary>
        /// To trigger sync for organization.
        /// </summary>
        [Route("{organizationId:int:min(0)}/trigger-sync")]
        [HttpPut]
        [Audit("Organizations", "TriggerOrganizationSync", "organizationId", "")]
        public HttpResponseMessage TriggerOrganizationSync(int organizationId)
        {
            // Unlike the deletes, the sync call also receives the caller's customer id.
            var response = _organizationTransaction.TriggerOrganizationSync(organizationId,
                CurrentPrincipal.ConditionalApiUserId, CurrentPrincipal.CustomerId);
            return Request.CreateSuccessResponse(response);
        }

        /// <summary>
        /// To import a new AD (Active Directory) organization as domain in system
        /// </summary>
        [Route("active-directory/import")]
        [HttpPost]
        [Audit("Organizations", "ImportActiveDirectoryOrganization", "", "input.SystemName")]
        public HttpResponseMessage ImportActiveDirectoryOrganization(ImportADOrganizationDto input)
        {
            // Only the customer id is overwritten before the Active Directory import.
            input.CustomerId = CurrentPrincipal.CustomerId;
            var response = _organizationTransaction.ImportActiveDirectoryOrganization(input);
            return Request.CreateSuccessResponse(response);
        }

        /// <summary>
        /// To get organization suffixes
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        [ValidateModel]
        [Route("{organizationId:int:min(1)}/suffixes")]
        [HttpGet]
        public HttpResponseMessage GetOrganizationSuffixes(int organizationId, [FromUri] OrganizationSuffixSearchDto input)
        {
            // Here the conditional API user goes first and the organization second; this DTO names
            // its paging and sorting fields PageNumber and SortField, not PageNo and SortColumn.
            var result = _organizationTransaction.GetOrganizationSuffixes(CurrentPrincipal.ConditionalApiUserId,
                organizationId, input.SearchTerm, input.PageNumber, input.PageSize, input.SortField, input.SortOrder);
            return Request.CreateSuccessResponse(result);
        }

        /// <summary>
        /// To add organization suffix
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        [Route("{organizationId:int:min(1)}/suffixes")]
        [HttpPut]
        [Audit("Organizations", "AddOrganizationSuffix", "organizationId", "")]
        public HttpResponseMessage AddOrganizationSuffix(int organizationId, OrganizationSuffixSearchDto input)
        {
            // The whole body DTO is handed to AddSuffix, so the transaction picks which of its
            // fields describe the new suffix.
            var result = _organizationTransaction.AddSuffix(CurrentPrincipal.ConditionalApiUserId, organizationId, input);
            return Request.CreateSuccessResponse(result);
        }

        /// <summary>
        /// To delete organization suffix
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        [ValidateModel]
        [Route("{organizationId:int:min(1)}/suffixes")]
        [HttpDelete]
        [Audit("Organizations", "DeleteOrganizationSuffix", "suffixId", "")]
        public HttpResponseMessage DeleteOrganizationSuffix(int organizationId,
            [FromUri] OrganizationSuffixSearchDto input)
        {
            // The suffix to delete comes from the query string's SuffixId; DELETE binds the DTO
            // with FromUri because it has no body.
            var result = _organizationTransaction.DeleteSuffix(CurrentPrincipal.ConditionalApiUserId,
                organizationId, input.SuffixId);
            return Request.CreateSuccessResponse(result);
        }

        /// <summary>
        /// To delete multiple
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        [ValidateModel]
        [Route("{organizationId:int:min(1)}/objects")]
        [HttpPut]
        [Audit("Organizations", "DeleteMultipleObjects", "organizationId", "")]
        public HttpResponseMessage DeleteMultipleObjects(int organizationId, AdObjectsDto input)
        {
            // A PUT carries the ids to delete in the body. The principal's DataSource goes with
            // the conditional API user, and the organization id and customer id follow the id
            // list.
            var result = _organizationTransaction.DeleteMultipleObjects(CurrentPrincipal.ConditionalApiUserId, CurrentPrincipal.DataSource, input.ObjectIds
                , organizationId, CurrentPrincipal.CustomerId);
            return Request.CreateSuccessResponse(result);
        }

        /// <summary>
        /// To toggle AD user(s) enable/disable
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        [ValidateModel]
        [Route("{organizationId:int:min(1)}/users/state")]
        [HttpPut]
        [Audit("Organizations", "ToggleAdUserState", "organizationId", "")]
        public HttpResponseMessage ToggleAdUserState(int organizationId, AdObjectsDto input)
        {
            // Sends the same id list shape as DeleteMultipleObjects to the enable/disable toggle;
            // the transaction decides each user's new state.
            var result = _organizationTransaction.ToggleAdUserState(CurrentPrincipal.ConditionalApiUserId, CurrentPrincipal.DataSource, input.ObjectIds, organizationId, CurrentPrincipal.CustomerId);
            return Request.CreateSuccessResponse(result);
        }

        /// <summary>
        /// To change AD user password
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        [ValidateModel]
        [Route("{organizationId:int:min(1)}/users/password")]
        [HttpPut]
        [Audit("Organizations", "ChangeAdUserPassword", "organizationId", "")]
        public HttpResponseMessage ChangeAdUserPassword(int organizationId, AdUserPasswordDto input)
        {
            // The whole password DTO is passed through, with DataSource, organization and customer
            // supplied as for the other AD object actions.
            var result = _organizationTransaction.ChangeAdUserPassword(CurrentPrincipal.ConditionalApiUserId, CurrentPrincipal.DataSource, input, organizationId, CurrentPrincipal.CustomerId);
            return Request.CreateSuccessResponse(result);
        }

       /// <summary>
       /// To get Object General Properties. Object can be AD User, Group or Utility
       /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        [Route("{organizationId:int:min(1)}/objects/general-profile", Name = "GetObjectGeneralProperties")]
        [HttpGet]
        public HttpResponseMessage GetObjectGeneralProperties(int organizationId, [FromUri] AdObjectDto input)
        {
            // The object id and ObjectType come from the query string; ObjectType goes last so the
            // transaction can tell users, groups and other objects apart.
            var result = _organizationTransaction.GetObjectGeneralProperties(CurrentPrincipal.ConditionalApiUserId, CurrentPrincipal.DataSource, input.ObjectId, organizationId, CurrentPrincipal.CustomerId, input.ObjectType);
            return Request.CreateSuccessResponse(result);
        }

        /// <summary>
        /// To Update Object General Properties. Object can be AD User, Group or Utility
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="userProfileDto"></param>
        /// <returns></returns>
        [Route("{organizationId:int:min(1)}/objects/general-profile", Name = "UpdateObjectGeneralProperties")]
        [HttpPut]
        [Audit("Organizations", "UpdateActiveDirectoryObjectGeneralProperties", "organizationId", "")]
        public HttpResponseMessage UpdateObjectGeneralProperties(int organizationId, UserGeneralProfileDto userProfileDto)
        {
            // The profile DTO is passed whole; unlike the read action, no object type argument is
            // sent separately.
            var result = _organizationTransaction.UpdateObjectGeneralProperties(CurrentPrincipal.ConditionalApiUserId, CurrentPrincipal.DataSource, userProfileDto, organizationId, CurrentPrincipal.CustomerId);
            return Request.CreateSuccessResponse(result);
        }

       /// <summary>
        /// To get Object Account Settings. Object can be AD User only
       /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        [Route("{organizationId:int:min(1)}/objects/account", Name = "GetObjectAccountSettings")]
        [HttpGet]
        public HttpResponseMessage GetObjectAccountSettings(int organizationId, [FromUri] AdObjectDto input)
        {
            // Uses the same query-string object id and type as the general-properties read, sent
            // to the account-settings lookup.
            var result = _organizationTransaction.GetObjectAccountSettings(CurrentPrincipal.ConditionalApiUserId, CurrentPrincipal.DataSource, input.ObjectId, organizationId, CurrentPrincipal.CustomerId, input.ObjectType);
            return Request.CreateSuccessResponse(result);
        }

        /// <summary>
        /// To set account settings for AD user
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        [Route("{organizationId:int:min(1)}/objects/account", Name = "SetObjectAccountSettings")]
        [HttpPut]
        [Audit("Organizations", "UpdateActiveDirectoryObjectGeneralProperties", "organizationId", "")]
        public HttpResponseMessage SetObjectAccountSettings(int organizationId, ADUserAccountSettingDto input)
        {
            // The account-settings DTO is passed whole with the caller's data source, organization
            // and customer.
            var result = _organizationTransaction.SetObjectAccountSettings(CurrentPrincipal.ConditionalApiUserId, CurrentPrincipal.DataSource, input, organizationId, CurrentPrincipal.CustomerId);
            return Request.CreateSuccessResponse(result);
        }

        /// <summary>
        /// To obtain AD Object Details (Details is shown on edit page). Object can be AD User, Group or Utility
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        [Route("{organizationId:int:min(1)}/objects/details", Name = "GetObjectDetails")]
        [HttpGet]
        public HttpResponseMessage GetObjectDetails(int organizationId, [FromUri] AdObjectDto input)
        {
            // Reads the detail view by object id and type from the query string.
            var result = _organizationTransaction.GetObjectDetails(CurrentPrincipal.ConditionalApiUserId, CurrentPrincipal.DataSource, input.ObjectId, organizationId, CurrentPrincipal.CustomerId, input.ObjectType);
            return Request.CreateSuccessResponse(result);
        }

        /// <summary>
        /// To set AD Object details, Object can be AD User, Group or Utility
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        [Route("{organizationId:int:min(1)}/objects/details", Name = "SetObjectDetails")]
        [HttpPut]
        [Audit("Organizations", "SetObjectDetails", "organizationId", "")]
        public HttpResponseMessage SetObjectDetails(int organizationId, AdObjectDto input)
        {
            // Only Name, Description, ObjectId and ObjectType are taken from the body; the
            // customer id is passed last here, after the object type.
            var result = _organizationTransaction.SetObjectDetails(CurrentPrincipal.ConditionalApiUserId, CurrentPrincipal.DataSource, input.ObjectId, organizationId, input.Name, input.Description, input.ObjectType, CurrentPrincipal.CustomerId);
            return Request.CreateSuccessResponse(result);
        }

        /// <summary>
        /// To obtain members of a group
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        [Route("{organizationId:int:min(1)}/group/members", Name = "GetGroupMembers")]
        [HttpGet]
        public HttpResponseMessage GetGroupMembers(int organizationId, [FromUri] AdObjectDto input)
        {
            // Members are read for the object id given in the query string; no object type is
            // passed.
            var result = _organizationTransaction.GetGroupMembers(CurrentPrincipal.ConditionalApiUserId, CurrentPrincipal.DataSource, input.ObjectId, organizationId, CurrentPrincipal.CustomerId);
            return Request.CreateSuccessResponse(result);
        }

        /// <summary>
        /// To update members of a group
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        [Route("{organizationId:int:min(1)}/group/members", Name = "UpdateGroupMembers")]
        [HttpPut]
        [Audit("Organizations", "UpdateGroupMembers", "organizationId", "")]
        public HttpResponseMessage UpdateGroupMembers(int organizationId, AdObjectsListDto input)
        {
            // The id list holds the members and DestId is passed last, after the customer id;
            // MoveObjectToOu passes DestId before the customer id, so keep the two orders distinct
            // when editing.
            var result = _organizationTransaction.UpdateGroupMembers(CurrentPrincipal.ConditionalApiUserId, CurrentPrincipal.DataSource, input.ObjectIds, organizationId, CurrentPrincipal.CustomerId, input.DestId);
            return Request.CreateSuccessResponse(result);
        }

        /// <summary>
        /// To obtain managed by details of a group
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        [Route("{organizationId:int:min(1)}/group/admin", Name = "GetGroupAdmin")]
        [HttpGet]
        public HttpResponseMessage GetGroupAdmin(int organizationId, [FromUri] AdObjectDto input)
        {
            // Reads who manages the group named by the query string's object id.
            var result = _organizationTransaction.GetGroupAdmin(CurrentPrincipal.ConditionalApiUserId, CurrentPrincipal.DataSource, input.ObjectId, organizationId, CurrentPrincipal.CustomerId);
            return Request.CreateSuccessResponse(result);
        }

        /// <summary>
        /// To update group admin for a group
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        [Route("{organizationId:int:min(1)}/group/admin", Name = "UpdateGroupAdmin")]
        [HttpPut]
        [Audit("Organizations", "UpdateGroupAdmin", "organizationId", "")]
        public HttpResponseMessage UpdateGroupAdmin(int organizationId, GroupMangaedByDto input)
        {
            // The managed-by DTO is passed whole with the caller's data source, organization and
            // customer.
            var result = _organizationTransaction.UpdateGroupAdmin(CurrentPrincipal.ConditionalApiUserId, CurrentPrincipal.DataSource, input, organizationId, CurrentPrincipal.CustomerId);
            return Request.CreateSuccessResponse(result);
        }

        /// <summary>
        /// To obtain 'MemberOf' group membership.
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        [Route("{organizationId:int:min(1)}/object/memberof", Name = "GetGroupMemberOfDetails")]
        [HttpGet]
        public HttpResponseMessage GetObjectMemberOfDetails(int organizationId, [FromUri] AdObjectDto input)
        {
            // Reads the groups the given object belongs to, by object id from the query string.
            var result = _organizationTransaction.GetObjectMemberOfDetails(CurrentPrincipal.ConditionalApiUserId, CurrentPrincipal.DataSource, input.ObjectId, organizationId, CurrentPrincipal.CustomerId);
            return Request.CreateSuccessResponse(result);
        }

        /// <summary>
        /// To update 'MemberOf' group membership for a object (user, group, contact etc.)
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        [Route("{organizationId:int:min(1)}/object/memberof", Name = "UpdateGroupMemberOfDetails")]
        [HttpPut]
        [Audit("Organizations", "UpdateGroupMemberOfDetails", "organizationId", "")]
        public HttpResponseMessage UpdateObjectMemberOfDetails(int organizationId, AdObjectsListDto input)
        {
            // Same argument order as UpdateGroupMembers: ids, organization, customer, then DestId.
            var result = _organizationTransaction.UpdateObjectMemberOfDetails(CurrentPrincipal.ConditionalApiUserId, CurrentPrincipal.DataSource, input.ObjectIds, organizationId, CurrentPrincipal.CustomerId, input.DestId);
            return Request.CreateSuccessResponse(result);
        }

        /// <summary>
        /// To move object to an OU. Object can be group only? it seems user can be moved within dept and not otherwise.
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        [Route("{organizationId:int:min(1)}/object/move", Name = "MoveObjectToOu")]
        [HttpPut]
        [Audit("Organizations", "MoveObjectToOu", "organizationId", "")]
        public HttpResponseMessage MoveObjectToOu(int organizationId, AdObjectsListDto input)
        {
            // The id list names the objects to move and DestId the target; here DestId comes
            // before the customer id.
            var result = _organizationTransaction.MoveObjectToOu(CurrentPrincipal.ConditionalApiUserId, CurrentPrincipal.DataSource, input.ObjectIds, organizationId, input.DestId, CurrentPrincipal.CustomerId);
            return Request.CreateSuccessResponse(result);
        }

        /// <summary>
        /// To get organisation stats.
        /// </summary>
        /// <param name="organizationId"></param>
        /// <returns></returns>
        [Route("{organizationId:int:min(1)}/stats", Name = "GetOrganizationStats")]
        [HttpGet]
        public HttpResponseMessage GetOrganizationStats(int organizationId)
        {
            // Returns the raw organization stats, the same call GetOrganizationDetails starts
            // from, but without the role re-mapping, placeholder padding or sorting.
            var result = _organizationTransaction.GetOrganizationStats(organizationId,
                CurrentPrincipal.ConditionalApiUserId, CurrentPrincipal.CustomerId);
            return Request.CreateSuccessResponse(result);
        }
        #endregion
        #endregion Organization
    }
}
