/*
 * Serves the HTTP API for resource mailboxes under office365/resource-mailboxes: creating, paged
 * listing, reading and deleting them, plus sub-routes of one mailbox for its archive, properties,
 * email addresses, recipient lists, forwarding, statistics, policy settings and list memberships.
 * Nearly every action runs the same steps in order: load the record by route id, refuse a missing
 * record, refuse an ExchangeId of 0 for most reads, check a right on the record's organization,
 * call a transaction, then answer with the id and a status message. The resource mailbox
 * transaction does most of the work. The general mailbox transaction handles linked users and list
 * memberships, and the organization transaction supplies organization and license data.
 */
using BRARENEX.Workflow.Apis.Attributes.Filters;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;
using BRARENEX.Workflow.Apis.Models.Exchange;
using BRARENEX.Workflow.Apis.Models.ExchangeServer;
using BRARENEX.Workflow.Apis.Models.Office365;
using System.Data;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using BRARENEX.Workflow.Apis.Controllers;
using BRARENEX.Workflow.Apis.Transactions.Implementations;
using System;
using System.Linq;


namespace BRARENEX.Workflow.Apis.Controllers
{
    /// <summary>
    /// Every mailbox route takes a positive integer id. The int:min(1) constraint means an id of 0
    /// or below matches no route and never reaches an action. ValidateRights covers the whole
    /// controller, and each action also checks a per-organization right on
    /// Office365ResourceMailboxes itself.
    /// </summary>
    [RoutePrefix("office365/resource-mailboxes")]
    [ValidateRights]
    public class Office365ResourceMailboxController : BaseController
    {        
        private readonly IUserPermissionsTransaction _usrPermTransaction;
        /// <summary>
        /// Used only by the linked-user branch of the general-properties read and by the two
        /// membership changes. Each of those actions still loads the mailbox record through the
        /// resource mailbox transaction first, so existence and rights are settled before this
        /// transaction is reached.
        /// </summary>
        private readonly IOffice365MailboxTransaction _o365MailboxTransaction;
        /// <summary>
        /// Every action in the controller calls this transaction at least once. Create and list
        /// call it directly. All the others call it first for the record lookup, and the returned
        /// record also supplies the organization for the rights check.
        /// </summary>
        private readonly IOffice365ResourceMailboxTransaction _office365ResourceMailboxTransaction;
        /// <summary>
        /// Both of its calls come after the rights check has passed, so organization data and the
        /// organization's Exchange license are never loaded for a caller who lacks the right on
        /// that organization.
        /// </summary>
        private readonly IOrganizationTransaction _organizationTransaction;

        /// <summary>
        /// Dependencies are injected. The organization transaction serves only the
        /// advanced-properties and policy-settings actions, and the general mailbox transaction
        /// serves the linked-user lookup and the membership changes.
        /// </summary>
        public Office365ResourceMailboxController(IOffice365MailboxTransaction o365MailboxTransaction, IUserPermissionsTransaction userPermTransaction, 
            IOffice365ResourceMailboxTransaction o365ResourceMailboxTransaction, IOrganizationTransaction organizationTransaction)
        {
            // The arguments are stored as given, with no null check. A null dependency would
            // therefore show up only as a NullReferenceException in the first action that uses
            // that field.
            _office365ResourceMailboxTransaction = o365ResourceMailboxTransaction;
            _o365MailboxTransaction = o365MailboxTransaction;
            _usrPermTransaction = userPermTransaction;
            _organizationTransaction= organizationTransaction;
            
        }
        /// <summary>
        /// No id exists before creation, so the audit names input.DisplayName instead of a route
        /// parameter.
        /// </summary>
        [Audit("Office365ResourceMailbox", "AddExchangeResourceMailbox", "", "input.DisplayName")]
        [HttpPost]
        [Route("")]
        [ValidateModel]
        public HttpResponseMessage AddExchangeResourceMailbox(O365ResourceMailboxDto input)
        {
            // No record exists yet, so rights are checked against the organization id the caller
            // supplies in the body.
            CheckPermission(input.OrganizationId, SecurableItem.Office365ResourceMailboxes,Permission.Create);

            // The new mailbox id is returned in the body with 201 Created. No Location header is
            // set here.
            int exgMailboxId = _office365ResourceMailboxTransaction.AddExchangeResourceMailbox(input, ApiUserInformation.ApiUserId);
            // Created (201) is used only here. Every other action in the controller answers 200 OK
            // on success, including the archive creation, which adds a child resource to an
            // existing mailbox.
            return Request.CreateResponse(HttpStatusCode.Created, new
            {
                ExgMailboxId = exgMailboxId,
                StatusMessage = "Exchange resourceMailbox has been created successfully.",
            });
        }

        /// <summary>
        /// Reads carry no Audit attribute; only the actions that change state do.
        /// </summary>
        [HttpGet]
        [Route("{exgMailboxId:int:min(1)}", Name = "GetOffice365ResourceMailboxDetails")]
        public HttpResponseMessage GetOffice365ResourceMailboxDetails(int exgMailboxId)
        {
            // The detail lookup is used by this read, delete and the archive actions. The other
            // actions load the record through GetExchangeResourceMailbox.
            var exgMailbox = _office365ResourceMailboxTransaction.GetOffice365ResourceMailboxDetail(exgMailboxId);

            // The lookup runs before the rights check because the organization to check comes from
            // the stored record, not from the request. A missing id therefore produces the
            // not-found error before any rights check runs.
            Exceptions.ExceptionFactory.ThrowIfNull(exgMailbox, "Specified Office365 resourceMailbox not found.");

            // Reading one mailbox asks for Read on the stored record's organization, whereas the
            // list action below asks for ReadWrite on the organization named in the query string.
            CheckPermission(exgMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Read);

            // The detail DTO goes out unchanged, archive fields included, and no unit conversion
            // is applied here. Only the archive-settings read turns the byte quotas into
            // megabytes.
            return Request.CreateResponse(HttpStatusCode.OK, exgMailbox);
        }

        /// <summary>
        /// Lists the mailboxes of the organization named in the query string, filtered by the other
        /// fields of the search DTO and paged by the base controller's Offset and Limit.
        /// </summary>
        [HttpGet]
        [Route("")]
        public HttpResponseMessage GetAllExchangeResourceMailboxs([FromUri] O365ResourceMailboxSearchDto searchDto)
        {
            // There is no stored record to read here, so rights are checked against the
            // organization id in the query string. This list requires ReadWrite on that
            // organization.
            CheckPermission(searchDto.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.ReadWrite);

            // Count is always true, so the total is computed even when the caller receives only
            // the records array. Offset and Limit come from the base controller.
            PagingDto pagingDto = new PagingDto
            {
                Offset = Offset,
                Limit = Limit,
                Count=true
            };

            // A single transaction call returns both the current page and its totals. The paging
            // headers and either response body are therefore built from the same result.
            PaginationDataModel<O365ResourceMailboxDto> paginationDataModel = _office365ResourceMailboxTransaction.GetExchangeResourceMailboxs(searchDto,pagingDto);
            // This call must follow the transaction call, because the headers are taken from the
            // model that call returns.
            SetPagingHeaders(paginationDataModel);

            // Only the presence of the cursor-totalcount request header counts, not its value.
            // With it the caller gets the whole pagination model, totals included. Without it only
            // the records array is returned. The paging headers set above go out in both cases.
            if (Request.Headers.Contains("cursor-totalcount"))
            {
                return Request.CreateResponse(HttpStatusCode.OK, paginationDataModel);
            }
            else
            {
                return Request.CreateResponse(HttpStatusCode.OK, paginationDataModel.records);
            }
        }

        /// <summary>
        /// The third Audit argument names the action's id parameter, here exgMailboxId to match the
        /// route token, and the fourth is left empty. The create action does the reverse and names
        /// input.DisplayName, because no id exists yet.
        /// </summary>
        [Audit("Office365ResourceMailbox", "DeleteExchangeResourceMailbox", "exgMailboxId", "")]
        [HttpDelete]
        [Route("{exgMailboxId:int:min(1)}")]
        public HttpResponseMessage DeleteExchangeResourceMailbox(int exgMailboxId)
        {
            // Delete loads the detail record, which carries Name and OrganizationId, and passes
            // the whole record to the transaction rather than just the id.
            ExchangeResourceMailboxForAdminResponseDto exGMailbox = _office365ResourceMailboxTransaction.GetOffice365ResourceMailboxDetail(exgMailboxId);
            // A missing id stops here with its own not-found message, before the rights check runs
            // and before anything is deleted.
            Exceptions.ExceptionFactory.ThrowIfNull(exGMailbox, "Specified ExGMailbox not found");
            // Delete is checked against the organization of the stored record, so the caller
            // cannot pick the organization that the check uses.
            CheckPermission(exGMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Delete);

            // If the transaction throws, the exception leaves the action before the success
            // response below is built. The 200 with the deleted message is therefore sent only
            // after this call has returned.
            _office365ResourceMailboxTransaction.DeleteExchangeResourceMailbox(exGMailbox);
            // The name in the message comes from the record loaded before deletion, so it is still
            // available after the record is gone.
            return Request.CreateResponse(HttpStatusCode.OK, new { ExgMailboxId = exgMailboxId, StatusMessage = exGMailbox.Name + " mail-enabled resource-mailbox has been deleted successfully." });

        }

