/*
 * Exposes Exchange administration over HTTP under the exchange route prefix: mailbox databases,
 * public folder mailboxes, ActiveSync policies, Outlook Anywhere settings and per-organization
 * sync settings. Most actions have the same shape: route values and the body are bound, one call
 * goes to the injected IExgConfTransaction, its result is returned with 200 whatever it contains,
 * and any exception is turned into a response by the inherited GetExceptionResponse. The two
 * user-scoped list actions first resolve a delegation id through the inherited GetDelegationRecord
 * and pass it along with the raw user id. Only the mailbox database assignment checks the user
 * record and inspects result error codes itself.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Hosting;
using BRARENEX.Common.Helpers;
using BRARENEX.Workflow.Apis.Attributes.Filters;
using BRARENEX.Workflow.Apis.Extensions;
using BRARENEX.Workflow.Apis.Models.Exchange;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;
using BRARENEX.Workflow.Apis.Utilities;

namespace BRARENEX.Workflow.Apis.Controllers
{
    /// <summary>
    /// Class-level attributes apply to every action below, so each route here is reached as
    /// exchange/... and goes through ValidateRights before the action body runs.
    /// </summary>
    [RoutePrefix("exchange")]
    [ValidateRights]
    public class ExgConfsController : BaseController
    {
        private readonly IUserPermissionsTransaction _userPermTransaction;
        /// <summary>
        /// Every action delegates its Exchange work to this transaction; the controller only wraps
        /// what it returns.
        /// </summary>
        private readonly IExgConfTransaction _exchangeTransaction;
        private readonly IOrganizationTransaction _organizationTransaction;
        /// <summary>
        /// Consulted only by AssignMailBoxDB2User, to check that the target user has an Active
        /// Directory entry before any assignment is attempted.
        /// </summary>
        private readonly IUserTransaction _userTransaction;

        public ExgConfsController(IExgConfTransaction exchangeTransaction, IUserPermissionsTransaction userPermTransaction,
            IOrganizationTransaction organizationTransaction, IUserTransaction userTransaction)
        {
            _exchangeTransaction = exchangeTransaction;
            _userPermTransaction = userPermTransaction;
            _organizationTransaction = organizationTransaction;
            _userTransaction = userTransaction;
        }

        #region Mailbox Database

        /// <summary>
        /// Both routes bind to the same action; without the trailing segment userId keeps its
        /// default of 0. The int:min constraints mean a non-numeric or too-small segment does not
        /// match, so exchange/0/mailbox-databases finds no route here while
        /// exchange/0/public-folder-mailboxes below does.
        /// </summary>
        [Route("{serverRoleId:int:min(1)}/mailbox-databases")]
        [Route("{serverRoleId:int:min(1)}/mailbox-databases/{userId:int:min(0)}")]
        [HttpGet]
        [ValidateModel]
        public HttpResponseMessage GetAllExgMailBoxesDB([FromUri] ExgMailboxDatabaseSearchDto searchDto, int serverRoleId, int userId = 0)
        {
            try
            {
                // The delegation id is computed from the raw userId, including the default 0, and
                // both values are passed on, so the transaction sees the requested user and the
                // delegation-derived one separately.
                int conditionalApiUserId = GetDelegationRecord(userId, ArtifactEnum.Exchange);

                // The order here is conditionalApiUserId then userId; GetAllExgPfMailBoxes below
                // takes them the other way round, so keep each call matched to its own signature
                // when editing.
                var results = _exchangeTransaction.GetAllExgMailBoxDB(searchDto, serverRoleId, conditionalApiUserId, userId);
                return Request.CreateResponse(HttpStatusCode.OK, results);
            }
            catch (Exception exp)
            {
                return GetExceptionResponse(exp);
            }
        }

        /// <summary>
        /// This route has no serverRoleId segment, unlike the other mailbox database routes, and
        /// requires userId of at least 1, e.g. POST exchange/mailbox-databases/5/assign.
        /// </summary>
        [Route("mailbox-databases/{userId:int:min(1)}/assign")]
        [HttpPost]
        [ValidateModel]
        [Audit("ExgConfs", "AssignMailBoxDB2User", "userId", "")]
        public HttpResponseMessage AssignMailBoxDB2User(int userId, AssignExgMailboxDatabasesDto input)
        {
            try
            {
                var userRecord = _userTransaction.GetUserDetails(userId);
                // A user without an Active Directory entry id gets 404 with ModelValidationError
                // before any Exchange call is made; if GetUserDetails returns null, the property
                // access throws and the catch block produces the response instead.
                if (!userRecord.ActiveDirectoryEntryId.IsNotNullAndNotEmpty())
                    return Request.CreateResponse(HttpStatusCode.NotFound, ErrorHelpers.GetErrorResponse("AD User not found", ResponseCodes.ModelValidationError));

                // The default-database assignment always runs first and its result is stored
                // before any error check, so a failure here does not stop the archive assignment
                // below from being attempted.
                var results = new AssignExgMailboxResultDtos
                                  {
                                      assign2DefaultResult = _exchangeTransaction.AssignMailboxDB2User(userId, input.AssignExgMailboxDatabases),
                                  };

                // The archive assignment runs only when a non-empty archive list is supplied, and
                // the third argument true marks it as the archive variant; otherwise
                // assign2ArchiveResult keeps its initial value.
                if (input.AssignExgArchiveMailboxDatabases != null && input.AssignExgArchiveMailboxDatabases.Any())
                    results.assign2ArchiveResult = _exchangeTransaction.AssignMailboxDB2User(userId, input.AssignExgArchiveMailboxDatabases, true);

                // The default result is checked before the archive one; either failure returns 412
                // with PowerShellError, and the whole results object goes into the error body so
                // the caller sees both outcomes. Example: default succeeds, archive fails, so this
                // check passes and the next one returns 412.
                if (results.assign2DefaultResult.ErrorCode != ResponseCodes.Success)
                    return Request.CreateResponse(HttpStatusCode.PreconditionFailed,
                        ErrorHelpers.GetErrorResponse("Error assigning mailboxes", ResponseCodes.PowerShellError, results));

                // The null check covers the case where no archive list was sent, so a skipped
                // archive step never counts as a failure.
                if (results.assign2ArchiveResult != null && results.assign2ArchiveResult.ErrorCode != ResponseCodes.Success)
                    return Request.CreateResponse(HttpStatusCode.PreconditionFailed,
                        ErrorHelpers.GetErrorResponse("Error assigning mailboxes", ResponseCodes.PowerShellError, results));

                // Reached only when the default result has Success and the archive result is
                // either absent or also Success.
                return Request.CreateResponse(HttpStatusCode.OK, results);
            }
            catch (Exception exp)
            {
                return GetExceptionResponse(exp);
            }
        }

        /// <summary>
        /// The third and fourth Audit arguments name a route parameter and a parameter property
        /// path of this action, here the new database name, or are empty when none applies.
        /// </summary>
        [Route("{serverRoleId:int:min(1)}/mailbox-databases")]
        [HttpPost]
        [ValidateModel]
        [Audit("ExgConfs", "AddExgMailboxDatabase", "", "mailboxDto.MailboxDatabaseName")]
        public HttpResponseMessage AddExgMailboxDatabase(int serverRoleId, ExgAddMailboxDatabaseDto mailboxDto)
        {
            try
            {
                var results = _exchangeTransaction.AddExgMailboxDatabase(mailboxDto, serverRoleId);
                return Request.CreateResponse(HttpStatusCode.OK, results);
            }
            catch (Exception exp)
            {
                return GetExceptionResponse(exp);
            }
        }

        [Route("{serverRoleId:int:min(1)}/mailbox-databases")]
        [HttpPut]
        [ValidateModel]
        [Audit("ExgConfs", "UpdateExgMailboxDatabase", "", "pfMailboxDto.MailboxDatabaseName")]
        public HttpResponseMessage UpdateExgMailboxDatabase(int serverRoleId, ExgUpdateMailboxDatabaseDto pfMailboxDto)
        {
            try
            {
                // serverRoleId only has to match the route; it is not passed on, so the update is
                // identified by the DTO contents alone.
                var results = _exchangeTransaction.UpdateExgMailboxDatabase(pfMailboxDto);
                return Request.CreateResponse(HttpStatusCode.OK, results);
            }
            catch (Exception exp)
            {
                return GetExceptionResponse(exp);
            }
        }

        /// <summary>
        /// The database name comes from the URL path, so it is bound as a string segment rather
        /// than from a body, and the audit entry uses that segment.
        /// </summary>
        [Route("{serverRoleId:int:min(1)}/mailbox-databases/{mailboxDatabaseName}")]
        [HttpDelete]
        [Audit("ExgConfs", "DeleteExgMailboxDatabase", "", "mailboxDatabaseName")]
        public HttpResponseMessage DeleteExgMailboxDatabase(int serverRoleId, string mailboxDatabaseName)
        {
            try
            {
                var results = _exchangeTransaction.DeleteExgMailboxDatabase(mailboxDatabaseName, serverRoleId);
                return Request.CreateResponse(HttpStatusCode.OK, results);
            }
            catch (Exception exp)
            {
                return GetExceptionResponse(exp);
            }
        }
        #endregion

        #region  Public Folder Mailbox        

        /// <summary>
        /// Unlike the other routes in this class, serverRoleId here accepts 0, so
        /// exchange/0/public-folder-mailboxes matches.
        /// </summary>
        [Route("{serverRoleId:int:min(0)}/public-folder-mailboxes")]
        [Route("{serverRoleId:int:min(0)}/public-folder-mailboxes/{userId:int:min(0)}")]
        [HttpGet]
        public HttpResponseMessage GetAllExgPfMailBoxes(int serverRoleId, int userId = 0)
        {
            try
            {
                int conditionalApiUserId = GetDelegationRecord(userId, ArtifactEnum.Exchange);

                // Argument order is serverRoleId, userId, then the delegation id, which differs
                // from the mailbox database list call above.
                var mailboxes = _exchangeTransaction.GetAllExgPfMailBoxes(serverRoleId, userId, conditionalApiUserId);
                return Request.CreateResponse(HttpStatusCode.OK, mailboxes);
            }
            catch (Exception exp)
            {
                return GetExceptionResponse(exp);
            }
        }

        [Route("{serverRoleId:int:min(1)}/public-folder-mailboxes")]
        [HttpPost]
        [ValidateModel]
        [Audit("ExgConfs", "AddExgPfMailBox", "", "pfMailboxDto.PfMailboxName")]
        public HttpResponseMessage AddExgPfMailBox(int serverRoleId, ExchangePfMailboxDto pfMailboxDto)
        {
            try
            {
                var results = _exchangeTransaction.AddExgPfMailBox(pfMailboxDto, serverRoleId);
                return Request.CreateResponse(HttpStatusCode.OK, results);
            }
            catch (Exception exp)
            {
                return GetExceptionResponse(exp);
            }
        }

        [Route("{serverRoleId:int:min(1)}/public-folder-mailboxes")]
        [HttpPut]
        [ValidateModel]
        [Audit("ExgConfs", "UpdateExgPfMailBox", "", "pfMailboxDto.PfMailboxName")]
        public HttpResponseMessage UpdateExgPfMailBox(int serverRoleId, UpdateExchangePfMailboxDto pfMailboxDto)
        {
            try
            {
                // As with the mailbox database update, serverRoleId is matched by the route but
                // not passed to the transaction.
                var results = _exchangeTransaction.UpdateExgPfMailBox(pfMailboxDto);
                return Request.CreateResponse(HttpStatusCode.OK, results);
            }
            catch (Exception exp)
            {
                return GetExceptionResponse(exp);
            }
        }

        [Route("{serverRoleId:int:min(1)}/public-folder-mailboxes/{pfMailboxName}")]
        [HttpDelete]
        [Audit("ExgConfs", "DeleteExgPfMailBox", "", "pfMailboxName")]
        public HttpResponseMessage DeleteExgPfMailBox(int serverRoleId, string pfMailboxName)
        {
            try
            {
                var results = _exchangeTransaction.DeleteExgPfMailBox(pfMailboxName, serverRoleId);
                return Request.CreateResponse(HttpStatusCode.OK, results);
            }
            catch (Exception exp)
            {
                return GetExceptionResponse(exp);
            }
        }

        /// <summary>
        /// Assignment shares the base path of the public folder mailbox routes but is distinguished
        /// by the literal assign segment and the PUT verb; the audit entry records no parameter or
        /// property.
        /// </summary>
        [Route("{serverRoleId:int:min(1)}/public-folder-mailboxes/assign")]
        [HttpPut]
        [Audit("ExgConfs", "AssignExgPfMailBoxes", "", "")]
        public HttpResponseMessage AssignExgPfMailBoxes(int serverRoleId, AssignExchangePfMailboxDto pfMailboxDto)
        {
            try
            {
                // The whole DTO and the server role go to the transaction, which decides how
                // mailboxes are assigned; its result is returned with 200 whatever it reports.
                var results = _exchangeTransaction.AssignExgPfMailboxes(pfMailboxDto, serverRoleId);
                return Request.CreateResponse(HttpStatusCode.OK, results);
            }
            catch (Exception exp)
            {
                return GetExceptionResponse(exp);
            }
        }

        #endregion

        #region  ActiveSyncPolicy Methods

        [Route("{serverRoleId:int:min(1)}/activesync-policies")]
        [HttpGet]
        public HttpResponseMessage ActiveSyncPolicies([FromUri] int serverRoleId)
        {
            try
            {
                // Returns the policy list for the server role; a single policy is fetched through
                // GetActiveSyncPolicy further down.
                var results = _exchangeTransaction.GetActiveSyncPolicies(serverRoleId);
                return Request.CreateResponse(HttpStatusCode.OK, results);
            }
            catch (Exception exp)
            {
                return GetExceptionResponse(exp);
            }
        }

        [Route("{serverRoleId:int:min(1)}/activesync-policies")]
        [HttpPost]
        [ValidateModel]
        [Audit("ExgConfs", "AddActiveSyncPolicy", "", "policyDto.Name")]
        public HttpResponseMessage AddActiveSyncPolicy(int serverRoleId, ActiveSyncPolicyDto policyDto)
        {
            try
            {
                var results = _exchangeTransaction.AddActiveSyncPolicy(serverRoleId, policyDto);
                return Request.CreateResponse(HttpStatusCode.OK, results);
            }
            catch (Exception exp)
            {
                return GetExceptionResponse(exp);
            }
        }

        [Route("{serverRoleId:int:min(1)}/activesync-policies")]
        [HttpPut]
        [ValidateModel]
        [Audit("ExgConfs", "UpdateActiveSyncPolicy", "", "policyDto.Name")]
        public HttpResponseMessage UpdateActiveSyncPolicy(int serverRoleId, ActiveSyncPolicyDto policyDto)
        {
            try
            {
                var results = _exchangeTransaction.UpdateActiveSyncPolicy(serverRoleId, policyDto);
                return Request.CreateResponse(HttpStatusCode.OK, results);
            }
            catch (Exception exp)
            {
                return GetExceptionResponse(exp);
            }
        }

        /// <summary>
        /// The literal set-default segment is used only with PUT; the DELETE and GET routes with
        /// {policyName} take other verbs, so the two do not collide for PUT requests.
        /// </summary>
        [Route("{serverRoleId:int:min(1)}/activesync-policies/set-default")]
        [HttpPut]
        [ValidateModel]
        [Audit("ExgConfs", "SetDefaultActiveSyncPolicy", "", "policyDto.Name")]
        public HttpResponseMessage SetDefaultActiveSyncPolicy(int serverRoleId, DefaultASyncPolicyDto policyDto)
        {
            try
            {
                // Only the policy name is taken from the DTO; if the action is reached with a null
                // body, this access throws and the catch block produces the response.
                var results = _exchangeTransaction.SetDefaultActiveSyncPolicy(serverRoleId, policyDto.Name);
                return Request.CreateResponse(HttpStatusCode.OK, results);
            }
            catch (Exception exp)
            {
                return GetExceptionResponse(exp);
            }
        }

        /// <summary>
        /// The policy name is taken from the path, so DELETE exchange/1/activesync-policies/P
        /// removes policy P on server role 1.
        /// </summary>
        [Route("{serverRoleId:int:min(1)}/activesync-policies/{policyName}")]
        [HttpDelete]
        [Audit("ExgConfs", "DeleteActiveSyncPolicy", "", "policyName")]
        public HttpResponseMessage DeleteActiveSyncPolicy(int serverRoleId, string policyName)
        {
            try
            {
                var results = _exchangeTransaction.DeleteActiveSyncPolicy(serverRoleId, policyName);
                return Request.CreateResponse(HttpStatusCode.OK, results);
            }
            catch (Exception exp)
            {
                return GetExceptionResponse(exp);
            }
        }

        [Route("{serverRoleId:int:min(1)}/activesync-policies/{policyName}")]
        [HttpGet]
        public HttpResponseMessage GetActiveSyncPolicy(int serverRoleId, string policyName)
        {
            try
            {
                var results = _exchangeTransaction.GetActiveSyncPolicy(serverRoleId, policyName);
                return Request.CreateResponse(HttpStatusCode.OK, results);
            }
            catch (Exception exp)
            {
                return GetExceptionResponse(exp);
            }
        }

        #endregion

        #region OutLook Methods

        /// <summary>
        /// With the shorter route casServer keeps its default, and that value is passed to the
        /// transaction as is; the transaction decides how to treat it.
        /// </summary>
        [Route("{serverRoleId:int:min(1)}/outlook-anywhere")]
        [Route("{serverRoleId:int:min(1)}/outlook-anywhere/{casServer}")]
        [HttpGet]
        public HttpResponseMessage GetOutlookAnywhereServers(int serverRoleId, string casServer = "")
        {
            try
            {
                var results = _exchangeTransaction.GetOutlookAnywhereServers(serverRoleId, casServer);
                return Request.CreateResponse(HttpStatusCode.OK, results);
            }
            catch (Exception exp)
            {
                return GetExceptionResponse(exp);
            }
        }

        [Route("{serverRoleId:int:min(1)}/outlook-anywhere")]
        [HttpPut]
        [Audit("ExgConfs", "UpdateOutlookAnywhere", "", "outlookAnywhr.HostName")]
        public HttpResponseMessage UpdateOutlookAnywhere(int serverRoleId, OutlookAnywhrDto outlookAnywhr)
        {
            try
            {
                // The DTO comes first and serverRoleId second here, the reverse of the ActiveSync
                // calls above.
                var results = _exchangeTransaction.UpdateOutlookAnywhere(outlookAnywhr, serverRoleId);
                return Request.CreateResponse(HttpStatusCode.OK, results);
            }
            catch (Exception exp)
            {
                return GetExceptionResponse(exp);
            }
        }

        #endregion

        #region Exg AD User Sync Status & Mailbox database name

        /// <summary>
        /// Search criteria bind from the query string through FromUri, and ValidateModel checks
        /// them before the transaction is called.
        /// </summary>
        [Route("organizations-settings")]
        [HttpGet]
        [ValidateModel]
        public HttpResponseMessage GetAllExchangeOrganizations([FromUri] OrganizationSyncSearchDto orgSearch)
        {
            try
            {
                var records = _exchangeTransaction.GetAllExchangeOrganizations(orgSearch);
                return Request.CreateResponse(HttpStatusCode.OK, records);
            }
            catch (Exception exp)
            {
                return GetExceptionResponse(exp);
            }
        }

        /// <summary>
        /// The route name lets other code build this URL by name; organizationId 0 is accepted here
        /// while the PUT routes below require at least 1.
        /// </summary>
        [Route("organizations-settings/{organizationId:int:min(0)}", Name = "GetOrganizationSyncDetails")]
        [HttpGet]
        public HttpResponseMessage GetOrganizationSyncDetails(int organizationId)
        {
            try
            {
                var records = _exchangeTransaction.GetOrganizationSyncDetails(organizationId);
                return Request.CreateResponse(HttpStatusCode.OK, records);
            }
            catch (Exception exp)
            {
                return GetExceptionResponse(exp);
            }
        }

        /// <summary>
        /// Saves the mailbox database chosen for the organization's sync; the audit entry records
        /// both the organization id and the database name from the body.
        /// </summary>
        [Route("organizations-settings/{organizationId:int:min(1)}")]
        [HttpPut]
        [Audit("ExgConfs", "SaveSyncMailboxDatabase", "organizationId", "input.MailboxDatabaseName")]
        public HttpResponseMessage SaveSyncMailboxDatabase(int organizationId, ExgUpdateOrganizationADSyncDto input)
        {
            try
            {
                var results = _exchangeTransaction.SaveSyncMailboxDatabase(organizationId, input);
                return Request.CreateResponse(HttpStatusCode.OK, results);
            }
            catch (Exception exp)
            {
                return GetExceptionResponse(exp);
            }
        }

        /// <summary>
        /// This action and the two that follow share one base path and are told apart only by their
        /// literal last segment.
        /// </summary>
        [Route("organizations-settings/{organizationId:int:min(1)}/resource-sync")]
        [HttpPut]
        [Audit("ExgConfs", "UpdateResourceSyncStatus", "organizationId", "")]
        public HttpResponseMessage UpdateResourceSyncStatus(int organizationId, ExgUpdateOrganizationADSyncDto input)
        {
            try
            {
                // The same DTO type as SaveSyncMailboxDatabase and UpdateADSyncStatus is passed,
                // and the transaction method chosen decides which fields matter.
                var results = _exchangeTransaction.UpdateResourceSyncStatus(organizationId, input);
                return Request.CreateResponse(HttpStatusCode.OK, results);
            }
            catch (Exception exp)
            {
                return GetExceptionResponse(exp);
            }
        }

        [Route("organizations-settings/{organizationId:int:min(1)}/ad-sync")]
        [HttpPut]
        [Audit("ExgConfs", "UpdateADSyncStatus", "organizationId", "")]
        public HttpResponseMessage UpdateADSyncStatus(int organizationId, ExgUpdateOrganizationADSyncDto input)
        {
            try
            {
                // Updates the AD sync status for the organization from the body; the result is
                // returned with 200 whatever it reports.
                var results = _exchangeTransaction.UpdateADSyncStatus(organizationId, input);
                return Request.CreateResponse(HttpStatusCode.OK, results);
            }
            catch (Exception exp)
            {
                return GetExceptionResponse(exp);
            }
        }

        [Route("organizations-settings/{organizationId:int:min(1)}/mailboxdb-sync")]
        [HttpPut]
        [Audit("ExgConfs", "UpdateMailboxDatabaseName", "organizationId", "")]
        public HttpResponseMessage UpdateMailboxDatabaseName(int organizationId)
        {
            try
            {
                // Takes no body at all; the organization id from the route is the only input
                // passed to the transaction.
                var results = _exchangeTransaction.UpdateMailboxDatabaseName(organizationId);
                return Request.CreateResponse(HttpStatusCode.OK, results);
            }
            catch (Exception exp)
            {
                return GetExceptionResponse(exp);
            }
        }
        #endregion
    }
}
