/*
 * Exposes HTTP endpoints for managing Exchange public folders: listing and creating them, reading
 * and updating their properties, permissions, accepted and rejected senders, email addresses,
 * forwarding and enabled state, and deleting them. Most handlers first resolve the folder record
 * and its Exchange server through the public folder transaction, then either delegate the work to
 * that transaction or call ExchangeService directly with the server name. Several reads check a
 * named HCRegistry retrieval entry: when it exists and is Active the data comes from the
 * transaction, otherwise from a live ExchangeService call. Failures become bad-request errors, and
 * successes go through CreateSuccessResponse.
 */
using BRARENEX.Common.Constants;
using BRARENEX.Common.Helpers;
using BRARENEX.Provisioning.Endpoints;
using BRARENEX.Workflow.Apis.Attributes.Filters;
using BRARENEX.Workflow.Apis.Models;
using BRARENEX.Workflow.Apis.Models.Exchange;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Routing;
using BRARENEX.Common.Logging;
using BRARENEX.Common.Resources;

namespace BRARENEX.Workflow.Apis.Controllers
{
    /// <summary>
    /// Every action inherits the ValidateRights filter and this route prefix, so each route
    /// template below is relative to exchange/public-folders; the int:min(1) constraint means ids
    /// of zero or below never match a route and never reach these methods.
    /// </summary>
    [ValidateRights]
    [RoutePrefix("exchange/public-folders")]
    public class ExchangePublicFolderController : BaseController
    {
        /// <summary>
        /// Injected dependencies are kept read-only for the controller's lifetime; the public
        /// folder transaction handles nearly every call, and the mail domain transaction is used
        /// only when a folder is created.
        /// </summary>
        private readonly IUserPermissionsTransaction _userPermissionsTransaction;
        private readonly IExchangeMailDomainTransaction _exchangeMailDomainTransaction;
        private readonly IExchangePublicFolderTransaction _exchangePublicFolderTransaction;
        private readonly IQueuedOperationTransaction _queuedOperationTransaction;
        private readonly IOrganizationTransaction _organizationTransaction;

        /// <summary>
        /// The parameter order differs from the field order, so match parameters to fields by name
        /// when editing; nothing here validates the arguments, so a null dependency only fails when
        /// an action first uses it.
        /// </summary>
        public ExchangePublicFolderController(IOrganizationTransaction organizationTransaction, IExchangeMailDomainTransaction mailDomainTransaction, 
            IUserPermissionsTransaction userPermTransaction, IExchangePublicFolderTransaction exgPublicFolderTransaction, 
            IQueuedOperationTransaction queuedOperationTransaction)
        {
           
            _exchangePublicFolderTransaction = exgPublicFolderTransaction;
            _exchangeMailDomainTransaction = mailDomainTransaction;
            _userPermissionsTransaction = userPermTransaction;
            _queuedOperationTransaction = queuedOperationTransaction;
            _organizationTransaction = organizationTransaction;
        }
        #region Public Folder Configuration Methods