        /// <summary>
        /// The archive-mailbox path carries three actions. POST here creates the archive, GET below
        /// reads its settings, and PUT on the enable-disable child switches it on or off. Each
        /// takes its id as mailboxId, and the audited ones name that same parameter in their Audit
        /// attribute.
        /// </summary>
        [Audit("Office365ResourceMailbox", "AddArchiveResourceMailbox", "mailboxId", "")]
        [Route("{mailboxId:int:min(1)}/archive-mailbox")]
        [HttpPost]
        [ValidateModel]
        public HttpResponseMessage AddArchiveResourceMailbox(int mailboxId, CreateArchiveMailboxDto arcMbxDet)
        {
            // The archive actions work on the detail record because it carries the archive fields
            // checked below.
            ExchangeResourceMailboxForAdminResponseDto exGMailbox = _office365ResourceMailboxTransaction.GetOffice365ResourceMailboxDetail(mailboxId);

            // An unknown id makes the detail lookup come back empty, and the action ends with this
            // message before either the right or the archive field is examined.
            Exceptions.ExceptionFactory.ThrowIfNull(exGMailbox, "Specified resource mailbox not found");

            CheckPermission(exGMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Create);

            // A nonzero ArchiveMailboxId marks an existing archive, so a second create is refused.
            // Creating the archive requires the Create right on the mailbox's organization.
            Exceptions.ExceptionFactory.ThrowIfTrue(exGMailbox.ArchiveMailboxId != 0, "Archive resource mailbox already exists to the specified resource mailbox.");

            // The record loaded above, whose ArchiveMailboxId has just been confirmed as 0, goes
            // to the transaction together with the caller's user id. Unlike mailbox creation,
            // success is 200 OK, and the body echoes the route id rather than any new archive id.
            _office365ResourceMailboxTransaction.EnableArchiveMailbox(exGMailbox, ApiUserInformation.ApiUserId);
            return Request.CreateResponse(HttpStatusCode.OK, new { ExgMailboxId = mailboxId, StatusMessage = " Archive resource mailbox has been created successfully." });
        }

        /// <summary>
        /// Reading the archive settings needs only Read on the organization, while both archive
        /// changes, creating and switching, need Create.
        /// </summary>
        [Route("{mailboxId:int:min(1)}/archive-mailbox")]
        [HttpGet]
        public HttpResponseMessage GetArchiveResourceMailboxSettings(int mailboxId)
        {
            ExchangeResourceMailboxForAdminResponseDto exGMailbox = _office365ResourceMailboxTransaction.GetOffice365ResourceMailboxDetail(mailboxId);

            Exceptions.ExceptionFactory.ThrowIfNull(exGMailbox, "Specified resource mailbox not found.");

            CheckPermission(exGMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Read);

            // An ArchiveMailboxId of 0 means there is no archive. That is reported as an error
            // rather than as an empty settings object.
            Exceptions.ExceptionFactory.ThrowIfTrue(exGMailbox.ArchiveMailboxId == 0, "Archive resource mailbox not found.");

            // Enabled reports "Enabling" whenever ArchiveHasError is set, which hides the stored
            // ArchiveState. Quotas are stored in bytes and returned in megabytes by dividing by
            // 1048576 (1024 × 1024), so 2147483648 bytes comes back as 2048. The two send quotas
            // pass the values -1 and 53687091200 (50 × 1024³) through unchanged, so for those two
            // values the caller gets the byte figure, not megabytes. WarningQuota has no such
            // exception and is always divided.
            return Request.CreateResponse(HttpStatusCode.OK, new
            {
                Enabled = exGMailbox.ArchiveHasError ? "Enabling" : exGMailbox.ArchiveState,
                State = exGMailbox.ArchiveQuotaState,
                Status = exGMailbox.ArchiveStatus,
                WarningQuota = (exGMailbox.ArchiveWarningQuotaInBytes/1048576),
                ProhibitSendQuota = ((exGMailbox.ArchiveProhibitSendQuotaInBytes == -1 || exGMailbox.ArchiveProhibitSendQuotaInBytes == 53687091200)? exGMailbox.ArchiveProhibitSendQuotaInBytes : exGMailbox.ArchiveProhibitSendQuotaInBytes/1048576),
                ProhibitSendReceiveQuota = ((exGMailbox.ArchiveProhibitSendReceiveQuotaInBytes == -1 || exGMailbox.ArchiveProhibitSendReceiveQuotaInBytes == 53687091200) ? exGMailbox.ArchiveProhibitSendReceiveQuotaInBytes : exGMailbox.ArchiveProhibitSendReceiveQuotaInBytes / 1048576),
                ArchiveQuotaAppliedType = exGMailbox.ArchiveQuotaAppliedType,
                AutoExpandingArchive = exGMailbox.AutoExpandingArchive,

            });
        }

        [Audit("Office365ResourceMailbox", "UpdateArchiveResourceMailboxStatus", "mailboxId", "")]
        [Route("{mailboxId:int:min(1)}/archive-mailbox/enable-disable")]
        [HttpPut]
        [ValidateModel]
        public HttpResponseMessage UpdateArchiveResourceMailboxStatus(int mailboxId, UpdateArchiveMailboxStatusDto arcMbxDet)
        {
            // Switching the archive loads the detail record, because the existence test below
            // reads ArchiveMailboxId from that record.
            ExchangeResourceMailboxForAdminResponseDto exGMailbox = _office365ResourceMailboxTransaction.GetOffice365ResourceMailboxDetail(mailboxId);

            Exceptions.ExceptionFactory.ThrowIfNull(exGMailbox, "Specified resource mailbox not found");

            CheckPermission(exGMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Create);
            // The archive must already exist, because this only switches it on or off. The right
            // required is Create, the same as for archive creation.
            Exceptions.ExceptionFactory.ThrowIfTrue(exGMailbox.ArchiveMailboxId == 0, "Archive resource mailbox is not found to the specified resource mailbox.");
            // Only the loaded record and the requested Enable flag are passed. The caller's user
            // id is not part of this call, unlike EnableArchiveMailbox.
            _office365ResourceMailboxTransaction.EnableDisableArchiveMailbox(exGMailbox, arcMbxDet.Enable);
            // The wording of the message follows the requested Enable flag, not a state read back
            // after the switch.
            return Request.CreateResponse(HttpStatusCode.OK, new { ExgMailboxId = mailboxId, StatusMessage = "Archive resource mailbox has been " + (arcMbxDet.Enable ? "enabled" : "disabled") + " successfully." });
        }

        /// <summary>
        /// Updates general properties through a DTO type named for user mailboxes. The right needed
        /// is Update on the stored record's organization, and no ExchangeId test is made before the
        /// update.
        /// </summary>
        [Audit("Office365ResourceMailbox", "UpdateExchangeResourceMailboxGeneralProperties", "mailboxId", "")]
        [ValidateModel]
        [Route("{mailboxId:int:min(1)}/general-properties")]
        [HttpPut]
        public HttpResponseMessage UpdateExchangeResourceMailboxGeneralProperties(int mailboxId, UpdateUserGeneralPropertiesDto input)
        {
            // From here on the record is loaded through GetExchangeResourceMailbox, which supplies
            // OrganizationId, ExchangeId and SamAccountName for the checks and messages.
            var exgMailbox = _office365ResourceMailboxTransaction.GetExchangeResourceMailbox(mailboxId);
            Exceptions.ExceptionFactory.ThrowIfNull(exgMailbox, "Specified resourceMailbox not found.");

            CheckPermission(exgMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Update);

            // The whole ApiUserInformation is passed here, not only ApiUserId as in most other
            // calls.
            _office365ResourceMailboxTransaction.UpdateResourceMailboxProperties(mailboxId, input, ApiUserInformation);

            // SamAccountName comes from the record read before the update was applied.
            return Request.CreateResponse(HttpStatusCode.OK, new { ExgMailboxId = mailboxId, StatusMessage = exgMailbox.SamAccountName + " resourceMailbox has been updated successfully." });
        }

