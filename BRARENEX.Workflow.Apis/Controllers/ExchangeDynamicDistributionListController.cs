/*
 * Exposes HTTP endpoints for managing an Exchange dynamic distribution list: creation, deletion,
 * rules, advanced properties, email addresses, accepted and rejected senders, and send-on-behalf
 * and send-as grants. Every action hands the route id and request DTO to the injected dynamic-list
 * transaction. The result is returned in one of three ways: wrapped in a 200 response, mapped from
 * a bool or null result to a status code, or passed through as the transaction's own
 * HttpResponseMessage. The endpoints share no state beyond the injected dependencies and need no
 * call order among themselves.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using AutoMapper;
using BRARENEX.Workflow.Apis.Attributes.Filters;
using BRARENEX.Workflow.Apis.Models.Exchange;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;

namespace BRARENEX.Workflow.Apis.Controllers
{
    /// <summary>
    /// Each action route is appended to this prefix, so a rules request for list 5 goes to
    /// exchange/dynamic-distribution-list/5/rules. The int:min(1) constraint on every id means an
    /// id of 0 or below matches no action. ValidateRights sits on the class, so it runs for every
    /// action here as well as for the filters placed on each method.
    /// </summary>
    [RoutePrefix("exchange/dynamic-distribution-list")]
    [ValidateRights]
    public class ExchangeDynamicDistributionListController : BaseController
    {
        /// <summary>
        /// Every endpoint in this controller delegates its work to this transaction, which decides
        /// success, conflict and response content.
        /// </summary>
        private readonly IExchangeDynamicDistributionListTransaction _exchangeDynamicDistributionListTransaction;
        private readonly IUserPermissionsTransaction _userPermissionsTransaction;
        private readonly IOrganizationTransaction _organizationTransaction;

        /// <summary>
        /// The three interfaces arrive through the constructor, so the configured dependency
        /// resolver must be able to supply all of them; otherwise the controller cannot be created
        /// for any route.
        /// </summary>
        public ExchangeDynamicDistributionListController(IExchangeDynamicDistributionListTransaction exchangeDynamicDistributionListTransaction,
                                                  IUserPermissionsTransaction userPermTransaction,
                                                  IOrganizationTransaction orgTransaction)
        {
            _exchangeDynamicDistributionListTransaction = exchangeDynamicDistributionListTransaction;
            _userPermissionsTransaction = userPermTransaction;
            _organizationTransaction = orgTransaction;
        }

        /// <summary>
        /// Add new ExchangeDynamicDistributionList
        /// </summary>
        /// <returns></returns>
        [HttpPost, Route(""), Audit("ExchangeDynamicDistributionList", "AddExchangeDynamicDistributionList", "", "input.DisplayName"), ValidateModel]
        public HttpResponseMessage AddExchangeDynamicDistributionList(ExchangeDynamicListDto input)
        {
            // The transaction reports only success or failure here, and the new list's identifier
            // is not returned to the caller. The Audit attribute names input.DisplayName because
            // there is no route id yet.
            var exchangeRes = _exchangeDynamicDistributionListTransaction.AddExchangeDynamicDistributionList(input);

            // A true result becomes 204 with no body and false becomes 409. A client that needs
            // the created list must look it up afterwards, for example through a list query
            // elsewhere.
            return exchangeRes ? Request.CreateResponse(HttpStatusCode.NoContent) :
                Request.CreateResponse(HttpStatusCode.Conflict);
        }
        
        /// <summary>
        /// Delete ExchangeDynamicDistributionList
        /// </summary>
        /// <returns></returns>
        [HttpDelete, Route("{distributionListId:int:min(1)}"), Audit("ExchangeDynamicDistributionList", "DeleteExchangeDistributionList", "distributionListId", "")]
        public HttpResponseMessage DeleteExchangeDynamicDistributionList(int distributionListId)
        {
            // The transaction builds the complete response, so the status codes for a missing or
            // undeletable list are decided there and passed through unchanged.
            return _exchangeDynamicDistributionListTransaction.DeleteExchangeDynamicDistributionList(distributionListId);
        }



        /// <summary>
        /// Get Dynamic Lists rules
        /// </summary>
        /// <returns></returns>
        [HttpGet, Route("{distributionListId:int:min(1)}/rules")]
        public HttpResponseMessage GetDynamicListRules(int distributionListId)
        {
            // The transaction's result is serialized as the body with 200 whatever it contains, so
            // an unknown list id still yields 200 unless the transaction throws.
            return Request.CreateResponse(HttpStatusCode.OK, _exchangeDynamicDistributionListTransaction.GetDynamicListRules(distributionListId));
        }

        /// <summary>
        /// Get Dynamic Lists Advanced Properties
        /// </summary>
        /// <returns></returns>
        [HttpGet, Route("{distributionListId:int:min(1)}/advprop")]
        public HttpResponseMessage GetDynamicListAdvProp(int distributionListId)
        {
            // Same pattern as the rules read: the advanced-property result goes out as the body
            // with status 200.
            return Request.CreateResponse(HttpStatusCode.OK, _exchangeDynamicDistributionListTransaction.GetDynamicListAdvProp(distributionListId));
        }

        /// <summary>
        /// Update Dynamic Lists rules
        /// </summary>
        /// <returns></returns>
        [HttpPut, Route("{distributionListId:int:min(1)}/rules"), Audit("ExchangeDynamicDistributionList", "UpdateDynamicListRules", "distributionListId", ""), ValidateModel]
        public HttpResponseMessage UpdateDynamicListRules(int distributionListId, ExchangeDynamicListRulesDto rulesDto)
        {
            // The transaction's HttpResponseMessage is returned as is, so its status code and body
            // reach the client without change.
            return _exchangeDynamicDistributionListTransaction.UpdateDynamicListRules(distributionListId, rulesDto);
        }

        /// <summary>
        /// Remove Dynamic Lists Rule
        /// </summary>
        /// <returns></returns>
        [HttpPut, Route("{distributionListId:int:min(1)}/rule-remove"), Audit("ExchangeDynamicDistributionList", "RemoveDynamicListRule", "distributionListId", ""), ValidateModel]
        public HttpResponseMessage RemoveDynamicListRule(int distributionListId, ExchangeDynamicListRuleRemoveDto ruleDto)
        {
            // Removing a single rule uses PUT on the rule-remove path with the rule named in the
            // body, not DELETE on the rules path. The transaction's response passes straight
            // through.
            return _exchangeDynamicDistributionListTransaction.RemoveDynamicListRule(distributionListId, ruleDto);
        }

        /// <summary>
        /// Update Dynamic Lists Advanced Properties
        /// </summary>
        /// <returns></returns>
        [HttpPut, Route("{distributionListId:int:min(1)}/advprop"), Audit("ExchangeDynamicDistributionList", "UpdateDynamicListAdvProp", "distributionListId", ""), ValidateModel]
        public HttpResponseMessage UpdateDynamicListAdvProp(int distributionListId, ExchangeDynamicListAdvPropDto propDto)
        {
            // The transaction returns the updated properties, or null when the update did not
            // happen.
            var updatedProperties = _exchangeDynamicDistributionListTransaction.UpdateDynamicListAdvProp(distributionListId, propDto);
            // A null result maps to 409. Otherwise the client gets 200 with an empty body, because
            // the updated properties are not sent back.
            return updatedProperties == null ? Request.CreateResponse(HttpStatusCode.Conflict) : Request.CreateResponse(HttpStatusCode.OK);
        }

        //Dynamic list email addresses
        /// <summary>
        /// Get DynamicList EmailAddress
        /// </summary>
        /// <returns></returns>
        [HttpGet, ValidateModel, Route("{distributionListId:int:min(1)}/email-addresses")]
        public HttpResponseMessage GetDynamicListEmailAddresses(int distributionListId)
        {
            // ValidateModel is applied even though the only input is the route id, which the route
            // constraint already checks.
            return Request.CreateResponse(HttpStatusCode.OK, _exchangeDynamicDistributionListTransaction.GetListEmailAddresses(distributionListId));
        }

        /// <summary>
        /// Add new DynamicList EmailAddress
        /// </summary>
        /// <returns></returns>
        [HttpPost, Route("{distributionListId:int:min(1)}/email-addresses"), Audit("ExchangeDynamicDistributionList", "AddDynamicListEmailAddress", "distributionListId", ""), ValidateModel]
        public HttpResponseMessage AddDynamicListEmailAddress(int distributionListId, AddRecipientEmailAddressDto listDet)
        {
            // No result from this call is inspected, so the action answers 200 whenever the call
            // returns without throwing. Failures surface only as exceptions.
            _exchangeDynamicDistributionListTransaction.AddRecipientEmailAddress(distributionListId, listDet);

            return Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>
        /// Delete DynamicList EmailAddress
        /// </summary>
        /// <returns></returns>
        [HttpDelete, Route("{distributionListId:int:min(1)}/email-addresses"), Audit("ExchangeDynamicDistributionList", "DeleteDynamicListEmailAddress", "distributionListId", ""), ValidateModel]
        public HttpResponseMessage DeleteDynamicListEmailAddress(int distributionListId, [FromUri]DeleteRecipientEmailAddressDto listDet)
        {
            // FromUri makes the DTO bind from the query string of this DELETE request rather than
            // from a body. As with the add action, 200 follows any call that does not throw.
            _exchangeDynamicDistributionListTransaction.DeleteRecipientEmailAddress(distributionListId, listDet);

            return Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>
        /// Set DynamicList Primary SMTP Address
        /// </summary>
        /// <returns></returns>
        [HttpPut, Route("{distributionListId:int:min(1)}/email-addresses"), Audit("ExchangeDynamicDistributionList", "SetDynamicListPrimaryEmailAddress", "distributionListId", ""), ValidateModel]
        public HttpResponseMessage SetDynamicListPrimaryEmailAddress(int distributionListId, SetRecipientPrimaryEmailAddressDto listDet)
        {
            // GET, POST, DELETE and PUT on the email-addresses path select different actions; this
            // PUT makes an existing address the primary one. 200 follows any call that does not
            // throw.
            _exchangeDynamicDistributionListTransaction.SetRecipientPrimaryEmailAddress(distributionListId, listDet);

            return Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>
        /// Get DynamicList Accepted Senders
        /// </summary>
        /// <returns></returns>
        [HttpGet, ValidateModel, Route("{distributionListId:int:min(1)}/accepted-senders")]
        public HttpResponseMessage GetDynamicListAcceptedSenders(int distributionListId)
        {
            // The accepted-senders list is returned as the body with status 200.
            return Request.CreateResponse(HttpStatusCode.OK, _exchangeDynamicDistributionListTransaction.GetListAcceptedSenders(distributionListId));
        }

        /// <summary>
        /// Add DynamicList Accepted Senders
        /// </summary>
        /// <returns></returns>
        [HttpPut, ValidateModel, Route("{distributionListId:int:min(1)}/accepted-senders"), Audit("ExchangeDynamicDistributionList", "AddDynamicListAcceptedSenders", "distributionListId", "")]
        public HttpResponseMessage AddDynamicListAcceptedSenders(int distributionListId, ExchangeRecipientListDto listDet)
        {
            // Despite the method name, the transaction call is an update of the accepted senders
            // and is bound to PUT. Its response is passed through unchanged.
            return _exchangeDynamicDistributionListTransaction.UpdateListAcceptedSenders(distributionListId, listDet);
        }

        /// <summary>
        /// Remove DynamicList Accepted Senders
        /// </summary>
        /// <returns></returns>
        [HttpDelete, Route("{distributionListId:int:min(1)}/accepted-senders"), Audit("ExchangeDynamicDistributionList", "RemoveDynamicListAcceptedSenders", "distributionListId", ""), ValidateModel]
        public HttpResponseMessage RemoveDynamicListAcceptedSenders(int distributionListId, [FromBody] ExchangeRecipientListDto listDet)
        {
            // A null or empty Data collection is rejected with 409 before the transaction is
            // reached. For example, a body with Data set to an empty array fails Any() and returns
            // Conflict.
            if (listDet.Data == null || !listDet.Data.Any())
                return Request.CreateResponse(HttpStatusCode.Conflict);

            // Only a non-empty sender list gets here, and the transaction's response is returned
            // unchanged.
            return _exchangeDynamicDistributionListTransaction.DeleteListAcceptedSenders(distributionListId, listDet);
        }

        /// <summary>
        /// Get DynamicList Rejected Senders
        /// </summary>
        /// <returns></returns>
        [HttpGet, Route("{distributionListId:int:min(1)}/rejected-senders")]
        public HttpResponseMessage GetDynamicListRejectedSenders(int distributionListId)
        {
            // This read carries no ValidateModel, unlike the accepted-senders read; the result
            // still goes out as a 200 body.
            return Request.CreateResponse(HttpStatusCode.OK, _exchangeDynamicDistributionListTransaction.GetListRejectedSenders(distributionListId));
        }

        /// <summary>
        /// Add DynamicList Rejected Senders
        /// </summary>
        /// <returns></returns>
        [HttpPut, ValidateModel, Route("{distributionListId:int:min(1)}/rejected-senders"), Audit("ExchangeDynamicDistributionList", "AddDynamicListRejectedSenders", "distributionListId", "")]
        public HttpResponseMessage AddDynamicListRejectedSenders(int distributionListId, ExchangeRecipientListDto listDet)
        {
            // The rejected-senders update mirrors the accepted-senders one: PUT with a recipient
            // list, and the transaction's response is passed through.
            return _exchangeDynamicDistributionListTransaction.UpdateListRejectedSenders(distributionListId, listDet);
        }

        /// <summary>
        /// Remove DynamicList Rejected Senders
        /// </summary>
        /// <returns></returns>
        [HttpDelete, ValidateModel, Route("{distributionListId:int:min(1)}/rejected-senders"), Audit("ExchangeDynamicDistributionList", "RemoveDynamicListRejectedSenders", "distributionListId", "")]
        public HttpResponseMessage RemoveDynamicListRejectedSenders(int distributionListId, [FromBody] ExchangeRecipientListDto listDet)
        {
            // As with accepted senders, a missing or empty Data collection returns 409 without
            // calling the transaction.
            if (listDet.Data == null || !listDet.Data.Any())
                return Request.CreateResponse(HttpStatusCode.Conflict);

            // The removal response comes entirely from the transaction.
            return _exchangeDynamicDistributionListTransaction.DeleteListRejectedSenders(distributionListId, listDet);
        }

        /// <summary>
        /// Get DynamicList Send on behalf
        /// </summary>
        /// <returns></returns>
        [HttpGet, ValidateModel, Route("{distributionListId:int:min(1)}/send-on-behalf")]
        public HttpResponseMessage GetDynamicListSendOnBehalfUsers(int distributionListId)
        {
            // The users granted send-on-behalf rights are returned as the body with status 200.
            return Request.CreateResponse(HttpStatusCode.OK, _exchangeDynamicDistributionListTransaction.GetListSendOnBehalfUsers(distributionListId));
        }

        /// <summary>
        /// Add DynamicList Send on behalf
        /// </summary>
        /// <returns></returns>
        [HttpPut, ValidateModel, Route("{distributionListId:int:min(1)}/send-on-behalf"), Audit("ExchangeDynamicDistributionList", "AddDynamicListSendOnBehalfUsers", "distributionListId", "")]
        public HttpResponseMessage AddDynamicListSendOnBehalfUsers(int distributionListId, ExchangeRecipientListDto listDet)
        {
            // Grants send-on-behalf to the recipients in the body through the transaction, whose
            // response is returned unchanged.
            return _exchangeDynamicDistributionListTransaction.UpdateListGrantSendOnbehalf(distributionListId, listDet);
        }

        /// <summary>
        /// Remove DynamicList Send on behalf
        /// </summary>
        /// <returns></returns>
        [HttpDelete, ValidateModel, Route("{distributionListId:int:min(1)}/send-on-behalf"), Audit("ExchangeDynamicDistributionList", "RemoveDynamicListSendOnBehalfUsers", "distributionListId", "")]
        public HttpResponseMessage RemoveDynamicListSendOnBehalfUsers(int distributionListId, [FromBody] ExchangeRecipientListDto listDet)
        {
            // An empty or null recipient list returns 409 here, so the transaction never receives
            // an empty removal.
            if (listDet.Data == null || !listDet.Data.Any())
                return Request.CreateResponse(HttpStatusCode.Conflict);

            // Only a non-empty list reaches the removal of send-on-behalf grants.
            return _exchangeDynamicDistributionListTransaction.DeleteListGrantSendOnBehalf(distributionListId, listDet);
        }

        /// <summary>
        /// Add DynamicList Send As Permission
        /// </summary>
        /// <returns></returns>
        [HttpPut, ValidateModel, Route("{distributionListId:int:min(1)}/send-as-permissions"), Audit("ExchangeDynamicDistributionList", "AddListSendAsPermission", "distributionListId", "")]
        public HttpResponseMessage AddDynamicListSendAsPermission(int distributionListId, ExchangeRecipientListDto listDet)
        {
            // Send-as grants are added with PUT on the send-as-permissions path, and the
            // transaction's response is passed through.
            return _exchangeDynamicDistributionListTransaction.UpdateListGrantSendAs(distributionListId, listDet);
        }

        /// <summary>
        /// Remove DynamicList Send As Permission
        /// </summary>
        /// <returns></returns>
        [HttpDelete, Route("{distributionListId:int:min(1)}/send-as-permissions/delete"), Audit("ExchangeDynamicDistributionList", "RemoveListSendAsPermission", "distributionListId", ""), ValidateModel]
        public HttpResponseMessage RemoveDynamicListSendAsPermission(int distributionListId, ExchangeRecipientListDto listDet)
        {
            // Removal uses its own path ending in /delete. The DTO has no FromBody, but Web API
            // binds complex types from the body by default. An empty or null Data collection
            // returns 409 before the transaction is called.
            if (listDet.Data == null || !listDet.Data.Any())
                return Request.CreateResponse(HttpStatusCode.Conflict);

            // The transaction decides the final status for removing send-as grants.
            return _exchangeDynamicDistributionListTransaction.DeleteListGrantSendAs(distributionListId, listDet);
        }

        /// <summary>
        /// Get DynamicList Send As Permission
        /// </summary>
        /// <returns></returns>
        [HttpGet, ValidateModel, Route("{distributionListId:int:min(1)}/send-as-permissions")]
        public HttpResponseMessage GetDynamicListSendAsPermission(int distributionListId)
        {
            // The current send-as grants are returned as the body with status 200.
            return Request.CreateResponse(HttpStatusCode.OK, _exchangeDynamicDistributionListTransaction.GetListGrantSendAs(distributionListId));
        }
    }
}