        /// <summary>
        /// Binds the search criteria from the query string; the returned page is typed as
        /// PaginationDto of object, so the item shape is decided by the transaction.
        /// </summary>
        [HttpGet]
        [Route("")]
        [ValidateModel]
        public HttpResponseMessage GetAllExchangePublicFolders([FromUri]ExchangePublicFolderSearchDto searchDto)
        {
            // A null criteria object is rejected up front so the transaction never receives null.
            if (searchDto == null)
                return ControllerContext.Request.BadRequestError(ValidationMessages.InvalidSearchCriteria);

            var publicFolders =  _exchangePublicFolderTransaction.GetAllExchangePublicFolders(searchDto);

            // A null result from the transaction is the only failure signal here; the error text
            // comes from the resource lookup by id, with the ValidationMessages text also supplied
            // to that call.
            if (publicFolders == null)
                return ControllerContext.Request.BadRequestError(ResourceLookupCache.GetResourceById(1178, ValidationMessages.PublicFolderRetFailed));

            return ControllerContext.Request.CreateSuccessResponse<PaginationDto<object>>(HttpStatusCode.OK, publicFolders);
        }
        /// <summary>
        /// Creation runs in a fixed order: resolve the optional secondary mail domain id, insert
        /// the folder, then grant the owner default rights on Exchange and store what Exchange
        /// returns. The audit entry records input.PFName.
        /// </summary>
        [HttpPost]
        [Route("")]
        [ValidateModel]
        [Audit("ExchangePublicFolder", "AddExchangePublicFolder", "", "input.PFName")]
        public HttpResponseMessage AddExchangePublicFolder(ExchangePublicFolderDto input)
        {
            if (input == null)
                return ControllerContext.Request.BadRequestError(ValidationMessages.InvalidExchangePublicFolderDetails);

            var mailDomain = _exchangeMailDomainTransaction.GetExchangeMailDomain(input.SmtpIpAddress, input.MailDomain, input.RecipientOrganizationId, input.MailDomainId);

            // The secondary domain is looked up only when one was supplied; otherwise
            // SecondaryMailDomainId keeps whatever value the request carried.
            if (!String.IsNullOrEmpty(input.SecondaryMailDomain))
            {
                // The lookup returns a JSON string rather than an object, so it is parsed here and
                // its id property read dynamically.
                string secondaryMailDomain = _exchangeMailDomainTransaction.GetExchangeMailDomain(input.SmtpIpAddress, input.SecondaryMailDomain, input.RecipientOrganizationId, input.MailDomainId);
                dynamic domainObj = JObject.Parse(secondaryMailDomain);
                // The id is converted through its string form, so a response like {"id": 42} sets
                // SecondaryMailDomainId to 42; a missing id throws when the dynamic member is
                // read, and a non-numeric one makes int.Parse throw, in either case before
                // anything is inserted.
                input.SecondaryMailDomainId = int.Parse(domainObj.id.ToString());
            }
            // The insert must come before the permission step, because the permission call needs
            // the new folder's Id.
            var newPublicFolder = _exchangePublicFolderTransaction.InsertExchangePublicFolder(input);
            if (newPublicFolder == null)
                return ControllerContext.Request.BadRequestError(ValidationMessages.PublicFolderCreationFailed);

            // Builds the owner's initial permission entry: the subject is the requested owner and
            // the rights string is passed to Exchange unchanged.
            JObject ownerDfltRights = new JObject();
            ownerDfltRights["subject"] = input.PFOwner;
            ownerDfltRights["itemPath"] = "/Permissions";
            ownerDfltRights["rights"] = "rwidpsa";
            ownerDfltRights["inheritedRights"] = "none";
            ownerDfltRights["inheritedFrom"] = "0";

            // The permission is posted to the Exchange server named by input.SmtpIpAddress, and
            // the result is cast to JObject, so a result of any other type throws here after the
            // folder has already been inserted.
            var postPFPermissionResult = (JObject)ExchangeService.PostExchangePublicFolderPermissions(newPublicFolder.Id, ownerDfltRights, input.SmtpIpAddress, GlobalConstants.PROCESSA);
            // Stores the permissions Exchange reported for the new folder, keyed by its id and
            // server address.
            _exchangePublicFolderTransaction.SaveExchangePublicFolderPermissions(postPFPermissionResult, newPublicFolder.Id, input.SmtpIpAddress);

            // The response carries the inserted folder tree, not the permission result.
            return ControllerContext.Request.CreateSuccessResponse<PFTreeDto>(HttpStatusCode.OK, newPublicFolder);
        }
        /// <summary>
        /// The route name allows links to this resource to be generated by name.
        /// </summary>
        [HttpGet]
        [Route("{publicFolderId:int:min(1)}", Name = "GetExchangePublicFolderDetails")]
        public HttpResponseMessage GetExchangePublicFolderDetails(int publicFolderId)
        {
            // SingleOrDefault throws if more than one retrieval entry has this action, and yields
            // null if none has it.
            var configretrival = HCRegistry.EPCXMLConfigKeyRetrivals.SingleOrDefault(s => s.Action == "GetPublicFolderDetails");

            JObject publicFolder;
            // With an active entry the details come from the transaction; with no entry, or an
            // inactive one, the folder's server is looked up and Exchange is queried live.
            if ((configretrival != null) && configretrival.Active)
            {
                publicFolder = _exchangePublicFolderTransaction.GetExchangePublicFolderDetails(publicFolderId);
            }
            else
            {
                var server = _exchangePublicFolderTransaction.GetPublicFolderServer(publicFolderId);
                publicFolder = ExchangeService.GetExchangePublicFolder(publicFolderId, server);
            }

            // The result is returned with 200 whatever it holds; neither branch is checked for
            // null.
            return ControllerContext.Request.CreateSuccessResponse(HttpStatusCode.OK, publicFolder);
        }
        /// <summary>
        /// Deletion is delegated entirely to the transaction; the audit entry records the folder
        /// id.
        /// </summary>
        [HttpDelete]
        [Route("{publicFolderId:int:min(1)}")]
        [Audit("ExchangePublicFolder", "DeleteExchangePublicFolder", "publicFolderId", "")]
        public HttpResponseMessage DeleteExchangePublicFolder(int publicFolderId)
        {
            // A false result from the transaction is the only failure signal, and it becomes a bad
            // request.
            bool valid = _exchangePublicFolderTransaction.DeleteExchangePublicFolder(publicFolderId);
            if(!valid)
                return ControllerContext.Request.BadRequestError(ValidationMessages.PublicFolderDeletionFailed);

            // On success the response echoes the deleted id, e.g.
            // {"status":"successful","publicFolderId":7} for id 7.
            var deletedPublicFolder = new JObject();
            deletedPublicFolder["status"] = "successful";
            deletedPublicFolder["publicFolderId"]  = publicFolderId;
            return ControllerContext.Request.CreateSuccessResponse(HttpStatusCode.OK, deletedPublicFolder);

        }
        /// <summary>
        /// Updates the general properties through the transaction; any body that passes model
        /// validation is forwarded as it is.
        /// </summary>
        [HttpPut]
        [Route("{publicFolderId:int:min(1)}/general-properties")]
        [ValidateModel]
        [Audit("ExchangePublicFolder", "UpdateExchangePublicFolderGeneralProperties", "publicFolderId", "")]
        public HttpResponseMessage UpdateExchangePublicFolderGeneralProperties(int publicFolderId, ExchangePublicFolderGeneralPropertiesDto input)
        {
            bool valid = _exchangePublicFolderTransaction.UpdateExchangePublicFolderGeneralProperties(publicFolderId, input);
            if (!valid)
                return ControllerContext.Request.BadRequestError(ValidationMessages.PublicFolderGenPropUpdFailed);

            // The success text comes from the resource lookup by id, with the ValidationMessages
            // text also supplied to that call.
            return ControllerContext.Request.CreateSuccessResponse<string>(HttpStatusCode.OK, ResourceLookupCache.GetResourceById(1189, ValidationMessages.PublicFolderGenPropUpdSucc));

        }
        /// <summary>
        /// Returns whatever the transaction yields with 200, including null.
        /// </summary>
        [HttpGet]
        [Route("{publicFolderId:int:min(1)}/general-properties", Name = "GetExchangePublicFolderGeneralProperties")]
        public HttpResponseMessage GetExchangePublicFolderGeneralProperties(int publicFolderId)
        {
            var publicFolder = _exchangePublicFolderTransaction.GetExchangePublicFolderGeneralProperties(publicFolderId);
            return ControllerContext.Request.CreateSuccessResponse(HttpStatusCode.OK, publicFolder);


        }
        /// <summary>
        /// Same pattern as the general-properties update, but with a fixed success message and no
        /// resource lookup.
        /// </summary>
        [HttpPut]
        [Route("{publicFolderId:int:min(1)}/advanced-properties")]
        [ValidateModel]
        [Audit("ExchangePublicFolder", "UpdateExchangePublicFolderAdvancedProperties", "publicFolderId", "")]
        public HttpResponseMessage UpdateExchangePublicFolderAdvancedProperties(int publicFolderId, ExchangePublicFolderAdvancedPropertiesDto input)
        {
            bool valid = _exchangePublicFolderTransaction.UpdateExchangePublicFolderAdvancedProperties(publicFolderId, input);
            if(!valid)
                return ControllerContext.Request.BadRequestError(ValidationMessages.PublicFolderAdvPropUpdFailed);

            return ControllerContext.Request.CreateSuccessResponse<string>(HttpStatusCode.OK, ValidationMessages.PublicFolderAdvPropUpdSucc);

        }