        /// <summary>
        /// The route Name registers this action so that links to it can be built by name. The
        /// detail, advanced-properties and policy-settings reads are named in the same way.
        /// </summary>
        [Route("{mailboxId:int:min(1)}/general-properties", Name = "GetOffice365ResourceMailboxGeneralProperties")]
        [HttpGet]
        public HttpResponseMessage GetOffice365ResourceMailboxGeneralProperties(int mailboxId)
        {
            var exgMailbox = _office365ResourceMailboxTransaction.GetExchangeResourceMailbox(mailboxId);
            Exceptions.ExceptionFactory.ThrowIfNull(exgMailbox, "Specified resourceMailbox not found.");
            // An ExchangeId of 0 means no Exchange license is assigned, and this read refuses such
            // records. The check runs before the rights check, so an unlicensed mailbox answers
            // with this error whatever the caller's rights.
            Exceptions.ExceptionFactory.ThrowIfTrue(exgMailbox.ExchangeId == 0, "Exchange license not assigned for resourceMailbox.");

            CheckPermission(exgMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Read);

            // The general-properties lookup takes the whole record loaded above. Its IsLinkedUser
            // flag then decides which of the two response shapes is sent.
            var o365Mailbox = _office365ResourceMailboxTransaction.GetResourceMailboxGeneralProperties(exgMailbox);
            
            // For linked users the extra properties come from the general mailbox transaction, not
            // from the resource mailbox transaction.
            if (o365Mailbox.IsLinkedUser)
            {
                // The linked-user data is typed dynamic, so its members are set by the general
                // mailbox transaction and not by any type known to this controller.
                dynamic linkedUsers = _o365MailboxTransaction.GetLinkedUserProperties(o365Mailbox);
                // A linked user gets a wrapper with two members, o365Mailbox and linkedUsers,
                // while any other mailbox gets its properties object bare at the top level.
                // Clients of this route must handle both shapes.
                return Request.CreateResponse(HttpStatusCode.OK, new { o365Mailbox, linkedUsers });
            }
            return Request.CreateResponse(HttpStatusCode.OK, o365Mailbox);                        
        }

        /// <summary>
        /// Reads advanced properties. The steps run in the order lookup, license test, rights
        /// check, then organization lookup, and each failure has its own message, so the error a
        /// caller sees tells which step stopped the request.
        /// </summary>
        [Route("{mailboxId:int:min(1)}/advanced-properties", Name = "GetOffice365ResourceMailboxAdvancedProperties")]
        [HttpGet]
        public HttpResponseMessage GetOffice365ResourceMailboxAdvancedProperties(int mailboxId)
        {
            var exgMailbox = _office365ResourceMailboxTransaction.GetExchangeResourceMailbox(mailboxId);
            Exceptions.ExceptionFactory.ThrowIfNull(exgMailbox, "Specified resourceMbx not found.");
            Exceptions.ExceptionFactory.ThrowIfTrue(exgMailbox.ExchangeId == 0, "Exchange license not assigned for resourceMbx.");

            CheckPermission(exgMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Read);
            // The advanced properties also need the organization record. A missing organization is
            // reported as not found after the rights check has passed.
            var org = _organizationTransaction.GetOrganization(exgMailbox.OrganizationId);
            Exceptions.ExceptionFactory.ThrowIfNull(org, "Organization not found.");

            // Request info is passed along with the record and the organization for the
            // advanced-properties lookup.
            var exgMbxAdvProp = _office365ResourceMailboxTransaction.GetExchangeResourceMailboxAdvancedProperties(exgMailbox, GetRequestInfo(), org);
            return Request.CreateResponse(HttpStatusCode.OK, exgMbxAdvProp);
        }

        /// <summary>
        /// Updates advanced properties through a DTO type named for user mailboxes. Only existence
        /// and the Update right are checked before the transaction is called.
        /// </summary>
        [HttpPut]
        [ValidateModel]
        [Route("{mailboxId:int:min(1)}/advanced-properties")]
        [Audit("Office365ResourceMailbox", "UpdateExchangeResourceMailboxAdvancedProperties", "mailboxId", "")]
        public HttpResponseMessage UpdateExchangeResourceMailboxAdvancedProperties(int mailboxId, UserMailboxAdvancedPropertiesDto input)
        {
            var exgMailbox = _office365ResourceMailboxTransaction.GetExchangeResourceMailbox(mailboxId);
            // This update does not test ExchangeId; only the record's existence and the Update
            // right are checked.
            Exceptions.ExceptionFactory.ThrowIfNull(exgMailbox, "Specified resourceMbx not found.");
            
            CheckPermission(exgMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Update);

            // Four arguments go to the transaction: the id, the request body, the record loaded
            // above and the whole ApiUserInformation. The general-properties update receives
            // ApiUserInformation in the same way.
            _office365ResourceMailboxTransaction.UpdateResourceMailboxAdvancedProperties(mailboxId, input, exgMailbox, ApiUserInformation);
            return Request.CreateResponse(HttpStatusCode.OK, new { ExgMailboxId = mailboxId, StatusMessage = "ResourceMailbox advanced properties has been updated successfully." });
        }

        /// <summary>
        /// Reads the email addresses. Request info from the base controller goes along with the
        /// record, as it does for the advanced-properties read.
        /// </summary>
        [HttpGet]
        [Route("{mailboxId:int:min(1)}/email-addresses")]
        public HttpResponseMessage GetResourceMailboxEmailAddresses(int mailboxId)
        {
            var exgMailbox = _office365ResourceMailboxTransaction.GetExchangeResourceMailbox(mailboxId);
            Exceptions.ExceptionFactory.ThrowIfNull(exgMailbox, "Specified resourceMbx not found.");
            Exceptions.ExceptionFactory.ThrowIfTrue(exgMailbox.ExchangeId == 0, "Exchange license not assigned for resourceMbx.");

            CheckPermission(exgMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Read);

            var emailAddresses = _office365ResourceMailboxTransaction.GetResourceMailboxEmailAddresses(exgMailbox, GetRequestInfo());

            // The addresses are wrapped under EmailAddresses rather than returned as a bare array.
            return Request.CreateResponse(HttpStatusCode.OK, new { EmailAddresses = emailAddresses });
        }

        /// <summary>
        /// The three email-address writes share one path and differ only by verb: POST adds, DELETE
        /// removes, and PUT sets the primary address. None of them tests ExchangeId, and each needs
        /// Update.
        /// </summary>
        [Audit("Office365ResourceMailbox", "AddResourceMailboxEmailAddresses", "mailboxId", "")]
        [ValidateModel]
        [HttpPost]
        [Route("{mailboxId:int:min(1)}/email-addresses")]
        public HttpResponseMessage AddResourceMailboxEmailAddresses(int mailboxId, AddUserMailboxEmailAddressDto mbxDet)
        {
            var exgMailbox = _office365ResourceMailboxTransaction.GetExchangeResourceMailbox(mailboxId);
            Exceptions.ExceptionFactory.ThrowIfNull(exgMailbox, "Specified resourceMailbox not found.");
         
            CheckPermission(exgMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Update);

            // The add passes only the mailbox id to the transaction, whereas delete and
            // set-primary pass the loaded record. Here the lookup serves only to prove existence
            // and to supply the organization for the rights check.
            _office365ResourceMailboxTransaction.AddResourceMailboxEmailAddresses(mailboxId, mbxDet, ApiUserInformation.ApiUserId);
            // The response echoes the address from the request.
            return Request.CreateResponse(HttpStatusCode.OK, new { ExgMailboxId = mailboxId, StatusMessage = "Email address have been added successfully.", mbxDet.EmailAddress });
        }

        [Audit("Office365ResourceMailbox", "DeleteResourceMailboxEmailAddresses", "mailboxId", "")]
        [ValidateModel]
        [HttpDelete]
        [Route("{mailboxId:int:min(1)}/email-addresses")]
        public HttpResponseMessage DeleteResourceMailboxEmailAddresses(int mailboxId, [FromUri] DeleteUserMailboxEmailAddressDto mbxDet)
        {
            // The address to delete is bound from the query string through FromUri, not from a
            // request body.
            var exgMailbox = _office365ResourceMailboxTransaction.GetExchangeResourceMailbox(mailboxId);
            Exceptions.ExceptionFactory.ThrowIfNull(exgMailbox, "Specified resourceMailbox not found.");

            CheckPermission(exgMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Update);

            _office365ResourceMailboxTransaction.DeleteResourceMailboxEmailAddresses(exgMailbox, mbxDet, ApiUserInformation.ApiUserId);
            // The echoed address is the one the caller sent in the query string, not a value
            // reported back by the transaction.
            return Request.CreateResponse(HttpStatusCode.OK, new { ExgMailboxId = mailboxId, StatusMessage = "Email address have been deleted successfully.", mbxDet.EmailAddress });
        }

