/*
 * Exposes the REST endpoints under exchange/mailboxes, each guarded by the ValidateRights filter,
 * for reading and changing Exchange mailboxes and their archives, addresses, permissions, delivery
 * restrictions, PST exports and imports, photos, expiry and signatures. Most actions hand their
 * route id and body to IExgMailboxTransaction and return its Result with status 200. The bulk
 * create and update actions first run their own checks, collecting every problem in a
 * StringBuilder. Any problem ends the request with status 500 and the joined text. Otherwise the
 * server role credentials and address are copied onto the DTO and it is handed to the queued
 * operation transaction. The PST actions look for an earlier export or import of the same mailbox,
 * then either disable it or refuse the new one.
 */
using BRARENEX.Exchange.Jobs.Constants;
using BRARENEX.Workflow.Apis.Attributes.Filters;
using BRARENEX.Workflow.Apis.Models.Exchange;
using BRARENEX.Workflow.Apis.Models.QueuedOperation;
using BRARENEX.Workflow.Apis.Models.Server;
using BRARENEX.Workflow.Apis.Models.ServerRoles;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Services;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;

namespace BRARENEX.Workflow.Apis.Controllers
{
    [ValidateRights]
    [RoutePrefix("exchange/mailboxes")]
    public partial class ExgMailboxController : BaseController
    {
        #region Private Variables
        private readonly IUserPermissionsTransaction _userPermTransaction;
        /// <summary>
        /// Handles nearly every endpoint below: single-mailbox reads and writes, the bulk
        /// feasibility check, the client IP allow and deny lookup, and creating PST requests.
        /// </summary>
        private readonly IExgMailboxTransaction _exgMailboxTransaction;
        private readonly IOrganizationTransaction _organizationTransaction;
        /// <summary>
        /// Receives the checked bulk DTOs for queuing, and lists the API user's queued operations
        /// for a mailbox when the PST endpoints look for an earlier request.
        /// </summary>
        private readonly IQueuedOperationTransaction _queuedOperationTransaction;
        private readonly IServerResourcesReportTransaction _serverResourceTransaction;
        /// <summary>
        /// Supplies the server role settings (IP address, user name, password, resource id) for the
        /// bulk endpoints, and the Exchange policies of an organization for bulk updates.
        /// </summary>
        private readonly IServersTransaction _serversTransaction;
        private readonly IExchangePublicFolderTransaction _exgPublicFolderTransaction;
        /// <summary>
        /// Used only for CheckAliasExistance on the recipient lists of the bulk endpoints.
        /// </summary>
        private readonly IExgConfTransaction _exchangeTransaction;
        /// <summary>
        /// Used only to disable an earlier PST export or import before a new request is created.
        /// </summary>
        private readonly IExchangePstFileTransaction _exchangePstFileTransaction;
        /// <summary>
        /// Used by the three user photo endpoints and by nothing else in this controller.
        /// </summary>
        private readonly IExchangeUserPhotoTransaction _exchangeUserPhotoTransaction;
        #endregion