        /// <summary>
        /// Returns whatever the transaction yields with 200, including null.
        /// </summary>
        [HttpGet]
        [Route("{publicFolderId:int:min(1)}/advanced-properties", Name = "GetExchangePublicFolderAdvancedProperties")]
        public HttpResponseMessage GetExchangePublicFolderAdvancedProperties(int publicFolderId)
        {
            var publicFolder = _exchangePublicFolderTransaction.GetExchangePublicFolderAdvancedProperties(publicFolderId);
            return ControllerContext.Request.CreateSuccessResponse(HttpStatusCode.OK, publicFolder);

        }
        /// <summary>
        /// The server and unique name are read before the retrieval entry is checked, so both
        /// lookups run whichever source is then chosen.
        /// </summary>
        [HttpGet]
        [Route("{publicFolderId:int:min(1)}/permissions", Name = "GetExchangePublicFolderPermissions")]
        public HttpResponseMessage GetExchangePublicFolderPermissions(int publicFolderId)
        {
            var publicFolderServer = _exchangePublicFolderTransaction.GetPublicFolderServer(publicFolderId);
            var publicFolderUniqueName = _exchangePublicFolderTransaction.GetPublicFolderUniqueName(publicFolderId);

            var configretrival = HCRegistry.EPCXMLConfigKeyRetrivals.SingleOrDefault(s => s.Action == "GetPublicFolderPermissions");

            JObject permissions;
            // With an active retrieval entry, permissions come from the transaction; otherwise
            // Exchange is asked live on the folder's server.
            if ((configretrival != null) && configretrival.Active)
            {
                permissions = _exchangePublicFolderTransaction.GetPublicFolderPermissions(publicFolderId);
            }
            else
            {
                permissions = ExchangeService.GetExchangePublicFolderPermissions(publicFolderId, publicFolderServer);
            }
            
            return ControllerContext.Request.CreateSuccessResponse(HttpStatusCode.OK, permissions);
        }
        /// <summary>
        /// Both the folder record and a non-empty server name are required before any permission
        /// change is attempted.
        /// </summary>
        [HttpPut]
        [Route("{publicFolderId:int:min(1)}/permissions")]
        [ValidateModel]
        [Audit("ExchangePublicFolder", "UpdateExchangePublicFolderPermissions", "publicFolderId", "")]
        public HttpResponseMessage UpdateExchangePublicFolderPermissions(int publicFolderId, UpdatePFClientPermission input)
        {
            var publicFolder = _exchangePublicFolderTransaction.GetPublicFolderl(publicFolderId);
            var exchServer = _exchangePublicFolderTransaction.GetPublicFolderServer(publicFolderId);
            if (publicFolder == null || string.IsNullOrEmpty(exchServer) )
                return ControllerContext.Request.BadRequestError(ValidationMessages.Publicfolderorserveriddoesnotexist);
            //Default Client permissions
            JObject dfltRights = new JObject();
            // The default client entry carries no subject; the transaction receives it together
            // with the client input and decides how the two are combined.
            dfltRights["itemPath"] = "/Permissions";
            dfltRights["rights"] = "l";
            dfltRights["inheritedRights"] = "none";
            dfltRights["inheritedFrom"] = "0";

            var valid = _exchangePublicFolderTransaction.UpdateExchangePublicFolderPermissions(publicFolderId, dfltRights, input);
           
            // A false result from the transaction becomes a bad request; any other result counts
            // as success.
            if (valid == false)
                return ControllerContext.Request.BadRequestError(ValidationMessages.PublicFolderPermUpdFailed);
            return ControllerContext.Request.CreateSuccessResponse<string>(HttpStatusCode.OK, ValidationMessages.PublicFolderPermUpdSucc);

        }