        [Audit("Office365ResourceMailbox", "SetPrimaryEmailAddresses", "mailboxId", "")]
        [ValidateModel]
        [HttpPut]
        [Route("{mailboxId:int:min(1)}/email-addresses")]
        public HttpResponseMessage SetPrimaryEmailAddresses(int mailboxId, SetPrimaryEmailAddressDto mbxDet)
        {
            var exgMailbox = _office365ResourceMailboxTransaction.GetExchangeResourceMailbox(mailboxId);
            Exceptions.ExceptionFactory.ThrowIfNull(exgMailbox, "Specified resourceMailbox not found.");

            CheckPermission(exgMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Update);

            // The whole loaded record is passed, not just the id, so the transaction works from
            // the state read above.
            _office365ResourceMailboxTransaction.SetPrimaryEmailAddresses(exgMailbox, mbxDet, ApiUserInformation.ApiUserId);
            return Request.CreateResponse(HttpStatusCode.OK, new { ExgMailboxId = mailboxId, StatusMessage = "Primary email address have been changed successfully.", mbxDet.EmailAddress });
        }

        /// <summary>
        /// Reads the send-on-behalf list. Its transaction method and response key both speak of
        /// delegate users, but the delegates routes further down use a different transaction
        /// method.
        /// </summary>
        [HttpGet]
        [Route("{mailboxId:int:min(1)}/send-on-behalf")]
        public HttpResponseMessage GetResourceMailboxSendOnBehalfUsers(int mailboxId)
        {
            var exgMailbox = _office365ResourceMailboxTransaction.GetExchangeResourceMailbox(mailboxId);
            Exceptions.ExceptionFactory.ThrowIfNull(exgMailbox, "Specified resourceMailbox not found.");
            Exceptions.ExceptionFactory.ThrowIfTrue(exgMailbox.ExchangeId == 0, "Exchange license not assigned for resourceMailbox.");

            CheckPermission(exgMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Read);

            var delegateUsers = _office365ResourceMailboxTransaction.GetResourceMailboxDelegateUsers(exgMailbox);

            return Request.CreateResponse(HttpStatusCode.OK, new { DelegateUsers = delegateUsers });
        }

        /// <summary>
        /// Each recipient list in this controller uses one path with three verbs. GET reads the
        /// list, PUT adds the recipients in the body, and DELETE removes the recipients sent in the
        /// request body.
        /// </summary>
        [Audit("Office365ResourceMailbox", "AddResourceMailboxSendOnBehalfUsers", "mailboxId", "")]
        [ValidateModel]
        [HttpPut]
        [Route("{mailboxId:int:min(1)}/send-on-behalf")]
        public HttpResponseMessage AddResourceMailboxSendOnBehalfUsers(int mailboxId, ExchangeRecipientListDto mbxDet)
        {
            var exgMailbox = _office365ResourceMailboxTransaction.GetExchangeResourceMailbox(mailboxId);
            Exceptions.ExceptionFactory.ThrowIfNull(exgMailbox, "Specified resourceMailbox not found.");

            CheckPermission(exgMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Update);

            // The record, the recipient list, the caller's user id and request info are passed in
            // that order. The other recipient adds and removals use the same order, except the
            // delegate add.
            _office365ResourceMailboxTransaction.AddResourceMailboxSendOnBehalfUsers(exgMailbox, mbxDet, ApiUserInformation.ApiUserId, GetRequestInfo());
            // The response echoes the recipients that were requested, not a list reported back by
            // the transaction.
            return Request.CreateResponse(HttpStatusCode.OK, new { ExgMailboxId = mailboxId, StatusMessage = "Send on behalf email address have been added successfully.", Recipient = mbxDet.Recipients.Select(k => k.Email).ToArray() });
        }

        [Audit("Office365ResourceMailbox", "RemoveResourceMailboxSendOnBehalfUsers", "mailboxId", "")]
        [ValidateModel]
        [HttpDelete]
        [Route("{mailboxId:int:min(1)}/send-on-behalf")]
        public HttpResponseMessage RemoveResourceMailboxSendOnBehalfUsers(int mailboxId, [FromBody] ExchangeRecipientListDto mbxDet)
        {
            // The removal list comes from the request body, as FromBody on the parameter makes
            // explicit, so clients must send a body with this DELETE.
            var exgMailbox = _office365ResourceMailboxTransaction.GetExchangeResourceMailbox(mailboxId);
            Exceptions.ExceptionFactory.ThrowIfNull(exgMailbox, "Specified resourceMailbox not found.");

            CheckPermission(exgMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Update);

            _office365ResourceMailboxTransaction.RemoveResourceMailboxSendOnBehalfUsers(exgMailbox, mbxDet, ApiUserInformation.ApiUserId, GetRequestInfo());
            // The Recipient array holds the Email of each requested entry in request order: two
            // recipients in the body give a two-element array. An empty list in the body yields an
            // empty array.
            return Request.CreateResponse(HttpStatusCode.OK, new { ExgMailboxId = mailboxId, StatusMessage = "Email address have been deleted successfully.", Recipient = mbxDet.Recipients.Select(k => k.Email).ToArray() });
        }

        /// <summary>
        /// Reads the accepted-senders list. Like the other recipient reads, it refuses a record
        /// with an ExchangeId of 0 before checking Read, and it wraps the result under
        /// AcceptedSenders.
        /// </summary>
        [HttpGet]
        [Route("{mailboxId:int:min(1)}/accepted-senders")]
        public HttpResponseMessage GetResourceMailboxAcceptedSenders(int mailboxId)
        {
            var exgMailbox = _office365ResourceMailboxTransaction.GetExchangeResourceMailbox(mailboxId);
            Exceptions.ExceptionFactory.ThrowIfNull(exgMailbox, "Specified resourceMailbox not found.");
            Exceptions.ExceptionFactory.ThrowIfTrue(exgMailbox.ExchangeId == 0, "Exchange license not assigned for resourceMbx.");

            CheckPermission(exgMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Read);

            var acceptedSenders = _office365ResourceMailboxTransaction.GetResourceMailboxAcceptedSenders(exgMailbox);

            return Request.CreateResponse(HttpStatusCode.OK, new { AcceptedSenders = acceptedSenders });
        }

        [Audit("Office365ResourceMailbox", "AddResourceMailboxAcceptedSenders", "mailboxId", "")]
        [ValidateModel]
        [HttpPut]
        [Route("{mailboxId:int:min(1)}/accepted-senders")]
        public HttpResponseMessage AddResourceMailboxAcceptedSenders(int mailboxId, ExchangeRecipientListDto mbxDet)
        {
            var exgMailbox = _office365ResourceMailboxTransaction.GetExchangeResourceMailbox(mailboxId);
            Exceptions.ExceptionFactory.ThrowIfNull(exgMailbox, "Specified resourceMailbox not found.");

            CheckPermission(exgMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Update);

            // Adding accepted senders needs Update. No ExchangeId test is made, so a record with
            // an ExchangeId of 0 still reaches the transaction.
            _office365ResourceMailboxTransaction.AddResourceMailboxAcceptedSenders(exgMailbox, mbxDet, ApiUserInformation.ApiUserId, GetRequestInfo());
            return Request.CreateResponse(HttpStatusCode.OK, new { ExgMailboxId = mailboxId, StatusMessage = "Accepted senders email address have been added successfully.", Recipient = mbxDet.Recipients.Select(k => k.Email).ToArray() });
        }

        [Audit("Office365ResourceMailbox", "RemoveResourceMailboxAcceptedSenders", "mailboxId", "")]
        [ValidateModel]
        [HttpDelete]
        [Route("{mailboxId:int:min(1)}/accepted-senders")]
        public HttpResponseMessage RemoveResourceMailboxAcceptedSenders(int mailboxId, [FromBody] ExchangeRecipientListDto mbxDet)
        {
            var exgMailbox = _office365ResourceMailboxTransaction.GetExchangeResourceMailbox(mailboxId);
            Exceptions.ExceptionFactory.ThrowIfNull(exgMailbox, "Specified resourceMailbox not found.");

            CheckPermission(exgMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Update);

            // Removal passes the same four arguments as the add, with the body naming the senders
            // to drop.
            _office365ResourceMailboxTransaction.RemoveResourceMailboxAcceptedSenders(exgMailbox, mbxDet, ApiUserInformation.ApiUserId, GetRequestInfo());
            return Request.CreateResponse(HttpStatusCode.OK, new { ExgMailboxId = mailboxId, StatusMessage = "Accepted senders email address have been deleted successfully.", Recipient = mbxDet.Recipients.Select(k => k.Email).ToArray() });
        }

        /// <summary>
        /// Reads rejected senders under the RejectedSenders key, using the same lookup, license
        /// test and Read check as the accepted-senders read.
        /// </summary>
        [HttpGet]
        [Route("{mailboxId:int:min(1)}/rejected-senders")]
        public HttpResponseMessage GetResourceMailboxRejectedSenders(int mailboxId)
        {
            var exgMailbox = _office365ResourceMailboxTransaction.GetExchangeResourceMailbox(mailboxId);
            Exceptions.ExceptionFactory.ThrowIfNull(exgMailbox, "Specified resourceMailbox not found.");
            Exceptions.ExceptionFactory.ThrowIfTrue(exgMailbox.ExchangeId == 0, "Exchange license not assigned for resourceMbx.");

            CheckPermission(exgMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Read);

            var rejectedSenders = _office365ResourceMailboxTransaction.GetResourceMailboxRejectedSenders(exgMailbox);

            return Request.CreateResponse(HttpStatusCode.OK, new { RejectedSenders = rejectedSenders });
        }

