/*
 * Exposes distribution-list management over HTTP: each action checks or reshapes its input, calls
 * IExchangeDistributionListTransaction and turns the outcome into a status code. Two route
 * families share the work. Numeric-id routes under the class prefix hold the logic, while the
 * RALMEFEN routes name a list by organization and group, resolve it to an id and then call the
 * numeric action as an ordinary method. The bulk import trims, flags and deduplicates its rows,
 * numbers them and spreads a single import outcome over per-row results. The by-administrator
 * listing picks its data source from the caller's permissions, and private helpers convert the
 * RALMEFEN request types into the DTOs the transaction takes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using BRARENEX.Workflow.Apis.Attributes.Filters;
using BRARENEX.Workflow.Apis.Models.Exchange;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;
using BRARENEX.Common.Constants;
using BRARENEX.Workflow.Apis.Transactions;

namespace BRARENEX.Workflow.Apis.Controllers
{
    /// <summary>
    /// All actions inherit the route prefix and the class-level ValidateRights attribute. Routes
    /// starting with "~/" ignore the prefix, so the RALMEFEN actions below live under their own
    /// path while sharing this class's attribute and dependencies.
    /// </summary>
    [RoutePrefix("exchange/distribution-lists")]
    [ValidateRights]
    public class ExchangeDistributionListController : BaseController
    {
        /// <summary>
        /// Carries almost every action: each endpoint forwards to one of its methods and either
        /// returns that method's HttpResponseMessage as is or wraps its data in a 200 response.
        /// </summary>
        private readonly IExchangeDistributionListTransaction _exchangeDistributionListTransaction;
        /// <summary>
        /// Consulted only by GetExchangeListsByAdministrator, to decide which of its three listing
        /// branches the caller gets.
        /// </summary>
        private readonly IUserPermissionsTransaction _userPermTransaction;
        /// <summary>
        /// Used only to find the caller's organization in the organization-scoped branch of
        /// GetExchangeListsByAdministrator.
        /// </summary>
        private readonly IOrganizationTransaction _orgTransaction;

        /// <summary>
        /// Dependencies arrive by constructor injection and are kept for the controller's lifetime;
        /// there is no other setup, so no call order is required before an action runs.
        /// </summary>
        public ExchangeDistributionListController(IExchangeDistributionListTransaction exchangeDistributionListTransaction,
            IUserPermissionsTransaction userPermTransaction, IOrganizationTransaction orgTransaction)
        {
            _exchangeDistributionListTransaction = exchangeDistributionListTransaction;
            _userPermTransaction = userPermTransaction;
            _orgTransaction = orgTransaction;
        }

        /// <summary>
        /// Creates a list from the body. The transaction's boolean result maps to 204 No Content on
        /// success and 409 Conflict otherwise, so a failed create carries no detail in the response
        /// body.
        /// </summary>
        [ValidateModel]
        [Audit("ExchangeDistributionList", "AddExchangeDistributionList", "", "input.DisplayName")]
        [Route("")]
        [HttpPost]
        public HttpResponseMessage AddExchangeDistributionList(ExchangeDistributionListDto input, bool NewList = true)
        {
            var exchangeRes = _exchangeDistributionListTransaction.AddExchangeDistributionList(input);

            return exchangeRes ? Request.CreateResponse(HttpStatusCode.NoContent) :
                Request.CreateResponse(HttpStatusCode.Conflict);
        }



        /// <summary>
        /// Reachable at both the prefixed path and the RALMEFEN path. The search fields come from
        /// the query string, and SetDefaultSortOrder runs first so the transaction always receives
        /// a sort order even when the caller gives none.
        /// </summary>
        [ValidateModel]
        [Route("")]
        [Route("~/RALMEFEN/exchange/distribution-lists")]
        [HttpGet]
        public HttpResponseMessage GetAllExchangeDistributionLists([FromUri]ExchangeDistributionListSearchDto searchDto)
        {
            searchDto.SetDefaultSortOrder();
            var resultList = _exchangeDistributionListTransaction.GetAllExchangeDistributionLists(searchDto);

            return Request.CreateResponse(HttpStatusCode.OK, resultList);
        }


        /// <summary>
        /// Returns the administrators with 200 and whatever the transaction gives as body; the
        /// min(1) route constraint means ids of zero or below never match this route.
        /// </summary>
        [Route("{distributionlistsId:int:min(1)}/administrator")]
        [ValidateModel]
        [Audit("ExchangeDistributionList", "GetExchangeDLAdministrator", "distributionlistsId", "")]
        [HttpGet]
        public HttpResponseMessage GetExchangeListAdministrators(int distributionlistsId)
        {

            var resultList = _exchangeDistributionListTransaction.GetExchangeListAdministrators(distributionlistsId);
            return Request.CreateResponse(HttpStatusCode.OK, resultList);

        }

        /// <summary>
        /// Replaces administrators in two steps: DeleteExchangeListAdministrators runs first with
        /// the same DTO, then AddExchangeListAdministrators. The order matters, because the add is
        /// attempted only after the delete has succeeded.
        /// </summary>
        [ValidateModel]
        [Audit("ExchangeDistributionList", "AddExchangeListAdministrators", "distributionlistsId", "")]
        [Route("{distributionlistsId:int:min(1)}/administrator")]
        [HttpPut]
        public HttpResponseMessage AddExchangeListAdministrators(int distributionlistsId, ExchangeDistributionLisAdministratorsDto adminsDto)
        {

            var deleteResult = _exchangeDistributionListTransaction.DeleteExchangeListAdministrators(distributionlistsId, adminsDto);

            // IsSuccessStatusCode is true only for 2xx codes, so any other status from the delete
            // ends the request with that same response and the add never runs.
            if (deleteResult.IsSuccessStatusCode == false)
                return deleteResult;

            // Only reached after a successful delete; the add's response becomes the reply
            // unchanged.
            return _exchangeDistributionListTransaction.AddExchangeListAdministrators(distributionlistsId, adminsDto);
        }


        /// <summary>
        /// Shares its route with the PUT above; here only the delete step runs and its response is
        /// returned unchanged.
        /// </summary>
        [ValidateModel]
        [Audit("ExchangeDistributionList", "RemoveExchangeListAdministrators", "distributionlistsId", "")]
        [Route("{distributionlistsId:int:min(1)}/administrator")]
        [HttpDelete]
        public HttpResponseMessage RemoveExchangeListAdministrators(int distributionlistsId, [FromBody] ExchangeDistributionLisAdministratorsDto adminsDto)
        {
            return _exchangeDistributionListTransaction.DeleteExchangeListAdministrators(distributionlistsId, adminsDto);
        }


        /// <summary>
        /// The route name GetExchangeDLDetails identifies this route for link generation. The reply
        /// is always 200 with whatever the transaction returns as the body.
        /// </summary>
        [Route("{distributionlistId:int:min(1)}", Name = "GetExchangeDLDetails")]
        [HttpGet]
        public HttpResponseMessage GetExchangeDLDetails(int distributionlistId)
        {

            var resultList = _exchangeDistributionListTransaction.GetExchangeDistributionList(distributionlistId);

            return Request.CreateResponse(HttpStatusCode.OK, resultList);
        }

        /// <summary>
        /// The status of the deletion comes entirely from the transaction's own response.
        /// </summary>
        [Audit("ExchangeDistributionList", "DeleteExchangeDistributionList", "distributionlistId", "")]
        [Route("{distributionlistId:int:min(1)}")]
        [HttpDelete]
        public HttpResponseMessage DeleteExchangeDistributionList(int distributionlistId)
        {
            return _exchangeDistributionListTransaction.DeleteExchangeDistributionList(distributionlistId);
        }


        /// <summary>
        /// Also called in-process by the RALMEFEN members GET once it has resolved the group name
        /// to an id.
        /// </summary>
        [Route("{distributionlistsId:int:min(1)}/members", Name = "GetExchangeListMembers")]
        [HttpGet]
        public HttpResponseMessage GetExchangeListMembers(int distributionlistsId)
        {
            var resultList = _exchangeDistributionListTransaction.GetExchangeListMembers(distributionlistsId);

            return Request.CreateResponse(HttpStatusCode.OK, resultList);
        }


        /// <summary>
        /// Passes null as the third argument. RemoveListExchangeListMembers calls the same
        /// transaction method with the members DTO null and the third argument set, so one
        /// transaction method serves both, differing only in which argument is null.
        /// </summary>
        [ValidateModel]
        [Route("{distributionlistsId:int:min(1)}/members")]
        [Audit("ExchangeDistributionList", "UpdateExchangeListMembers", "distributionlistsId", "")]
        [HttpPut]
        public HttpResponseMessage UpdateExchangeListMembers(int distributionlistsId, ExchangeDistributionListMembersDto membersDto)
        {
            return _exchangeDistributionListTransaction.UpdateExchangeListMembers(distributionlistsId, membersDto, null);
        }

        [Route("{distributionlistsId:int:min(1)}/members")]
        [Audit("ExchangeDistributionList", "RemoveListExchangeListMembers", "distributionlistsId", "")]
        [ValidateModel]
        [HttpDelete]
        public HttpResponseMessage RemoveListExchangeListMembers(int distributionlistsId,[FromBody] ExchangeRecipientListDto listDet)
        {
            // A null or empty Data list is answered with 409 Conflict before the transaction is
            // called; the same guard precedes the sender and permission removals below.
            if (listDet.Data == null || !listDet.Data.Any())
                return Request.CreateResponse(HttpStatusCode.Conflict);

            // The recipient list is converted by
            // RalmefenExchangeDistributionListDto.BuildMemberType and passed as the third
            // argument, with the members DTO null.
            return _exchangeDistributionListTransaction.UpdateExchangeListMembers(distributionlistsId,
                null, RalmefenExchangeDistributionListDto.BuildMemberType(listDet));
        }


        /// <summary>
        /// The GET, PUT and DELETE on accepted-senders form one set. The rejected-senders,
        /// send-on-behalf and send-as routes below follow the same shape, each pairing its own
        /// transaction update and delete method.
        /// </summary>
        [Route("{distributionlistsId:int:min(1)}/accepted-senders")]
        [ValidateModel]
        [HttpGet]
        public HttpResponseMessage GetListAcceptedSenders(int distributionlistsId)
        {
            var res = _exchangeDistributionListTransaction.GetListAcceptedSenders(distributionlistsId);

            return Request.CreateResponse(HttpStatusCode.OK, res);
        }

        [ValidateModel]
        [Route("{distributionlistsId:int:min(1)}/accepted-senders")]
        [Audit("ExchangeDistributionList", "AddListAcceptedSenders", "distributionlistsId", "")]
        [HttpPut]
        public HttpResponseMessage AddListAcceptedSenders(int distributionlistsId, ExchangeRecipientListDto listDet)
        {
            // The whole body goes to UpdateListAcceptedSenders; no empty-list guard runs here,
            // unlike the removal.
            return _exchangeDistributionListTransaction.UpdateListAcceptedSenders(distributionlistsId, listDet);
        }

        [ValidateModel]
        [Route("{distributionlistsId:int:min(1)}/accepted-senders")]
        [Audit("ExchangeDistributionList", "RemoveListAcceptedSenders", "distributionlistsId", "")]
        [HttpDelete]
        public HttpResponseMessage RemoveListAcceptedSenders(int distributionlistsId, [FromBody] ExchangeRecipientListDto listDet)
        {
            if (listDet.Data == null || !listDet.Data.Any())
                return Request.CreateResponse(HttpStatusCode.Conflict);

            return _exchangeDistributionListTransaction.DeleteListAcceptedSenders(distributionlistsId, listDet);
        }

        /// <summary>
        /// Carries no ValidateModel attribute; its only input is the route id, which the route
        /// constraint already limits to 1 or more.
        /// </summary>
        [Route("{distributionlistsId:int:min(1)}/rejected-senders")]
        [HttpGet]
        public HttpResponseMessage GetListRejectedSenders(int distributionlistsId)
        {
            var res = _exchangeDistributionListTransaction.GetListRejectedSenders(distributionlistsId);

            return Request.CreateResponse(HttpStatusCode.OK, res);
        }

        [ValidateModel]
        [Route("{distributionlistsId:int:min(1)}/rejected-senders")]
        [Audit("ExchangeDistributionList", "AddListRejectedSenders", "distributionlistsId", "")]
        [HttpPut]
        public HttpResponseMessage AddListRejectedSenders(int distributionlistsId, ExchangeRecipientListDto listDet)
        {
            return _exchangeDistributionListTransaction.UpdateListRejectedSenders(distributionlistsId, listDet);
        }

        [ValidateModel]
        [Route("{distributionlistsId:int:min(1)}/rejected-senders")]
        [Audit("ExchangeDistributionList", "RemoveListRejectedSenders", "distributionlistsId", "")]
        [HttpDelete]
        public HttpResponseMessage RemoveListRejectedSenders(int distributionlistsId, [FromBody] ExchangeRecipientListDto listDet)
        {
            if (listDet.Data == null || !listDet.Data.Any())
                return Request.CreateResponse(HttpStatusCode.Conflict);

            return _exchangeDistributionListTransaction.DeleteListRejectedSenders(distributionlistsId, listDet);
        }

        [Route("{distributionlistsId:int:min(1)}/send-on-behalf")]
        [HttpGet]
        [ValidateModel]
        public HttpResponseMessage GetListSendOnBehalfUsers(int distributionlistsId)
        {
            var res = _exchangeDistributionListTransaction.GetListSendOnBehalfUsers(distributionlistsId);

            return Request.CreateResponse(HttpStatusCode.OK, res);
        }

        [ValidateModel]
        [Route("{distributionlistsId:int:min(1)}/send-on-behalf")]
        [Audit("ExchangeDistributionList", "AddListSendOnBehalfUsers", "distributionlistsId", "")]
        [HttpPut]
        public HttpResponseMessage AddListSendOnBehalfUsers(int distributionlistsId, ExchangeRecipientListDto listDet)
        {
            return _exchangeDistributionListTransaction.UpdateListGrantSendOnbehalf(distributionlistsId, listDet);
        }

        [ValidateModel]
        [Route("{distributionlistsId:int:min(1)}/send-on-behalf")]
        [Audit("ExchangeDistributionList", "RemoveListSendOnBehalfUsers", "distributionlistsId", "")]
        [HttpDelete]
        public HttpResponseMessage RemoveListSendOnBehalfUsers(int distributionlistsId, [FromBody] ExchangeRecipientListDto listDet)
        {
            if (listDet.Data == null || !listDet.Data.Any())
                return Request.CreateResponse(HttpStatusCode.Conflict);

            return _exchangeDistributionListTransaction.DeleteListGrantSendOnBehalf(distributionlistsId, listDet);
        }


        /// <summary>
        /// Send-as routes name their id distributionListId, so the Audit attributes here refer to
        /// that parameter name instead of distributionlistsId.
        /// </summary>
        [ValidateModel]
        [Route("{distributionListId:int:min(1)}/send-as-permissions")]
        [Audit("ExchangeDistributionList", "AddListSendAsPermission", "distributionListId", "")]
        [HttpPut]
        public HttpResponseMessage AddListSendAsPermission(int distributionListId, ExchangeRecipientListDto listDet)
        {
            return _exchangeDistributionListTransaction.UpdateListGrantSendAs(distributionListId, listDet);
        }

        /// <summary>
        /// The remove route adds a /delete segment, and the DTO has no [FromBody] mark; Web API
        /// binds complex parameters from the body by default, so the request shape matches the
        /// other removals.
        /// </summary>
        [ValidateModel]
        [Route("{distributionListId:int:min(1)}/send-as-permissions/delete")]
        [Audit("ExchangeDistributionList", "RemoveListSendAsPermission", "distributionListId", "")]
        [HttpDelete]
        public HttpResponseMessage RemoveListSendAsPermission(int distributionListId, ExchangeRecipientListDto listDet)
        {
            if (listDet.Data == null || !listDet.Data.Any())
                return Request.CreateResponse(HttpStatusCode.Conflict);
            return _exchangeDistributionListTransaction.DeleteListGrantSendAs(distributionListId, listDet);
        }

        [ValidateModel]
        [Route("{distributionListId:int:min(1)}/send-as-permissions")]
        [HttpGet]
        public HttpResponseMessage GetListSendAsPermission(int distributionListId)
        {
            var res = _exchangeDistributionListTransaction.GetListGrantSendAs(distributionListId);

            return Request.CreateResponse(HttpStatusCode.OK, res);
        }

        [Route("{distributionlistsId:int:min(1)}/email-addresses")]
        [HttpGet]
        [ValidateModel]
        public HttpResponseMessage GetListEmailAddresses(int distributionlistsId)
        {
            var savedItems = _exchangeDistributionListTransaction.GetListEmailAddresses(distributionlistsId);
            return Request.CreateResponse(HttpStatusCode.OK, savedItems);
        }

        /// <summary>
        /// Adds an address and answers 200 as soon as the transaction call returns; nothing it
        /// returns is inspected, so only an exception keeps the 200 from being sent.
        /// </summary>
        [ValidateModel]
        [Route("{distributionlistsId:int:min(1)}/email-addresses")]
        [HttpPost]
        [Audit("ExchangeDistributionList", "AddListEmailAddress", "distributionlistsId", "")]
        public HttpResponseMessage AddListEmailAddress(int distributionlistsId, AddRecipientEmailAddressDto listDet)
        {
            _exchangeDistributionListTransaction.AddRecipientEmailAddress(distributionlistsId, listDet);

            return Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>
        /// The delete DTO is read from the query string, unlike most DELETE actions here, which
        /// read the body.
        /// </summary>
        [ValidateModel]
        [Route("{distributionlistsId:int:min(1)}/email-addresses")]
        [HttpDelete]
        [Audit("ExchangeDistributionList", "DeleteListEmailAddress", "distributionlistsId", "")]
        public HttpResponseMessage DeleteListEmailAddress(int distributionlistsId, [FromUri] DeleteRecipientEmailAddressDto listDet)
        {
            _exchangeDistributionListTransaction.DeleteRecipientEmailAddress(distributionlistsId, listDet);

            return Request.CreateResponse(HttpStatusCode.OK);
        }


        /// <summary>
        /// A PUT on the same path sets which address is primary; like the add and the delete, it
        /// replies with a bare 200.
        /// </summary>
        [ValidateModel]
        [Route("{distributionlistsId:int:min(1)}/email-addresses")]
        [HttpPut]
        [Audit("ExchangeDistributionList", "SetListPrimaryEmailAddress", "distributionlistsId", "")]
        public HttpResponseMessage SetListPrimaryEmailAddress(int distributionlistsId, SetRecipientPrimaryEmailAddressDto listDet)
        {

            _exchangeDistributionListTransaction.SetRecipientPrimaryEmailAddress(distributionlistsId, listDet);

            return Request.CreateResponse(HttpStatusCode.OK);
        }

        [Route("{distributionlistsId:int:min(1)}/properties")]
        [HttpGet]
        [ValidateModel]
        public HttpResponseMessage GetListProperties(int distributionlistsId)
        {
            return
                Request.CreateResponse(HttpStatusCode.OK,
                    _exchangeDistributionListTransaction.GetListProperties(distributionlistsId));
        }

        /// <summary>
        /// A null return from UpdateListSettings is answered with 409 Conflict and anything else
        /// with an empty 200, so the updated settings are never echoed back.
        /// </summary>
        [ValidateModel]
        [Route("{distributionlistsId:int:min(1)}/properties")]
        [Audit("ExchangeDistributionList", "UpdateListSettings", "distributionlistsId", "")]
        [HttpPut]
        public HttpResponseMessage UpdateListSettings(int distributionlistsId, ExchangeDistributionListAdvancePropertiesDto listDet)
        {
            var updatedSettings = _exchangeDistributionListTransaction.UpdateListSettings(distributionlistsId, listDet);
            return updatedSettings == null ? Request.CreateResponse(HttpStatusCode.Conflict) : Request.CreateResponse(HttpStatusCode.OK);
        }



        /// <summary>
        /// Reachable at the prefixed and the RALMEFEN path. The caller's permissions decide the
        /// data source, and every branch ends in the same List and Count reply.
        /// </summary>
        [Route("by-administrator")]
        [ValidateModel]
        [HttpGet]
        [Route("~/RALMEFEN/exchange/distribution-lists/by-administrator")]
        [Audit("ExchangeDistributionList", "GetExchangeListsByAdministrator", "", "")]
        public HttpResponseMessage GetExchangeListsByAdministrator([FromUri]GetExchangeDistributionListByAdministratorDto administratorDto)
        {

            // Collects the listing for the reply; each branch below adds to it.
            var finalList = new List<ExchangeDistributionListDto>();
            // The branches are tried in order, so the broad ManageExchangeDistributionLists
            // permission wins even when the caller also holds the organization-scoped one.
            if (_userPermTransaction.HasPermission(CurrentPrincipal.ConditionalApiUserId, UserPermissionIdentifiers.ManageExchangeDistributionLists))
            {
                var tempList = new List<ExchangeDistributionListDto>();
                // A blank or whitespace Administrator means no filter: the full search runs with a
                // search DTO built from the administrator DTO. Otherwise only the lists for that
                // administrator are fetched.
                if (string.IsNullOrWhiteSpace(administratorDto.Administrator))
                    tempList = _exchangeDistributionListTransaction.GetAllExchangeDistributionLists(new ExchangeDistributionListSearchDto(administratorDto)).List.ToList();
                else
                    tempList = _exchangeDistributionListTransaction.GetExchangeListsByAdministrator(administratorDto).ToList();

                // Every list from this branch is rewrapped with true as the second constructor
                // argument.
                finalList.AddRange(tempList.Select(a => new ExchangeDistributionListDto(a, true)));
            }
            else if (_userPermTransaction.HasPermission(CurrentPrincipal.ConditionalApiUserId, UserPermissionIdentifiers.ManageOrganizationExchangeDistributionLists))
            {
                // The caller's organization bounds this branch; without one the request is refused
                // with 400 before any list is read.
                var organization = _orgTransaction.GetOrganizationByComputerApiUserId(CurrentPrincipal.ConditionalApiUserId);
				if (organization == null)
					return Request.CreateResponse(HttpStatusCode.BadRequest);

                // OrganizationId is written into the DTO before either query, so the
                // by-administrator query receives it directly and the search DTO is built from the
                // updated object.
                administratorDto.OrganizationId = organization.OrganizationId;
                var tempList = new List<ExchangeDistributionListDto>();
                {
					// Same blank-versus-named split as the unscoped branch, now with the
					// organization set on the DTO.
					if (string.IsNullOrWhiteSpace(administratorDto.Administrator))
						tempList = _exchangeDistributionListTransaction.GetAllExchangeDistributionLists(new ExchangeDistributionListSearchDto(administratorDto)).List.ToList();
					else
						tempList = _exchangeDistributionListTransaction.GetExchangeListsByAdministrator(administratorDto).ToList();
				}

                finalList.AddRange(tempList.Select(a => new ExchangeDistributionListDto(a, true)));
            }
            else
            {
                // Callers with neither permission get two parts: first the lists returned for the
                // administrator query, added as they come, then the search results rewrapped with
                // false. Nothing here removes a list that both queries return, so such a list
                // appears once in each part.
                finalList.AddRange((_exchangeDistributionListTransaction.GetExchangeListsByAdministrator(administratorDto)));
                var tempList = new List<ExchangeDistributionListDto>();
                {
                    // In this branch the full search always runs, whatever Administrator holds.
                    tempList = _exchangeDistributionListTransaction.GetAllExchangeDistributionLists(new ExchangeDistributionListSearchDto(administratorDto)).List.ToList();


                }
                finalList.AddRange(tempList.Select(a => new ExchangeDistributionListDto(a, false)));
            }
            // The body is an anonymous object with List and Count, Count being the combined length
            // after all additions.
            return Request.CreateResponse(HttpStatusCode.OK, new { List = finalList, Count = finalList.Count });

        }

        /// <summary>
        /// Answers 200 with the transaction's membership result for the EmailAddress taken from the
        /// query string.
        /// </summary>
        [Route("{distributionlistsId:int:min(1)}/is-member")]
        [HttpGet]
        [ValidateModel]
        public HttpResponseMessage IsUserDistributionListMember(int distributionlistsId, [FromUri] IsUserListMemberDto memberDto)
        {
            return
                Request.CreateResponse(HttpStatusCode.OK,
                    _exchangeDistributionListTransaction.IsUserDistributionListMember(distributionlistsId, memberDto.EmailAddress));
        }


        /// <summary>
        /// Three outcomes: a null problem list gives 412 Precondition Failed, an empty one gives
        /// 200, and any problems give 409 with them joined by semicolons, e.g. problems p1 and p2
        /// become Error "p1;p2". This action carries no ValidateModel or Audit attribute.
        /// </summary>
        [Route("{organizationId:int:min(1)}/bulk-feasibility")]
        [HttpPut]
        public HttpResponseMessage CheckBulkDistributionListFeasibility(int organizationId, ExchangeBulkDistributionListDto inputDto)
        {
            var problems = _exchangeDistributionListTransaction.CheckBulkDistributionListFeasibility(organizationId, inputDto);

            if (problems == null)
                return Request.CreateResponse(HttpStatusCode.PreconditionFailed );

            if (problems.Count == 0)
                return Request.CreateResponse(HttpStatusCode.OK);

            return Request.CreateResponse(HttpStatusCode.Conflict, new {Error =  string.Join(";", problems)});
        }

        /// <summary>
        /// Bulk create: the rows are trimmed, flagged for repeated display names, deduplicated by
        /// email and numbered. One import call then yields a single outcome, which is spread over
        /// the rows into a per-row result list.
        /// </summary>
        [ValidateModel]
        [Audit("ExchangeDistributionList", "AddExchangeDistributionList", "", "input.DisplayName")]
        [Route("bulk")]
        [HttpPost]
        public HttpResponseMessage AddExchangeBulkDistributionList(ExchangeBulkDistributionListDto input)
        {
            // Keyed by RowId so the reply can be ordered by row; Dictionary.Add throws on a
            // repeated key, so each row may receive at most one entry.
            var result = new Dictionary<int, ExchangeRequestOutcomeDto>();
            var items = new List<ExchangeBulkDistributionDto>();


            
            // Trims in place on the input entries before copying, so the duplicate checks below
            // compare trimmed values; each entry needs a non-null Email and DisplayName for Trim
            // to run.
            foreach (var rec in input.Emails)
            {
                rec.Email = rec.Email.Trim();
                rec.DisplayName = rec.DisplayName.Trim();
            }


                // Each entry becomes a work item carrying the batch OrganizationId, with
                // IsDuplicateName starting false.
                input.Emails.ToList().ForEach(a => items.Add(new ExchangeBulkDistributionDto
            {
                DisplayName = a.DisplayName,
                IsDuplicateName = false,
                Email = a.Email,
                Alias = a.Alias,
                ManagingOperators = a.ManagingOperators,
                Members = a.Members,
                OrganizationId = input.OrganizationId
            }));

            // Display names are grouped with default case-sensitive string equality. Every member
            // of a group larger than one is flagged, not only the repeats, and flagged items stay
            // in the batch: names A, B, A flag the first and third items.
            var duplicateGroups = items.GroupBy(a => a.DisplayName).Where(c => c.Count() > 1).ToArray();

            if (duplicateGroups.Any())
            {
                foreach (var item in duplicateGroups)
                {
                    foreach (var itemIns in items.Where(a => a.DisplayName == item.Key))
                    {
                        itemIns.IsDuplicateName = true;
                    }
                }
            }

            // Email duplicates are removed rather than flagged. Each pass takes the first
            // duplicate group, keeps its first occurrence and removes the rest, then regroups
            // until no group has more than one item. Emails x, y, x, x leave x, y.
            do
            {
                duplicateGroups = items.GroupBy(a => a.Email).Where(c => c.Count() > 1).ToArray();

                if (duplicateGroups.Any())
                {
                    var item = duplicateGroups.FirstOrDefault();

                    foreach (var itemIns in items.Where(a => a.Email == item.Key).Skip(1).ToList())
                    {
                        items.Remove(itemIns);
                    }
                }
            } while (duplicateGroups.Any());

            // RowIds are assigned 1 to n in final order after the removals, so they have no gaps;
            // when the loop ends, i is n + 1.
            var i = 1;
            foreach (var dto in items)
            {
                dto.RowId = i;
                i++;
            }


            // The import returns one outcome or null. Its Key is used as a zero-based index into
            // items and its Value as the outcome for that row.
            var importOutcome = _exchangeDistributionListTransaction.ExchangeBulkDistributionImport(items);
            if (importOutcome != null)
            {
               

                // The indexed row gets the outcome itself, rows after it get entries derived from
                // it below, and rows before it get none. With five items and Key 2, row 3 gets the
                // outcome and rows 4 and 5 get derived entries.
                result.Add(items[importOutcome.Key].RowId, importOutcome.Value);

                // A 200 outcome is copied to the later rows unless the date check below selects
                // rows.
                if (importOutcome.Value.Status == (int)HttpStatusCode.OK )
                {

                    // Here the outcome's Message is read as a date and compared with each
                    // candidate row's ValidTillDate; Convert.ToDateTime throws if the message does
                    // not parse as a date.
                    var resultValErr = items.Where(
                        c => c.RowId >= i && Convert.ToDateTime(importOutcome.Value.Message).Date >= c.ValidTillDate.Date).ToArray();

                    // Selected rows get the resource message
                    // ProductValidityGraterThanResellerMessage with 406 Not Acceptable, and that
                    // message also overwrites the outcome's own Message.
                    if (resultValErr.Any())
                    {
                        foreach (var item in resultValErr)
                        {
                            importOutcome.Value.Message = BRARENEX.Common.Resources.Messages.ProductValidityGraterThanResellerMessage;
                            result.Add(i, new ExchangeRequestOutcomeDto { Message = importOutcome.Value.Message, Status = (int)HttpStatusCode.NotAcceptable });
                        }
                    }
                    else
                    {
                        // Otherwise every row after the indexed one is reported as 200 with the
                        // same message.
                        foreach (var itemIns in items.Skip(importOutcome.Key + 1))
                        {
                            result.Add(itemIns.RowId, new ExchangeRequestOutcomeDto { Message = importOutcome.Value.Message, Status = (int)HttpStatusCode.OK });
                        }
                    }
                }
                else if (importOutcome.Value.Status == (int)HttpStatusCode.Conflict || importOutcome.Value.Status == (int)HttpStatusCode.NotAcceptable || importOutcome.Value.Status == (int)HttpStatusCode.ExpectationFailed)
                {
                    // A 409, 406 or 417 outcome marks every later row 417 Expectation Failed,
                    // carrying the outcome's message.
                    foreach (var itemIns in items.Skip(importOutcome.Key + 1))
                    {
                        result.Add(itemIns.RowId, new ExchangeRequestOutcomeDto { Message = importOutcome.Value.Message, Status = (int)HttpStatusCode.ExpectationFailed });
                    }
                }
                else
                {
                    // Any other status marks the later rows 503, which then makes the whole reply
                    // 503.
                    foreach (var itemIns in  items.Skip(importOutcome.Key + 1))
                    {
                        result.Add(itemIns.RowId, new ExchangeRequestOutcomeDto { Message = importOutcome.Value.Message, Status = (int)HttpStatusCode.ServiceUnavailable });
                    }
                }
                        
                       

            }
            else
            {
                // A null outcome marks every row 503 with the vCloudUnavailable resource message.
                foreach (var itemIns in items)
                    {result.Add(itemIns.RowId, new ExchangeRequestOutcomeDto { Message = BRARENEX.Common.Resources.Messages.vCloudUnavailable , Status = (int)HttpStatusCode.ServiceUnavailable });}
            }


            // The reply status is 503 when any entry is 503 and 200 otherwise; the body lists the
            // outcomes in ascending RowId order, without the RowIds themselves.
            var response = Request.CreateResponse(result.Any(c => c.Value.Status == (int)HttpStatusCode.ServiceUnavailable) ? HttpStatusCode.ServiceUnavailable : HttpStatusCode.OK, result.OrderBy(a => a.Key).Select(p => p.Value));
            return response != null ? response : Request.CreateResponse(HttpStatusCode.ServiceUnavailable);
        }


        #region RALMEFEN

        /// <summary>
        /// Create through the RALMEFEN path with the same mapping as the numeric route: 204 when
        /// the transaction reports success, 409 otherwise.
        /// </summary>
        [ValidateModel]
        [Audit("ExchangeDistributionList", "AddExchangeDistributionList", "", "input.DisplayName")]
        [Route("~/RALMEFEN/exchange/distribution-lists")]
        [HttpPost]
        public HttpResponseMessage AddExchangeDistributionList(RalmefenExchangeDistributionListDto input)
        {
            var exchangeRes = _exchangeDistributionListTransaction.AddExchangeDistributionList(input);

            return exchangeRes ? Request.CreateResponse(HttpStatusCode.NoContent) :
                Request.CreateResponse(HttpStatusCode.Conflict);


        }

        /// <summary>
        /// Every RALMEFEN action resolves the group through
        /// RalmefenExchangeGroupDto.GetDistributionIdAsync with organizationName, bound from the
        /// query string since the route template lacks it, and groupName. Reading Result blocks
        /// until the lookup finishes; a null result gives 404. Otherwise the numeric-id action is
        /// called as a plain method, so its attributes do not run again, but its in-body checks do.
        /// </summary>
        [ValidateModel]
        [Route("~/RALMEFEN/exchange/distribution-lists/{groupName}/properties")]
        [Audit("ExchangeDistributionList", "UpdateListSettings", "", "groupName")]
        [HttpPut]
        public HttpResponseMessage UpdateListSettings(string organizationName, string groupName, ExchangeDistributionListAdvancePropertiesDto listDet)
        {
            var distlist = RalmefenExchangeGroupDto.GetDistributionIdAsync(organizationName, groupName);
            if (distlist.Result == null)
                return Request.CreateResponse(HttpStatusCode.NotFound);

            // Passing an int selects the numeric overload, so its null-to-409 mapping still
            // applies.
            return this.UpdateListSettings(distlist.Result.DistributionListId, listDet);
        }


        [ValidateModel]
        [Audit("ExchangeDistributionList", "AddListAcceptedSenders", "", "groupName")]
        [Route("~/RALMEFEN/exchange/distribution-lists/{groupName}/accepted-senders")]
        [HttpPut]
        public HttpResponseMessage AddListAcceptedSenders(string organizationName, string groupName, RalmefenExchangeRecipientListDto listDet)
        {
            // The RALMEFEN recipients pass through ToRecipientList, which moves Email into
            // AccountName, before the numeric action sees them.
            var distlist = RalmefenExchangeGroupDto.GetDistributionIdAsync(organizationName, groupName);
            if (distlist.Result == null)
                return Request.CreateResponse(HttpStatusCode.NotFound);

            return this.AddListAcceptedSenders(distlist.Result.DistributionListId, ToRecipientList(listDet));
        }

        [ValidateModel]
        [Audit("ExchangeDistributionList", "AddListRejectedSenders", "", "groupName")]
        [Route("~/RALMEFEN/exchange/distribution-lists/{groupName}/rejected-senders")]
        [HttpPut]
        public HttpResponseMessage AddListRejectedSenders(string organizationName, string groupName, RalmefenExchangeRecipientListDto listDet)
        {
            var distlist = RalmefenExchangeGroupDto.GetDistributionIdAsync(organizationName, groupName);
            if (distlist.Result == null)
                return Request.CreateResponse(HttpStatusCode.NotFound);

            return this.AddListRejectedSenders(distlist.Result.DistributionListId, ToRecipientList(listDet));
        }

        [ValidateModel]
        [Audit("ExchangeDistributionList", "UpdateExchangeListMembers", "", "groupName")]
        [Route("~/RALMEFEN/exchange/distribution-lists/{groupName}/members")]
        [HttpPut]
        public HttpResponseMessage UpdateExchangeListMembers(string organizationName, string groupName, RalmefenExchangeRecipientListDto membersDto)
        {
            var distlist = RalmefenExchangeGroupDto.GetDistributionIdAsync(organizationName, groupName);
            if (distlist.Result == null)
                return Request.CreateResponse(HttpStatusCode.NotFound);

            // IsList chooses between two request shapes: true replaces membership from the string
            // List via ToMembersDto, false adds the single DisplayName and Email pair through
            // AddDistributionListMember.
            if (membersDto.IsList)
                return this.UpdateExchangeListMembers(distlist.Result.DistributionListId, ToMembersDto(membersDto));

            return this.AddDistributionListMember(distlist.Result.DistributionListId, membersDto.DisplayName, membersDto.Email);

        }


        /// <summary>
        /// The route name GetExchangeListMembersRALMEFEN differs from the numeric route's name,
        /// since attribute route names must be unique.
        /// </summary>
        [Route("~/RALMEFEN/exchange/distribution-lists/{groupName}/members", Name = "GetExchangeListMembersRALMEFEN")]
        [HttpGet]
        public HttpResponseMessage GetExchangeListMembers(string organizationName, string groupName)
        {
            var distlist = RalmefenExchangeGroupDto.GetDistributionIdAsync(organizationName, groupName);
            if (distlist.Result == null)
                return Request.CreateResponse(HttpStatusCode.NotFound);

            return this.GetExchangeListMembers(distlist.Result.DistributionListId);
        }


        [ValidateModel]
        [Route("~/RALMEFEN/exchange/distribution-lists/{groupName}/is-member")]
        [HttpGet]
        public HttpResponseMessage IsUserDistributionListMember(string organizationName, string groupName, [FromUri] IsUserListMemberDto memberDto)
        {
            var distlist = RalmefenExchangeGroupDto.GetDistributionIdAsync(organizationName, groupName);
            if (distlist.Result == null)
                return Request.CreateResponse(HttpStatusCode.NotFound);

            return this.IsUserDistributionListMember(distlist.Result.DistributionListId, memberDto);
        }

        [Route("~/RALMEFEN/exchange/distribution-lists/{groupName}/send-on-behalf")]
        [ValidateModel]
        [Audit("ExchangeDistributionList", "AddListSendOnBehalfUsers", "", "groupName")]
        [HttpPut]
        public HttpResponseMessage AddListSendOnBehalfUsers(string organizationName, string groupName, RalmefenExchangeRecipientListDto listDet)
        {
            var distlist = RalmefenExchangeGroupDto.GetDistributionIdAsync(organizationName, groupName);
            if (distlist.Result == null)
                return Request.CreateResponse(HttpStatusCode.NotFound);

            return this.AddListSendOnBehalfUsers(distlist.Result.DistributionListId, ToRecipientList(listDet));
        }

        [ValidateModel]
        [Route("~/RALMEFEN/exchange/distribution-lists/{groupName}/send-on-behalf")]
        [Audit("ExchangeDistributionList", "RemoveListSendOnBehalfUsers", "", "groupName")]
        [HttpDelete]
        public HttpResponseMessage RemoveListSendOnBehalfUsers(string organizationName, string groupName, [FromBody] RalmefenExchangeRecipientListDto listDet)
        {
            var distlist = RalmefenExchangeGroupDto.GetDistributionIdAsync(organizationName, groupName);
            if (distlist.Result == null)
                return Request.CreateResponse(HttpStatusCode.NotFound);

            // Going through the numeric overload means an empty converted list is still answered
            // with 409 before any change.
            return this.RemoveListSendOnBehalfUsers(distlist.Result.DistributionListId, ToRecipientList(listDet));
        }

        [Route("~/RALMEFEN/exchange/distribution-lists/{groupName}/send-on-behalf")]
        [HttpGet]
        [ValidateModel]
        public HttpResponseMessage GetListSendOnBehalfUsers(string organizationName, string groupName)
        {
            var distlist = RalmefenExchangeGroupDto.GetDistributionIdAsync(organizationName, groupName);
            if (distlist.Result == null)
                return Request.CreateResponse(HttpStatusCode.NotFound);

            return this.GetListSendOnBehalfUsers(distlist.Result.DistributionListId);
        }

        [ValidateModel]
        [HttpGet]
        [Route("~/RALMEFEN/exchange/distribution-lists/{groupName}/accepted-senders")]
        public HttpResponseMessage GetListAcceptedSenders(string organizationName, string groupName)
        {
            var distlist = RalmefenExchangeGroupDto.GetDistributionIdAsync(organizationName, groupName);
            if (distlist.Result == null)
                return Request.CreateResponse(HttpStatusCode.NotFound);

            return this.GetListAcceptedSenders(distlist.Result.DistributionListId);
        }

        [HttpGet]
        [Route("~/RALMEFEN/exchange/distribution-lists/{groupName}/rejected-senders")]
        public HttpResponseMessage GetListRejectedSenders(string organizationName, string groupName)
        {
            var distlist = RalmefenExchangeGroupDto.GetDistributionIdAsync(organizationName, groupName);
            if (distlist.Result == null)
                return Request.CreateResponse(HttpStatusCode.NotFound);

            return this.GetListRejectedSenders(distlist.Result.DistributionListId);
        }

        [Route("~/RALMEFEN/exchange/distribution-lists/{groupName}")]
        [HttpDelete]
        [Audit("ExchangeDistributionList", "DeleteExchangeDistributionList", "", "groupName")]
        public HttpResponseMessage DeleteExchangeDistributionList(string organizationName, string groupName)
        {
            var distlist = RalmefenExchangeGroupDto.GetDistributionIdAsync(organizationName, groupName);
            if (distlist.Result == null)
                return Request.CreateResponse(HttpStatusCode.NotFound);

            return this.DeleteExchangeDistributionList(distlist.Result.DistributionListId);
        }


        /// <summary>
        /// Replaces administrators through the numeric action's delete-then-add, after the list has
        /// passed through ToAdministratorsDto, which may drop entries.
        /// </summary>
        [Route("~/RALMEFEN/exchange/distribution-lists/{groupName}/administrator")]
        [ValidateModel]
        [Audit("ExchangeDistributionList", "AddExchangeListAdministrators", "", "groupName")]
        [HttpPut]
        public HttpResponseMessage AddExchangeListAdministrators(string organizationName, string groupName, RalmefenExchangeRecipientListDto adminsDto)
        {

            var distlist = RalmefenExchangeGroupDto.GetDistributionIdAsync(organizationName, groupName);
            if (distlist.Result == null)
                return Request.CreateResponse(HttpStatusCode.NotFound);

            return this.AddExchangeListAdministrators(distlist.Result.DistributionListId, ToAdministratorsDto(adminsDto));
        }


        [ValidateModel]
        [Audit("ExchangeDistributionList", "RemoveExchangeListAdministrators", "", "groupName")]
        [Route("~/RALMEFEN/exchange/distribution-lists/{groupName}/administrator")]
        [HttpDelete]
        public HttpResponseMessage RemoveExchangeListAdministrators(string organizationName, string groupName, [FromBody] RalmefenExchangeRecipientListDto adminsDto)
        {
            var distlist = RalmefenExchangeGroupDto.GetDistributionIdAsync(organizationName, groupName);
            if (distlist.Result == null)
                return Request.CreateResponse(HttpStatusCode.NotFound);

            return this.RemoveExchangeListAdministrators(distlist.Result.DistributionListId, ToAdministratorsDto(adminsDto));
        }


        [Route("~/RALMEFEN/exchange/distribution-lists/{groupName}/members")]
        [ValidateModel]
        [Audit("ExchangeDistributionList", "RemoveListExchangeListMembers", "", "groupName")]
        [HttpDelete]
        public HttpResponseMessage RemoveListExchangeListMembers(string organizationName, string groupName, [FromBody] RalmefenExchangeRecipientListDto listDet)
        {
            var distlist = RalmefenExchangeGroupDto.GetDistributionIdAsync(organizationName, groupName);
            if (distlist.Result == null)
                return Request.CreateResponse(HttpStatusCode.NotFound);

            // Removal goes through the numeric action, so the converted list reaches
            // BuildMemberType there, and an empty one is answered with 409.
            return this.RemoveListExchangeListMembers(distlist.Result.DistributionListId, ToRecipientList(listDet));
        }

        [ValidateModel]
        [Route("~/RALMEFEN/exchange/distribution-lists/{groupName}/accepted-senders")]
        [Audit("ExchangeDistributionList", "RemoveListAcceptedSenders", "", "groupName")]
        [HttpDelete]
        public HttpResponseMessage RemoveListAcceptedSenders(string organizationName, string groupName, [FromBody] RalmefenExchangeRecipientListDto listDet)
        {
            var distlist = RalmefenExchangeGroupDto.GetDistributionIdAsync(organizationName, groupName);
            if (distlist.Result == null)
                return Request.CreateResponse(HttpStatusCode.NotFound);

            return this.RemoveListAcceptedSenders(distlist.Result.DistributionListId, ToRecipientList(listDet));
        }

        [ValidateModel]
        [Route("~/RALMEFEN/exchange/distribution-lists/{groupName}/rejected-senders")]
        [Audit("ExchangeDistributionList", "RemoveListRejectedSenders", "", "groupName")]
        [HttpDelete]
        public HttpResponseMessage RemoveListRejectedSenders(string organizationName, string groupName, [FromBody] RalmefenExchangeRecipientListDto listDet)
        {
            var distlist = RalmefenExchangeGroupDto.GetDistributionIdAsync(organizationName, groupName);
            if (distlist.Result == null)
                return Request.CreateResponse(HttpStatusCode.NotFound);

            return this.RemoveListRejectedSenders(distlist.Result.DistributionListId, ToRecipientList(listDet));
        }



        /// <summary>
        /// POST on the administrator path defaults to the same delete-then-add as the PUT. With
        /// overWrite false it calls the transaction's add directly, skipping the delete step and
        /// the numeric action's status check.
        /// </summary>
        [ValidateModel]
        [Audit("ExchangeDistributionList", "AddExchangeListAdministrators", "", "groupName")]
        [Route("~/RALMEFEN/exchange/distribution-lists/{groupName}/administrator")]
        [HttpPost]
        public HttpResponseMessage AddExchangeListAdministrators(string organizationName, string groupName, RalmefenExchangeRecipientListDto adminsDto, bool overWrite = true)
        {

            var distlist = RalmefenExchangeGroupDto.GetDistributionIdAsync(organizationName, groupName);
            if (distlist.Result == null)
                return Request.CreateResponse(HttpStatusCode.NotFound);
            return overWrite
                ? this.AddExchangeListAdministrators(distlist.Result.DistributionListId, ToAdministratorsDto(adminsDto))
                : _exchangeDistributionListTransaction.AddExchangeListAdministrators(distlist.Result.DistributionListId, ToAdministratorsDto(adminsDto));
        }

        #endregion


        #region Helper Methods
        /// <summary>
        /// Classic edit distance computed in a full (source+1) by (target+1) table; the result is
        /// the minimum number of single-character inserts, deletes and substitutions that turn
        /// source into target.
        /// </summary>
        private int ComputeLevenshteinDistance(string source, string target, ref int diffChars)
        {
            // Early exits: equal strings give 0 and an empty side gives the other's length. On
            // these paths diffChars keeps the caller's value, since it is only reset further down.
            if (source == target) return 0;
            if (source.Length == 0) return target.Length;
            if (target.Length == 0) return source.Length;
            var sourceLen = source.Length;
            var targetLen = target.Length;
            var matrix = new int[sourceLen + 1, targetLen + 1];
            var cost = 0;
            diffChars = 0;


            // Row 0 and column 0 hold the cost of building a prefix from nothing, which is its
            // length.
            for (var i = 0; i <= sourceLen; i++)
                matrix[i, 0] = i;
            for (var j = 0; j <= targetLen; j++)
                matrix[0, j] = j;

            for (var i = 1; i <= sourceLen; i++)
            {
                for (var j = 1; j <= targetLen; j++)
                {
                    // Each cell takes the cheapest of delete, insert or substitute, the
                    // substitution being free when the characters match; cat against cut ends with
                    // 1.
                    cost = (target[j - 1] == source[i - 1]) ? 0 : 1;
                    matrix[i, j] =
                        Math.Min(Math.Min(matrix[i - 1, j] + 1, matrix[i, j - 1] + 1),
                            matrix[i - 1, j - 1] + cost);

                    // diffChars counts every cell with mismatched characters across the whole
                    // table, not the edits: ab against ac gives distance 1 but diffChars 3.
                    if (cost == 1) diffChars++;
                }
            }
            return matrix[sourceLen, targetLen];
        }

        /// <summary>
        /// Adds one recipient, using the email as the AccountName.
        /// </summary>
        private HttpResponseMessage AddDistributionListMember(int distributionListId, string displayName, string email)
        {
            return _exchangeDistributionListTransaction.AddExchangeListMember(distributionListId, new ExchangeRecipientDto { AccountName = email, DisplayName = displayName });
        }

        /// <summary>
        /// Maps each RALMEFEN recipient to an ExchangeRecipientDto, keeping the order: Email
        /// becomes AccountName and DisplayName is carried over.
        /// </summary>
        private ExchangeRecipientListDto ToRecipientList(RalmefenExchangeRecipientListDto listDto)
        {
            return new ExchangeRecipientListDto
            {
                Data = listDto.Data.Select(
                        c =>
                            new ExchangeRecipientDto
                            {
                                AccountName = c.Email,
                                DisplayName = c.DisplayName
                            })
                       .ToList()
            };
        }



        /// <summary>
        /// Builds members from the plain string List, each string serving as both AccountName and
        /// DisplayName; an empty List yields null Data rather than an empty list.
        /// </summary>
        private ExchangeDistributionListMembersDto ToMembersDto(RalmefenExchangeRecipientListDto listDto)
        {
            return new ExchangeDistributionListMembersDto
            {
                Data =  !listDto.List.Any() ? null : listDto.List.Select(
                    c =>
                        new ExchangeBasicInfoDto
                        {
                            AccountName = c,
                            DisplayName = c

                        })
                        .ToList()
            };
        }


        /// <summary>
        /// Keeps only recipients whose email part before the first '@' is all letters or digits, or
        /// contains '.', '-' or '_'. Local parts ab12 and a.b pass and a+b is dropped. An address
        /// without '@' is tested whole, and an empty local part passes because All is true on an
        /// empty string.
        /// </summary>
        private ExchangeDistributionLisAdministratorsDto ToAdministratorsDto(RalmefenExchangeRecipientListDto listDto)
        {
            return new ExchangeDistributionLisAdministratorsDto
            {
                Data = (
                    from c in listDto.Data
                    let empId = c.Email.Split('@')[0]
                    where empId.All(char.IsLetterOrDigit) || empId.Contains('.') || empId.Contains('-') || empId.Contains('_')
                    select new ExchangeBasicInfoDto
                    {
                        // The full email, not just the part before '@', becomes the AccountName.
                        AccountName = c.Email,
                        DisplayName = c.DisplayName

                    }).ToList()
            };
        }

        #endregion
    }
}