        /// <summary>
        /// Reads the accepted senders live from Exchange and returns them as a single
        /// comma-separated value inside the accepted-senders configuration object.
        /// </summary>
        [HttpGet]
        [Route("{publicFolderId:int:min(1)}/accepted-senders")]
        [ValidateModel]
        public HttpResponseMessage GetPublicFolderAcceptedSenders(int publicFolderId)
        {
            
            var pfServer = _exchangePublicFolderTransaction.GetPublicFolderServer(publicFolderId);
            var publicFolder = _exchangePublicFolderTransaction.GetPublicFolderl(publicFolderId);
            // Only the folder record is checked here; the server value goes to Exchange as it was
            // returned.
            if (publicFolder == null)
                return ControllerContext.Request.BadRequestError(ValidationMessages.Publicfolderorserveriddoesnotexist);

            var exchangeAcceptedSenders = ExchangeService.GetPublicFolderAcceptedSenders(publicFolderId, pfServer);
            // Joins the sender emails with commas, so senders a@x and b@y give "a@x,b@y", and an
            // empty list gives an empty string.
            var pfAccepetedSendersList = string.Join(",", exchangeAcceptedSenders.Select(x => x.Email));

            // The configuration object is dynamic, so its Value property and the export call are
            // bound at run time.
            dynamic exchangePublicFolderAuthConfig = ExchangePublicFolderAuth.GetPublicFolderAuthClass(GlobalConstants.PublicFolderAcceptedSendersClass);
            exchangePublicFolderAuthConfig.Value = pfAccepetedSendersList;
            var exchangePublicFolderAuth = ExchangePublicFolderAuth.ExportToJson(exchangePublicFolderAuthConfig);

            // The exported value is dynamic, and extension methods cannot be dispatched
            // dynamically, so the cast to object lets the CreateSuccessResponse extension method
            // bind at compile time.
            return ControllerContext.Request.CreateSuccessResponse(HttpStatusCode.OK, (object)exchangePublicFolderAuth);

        }