        [Audit("Office365ResourceMailbox", "AddResourceMailboxRejectedSenders", "mailboxId", "")]
        [ValidateModel]
        [HttpPut]
        [Route("{mailboxId:int:min(1)}/rejected-senders")]
        public HttpResponseMessage AddResourceMailboxRejectedSenders(int mailboxId, ExchangeRecipientListDto mbxDet)
        {
            var exgMailbox = _office365ResourceMailboxTransaction.GetExchangeResourceMailbox(mailboxId);
            Exceptions.ExceptionFactory.ThrowIfNull(exgMailbox, "Specified resourceMailbox not found.");

            CheckPermission(exgMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Update);

            // Rejected senders use the same argument order as accepted senders. Only the
            // transaction method and the message differ.
            _office365ResourceMailboxTransaction.AddResourceMailboxRejectedSenders(exgMailbox, mbxDet, ApiUserInformation.ApiUserId, GetRequestInfo());
            return Request.CreateResponse(HttpStatusCode.OK, new { ExgMailboxId = mailboxId, StatusMessage = "Rejected senders email address have been added successfully.", Recipient = mbxDet.Recipients.Select(k => k.Email).ToArray() });
        }

        [Audit("Office365ResourceMailbox", "RemoveResourceMailboxRejectedSenders", "mailboxId", "")]
        [ValidateModel]
        [HttpDelete]
        [Route("{mailboxId:int:min(1)}/rejected-senders")]
        public HttpResponseMessage RemoveResourceMailboxRejectedSenders(int mailboxId, [FromBody] ExchangeRecipientListDto mbxDet)
        {
            var exgMailbox = _office365ResourceMailboxTransaction.GetExchangeResourceMailbox(mailboxId);
            Exceptions.ExceptionFactory.ThrowIfNull(exgMailbox, "Specified resourceMailbox not found.");

            CheckPermission(exgMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Update);

            _office365ResourceMailboxTransaction.RemoveResourceMailboxRejectedSenders(exgMailbox, mbxDet, ApiUserInformation.ApiUserId, GetRequestInfo());
            return Request.CreateResponse(HttpStatusCode.OK, new { ExgMailboxId = mailboxId, StatusMessage = "Rejected senders email address have been deleted successfully.", Recipient = mbxDet.Recipients.Select(k => k.Email).ToArray() });
        }

        /// <summary>
        /// Reads who holds full access to the resource mailbox and wraps the result under
        /// FullAccessUsers.
        /// </summary>
        [HttpGet]
        [Route("{mailboxId:int:min(1)}/full-access-permissions")]
        public HttpResponseMessage GetUserFullAccessPermission(int mailboxId)
        {
            var exgMailbox = _office365ResourceMailboxTransaction.GetExchangeResourceMailbox(mailboxId);
            Exceptions.ExceptionFactory.ThrowIfNull(exgMailbox, "Specified resourceMailbox not found.");
            Exceptions.ExceptionFactory.ThrowIfTrue(exgMailbox.ExchangeId == 0, "Exchange license not assigned for resourceMailbox.");

            CheckPermission(exgMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Read);

            var fullAccessUsers = _office365ResourceMailboxTransaction.GetUserFullAccessPermission(exgMailbox);
            return Request.CreateResponse(HttpStatusCode.OK, new { FullAccessUsers = fullAccessUsers });
        }

        [Audit("Office365ResourceMailbox", "AddUserFullAccessPermission", "mailboxId", "")]
        [ValidateModel]
        [HttpPut]
        [Route("{mailboxId:int:min(1)}/full-access-permissions")]
        public HttpResponseMessage AddUserFullAccessPermission(int mailboxId, ExchangeRecipientListDto mbxDet)
        {
            var exgMailbox = _office365ResourceMailboxTransaction.GetExchangeResourceMailbox(mailboxId);
            Exceptions.ExceptionFactory.ThrowIfNull(exgMailbox, "Specified resourceMailbox not found.");

            CheckPermission(exgMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Update);

            // Granting full access needs the Update right on the mailbox's organization, the same
            // right as every other recipient change here.
            _office365ResourceMailboxTransaction.AddUserFullAccessPermission(exgMailbox, mbxDet, ApiUserInformation.ApiUserId, GetRequestInfo());
            return Request.CreateResponse(HttpStatusCode.OK, new { ExgMailboxId = mailboxId, StatusMessage = "Full access permission has been added successfully.", Recipient = mbxDet.Recipients.Select(k => k.Email).ToArray() });
        }

        [Audit("Office365ResourceMailbox", "RemoveUserFullAccessPermission", "mailboxId", "")]
        [ValidateModel]
        [HttpDelete]
        [Route("{mailboxId:int:min(1)}/full-access-permissions")]
        public HttpResponseMessage RemoveUserFullAccessPermission(int mailboxId, [FromBody] ExchangeRecipientListDto mbxDet)
        {
            var exgMailbox = _office365ResourceMailboxTransaction.GetExchangeResourceMailbox(mailboxId);
            Exceptions.ExceptionFactory.ThrowIfNull(exgMailbox, "Specified resourceMailbox not found.");

            CheckPermission(exgMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Update);

            _office365ResourceMailboxTransaction.RemoveUserFullAccessPermission(exgMailbox, mbxDet, ApiUserInformation.ApiUserId, GetRequestInfo());
            return Request.CreateResponse(HttpStatusCode.OK, new { ExgMailboxId = mailboxId, StatusMessage = "Full access permission have been deleted successfully.", Recipient = mbxDet.Recipients.Select(k => k.Email).ToArray() });
        }

        /// <summary>
        /// Send-as grants use PUT on send-as-permissions. The GET for the same path follows the
        /// removal below.
        /// </summary>
        [Audit("Office365ResourceMailbox", "AddUserSendAsPermission", "mailboxId", "")]
        [ValidateModel]
        [HttpPut]
        [Route("{mailboxId:int:min(1)}/send-as-permissions")]
        public HttpResponseMessage AddUserSendAsPermission(int mailboxId, ExchangeRecipientListDto mbxDet)
        {
            var exgMailbox = _office365ResourceMailboxTransaction.GetExchangeResourceMailbox(mailboxId);
            Exceptions.ExceptionFactory.ThrowIfNull(exgMailbox, "Specified resourceMailbox not found.");

            CheckPermission(exgMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Update);

            _office365ResourceMailboxTransaction.AddUserSendAsPermission(exgMailbox, mbxDet, ApiUserInformation.ApiUserId, GetRequestInfo());
            return Request.CreateResponse(HttpStatusCode.OK, new { ExgMailboxId = mailboxId, StatusMessage = "Send As permission have been added successfully.", Recipient = mbxDet.Recipients.Select(k => k.Email).ToArray() });
        }

        [ValidateModel]
        [HttpDelete]
        [Route("{mailboxId:int:min(1)}/send-as-permissions")]
        [Audit("Office365ResourceMailbox", "RemoveUserSendAsPermission", "mailboxId", "")]
        public HttpResponseMessage RemoveUserSendAsPermission(int mailboxId, [FromBody] ExchangeRecipientListDto mbxDet)
        {
            var exgMailbox = _office365ResourceMailboxTransaction.GetExchangeResourceMailbox(mailboxId);
            Exceptions.ExceptionFactory.ThrowIfNull(exgMailbox, "Specified resourceMailbox not found.");

            CheckPermission(exgMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Update);

            _office365ResourceMailboxTransaction.RemoveUserSendAsPermission(exgMailbox, mbxDet, ApiUserInformation.ApiUserId, GetRequestInfo());
            return Request.CreateResponse(HttpStatusCode.OK, new { ExgMailboxId = mailboxId, StatusMessage = "Send As permission have been deleted successfully.", Recipient = mbxDet.Recipients.Select(k => k.Email).ToArray() });
        }

        [HttpGet]
        [Route("{mailboxId:int:min(1)}/send-as-permissions")]
        public HttpResponseMessage GetUserSendAsPermission(int mailboxId)
        {
            // Reads the send-as holders and wraps them under SendAsUsers, after the usual lookup,
            // license test and Read check.
            var exgMailbox = _office365ResourceMailboxTransaction.GetExchangeResourceMailbox(mailboxId);
            Exceptions.ExceptionFactory.ThrowIfNull(exgMailbox, "Specified resourceMailbox not found.");
            Exceptions.ExceptionFactory.ThrowIfTrue(exgMailbox.ExchangeId == 0, "Exchange license not assigned for resourceMailbox.");

            CheckPermission(exgMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Read);

            var sendAsUsers = _office365ResourceMailboxTransaction.GetUserSendAsPermission(exgMailbox);
            return Request.CreateResponse(HttpStatusCode.OK, new { SendAsUsers = sendAsUsers });
        }
       
