/*
 * Exposes HTTP endpoints under office365/public-folders to search, create, read, change and delete
 * public folders and their properties, permissions, sender lists, email addresses, forwarding
 * address and enabled state. Each action binds route, body or query values, makes one call on the
 * injected public folder transaction, and wraps the result in an HTTP response. Write actions
 * whose transaction call returns a boolean turn false into a 400 response carrying a
 * ValidationMessages text and turn true into a 200 response. The other actions return whatever the
 * transaction hands back. Every state-changing action carries an Audit attribute, and none of the
 * reads do.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using BRARENEX.Common.Constants;
using BRARENEX.Common.Helpers;
using BRARENEX.Common.Resources;
using BRARENEX.Workflow.Apis.Attributes.Filters;
using BRARENEX.Workflow.Apis.Models;
using BRARENEX.Workflow.Apis.Models.Exchange;
using BRARENEX.Workflow.Apis.Models.Office365;
using BRARENEX.Workflow.Apis.Services;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;

namespace BRARENEX.Workflow.Apis.Controllers
{
    /// <summary>
    /// Declared on the class, ValidateRights applies to every action below as well as to any
    /// attributes placed on the individual actions.
    /// </summary>
    [ValidateRights]
    [RoutePrefix("office365/public-folders")]
    public class Office365PublicFolderController : BaseController
    {
        /// <summary>
        /// These dependencies are assigned once in the constructor and cannot be reassigned
        /// afterwards because they are readonly.
        /// </summary>
        private readonly IUserPermissionsTransaction _userPermTransaction;
        private readonly IExchangeMailDomainTransaction _mailDomainTransaction;

        /// <summary>
        /// Every endpoint in this controller delegates its work to a single method on this
        /// transaction.
        /// </summary>
        private readonly IOffice365PublicFolderTransaction _o365PublicFolderTransaction;
        private readonly IQueuedOperationTransaction _queuedOperationTransaction;
        private readonly IOrganizationTransaction _organizationTransaction;

        /// <summary>
        /// Receives the transactions through constructor injection and stores each one in its
        /// matching field; no service call happens during construction.
        /// </summary>
        public Office365PublicFolderController(
            IOrganizationTransaction organizationTransaction,
            IExchangeMailDomainTransaction mailDomainTransaction,
            IUserPermissionsTransaction userPermTransaction,
            IOffice365PublicFolderTransaction o365PublicFolderTransaction,
            IQueuedOperationTransaction queuedOperationTransaction)
        {
            _organizationTransaction = organizationTransaction;
            _userPermTransaction = userPermTransaction;

            _mailDomainTransaction = mailDomainTransaction;
            _o365PublicFolderTransaction = o365PublicFolderTransaction;
            _queuedOperationTransaction = queuedOperationTransaction;
        }

        /// <summary>
        /// search public folders by name
        /// </summary>      
        [ValidateModel]
        [Route("")]
        [HttpGet]
        public HttpResponseMessage GetAllExchangePublicFolders([FromUri] O365PublicFolderSearchDto searchDto)
        {
            // FromUri binds the search criteria from the query string, and ValidateModel checks
            // the bound DTO before this body runs. The grid result goes out typed as DataResultSet
            // with 200, through the framework's CreateResponse rather than the success helper the
            // other actions use.
            return Request.CreateResponse<DataResultSet<O365PublicFolderGridDto>>(HttpStatusCode.OK, _o365PublicFolderTransaction.GetAllO365PublicFolders(searchDto));
        }

        /// <summary>
        /// Add a new Public Folder
        /// </summary>   
        [ValidateModel]
        [HttpPost]
        [Audit("Office365PublicFolder",
          "AddO365PublicFolder",
          "",
          "input.PFName")]
        [Route("")]
        public HttpResponseMessage AddExchangePublicFolder(O365PublicFolderDto input)
        {
            // Creation is a POST on the collection root and answers 200, not 201. The response
            // body is whatever AddO365PublicFolder returns.
            return ControllerContext.Request.CreateSuccessResponse(HttpStatusCode.OK, _o365PublicFolderTransaction.AddO365PublicFolder(input));
        }

        /// <summary>
        /// Get Public Folder's Details
        /// </summary>   
        [Route("{publicFolderId:int:min(1)}", Name = "GetOffice365PublicFolderDetails")]
        [HttpGet]
        public HttpResponseMessage GetOffice365PublicFolderDetails(int publicFolderId)
        {
            // The int:min(1) constraint means a request such as /office365/public-folders/0, or
            // one with a non-numeric id, never matches this route, so this action only ever sees
            // ids of 1 or more. The route name lets other code generate a link to these details.
            return ControllerContext.Request.CreateSuccessResponse(HttpStatusCode.OK, _o365PublicFolderTransaction.GetExchangePublicFolderDetails(publicFolderId));
        }




        /// <summary>
        /// This method is used to delete public folder from Exchange
        /// </summary>
        [HttpDelete]
        [Route("{publicFolderId:int:min(1)}")]
        [Audit("Office365PublicFolder",
           "DeleteO365PublicFolder",
           "publicFolderId",
           "")]
        public HttpResponseMessage DeleteExchangePublicFolder(int publicFolderId)
        {
            // A false result is reported as 400 with the deletion-failed message. Exceptions are
            // not caught here, so they pass to whatever handling the pipeline applies.
            if (!_o365PublicFolderTransaction.DeleteExchangePublicFolder(publicFolderId))
                return ControllerContext.Request.BadRequestError(ValidationMessages.PublicFolderDeletionFailed);
            // On success the id is echoed in an anonymous object. For example, deleting folder 42
            // returns status "successful" with publicFolderId 42.
            return ControllerContext.Request.CreateSuccessResponse(HttpStatusCode.OK, new { status = "successful", publicFolderId });
        }

        /// <summary>
        /// Update General Properties of PublicFolder
        /// </summary>
        [ValidateModel]
        [HttpPut]
        [Route("{publicFolderId:int:min(1)}/general-properties")]
        [Audit("Office365PublicFolder",
        "UpdateO365PublicFolderGeneralProperties",
        "publicFolderId",
        "")]        
        public HttpResponseMessage UpdateExchangePublicFolderGeneralProperties(int publicFolderId, O365PublicFolderGeneralPropertiesDto input)
        {
            // The transaction's boolean decides the outcome: false becomes 400 with
            // PublicFolderGenPropUpdFailed, and true falls through to the success message.
            if (!_o365PublicFolderTransaction.UpdateExchangePublicFolderGeneralProperties(publicFolderId, input))
                return ControllerContext.Request.BadRequestError(ValidationMessages.PublicFolderGenPropUpdFailed);
            // The 200 body is a fixed message text, not the updated properties. A client that
            // needs the new values must call the GET on the same path.
            return ControllerContext.Request.CreateSuccessResponse(HttpStatusCode.OK, ValidationMessages.PublicFolderGenPropUpdSucc);
        }


        /// <summary>
        /// This route shares its path with the PUT above, so only the HTTP verb decides which of
        /// the two actions runs.
        /// </summary>
        [Route("{publicFolderId:int:min(1)}/general-properties", Name = "GetOffice365PublicFolderGeneralProperties")]
        [HttpGet]
        public HttpResponseMessage GetOffice365PublicFolderGeneralProperties(int publicFolderId)
        {
            // Returns the general properties exactly as the transaction produces them, with no
            // reshaping in the controller.
            return ControllerContext.Request.CreateSuccessResponse(HttpStatusCode.OK, _o365PublicFolderTransaction.GetExchangePublicFolderGeneralProperties(publicFolderId));
        }


        /// <summary>
        /// Follows the same steps as the general-properties update but takes the
        /// advanced-properties DTO and uses its own failure and success messages.
        /// </summary>
        [ValidateModel]
        [HttpPut]
        [Route("{publicFolderId:int:min(1)}/advanced-properties")]
        [Audit("Office365PublicFolder",
            "UpdateO365PublicFolderAdvancedProperties",
            "publicFolderId",
            "")]
        public HttpResponseMessage UpdateExchangePublicFolderAdvancedProperties(int publicFolderId, O365PublicFolderAdvancedPropertiesDto input)
        {
            // A false result becomes 400 with PublicFolderAdvPropUpdFailed; true continues to the
            // fixed success text.
            if (!_o365PublicFolderTransaction.UpdateExchangePublicFolderAdvancedProperties(publicFolderId, input))
                return ControllerContext.Request.BadRequestError(ValidationMessages.PublicFolderAdvPropUpdFailed);
            return ControllerContext.Request.CreateSuccessResponse(HttpStatusCode.OK, ValidationMessages.PublicFolderAdvPropUpdSucc);
        }


        /// <summary>
        /// GET counterpart of the advanced-properties PUT on the same path, selected by verb alone.
        /// </summary>
        [Route("{publicFolderId:int:min(1)}/advanced-properties", Name = "GetOffice365PublicFolderAdvancedProperties")]
        [HttpGet]
        public HttpResponseMessage GetOffice365PublicFolderAdvancedProperties(int publicFolderId)
        {
            return ControllerContext.Request.CreateSuccessResponse(HttpStatusCode.OK, _o365PublicFolderTransaction.GetExchangePublicFolderAdvancedProperties(publicFolderId));
        }





        /// <summary>
        /// Get the public folder permissions
        /// </summary>
        [HttpGet]
        [Route("{publicFolderId:int:min(1)}/permissions", Name = "GetOffice365PublicFolderPermissions")]
        public HttpResponseMessage GetOffice365PublicFolderPermissions(int publicFolderId)
        {
            // Returns the permission data from GetPublicFolderPermissions unchanged, with 200.
            return ControllerContext.Request.CreateSuccessResponse(HttpStatusCode.OK, _o365PublicFolderTransaction.GetPublicFolderPermissions(publicFolderId));
        }

        /// <summary>
        /// Adding one or more permissions to public folder
        /// </summary>
        [Audit("Office365PublicFolder",
          "UpdateO365PublicFolderPermissions",
          "publicFolderId",
          "")]
        [ValidateModel]
        [Route("{publicFolderId:int:min(1)}/permissions")]
        [HttpPut]
        public HttpResponseMessage UpdateExchangePublicFolderPermissions(int publicFolderId, UpdatePFClientPermission input)
        {
            // The UpdatePFClientPermission body is forwarded as is, so
            // UpdateO365PublicFolderPermissions alone decides whether entries are added, replaced
            // or removed. A false result becomes 400 with PublicFolderPermUpdFailed.
            if (!_o365PublicFolderTransaction.UpdateO365PublicFolderPermissions(publicFolderId, input))
                return ControllerContext.Request.BadRequestError(ValidationMessages.PublicFolderPermUpdFailed);
            return ControllerContext.Request.CreateSuccessResponse(HttpStatusCode.OK, ValidationMessages.PublicFolderPermUpdSucc);
        }





        /// <summary>
        /// Get Public Folder's Accepted Senders
        /// </summary>        
        [HttpGet]
        [Route("{publicFolderId:int:min(1)}/accepted-senders")]
        [ValidateModel]
        public HttpResponseMessage GetPublicFolderAcceptedSenders(int publicFolderId)
        {
            // Accepted and rejected senders share GetPublicFolderSenders, and the GlobalConstants
            // class value selects which list is read. Passing the wrong constant would serve the
            // other list without any error.
            return ControllerContext.Request.CreateSuccessResponse(HttpStatusCode.OK, _o365PublicFolderTransaction.GetPublicFolderSenders(publicFolderId, GlobalConstants.PublicFolderAcceptedSendersClass));
        }

        /// <summary>
        /// Add Public Folder's Accepted Senders
        /// </summary>        
        [HttpPut]
        [Audit("Office365PublicFolder",
          "AddPublicFolderAcceptedSenders",
          "publicFolderId",
          "")]
        [ValidateModel]
        [Route("{publicFolderId:int:min(1)}/accepted-senders")]
        public HttpResponseMessage AddPublicFolderAcceptedSenders(int publicFolderId, ExchangeRecipientListDto input)
        {
            // The trailing true marks an add; the matching remove action passes false with
            // otherwise identical arguments. Any return value is not inspected, so the fixed
            // success message is sent whenever the call completes without throwing.
            _o365PublicFolderTransaction.ChangePublicFolderSenders(publicFolderId, GlobalConstants.PublicFolderAcceptedSendersClass, input, true);
            return ControllerContext.Request.CreateSuccessResponse(HttpStatusCode.OK, ValidationMessages.PublicFolderAcceptedSendersAddSucc);
        }

        /// <summary>
        /// Remove Public Folder's Accepted Senders
        /// </summary>        
        [Route("{publicFolderId:int:min(1)}/accepted-senders")]
        [Audit("Office365PublicFolder",
         "RemovePublicFolderAcceptedSenders",
         "publicFolderId",
         "")]
        [ValidateModel]
        [HttpDelete]
        public HttpResponseMessage RemovePublicFolderAcceptedSenders(int publicFolderId, [FromBody] ExchangeRecipientListDto input)
        {
            // FromBody makes the recipient list bind from the request body even though the verb is
            // DELETE, so clients must send a body with this request. The false flag turns the
            // shared call into a removal.
            _o365PublicFolderTransaction.ChangePublicFolderSenders(publicFolderId, GlobalConstants.PublicFolderAcceptedSendersClass, input, false);
            return ControllerContext.Request.CreateSuccessResponse(HttpStatusCode.OK, ValidationMessages.PublicFolderAcceptedSendersRemoveSucc);
        }

        /// <summary>
        /// Get Public Folder's Rejected Senders
        /// </summary>        
        [Route("{publicFolderId:int:min(1)}/rejected-senders")]
        [HttpGet]
        public HttpResponseMessage GetPublicFolderRejectedSenders(int publicFolderId)
        {
            // Makes the same call as the accepted-senders read, but with the rejected-senders
            // class constant.
            return ControllerContext.Request.CreateSuccessResponse(HttpStatusCode.OK, _o365PublicFolderTransaction.GetPublicFolderSenders(publicFolderId, GlobalConstants.PublicFolderRejectedSendersClass));
        }


        /// <summary>
        /// Add Public Folder's Rejected Senders
        /// </summary>        
        [HttpPut]
        [Audit("Office365PublicFolder",
          "AddPublicFolderRejectedSenders",
          "publicFolderId",
          "")]
        [ValidateModel]
        [Route("{publicFolderId:int:min(1)}/rejected-senders")]
        public HttpResponseMessage AddPublicFolderRejectedSenders(int publicFolderId, ExchangeRecipientListDto input)
        {
            // The rejected-senders class plus true adds the given recipients to the rejected list.
            // The response is a fixed success text, just as for accepted senders.
            _o365PublicFolderTransaction.ChangePublicFolderSenders(publicFolderId, GlobalConstants.PublicFolderRejectedSendersClass, input, true);
            return ControllerContext.Request.CreateSuccessResponse(HttpStatusCode.OK, ValidationMessages.PublicFolderRejectedSendersAddSucc);
        }

        /// <summary>
        /// Remove Public Folder's Rejected Senders
        /// </summary>        
        [Audit("Office365PublicFolder",
             "RemovePublicFolderRejectedSenders",
             "publicFolderId",
             "")]
        [ValidateModel]
        [Route("{publicFolderId:int:min(1)}/rejected-senders")]
        [HttpDelete]
        public HttpResponseMessage RemovePublicFolderRejectedSenders(int publicFolderId, [FromBody] ExchangeRecipientListDto mbxDet)
        {
            // The parameter is named mbxDet but has the same recipient list type as the other
            // sender actions; false removes these recipients from the rejected list.
            _o365PublicFolderTransaction.ChangePublicFolderSenders(publicFolderId, GlobalConstants.PublicFolderRejectedSendersClass, mbxDet, false);
            return ControllerContext.Request.CreateSuccessResponse(HttpStatusCode.OK, ValidationMessages.PublicFolderRejectedSendersRemoveSucc);
        }

        /// <summary>
        /// Get Public Folder's Email Addresses
        /// </summary>       
        [HttpGet]
        [Route("{publicFolderId:int:min(1)}/email-addresses")]
        public HttpResponseMessage GetPublicFolderEmailAddresses(int publicFolderId)
        {
            // Returns the folder's email addresses from the transaction unchanged, with 200.
            return ControllerContext.Request.CreateSuccessResponse(HttpStatusCode.OK, _o365PublicFolderTransaction.GetPublicFolderEmailAddresses(publicFolderId));
        }

        [ValidateModel]
        [Audit("Office365PublicFolder",
              "AddPublicFolderEmailAddresses",
              "publicFolderId",
              "")]
        [HttpPost]
        [Route("{publicFolderId:int:min(1)}/email-addresses")]
        public HttpResponseMessage AddPublicFolderEmailAddresses(int publicFolderId, AddRecipientEmailAddressDto input)
        {
            // Answers 201 Created rather than 200, with the AddPublicFolderSMTPAliases result as
            // the body. No Location header is set here.
            return ControllerContext.Request.CreateSuccessResponse(HttpStatusCode.Created, _o365PublicFolderTransaction.AddPublicFolderSMTPAliases(publicFolderId, input));
        }

        /// <summary>
        /// Delete public folder email addresses
        /// </summary>
        [Route("{publicFolderId:int:min(1)}/email-addresses")]
        [HttpDelete]
        [Audit("Office365PublicFolder",
             "DeletePublicFolderEmailAddresses",
             "publicFolderId",
             "")]
        [ValidateModel]
        public HttpResponseMessage DeletePublicFolderEmailAddresses(int publicFolderId, [FromUri] DeleteRecipientEmailAddressDto mbxDet)
        {
            // The addresses to delete come from the query string because of FromUri, not from a
            // body as in the sender removals. ValidateModel checks that bound DTO before this line
            // runs.
            return ControllerContext.Request.CreateSuccessResponse(HttpStatusCode.OK, _o365PublicFolderTransaction.DeletePublicFolderEmailAddresses(publicFolderId, mbxDet));
        }



        /// <summary>
        /// Get Forwarding address details
        /// </summary>      
        [HttpGet]
        [ValidateModel]

        [Route("{publicFolderId:int:min(1)}/forwarding-address")]
        public HttpResponseMessage GetPublicFolderForwardingAddress(int publicFolderId)
        {
            // Returns the current forwarding settings exactly as the transaction produces them.
            return ControllerContext.Request.CreateSuccessResponse(HttpStatusCode.OK, _o365PublicFolderTransaction.GetPublicFolderForwardingAddress(publicFolderId));
        }


        /// <summary>
        /// Update Public Folder's Forwading Address
        /// </summary>        
        [ValidateModel]
        [Audit("Office365PublicFolder",
           "UpdatePublicFolderForwardingAddress",
           "publicFolderId",
           "")]
        [HttpPut]
        [Route("{publicFolderId:int:min(1)}/forwarding-address")]
        public HttpResponseMessage UpdatePublicFolderForwardingAddress(int publicFolderId, O365PublicFolderForwardingDto input)
        {
            // The body is the transaction's return value rather than a fixed message, so unlike
            // the property updates, this action never produces a 400 itself.
            return ControllerContext.Request.CreateSuccessResponse(HttpStatusCode.OK, _o365PublicFolderTransaction.UpdatePublicFolderForwardingAddress(publicFolderId, input));
        }

        /// <summary>
        /// Enable/Disable Public Folder
        /// </summary>        
        [Audit("Office365PublicFolder",
         "EnableDisablePublicFolder",
         "publicFolderId",
         "")]
        [Route("{publicFolderId:int:min(1)}/enable-disable")]
        [HttpPut]
        [ValidateModel]
        public HttpResponseMessage EnableDisablePublicFolder(int publicFolderId, O365PublicFolderEnableDisableDto pfDet)
        {
            // A single PUT both enables and disables the folder: the DTO carries the wanted state,
            // and the transaction's result is returned as is with 200.
            return ControllerContext.Request.CreateSuccessResponse(HttpStatusCode.OK, _o365PublicFolderTransaction.EnableDisablePublicFolder(publicFolderId, pfDet));
        }
    }
}