        /// <summary>
        /// Adds each recipient separately: a fresh accepted-senders configuration is built for each
        /// email, its parameter is set, and the result is sent to Exchange.
        /// </summary>
        [HttpPut]
        [Route("{publicFolderId:int:min(1)}/accepted-senders")]
        [ValidateModel]
        [Audit("ExchangePublicFolder", "AddPublicFolderAcceptedSenders", "publicFolderId", "")]
        public HttpResponseMessage AddPublicFolderAcceptedSenders(int publicFolderId, ExchangeRecipientListDto input)
        {
            var publicFolder = _exchangePublicFolderTransaction.GetPublicFolderl(publicFolderId);
            var pfExchServer = _exchangePublicFolderTransaction.GetPublicFolderServer(publicFolderId);
            // Both the folder record and a non-empty server name are required before Exchange is
            // called.
            if (publicFolder == null || string.IsNullOrEmpty(pfExchServer) )
                return ControllerContext.Request.BadRequestError(ValidationMessages.Publicfolderorserveriddoesnotexist);

            
            // A null Recipients list throws in the foreach; an empty one sends nothing and still
            // reports success.
            foreach (var email in input.Recipients)
            {

                // The template is rebuilt on every pass so that no email is carried over from the
                // previous recipient.
                dynamic authConfig = SenderAuthenticationObject.SenderAuthObjet(GlobalConstants.PublicFolderAcceptedSendersClass);
                // A missing template aborts the loop with an error, but calls already made for
                // earlier recipients are not undone here.
                if (authConfig == null)
                    return ControllerContext.Request.BadRequestError(ValidationMessages.PublicFolderAcceptedSendersAddFail);
                // Each recipient's email is written into the sixth entry of the template's
                // Parameters list.
                authConfig.Parameters[5].Value = email.Email;
                var authConfigVal = SenderAuthenticationObject.ExportToJson(authConfig);

                ExchangeService.AddPublicFolderAcceptedSenders(publicFolderId, authConfigVal, pfExchServer);
                
            }                 
            // Success is reported once every recipient has been sent; the results of the
            // individual Exchange calls are not inspected.
            return ControllerContext.Request.CreateSuccessResponse<string>(HttpStatusCode.OK, ValidationMessages.PublicFolderAcceptedSendersAddSucc);
        }

        

        /// <summary>
        /// Mirrors the add operation but calls the remove endpoint; the recipient list is read from
        /// the body of the DELETE request.
        /// </summary>
        [HttpDelete]
        [Route("{publicFolderId:int:min(1)}/accepted-senders")]
        [ValidateModel]
        [Audit("ExchangePublicFolder", "RemovePublicFolderAcceptedSenders", "publicFolderId", "")]
        public HttpResponseMessage RemovePublicFolderAcceptedSenders(int publicFolderId, [FromBody]ExchangeRecipientListDto input)
        {
            var publicFolder = _exchangePublicFolderTransaction.GetPublicFolderl(publicFolderId);
            var pfExchServer = _exchangePublicFolderTransaction.GetPublicFolderServer(publicFolderId);
            if (publicFolder == null || string.IsNullOrEmpty(pfExchServer))
                return ControllerContext.Request.BadRequestError(ValidationMessages.Publicfolderorserveriddoesnotexist);

            foreach (var email in input.Recipients)
            {

                dynamic authConfig = SenderAuthenticationObject.SenderAuthObjet(GlobalConstants.PublicFolderAcceptedSendersClass);
                // A missing template aborts the loop, leaving removals already sent for earlier
                // recipients in place.
                if (authConfig == null)
                    return ControllerContext.Request.BadRequestError(ValidationMessages.PublicFolderAcceptedSendersRemoveFail);
                authConfig.Parameters[5].Value = email.Email;
                var authConfigVal = SenderAuthenticationObject.ExportToJson(authConfig);
                ExchangeService.RemovePublicFolderAcceptedSenders(publicFolderId, authConfigVal, pfExchServer);
                
            }
                
            return ControllerContext.Request.CreateSuccessResponse<string>(HttpStatusCode.OK, ValidationMessages.PublicFolderAcceptedSendersRemoveSucc);
        }