        /// <summary>
        /// Reads the forwarding settings. The transaction's object is returned bare, not wrapped
        /// under a key as the recipient lists are.
        /// </summary>
        [HttpGet]
        [Route("{mailboxId:int:min(1)}/forwarding-address")]
        public HttpResponseMessage GetUserForwardingAddress(int mailboxId)
        {
            var exgMailbox = _office365ResourceMailboxTransaction.GetExchangeResourceMailbox(mailboxId);
            Exceptions.ExceptionFactory.ThrowIfNull(exgMailbox, "Specified resourceMailbox not found.");
            Exceptions.ExceptionFactory.ThrowIfTrue(exgMailbox.ExchangeId == 0, "Exchange license not assigned for resourceMailbox.");

            CheckPermission(exgMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Read);

            var forwardingInfo = _office365ResourceMailboxTransaction.GetUserForwardingAddress(exgMailbox);
            return Request.CreateResponse(HttpStatusCode.OK, forwardingInfo);
        }

        /// <summary>
        /// Forwarding is changed only through this PUT, because the path has no DELETE. A change
        /// therefore means sending the full forwarding body again.
        /// </summary>
        [Audit("Office365ResourceMailbox", "UpdateUserForwardingAddress", "mailboxId", "")]
        [ValidateModel]
        [HttpPut]
        [Route("{mailboxId:int:min(1)}/forwarding-address")]
        public HttpResponseMessage UpdateUserForwardingAddress(int mailboxId, ExchangeMailboxForwardingDto mbxDet)
        {
            // Only existence and the Update right are checked here. The forwarding update makes no
            // ExchangeId test.
            var exgMailbox = _office365ResourceMailboxTransaction.GetExchangeResourceMailbox(mailboxId);
            Exceptions.ExceptionFactory.ThrowIfNull(exgMailbox, "Specified resourceMailbox not found.");

            CheckPermission(exgMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Update);

            // The whole forwarding body goes to the transaction with the record, the user id and
            // request info. The response carries no echo of the new forwarding values, only the id
            // and a message.
            _office365ResourceMailboxTransaction.UpdateUserForwardingAddresses(exgMailbox, mbxDet, ApiUserInformation.ApiUserId, GetRequestInfo());
            return Request.CreateResponse(HttpStatusCode.OK, new { ExgMailboxId = mailboxId, StatusMessage = "Forwarding address has been updated successfully."});
        }

        [HttpGet]
        [Route("{mailboxId:int:min(1)}/stats")]
        public HttpResponseMessage GetResourceMailboxStatistics(int mailboxId)
        {
            // Unlike the other reads, statistics are returned without testing ExchangeId. The
            // result is dynamic and sent exactly as the transaction builds it.
            var exgMailbox = _office365ResourceMailboxTransaction.GetExchangeResourceMailbox(mailboxId);
            Exceptions.ExceptionFactory.ThrowIfNull(exgMailbox, "Specified resourceMailbox not found.");

            CheckPermission(exgMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Read);

            // The statistics object is dynamic, so its shape is fixed by the transaction and not
            // by a type in this controller.
            dynamic stats = _office365ResourceMailboxTransaction.GetResourceMailboxStatistics(exgMailbox);

            // The cast to object matters because stats is dynamic. Passing a dynamic argument to
            // the generic CreateResponse would defer overload resolution to run time, whereas the
            // cast binds the call at compile time with object as the type argument.
            return Request.CreateResponse(HttpStatusCode.OK, (object)stats);
        }

        [Audit("Office365ResourceMailbox", "AddDelegatesForResourceMailbox", "mailboxId", "")]
        [ValidateModel]
        [HttpPut]
        [Route("{mailboxId:int:min(1)}/delegates")]
        public HttpResponseMessage AddDelegatesForResourceMailbox(int mailboxId, ExchangeRecipientListDto input)
        {
            var exgMailbox = _office365ResourceMailboxTransaction.GetExchangeResourceMailbox(mailboxId);
            Exceptions.ExceptionFactory.ThrowIfNull(exgMailbox, "Specified resourceMailbox not found.");
            // This add refuses an ExchangeId of 0 before the rights check; the other recipient
            // adds in this controller do not test it.
            Exceptions.ExceptionFactory.ThrowIfTrue(exgMailbox.ExchangeId == 0, "Exchange license not assigned for resourceMailbox.");

            CheckPermission(exgMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Update);

            // This call takes the mailbox id rather than the loaded record. Its argument order
            // also puts the request info before the user id, unlike the other recipient calls.
            _office365ResourceMailboxTransaction.AddDelegatesForResourceMailbox(mailboxId, input, GetRequestInfo(), ApiUserInformation.ApiUserId);
            // Delegate, policy and membership responses use the key ExchangeMailboxId, while the
            // earlier actions use ExgMailboxId. Clients that read the id from the body must expect
            // both names.
            return Request.CreateResponse(HttpStatusCode.OK, new { ExchangeMailboxId = mailboxId, StatusMessage = @"Delegate has been added to resourcemailbox successfully.", Recipient = input.Recipients.Select(k => k.Email).ToArray() });
        }

        /// <summary>
        /// Reads delegates under the Delegates key, through a different transaction method from the
        /// send-on-behalf read.
        /// </summary>
        [HttpGet]
        [Route("{mailboxId:int:min(1)}/delegates")]
        public HttpResponseMessage GetDelegatesForResourceMailbox(int mailboxId)
        {
            var exgMailbox = _office365ResourceMailboxTransaction.GetExchangeResourceMailbox(mailboxId);
            Exceptions.ExceptionFactory.ThrowIfNull(exgMailbox, "Specified resourceMailbox not found.");
            Exceptions.ExceptionFactory.ThrowIfTrue(exgMailbox.ExchangeId == 0, "Exchange license not assigned for resourceMailbox.");

            CheckPermission(exgMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Read);

            var delegates = _office365ResourceMailboxTransaction.GetDelegatesForResourceMailbox(exgMailbox);
            return Request.CreateResponse(HttpStatusCode.OK, new { Delegates = delegates });
        }

        /// <summary>
        /// Unlike the delegate add, removal skips the ExchangeId test and passes the loaded record,
        /// not the id, to the transaction.
        /// </summary>
        [Audit("Office365ResourceMailbox", "RemoveDelegatesForResourceMailbox", "mailboxId", "")]
        [HttpDelete]
        [Route("{mailboxId:int:min(1)}/delegates")]
        [ValidateModel]
        public HttpResponseMessage RemoveDelegatesForResourceMailbox(int mailboxId, [FromBody] ExchangeRecipientListDto input)
        {
            var exgMailbox = _office365ResourceMailboxTransaction.GetExchangeResourceMailbox(mailboxId);
            Exceptions.ExceptionFactory.ThrowIfNull(exgMailbox, "Specified resourceMailbox not found.");

            CheckPermission(exgMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Update);

            _office365ResourceMailboxTransaction.RemoveDelegatesFromResourceMailbox(exgMailbox, input, ApiUserInformation.ApiUserId, GetRequestInfo());
            // As with the other removals, the response lists the requested recipients.
            return Request.CreateResponse(HttpStatusCode.OK, new { ExchangeMailboxId = mailboxId, StatusMessage = @"Delegate has been removed from resourcemailbox successfully.", Recipient = input.Recipients.Select(k => k.Email).ToArray() });
        }

        /// <summary>
        /// The three booking-policy lists, book-in, request-in and request-out, each have GET, PUT
        /// and DELETE on their own path, and all of them respond with the ExchangeMailboxId key.
        /// </summary>
        [Audit("Office365ResourceMailbox", "AddResourceMailboxBookInPolicyRequest", "mailboxId", "")]
        [ValidateModel]
        [HttpPut]
        [Route("{mailboxId:int:min(1)}/book-in-policy-users")]
        public HttpResponseMessage AddResourceMailboxBookInPolicyRequest(int mailboxId, ExchangeRecipientListDto input)
        {
            var exgMailbox = _office365ResourceMailboxTransaction.GetExchangeResourceMailbox(mailboxId);
            Exceptions.ExceptionFactory.ThrowIfNull(exgMailbox, "Specified resourceMailbox not found.");
            // Recipients is an array, and an empty one is refused before the rights check. The
            // three booking-policy adds are the only actions in this controller that test for an
            // empty list.
            Exceptions.ExceptionFactory.ThrowIfTrue(input.Recipients.Length==0, "Recipients not found.");

            CheckPermission(exgMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Update);

            _office365ResourceMailboxTransaction.AddResourceMailboxBookInPolicyForUsers(exgMailbox, input, ApiUserInformation.ApiUserId, GetRequestInfo());
            // The check above refuses an empty list, so the echoed Recipient array here always
            // holds at least one entry.
            return Request.CreateResponse(HttpStatusCode.OK, new { ExchangeMailboxId = mailboxId, StatusMessage = "Source mailbox added successfully to book in policy for users.", Recipient = input.Recipients.Select(k => k.Email).ToArray() });
        }

