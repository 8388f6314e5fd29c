using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using BRARENEX.Common.Helpers;
using BRARENEX.Provisioning.Endpoints.ExchangeResourceMailboxEndPoint;
using BRARENEX.Workflow.Apis.Attributes.Filters;
using BRARENEX.Workflow.Apis.Models.Exchange;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;
using BRARENEX.Common.Logging;
using System.Linq;

namespace BRARENEX.Workflow.Apis.Controllers
{
    /// <summary>
    /// [ValidateRights] at class level runs for every action here, in addition to the
    /// VerifyUserAccess and VerifyOperationAccess calls each action makes itself. All routes sit
    /// under exchange/resource-mailboxes, and every id segment is constrained to int:min(1).
    /// </summary>
    [ValidateRights]
    [RoutePrefix("exchange/resource-mailboxes")]
    public class ExchangeResourceMailboxController : BaseController
    {
        #region Begin - local variables
        /// <summary>
        /// All five transactions are readonly and assigned only in the constructor. They are shared
        /// by every action of one controller instance.
        /// </summary>
        private readonly IUserPermissionsTransaction _userPermTransaction;
        private readonly IExgMailboxTransaction _mailboxTransaction;
        private readonly IExchangeResourceMailboxTransaction _exgResourceMailboxTransaction;
        /// <summary>
        /// Create uses this to link the newly created mailbox to the executing user's organization.
        /// </summary>
        private readonly IOrganizationTransaction _organizationTransaction;
        private readonly IExgConfTransaction _exchangeTransaction;
        #endregion
        #region Begin - Constructors
        /// <summary>
        /// Stores the injected transactions as given. No argument is checked for null here, so a
        /// null one shows up only when an action uses it.
        /// </summary>
        public ExchangeResourceMailboxController(IExgMailboxTransaction imailboxTransaction,
            IUserPermissionsTransaction userPermTransaction,
            IExchangeResourceMailboxTransaction exgResourceMailboxTransaction,
            IOrganizationTransaction organizationTransaction,
            IExgConfTransaction exchangeTransaction)
        {
            _mailboxTransaction = imailboxTransaction;
            _userPermTransaction = userPermTransaction;
            _exgResourceMailboxTransaction = exgResourceMailboxTransaction;
            _organizationTransaction = organizationTransaction;
            _exchangeTransaction = exchangeTransaction;
        }
        #endregion


        #region Begin - Manage Resource Mailbox

        /// <summary>
        ///  This method serves POST /exchange/resource-mailboxes
        /// </summary>
        /// <param name="input">Resource Mailbox to create</param>
        /// <returns>HttpResponse</returns>
        /// <response code="201">Resource Mailbox Created</response>
        /// <response code="406">Validation Error</response>
        /// <response code="500">Thrown Exception</response>
        [HttpPost]
        [Route("")]
        [ValidateModel]
        [Audit("ExchangeResourceMailbox", "AddExchangeResourceMailbox", "", "input.DisplayName")]
        public HttpResponseMessage AddExchangeResourceMailbox(ExchangeResourceMailboxDto input)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            // Invalid input is rejected by [ValidateModel] before this body runs (documented as
            // 406). The audit attribute has an empty id key and uses input.DisplayName as its
            // detail, because the request carries no mailbox id yet.
            var createdMailbox = resourceMailboxEndPoint.CreateResourceMailbox(input);
            #endregion

            #region Begin - Link mailbox with parent organzation
            // The organization id and the api user id both come from the executing user, not from
            // the input. A new mailbox is therefore linked to the caller's own organization.
            // Linking needs the object returned by the create call, so this step cannot move ahead
            // of it.
            var linkSuccess = _organizationTransaction.AssociateExgMailbox(createdMailbox, executingUser.ConditionalApiUserId,
               executingUser.OrganizationId);
            // A false result does not undo the creation. The mailbox stays created, the throw
            // skips the success log and the 201, and the caller gets an error response (documented
            // as 500) although the mailbox exists, as the message text says.
            if (!linkSuccess)
            {
                //Link Exg mailbox to organization failed
                throw new Exception("Mailbox created but failed to link mailbox to organization.");
            }
            #endregion

            #region Begin - Log
            //Log success
            LogOperationSuccess(LogActionTypeEnum.Add, LogTypeEnum.ExchangeMailbox, createdMailbox.ExgMailboxId, input);
            #endregion
            // Created (201) with the created mailbox as the body. The client gets the new
            // ExgMailboxId here without a second request.
            var response = Request.CreateResponse(HttpStatusCode.Created, createdMailbox);
            // Url.Link resolves the route named "GetResourceMailboxDetails" on the GET action, and
            // the key exgMailboxId must match that action's parameter name. If the route is
            // renamed, every create fails at this point after the mailbox is already created,
            // linked and logged. For example, ExgMailboxId 42 gives an absolute URL ending in
            // /exchange/resource-mailboxes/42, built on the host of the current request.
            string uri = Url.Link("GetResourceMailboxDetails", new { exgMailboxId = createdMailbox.ExgMailboxId });
            // The Uri constructor without a UriKind needs the absolute URL that Url.Link produces.
            // If ExgMailboxId came back as 0, the int:min(1) constraint would not match, Url.Link
            // would return null, and this line would throw after all the work above has completed.
            response.Headers.Location = new Uri(uri);
            return response;

        }

        /// <summary>
        ///  This method serves GET /exchange/resource-mailboxes/{exgMailboxId}
        /// </summary>
        /// <param name="exgMailboxId">ExgMailbox Id</param>
        /// <returns>HttpResponse</returns>
        /// <response code="200">Retrieved Resource Mailbox</response>
        /// <response code="403">Permission Denied</response>
        /// <response code="404">No Resource Mailbox Found</response>
        /// <response code="500">Thrown Exception</response>
        [HttpGet]
        [Route("{exgMailboxId:int:min(1)}", Name = "GetResourceMailboxDetails")]
        public HttpResponseMessage GetResourceMailboxDetails(int exgMailboxId)
        {

            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            // The controller makes no existence or ownership check of its own. The 403 and 404
            // listed above must come from the endpoint or a filter, because once this call
            // returns, the answer is always 200.
            var resMailbox = resourceMailboxEndPoint.GetResourceMailbox(exgMailboxId);
            #endregion

            // Whatever the endpoint returns is sent as the body with 200, null included.
            return Request.CreateResponse(HttpStatusCode.OK, resMailbox);
        }

        /// <summary>
        ///  This method serves GET /exchange/resource-mailboxes
        /// </summary>
        /// <param name="searchDto">Search parameters</param>
        /// <returns>HttpResponse</returns>
        [HttpGet]
        [ValidateModel]
        [Route("")]
        public HttpResponseMessage GetAllExchangeResourceMailboxs([FromUri] ExchangeResourceMailboxSearchDto searchDto)
        {
            #region Begin- Log In

            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);

            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            // Query-string values are bound into searchDto ([FromUri]), and [ValidateModel] checks
            // them before this body runs. The DTO goes to the endpoint unchanged.
            var resMailbox = resourceMailboxEndPoint.GetAllResourceMailbox(searchDto);
            #endregion