        /// <summary>
        /// Same flow as the accepted-senders read, but it also rejects a missing or empty server
        /// name, and it uses the rejected-senders configuration class.
        /// </summary>
        [HttpGet]
        [Route("{publicFolderId:int:min(1)}/rejected-senders")]
        public HttpResponseMessage GetPublicFolderRejectedSenders(int publicFolderId)
        {
            var pfServer = _exchangePublicFolderTransaction.GetPublicFolderServer(publicFolderId);
            var publicFolder = _exchangePublicFolderTransaction.GetPublicFolderl(publicFolderId);
            if (publicFolder == null || string.IsNullOrEmpty(pfServer))
                return ControllerContext.Request.BadRequestError(ValidationMessages.Publicfolderorserveriddoesnotexist);


            var exchangeRejectedSenders = ExchangeService.GetPublicFolderRejectedSenders(publicFolderId, pfServer);
            var pfRejectedSendersList = string.Join(",", exchangeRejectedSenders.Select(x => x.Email));
            dynamic pfObject = ExchangePublicFolderAuth.GetPublicFolderAuthClass(GlobalConstants.PublicFolderRejectedSendersClass);
            pfObject.Value = pfRejectedSendersList;
            var exchangePublicFolderAuth = ExchangePublicFolderAuth.ExportToJson(pfObject);

            // The cast to object keeps the extension method call statically bound, because the
            // exported value is dynamic.
            return ControllerContext.Request.CreateSuccessResponse(HttpStatusCode.OK, (object)exchangePublicFolderAuth);
        }

        /// <summary>
        /// Adds each recipient to the rejected list separately, using a freshly built
        /// rejected-senders template for every email.
        /// </summary>
        [HttpPut]
        [Route("{publicFolderId:int:min(1)}/rejected-senders")]
        [ValidateModel]
        [Audit("ExchangePublicFolder", "AddPublicFolderRejectedSenders", "publicFolderId", "")]
        public HttpResponseMessage AddPublicFolderRejectedSenders(int publicFolderId, ExchangeRecipientListDto input)
        {
            var publicFolder = _exchangePublicFolderTransaction.GetPublicFolderl(publicFolderId);
            var pfExchServer = _exchangePublicFolderTransaction.GetPublicFolderServer(publicFolderId);
            if (publicFolder == null || string.IsNullOrEmpty(pfExchServer))
                return ControllerContext.Request.BadRequestError(ValidationMessages.Publicfolderorserveriddoesnotexist);

            foreach (var email in input.Recipients)
            {

                dynamic authConfig = SenderAuthenticationObject.SenderAuthObjet(GlobalConstants.PublicFolderRejectedSendersClass);
                // A missing template stops the loop partway; recipients already sent stay sent.
                if (authConfig == null)
                    return ControllerContext.Request.BadRequestError(ValidationMessages.PublicFolderRejectedSendersAddFail);
                authConfig.Parameters[5].Value = email.Email;
                var authConfigVal = SenderAuthenticationObject.ExportToJson(authConfig);

                ExchangeService.AddPublicFolderRejectedSenders(publicFolderId, authConfigVal, pfExchServer);
                
            }

            return ControllerContext.Request.CreateSuccessResponse<string>(HttpStatusCode.OK, ValidationMessages.PublicFolderRejectedSendersAddSucc);
        }