        /// <summary>
        /// Reads the book-in list under BookInPolicyUsers, after the usual lookup, license test and
        /// Read check.
        /// </summary>
        [HttpGet]
        [Route("{mailboxId:int:min(1)}/book-in-policy-users")]
        public HttpResponseMessage GetResourceMailboxBookInPolicyUsers(int mailboxId)
        {
            var exgMailbox = _office365ResourceMailboxTransaction.GetExchangeResourceMailbox(mailboxId);
            Exceptions.ExceptionFactory.ThrowIfNull(exgMailbox, "Specified resourceMailbox not found.");
            Exceptions.ExceptionFactory.ThrowIfTrue(exgMailbox.ExchangeId == 0, "Exchange license not assigned for resourceMailbox.");

            CheckPermission(exgMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Read);

            var bookInPolicyUsers = _office365ResourceMailboxTransaction.GetResourceMailboxBookInPolicyUsers(exgMailbox);
            return Request.CreateResponse(HttpStatusCode.OK, new { BookInPolicyUsers = bookInPolicyUsers });
        }

        /// <summary>
        /// Removal has no empty-list test. An empty Recipients array therefore reaches the
        /// transaction, and the response echoes an empty array.
        /// </summary>
        [Audit("Office365ResourceMailbox", "RemoveResourceMailboxBookInPolicyUsers", "mailboxId", "")]
        [HttpDelete]
        [Route("{mailboxId:int:min(1)}/book-in-policy-users")]
        [ValidateModel]
        public HttpResponseMessage RemoveResourceMailboxBookInPolicyUsers(int mailboxId, [FromBody] ExchangeRecipientListDto input)
        {
            var exgMailbox = _office365ResourceMailboxTransaction.GetExchangeResourceMailbox(mailboxId);
            Exceptions.ExceptionFactory.ThrowIfNull(exgMailbox, "Specified resourceMailbox not found.");

            CheckPermission(exgMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Update);

            _office365ResourceMailboxTransaction.RemoveResourceMailboxBookInPolicyUsers(exgMailbox, input, ApiUserInformation.ApiUserId, GetRequestInfo());
            return Request.CreateResponse(HttpStatusCode.OK, new { ExchangeMailboxId = mailboxId, StatusMessage = "Source mailbox removed successfully from book in policy for users.", Recipient = input.Recipients.Select(k => k.Email).ToArray() });
        }

        /// <summary>
        /// The request-in add follows the book-in add step for step: lookup, empty-list refusal,
        /// Update check, transaction call, then the echoed recipients.
        /// </summary>
        [Audit("Office365ResourceMailbox", "AddResourceMailboxRequestInPolicyUsers", "mailboxId", "")]
        [ValidateModel]
        [HttpPut]
        [Route("{mailboxId:int:min(1)}/request-in-policy-users")]
        public HttpResponseMessage AddResourceMailboxRequestInPolicyUsers(int mailboxId, ExchangeRecipientListDto input)
        {
            var exgMailbox = _office365ResourceMailboxTransaction.GetExchangeResourceMailbox(mailboxId);
            Exceptions.ExceptionFactory.ThrowIfNull(exgMailbox, "Specified resourceMailbox not found.");
            // An empty recipient array is refused here, as in the book-in policy add.
            Exceptions.ExceptionFactory.ThrowIfTrue(input.Recipients.Length == 0, "Recipients not found.");

            CheckPermission(exgMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Update);

            _office365ResourceMailboxTransaction.AddResourceMailboxRequestInPolicyForUsers(exgMailbox, input, ApiUserInformation.ApiUserId, GetRequestInfo());
            return Request.CreateResponse(HttpStatusCode.OK, new { ExchangeMailboxId = mailboxId, StatusMessage = "Source mailbox added successfully to request in policy for users.", Recipient = input.Recipients.Select(k => k.Email).ToArray() });
        }

        /// <summary>
        /// Reads the request-in list and wraps it under RequestInPolicyUsers.
        /// </summary>
        [HttpGet]
        [Route("{mailboxId:int:min(1)}/request-in-policy-users")]
        public HttpResponseMessage GetResourceMailboxRequestInPolicyUsers(int mailboxId)
        {
            var exgMailbox = _office365ResourceMailboxTransaction.GetExchangeResourceMailbox(mailboxId);
            Exceptions.ExceptionFactory.ThrowIfNull(exgMailbox, "Specified resourceMailbox not found.");
            Exceptions.ExceptionFactory.ThrowIfTrue(exgMailbox.ExchangeId == 0, "Exchange license not assigned for resourceMailbox.");

            CheckPermission(exgMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Read);

            var requestInPolicyUsers = _office365ResourceMailboxTransaction.GetResourceMailboxRequestInPolicyUsers(exgMailbox);
            return Request.CreateResponse(HttpStatusCode.OK, new { RequestInPolicyUsers = requestInPolicyUsers });
        }

        /// <summary>
        /// Like book-in removal, request-in removal accepts an empty recipient list.
        /// </summary>
        [Audit("Office365ResourceMailbox", "RemoveResourceMailboxRequestInPolicyUsers", "mailboxId", "")]
        [HttpDelete]
        [Route("{mailboxId:int:min(1)}/request-in-policy-users")]
        [ValidateModel]
        public HttpResponseMessage RemoveResourceMailboxRequestInPolicyUsers(int mailboxId, [FromBody] ExchangeRecipientListDto input)
        {
            var exgMailbox = _office365ResourceMailboxTransaction.GetExchangeResourceMailbox(mailboxId);
            Exceptions.ExceptionFactory.ThrowIfNull(exgMailbox, "Specified resourceMailbox not found.");

            CheckPermission(exgMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Update);

            _office365ResourceMailboxTransaction.RemoveResourceMailboxRequestInPolicyForUsers(exgMailbox, input, ApiUserInformation.ApiUserId, GetRequestInfo());
            return Request.CreateResponse(HttpStatusCode.OK, new { ExchangeMailboxId = mailboxId, StatusMessage = "Source mailbox removed successfully from request in policy for users.", Recipient = input.Recipients.Select(k => k.Email).ToArray() });
        }

        /// <summary>
        /// The path here is request-out-policy-users, while the audit action names and the
        /// transaction methods speak of out-policy users.
        /// </summary>
        [Audit("Office365ResourceMailbox", "AddResourceMailboxOutPolicyUsers", "mailboxId", "")]
        [ValidateModel]
        [HttpPut]
        [Route("{mailboxId:int:min(1)}/request-out-policy-users")]
        public HttpResponseMessage AddResourceMailboxOutPolicyUsers(int mailboxId, ExchangeRecipientListDto input)
        {
            var exgMailbox = _office365ResourceMailboxTransaction.GetExchangeResourceMailbox(mailboxId);
            Exceptions.ExceptionFactory.ThrowIfNull(exgMailbox, "Specified resourceMailbox not found.");
            // An empty recipient array is refused here, as in the other policy adds.
            Exceptions.ExceptionFactory.ThrowIfTrue(input.Recipients.Length == 0, "Recipients not found.");

            CheckPermission(exgMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Update);

            // The add calls AddResourceMailboxOutPolicyRequestInPolicyForUsers with the same four
            // arguments as the other policy adds.
            _office365ResourceMailboxTransaction.AddResourceMailboxOutPolicyRequestInPolicyForUsers(exgMailbox, input, ApiUserInformation.ApiUserId, GetRequestInfo());
            return Request.CreateResponse(HttpStatusCode.OK, new { ExchangeMailboxId = mailboxId, StatusMessage = "Source mailbox added successfully to request out of policy for users.", Recipient = input.Recipients.Select(k => k.Email).ToArray() });
        }

        [HttpGet]
        [Route("{mailboxId:int:min(1)}/request-out-policy-users")]
        public HttpResponseMessage GetResourceMailboxOutPolicyUsers(int mailboxId)
        {
            var exgMailbox = _office365ResourceMailboxTransaction.GetExchangeResourceMailbox(mailboxId);
            Exceptions.ExceptionFactory.ThrowIfNull(exgMailbox, "Specified resourceMailbox not found.");
            Exceptions.ExceptionFactory.ThrowIfTrue(exgMailbox.ExchangeId == 0, "Exchange license not assigned for resourceMailbox.");

            CheckPermission(exgMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Read);

            // The request-out list goes out under OutPolicyUsers.
            var outPolicyUsers = _office365ResourceMailboxTransaction.GetResourceMailboxOutPolicyUsers(exgMailbox);
            return Request.CreateResponse(HttpStatusCode.OK, new { OutPolicyUsers = outPolicyUsers });
        }