        #region Constructor
        /// <summary>
        /// All ten dependencies arrive through this constructor, so the container must be able to
        /// resolve each interface before any route here can be served. The parameter order differs
        /// from the field order, with the mailbox transaction first.
        /// </summary>
        public ExgMailboxController(IExgMailboxTransaction imailboxTransaction,IUserPermissionsTransaction userPermTransaction, IOrganizationTransaction organizationTransaction , IServerResourcesReportTransaction serverResourceTransaction, IServersTransaction serversTransaction, IQueuedOperationTransaction queuedOperationTransaction, IExchangePublicFolderTransaction exgPublicFolderTransaction, IExgConfTransaction exchangeTransaction, IExchangePstFileTransaction exchangePstFileTransaction, IExchangeUserPhotoTransaction exchangeUserPhotoTransaction)
        {
            _userPermTransaction = userPermTransaction;
            _organizationTransaction = organizationTransaction;
            _exgMailboxTransaction = imailboxTransaction;
            _serverResourceTransaction = serverResourceTransaction;
            _serversTransaction= serversTransaction;
            _queuedOperationTransaction = queuedOperationTransaction;
            _exgPublicFolderTransaction = exgPublicFolderTransaction;
            _exchangeTransaction = exchangeTransaction;
            _exchangePstFileTransaction = exchangePstFileTransaction;
            _exchangeUserPhotoTransaction = exchangeUserPhotoTransaction;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// POST: exchange/mailboxes
        /// Adds a new mailbox 
        /// </summary>
        [Audit("ExgMailbox", "AddExgMailbox", "", "input.DisplayName")]
        [ValidateModel]
        [HttpPost, Route("")]
        public HttpResponseMessage AddExgMailbox(ExgAddMailboxDto input)
        {
            // The DTO reaches the transaction only after ValidateModel has run. The Audit
            // attribute is given the body path input.DisplayName rather than a route key, since a
            // new mailbox has no id yet.
            ProcessResult<ExgMailboxDto> processResult = _exgMailboxTransaction.AddExgMailbox(input);

            // The status code is fixed at 200 and only processResult.Result becomes the body. The
            // endpoints below follow the same pattern, so no other member of a ProcessResult
            // reaches the client from them.
            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        /// <summary>
        /// PUT: exchange/mailboxes/:exgMailboxId/enable-disable
        /// Enable or disable an existing Mailbox
        /// </summary>
        [Audit("ExgMailbox", "UpdateExgMailbox", "exgMailboxId", "")]
        [ValidateModel]
        [HttpPut, Route("{exgMailboxId:int:min(1)}/enable-disable")]
        public HttpResponseMessage UpdateExgMailbox(int exgMailboxId, ExgMailboxEnableDisableDto input)
        {
            // The int:min(1) constraint means an id of 0 or below matches no route, so the
            // transaction never sees one.
            ProcessResult<StatusDto> processResult = _exgMailboxTransaction.UpdateExgMailboxEnableDisable(exgMailboxId, input);


            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        /// <summary>
        /// GET: Get Details of a Mailbox for viewing
        /// </summary>
        [HttpGet]
        [Route("{exgMailboxId:int:min(1)}", Name = "GetExgMailboxDetails")]
        public HttpResponseMessage GetExgMailboxDetails(int exgMailboxId)
        {
            // The route is named GetExgMailboxDetails, so other code can generate a link to it by
            // that name.
            ProcessResult<ExgMailboxDto> processResult = _exgMailboxTransaction.GetExgMailboxDetails(exgMailboxId);


            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }


        /// <summary>
        /// DELETE: Delete Mailbox for Mailbox Id
        /// </summary>
        [HttpDelete]
        [Audit("ExgMailbox", "DeleteExgMailbox", "exgMailboxId", "")]
        [Route("{exgMailboxId:int:min(1)}")]
        public HttpResponseMessage DeleteExgMailbox(int exgMailboxId)
        {
            // Deletion is passed to the transaction at once. The controller makes no check of its
            // own, and the Audit attribute records the route key exgMailboxId.
            ProcessResult<StatusDto> processResult = _exgMailboxTransaction.DeleteExgMailbox(exgMailboxId);


            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        /// <summary>
        /// GET: Get all the Mailbox for the Organisation
        /// </summary>
        [Route("")]
        [HttpGet]
        public HttpResponseMessage GetAllExgMailboxs([FromUri] ExgMailboxSearchDto searchDto)
        {

            // The search DTO is bound from the query string because of FromUri, passed to
            // GetAllExgUsers unchanged, and the grid result is returned as the body.
            ProcessResult<GridResultsDto<ExgMailboxGridDto>> processResult = _exgMailboxTransaction.GetAllExgUsers(searchDto);

            
            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        /// <summary>
        /// PUT: exchange/mailboxes/:ExgMailboxId/async-policies
        /// Updates active policy on an mailbox
        /// </summary>
        [Audit("ExgMailbox", "UpdateExgMailboxASyncPolicy", "exgMailboxId", "input.ActiveSyncMailboxPolicy")]
        [ValidateModel]
        [HttpPut, Route("{exgMailboxId}/async-policies")]
        public HttpResponseMessage UpdateExgMailboxASyncPolicy(int exgMailboxId, UpdateMailboxASyncDto input)
        {
            // Unlike most routes here, {exgMailboxId} has no int or min(1) constraint. Zero and
            // negative ids therefore reach the transaction, while a non-numeric segment fails to
            // bind to the int parameter.
            ProcessResult<StatusDto> processResult = _exgMailboxTransaction.UpdateExgMailboxASyncPolicy(exgMailboxId, input);

            
            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        /// <summary>
        /// GET: exchange/mailboxes/:ExgMailboxId/async-policies
        /// Get the ActiveSync policies
        /// </summary>
        [Route("{exgMailboxId}/async-policies", Name = "GetExgMailboxASyncPolicy")]
        [HttpGet]
        public HttpResponseMessage GetExgMailboxASyncPolicy(int exgMailboxId)
        {
            // Shares the unconstrained template of the PUT above. The route name
            // GetExgMailboxASyncPolicy allows links to be built to it.
            ProcessResult<ActiveSyncPoliciesDto> processResult = _exgMailboxTransaction.GetMailboxASyncPolicy(exgMailboxId);

           
            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }



        /// <summary>
        /// POST : exchange/mailboxes/:ExgMailboxId/archive-mailbox
        /// Add Archive Mailbox to an existing mailbox 
        /// </summary>
        [Audit("ExgMailbox", "AddArchiveMailbox", "mailboxId", "")]
        [Route("{mailboxId:int:min(1)}/archive-mailbox")]
        [HttpPost]
        [ValidateModel]
        public HttpResponseMessage AddArchiveMailbox(int mailboxId, CreateArchiveMailboxDto arcMbxDet)
        {
            // POST on the archive-mailbox path creates the archive and returns its details. GET
            // and PUT on the same path read and update it, so the HTTP verb alone selects the
            // action.
            ProcessResult<ExgArchiveMailboxDto> processResult = _exgMailboxTransaction.AddArchiveMailbox(mailboxId, arcMbxDet);



            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }
        /// <summary>
        /// GET: exchange/mailboxes/:exgMailboxId/archive-mailbox
        /// Get the Archive mailbox for the selected Mailbox.
        /// </summary>
        [HttpGet]
        [Route("{mailboxId:int:min(1)}/archive-mailbox")]
        public HttpResponseMessage GetArchiveMailboxSettings(int mailboxId)
        {

            // Read-only counterpart on the archive-mailbox path. No body and no audit are
            // involved.
            ProcessResult<ExgArchiveMailboxDto> processResult = _exgMailboxTransaction.GetArchiveMailboxSetting(mailboxId);


            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        /// <summary>
        /// PUT : exchange/mailboxes/:ExgMailboxId/archive-mailbox
        /// Update Archive Mailbox to an existing mailbox 
        /// </summary>
        [Audit("ExgMailbox", "AddArchiveMailbox", "mailboxId", "")]
        [ValidateModel]
        [Route("{mailboxId:int:min(1)}/archive-mailbox")]
        [HttpPut]
        public HttpResponseMessage UpdateArchiveMailbox(int mailboxId, UpdateArchiveMailboxDto arcMbxDet)
        {
            // PUT on the same path as AddArchiveMailbox. It returns a StatusDto instead of the
            // archive details, and its Audit attribute carries the action name AddArchiveMailbox.
            ProcessResult<StatusDto> processResult = _exgMailboxTransaction.UpdateExgArchiveMailbox(mailboxId, arcMbxDet);


            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result); 
        }

        /// <summary>
        /// PUT : exchange/mailboxes/:ExgMailboxId/archive-mailbox/enable-disable
        /// Update Archive Mailbox to an existing mailbox 
        /// </summary>
        [Audit("ExgMailbox", "UpdateArchiveMailboxStatus", "mailboxId", "")]
        [HttpPut]
        [ValidateModel]
        [Route("{mailboxId:int:min(1)}/archive-mailbox/enable-disable")]
        public HttpResponseMessage UpdateArchiveMailboxStatus(int mailboxId, UpdateArchiveMailboxStatusDto arcMbxDet)
        {
            // The enable-disable suffix keeps the status change apart from the general archive
            // update. The body type UpdateArchiveMailboxStatusDto carries the new state.
            ProcessResult<StatusDto> processResult = _exgMailboxTransaction.UpdateExgArchiveMailboxStatus(mailboxId, arcMbxDet);


            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        /// <summary>
        /// PUT : exchange/mailboxes/:ExgMailboxId/general-properties
        /// Update General Properties to an existing mailbox 
        /// </summary>
        [Route("{mailboxId:int:min(1)}/general-properties")]
        [HttpPut]
        [ValidateModel]
        [Audit("ExgMailbox", "UpdateExgMailboxGeneralProperties", "mailboxId", "")]
        public HttpResponseMessage UpdateExgMailboxGeneralProperties(int mailboxId, UpdateUserGeneralPropertiesDto input)
        {
            // General property updates take the route id and the validated DTO, and the
            // transaction decides what changes.
            ProcessResult<StatusDto> processResult = _exgMailboxTransaction.UpdateExgMailboxGeneralProperties(mailboxId, input);


            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }


        /// <summary>
        /// GET : exchange/mailboxes/:mailboxId/general-properties
        /// Get the General Properties of the selected mailbox.
        /// </summary>
        [Route("{mailboxId:int:min(1)}/general-properties", Name = "GetUserMailboxGeneralProperties")]
        [HttpGet]
        public HttpResponseMessage GetUserMailboxGeneralProperties(int mailboxId)
        {
            // The named route GetUserMailboxGeneralProperties lets other code link to this read.
            ProcessResult<ExgGeneralPropertiesDto> processResult = _exgMailboxTransaction.GetUserMailboxGeneralProperties(mailboxId);


            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        /// <summary>
        /// PUT : exchange/mailboxes/:mailboxId/change-password
        /// Update Password to an existing mailbox 
        /// </summary>
        [Route("{mailboxId:int:min(1)}/change-password")]
        [HttpPut]
        [ValidateModel]
        [Audit("ExgMailbox", "ChangeUserMailboxPassword", "mailboxId", "")]
        public HttpResponseMessage ChangeUserMailboxPassword(int mailboxId, UserMailboxPasswordDto input)
        {
            // The password DTO passes ValidateModel and goes straight to the transaction. Audit
            // gets only the route key with an empty field path, so no body value is named for it.
            ProcessResult<StatusDto> processResult = _exgMailboxTransaction.ChangeUserMailboxPassword(mailboxId, input);


            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }



        /// <summary>
        /// GET : exchange/mailboxes/:mailboxId/email-addresses
        /// Get the Email Addresses of the selected mailbox.
        /// </summary>
        [Route("{mailboxId:int:min(1)}/email-addresses")]
        [HttpGet]
        public HttpResponseMessage GetUserMailboxEmailAddresses(int mailboxId)
        {
            // Returns the address list of one mailbox. POST, PUT and DELETE on the same path add,
            // set primary and remove.
            ProcessResult<ExchangeMailboxEmailAddressResultDto> processResult = _exgMailboxTransaction.GetExchangeUserMailboxEmailAddresses(mailboxId);


            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        /// <summary>
        /// POST : exchange/mailboxes/:mailboxId/email-addresses
        /// Add Email Address to an existing mailbox 
        /// </summary>
        [Audit("ExgMailbox", "AddUserMailboxEmailAddresses", "mailboxId", "")]
        [Route("{mailboxId:int:min(1)}/email-addresses")]
        [HttpPost]
        [ValidateModel]
        public HttpResponseMessage AddUserMailboxEmailAddresses(int mailboxId, AddUserMailboxEmailAddressDto mbxDet)
        {
            // POST on email-addresses adds the addresses in the body to the mailbox.
            ProcessResult<StatusDto> processResult = _exgMailboxTransaction.AddExchangeUserMailboxEmailAddresses(mailboxId, mbxDet);


            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        /// <summary>
        /// DELETE : exchange/mailboxes/:mailboxId/email-addresses
        /// Delete Email Address to an existing mailbox 
        /// </summary>
        [Route("{mailboxId:int:min(1)}/email-addresses")]
        [HttpDelete]
        [ValidateModel]
        [Audit("ExgMailbox", "DeleteUserMailboxEmailAddresses", "mailboxId", "")]
        public HttpResponseMessage DeleteUserMailboxEmailAddresses(int mailboxId, [FromUri] DeleteUserMailboxEmailAddressDto mbxDet)
        {
            // This DELETE reads its DTO from the query string (FromUri), while the other DELETE
            // endpoints in this controller read theirs from the body.
            ProcessResult<StatusDto> processResult = _exgMailboxTransaction.DeleteExchangeUserMailboxEmailAddresses(mailboxId, mbxDet);


            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        /// <summary>
        /// PUT : exchange/mailboxes/:mailboxId/email-addresses
        /// Set Primary Email Address as default email address
        /// </summary>
        [Route("{mailboxId:int:min(1)}/email-addresses")]
        [HttpPut]
        [ValidateModel]
        [Audit("ExgMailbox", "SetPrimaryEmailAddresses", "mailboxId", "")]
        public HttpResponseMessage SetPrimaryEmailAddresses(int mailboxId, SetPrimaryEmailAddressDto mbxDet)
        {

            // PUT on email-addresses makes the given address the primary one, unlike the POST on
            // the same path, which adds addresses.
            ProcessResult<StatusDto> processResult = _exgMailboxTransaction.SetPrimaryExchangeUserMailboxEmailAddresses(mailboxId, mbxDet);



            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        /// <summary>
        /// GET : exchange/mailboxes/:mailboxId/send-on-behalf
        /// Get Send on behalf users of the selected mailbox.
        /// </summary>
        [Route("{mailboxId:int:min(1)}/send-on-behalf")]
        [HttpGet]
        public HttpResponseMessage GetUserSendOnBehalfUsers(int mailboxId)
        {
            // The send-on-behalf list comes back as an ExgAddSendOnBehalfDto, the same shape used
            // to describe additions.
            ProcessResult<ExgAddSendOnBehalfDto> processResult = _exgMailboxTransaction.GetUserSendOnBehalfUsers(mailboxId);


            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        /// <summary>
        /// PUT : exchange/mailboxes/:mailboxId/send-on-behalf
        /// Add a new User to Send on Behalf List
        /// </summary>
        [Route("{mailboxId:int:min(1)}/send-on-behalf")]
        [HttpPut]
        [ValidateModel]
        [Audit("ExgMailbox", "AddUserSendOnBehalfUsers", "mailboxId", "")]
        public HttpResponseMessage AddUserSendOnBehalfUsers(int mailboxId, ExchangeRecipientListDto mbxDet)
        {

            // This call returns a bool result instead of a StatusDto, so the body here is a bare
            // true or false.
            ProcessResult<bool> processResult = _exgMailboxTransaction.AddUserSendOnBehalfUsers(mailboxId, mbxDet);


            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }


        /// <summary>
        /// Delete : exchange/mailboxes/:mailboxId/send-on-behalf
        /// Remove an existing user from Send on Behalf List
        /// </summary>
        [Route("{mailboxId:int:min(1)}/send-on-behalf")]
        [HttpDelete]
        [Audit("ExgMailbox", "RemoveUserSendOnBehalfUsers", "mailboxId", "")]
        [ValidateModel]
        public HttpResponseMessage RemoveUserSendOnBehalfUsers(int mailboxId, [FromBody] ExchangeRecipientListDto mbxDet)
        {
            // The recipient list is read from the body (FromBody) even on DELETE. The
            // accepted-sender, rejected-sender, permission and membership removals below do the
            // same.
            ProcessResult<StatusDto> processResult = _exgMailboxTransaction.RemoveUserSendOnBehalfUsers(mailboxId, mbxDet);


            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }


        /// <summary>
        /// GET : exchange/mailboxes/:mailboxId/advanced-properties
        /// Get the Advanced Properties of the selected mailbox.
        /// </summary>
        [Route("{mailboxId:int:min(1)}/advanced-properties", Name = "GetUserMailboxAdvancedProperties")]
        [HttpGet]
        public HttpResponseMessage GetUserMailboxAdvancedProperties(int mailboxId)
        {
            // The named route GetUserMailboxAdvancedProperties allows links to this read.
            ProcessResult<ExgMailboxAdvancedPropertiesDto> processResult = _exgMailboxTransaction.GetUserMailboxAdvancedProperties(mailboxId);


            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        /// <summary>
        /// PUT : exchange/mailboxes/:ExgMailboxId/advanced-properties
        /// Set Useradvanced properties
        /// </summary>
        [Route("{mailboxId:int:min(1)}/advanced-properties")]
        [HttpPut]
        [ValidateModel]
        [Audit("ExgMailbox", "UpdateUserMailboxAdvancedProperties", "mailboxId", "")]
        public HttpResponseMessage UpdateUserMailboxAdvancedProperties(int mailboxId, UserMailboxAdvancedPropertiesDto input)
        {
            // The advanced properties DTO goes to the transaction unchanged after model
            // validation.
            ProcessResult<StatusDto> processResult = _exgMailboxTransaction.UpdateUserMailboxAdvancedProperties(mailboxId, input);


            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        /// <summary>
        /// PUT : exchange/mailboxes/:exgMailboxId/retention-policy
        /// Update the Retention Policy setting of the selected mailbox.
        /// </summary>
        [ValidateModel]
        [HttpPut]
        [Route("{mailboxId:int:min(1)}/retention-policy")]
        [Audit("ExgMailbox", "UpdateRetentionPolicySettings", "mailboxId", "")]
        public HttpResponseMessage UpdateRetentionPolicySettings(int mailboxId, ExchangeRetentionPolicySettingDto input)
        {
            // The body names the retention policy setting, and the route supplies which mailbox
            // receives it.
            ProcessResult<StatusDto> processResult = _exgMailboxTransaction.UpdateRetentionPolicySetting(mailboxId, input);




            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        /// <summary>
        /// GET : exchange/mailboxes/:mailboxId/accepted-senders
        /// Get Accepted Senders of the selected mailbox.
        /// </summary>
        [Route("{mailboxId:int:min(1)}/accepted-senders")]
        [HttpGet]
        public HttpResponseMessage GetUserAcceptedSenders(int mailboxId)
        {
            // Accepted and rejected senders share the result type
            // ExchangeMessageDeliveryRestrictionDto.
            ProcessResult<ExchangeMessageDeliveryRestrictionDto> processResult = _exgMailboxTransaction.GetUserAcceptedSenders(mailboxId);


            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        /// <summary>
        /// PUT : exchange/mailboxes/:mailboxId/accepted-senders
        /// Add Accepted Senders to an existing mailbox 
        /// </summary>
        [Route("{mailboxId:int:min(1)}/accepted-senders")]
        [HttpPut]
        [ValidateModel]
        [Audit("ExgMailbox", "AddUserAcceptedSenders", "mailboxId", "")]
        public HttpResponseMessage AddUserAcceptedSenders(int mailboxId, ExchangeRecipientListDto mbxDet)
        {
            // Accepted senders are added with PUT, and the list arrives as an
            // ExchangeRecipientListDto.
            ProcessResult<StatusDto> processResult = _exgMailboxTransaction.AddUserAcceptedSenders(mailboxId, mbxDet);


            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }


        /// <summary>
        /// Delete : exchange/mailboxes/:mailboxId/accepted-senders
        /// Remove Accepted Senders
        /// </summary>
        [Route("{mailboxId:int:min(1)}/accepted-senders")]
        [HttpDelete]
        [Audit("ExgMailbox", "RemoveUserAcceptedSenders", "mailboxId", "")]
        [ValidateModel]
        public HttpResponseMessage RemoveUserAcceptedSenders(int mailboxId, [FromBody] ExchangeRecipientListDto mbxDet)
        {
            // Removal takes the same recipient list type as the addition, read from the body.
            ProcessResult<StatusDto> processResult = _exgMailboxTransaction.RemoveUserAcceptedSenders(mailboxId, mbxDet);


            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        /// <summary>
        /// GET : exchange/mailboxes/:mailboxId/rejected-senders
        /// Get Rejected Senders of the selected mailbox.
        /// </summary>
        [Route("{mailboxId:int:min(1)}/rejected-senders")]
        [HttpGet]
        public HttpResponseMessage GetUserRejectedSenders(int mailboxId)
        {
            // Mirrors GetUserAcceptedSenders but asks for the rejected list.
            ProcessResult<ExchangeMessageDeliveryRestrictionDto> processResult = _exgMailboxTransaction.GetUserRejectedSenders(mailboxId);


            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        /// <summary>
        /// PUT : exchange/mailboxes/:mailboxId/rejected-senders
        /// Add Rejected Senders to an existing mailbox 
        /// </summary>
        [Route("{mailboxId:int:min(1)}/rejected-senders")]
        [HttpPut]
        [ValidateModel]
        [Audit("ExgMailbox", "AddUserRejectedSenders", "mailboxId", "")]
        public HttpResponseMessage AddUserRejectedSenders(int mailboxId, ExchangeRecipientListDto mbxDet)
        {

            // Adds rejected senders through PUT, as the accepted-sender addition does.
            ProcessResult<StatusDto> processResult = _exgMailboxTransaction.AddUserRejectedSenders(mailboxId, mbxDet);


            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }


        /// <summary>
        /// Delete : exchange/mailboxes/:mailboxId/rejected-senders
        /// Remove Rejected Senders
        /// </summary>
        [Route("{mailboxId:int:min(1)}/rejected-senders")]
        [HttpDelete]
        [Audit("ExgMailbox", "RemoveUserRejectedSenders", "mailboxId", "")]
        [ValidateModel]
        public HttpResponseMessage RemoveUserRejectedSenders(int mailboxId, [FromBody] ExchangeRecipientListDto mbxDet)
        {
            // Removes rejected senders, with the recipient list read from the body.
            ProcessResult<StatusDto> processResult = _exgMailboxTransaction.RemoveUserRejectedSenders(mailboxId, mbxDet);


            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        /// <summary>
        /// GET : exchange/mailboxes/:mailboxId/full-access-permissions
        /// Get Full Access Permission of the users mailbox.
        /// </summary>
        [Route("{mailboxId:int:min(1)}/full-access-permissions")]
        [HttpGet]
        public HttpResponseMessage GetUserFullAccessPermission(int mailboxId)
        {
            // Full-access holders come back in a grid result of
            // ExchangeMailboxAccessPermissionGridDto, the type also used for send-as permissions.
            ProcessResult<GridResultsDto<ExchangeMailboxAccessPermissionGridDto>> processResult = _exgMailboxTransaction.GetUserFullAccessPermission(mailboxId);


            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        /// <summary>
        /// PUT : exchange/mailboxes/:mailboxId/full-access-permissions
        /// Add Full Access Permission to an existing mailbox 
        /// </summary>
        [Route("{mailboxId:int:min(1)}/full-access-permissions")]
        [HttpPut]
        [ValidateModel]
        [Audit("ExgMailbox", "AddUserFullAccessPermission", "mailboxId", "")]
        public HttpResponseMessage AddUserFullAccessPermission(int mailboxId, ExchangeRecipientListDto mbxDet)
        {

            // Grants full access to the recipients in the body.
            ProcessResult<StatusDto> processResult = _exgMailboxTransaction.AddUserFullAccessPermission(mailboxId, mbxDet);


            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }


        /// <summary>
        /// Delete : exchange/mailboxes/:mailboxId/full-access-permissions
        /// Remove Full Access Permission
        /// </summary>
        [Route("{mailboxId:int:min(1)}/full-access-permissions")]
        [HttpDelete]
        [ValidateModel]
        [Audit("ExgMailbox", "RemoveUserFullAccessPermission", "mailboxId", "")]
        public HttpResponseMessage RemoveUserFullAccessPermission(int mailboxId, [FromBody] ExchangeRecipientListDto mbxDet)
        {
            // Revokes full access for the recipients in the body.
            ProcessResult<StatusDto> processResult = _exgMailboxTransaction.RemoveUserFullAccessPermission(mailboxId, mbxDet);


            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        /// <summary>
        /// Put : exchange/mailboxes/:mailboxId/send-as-permissions
        /// Add SendAs Permissions
        /// </summary>
        [Route("{mailboxId:int:min(1)}/send-as-permissions")]
        [HttpPut]
        [ValidateModel]
        [Audit("ExgMailbox", "AddUserSendAsPermission", "mailboxId", "")]
        public HttpResponseMessage AddUserSendAsPermission(int mailboxId, ExchangeRecipientListDto mbxDet)
        {
            // Grants send-as permission to the recipients in the body.
            ProcessResult<StatusDto> processResult = _exgMailboxTransaction.AddUserSendAsPermission(mailboxId, mbxDet);


            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }


        /// <summary>
        /// Delete : exchange/mailboxes/:mailboxId/send-as-permissions
        /// Remove SendAs Permissions
        /// </summary>
        [Route("{mailboxId:int:min(1)}/send-as-permissions")]
        [HttpDelete]
        [ValidateModel]
        [Audit("ExgMailbox", "RemoveUserSendAsPermission", "mailboxId", "")]
        public HttpResponseMessage RemoveUserSendAsPermission(int mailboxId, [FromBody] ExchangeRecipientListDto mbxDet)
        {
            // Revokes send-as permission for the recipients in the body.
            ProcessResult<StatusDto> processResult = _exgMailboxTransaction.RemoveUserSendAsPermission(mailboxId, mbxDet);


            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        /// <summary>
        /// GET : exchange/mailboxes/:mailboxId/send-as-permissions
        /// Get SendAs Permissions of the users mailbox.
        /// </summary>
        [Route("{mailboxId:int:min(1)}/send-as-permissions")]
        [HttpGet]
        public HttpResponseMessage GetUserSendAsPermission(int mailboxId)
        {
            // Reads the send-as holders into the same grid shape as full access.
            ProcessResult<GridResultsDto<ExchangeMailboxAccessPermissionGridDto>> processResult = _exgMailboxTransaction.GetUserSendAsPermission(mailboxId);


            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        /// <summary>
        /// GET : exchange/mailboxes/:mailboxId/forwarding-address
        /// Get Foarwarding Address of the users mailbox.
        /// </summary>
        [Route("{mailboxId:int:min(1)}/forwarding-address")]
        [HttpGet]
        public HttpResponseMessage GetUserForwardingAddress(int mailboxId)
        {
            // The same ExchangeMailboxForwardingDto type is returned here and accepted by the PUT
            // below.
            ProcessResult<ExchangeMailboxForwardingDto> processResult = _exgMailboxTransaction.GetUserForwardingAddress(mailboxId);


            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        /// <summary>
        /// PUT : exchange/mailboxes/:mailboxId/forwarding-address
        /// Add Update Foarwarding Address of the users mailbox.
        /// </summary>
        [Route("{mailboxId:int:min(1)}/forwarding-address")]
        [HttpPut]
        [ValidateModel]
        [Audit("ExgMailbox", "UpdateUserForwardingAddress", "mailboxId", "")]
        public HttpResponseMessage UpdateUserForwardingAddress(int mailboxId, ExchangeMailboxForwardingDto mbxDet)
        {

            // Forwarding changes return a StatusDto. This action has no audit key beyond the route
            // id.
            ProcessResult<StatusDto> processResult = _exgMailboxTransaction.UpdateUserForwardingAddress(mailboxId, mbxDet);
            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        /// <summary>
        /// GET : exchange/mailboxes/:mailboxId/stats
        /// Get Mailbox Statistics of the selected mailbox.
        /// </summary>
        [Route("{mailboxId:int:min(1)}/stats")]
        [HttpGet]
        public HttpResponseMessage GetUserStatistics(int mailboxId)
        {
            // Statistics are read-only and come back as an ExchangeUserStatsDto.
            ProcessResult<ExchangeUserStatsDto> processResult = _exgMailboxTransaction.GetExchangeUserStatistics(mailboxId);


            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        /// <summary>
        /// GET : exchange/mailboxes/:mailboxId/litigation-hold
        /// Get the Mailbox Litigation Hold settings of the selected mailbox.
        /// </summary>
        [Route("{mailboxId:int:min(1)}/litigation-hold")]
        [HttpGet]
        public HttpResponseMessage GetMailboxLitigationHoldSettings(int mailboxId)
        {
            // Reads the litigation hold settings. The PUT below writes them with a
            // LitigationHoldSettingsDto.
            ProcessResult<ExchangeMailboxLitigationHoldDto> processResult = _exgMailboxTransaction.GetMailboxLitigationHoldSettings(mailboxId);


            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        /// <summary>
        /// PUT : exchange/mailboxes/:mailboxId/litigation-hold
        /// Update the Mailbox Litigation Hold settings of the selected mailbox.
        /// </summary>
        [Route("{mailboxId:int:min(1)}/litigation-hold")]
        [HttpPut]
        [ValidateModel]
        [Audit("ExgMailbox", "UpdateMailboxLitigationHoldSettings", "mailboxId", "")]
        public HttpResponseMessage UpdateMailboxLitigationHoldSettings(int mailboxId, LitigationHoldSettingsDto mbxLitigationHoldSettingsDto)
        {
            // The hold settings DTO is passed with the route id, after model validation.
            ProcessResult<StatusDto> processResult = _exgMailboxTransaction.UpdateMailboxLitigationHoldSettings(mailboxId, mbxLitigationHoldSettingsDto);

            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        /// <summary>
        /// GET : exchange/mailboxes/:mailboxId/memberships
        /// Get Distribution Groups and Mail-Enabled Security Groups Lists for a Mailbox
        /// </summary>
        [Route("{mailboxId:int:min(1)}/memberships")]
        [HttpGet]
        public HttpResponseMessage GetAllListsOfUserMailbox(int mailboxId)
        {
            // Lists the groups the mailbox belongs to as a grid.
            ProcessResult<GridResultsDto<ExchangeMailboxMembershipGridDto>> processResult = _exgMailboxTransaction.GetAllListsOfUserMailbox(mailboxId);

           
            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        /// <summary>
        /// PUT : exchange/mailboxes/:mailboxId/memberships
        /// Add Mailbox Users as the members of List
        /// </summary>
        [Route("{mailboxId:int:min(1)}/memberships")]
        [HttpPut]
        [ValidateModel]
        [Audit("ExgMailbox", "AddUserMailboxToList", "mailboxId", "")]
        public HttpResponseMessage AddUserMailboxToList(int mailboxId, ExchangeRecipientListDto input)
        {
            // Adds the mailbox as a member of each list named in the body.
            ProcessResult<StatusDto> processResult = _exgMailboxTransaction.AddUserMailboxToList(mailboxId, input);

          
            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        /// <summary>
        /// Del : exchange/mailboxes/:mailboxId/memberships
        /// Remove Mailbox Users as the members of List
        /// </summary>
        [Route("{mailboxId:int:min(1)}/memberships")]
        [HttpDelete]
        [Audit("ExgMailbox", "RemoveUserMailboxFromList", "mailboxId", "")]
        [ValidateModel]
        public HttpResponseMessage RemoveUserMailboxFromList(int mailboxId, [FromBody] ExchangeRecipientListDto input)
        {
            // Removes the mailbox from each list named in the body, which is read with FromBody.
            ProcessResult<StatusDto> processResult = _exgMailboxTransaction.RemoveUserMailboxFromList(mailboxId, input);

            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        /// <summary>
        /// Put : exchange/mailboxes/:organizationId/bulk/feasibility
        /// Check the Feasibility of the Mailboxes
        /// </summary>
        [Route("{organizationId:int:min(1)}/bulk/feasibility")]
        [HttpPut]
        public HttpResponseMessage CheckBulkMailboxFeasibility(int organizationId, ExchangeRecipientListDto inputDto)
        {
            // Every check appends to this builder instead of returning early, so the caller sees
            // all problems at once. A non-empty builder at the end is the only thing that decides
            // between status 500 and status 200.
            StringBuilder sbErrors = new StringBuilder();
            

            // A null DTO, null Recipients or an empty list skips every check and falls through to
            // a plain 200 with no body.
            if (inputDto != null && inputDto.Recipients != null && inputDto.Recipients.Count > 0)
            {
                // GroupBy uses default string equality, which is case-sensitive. For example,
                // aliases "Sales" and "sales" are not reported, but two recipients both with alias
                // "sales" give one line.
                var query = from n in inputDto.Recipients
                            group n by n.Alias;

                foreach (var loopGroup in query)
                {
                    if( loopGroup.Count( ) > 1)
                    {
                        // One line per duplicated key, however many times the key repeats. Three
                        // recipients with the same alias still give a single message.
                        sbErrors.AppendLine($"Duplicate Mailbox '{loopGroup.Key}' found");
                    }
                }

                 // Display names are grouped the same way and reported with the same message text,
                 // so the output does not say whether an alias or a display name clashed.
                 query = from n in inputDto.Recipients
                            group n by n.DisplayName;
               

                foreach (var loopGroup in query)
                {
                    if (loopGroup.Count() > 1)
                    {
                        sbErrors.AppendLine($"Duplicate Mailbox '{loopGroup.Key}' found");
                    }
                }

                // Builds one address per recipient so that clashes in the final address are found
                // even when aliases differ. Alias and Username must be non-null, since Contains is
                // called on them.
                List<String> listemail = new List<string>();
                foreach (var exgRecDto in inputDto.Recipients)
                {
                    if (exgRecDto.Alias.Contains("@"))
                    {
                        listemail.Add(exgRecDto.Alias);
                    }
                    else if (exgRecDto.Username.Contains("@"))
                    {
                        listemail.Add(exgRecDto.Username);
                    }
                    else
                    {
                        listemail.Add(exgRecDto.Alias + "@" + exgRecDto.DomainName);
                    }

                    
                }

                // Keeps only addresses that occur more than once. Two recipients with alias
                // "sales" in the same domain are therefore reported again here, after the alias
                // check already reported them.
                var duplicateAddresses = from n in listemail
                                     group n by n into g
                                     where g.Count() > 1
                                     select g.Key;


                foreach (String email in duplicateAddresses)
                {
                    sbErrors.AppendLine($"Duplicate Mailbox '{email}' found");
                }


                // The transaction judges each recipient against the organization. The result list
                // must be non-null, because Where is called on it directly.
                ProcessResult<List<ExchangeBulkMailboxFeasibilityDto>> processResultExgMailBoxes = _exgMailboxTransaction.CheckBulkMailboxFeasibility(organizationId, inputDto.Recipients);

               

                
                // Only entries with CanCreate false become errors, each as "'email' - message"
                // using the transaction's own message.
                var exgUserAlreadyExitsInDB = processResultExgMailBoxes.Result.Where(n => n.CanCreate == false);

               
                foreach (var user in exgUserAlreadyExitsInDB)
                {
                    sbErrors.AppendLine(
                        $"'{user.Email}' - {user.Message}");
                }

               
            }

            if( sbErrors.Length > 0)
            {
                // Any collected problem yields status 500 with the newline-joined messages as the
                // body. Success carries no body.
                return Request.CreateResponse(HttpStatusCode.InternalServerError, sbErrors.ToString());
            }
           else
            {
                return Request.CreateResponse(HttpStatusCode.OK);
            }
            

            
        }

        /// <summary>
        /// POST : exchange/mailboxes/bulk
        /// Create Bulk Exchange Mailboxes
        /// </summary>
        [Audit("ExgMailbox", "AddExgBulkMailbox", "", "input.OrganizationName")]
        [ValidateModel]
        [HttpPost, Route("bulk")]
        public HttpResponseMessage AddExgBulkMailbox(ExgBulkMailboxesDto input)
        {
            // Errors are collected as in CheckBulkMailboxFeasibility. Here a clean run does not
            // end the request; it queues the bulk creation.
            StringBuilder sbErrors = new StringBuilder();
           
            // With null or empty Recipients all checks below are skipped, and the input goes on to
            // the queue call at the end.
            if (input != null && input.Recipients != null && input.Recipients.Count > 0)
            {
                // Same alias, display name and derived address duplicate checks as the feasibility
                // endpoint, with the same case-sensitive grouping and one line per duplicated key.
                var query =  from n in input.Recipients
                        group n by n.Alias;

                foreach (var loopGroup in query)
                {
                    if ( loopGroup.Count() > 1)
                    {
                        
                        sbErrors.AppendLine($"Duplicate Mailbox '{loopGroup.Key}' found");
                    }
                }

                query = from n in input.Recipients
                             group n by n.DisplayName;
              

                foreach (var loopGroup in query)
                {
                    if (loopGroup.Count() > 1)
                    {

                        sbErrors.AppendLine($"Duplicate Mailbox '{loopGroup.Key}' found");
                    }
                }

                List<String> listemail = new List<string>();
                foreach (var exgRecDto in input.Recipients)
                {
                    // Address derivation follows the same three-step rule: alias with "@", else
                    // username with "@", else alias@DomainName.
                    if (exgRecDto.Alias.Contains("@"))
                    {
                        listemail.Add(exgRecDto.Alias);
                    }
                    else if (exgRecDto.Username.Contains("@"))
                    {
                        listemail.Add(exgRecDto.Username);
                    }
                    else
                    {
                        listemail.Add(exgRecDto.Alias + "@" + exgRecDto.DomainName);
                    }

                    
                }

                var duplicateAddresses = from n in listemail
                                     group n by n into g
                                     where g.Count() > 1
                                     select g.Key;

                foreach (String email in duplicateAddresses)
                {
                    sbErrors.AppendLine($"Duplicate Mailbox '{email}' found");
                }
            

                // Called with the organization and recipients before the feasibility check.
                // Nothing it returns is added to sbErrors here.
                _exchangeTransaction.CheckAliasExistance(input.OrganizationId, input.Recipients);

                // Recipients the transaction marks CanCreate false each add an "'email' - message"
                // line.
                ProcessResult<List<ExchangeBulkMailboxFeasibilityDto>> processResultExgMailBoxes = _exgMailboxTransaction.CheckBulkMailboxFeasibility(input.OrganizationId, input.Recipients);

                var exgUserAlreadyExitsInDB = processResultExgMailBoxes.Result.Where(n => n.CanCreate == false);


                foreach (var user in exgUserAlreadyExitsInDB)
                {
                    sbErrors.AppendLine(
                        $"'{user.Email}' - {user.Message}");
                }


                // Settings of the chosen server role for this organization. Their IP address and
                // credentials are copied onto the input, so they travel with it into the queued
                // operation.
                ProcessResult<ServerRoleDto> processResultServers = _serversTransaction.GetServerByRoleIdSettings(input.OrganizationId, input.ServerRoleId);

               

                ServerRoleDto serverRoleSettings = processResultServers.Result;
                // Result must be non-null, since its members are read without a check.
                input.ServerIp = serverRoleSettings.IpAddress;

               

                // A missing user name or password is reported, but the copies below still run, so
                // the input may carry empty credentials when other errors stop the request anyway.
                if (string.IsNullOrEmpty(serverRoleSettings.UserName))
                {
                    sbErrors.AppendLine(
                        $"Exchange username missing in configuraton");
                }

                if (string.IsNullOrEmpty(serverRoleSettings.Password))
                {
                    sbErrors.AppendLine(
                        $"Exchange password missing in configuraton");
                }
                input.ExchangeUsername = serverRoleSettings.UserName;
                input.ExchangePassword = serverRoleSettings.Password;

                // Allow and deny entries are fetched for the server role's resource, and each
                // entry is split by IsAllow.
                ProcessResult<List<AllowOrDenyIpAddressDto>> processResultAllowOrDeny = _exgMailboxTransaction.GetAllowOrDenyIpAddressByResource(serverRoleSettings.ResourceId);


               

                var allowIP = processResultAllowOrDeny.Result.Where(n => n.IsAllow == true);
                var denyIP = processResultAllowOrDeny.Result.Where(n => n.IsAllow == false);
                // A deny entry equal to the client IP blocks the request. An empty deny list
                // blocks nobody.
                if (denyIP != null && denyIP.Any() && denyIP.Where(n => n.IpAddress == Request.GetClientIp()).Any())
                {
                    sbErrors.AppendLine("Your IP Address is Blocked");
                }
                // The allow list acts only when it has entries. The client must then match one, so
                // with allow entries A and B a client at C is refused, while an empty allow list
                // admits everyone.
                if (allowIP != null && allowIP.Any() && !allowIP.Where(n => n.IpAddress == Request.GetClientIp()).Any())
                {
                    sbErrors.AppendLine("You are not Authorized to add Mailbox");
                }

           


            }

            if (sbErrors.Length > 0)
            {
                // Problems from any of the checks stop the request with status 500 before anything
                // is queued.
                return Request.CreateResponse(HttpStatusCode.InternalServerError, sbErrors.ToString());
            }

            // The input now carries ServerIp, ExchangeUsername and ExchangePassword, and it is
            // queued as a bulk mailbox operation whose result becomes the body.
            var processResult = _queuedOperationTransaction.AddExgBulkMailboxQueueOperation(input);


            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        /// <summary>
        /// PUT : exchange/mailboxes/:organizationId/bulk
        /// Update existing Mailboxes in bulk
        /// </summary>
        [Audit("ExgMailbox", "UpdateExgBulkMailbox", "organizationId", "")]
        [ValidateModel]
        [HttpPut, Route("{organizationId:int:min(1)}/bulk")]
        public HttpResponseMessage UpdateExgBulkMailbox(int organizationId, ExgEditBulkMailboxDto inputDto)
        {
            // Checks run only when MbxIds has entries. Otherwise the DTO goes to the queue call
            // with none of the checks below.
            StringBuilder sbErrors = new StringBuilder();


            if (inputDto != null && inputDto.MbxIds != null && inputDto.MbxIds.Count > 0)
            {

                // At least one of the five option flags must be true. The checks below still run
                // after this error, so every message is reported together.
                if( inputDto.ChangeSAMAccountName == false && inputDto.PrimarySmtpAddressDomain == false && inputDto.RenameEmailAddress == false
                    && inputDto.SetMailBoxType == false && inputDto.SetMailboxBillingCategory == false)
                {
                    sbErrors.AppendLine($"Please select atleast one option to update.");
                }


                // Recipient duplicates and feasibility are checked only when SAM account names
                // change. The other options never consult Recipients.
                if (inputDto.ChangeSAMAccountName == true)
                {
                    // A SAM account name that appears more than once in DuplicateSamAccountNames
                    // gives one line per name, using case-sensitive grouping.
                    if( inputDto.DuplicateSamAccountNames != null)
                    {
                        var query = from n in inputDto.DuplicateSamAccountNames
                                    group n by n.SAMAccountName;
                       

                        foreach( var loopGroup in query)
                        {
                            if( loopGroup.Count() > 1)
                            {
                                sbErrors.AppendLine($"Duplicate SAM account name '{loopGroup.Key}' found");
                            }
                        }
                    }

                    if (inputDto.Recipients != null)
                    {
                        // Same alias, display name and derived address duplicate checks as the
                        // create path.
                        var query = from n in inputDto.Recipients
                                    group n by n.Alias;

                        foreach (var loopGroup in query)
                        {
                            if (loopGroup.Count() > 1)
                            {
                                sbErrors.AppendLine($"Duplicate Mailbox '{loopGroup.Key}' found");
                            }
                        }

                         query = from n in inputDto.Recipients
                                    group n by n.DisplayName;
                        

                        foreach (var loopGroup in query)
                        {
                            if (loopGroup.Count() > 1)
                            {
                                sbErrors.AppendLine($"Duplicate Mailbox '{loopGroup.Key}' found");
                            }
                        }

                        List<String> listemail = new List<string>();
                        foreach (var exgRecDto in inputDto.Recipients)
                        {
                            if (exgRecDto.Alias.Contains("@"))
                            {
                                listemail.Add(exgRecDto.Alias);
                            }
                            else if (exgRecDto.Username.Contains("@"))
                            {
                                listemail.Add(exgRecDto.Username);
                            }
                            else
                            {
                                listemail.Add(exgRecDto.Alias + "@" + exgRecDto.DomainName);
                            }

                            
                        }

                        var duplicateAddresses = from n in listemail
                                                                 group n by n into g
                                                                 where g.Count() > 1
                                                                 select g.Key;

                        foreach(String email in duplicateAddresses)
                        {
                            sbErrors.AppendLine($"Duplicate Mailbox '{email}' found");
                        }
                        

                        // Aliases and feasibility are checked against the route organizationId.
                        // Any recipient marked CanCreate false adds a line.
                        _exchangeTransaction.CheckAliasExistance(organizationId, inputDto.Recipients);

                        ProcessResult<List<ExchangeBulkMailboxFeasibilityDto>> processResultExgMailBoxes = _exgMailboxTransaction.CheckBulkMailboxFeasibility(organizationId, inputDto.Recipients);

                        var exgUserAlreadyExitsInDB = processResultExgMailBoxes.Result.Where(n => n.CanCreate == false);


                        foreach (var user in exgUserAlreadyExitsInDB)
                        {
                            sbErrors.AppendLine(
                                $"'{user.Email}' - {user.Message}");
                        }
                    }
                    
                }

                

                // Choosing a new primary SMTP domain requires the domain text to be non-empty.
                if( inputDto.PrimarySmtpAddressDomain ==true && string.IsNullOrEmpty(inputDto.PrimarySmtpAddressDomainText))
                {
                    sbErrors.AppendLine($"Please input Primary SMTP Domain address");
                }

                // Renaming addresses requires both the search phrase and the replace phrase.
                // Either one being null or empty adds the same single message.
                if (inputDto.RenameEmailAddress == true && (string.IsNullOrEmpty(inputDto.SearchPhrase) || string.IsNullOrEmpty(inputDto.ReplacePhrase)))
                {
                    sbErrors.AppendLine($"Please input search phrase and replace phrase");
                }



                // Policies are looked up by ServiceLocation.OrganizationId, while the server role
                // below uses the route organizationId. ServiceLocation must be non-null, since it
                // is dereferenced here and below.
                ProcessResult<List<ExchangePolicyResultDto>> processResultServerPolocies = _serversTransaction.GetExchangePolicyByOrganization(inputDto.ServiceLocation.OrganizationId);

                // The fetched policies are stored on the DTO, so the queued update carries them
                // with it.
                inputDto.ExchangePolicy = processResultServerPolocies.Result;

                // As in bulk creation, the server role's IP address and credentials are copied
                // into ServiceLocation for the queued work.
                ProcessResult<ServerRoleDto> processResultServers = _serversTransaction.GetServerByRoleIdSettings(organizationId, inputDto.ServiceLocation.ServerRoleId);

                ServerRoleDto serverRoleSettings = processResultServers.Result;
                inputDto.ServiceLocation.ServerIp = serverRoleSettings.IpAddress;



                // Empty credentials are reported but still copied, as on the create path.
                if (string.IsNullOrEmpty(serverRoleSettings.UserName))
                {
                    sbErrors.AppendLine(
                        $"Exchange username missing in configuraton");
                }

                if (string.IsNullOrEmpty(serverRoleSettings.Password))
                {
                    sbErrors.AppendLine(
                        $"Exchange password missing in configuraton");
                }
                inputDto.ServiceLocation.UserName = serverRoleSettings.UserName;
                inputDto.ServiceLocation.Password = serverRoleSettings.Password;

                // The IP allow and deny rules are applied exactly as for bulk creation, keyed by
                // the role's ResourceId.
                ProcessResult<List<AllowOrDenyIpAddressDto>> processResultAllowOrDeny = _exgMailboxTransaction.GetAllowOrDenyIpAddressByResource(serverRoleSettings.ResourceId);




                var allowIP = processResultAllowOrDeny.Result.Where(n => n.IsAllow == true);
                var denyIP = processResultAllowOrDeny.Result.Where(n => n.IsAllow == false);
                if (denyIP != null && denyIP.Any() && denyIP.Where(n => n.IpAddress == Request.GetClientIp()).Any())
                {
                    sbErrors.AppendLine("Your IP Address is Blocked");
                }
                if (allowIP != null && allowIP.Any() && !allowIP.Where(n => n.IpAddress == Request.GetClientIp()).Any())
                {
                    sbErrors.AppendLine("You are not Authorized to add Mailbox");
                }




            }

            if (sbErrors.Length > 0)
            {
                // Any accumulated message stops the update with status 500 and the joined text.
                return Request.CreateResponse(HttpStatusCode.InternalServerError, sbErrors.ToString());
            }

            // Reached when no errors were found, including when MbxIds was null or empty and
            // nothing was checked.
            var processResult = _queuedOperationTransaction.UpdateExgBulkMailboxQueueOperation(inputDto);

           
           
                return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
            
           
        }



        /// <summary>
        /// PUT : exchange/mailboxes/:mailboxId/auto-reply
        /// Add AutoReply details to a mailbox
        /// </summary>
        [Route("{mailboxId:int:min(1)}/auto-reply")]
        [HttpPut]
        [ValidateModel]
        [Audit("ExgMailbox", "SetUserAutoReplyConfiguration", "mailboxId", "")]
        public HttpResponseMessage SetUserAutoReplyConfiguration(int mailboxId, ExchangeMailboxOutOfOfficeDto mbxDet)
        {
            // Auto-reply settings are passed with the route id. GET on the same path returns the
            // same DTO type.
            ProcessResult<StatusDto> processResult = _exgMailboxTransaction.SetUserAutoReplyConfiguration(mailboxId, mbxDet);
            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        /// <summary>
        /// GET : exchange/mailboxes/:mailboxId/auto-reply
        /// Get the AutoReply Settings of the selected mailbox.
        /// </summary>
        [Route("{mailboxId:int:min(1)}/auto-reply")]
        [HttpGet]
        public HttpResponseMessage GetMailboxAutoReplyConfiguration(int mailboxId)
        {
            // Reads the auto-reply configuration as an ExchangeMailboxOutOfOfficeDto.
            ProcessResult<ExchangeMailboxOutOfOfficeDto> processResult = _exgMailboxTransaction.GetMailboxAutoReplyConfiguration(mailboxId);


            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        /// <summary>
        /// POST : exchange/mailboxes/pst-export
        /// Create a PST Export Request
        /// </summary>
        [Route("pst-export")]
        [ValidateModel]
        [Audit("ExgMailbox", "CreateExchangePstExportRequest", "", "")]
        [HttpPost]
        public HttpResponseMessage CreateExchangePstExportRequest(ExchangeMailboxExportRequestDto inputDto)
        {

            // PreRequisites either supplies the mailbox details or a ready response. When it
            // returns false, that response goes back unchanged and nothing else runs.
            if (!PreRequisites(inputDto.MailboxId, out ExgMailboxDto mbxDetails, out HttpResponseMessage responseMessage))
            {
                return responseMessage;
            }

            // The check is keyed by the API user, the PstExport operation type and the mailbox id
            // taken from the fetched details.
            bool operationAlreadyPresent = _exgMailboxTransaction.CheckChildOperationPresent(this.ApiUserId, ExchangeOperationTypeConstants.PstExport, mbxDetails.ExgMailboxId);

            if (operationAlreadyPresent)
            {
                var existingQueuedOperations = _queuedOperationTransaction.GetQueuedOperations( this.ApiUserId, mbxDetails).ToList();

                // The earliest matching operation, the one with the lowest QueuedOperationId, is
                // the one judged. A match is an export in progress or remotely started.
                // FirstOrDefault yields null when none match, so such an operation must exist
                // whenever CheckChildOperationPresent reports true.
                var sameExportOperation = existingQueuedOperations.Where(x => x.OperationType == ExchangeOperationTypeConstants.PstExport && (x.OperationState == GridOperationStateConstants.InProgress
                                        || x.OperationState == GridOperationStateConstants.RemoteProcessStarted)).OrderBy(x => x.QueuedOperationId).FirstOrDefault();

                // The status lookup uses a freshly constructed QueuedOperationTransaction, not the
                // injected one, passing the earlier operation's MasterId and ParentId with the API
                // user.
                var queuedOperationStatus = new Transactions.QueuedOperationTransaction().GetQueuedOperationStatus(sameExportOperation.MasterId, sameExportOperation.ParentId, this.ApiUserId);

                // A null or empty status does not block. The earlier export is disabled under both
                // its MasterId and its ParentId, each paired with its QueuedOperationId, and the
                // new request proceeds. Any other status rejects this request.
                if (string.IsNullOrEmpty(queuedOperationStatus))
                {
                    _exchangePstFileTransaction.SetOperationDisabled(sameExportOperation.QueuedOperationId, sameExportOperation.MasterId);
                    _exchangePstFileTransaction.SetOperationDisabled(sameExportOperation.QueuedOperationId, sameExportOperation.ParentId);
                } else
                {
                    // The earlier export is left untouched, and the client gets status 500 with
                    // the wait message.
                    return Request.CreateResponse(HttpStatusCode.InternalServerError,
                   $"Another PST Export of same Mailbox is under process. Please wait for its completion.");
                }
            }

            // The export request is created only after any earlier export was either disabled or
            // found absent.
            var processResult = _exgMailboxTransaction.CreateExgPstExportRequest(inputDto);

            // A null Result is mapped to status 500 with a generic message. Any non-null result
            // returns with status 200.
            if(processResult.Result == null)
            {
                return Request.CreateResponse(HttpStatusCode.InternalServerError,
                   $"Error Occurred in Operation");
            }

            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        /// <summary>
        /// Builds a StatusDto that explains whether a PST export may run for the mailbox. The
        /// checks run in a fixed order and the first failure is returned: missing input, an export
        /// already queued, extensions disallowed, then a missing source file when reuse is
        /// requested.
        /// </summary>
        private StatusDto OperationExplanation(ExchangeMailboxExportRequestDto inputDto, ExgMailboxDto mailbox)
        {
            // Null input or a null mailbox fails at once, before any transaction is called.
            if( inputDto == null || mailbox == null)
            {
                return new StatusDto()
                {
                    IsSuccess = false,
                    Message = $"Error Occurred trying to Export PST File",
                };
            }

            // This check uses inputDto.MailboxId directly, while the export endpoint uses the id
            // from the fetched mailbox details.
            bool operationAlreadyPresent = _exgMailboxTransaction.CheckChildOperationPresent(this.ApiUserId, ExchangeOperationTypeConstants.PstExport, inputDto.MailboxId);

            if (operationAlreadyPresent)
            {
                return new StatusDto()
                {
                    IsSuccess = false,
                    Message = $"Another PST Export of Mailbox {mailbox.DisplayName} is under process. Please wait for its completion.",
                };
            }

            else if (Constants.CommonConstants.IsFileExtensionAllowed == false)
            {
                return new StatusDto()
                {
                    IsSuccess = false,
                    Message = $"File extension {inputDto.FileFormat} is not allowed by administrator for PST Export of Mailbox {mailbox.DisplayName}.",
                };
            }
            else if (inputDto.UseExistingOperation)
            {
                // Only when the existing operation is reused must its PST file already exist. For
                // example, FilePath "D:\Exports" and ActualPstFileName "a.pst" give
                // "D:\Exports\a.pst". Path.Combine throws if either part is null.
                string sourceFilePath = Path.Combine(mailbox.FilePath, mailbox.ActualPstFileName);
                if (!File.Exists(sourceFilePath))
                {
                    return new StatusDto()
                    {
                        IsSuccess = false,
                        Message = $"PST file doesn't exist of Mailbox {mailbox.DisplayName}",
                    };
                }
            }

            // Success is returned only when none of the checks above matched.
            return new StatusDto()
            {
                IsSuccess = true,
                Message = $"Request can be performed",
            };

        }

        /// <summary>
        /// GET : exchange/mailboxes/:serverRoleId/:mailboxId/pst-export
        /// GET File size statistics and folder size on mailbox server
        /// </summary>
        [Route("{serverRoleId:int:min(1)}/{mailboxId:int:min(1)}/pst-export")]
        [HttpGet]
        public HttpResponseMessage GetExgMbExportReqStatModel(int serverRoleId, int mailboxId)
        {
            // Both ids are route-constrained to at least 1 and are passed on for the export size
            // statistics.
            var processResult = _exgMailboxTransaction.GetExgMbExportReqStatModel(serverRoleId, mailboxId);


            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        /// <summary>
        /// GET : exchange/mailboxes/:serverRoleId/pst-export-clean-up-settings
        /// GET Ppst file clean up file and folder maximum size
        /// </summary>
        [Route("{serverRoleId:int:min(1)}/pst-export-clean-up-settings")]
        [HttpGet]
        public HttpResponseMessage GetExgMbPstCleanUpSettings(int serverRoleId)
        {
            // Reads the PST clean-up limits for the given server role.
            var processResult = _exgMailboxTransaction.GetExgMbCleanUpSettings(serverRoleId);


            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        /// <summary>
        /// POST: exchange/mailboxes/pst-import
        /// POST Start PST Import request
        /// </summary>
        [Route("pst-import")]
        [Audit("ExgMailbox", "CreateExchangePstImportRequest", "", "")]
        [ValidateModel]
        [HttpPost]
        public HttpResponseMessage CreateExchangePstImportRequest(ExchangeMailboxImportRequestDto inputDto)
        {
            // get mailbox details
            if (!PreRequisites(inputDto.MailboxId, out ExgMailboxDto mbxDetails, out HttpResponseMessage responseMessage))
            {
                // PreRequisites' own response is returned when the mailbox cannot be used.
                return responseMessage;
            }

            // Same duplicate check as for export, but with the PstImport operation type.
            bool operationAlreadyPresent = _exgMailboxTransaction.CheckChildOperationPresent(this.ApiUserId, ExchangeOperationTypeConstants.PstImport, mbxDetails.ExgMailboxId);

            if (operationAlreadyPresent)
            {
                // The earliest in-progress or remotely started import is chosen the same way as
                // for export. It must exist whenever CheckChildOperationPresent reports true.
                var existingQueuedOperations = _queuedOperationTransaction.GetQueuedOperations(this.ApiUserId, mbxDetails).ToList();

                var sameImportOperation = existingQueuedOperations.Where(x => x.OperationType == ExchangeOperationTypeConstants.PstImport && (x.OperationState == GridOperationStateConstants.InProgress
                                        || x.OperationState == GridOperationStateConstants.RemoteProcessStarted)).OrderBy(x => x.QueuedOperationId).FirstOrDefault();


                // Unlike export, no status lookup is made. An earlier import with empty
                // ExceptionDetails is disabled under its MasterId and ParentId so the new one can
                // start. An earlier import with exception details blocks the request.
                if (string.IsNullOrEmpty(sameImportOperation.ExceptionDetails))
                {
                    _exchangePstFileTransaction.SetOperationDisabled(sameImportOperation.QueuedOperationId, sameImportOperation.MasterId);
                    _exchangePstFileTransaction.SetOperationDisabled(sameImportOperation.QueuedOperationId, sameImportOperation.ParentId);
                }
                else
                {
                    return Request.CreateResponse(HttpStatusCode.InternalServerError,
                   $"Another PST Import of same Mailbox is under process. Please wait for its completion.");
                }
            }

            // No null check on Result is made here. Whatever the transaction returns goes out with
            // status 200.
            ProcessResult<StatusDto> processResult = _exgMailboxTransaction.CreateExgPstImportRequest(inputDto);
          


            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        /// <summary>
        /// GET: exchange/mailboxes/:serverRoleId/:mailboxId/pst-import
        /// GET File size statistics and folder size on Exchange server for PST Import
        /// </summary>
        [Route("{serverRoleId:int:min(1)}/{mailboxId:int:min(1)}/pst-import")]
        [HttpGet]
        public HttpResponseMessage GetExgMbImportReqStatModel(int serverRoleId, int mailboxId)
        {
            // Import size statistics are read per server role and mailbox, as for export.
            var processResult = _exgMailboxTransaction.GetExgMbImportReqStatModel(serverRoleId, mailboxId);


            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        /// <summary>
        /// GET: exchange/mailboxes/:mailboxId/{opType}/pst-queued-op
        /// GET: pst export and import queued op details for cancel operation
        /// </summary>
        [Route("{mailboxId:int:min(1)}/{opType}/pst-queued-op")]
        [HttpGet]
        public HttpResponseMessage GetPstQueuedOp(int mailboxId, string opType)
        {
            // opType is an unconstrained route string and is passed as is. The transaction alone
            // decides which values it accepts.
            var processResult = _exgMailboxTransaction.GetPstQueuedOp(mailboxId, opType);


            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }


        /// <summary>
        /// POST : exchange/mailboxes/set-userphoto
        /// Set user Photo 
        /// </summary>
        [Route("set-userphoto")]
        [HttpPost]
        [ValidateModel]
        public HttpResponseMessage SetUserPhoto(ExchangeMailboxUserPhotoDto input)
        {
            // Sets the photo described in the body. This endpoint carries no Audit attribute.
            ProcessResult<StatusDto> processUserPhotoResult = _exchangeUserPhotoTransaction.SetUserPhoto(input);

            return Request.CreateResponse(HttpStatusCode.OK, processUserPhotoResult.Result);
        }

        /// <summary>
        /// GET : exchange/mailboxes/:mailboxId/get-userphoto
        /// get user photo 
        /// </summary>
        [Route("{mailboxId:int:min(1)}/get-userphoto")]
        [HttpGet]
        public HttpResponseMessage GetUserPhoto(int mailboxId)
        {
            // Returns the photo DTO for the mailbox with status 200.
            ProcessResult<ExchangeMailboxUserPhotoDto> processResult = _exchangeUserPhotoTransaction.GetUserPhoto(mailboxId);

            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        /// <summary>
        /// POST : exchange/mailboxes/:mailboxId/remove-userphoto
        /// Remove user Photo 
        /// </summary>
        [Route("{mailboxId:int:min(1)}/remove-userphoto")]
        [HttpPost]
        [ValidateModel]
        [Audit("ExgMailbox", "RemoveUserPhoto", "mailboxId", "")]
        public HttpResponseMessage RemoveUserPhoto(int mailboxId)
        {
            // Removal is a POST with no body, and the route id alone selects the mailbox.
            ProcessResult<StatusDto> processUserPhotoResult = _exchangeUserPhotoTransaction.RemoveUserPhoto(mailboxId);

            return Request.CreateResponse(HttpStatusCode.OK, processUserPhotoResult.Result);
        }


        /// <summary>
        /// PUT : exchange/mailboxes/:mailboxId/change-type/:mailboxType
        /// Add ResourceType to the mailbox 
        /// </summary>
        [ValidateModel]
        [Audit("ExgMailbox", "ChangeMailboxType", "mailboxId", "")]
        [Route("{mailboxId:int:min(1)}/change-type/{mailboxType}")]
        [HttpPut]
        public HttpResponseMessage ChangeMailboxType(int mailboxId, string mailboxType)
        {
            // mailboxType comes from the route as free text, without a constraint, and is passed
            // unchanged to the transaction.
            ProcessResult<StatusDto> processResult = _exgMailboxTransaction.ChangeMailboxType(mailboxId, mailboxType);
           

            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        /// <summary>
        /// PUT : exchange/mailboxes/:mailboxId/account-expiry
        /// Update account Expiry date
        /// </summary>
        [ValidateModel]
        [Audit("ExgMailbox", "UpdateAccountExpiryDate", "", "")]
        [Route("{mailboxId:int:min(1)}/account-expiry")]
        [HttpPut()]
        public HttpResponseMessage UpdateAccountExpiryDate(ExchangeUpdateAccountExpiryDateDto accountExpiryDateDto)
        {
            // The {mailboxId} route segment is not a parameter of this method, so the transaction
            // receives only the DTO, which must itself identify the mailbox.
            ProcessResult<StatusDto> processResult = _exgMailboxTransaction.UpdateAccountExpiryDate(accountExpiryDateDto);
            


            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        /// <summary>
        /// GET : exchange/mailboxes/:mailboxId/account-expiry
        /// Get acccount expiry date
        /// </summary>
        [Route("{mailboxId:int:min(1)}/account-expiry")]
        [HttpGet]
        public HttpResponseMessage GetAccountExpiryDate(int mailboxId)
        {
            // The expiry comes back as a nullable DateTime, so a mailbox without an expiry yields
            // a null body value.
            ProcessResult<DateTime?> processResult = _exgMailboxTransaction.GetAccountExpiryDate(mailboxId);


            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        /// <summary>
        /// GET : exchange/mailboxes/:mailboxId/email-signature
        /// get email signature
        /// </summary>
        [Route("{mailboxId:int:min(1)}/email-signature")]
        [HttpGet]
        public HttpResponseMessage GetEmailSignature(int mailboxId)
        {
            // Reads the signature as an ExchangeMailboxEmailSignatureDto.
            ProcessResult<ExchangeMailboxEmailSignatureDto> processResult = _exgMailboxTransaction.GetEmailSignature(mailboxId);

            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        /// <summary>
        /// PUT : exchange/mailboxes/:mailboxId/email-signature
        /// set signature
        /// </summary>
        [Route("{mailboxId:int:min(1)}/email-signature")]
        [HttpPut]
        [ValidateModel]
        [Audit("ExgMailbox", "SetEmailSignature", "", "")]
        public HttpResponseMessage SetEmailSignature(ExchangeMailboxEmailSignatureDto emailSignatureDto)
        {
            // As with the account expiry update, the route id is not bound here. The DTO alone is
            // sent to SetEmailSignature.
            ProcessResult<StatusDto> processResult = _exgMailboxTransaction.SetEmailSignature(emailSignatureDto);

            return Request.CreateResponse(HttpStatusCode.OK, processResult.Result);
        }

        #endregion
    }
}