        /// <summary>
        /// Removes each recipient from the rejected list separately; the list arrives in the DELETE
        /// request body as mbxDet.
        /// </summary>
        [HttpDelete]
        [Route("{publicFolderId:int:min(1)}/rejected-senders")]
        [ValidateModel]
        [Audit("ExchangePublicFolder", "RemovePublicFolderRejectedSenders", "publicFolderId", "")]
        public HttpResponseMessage RemovePublicFolderRejectedSenders(int publicFolderId, [FromBody]ExchangeRecipientListDto mbxDet)
        {
            var publicFolder = _exchangePublicFolderTransaction.GetPublicFolderl(publicFolderId);
            var pfExchServer = _exchangePublicFolderTransaction.GetPublicFolderServer(publicFolderId);
            if (publicFolder == null || string.IsNullOrEmpty(pfExchServer))
                return ControllerContext.Request.BadRequestError(ValidationMessages.Publicfolderorserveriddoesnotexist);

            foreach (var email in mbxDet.Recipients)
            {

                dynamic authConfig = SenderAuthenticationObject.SenderAuthObjet(GlobalConstants.PublicFolderRejectedSendersClass);
                // A missing template stops the loop partway; removals already sent stay in effect.
                if (authConfig == null)
                    return ControllerContext.Request.BadRequestError(ValidationMessages.PublicFolderRejectedSendersRemoveFail);
                authConfig.Parameters[5].Value = email.Email;
                var authConfigVal = SenderAuthenticationObject.ExportToJson(authConfig);

                ExchangeService.RemovePublicFolderRejectedSenders(publicFolderId, authConfigVal, pfExchServer);

            }

            return ControllerContext.Request.CreateSuccessResponse<string>(HttpStatusCode.OK, ValidationMessages.PublicFolderRejectedSendersRemoveSucc);

        }
        /// <summary>
        /// The folder record is checked first, and the server is looked up only when the live
        /// Exchange branch is taken.
        /// </summary>
        [HttpGet]
        [Route("{publicFolderId:int:min(1)}/email-addresses")]
        public HttpResponseMessage GetPublicFolderEmailAddresses(int publicFolderId)
        {
            var publicFolder = _exchangePublicFolderTransaction.GetPublicFolderl(publicFolderId);

            if (publicFolder == null)
                return ControllerContext.Request.BadRequestError(ValidationMessages.Publicfolderorserveriddoesnotexist);

            var configretrival = HCRegistry.EPCXMLConfigKeyRetrivals.SingleOrDefault(s => s.Action == "GetPublicFolderEmailAddress");
            
            JObject emailAddresses;
            // With an active retrieval entry, addresses come from the transaction; otherwise from
            // Exchange on the folder's server.
            if ((configretrival != null) && configretrival.Active)
            {
                emailAddresses = _exchangePublicFolderTransaction.GetPublicFolderEmailAddresses(publicFolderId);
            }
            else
            {
                var exchServer = _exchangePublicFolderTransaction.GetPublicFolderServer(publicFolderId);
                emailAddresses = ExchangeService.GetPublicFolderEmailAddresses(publicFolderId, exchServer);
            }


            return ControllerContext.Request.CreateSuccessResponse(HttpStatusCode.OK, emailAddresses);
        }


        /// <summary>
        /// Adds an SMTP alias through the transaction and answers 201 Created with the resulting
        /// address DTO; the audit entry records input.EmailAddress.
        /// </summary>
        [HttpPost]
        [Route("{publicFolderId:int:min(1)}/email-addresses")]
        [ValidateModel]
        [Audit("ExchangePublicFolder", "AddPublicFolderEmailAddresses", "publicFolderId", "input.EmailAddress")]
        public HttpResponseMessage AddPublicFolderEmailAddresses(int publicFolderId, AddRecipientEmailAddressDto input)
        {
            var publicFolder = _exchangePublicFolderTransaction.GetPublicFolderl(publicFolderId);
            var pfExchServer = _exchangePublicFolderTransaction.GetPublicFolderServer(publicFolderId);
            // Only the folder record gates this call; pfExchServer is not consulted afterwards.
            if (publicFolder == null)
                return ControllerContext.Request.BadRequestError(ValidationMessages.Publicfolderorserveriddoesnotexist);

            ExchangePublicFolderEmailAddressDto exchangePublicFolderEmailAddressDto;
            try
            {
                exchangePublicFolderEmailAddressDto = _exchangePublicFolderTransaction.AddPublicFolderSMTPAliases(publicFolderId, input);
            }
            catch (Exception e)
            {
                // When the failure wraps an inner exception, that inner message goes back to the
                // client; otherwise a generic message is sent.
                if (e.InnerException != null)
                    return ControllerContext.Request.BadRequestError(e.InnerException.Message);

                return ControllerContext.Request.BadRequestError(ValidationMessages.EmailAddressAddFailed);
            }
            return ControllerContext.Request.CreateSuccessResponse(HttpStatusCode.Created, exchangePublicFolderEmailAddressDto);
        }

        /// <summary>
        /// The address to remove is bound from the query string, not from the body.
        /// </summary>
        [HttpDelete]
        [Route("{publicFolderId:int:min(1)}/email-addresses")]
        [ValidateModel]
        [Audit("ExchangePublicFolder", "DeletePublicFolderEmailAddresses", "publicFolderId", "mbxDet.EmailAddress")]
        public HttpResponseMessage DeletePublicFolderEmailAddresses(int publicFolderId, [FromUri] DeleteRecipientEmailAddressDto mbxDet)
        {
            var publicFolder = _exchangePublicFolderTransaction.GetPublicFolderl(publicFolderId);
            var pfExchServer = _exchangePublicFolderTransaction.GetPublicFolderServer(publicFolderId);
            // The server is tested only for null here, so an empty server string passes this
            // check.
            if (publicFolder == null || pfExchServer == null)
                return ControllerContext.Request.BadRequestError(ValidationMessages.Publicfolderorserveriddoesnotexist);

            ExchangePublicFolderEmailAddressDto exchangePublicFolderEmailAddressDto;
            try
            {
                exchangePublicFolderEmailAddressDto = _exchangePublicFolderTransaction.DeletePublicFolderEmailAddresses(publicFolderId, mbxDet);
            }
            catch (Exception e)
            {
                // Same error mapping as the add: the inner exception message when there is one,
                // else a fixed message.
                return ControllerContext.Request.BadRequestError(e.InnerException != null ? e.InnerException.Message : ValidationMessages.EmailAddressNotRemoved);
            }
            return ControllerContext.Request.CreateSuccessResponse(HttpStatusCode.OK, exchangePublicFolderEmailAddressDto);
        }