        [Audit("Office365ResourceMailbox", "RemoveResourceMailboxOutPolicyUsers", "mailboxId", "")]
        [HttpDelete]
        [Route("{mailboxId:int:min(1)}/request-out-policy-users")]
        [ValidateModel]
        public HttpResponseMessage RemoveResourceMailboxOutPolicyUsers(int mailboxId, [FromBody] ExchangeRecipientListDto input)
        {
            var exgMailbox = _office365ResourceMailboxTransaction.GetExchangeResourceMailbox(mailboxId);
            Exceptions.ExceptionFactory.ThrowIfNull(exgMailbox, "Specified resourceMailbox not found.");

            CheckPermission(exgMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Update);

            // Removal calls RemoveResourceMailboxAndUserMBXOutPolicyUsers with the usual four
            // arguments and no empty-list test.
            _office365ResourceMailboxTransaction.RemoveResourceMailboxAndUserMBXOutPolicyUsers(exgMailbox, input, ApiUserInformation.ApiUserId, GetRequestInfo());
            return Request.CreateResponse(HttpStatusCode.OK, new { ExchangeMailboxId = mailboxId, StatusMessage = "Source mailbox removed successfully from request out of policy for users.", Recipient = input.Recipients.Select(k => k.Email).ToArray() });
        }

        /// <summary>
        /// Updates the resource policy settings. The checks run in this order: the record exists,
        /// its ExchangeId is nonzero, the Update right holds, and the organization has an Exchange
        /// license. Each failure stops the action before the transaction is called.
        /// </summary>
        [Audit("Office365ResourceMailbox", "UpdateResourceMaiboxPolicySettings", "mailboxId", "")]
        [ValidateModel]
        [Route("{mailboxId:int:min(1)}/resource-mailbox-policy-settings")]
        [HttpPut]
        public HttpResponseMessage UpdateResourceMaiboxPolicySettings(int mailboxId, ResourceMailboxPropertiesDto input)
        {
            var exgMailbox = _office365ResourceMailboxTransaction.GetExchangeResourceMailbox(mailboxId);
            Exceptions.ExceptionFactory.ThrowIfNull(exgMailbox, "Specified resourceMailbox not found.");
            // This update refuses an ExchangeId of 0, as the reads do.
            Exceptions.ExceptionFactory.ThrowIfTrue(exgMailbox.ExchangeId == 0, "Exchange license not assigned for resourceMailbox.");

            CheckPermission(exgMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Update);
            // The AffiliateId passed to the update comes from the organization's Exchange license.
            // That license is loaded only after the rights check has passed.
            ExchangeLicense exgLicense = _organizationTransaction.GetOrganizationExchangeLicense(exgMailbox.OrganizationId);
            // A missing organization license is refused with the same message as an unlicensed
            // mailbox, so the response does not say which of the two was absent.
            Exceptions.ExceptionFactory.ThrowIfTrue(exgLicense == null, "Exchange license not assigned for resourceMailbox.");
            // AffiliateId is read only after the null test above, so this dereference is reached
            // only with a loaded license. The id, the body, the loaded record, the user id and
            // request info all go to the transaction.
            _office365ResourceMailboxTransaction.UpdateResourceMaiboxPolicySettings(mailboxId, input, exgMailbox, ApiUserInformation.ApiUserId, exgLicense.AffiliateId, GetRequestInfo());
            return Request.CreateResponse(HttpStatusCode.OK, new { ExgMailboxId = mailboxId, StatusMessage = "Mailbox policy settings has been updated successfully." });
        }

        /// <summary>
        /// Reads the policy settings. Unlike the update, it does not load the organization's
        /// license and tests only the mailbox's own ExchangeId.
        /// </summary>
        [HttpGet]
        [Route("{mailboxId:int:min(1)}/resource-mailbox-policy-settings", Name = "GetOffice365ResourceMaiboxPolicySettings")]
        public HttpResponseMessage GetOffice365ResourceMaiboxPolicySettings(int mailboxId)
        {
            var exgMailbox = _office365ResourceMailboxTransaction.GetExchangeResourceMailbox(mailboxId);
            Exceptions.ExceptionFactory.ThrowIfNull(exgMailbox, "Specified resourceMailbox not found.");
            Exceptions.ExceptionFactory.ThrowIfTrue(exgMailbox.ExchangeId == 0, "Exchange license not assigned for resourceMailbox.");

            CheckPermission(exgMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Read);

            // The policy settings are returned exactly as the transaction builds them, with no
            // reshaping here.
            var mailboxPolicySettings = _office365ResourceMailboxTransaction.GetExchangeResourceMailboxPolicySettings(exgMailbox);
            return Request.CreateResponse(HttpStatusCode.OK, mailboxPolicySettings);
        }

        /// <summary>
        /// Reads the distribution and security lists the mailbox belongs to, through the resource
        /// mailbox transaction. The add and remove below go through the general mailbox transaction
        /// instead.
        /// </summary>
        [HttpGet]
        [Route("{mailboxId:int:min(1)}/memberships")]
        public HttpResponseMessage GetAllListsOfUserMailbox(int mailboxId)
        {
            var exgMailbox = _office365ResourceMailboxTransaction.GetExchangeResourceMailbox(mailboxId);
            Exceptions.ExceptionFactory.ThrowIfNull(exgMailbox, "Specified resourceMailbox not found.");
            Exceptions.ExceptionFactory.ThrowIfTrue(exgMailbox.ExchangeId == 0, "Exchange license not assigned for resourceMailbox.");

            CheckPermission(exgMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Read);

            var membershipDetails = _office365ResourceMailboxTransaction.GetUserMailboxLists(exgMailbox);
            return Request.CreateResponse(HttpStatusCode.OK, new
            {
               Lists = membershipDetails
            });
        }

        /// <summary>
        /// Membership changes are audited under the Office365Mailbox category, while every other
        /// audited action in this controller uses Office365ResourceMailbox.
        /// </summary>
        [Audit("Office365Mailbox", "AddUserMailboxToList", "mailboxId", "")]
        [ValidateModel]
        [HttpPut]
        [Route("{mailboxId:int:min(1)}/memberships")]
        public HttpResponseMessage AddUserMailboxToList(int mailboxId, ExchangeRecipientListDto input)
        {
            var exgMailbox = _office365ResourceMailboxTransaction.GetExchangeResourceMailbox(mailboxId);
            Exceptions.ExceptionFactory.ThrowIfNull(exgMailbox, "Specified resourceMailbox not found.");

            // The right checked is still Update on Office365ResourceMailboxes, even though the
            // general mailbox transaction does the work.
            CheckPermission(exgMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Update);

            // Membership changes go through the general mailbox transaction, which is given the
            // resource mailbox record.
            _o365MailboxTransaction.AddUserMailboxToList(exgMailbox, input, ApiUserInformation.ApiUserId, GetRequestInfo());
            return Request.CreateResponse(HttpStatusCode.OK, new { ExchangeMailboxId = mailboxId, StatusMessage = "resourceMailbox added successfully to exchange distribution lists/security lists.", Recipient = input.Recipients.Select(k => k.Email).ToArray() });
        }

        /// <summary>
        /// Removal uses DELETE with the list in the body and is audited under Office365Mailbox,
        /// like the add.
        /// </summary>
        [Audit("Office365Mailbox", "RemoveUserMailboxFromList", "mailboxId", "")]
        [HttpDelete]
        [Route("{mailboxId:int:min(1)}/memberships")]
        [ValidateModel]
        public HttpResponseMessage RemoveUserMailboxFromList(int mailboxId, [FromBody] ExchangeRecipientListDto input)
        {
            var exgMailbox = _office365ResourceMailboxTransaction.GetExchangeResourceMailbox(mailboxId);
            Exceptions.ExceptionFactory.ThrowIfNull(exgMailbox, "Specified resourceMailbox not found.");

            CheckPermission(exgMailbox.OrganizationId, SecurableItem.Office365ResourceMailboxes, Permission.Update);

            // Removal uses the same general mailbox transaction as the add above.
            _o365MailboxTransaction.RemoveUserMailboxFromList(exgMailbox, input, ApiUserInformation.ApiUserId, GetRequestInfo());
            // The requested lists' Email values are echoed under Recipient, as in the add,
            // whatever the transaction removed.
            return Request.CreateResponse(HttpStatusCode.OK, new { ExchangeMailboxId = mailboxId, StatusMessage = "resourceMailbox removed successfully from exchange distribution lists/security lists.", Recipient = input.Recipients.Select(k => k.Email).ToArray() });
        }


    }
}