            // An empty result is still answered with 200, not 404.
            return Request.CreateResponse(HttpStatusCode.OK, resMailbox);
        }
        /// <summary>
        /// This method serves PUT /exchange/resource-mailboxes/{exgMailboxId:int:min(1)}/enable-disable
        /// </summary>
        /// <param name="exgMailboxId">Exchange resource mailbox ID</param>        
        /// <param name="input">Status to resource mailbox</param>
        /// <returns>HttpResponse</returns>
        /// <response code="200">Resource Mailbox Enabled/Disabled</response>
        /// <response code="403">Permission Denied</response>
        /// <response code="404">No Resource Mailbox Found</response>
        /// <response code="500">Thrown Exception</response>
        [HttpPut]
        [Route("{exgMailboxId:int:min(1)}/enable-disable")]
        [ValidateModel]
        [Audit("ExchangeResourceMailbox", "UpdateExchangeResourceMailbox", "exgMailboxId", "")]
        public HttpResponseMessage UpdateExchangeResourceMailbox(int exgMailboxId, ExgMailboxEnableDisableDto input)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            // The success log is written only after this call returns. If the endpoint throws, the
            // exception skips it and the log holds just the start entry for loggerGuid. The change
            // is logged as an Edit; there is no separate enable or disable action type.
            resourceMailboxEndPoint.UpdateResourceMailbox(exgMailboxId, input);
            #endregion

            #region Begin - Log
            //Log success
            LogOperationSuccess(LogActionTypeEnum.Edit, LogTypeEnum.ExchangeMailbox, exgMailboxId, input);
            #endregion
            // 200 without a body. The new state has to be read back with GET.
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>
        ///  This method serves DELETE /exchange/resource-mailboxes/{exgMailboxId:int:min(1)}
        /// </summary>
        /// <param name="exgMailboxId">ExgMailbox Id</param>
        /// <returns>HttpResponse</returns>
        /// <response code="200">Deleted Mailbox</response>
        /// <response code="403">Permission Denied</response>
        /// <response code="404">No Mailbox Found</response>
        /// <response code="500">Thrown Exception</response>
        [HttpDelete]
        [Route("{exgMailboxId:int:min(1)}")]
        [Audit("ExchangeResourceMailbox", "DeleteExchangeResourceMailbox", "exgMailboxId", "")]
        public HttpResponseMessage DeleteExchangeResourceMailbox(int exgMailboxId)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            // Delete takes no DTO, so the success entry below carries only the id and the Delete
            // action type.
            resourceMailboxEndPoint.DeleteResourceMailbox(exgMailboxId);
            #endregion

            #region Begin - Log
            //Log success
            LogOperationSuccess(LogActionTypeEnum.Delete, LogTypeEnum.ExchangeMailbox, exgMailboxId);
            #endregion
            // Answers 200 rather than 204, matching the response code documented above.
            return Request.CreateResponse(HttpStatusCode.OK);
        }
        #endregion


        #region Begin - Manage Archival Mailbox


        /// <summary>
        ///  This method serves POST /exchange/resource-mailboxes/{mailboxId:int:min(1)}/archive-mailbox
        /// </summary>
        /// <param name="mailboxId">Mailbox Id</param>
        /// <param name="arcMbxDet">Archive mailbox details</param>
        /// <returns>HttpResponse</returns>
        /// <response code="200">Archive Mailbox Created</response>
        /// <response code="403">Permission Denied</response>
        /// <response code="404">No Resource Mailbox Found</response>
        /// <response code="500">Thrown Exception</response>
        [HttpPost]
        [Route("{mailboxId:int:min(1)}/archive-mailbox")]
        [ValidateModel]
        [Audit("ExchangeResourceMailbox", "AddArchiveResourceMailbox", "mailboxId", "")]
        public HttpResponseMessage AddArchiveResourceMailbox(int mailboxId, CreateArchiveMailboxDto arcMbxDet)
        {

            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var archiveMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            // Creating an archive answers 200, not 201, and sets no Location header. The success
            // entry is an Edit of the parent mailbox (LogTypeEnum.ExchangeMailbox), not an Add.
            archiveMailboxEndPoint.CreateArchiveResourceMailbox(mailboxId, arcMbxDet);
            #endregion

            #region Begin - Log
            //Log success
            LogOperationSuccess(LogActionTypeEnum.Edit, LogTypeEnum.ExchangeMailbox, mailboxId, arcMbxDet);
            #endregion


            // No body is returned. Archive settings are read back through the GET on the same
            // path.
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>
        ///  This method serves GET /exchange/resource-mailboxes/{mailboxId:int:min(1)}/archive-mailbox
        /// </summary>
        /// <param name="mailboxId">Mailbox Id</param>
        /// <returns>HttpResponse</returns>
        /// <response code="200">Retrieved Archive Mailbox Settings</response>
        /// <response code="403">Permission Denied</response>
        /// <response code="404">No Resource Mailbox Found</response>
        /// <response code="500">Thrown Exception</response>
        [HttpGet]
        [Route("{mailboxId:int:min(1)}/archive-mailbox")]
        public HttpResponseMessage GetArchiveResourceMailboxSettings(int mailboxId)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var archiveMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            // A read-only call. Nothing is audited, and no success entry is written for it.
            var archivalMbxStatus = archiveMailboxEndPoint.GetArchiveResourceMailboxSettings(mailboxId);
            #endregion

            return Request.CreateResponse(HttpStatusCode.OK, archivalMbxStatus);
        }

        /// <summary>
        ///  This method serves PUT /exchange/resource-mailboxes/{mailboxId:int:min(1)}/archive-mailbox
        /// </summary>
        /// <param name="mailboxId">Mailbox Id</param>
        /// <param name="arcMbxDet">Archive mailbox details</param>
        /// <returns>HttpResponse</returns>
        /// <response code="200">Archive Mailbox Updated</response>
        /// <response code="403">Permission Denied</response>
        /// <response code="404">No Resource Mailbox Found</response>
        /// <response code="500">Thrown Exception</response>
        [HttpPut]
        [Route("{mailboxId:int:min(1)}/archive-mailbox")]
        [ValidateModel]
        [Audit("ExchangeResourceMailbox", "UpdateArchiveResourceMailbox", "mailboxId", "")]
        public HttpResponseMessage UpdateArchiveResourceMailbox(int mailboxId, UpdateArchiveMailboxDto arcMbxDet)
        {

            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var archiveMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            // Changes archive settings only. Enabling or disabling the archive goes through the
            // separate enable-disable route, which passes a single flag.
            archiveMailboxEndPoint.UpdateArchiveResourceMailbox(mailboxId, arcMbxDet);
            #endregion

            #region Begin - Log
            //Log success
            LogOperationSuccess(LogActionTypeEnum.Edit, LogTypeEnum.ExchangeMailbox, mailboxId, arcMbxDet);
            #endregion

            // 200 without a body, like the other archive writes.
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>
        ///  This method serves PUT /exchange/resource-mailboxes/{mailboxId:int:min(1)}/archive-mailbox/enable-disable
        /// </summary>
        /// <param name="mailboxId">Mailbox Id</param>
        /// <param name="arcMbxDet">Archive mailbox status</param>
        /// <returns>HttpResponse</returns>
        /// <response code="200">Archive Mailbox Enabled/Disabled</response>
        /// <response code="403">Permission Denied</response>
        /// <response code="404">No Resource Mailbox Found</response>
        /// <response code="500">Thrown Exception</response>
        [HttpPut]
        [Route("{mailboxId:int:min(1)}/archive-mailbox/enable-disable")]
        [ValidateModel]
        [Audit("ExchangeResourceMailbox", "UpdateArchiveResourceMailboxStatus", "mailboxId", "arcMbxDet.IsDisabledArchiveMailbox")]
        public HttpResponseMessage UpdateArchiveResourceMailboxStatus(int mailboxId, UpdateArchiveMailboxStatusDto arcMbxDet)
        {

            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var archiveMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            // Only the IsDisabledArchiveMailbox flag reaches the endpoint; no other field of
            // arcMbxDet is passed on. The whole object still goes into the success log, and the
            // audit attribute records just the flag.
            archiveMailboxEndPoint.UpdateArchiveResourceMailboxStatus(mailboxId, arcMbxDet.IsDisabledArchiveMailbox);
            #endregion

            #region Begin - Log
            //Log success
            LogOperationSuccess(LogActionTypeEnum.Edit, LogTypeEnum.ExchangeMailbox, mailboxId, arcMbxDet);
            #endregion
            // Same response whether the archive was enabled or disabled. The caller knows which
            // one from the flag it sent.
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        #endregion

        #region Begin - General Properties

        /// <summary>
        /// This method updates the resource mailbox general properties
        /// </summary>
        /// <param name="mailboxId">Mailbox Id</param>
        /// <param name="input">General properties</param>
        /// <returns>HttpResponse</returns>
        [Route("{mailboxId:int:min(1)}/general-properties")]
        [HttpPut]
        [Audit("ExchangeResourceMailbox", "UpdateExchangeResourceMailboxGeneralProperties", "mailboxId", "")]
        [ValidateModel]
        public HttpResponseMessage UpdateExchangeResourceMailboxGeneralProperties(int mailboxId,
            UpdateUserGeneralPropertiesDto input)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMbxEp = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            // Takes UpdateUserGeneralPropertiesDto. A change to that type's validation attributes
            // changes what [ValidateModel] lets through on this route.
            resourceMbxEp.UpdateResourceMailboxGeneralProperties(mailboxId, input);
            #endregion

            #region Begin - Log
            //Log success
            LogOperationSuccess(LogActionTypeEnum.Edit, LogTypeEnum.ExchangeMailbox, mailboxId, input);
            #endregion
            // 200 without a body. The GET named GetExchangeResourceMailboxGeneralProperties
            // returns the updated values.
            return Request.CreateResponse(HttpStatusCode.OK);
        }


        /// <summary>
        /// Get resource mailbox general properties
        /// </summary>
        /// <param name="mailboxId">Mailbox Id</param>
        /// <returns>Response Message</returns>
        /// <response code="200">General properties</response>
        /// <response code="500">Thrown Exception</response>
        [Route("{mailboxId:int:min(1)}/general-properties", Name = "GetExchangeResourceMailboxGeneralProperties")]
        [HttpGet]
        public HttpResponseMessage GetExchangeResourceMailboxGeneralProperties(int mailboxId)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMbxEp = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            // Returns the properties as the endpoint builds them; the controller adds nothing.
            var output = resourceMbxEp.GetResourceMailboxGeneralProperties(mailboxId);
            #endregion

            // Always 200 once the endpoint returns; errors arrive as exceptions from the call
            // above.
            return Request.CreateResponse(HttpStatusCode.OK, output);
        }


        /// <summary>
        ///This method used to get advanced properties of a Exchange Resource Mailbox
        /// </summary>
        /// <param name="mailboxId">Mailbox Id</param>
        /// <returns>HttpResponse</returns>
        [Route("{mailboxId:int:min(1)}/advanced-properties", Name = "GetExchangeResourceMailboxAdvancedProperties")]
        [HttpGet]
        public HttpResponseMessage GetExchangeResourceMailboxAdvancedProperties(int mailboxId)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            // Read-only, so no audit attribute and no success log.
            var output = resourceMailboxEndPoint.GetAdvancedPropertiesOfResourceMailbox(mailboxId);
            #endregion
            // The result from the endpoint is sent as the body unchanged.
            return Request.CreateResponse(HttpStatusCode.OK, output);
        }

        /// <summary>
        /// This method update the advanced properties of a Exchange Resource Mailbox
        /// </summary>
        /// <param name="mailboxId">Mailbox Id</param>
        /// <param name="input">Advanced properties</param>
        /// <returns>HttpResponse</returns>
        [Route("{mailboxId:int:min(1)}/advanced-properties")]
        [HttpPut]
        [ValidateModel]
        [Audit("ExchangeResourceMailbox", "UpdateExchangeResourceMailboxAdvancedProperties", "mailboxId", "")]
        public HttpResponseMessage UpdateExchangeResourceMailboxAdvancedProperties(int mailboxId,
            UserMailboxAdvancedPropertiesDto input)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            // Takes UserMailboxAdvancedPropertiesDto. Its validation attributes decide what
            // reaches this call, and the whole object is written to the success log.
            resourceMailboxEndPoint.UpdateAdvancedPropertiesOfResourceMailbox(mailboxId, input);
            #endregion
            #region Begin - Log
            //Log success
            LogOperationSuccess(LogActionTypeEnum.Edit, LogTypeEnum.ExchangeMailbox, mailboxId, input);
            #endregion
            // 200 without a body.
            return Request.CreateResponse(HttpStatusCode.OK);
        }






        #endregion
        #region Begin - Email Addresses


        /// <summary>
        /// This method used to get Resource Mailbox Assigned Email Addresses
        /// </summary>
        /// <param name="mailboxId">Mailbox Id</param>
        /// <returns>HttpResponse</returns>
        [HttpGet]
        [Route("{mailboxId:int:min(1)}/email-addresses")]
        public HttpResponseMessage GetResourceMailboxEmailAddresses(int mailboxId)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            // Lists the addresses assigned to the mailbox as the endpoint returns them.
            var output = resourceMailboxEndPoint.GetResourceMailboxEmailAddresses(mailboxId);
            #endregion

            // 200 with that list, even when it is empty.
            return Request.CreateResponse(HttpStatusCode.OK, output);
        }


        /// <summary>
        /// This method to Add email addresses to Resource Mailbox
        /// </summary>
        /// <param name="mailboxId">Mailbox Id</param>
        /// <param name="mbxDet">Email address to add</param>
        /// <returns>HttpResponse</returns>
        [HttpPost]
        [Route("{mailboxId:int:min(1)}/email-addresses")]
        [ValidateModel]
        [Audit("ExchangeResourceMailbox", "AddResourceMailboxEmailAddresses", "mailboxId", "mbxDet.EmailAddress")]
        public HttpResponseMessage AddResourceMailboxEmailAddresses(int mailboxId, AddUserMailboxEmailAddressDto mbxDet)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            // POST on this path adds an address. PUT on the same path sets the primary address,
            // and DELETE removes one. The audit records mbxDet.EmailAddress as its detail.
            resourceMailboxEndPoint.AddResourceMailboxEmailAddres(mailboxId, mbxDet);
            #endregion

            #region Begin - Log
            //Log success
            LogOperationSuccess(LogActionTypeEnum.Edit, LogTypeEnum.ExchangeMailbox, mailboxId, mbxDet);
            #endregion
            // 200 without a body. The added address shows up in the GET on this path.
            return Request.CreateResponse(HttpStatusCode.OK);
        }


        /// <summary>
        /// This method to remove email addresses from Resource Mailbox
        /// </summary>
        /// <param name="mailboxId">Mailbox Id</param>
        /// <param name="mbxDet">Email address to remove</param>
        /// <returns>HttpResponse</returns>
        [HttpDelete]
        [Route("{mailboxId:int:min(1)}/email-addresses")]
        [Audit("ExchangeResourceMailbox", "DeleteResourceMailboxEmailAddresses", "mailboxId", "mbxDet.EmailAddress")]
        [ValidateModel]
        public HttpResponseMessage DeleteResourceMailboxEmailAddresses(int mailboxId, [FromUri] DeleteUserMailboxEmailAddressDto mbxDet)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            // The other DELETE actions in this controller read their input from the body. This one
            // binds mbxDet from the query string ([FromUri]), so the address to remove must be
            // sent as a query parameter. Its validation attributes are checked against query
            // values.
            resourceMailboxEndPoint.DeleteResourceMailboxEmailAddress(mailboxId, mbxDet);
            #endregion

            #region Begin - Log
            //Log success
            LogOperationSuccess(LogActionTypeEnum.Edit, LogTypeEnum.ExchangeMailbox, mailboxId, mbxDet);
            #endregion
            // 200 without a body, also when the request names an address.
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>
        /// This method set primary email address to Resource Mailbox
        /// </summary>
        /// <param name="mailboxId">Mailbox Id</param>
        /// <param name="mbxDet">Primary email address</param>
        /// <returns>HttpResponse</returns>
        [HttpPut]
        [Route("{mailboxId:int:min(1)}/email-addresses")]
        [ValidateModel]
        [Audit("ExchangeResourceMailbox", "SetPrimaryEmailAddresses", "mailboxId", "mbxDet.EmailAddress")]
        public HttpResponseMessage SetPrimaryEmailAddresses(int mailboxId, SetPrimaryEmailAddressDto mbxDet)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            // PUT here sets the primary address instead of replacing the list. The verb alone
            // selects the operation on this path, so the three verbs must keep their current
            // meaning.
            resourceMailboxEndPoint.SetPrimaryEmailAddressForResourceMailbox(mailboxId, mbxDet);
            #endregion

            #region Begin - Log
            //Log success
            LogOperationSuccess(LogActionTypeEnum.Edit, LogTypeEnum.ExchangeMailbox, mailboxId, mbxDet);
            #endregion
            // 200 without a body.
            return Request.CreateResponse(HttpStatusCode.OK);
        }




        #endregion

        #region Begin - Send On Behalf


        /// <summary>
        /// Get SendOn behalf users
        /// </summary>
        /// <param name="mailboxId">Mailbox Id</param>
        /// <returns>Response Message</returns>
        /// <response code="200">SendOn behalf Users</response>
        /// <response code="500">Thrown Exception</response>
        [Route("{mailboxId:int:min(1)}/send-on-behalf")]
        [ValidateModel]
        [HttpGet]
        public HttpResponseMessage GetResourceMailboxSendOnBehalfUsers(int mailboxId)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            //Call the end-point
            var sendOnBehalfUsers = resourceMailboxEndPoint.GetResourceMailboxSendOnBehalfUsers(mailboxId);
            #endregion

            // The send-on-behalf list is returned as the endpoint reports it, with 200.
            return Request.CreateResponse(HttpStatusCode.OK, sendOnBehalfUsers);
        }
        /// <summary>
        /// Add SendOn behalf users
        /// </summary>
        /// <param name="mailboxId">Mailbox Id</param>
        /// <param name="mbxDet">Recipients to add</param>
        /// <returns>Response Message</returns>
        /// <response code="200">SendOn behalf Users</response>
        /// <response code="500">Thrown Exception</response>
        [Route("{mailboxId:int:min(1)}/send-on-behalf")]
        [HttpPut]
        [ValidateModel]
        [Audit("ExchangeResourceMailbox", "AddResourceMailboxSendOnBehalfUsers", "mailboxId", "")]
        public HttpResponseMessage AddResourceMailboxSendOnBehalfUsers(int mailboxId, ExchangeRecipientListDto mbxDet)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            // PUT adds the listed recipients to send-on-behalf. Removal goes through DELETE on the
            // same path with the same DTO type.
            resourceMailboxEndPoint.AddResourceMailboxSendOnBehalfUsers(mailboxId, mbxDet);
            #endregion

            #region Begin - Log
            //Log success
            LogOperationSuccess(LogActionTypeEnum.Edit, LogTypeEnum.ExchangeMailbox, mailboxId, mbxDet);
            #endregion
            // 200 without a body. The audit attribute has no detail key, so only the mailbox id
            // identifies the change there; the full list is in the success log.
            return Request.CreateResponse(HttpStatusCode.OK);
        }
        /// <summary>
        /// Remove SendOn behalf users
        /// </summary>
        /// <param name="mailboxId">Mailbox Id</param>
        /// <param name="mbxDet">Recipients to remove</param>
        /// <returns>Response Message</returns>
        /// <response code="200">SendOn behalf Users</response>
        /// <response code="500">Thrown Exception</response>
        [Route("{mailboxId:int:min(1)}/send-on-behalf")]
        [HttpDelete]
        [Audit("ExchangeResourceMailbox", "RemoveResourceMailboxSendOnBehalfUsers", "mailboxId", "")]
        [ValidateModel]
        public HttpResponseMessage RemoveResourceMailboxSendOnBehalfUsers(int mailboxId,
            [FromBody] ExchangeRecipientListDto mbxDet)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            // The recipient list is read from the body of the DELETE request ([FromBody]), so a
            // client has to send a JSON body with this verb.
            resourceMailboxEndPoint.RemoveResourceMailboxSendOnBehalfUsers(mailboxId, mbxDet);
            #endregion

            #region Begin - Log
            //Log success
            LogOperationSuccess(LogActionTypeEnum.Edit, LogTypeEnum.ExchangeMailbox, mailboxId, mbxDet);
            #endregion
            // 200 without a body.
            return Request.CreateResponse(HttpStatusCode.OK);
        }


        #endregion

        #region Begin - Accepted Senders

        /// <summary>
        /// The int:min(1) constraint keeps non-numeric ids, 0, negative values and values beyond
        /// int.MaxValue away from every action in this controller. Segments such as "0", "-3" or
        /// "2147483648" make the route not match, so mailboxId is at least 1 in every action body.
        /// This GET returns the accepted senders as the endpoint reports them for the mailbox.
        /// </summary>
        [HttpGet]
        [Route("{mailboxId:int:min(1)}/accepted-senders")]
        [ValidateModel]
        public HttpResponseMessage GetResourceMailboxAcceptedSenders(int mailboxId)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            // The accepted-sender list comes back as the endpoint produced it.
            var acceptedSenders = resourceMailboxEndPoint.GetResourceMailboxAcceptedSenders(mailboxId);
            #endregion

            // 200 with the list.
            return Request.CreateResponse(HttpStatusCode.OK, acceptedSenders);
        }

        /// <summary>
        /// This method to add accepted senders.
        /// </summary>
        /// <param name="mailboxId">Mailbox Id</param>
        /// <param name="mbxDet">Senders to add</param>
        /// <returns>HttpResponse</returns>
        [HttpPut]
        [ValidateModel]
        [Route("{mailboxId:int:min(1)}/accepted-senders")]
        [Audit("ExchangeResourceMailbox", "AddResourceMailboxAcceptedSenders", "mailboxId", "")]
        public HttpResponseMessage AddResourceMailboxAcceptedSenders(int mailboxId, ExchangeRecipientListDto mbxDet)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            // PUT adds the listed senders to the accepted list; removal is done by DELETE on the
            // same path.
            resourceMailboxEndPoint.AddResourceMailboxAcceptedSenders(mailboxId, mbxDet);
            #endregion

            #region Begin - Log
            //Log success
            LogOperationSuccess(LogActionTypeEnum.Edit, LogTypeEnum.ExchangeMailbox, mailboxId, mbxDet);
            #endregion
            // 200 without a body.
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>
        ///  This method serves DELETE /exchange/resource-mailboxes/{mailboxId:int:min(1)}/accepted-senders
        /// </summary>
        /// <param name="mailboxId">Exchange resource mailbox id</param>
        /// <param name="mbxDet">Resource mailbox accepted sender details</param>
        /// <returns>HTTP response</returns>
        /// <response code="200">Accepted senders removed</response>
        /// <response code="403">Forbidden. No permissions</response>
        /// <response code="404">Mailbox not found</response>
        /// <response code="404">Accepted sender not found</response>
        /// <response code="500">Thrown exception</response>
        [HttpDelete]
        [Route("{mailboxId:int:min(1)}/accepted-senders")]
        [ValidateModel]
        [Audit("ExchangeResourceMailbox", "RemoveResourceMailboxAcceptedSenders", "mailboxId", "")]
        public HttpResponseMessage RemoveResourceMailboxAcceptedSenders(int mailboxId, [FromBody] ExchangeRecipientListDto mbxDet)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            // Senders to remove are read from the DELETE body. The 404 for an unknown sender,
            // documented above, has to come from the endpoint.
            resourceMailboxEndPoint.RemoveResourceMailboxAcceptedSenders(mailboxId, mbxDet);
            #endregion

            #region Begin - Log
            //Log success
            LogOperationSuccess(LogActionTypeEnum.Edit, LogTypeEnum.ExchangeMailbox, mailboxId, mbxDet);
            #endregion
            // 200 without a body.
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        #endregion

        #region Begin - Rejected Senders

        /// <summary>
        ///  This method serves GET /exchange/resource-mailboxes/{mailboxId:int:min(1)}/rejected-senders
        /// </summary>
        /// <param name="mailboxId">Exchange resource mailbox id</param>
        /// <returns>HTTP response</returns>
        /// <response code="200">Retrieved rejected senders</response>
        /// <response code="403">Forbidden. No permissions</response>
        /// <response code="404">Mailbox not found</response>
        /// <response code="500">Thrown exception</response>
        [HttpGet]
        [Route("{mailboxId:int:min(1)}/rejected-senders")]
        public HttpResponseMessage GetResourceMailboxRejectedSenders(int mailboxId)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            // Read-only: not audited and not success-logged.
            var rejectedSenders = resourceMailboxEndPoint.GetResourceMailboxRejectedSenders(mailboxId);
            #endregion

            // 200 with the rejected-sender list.
            return Request.CreateResponse(HttpStatusCode.OK, rejectedSenders);
        }

        /// <summary>
        /// This method to add rejected senders.
        /// </summary>
        /// <param name="mailboxId">Mailbox Id</param>
        /// <param name="mbxDet">Senders to add</param>
        /// <returns>HttpResponse</returns>
        [HttpPut]
        [Route("{mailboxId:int:min(1)}/rejected-senders")]
        [ValidateModel]
        [Audit("ExchangeResourceMailbox", "AddResourceMailboxRejectedSenders", "mailboxId", "")]
        public HttpResponseMessage AddResourceMailboxRejectedSenders(int mailboxId, ExchangeRecipientListDto mbxDet)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            // PUT adds to the rejected-sender list. It mirrors the accepted-senders route with the
            // same DTO type.
            resourceMailboxEndPoint.AddResourceMailboxRejectedSenders(mailboxId, mbxDet);
            #endregion

            #region Begin - Log
            //Log success
            LogOperationSuccess(LogActionTypeEnum.Edit, LogTypeEnum.ExchangeMailbox, mailboxId, mbxDet);
            #endregion
            // 200 without a body.
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>
        ///  This method serves DELETE /exchange/resource-mailboxes/{mailboxId:int:min(1)}/rejected-senders
        /// </summary>
        /// <param name="mailboxId">Exchange resource mailbox id</param>
        /// <param name="mbxDet">Resource mailbox rejected sender details</param>
        /// <returns>HTTP response</returns>
        /// <response code="200">Rejected senders removed</response>
        /// <response code="403">Forbidden. No permissions</response>
        /// <response code="404">Mailbox not found</response>
        /// <response code="404">Rejected sender not found</response>
        /// <response code="500">Thrown exception</response>
        [HttpDelete]
        [Route("{mailboxId:int:min(1)}/rejected-senders")]
        [Audit("ExchangeResourceMailbox", "RemoveResourceMailboxRejectedSenders", "mailboxId", "")]
        [ValidateModel]
        public HttpResponseMessage RemoveResourceMailboxRejectedSenders(int mailboxId, [FromBody] ExchangeRecipientListDto mbxDet)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            // The list is read from the DELETE body, as in the other removal routes that take
            // ExchangeRecipientListDto.
            resourceMailboxEndPoint.RemoveResourceMailboxRejectedSenders(mailboxId, mbxDet);
            #endregion

            #region Begin - Log
            //Log success
            LogOperationSuccess(LogActionTypeEnum.Edit, LogTypeEnum.ExchangeMailbox, mailboxId, mbxDet);
            #endregion
            // 200 without a body.
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        #endregion


        #region Begin - Full Access Permissions

        /// <summary>
        /// Get users have full access permission
        /// </summary>
        /// <param name="mailboxId">Mailbox Id</param>
        /// <returns>Response Message</returns>
        /// <response code="200">Get users have full access permission</response>
        /// <response code="500">Thrown Exception</response>
        [Route("{mailboxId:int:min(1)}/full-access-permissions")]
        [HttpGet]
        [ValidateModel]
        public HttpResponseMessage GetUserFullAccessPermission(int mailboxId)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling end point

            // The endpoint is built only after the access checks and the start log, because it
            // needs executingUser and the loggerGuid from LogOperationStart. Its own log entries
            // then belong to this request.
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            //Call the end-point
            var fullAccessPermissions = resourceMailboxEndPoint.GetResourceMailboxFullAccessPermissions(mailboxId);
            #endregion

            // 200 with the full-access holders as returned.
            return Request.CreateResponse(HttpStatusCode.OK, fullAccessPermissions);
        }

        /// <summary>
        /// This method to add users to Full Access.
        /// </summary>
        /// <param name="mailboxId">Mailbox Id</param>
        /// <param name="mbxDet">Users to add</param>
        /// <returns>HttpResponse</returns>
        [HttpPut]
        [Audit("ExchangeResourceMailbox", "AddUserFullAccessPermission", "mailboxId", "")]
        [Route("{mailboxId:int:min(1)}/full-access-permissions")]
        [ValidateModel]
        public HttpResponseMessage AddUserFullAccessPermission(int mailboxId, ExchangeRecipientListDto mbxDet)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            // PUT adds full-access permission for the listed recipients. DELETE on the same path
            // removes it.
            resourceMailboxEndPoint.AddResourceMailboxFullAccessPermissions(mailboxId, mbxDet);
            #endregion

            #region Begin - Log
            //Log success
            LogOperationSuccess(LogActionTypeEnum.Edit, LogTypeEnum.ExchangeMailbox, mailboxId, mbxDet);
            #endregion
            // 200 without a body.
            return Request.CreateResponse(HttpStatusCode.OK);
        }


        /// <summary>
        /// This method to remove users from Full Access.
        /// </summary>
        /// <param name="mailboxId">Mailbox Id</param>
        /// <param name="mbxDet">Users to remove</param>
        /// <returns>HttpResponse</returns>
        [HttpDelete]
        [ValidateModel]
        [Audit("ExchangeResourceMailbox", "RemoveUserFullAccessPermission", "mailboxId", "")]
        [Route("{mailboxId:int:min(1)}/full-access-permissions")]
        public HttpResponseMessage RemoveUserFullAccessPermission(int mailboxId, [FromBody] ExchangeRecipientListDto mbxDet)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            // Recipients to remove come from the DELETE body.
            resourceMailboxEndPoint.RemoveResourceMailboxFullAccessPermissions(mailboxId, mbxDet);
            #endregion

            #region Begin - Log
            //Log success
            LogOperationSuccess(LogActionTypeEnum.Edit, LogTypeEnum.ExchangeMailbox, mailboxId, mbxDet);
            #endregion
            // 200 without a body.
            return Request.CreateResponse(HttpStatusCode.OK);
        }
        #endregion

        #region Begin - Send As Permissions

        /// <summary>
        /// This method to add users to Send As Permissions.
        /// </summary>
        /// <param name="mailboxId">Mailbox Id</param>
        /// <param name="mbxDet">Users to add</param>
        /// <returns>HttpResponse</returns>
        [HttpPut]
        [ValidateModel]
        [Audit("ExchangeResourceMailbox", "AddUserSendAsPermission", "mailboxId", "")]
        [Route("{mailboxId:int:min(1)}/send-as-permissions")]
        public HttpResponseMessage AddUserSendAsPermission(int mailboxId, ExchangeRecipientListDto mbxDet)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            // PUT adds send-as permission for the listed recipients. The order of the actions
            // inside this region does not affect routing; the verb picks the action.
            resourceMailboxEndPoint.AddResourceMailboxSendAsPermissions(mailboxId, mbxDet);
            #endregion

            #region Begin - Log
            //Log success
            LogOperationSuccess(LogActionTypeEnum.Edit, LogTypeEnum.ExchangeMailbox, mailboxId, mbxDet);
            #endregion
            // 200 without a body.
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>
        /// This method to remove users from Send As Permissions.
        /// </summary>
        /// <param name="mailboxId">Mailbox Id</param>
        /// <param name="mbxDet">Users to remove</param>
        /// <returns>HttpResponse</returns>
        [HttpDelete]
        [ValidateModel]
        [Audit("ExchangeResourceMailbox", "RemoveUserSendAsPermission", "mailboxId", "")]
        [Route("{mailboxId:int:min(1)}/send-as-permissions")]
        public HttpResponseMessage RemoveUserSendAsPermission(int mailboxId, [FromBody] ExchangeRecipientListDto mbxDet)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            // Recipients to remove come from the DELETE body.
            resourceMailboxEndPoint.RemoveResourceMailboxSendAsPermissions(mailboxId, mbxDet);
            #endregion

            #region Begin - Log
            //Log success
            LogOperationSuccess(LogActionTypeEnum.Edit, LogTypeEnum.ExchangeMailbox, mailboxId, mbxDet);
            #endregion
            // 200 without a body.
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>
        /// Get users have Send As permission
        /// </summary>
        /// <param name="mailboxId">Mailbox Id</param>
        /// <returns>Response Message</returns>
        /// <response code="200">Get users have Send As permission</response>
        /// <response code="500">Thrown Exception</response>
        [ValidateModel]
        [Route("{mailboxId:int:min(1)}/send-as-permissions")]
        [HttpGet]
        public HttpResponseMessage GetUserSendAsPermission(int mailboxId)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            //Call the end-point
            var sendAsPermissions = resourceMailboxEndPoint.GetResourceMailboxSendAsPermissions(mailboxId);
            #endregion

            // 200 with the send-as holders as returned.
            return Request.CreateResponse(HttpStatusCode.OK, sendAsPermissions);
        }
        #endregion

        #region Begin - Forwarding address 


        /// <summary>
        /// Get mailbox forwarding address
        /// </summary>
        /// <param name="mailboxId">Mailbox Id</param>
        /// <returns>Response Message</returns>
        /// <response code="200">Get forwarding address</response>
        /// <response code="500">Thrown Exception</response>
        [ValidateModel]
        [Route("{mailboxId:int:min(1)}/forwarding-address")]
        [HttpGet]
        public HttpResponseMessage GetUserForwardingAddress(int mailboxId)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            //Call the end-point
            var forwardingOptions = resourceMailboxEndPoint.GetResourceMailboxForwardingOptions(mailboxId);
            #endregion

            // 200 with the forwarding options as returned.
            return Request.CreateResponse(HttpStatusCode.OK, forwardingOptions);
        }

        /// <summary>
        /// Set forwarding mailbox forwarding address
        /// </summary>
        /// <param name="mailboxId">Mailbox Id</param>
        /// <param name="mbxDet">Forwarding options</param>
        /// <returns>Response Message</returns>
        /// <response code="200">forwarding address</response>
        /// <response code="500">Thrown Exception</response>
        [Route("{mailboxId:int:min(1)}/forwarding-address")]
        [Audit("ExchangeResourceMailbox", "UpdateUserForwardingAddress", "mailboxId", "")]
        [ValidateModel]
        [HttpPut]
        public HttpResponseMessage UpdateUserForwardingAddress(int mailboxId, ExchangeMailboxForwardingDto mbxDet)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            //Call the end-point
            resourceMailboxEndPoint.UpdateResourceMailboxForwardingOptions(mailboxId, mbxDet);
            #endregion

            #region Begin - Log
            //Log success
            LogOperationSuccess(LogActionTypeEnum.Edit, LogTypeEnum.ExchangeMailbox, mailboxId, mbxDet);
            #endregion
            // 200 without a body. The whole ExchangeMailboxForwardingDto is written to the success
            // log.
            return Request.CreateResponse(HttpStatusCode.OK);
        }
        #endregion

        #region Begin - Statistics

        /// <summary>
        /// Get Resource Mailbox Statistics.
        /// </summary>
        /// <param name="mailboxId">Mailbox Id</param>
        /// <returns>HttpResponse</returns>
        [ValidateModel]
        [HttpGet]
        [Route("{mailboxId:int:min(1)}/stats")]
        public HttpResponseMessage GetResourceMailboxStatistics(int mailboxId)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            // Read-only: not audited and not success-logged.
            var statistics = resourceMailboxEndPoint.UserMailboxStatistics(mailboxId);
            #endregion

            // 200 with the statistics object as returned.
            return Request.CreateResponse(HttpStatusCode.OK, statistics);
        }




        #endregion
        #region Membership List - to get list of DL and SecGrp of which a resource mbx is a member
        /// <summary>
        /// Gets a list of all Distribution Lists and Security Groups of which a Resource Mailbox is a member 
        /// </summary>
        /// <param name="mailboxId">Mailbox Id</param>
        /// <returns>Response Message</returns>
        /// <response code="200">Memberships</response>
        /// <response code="500">Thrown Exception</response>
        [ValidateModel]
        [Route("{mailboxId:int:min(1)}/memberships")]
        [HttpGet]
        public HttpResponseMessage GetAllListsOfUserMailbox(int mailboxId)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            //Call the end-point
            var recipientList = resourceMailboxEndPoint.GetAllListsOfUserMailbox(mailboxId);
            #endregion


            // 200 with the list of distribution lists and security groups the mailbox belongs to.
            return Request.CreateResponse(HttpStatusCode.OK, recipientList);
        }

        /// <summary>
        /// adding resource mailbox to list
        /// </summary>
        /// <param name="mailboxId">Mailbox Id</param>
        /// <param name="input">Lists to join</param>
        /// <returns>HttpResponse</returns>
        [ValidateModel]
        [Route("{mailboxId:int:min(1)}/memberships")]
        [Audit("ExchangeResourceMailbox", "AddUserMailboxToList", "mailboxId", "")]
        [HttpPut]
        public HttpResponseMessage AddUserMailboxToList(int mailboxId, ExchangeRecipientListDto input)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            //Call the end-point
            resourceMailboxEndPoint.AddUserMailboxToList(mailboxId, input);
            #endregion

            #region Begin - Log
            //Log success
            LogOperationSuccess(LogActionTypeEnum.Edit, LogTypeEnum.ExchangeMailbox, mailboxId, input);
            #endregion

            // PUT joins the mailbox to the listed lists, and DELETE on the same path leaves them.
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>
        /// removing resource mailbox from list
        /// </summary>
        /// <param name="mailboxId">Mailbox Id</param>
        /// <param name="input">Lists to leave</param>
        /// <returns>HttpResponse</returns>
        [ValidateModel]
        [Route("{mailboxId:int:min(1)}/memberships")]
        [Audit("ExchangeResourceMailbox", "RemoveUserMailboxFromList", "mailboxId", "")]
        [HttpDelete]
        public HttpResponseMessage RemoveUserMailboxFromList(int mailboxId, [FromBody] ExchangeRecipientListDto input)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            //Call the end-point
            resourceMailboxEndPoint.RemoveUserMailboxToList(mailboxId, input);
            #endregion

            #region Begin - Log
            //Log success
            LogOperationSuccess(LogActionTypeEnum.Edit, LogTypeEnum.ExchangeMailbox, mailboxId, input);
            #endregion
            // Lists to leave come from the DELETE body.
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        #endregion
        #region Delegates
        /// <summary>
        /// This method will add new delegates to a resource mailbox
        /// </summary>
        /// <param name="mailboxId">Mailbox Id</param>
        /// <param name="input">Delegates to add</param>
        /// <returns>HttpResponse</returns>
        [HttpPut]
        [Route("{mailboxId:int:min(1)}/delegates")]
        [Audit("ExchangeResourceMailbox", "AddDelegatesForResourceMailbox", "mailboxId", "")]
        [ValidateModel]
        public HttpResponseMessage AddDelegatesForResourceMailbox(int mailboxId, ExchangeRecipientListDto input)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            //Call the end-point
            resourceMailboxEndPoint.AddResourceMailboxDelegates(mailboxId, input);
            #endregion

            #region Begin - Log
            //Log success
            LogOperationSuccess(LogActionTypeEnum.Edit, LogTypeEnum.ExchangeMailbox, mailboxId, input);
            #endregion
            // PUT on /delegates adds; changing existing delegates goes through /update-delegates.
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>
        /// This method will update resource mailbox delegate permissions
        /// </summary>
        /// <param name="mailboxId">Mailbox Id</param>
        /// <param name="input">Delegates to update</param>
        /// <returns>HttpResponse</returns>
        [HttpPut]
        [ValidateModel]
        [Route("{mailboxId:int:min(1)}/update-delegates")]
        [Audit("ExchangeResourceMailbox", "UpdateDelegatesForResourceMailbox", "mailboxId", "")]
        public HttpResponseMessage UpdateDelegatesForResourceMailbox(int mailboxId,
            ExchangeRecipientListDto input)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            //Call the end-point
            resourceMailboxEndPoint.UpdateResourceMailboxDelegates(mailboxId, input);
            #endregion

            #region Begin - Log
            //Log success
            LogOperationSuccess(LogActionTypeEnum.Edit, LogTypeEnum.ExchangeMailbox, mailboxId, input);
            #endregion
            // This route is separate because PUT on /delegates already adds delegates. Both
            // actions take ExchangeRecipientListDto, so only the path tells an update from an add.
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>
        /// This method retrieves delegates of a resource mailbox
        /// </summary>
        /// <param name="mailboxId">Mailbox Id</param>
        /// <returns>HttpResponse</returns>
        [ValidateModel]
        [Route("{mailboxId:int:min(1)}/delegates")]
        [HttpGet]
        public HttpResponseMessage GetDelegatesForResourceMailbox(int mailboxId)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            //Call the end-point
            var result = resourceMailboxEndPoint.GetResourceMailboxDelegates(mailboxId);
            #endregion

            // 200 with the delegates as returned.
            return Request.CreateResponse(HttpStatusCode.OK, result);
        }


        /// <summary>
        /// This method removes delegates from a resource mailbox
        /// </summary>
        /// <param name="mailboxId">Mailbox Id</param>
        /// <param name="input">Delegates to remove</param>
        /// <returns>HttpResponse</returns>
        [ValidateModel]
        [Route("{mailboxId:int:min(1)}/delegates")]
        [Audit("ExchangeResourceMailbox", "RemoveDelegatesForResourceMailbox", "mailboxId", "")]
        [HttpDelete]
        public HttpResponseMessage RemoveDelegatesForResourceMailbox(int mailboxId, [FromBody] ExchangeRecipientListDto input)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            //Call the end-point
            resourceMailboxEndPoint.RemoveResourceMailboxDelegates(mailboxId, input);
            #endregion

            #region Begin - Log
            //Log success
            LogOperationSuccess(LogActionTypeEnum.Edit, LogTypeEnum.ExchangeMailbox, mailboxId, input);
            #endregion
            // Delegates to remove come from the DELETE body.
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        #endregion
        #region Book in Policy

        /// <summary>
        /// This method will add book in policy users
        /// </summary>
        /// <param name="mailboxId">Mailbox Id</param>
        /// <param name="input">Users to add</param>
        /// <returns>HttpResponse</returns>
        [HttpPut]
        [ValidateModel]
        [Route("{mailboxId:int:min(1)}/book-in-policy-users")]
        [Audit("ExchangeResourceMailbox", "AddResourceMailboxBookInPolicyRequest", "mailboxId", "")]
        public HttpResponseMessage AddResourceMailboxBookInPolicyRequest(int mailboxId,
            ExchangeRecipientListDto input)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            //Call the end-point
            resourceMailboxEndPoint.AddResourceMailboxBookInPolicyRequestPolicy(mailboxId, input);
            #endregion

            #region Begin - Log
            //Log success
            LogOperationSuccess(LogActionTypeEnum.Edit, LogTypeEnum.ExchangeMailbox, mailboxId, input);
            #endregion
            // PUT adds book-in policy users. DELETE on the same path removes them, with the same
            // DTO type.
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>
        /// This method retrieves book in policy users
        /// </summary>
        /// <param name="mailboxId">Mailbox Id</param>
        /// <returns>HttpResponse</returns>
        [ValidateModel]
        [HttpGet]
        [Route("{mailboxId:int:min(1)}/book-in-policy-users")]
        public HttpResponseMessage GetResourceMailboxBookInPolicyUsers(int mailboxId)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            //Call the end-point
            var result = resourceMailboxEndPoint.GetResourceMailboxBookInPolicyUsersPolicy(mailboxId);
            #endregion

            // 200 with the book-in policy users.
            return Request.CreateResponse(HttpStatusCode.OK, result);
        }

        /// <summary>
        /// This method removes book in policy users
        /// </summary>
        /// <param name="mailboxId">Mailbox Id</param>
        /// <param name="input">Users to remove</param>
        /// <returns>HttpResponse</returns>
        [ValidateModel]
        [Route("{mailboxId:int:min(1)}/book-in-policy-users")]
        [Audit("ExchangeResourceMailbox", "RemoveResourceMailboxBookInPolicyUsers", "mailboxId", "")]
        [HttpDelete]
        public HttpResponseMessage RemoveResourceMailboxBookInPolicyUsers(int mailboxId, [FromBody] ExchangeRecipientListDto input)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            //Call the end-point
            resourceMailboxEndPoint.RemoveResourceMailboxBookInPolicyRequestPolicy(mailboxId, input);
            #endregion

            #region Begin - Log
            //Log success
            LogOperationSuccess(LogActionTypeEnum.Edit, LogTypeEnum.ExchangeMailbox, mailboxId, input);
            #endregion
            // Users to remove come from the DELETE body.
            return Request.CreateResponse(HttpStatusCode.OK);
        }
        #endregion
        #region Request In Policy

        /// <summary>
        /// This method will add request in users
        /// </summary>
        /// <param name="mailboxId">Mailbox Id</param>
        /// <param name="input">Users to add</param>
        /// <returns>HttpResponse</returns>
        [HttpPut]
        [ValidateModel]
        [Route("{mailboxId:int:min(1)}/request-in-policy-users")]
        [Audit("ExchangeResourceMailbox", "AddResourceMailboxRequestInPolicyUsers", "mailboxId", "")]
        public HttpResponseMessage AddResourceMailboxRequestInPolicyUsers(int mailboxId,
            ExchangeRecipientListDto input)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            //Call the end-point
            resourceMailboxEndPoint.AddResourceMailboxRequestInPolicy(mailboxId, input);
            #endregion

            #region Begin - Log
            //Log success
            LogOperationSuccess(LogActionTypeEnum.Edit, LogTypeEnum.ExchangeMailbox, mailboxId, input);
            #endregion
            // PUT adds request-in policy users. This route follows the same add, get and remove
            // pattern as the book-in route.
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>
        /// This method retrieves request in users
        /// </summary>
        /// <param name="mailboxId">Mailbox Id</param>
        /// <returns>HttpResponse</returns>
        [ValidateModel]
        [HttpGet]
        [Route("{mailboxId:int:min(1)}/request-in-policy-users")]
        public HttpResponseMessage GetResourceMailboxRequestInPolicyUsers(int mailboxId)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            //Call the end-point
            var result = resourceMailboxEndPoint.GetResourceMailboxRequestInPolicy(mailboxId);
            #endregion

            // 200 with the request-in policy users.
            return Request.CreateResponse(HttpStatusCode.OK, result);
        }

        /// <summary>
        /// This method removes request in users
        /// </summary>
        /// <param name="mailboxId">Mailbox Id</param>
        /// <param name="input">Users to remove</param>
        /// <returns>HttpResponse</returns>
        [ValidateModel]
        [Route("{mailboxId:int:min(1)}/request-in-policy-users")]
        [Audit("ExchangeResourceMailbox", "RemoveResourceMailboxRequestInPolicyUsers", "mailboxId", "")]
        [HttpDelete]
        public HttpResponseMessage RemoveResourceMailboxRequestInPolicyUsers(int mailboxId, [FromBody] ExchangeRecipientListDto input)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            //Call the end-point
            resourceMailboxEndPoint.RemoveResourceMailboxRequestInPolicy(mailboxId, input);
            #endregion

            #region Begin - Log
            //Log success
            LogOperationSuccess(LogActionTypeEnum.Edit, LogTypeEnum.ExchangeMailbox, mailboxId, input);
            #endregion
            // Users to remove come from the DELETE body.
            return Request.CreateResponse(HttpStatusCode.OK);
        }
        #endregion
        #region Request Out Policy

        /// <summary>
        /// This method will add request out users
        /// </summary>
        /// <param name="mailboxId">Mailbox Id</param>
        /// <param name="input">Users to add</param>
        /// <returns>HttpResponse</returns>
        [HttpPut]
        [ValidateModel]
        [Route("{mailboxId:int:min(1)}/request-out-policy-users")]
        [Audit("ExchangeResourceMailbox", "AddResourceMailboxOutPolicyUsers", "mailboxId", "")]
        public HttpResponseMessage AddResourceMailboxOutPolicyUsers(int mailboxId,
            ExchangeRecipientListDto input)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            //Call the end-point
            resourceMailboxEndPoint.AddResourceMailboxOutPolicyUsers(mailboxId, input);
            #endregion

            #region Begin - Log
            //Log success
            LogOperationSuccess(LogActionTypeEnum.Edit, LogTypeEnum.ExchangeMailbox, mailboxId, input);
            #endregion
            // PUT adds request-out policy users.
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>
        /// This method retrieves request out users
        /// </summary>
        /// <param name="mailboxId">Mailbox Id</param>
        /// <returns>HttpResponse</returns>
        [ValidateModel]
        [HttpGet]
        [Route("{mailboxId:int:min(1)}/request-out-policy-users")]
        public HttpResponseMessage GetResourceMailboxOutPolicyUsers(int mailboxId)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            //Call the end-point
            var result = resourceMailboxEndPoint.GetResourceMailboxOutPolicyUsers(mailboxId);
            #endregion

            // 200 with the request-out policy users.
            return Request.CreateResponse(HttpStatusCode.OK, result);
        }

        /// <summary>
        /// This method removes request out users
        /// </summary>
        /// <param name="mailboxId">Mailbox Id</param>
        /// <param name="input">Users to remove</param>
        /// <returns>HttpResponse</returns>
        [ValidateModel]
        [Route("{mailboxId:int:min(1)}/request-out-policy-users")]
        [Audit("ExchangeResourceMailbox", "RemoveResourceMailboxOutPolicyUsers", "mailboxId", "")]
        [HttpDelete]
        public HttpResponseMessage RemoveResourceMailboxOutPolicyUsers(int mailboxId, [FromBody] ExchangeRecipientListDto input)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            //Call the end-point
            resourceMailboxEndPoint.RemoveResourceMailboxOutPolicyUsers(mailboxId, input);
            #endregion

            #region Begin - Log
            //Log success
            LogOperationSuccess(LogActionTypeEnum.Edit, LogTypeEnum.ExchangeMailbox, mailboxId, input);
            #endregion
            // Users to remove come from the DELETE body.
            return Request.CreateResponse(HttpStatusCode.OK);
        }
        #endregion

        #region Resource Mailbox Policy Settings

        #region Update Resource Maibox Properties

        /// <summary>
        /// This method updates Resource mailbox properties like BookingWindowInDays, IsAllBookInPolicy
        /// </summary>
        /// <param name="mailboxId">Mailbox Id</param>
        /// <param name="input">Policy settings</param>
        /// <returns>HttpResponse</returns>
        [HttpPut]
        [ValidateModel]
        [Route("{mailboxId:int:min(1)}/resource-mailbox-policy-settings")]
        [Audit("ExchangeResourceMailbox", "UpdateResourceMaiboxPolicySettings", "mailboxId", "")]
        public HttpResponseMessage UpdateResourceMaiboxPolicySettings(int mailboxId, ResourceMailboxPropertiesDto input)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            //Call the end-point
            resourceMailboxEndPoint.UpdateResourceMaiboxPolicySettings(mailboxId, input);
            #endregion

            #region Begin - Log
            //Log success
            LogOperationSuccess(LogActionTypeEnum.Edit, LogTypeEnum.ExchangeMailbox, mailboxId, input);
            #endregion
            // 200 without a body. The settings can be read back through the route named
            // GetResourceMaiboxPolicySettings.
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>
        /// This method retrieves resource mailbox properties like BookingWindowInDays, IsAllBookInPolicy
        /// </summary>
        /// <param name="mailboxId">Mailbox Id</param>
        /// <returns>HttpResponse</returns>
        [HttpGet]
        [Route("{mailboxId:int:min(1)}/resource-mailbox-policy-settings", Name = "GetResourceMaiboxPolicySettings")]
        public HttpResponseMessage GetResourceMaiboxPolicySettings(int mailboxId)
        {
            #region Begin- Log In
            //Log In
            var executingUser = VerifyUserAccess();
            //Verify Operation Level Access
            VerifyOperationAccess(executingUser);
            //Log in
            var loggerGuid = LogOperationStart(executingUser.ConditionalApiUserId);
            #endregion

            #region Begin - calling endpoint
            //Calling endpoint
            var resourceMailboxEndPoint = new ExchangeResourceMailboxEndPoint(Request, executingUser, loggerGuid);
            //Call the end-point
            var result = resourceMailboxEndPoint.GetResourceMaiboxPolicySettings(mailboxId);
            #endregion

            // 200 with the policy settings as returned by the endpoint.
            return Request.CreateResponse(HttpStatusCode.OK, result);
        }


        #endregion



        #endregion

    }
}