        /// <summary>
        /// Reads the forwarding settings live from Exchange; a missing folder or a null server name
        /// returns PublicFolderNotFound.
        /// </summary>
        [HttpGet]
        [Route("{publicFolderId:int:min(1)}/forwarding-address")]
        [ValidateModel]
        public HttpResponseMessage GetPublicFolderForwardingAddress(int publicFolderId)
        {
            var publicFolder = _exchangePublicFolderTransaction.GetPublicFolderl(publicFolderId);
            var publicExchServer = _exchangePublicFolderTransaction.GetPublicFolderServer(publicFolderId);
            if (publicFolder == null || publicExchServer == null)
                return ControllerContext.Request.BadRequestError(ValidationMessages.PublicFolderNotFound);

            var publicFolderInfo = ExchangeService.GetExchangePublicFolderForwardingAddress(publicFolderId,publicExchServer);
            return ControllerContext.Request.CreateSuccessResponse(HttpStatusCode.OK, publicFolderInfo);
        }
        /// <summary>
        /// Writes the forwarding server into the forwarding configuration template, sends it to
        /// Exchange, then reads the forwarding settings back so the response shows the state after
        /// the update.
        /// </summary>
        [HttpPut]
        [Route("{publicFolderId:int:min(1)}/forwarding-address")]
        [ValidateModel]
        [Audit("ExchangePublicFolder", "UpdatePublicFolderForwardingAddress", "publicFolderId", "input.MailboxForwardAddress")]
        public HttpResponseMessage UpdatePublicFolderForwardingAddress(int publicFolderId, ExchangePublicFolderForwardingInputDto input)
        {
            var publicFolder = _exchangePublicFolderTransaction.GetPublicFolderl(publicFolderId);
            var publicExchServer = _exchangePublicFolderTransaction.GetPublicFolderServer(publicFolderId);
            if (publicFolder == null)
                return ControllerContext.Request.BadRequestError(ValidationMessages.PublicFolderNotFound);

            dynamic pfObject = ExchangePublicFolderAuth.GetPublicFolderAuthClass(GlobalConstants.PublicFolderForwardingClass);
            // The requested forwarding server goes into the third entry of the template's
            // Parameters list; the audit entry records input.MailboxForwardAddress instead.
            pfObject.Parameters[2].Value = input.ForwardingServer;

            var pfConfigKeyValue = ExchangePublicFolderAuth.ExportToJson(pfObject);

            ExchangeService.UpdatePublicFolderForwardingAddress(publicFolderId, pfConfigKeyValue, publicExchServer);
            // This re-read runs after the update call, so the response reflects what Exchange
            // holds rather than an echo of the input.
            var publicFolderInfo = ExchangeService.GetExchangePublicFolderForwardingAddress(publicFolderId, publicExchServer);

            return ControllerContext.Request.CreateSuccessResponse(HttpStatusCode.OK, publicFolderInfo);
        }

        /// <summary>
        /// Checks that the folder exists, then hands the requested state to the transaction and
        /// returns its status unchanged with 200.
        /// </summary>
        [HttpPut]
        [Route("{publicFolderId:int:min(1)}/enable-disable")]
        [ValidateModel]
        [Audit("ExchangePublicFolder", "EnableDisablePublicFolder", "publicFolderId", "")]
        public HttpResponseMessage EnableDisablePublicFolder(int publicFolderId, ExchangePublicFolderEnableDisableDto pfDet)
        {
            var publicFolder = _exchangePublicFolderTransaction.GetPublicFolderl(publicFolderId);
            if (publicFolder == null)
                return ControllerContext.Request.BadRequestError(ValidationMessages.PublicFolderNotFound);

            var status = _exchangePublicFolderTransaction.EnableDisablePublicFolder(publicFolderId, pfDet);
            return ControllerContext.Request.CreateSuccessResponse(HttpStatusCode.OK, status);
        }

        #endregion
    }
}
