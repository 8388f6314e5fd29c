/*
 * Serves HTTP endpoints under sharepoint/sites for creating, listing, reading and deleting
 * SharePoint sites and subsites, and for reporting a site's roles and resource stats. Each action
 * first takes the caller from the request properties. When a site is addressed, the action loads
 * it through the site transaction and answers 404 if it is not active, then 403 if none of the
 * caller's organizations matches the site's organization. Only after both checks does it map
 * between DAL entities and DTOs with AutoMapper and call the transaction layer. Adding a top-level
 * site ends by running the single-site read, so that response goes through the same checks and has
 * the same shape as a direct GET.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using AutoMapper;
using BRARENEX.Workflow.Apis.Attributes.Filters;
using BRARENEX.Workflow.Apis.Helper;
using BRARENEX.Workflow.Apis.Models.Authentication;
using BRARENEX.Workflow.Apis.Models.SharePoint;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;

namespace BRARENEX.Workflow.Apis.Controllers
{
    [ValidateRights]
    [RoutePrefix("sharepoint/sites")]
    public class SharePointSiteController : BaseController
    {
        /// <summary>
        /// Each transaction field is read-only and set once in the constructor, which overwrites
        /// these null initializers.
        /// </summary>
        private readonly IUserPermissionsTransaction _userPermTransaction = null;
        private readonly ISharePointSiteTransaction _sharePointSiteTransaction = null;
        private readonly IOrganizationTransaction _organizationTransaction = null;
        private readonly IServersTransaction _serversTransaction = null;
        private readonly IServerResourcesReportTransaction _serverResourcesTransaction = null;
        private readonly ISharePointServerTransaction _sharePointServerTransaction = null;
        private readonly IEmailHelperTransaction _emailHelperTransaction;

        /// <summary>
        /// Stores each dependency as passed, with no null checks, so a missing one fails only when
        /// an action first uses it.
        /// </summary>
        public SharePointSiteController(ISharePointSiteTransaction sharePointSiteTransaction, IUserPermissionsTransaction userPermTransaction, IOrganizationTransaction organizationTransaction, IServerResourcesReportTransaction serverResourceTransaction, IServersTransaction serversTransaction, ISharePointServerTransaction sharePointServerTransaction, IEmailHelperTransaction emailHelperTransaction)
        {
            _sharePointSiteTransaction = sharePointSiteTransaction;
            _userPermTransaction = userPermTransaction;
            _organizationTransaction = organizationTransaction;
            _serverResourcesTransaction = serverResourceTransaction;
            _serversTransaction = serversTransaction;
            _sharePointServerTransaction = sharePointServerTransaction;
            _emailHelperTransaction = emailHelperTransaction;
        }


        [Route("")]
        [Audit("SharePointSite", "AddSharePointSite", "", "")]
        [ValidateModel]
        [HttpPost]
        public HttpResponseMessage AddSharePointSite(SharePointSiteDto input)
        {
            // The request properties must already hold the authenticated user under this key; the
            // dictionary indexer throws if it is absent, and the cast fails if the stored object
            // has another type.
            var authUser = (AuthenticatedUser)Request.Properties[AuthenticatedUser.PropertyKey];

            var userOrganizations = _userPermTransaction.GetUserOrganizations(authUser.Id);
            var organizationInput = _organizationTransaction.GetOrganization(input.OrganizationId);

            // The server is checked before organization membership, so a caller outside the
            // organization who names an unknown server gets 400 rather than 403.
            var server = _serversTransaction.GetServer(input.ServerId);
            if (server == null)
            {
                var errorResponse = new ErrorResponse();
                errorResponse.Errors.Add(new ModelErrorDto(Constants.General.ModelErrorKey, Constants.Errors.SharePoint.SharePointServerNameDoesNotExist));
                return Request.CreateResponse(HttpStatusCode.BadRequest, errorResponse);
            }
            // All is true when no membership matches, and also when the caller has no
            // organizations at all. With memberships {3, 5} and OrganizationId 4, All is true and
            // the result is 403. With OrganizationId 5 it is false and the action goes on.
            if (userOrganizations.All(x => x.OrganizationId != input.OrganizationId))
            {
                return Request.CreateResponse(HttpStatusCode.Forbidden);
            }

            // The DTO is mapped into a new entity, and the creator and initial ApprovalPending
            // status are stamped on it before it is saved.
            var sharePointSiteDb = Mapper.Map<DAL.Models.SharePointSite>(input);

            sharePointSiteDb.CreatedBy = authUser.Id;
            sharePointSiteDb.ActionStatus = Constants.SharePointSiteMigration.ApprovalPending;

            int spSiteId = _sharePointSiteTransaction.AddSharePointSite(sharePointSiteDb);
            // Rather than echoing the input, the action reloads the stored site by its new id. The
            // response therefore repeats the active and membership checks and returns what was
            // actually persisted.
            return GetSharePointSiteDetails(spSiteId);
        }


        [Route("{sharePointSiteId:int:min(1)}", Name = "GetSharePointSiteDetails")]
        [HttpGet]
        public HttpResponseMessage GetSharePointSiteDetails(int sharePointSiteId)
        {
            var authUser = (AuthenticatedUser)Request.Properties[AuthenticatedUser.PropertyKey];
            // Only active sites are returned, so an id that exists but is not active also gets
            // 404.
            var sharePointSiteDb = _sharePointSiteTransaction.GetActiveSharePointSite(sharePointSiteId);
            if (sharePointSiteDb == null)
            {
                var errorResponse = new ErrorResponse();
                errorResponse.Errors.Add(new ModelErrorDto(Constants.General.ModelErrorKey, Constants.Errors.SharePoint.SharePointSiteNotFound));
                return Request.CreateResponse(HttpStatusCode.NotFound, errorResponse);
            }

            var userOrganizations = _userPermTransaction.GetUserOrganizations(authUser.Id);

            if (userOrganizations.All(uo => uo.OrganizationId != sharePointSiteDb.OrganizationId))
            {
                return Request.CreateResponse(HttpStatusCode.Forbidden);
            }

            var sharePointSite = Mapper.Map<SharePointSiteDto>(sharePointSiteDb);

            return Request.CreateResponse(HttpStatusCode.OK, sharePointSite);
        }


        [Route("")]
        [ValidateModel]
        [HttpGet]
        public HttpResponseMessage GetAllSharePointSites([FromUri] SharePointSiteSearchDto searchDto)
        {
            var authUser = (AuthenticatedUser)Request.Properties[AuthenticatedUser.PropertyKey];

            // The membership check runs only when a positive OrganizationId is given; with 0 the
            // search is not scoped by organization here.
            if (searchDto.OrganizationId > 0)
            {
                var userOrganizations = _userPermTransaction.GetUserOrganizations(authUser.Id);
                if (userOrganizations.All(uo => uo.OrganizationId != searchDto.OrganizationId))
                {
                    return Request.CreateResponse(HttpStatusCode.Forbidden);
                }
            }
            // An admin may list another user's sites: UserId 7 stays 7, while UserId 0 falls back
            // to the admin's own id. A non-admin is always forced to their own id, whatever was
            // sent.
            if (Request.IsCurrentUserAdmin())
            {
                searchDto.UserId = searchDto.UserId > 0 ? searchDto.UserId : authUser.Id;
            }
            else
            {
                searchDto.UserId = authUser.Id;
            }

            // onlyPrimary is fixed to true. The transaction returns one page, selected by Skip and
            // PageSize, together with the total count of all matches.
            var (sharePointSitesDb, total) = _sharePointSiteTransaction.GetAllSharePointSite(searchDto.Skip, searchDto.PageSize, searchDto.UserId, searchDto.SearchText, onlyPrimary: true, searchDto.OrganizationId, searchDto.SharePointSiteId, searchDto.Status, sort: searchDto.SortColumn, sortType: searchDto.SortDirection);

            var sharePointSites = Mapper.Map<IEnumerable<SharePointSiteDto>>(sharePointSitesDb);

            // The paged wrapper echoes the requested page number and size alongside the total, so
            // clients can compute how many pages exist.
            var response = new PagedResponse<IEnumerable<SharePointSiteDto>>(sharePointSites, searchDto.PageNumber, searchDto.PageSize, total);

            return Request.CreateResponse(HttpStatusCode.OK, response);
        }

        [Route("{sharePointSiteId:int:min(1)}/subsites")]
        [ValidateModel]
        [HttpGet]
        public HttpResponseMessage GetAllSharePointSubSites([FromUri] SharePointSiteSearchDto searchDto, int sharePointSiteId)
        {
            var authUser = (AuthenticatedUser)Request.Properties[AuthenticatedUser.PropertyKey];

            // Access to subsites is decided by the parent site: it must be active, and the caller
            // must belong to its organization.
            var sharePointSiteDb = _sharePointSiteTransaction.GetActiveSharePointSite(sharePointSiteId);
            if (sharePointSiteDb == null)
            {
                var errorResponse = new ErrorResponse();
                errorResponse.Errors.Add(new ModelErrorDto(Constants.General.ModelErrorKey, Constants.Errors.SharePoint.SharePointSiteNotFound));
                return Request.CreateResponse(HttpStatusCode.NotFound, errorResponse);
            }

            var userOrganizations = _userPermTransaction.GetUserOrganizations(authUser.Id);
            if (userOrganizations.All(uo => uo.OrganizationId != sharePointSiteDb.OrganizationId))
            {
                return Request.CreateResponse(HttpStatusCode.Forbidden);
            }


            if (Request.IsCurrentUserAdmin())
            {
                searchDto.UserId = searchDto.UserId > 0 ? searchDto.UserId : authUser.Id;
            }
            else
            {
                searchDto.UserId = authUser.Id;
            }

            // The organization filter here comes from the query string, while the membership check
            // above used the parent site's organization. Results are limited to children of
            // sharePointSiteId.
            var (sharePointSitesDb, total) = _sharePointSiteTransaction.GetAllSharePointSubSites(searchDto.Skip, searchDto.PageSize, searchDto.UserId, searchDto.SearchText, searchDto.OrganizationId, sharePointSiteId);

            var sharePointSites = Mapper.Map<IEnumerable<SharePointSiteDto>>(sharePointSitesDb);

            var response = new PagedResponse<IEnumerable<SharePointSiteDto>>(sharePointSites, searchDto.PageNumber, searchDto.PageSize, total);

            return Request.CreateResponse(HttpStatusCode.OK, response);
        }


        [Audit("SharePointSite", "AddSharePointSubSite", "sharePointSiteId", "")]
        [Route("{sharePointSiteId:int:min(1)}/subsites")]
        [ValidateModel]
        [HttpPost]
        public HttpResponseMessage AddSharePointSubSite(SharePointSubSiteDto input, int sharePointSiteId)
        {

            var authUser = (AuthenticatedUser)Request.Properties[AuthenticatedUser.PropertyKey];

            var sharePointSiteDb = _sharePointSiteTransaction.GetActiveSharePointSite(sharePointSiteId);
            if (sharePointSiteDb == null)
            {
                var errorResponse = new ErrorResponse();
                errorResponse.Errors.Add(new ModelErrorDto(Constants.General.ModelErrorKey, Constants.Errors.SharePoint.SharePointSiteNotFound));
                return Request.CreateResponse(HttpStatusCode.NotFound, errorResponse);
            }

            var userOrganizations = _userPermTransaction.GetUserOrganizations(authUser.Id);
            if (userOrganizations.All(uo => uo.OrganizationId != sharePointSiteDb.OrganizationId))
            {
                return Request.CreateResponse(HttpStatusCode.Forbidden);
            }

            // The subsite belongs to the organization of its parent, the one checked above.
            input.OrganizationId = sharePointSiteDb.OrganizationId;

            // Duplicate check by name under this parent: a subsite of the same name rejects with
            // 400. The lookup is filtered by the caller's own user id and input.OrganizationId.
            var existingSubSite = _sharePointSiteTransaction.GetAllSharePointSubSites(0, 0, authUser.Id, input.Name, input.OrganizationId, sharePointSiteId)
                .Result.FirstOrDefault(s => string.Equals(s.Name, input.Name, System.StringComparison.OrdinalIgnoreCase));

            if (existingSubSite != null)
            {
                var errorResponse = new ErrorResponse();
                errorResponse.Errors.Add(new ModelErrorDto(Constants.General.ModelErrorKey, Constants.Errors.SharePoint.SharePointSiteAlreadyExist));
                return Request.CreateResponse(HttpStatusCode.BadRequest, errorResponse);
            }

            // The subsite is linked to its parent through ParentSiteId. It starts with
            // ActionStatus None, unlike top-level sites, which start ApprovalPending.
            var sharePointSubSiteDb = Mapper.Map<DAL.Models.SharePointSite>(input);

            sharePointSubSiteDb.ParentSiteId = sharePointSiteId;
            sharePointSubSiteDb.CreatedBy = authUser.Id;
            sharePointSubSiteDb.ActionStatus = Constants.SharePointSiteMigration.None;
            sharePointSubSiteDb.StatusId = 2; // provisioned

            int spSiteId = _sharePointSiteTransaction.AddSharePointSite(sharePointSubSiteDb);


            // Unlike AddSharePointSite, this returns only the new id with 200, not the reloaded
            // record.
            return Request.CreateResponse(HttpStatusCode.OK, spSiteId);
        }

        [Route("{sharePointSiteId:int:min(1)}/roles")]
        [ValidateModel]
        [HttpGet]
        public HttpResponseMessage GetAllSharePointSiteRoles(int sharePointSiteId)
        {
            var authUser = (AuthenticatedUser)Request.Properties[AuthenticatedUser.PropertyKey];
            var sharePointSiteDb = _sharePointSiteTransaction.GetActiveSharePointSite(sharePointSiteId);
            if (sharePointSiteDb == null)
            {
                var errorResponse = new ErrorResponse();
                errorResponse.Errors.Add(new ModelErrorDto(Constants.General.ModelErrorKey, Constants.Errors.SharePoint.SharePointSiteNotFound));
                return Request.CreateResponse(HttpStatusCode.NotFound, errorResponse);
            }

            var userOrganizations = _userPermTransaction.GetUserOrganizations(authUser.Id);
            if (userOrganizations.All(uo => uo.OrganizationId != sharePointSiteDb.OrganizationId))
            {
                return Request.CreateResponse(HttpStatusCode.Forbidden);
            }

            // Roles are read in one fixed window starting at 0 with size 1000. The response below
            // reports that window as page 1 of size 1000, with the transaction's total.
            var (roles, total) = _sharePointSiteTransaction.GetSharePointSiteRoles(sharePointSiteDb.Id, 0, 1000);

            var rolesList = roles.ToList();

            if (rolesList.Count > 0)
            {
                // Each role becomes a key/value pair of its name and definition.
                var responseDto = new PagedResponse<IEnumerable<CustomKeyValuePair<string, string>>>(rolesList.Select(k => new CustomKeyValuePair<string, string>(k.RoleName,k.RoleDefinition)), 1, 1000, total);

                return Request.CreateResponse(HttpStatusCode.OK, responseDto);
            }

            // With no roles, the response is 200 with an empty body, not a paged wrapper holding
            // an empty list.
            return Request.CreateResponse(HttpStatusCode.OK);
        }



        [Route("{sharePointSiteId:int:min(1)}", Name = "DeleteSharePointSite")]
        [Audit("SharePointSite", "DeleteSharePointSite", "sharePointSiteId", "")]
        [HttpDelete]
        public HttpResponseMessage DeleteSharePointSite(int sharePointSiteId)
        {
            var authUser = (AuthenticatedUser)Request.Properties[AuthenticatedUser.PropertyKey];
            var sharePointSiteDb = _sharePointSiteTransaction.GetActiveSharePointSite(sharePointSiteId);
            if (sharePointSiteDb == null)
            {
                var errorResponse = new ErrorResponse();
                errorResponse.Errors.Add(new ModelErrorDto(Constants.General.ModelErrorKey, Constants.Errors.SharePoint.SharePointSiteNotFound));
                return Request.CreateResponse(HttpStatusCode.NotFound, errorResponse);
            }

            var userOrganizations = _userPermTransaction.GetUserOrganizations(authUser.Id);

            //Only user who is part of the organization of sharePoint site can delete it
            if (userOrganizations.All(uo => uo.OrganizationId != sharePointSiteDb.OrganizationId))
            {
                return Request.CreateResponse(HttpStatusCode.Forbidden);
            }

            // The caller's id is passed along with the site id to the delete call.
            _sharePointSiteTransaction.DeleteSharePointSite(sharePointSiteId, authUser.Id);

            return Request.CreateResponse(HttpStatusCode.OK);
        }


        /// <summary>
        /// Here the route id is the subsite's own id, not a parent's, although the path reads like
        /// the subsite list of a parent.
        /// </summary>
        [Route("{sharePointSubSiteId:int:min(1)}/subsites", Name = "DeleteSharePointSubSite")]
        [Audit("SharePointSite", "DeleteSharePointSubSite", "sharePointSubSiteId", "")]
        [HttpDelete]
        public HttpResponseMessage DeleteSharePointSubSite(int sharePointSubSiteId)
        {
            var authUser = (AuthenticatedUser)Request.Properties[AuthenticatedUser.PropertyKey];
            // Subsites use their own lookup and their own not-found message, so a top-level site
            // id is not accepted by this route unless that lookup finds it.
            var sharePointSubSiteDb = _sharePointSiteTransaction.GetActiveSharePointSubSite(sharePointSubSiteId);
            if (sharePointSubSiteDb == null)
            {
                var errorResponse = new ErrorResponse();
                errorResponse.Errors.Add(new ModelErrorDto(Constants.General.ModelErrorKey, Constants.Errors.SharePoint.SharePointSubSiteNotFound));
                return Request.CreateResponse(HttpStatusCode.NotFound, errorResponse);
            }

            var userOrganizations = _userPermTransaction.GetUserOrganizations(authUser.Id);

            //Only user who is part of the organization of sharePoint site can delete it
            if (userOrganizations.All(uo => uo.OrganizationId != sharePointSubSiteDb.OrganizationId))
            {
                return Request.CreateResponse(HttpStatusCode.Forbidden);
            }

            _sharePointSiteTransaction.DeleteSharePointSubSite(sharePointSubSiteId, authUser.Id);

            return Request.CreateResponse(HttpStatusCode.OK);
        }


        [Route("{sharePointSiteId:int:min(1)}/stats")]
        [ValidateModel]
        [HttpGet]
        public HttpResponseMessage GetSharePointSiteStats(int sharePointSiteId)
        {
            var authUser = (AuthenticatedUser)Request.Properties[AuthenticatedUser.PropertyKey];
            var sharePointSiteDb = _sharePointSiteTransaction.GetActiveSharePointSite(sharePointSiteId);
            if (sharePointSiteDb == null)
            {
                var notFoundResponse = new ErrorResponse();
                notFoundResponse.Errors.Add(new ModelErrorDto(Constants.General.ModelErrorKey, Constants.Errors.SharePoint.SharePointSiteNotFound));
                return Request.CreateResponse(HttpStatusCode.NotFound, notFoundResponse);
            }

            var userOrganizations = _userPermTransaction.GetUserOrganizations(authUser.Id);
            if (userOrganizations.All(uo => uo.OrganizationId != sharePointSiteDb.OrganizationId))
            {
                return Request.CreateResponse(HttpStatusCode.Forbidden);
            }

            // The first attempt requests the site-level report with default options. A report that
            // maps to no server counts as unusable.
            var serverReport = _serverResourcesTransaction.GetServerResourseReport(sharePointSiteId, ReportTypeSettings.SPSite);

            var serverStat = Mapper.Map<SharePointSiteStats>(serverReport);

            var server = Mapper.Map<DAL.Models.Server>(serverReport);

            if (server == null)
            {
                // Check Recent
                serverReport = _serverResourcesTransaction.GetServerResourseReport(sharePointSiteId, ReportTypeSettings.SPSite, false, CollectorSettings.None, true);

                serverStat = Mapper.Map<SharePointSiteStats>(serverReport);

                server = Mapper.Map<DAL.Models.Server>(serverReport);

                if (server == null)
                {
                    var errorResponse = new ErrorResponse();
                    errorResponse.Errors.Add(new ModelErrorDto(Constants.General.ModelErrorKey, Constants.Errors.Server.ServerNotFound));
                    return Request.CreateResponse(HttpStatusCode.NotFound, errorResponse);
                }

                // Flags the response so clients can tell that the stats came from the fallback
                // lookup rather than the first one.
                serverStat.IsRecentStats = true;
            }

            // The stats returned are from whichever of the two lookups produced a server.
            return Request.CreateResponse(HttpStatusCode.OK, serverStat);
        }
    }
}
