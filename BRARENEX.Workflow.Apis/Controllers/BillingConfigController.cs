/*
 * Exposes HTTP endpoints under the billing prefix for the billing configuration, its billing, tax
 * and gateway switches, currency configuration, tax rules, currencies, recurring durations and
 * item recurring durations. Each action hands its route, query or body input, together with
 * ConditionalApiUserId, LevelCode or OwnerId from the base controller, to one injected transaction
 * object. The outcome is turned into an HttpResponseMessage whose body is built by
 * ApiResponseHandler. Most lookups raise HttpResponseException with 404 on a null result, and
 * several map entities or DTOs to response DTOs through the static AutoMapper Mapper. Writes that
 * return a flag answer 304 or 404 when it is false, while those passing their result to
 * CommonBuilders always answer 200.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using AutoMapper;
using BRARENEX.Common.ErrorHandling;
using BRARENEX.Common.Helpers;
using BRARENEX.Workflow.Apis.Attributes.Filters;
using BRARENEX.Workflow.Apis.Builders;
using BRARENEX.Workflow.Apis.Models.BillingConfig;
using BRARENEX.Workflow.Apis.Models.Invoice;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;
using BRARENEX.Workflow.Data.Entities;

namespace BRARENEX.Workflow.Apis.Controllers
{
    /// <summary>
    /// BillingConfig Controller
    /// </summary>
    [RoutePrefix("billing")]
    [ValidateRights]
    public class BillingConfigController : BaseController
    {
        #region Private Variables
        /// <summary>
        /// Each transaction dependency is assigned once in the constructor and only read
        /// afterwards. The class declares no other fields, so per-request values reach the actions
        /// only through parameters and the base class properties.
        /// </summary>
        private readonly IUserPermissionsTransaction _userPermissionsTransaction;
        private readonly IUserTransaction _userTransaction;
        private readonly ITaxRuleTransaction _taxRuleTransaction;
        private readonly IBillingConfigTransaction _billingConfigTransaction;
        private readonly ICurrencyTransaction _currencyTransaction;
        private readonly IRecurringDurationsTransaction _recurringDurationsTransaction;
        private readonly IItemRecurringDurationsTransaction _itemRecurringDurationsTransaction;
        private readonly IInvoiceTransaction _invoiceTransaction;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="billingConfigTransaction"></param>
        /// <param name="taxRuleTransaction"></param>
        /// <param name="currencyTransaction"></param>
        /// <param name="userTransaction"></param>
        /// <param name="userPermissionsTransaction"></param>
        /// <param name="recurringDurationsTransaction"></param>
        /// <param name="itemRecurringDurationsTransaction"></param>
        /// <param name="invoiceTransaction"></param>
        public BillingConfigController(IBillingConfigTransaction billingConfigTransaction, ITaxRuleTransaction taxRuleTransaction,
            ICurrencyTransaction currencyTransaction, IUserTransaction userTransaction, IUserPermissionsTransaction userPermissionsTransaction,
            IRecurringDurationsTransaction recurringDurationsTransaction, IItemRecurringDurationsTransaction itemRecurringDurationsTransaction,
            IInvoiceTransaction invoiceTransaction)
        {
            // The assignments only store the injected instances and no argument is checked here. A
            // null dependency therefore shows up only when an action calls a member on it and gets
            // a NullReferenceException.
            _billingConfigTransaction = billingConfigTransaction;
            _userTransaction = userTransaction;
            _userPermissionsTransaction = userPermissionsTransaction;
            _taxRuleTransaction = taxRuleTransaction;
            _currencyTransaction = currencyTransaction;
            _recurringDurationsTransaction = recurringDurationsTransaction;
            _itemRecurringDurationsTransaction = itemRecurringDurationsTransaction;
            _invoiceTransaction = invoiceTransaction;
        }
        #region Billing Configuration

        /// <summary>
        /// Adds or Updates the billing configuration
        /// </summary>
        /// <param name="input">BillingConfigDto Object</param>
        /// <returns></returns>
        /// <exception cref="HttpResponseException"></exception>
        [HttpPost]
        [Route("billing-config")]
        [ValidateModel]
        [Audit("billingConfig", "AddOrUpdateBillingConfig", "", "")]
        public HttpResponseMessage AddOrUpdateBillingConfig(BillingConfigDto input)
        {
            // The transaction receives the body together with ConditionalApiUserId and LevelCode.
            // Whether the call adds or updates is decided inside it, and this action only reacts
            // to the returned flag.
            var result = _billingConfigTransaction.AddOrUpdateBillingConfig(input, ConditionalApiUserId, LevelCode);

            // A true result produces 200 with a "Billing Configuration" message. Its action text
            // comes from ActionEnumHelper for a Crud action of type Modified, so the same text is
            // sent whether a record was added or updated.
            if (result)
            {
                return ControllerContext.Request.CreateResponse(HttpStatusCode.OK,
                    ApiResponseHandler.SuccessResponseNoData("Billing Configuration",
                        ActionEnumHelper.GetDescription(Actions.Crud, ConditionalTypes.Modified)));
            }
            // A false result becomes 304 Not Modified. It is raised as HttpResponseException, so
            // the Web API pipeline writes the status without a success body.
            if (result == false)
            {
                throw new HttpResponseException(HttpStatusCode.NotModified);
            }
            throw new HttpResponseException(HttpStatusCode.BadRequest);
        }

        /// <summary>
        /// Updates the billing configuration
        /// </summary>
        /// <param name="billingconfigId"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        [Route("billing-config/{billingconfigId:int:min(1)}")]
        [HttpPut]
        [ValidateModel]
        [Audit("billingConfig", "UpdateBillingConfig", "input.BillingConfigId", "")]
        public HttpResponseMessage UpdateBillingConfig(int billingconfigId, BillingConfigDto input)
        {
            // The route id must be 1 or more for the route to match, so a request for 0 never
            // reaches this action. The id and the body are passed side by side, and this action
            // does not compare them.
            var result = _billingConfigTransaction.UpdateBillingConfig(input, billingconfigId, ConditionalApiUserId,
                LevelCode);
            if (result)
            {
                return ControllerContext.Request.CreateResponse(HttpStatusCode.OK,
                    ApiResponseHandler.SuccessResponseNoData("BillingConfig",
                        ActionEnumHelper.GetDescription(Actions.Crud, ConditionalTypes.Modified)));
            }
            // Every false result from the transaction is reported as 304. This action raises no
            // 404 itself.
            throw new HttpResponseException(HttpStatusCode.NotModified);
        }

        /// <summary>
        /// Gets the billing configuration
        /// </summary>
        /// <returns></returns>
        /// <exception cref="HttpResponseException"></exception>
        [Route("billing-config", Name = "GetBillignConfig")]
        [HttpGet]
        [AllowDefaulter]
        public HttpResponseMessage GetBillignConfig(bool ownerBilling = false)
        {
            // ownerBilling is bound from the query string and defaults to false when omitted. The
            // middle argument is fixed to false for this endpoint, so the caller cannot change it.
            var resultData = _billingConfigTransaction.GetBillingConfig(ownerBilling, false, ConditionalApiUserId);
            // A null result becomes 404 before mapping, so Mapper never receives null here.
            if (resultData == null)
                throw new HttpResponseException(HttpStatusCode.NotFound);
            // The BillingConfig entity is mapped to BillingConfigDto, so the response carries the
            // DTO shape rather than the data entity.
            var response = Mapper.Map<BillingConfig, BillingConfigDto>(resultData);
            return ControllerContext.Request.CreateResponse(HttpStatusCode.OK,
                ApiResponseHandler.SuccessResponse(response, "Billing Config"));
        }

        /// <summary>
        /// Gets the user billing settings
        /// </summary>
        /// <returns>UserBillingSettingsDto</returns>
        /// <exception cref="HttpResponseException"></exception>
        [Route("billing-settings/{userId:int:min(1)}")]
        [HttpGet]
        [ValidateModel]
        [AllowDefaulter]
        public HttpResponseMessage GetUserBillingSettings(int userId)
        {
            // Only the id from the path is passed to the transaction. GetBillignConfig, by
            // contrast, also passes ConditionalApiUserId.
            var resultData = _billingConfigTransaction.GetUserBillingSettings(userId);
            if (resultData == null) throw new HttpResponseException(HttpStatusCode.NotFound);
            // Source and target types are both UserBillingSettingsDto, so the mapping keeps the
            // type the transaction already returns.
            var response = Mapper.Map<UserBillingSettingsDto, UserBillingSettingsDto>(resultData);
            return ControllerContext.Request.CreateResponse(HttpStatusCode.OK,
                ApiResponseHandler.SuccessResponse(response, "User Billing Config"));
        }

        /// <summary>
        /// Set the billing status
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateModel]
        [Route("billing-config/billing-status/{status}")]
        [Audit("billingConfig", "SetBillingStatus", "", "status")]
        public HttpResponseMessage SetBillingStatus(string status)
        {
            bool enabled;
            // Matching is case-insensitive through ToLower, so "enabled" or "ENABLED" sets true.
            // Every other value, such as "disabled", "on" or a misspelling, sets false rather than
            // being rejected.
            if (status.ToLower() == "enabled")
                enabled = true;
            else
                enabled = false;

            // Only the flag and LevelCode reach the transaction; no user id is passed for this
            // switch.
            var result = _billingConfigTransaction.SetBillingAction(enabled, LevelCode);
            if (result)
            {
                return ControllerContext.Request.CreateResponse(HttpStatusCode.OK,
                    ApiResponseHandler.SuccessResponseNoData("Billing Status",
                        ActionEnumHelper.GetDescription(Actions.Crud, ConditionalTypes.Modified)));
            }
            // A false result gives 304 Not Modified, while a true one returns the "Billing Status"
            // success message.
            throw new HttpResponseException(HttpStatusCode.NotModified);
        }

        /// <summary>
        /// Set the tax status
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        /// <exception cref="HttpResponseException"></exception>
        [Route("billing-config/tax-status/{status}")]
        [Audit("billingConfig", "SetTaxStatus", "", "status")]
        [HttpPost]
        [ValidateModel]
        public HttpResponseMessage SetTaxStatus(string status)
        {
            bool enabled;
            // Parsing matches SetBillingStatus: only "enabled" in any letter case turns tax on,
            // and any other text turns it off.
            if (status.ToLower() == "enabled")
                enabled = true;
            else
                enabled = false;

            // The tax switch goes through SetTaxAction with LevelCode only. Its responses match
            // the billing and gateway switches: 200 on true and 304 on false.
            var result = _billingConfigTransaction.SetTaxAction(enabled, LevelCode);
            if (result)
            {
                return ControllerContext.Request.CreateResponse(HttpStatusCode.OK,
                    ApiResponseHandler.SuccessResponseNoData("Tax Status",
                        ActionEnumHelper.GetDescription(Actions.Crud, ConditionalTypes.Modified)));
            }
            throw new HttpResponseException(HttpStatusCode.NotModified);
        }

        /// <summary>
        /// Sets the billing Gateways status
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("billing-config/gateway-status/{status}")]
        [ValidateModel]
        [Audit("billingConfig", "SetGatewaysStatus", "", "status")]
        public HttpResponseMessage SetGatewaysStatus(string status)
        {
            bool enabled;
            // Parsing matches the other two switches, so "Enabled" yields true and "off" yields
            // false.
            if (status.ToLower() == "enabled")
                enabled = true;
            else
                enabled = false;

            // Gateways are switched through SetGatewaysAction with LevelCode and no user id. A
            // false result ends in 304 below.
            var result = _billingConfigTransaction.SetGatewaysAction(enabled, LevelCode);
            if (result)
            {
                return ControllerContext.Request.CreateResponse(HttpStatusCode.OK,
                    ApiResponseHandler.SuccessResponseNoData("Gateway Status",
                        ActionEnumHelper.GetDescription(Actions.Crud, ConditionalTypes.Modified)));
            }
            throw new HttpResponseException(HttpStatusCode.NotModified);
        }

        /// <summary>
        /// Gets the CurrencyConfigDto object
        /// </summary>
        /// <returns></returns>
        [ValidateModel]
        [AllowDefaulter]
        [HttpGet]
        [Route("billing-config/currency-config")]
        public HttpResponseMessage GetCurrencyConfig()
        {
            // The result is sent with 200 without a null check, unlike GetBillignConfig. It is not
            // passed through Mapper, so the client receives whatever shape the transaction
            // returns.
            var resultData = _billingConfigTransaction.GetCurrencyConfig(ConditionalApiUserId);
            return ControllerContext.Request.CreateResponse(HttpStatusCode.OK,
                ApiResponseHandler.SuccessResponse(resultData, "Currency Config"));
        }

        /// <summary>
        /// Updates the currency configuration
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [Audit("billingConfig", "UpdateCurrencyConfig", "", "")]
        [HttpPost]
        [Route("billing-config/currency-config")]
        [ValidateModel]
        public HttpResponseMessage UpdateCurrencyConfig(CurrencyConfigDto input)
        {
            // The result is not checked for success here, so the response is always 200.
            // CommonBuilders.GetConditionalApiResponseText only uses it to build the message text
            // for a Modified action.
            var result = _billingConfigTransaction.UpdateCurrencyConfig(input, LevelCode);
            return ControllerContext.Request.CreateResponse(HttpStatusCode.OK,
                ApiResponseHandler.SuccessResponseNoData("Currency Configuration Id", CommonBuilders.GetConditionalApiResponseText(ConditionalTypes.Modified, result)));
        }

        #endregion

        #region Tax Rules
        /// <summary>
        /// Adds the Tax rule.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [Audit("TaxRules", "AddTaxRule", "", "input.TaxRuleName")]
        [Route("tax-rules")]
        [HttpPost]
        [ValidateModel]
        public HttpResponseMessage AddTaxRule(TaxRuleDto input)
        {
            // The result feeds the message text for an Added action. Like the other
            // CommonBuilders-based writes, this action produces no status other than 200.
            var result = _taxRuleTransaction.AddTaxRule(input, ConditionalApiUserId, LevelCode);
            return ControllerContext.Request.CreateResponse(HttpStatusCode.OK,
                   ApiResponseHandler.SuccessResponseNoData("Tax Rule Id",
                          CommonBuilders.GetConditionalApiResponseText(ConditionalTypes.Added, result)));
        }

        /// <summary>
        /// Updates the tax rule.
        /// </summary>
        /// <param name="taxRuleId"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        [Route("tax-rules/{taxRuleId:int:min(1)}")]
        [ValidateModel]
        [HttpPut]
        [Audit("TaxRules", "UpdateTaxRule", "TaxRuleId", "input.TaxRuleName")]
        public HttpResponseMessage UpdateTaxRule(int taxRuleId, TaxRuleDto input)
        {
            // The route id and the body go to the transaction together with LevelCode. Unlike
            // AddTaxRule, no user id is passed.
            var result = _taxRuleTransaction.UpdateTaxRule(input, taxRuleId, LevelCode);
            return ControllerContext.Request.CreateResponse(HttpStatusCode.OK,
                  ApiResponseHandler.SuccessResponseNoData("Tax Rule Id",
                           CommonBuilders.GetConditionalApiResponseText(ConditionalTypes.Modified, result)));
        }

        /// <summary>
        /// Gets the tax rule details.
        /// </summary>
        /// <param name="taxRuleId"></param>
        /// <returns></returns>
        /// <exception cref="HttpResponseException"></exception>
        [Route("tax-rules/{taxRuleId:int:min(1)}", Name = "GetTaxRuleDetails")]
        [HttpGet]
        public HttpResponseMessage GetTaxRuleDetails(int taxRuleId)
        {
            // The transaction returns a TaxRuleDto, which is then reshaped into TaxRuleDetailsDto.
            // A null result stops at 404 before the mapping.
            var result = _taxRuleTransaction.GetTaxRuleDetails(taxRuleId);
            if (result == null) throw new HttpResponseException(HttpStatusCode.NotFound);
            var taxRule = Mapper.Map<TaxRuleDto, TaxRuleDetailsDto>(result);
            return ControllerContext.Request.CreateResponse(HttpStatusCode.OK, ApiResponseHandler.SuccessResponse(taxRule, "Tax Rule Details"));
        }

        /// <summary>
        /// Gets the tax rules.
        /// </summary>
        /// <param name="ownerTaxRules"></param>
        /// <returns></returns>
        /// <exception cref="HttpResponseException"></exception>
        [HttpGet]
        [Route("tax-rules")]
        [ValidateModel]
        [AllowDefaulter]
        public HttpResponseMessage GetAllTaxRules(bool ownerTaxRules = false)
        {

            // ownerTaxRules defaults to false when absent from the query string and is passed with
            // ConditionalApiUserId, mirroring ownerBilling in GetBillignConfig.
            var result = _taxRuleTransaction.GetAllTaxRules(ownerTaxRules, ConditionalApiUserId);

            // Only a null result gives 404. Any non-null result is returned as is, with no
            // mapping, under the "Tax Rules" label.
            if (result == null) throw new HttpResponseException(HttpStatusCode.NotFound);
            return ControllerContext.Request.CreateResponse(HttpStatusCode.OK, ApiResponseHandler.SuccessResponse(result, "Tax Rules"));
        }

        /// <summary>
        /// Deletes the Tax Rule
        /// </summary>
        /// <param name="taxRuleId"></param>
        /// <returns></returns>
        /// <exception cref="HttpResponseException"></exception>
        [Audit("TaxRules", "DeleteTaxRule", "taxRuleId", "")]
        [Route("tax-rules/{taxRuleId:int:min(1)}")]
        [HttpDelete]
        public HttpResponseMessage DeleteTaxRule(int taxRuleId)
        {
            // Delete receives only the id. A false result is reported as 404 Not Found rather than
            // 304 as in the update actions, and true yields the Delete description from
            // ActionEnumHelper with a null type argument.
            var result = _taxRuleTransaction.DeleteTaxRule(taxRuleId);
            if (result)
            {
                return ControllerContext.Request.CreateResponse(HttpStatusCode.OK,
                    ApiResponseHandler.SuccessResponseNoData("Delete Tax Rule",
                        ActionEnumHelper.GetDescription(Actions.Delete, null)));
            }
            throw new HttpResponseException(HttpStatusCode.NotFound);
        }

        #endregion
        #region Currency
        /// <summary>
        /// Gets the currency details.
        /// </summary>
        /// <param name="currencyId"></param>
        /// <returns></returns>
        /// <exception cref="HttpResponseException"></exception>
        [Route("currencies/{currencyId:int:min(1)}", Name = "GetCurrencyDetails")]
        [HttpGet]
        [AllowDefaulter]
        public HttpResponseMessage GetCurrencyDetails(int currencyId)
        {
            // Ids below 1 never reach this action because of the route constraint. For a matching
            // id, a null result becomes 404 and an entity is mapped from Currency to CurrencyDto.
            var result = _currencyTransaction.GetCurrencyDetails(currencyId);
            if (result == null) throw new HttpResponseException(HttpStatusCode.NotFound);
            var currency = Mapper.Map<Currency, CurrencyDto>(result);
            return ControllerContext.Request.CreateResponse(HttpStatusCode.OK, ApiResponseHandler.SuccessResponse(currency, "Currency Details"));
        }

        /// <summary>
        /// Gets the currencies.
        /// </summary>
        /// <param name="searchDto"></param>
        /// <returns></returns>
        /// <exception cref="HttpResponseException"></exception>
        [Route("currencies")]
        [HttpGet]
        [AllowDefaulter]
        public HttpResponseMessage GetCurrencies([FromUri] CurrencySearchDto searchDto)
        {
            // searchDto is bound from the query string by [FromUri] and passed with
            // ConditionalApiUserId. A null result gives 404; any other result is returned without
            // mapping.
            var result = _currencyTransaction.GetCurrencies(ConditionalApiUserId, searchDto);
            if (result == null) throw new HttpResponseException(HttpStatusCode.NotFound);
            return ControllerContext.Request.CreateResponse(HttpStatusCode.OK, ApiResponseHandler.SuccessResponse(result, "Currencies"));
        }

        /// <summary>
        /// Updates the currency.
        /// </summary>
        /// <param name="currencyId"></param>
        /// <param name="currencyDto"></param>
        /// <returns></returns>
        [Route("currencies/{currencyId:int:min(1)}")]
        [HttpPut]
        public HttpResponseMessage UpdateCurrency(int currencyId, CurrencyDto currencyDto)
        {
            // The result only selects the Modified message text, so this action answers 200 in
            // every case that reaches the return.
            var result = _currencyTransaction.UpdateCurrency(currencyDto, currencyId, LevelCode);
            return ControllerContext.Request.CreateResponse(HttpStatusCode.OK,
                   ApiResponseHandler.SuccessResponseNoData("Currency Id", CommonBuilders.GetConditionalApiResponseText(ConditionalTypes.Modified, result)));
        }
        #endregion

        #region Recurring Durations
        /// <summary>
        /// Gets the recurring durations of a recurring type.
        /// </summary>
        /// <param name="recurringType"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("recurring-durations/{recurringType}")]
        public HttpResponseMessage GetRecurringDurationList(string recurringType)
        {
            // recurringType is an unconstrained route string passed straight to the transaction
            // with ConditionalApiUserId. The returned list is wrapped under "Durations" with 200
            // and no null check.
            return ControllerContext.Request.CreateResponse(HttpStatusCode.OK,
                ApiResponseHandler.SuccessResponse(
                    _recurringDurationsTransaction.GetRecurringDurationList(recurringType, ConditionalApiUserId), "Durations"));
        }

        /// <summary>
        /// Adds the recurring.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [Audit("RecurringDurations", "AddRecurring", "", "input.DisplayName")]
        [Route("recurring-durations")]
        [HttpPost]
        [ValidateModel]
        public HttpResponseMessage AddRecurring(RecurringDurationDto input)
        {
            // Only the body and LevelCode are passed. The result shapes the Added message, and the
            // response is always 200.
            var result = _recurringDurationsTransaction.AddRecurring(input, LevelCode);
            return ControllerContext.Request.CreateResponse(HttpStatusCode.OK,
                   ApiResponseHandler.SuccessResponseNoData("RecurringDuration Id",
                          CommonBuilders.GetConditionalApiResponseText(ConditionalTypes.Added, result)));
        }

        /// <summary>
        /// Updates the recurring.
        /// </summary>
        /// <param name="recurringDurationId"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        [Audit("RecurringDurations", "UpdateRecurring", "RecurringDurationId", "input.DisplayName")]
        [Route("recurring-durations/{recurringDurationId:int:min(1)}")]
        [ValidateModel]
        [HttpPut]
        public HttpResponseMessage UpdateRecurring(int recurringDurationId, RecurringDurationDto input)
        {
            // The route id and the body are passed separately along with LevelCode. The outcome
            // only changes the message text, not the 200 status.
            var result = _recurringDurationsTransaction.UpdateRecurring(input, recurringDurationId, LevelCode);
            return ControllerContext.Request.CreateResponse(HttpStatusCode.OK,
                  ApiResponseHandler.SuccessResponseNoData("RecurringDuration Id",
                           CommonBuilders.GetConditionalApiResponseText(ConditionalTypes.Modified, result)));
        }

        /// <summary>
        /// Gets the recurring duration details.
        /// </summary>
        /// <param name="recurringDurationId"></param>
        /// <returns></returns>
        /// <exception cref="HttpResponseException"></exception>
        [Route("recurring-durations/{recurringDurationId:int:min(1)}", Name = "GetRecurringDurationDetails")]
        [HttpGet]
        public HttpResponseMessage GetRecurringDurationDetails(int recurringDurationId)
        {
            // Unlike GetTaxRuleDetails, this lookup also passes ConditionalApiUserId. A null
            // result becomes 404; otherwise the RecurringDuration entity is mapped to
            // RecurringDurationDto.
            var result = _recurringDurationsTransaction.GetRecurringDurationDetails(recurringDurationId, ConditionalApiUserId);
            if (result == null) throw new HttpResponseException(HttpStatusCode.NotFound);
            var recurringDuration = Mapper.Map<RecurringDuration, RecurringDurationDto>(result);
            return ControllerContext.Request.CreateResponse(HttpStatusCode.OK, ApiResponseHandler.SuccessResponse(recurringDuration, "Recurring Duration Details"));
        }

        /// <summary>
        /// Deletes the Recurring
        /// </summary>
        /// <param name="recurringDurationId"></param>
        /// <returns></returns>
        /// <exception cref="HttpResponseException"></exception>
        [Audit("RecurringDurations", "DeleteRecurring", "recurringDurationId", "")]
        [Route("recurring-durations/{recurringDurationId:int:min(1)}")]
        [HttpDelete]
        public HttpResponseMessage DeleteRecurring(int recurringDurationId)
        {
            // The delete passes ConditionalApiUserId as well as the id, which DeleteTaxRule does
            // not. A false result becomes 404, and true gives the Delete description.
            var result = _recurringDurationsTransaction.DeleteRecurring(recurringDurationId, ConditionalApiUserId);
            if (result)
            {
                return ControllerContext.Request.CreateResponse(HttpStatusCode.OK,
                    ApiResponseHandler.SuccessResponseNoData("Delete Recurring",
                        ActionEnumHelper.GetDescription(Actions.Delete, null)));
            }
            throw new HttpResponseException(HttpStatusCode.NotFound);
        }
        #endregion

        #region ItemRecurring Durations

        /// <summary>
        /// Gets the item recurring durations.
        /// </summary>
        /// <param name="sourceItemId"></param>
        /// <param name="sourceItemType"></param>
        /// <returns></returns>
        [AllowDefaulter]
        [Route("item-recurring-durations/{sourceItemId:int:min(1)}/type-name/{sourceItemType}")]
        [HttpGet]
        public HttpResponseMessage GetItemRecurringDurations(int sourceItemId, string sourceItemType)
        {
            // The item id must be at least 1 for the route to match, while sourceItemType can be
            // any path segment. Both go to the transaction with OwnerId and ConditionalApiUserId,
            // and the result is returned with 200 and no null check.
            return ControllerContext.Request.CreateResponse(HttpStatusCode.OK,
                ApiResponseHandler.SuccessResponse(
                    _itemRecurringDurationsTransaction.GetItemRecurringDurations(sourceItemId, sourceItemType, OwnerId, ConditionalApiUserId), "Recurring Durations"));
        }
        #endregion
    }
}
