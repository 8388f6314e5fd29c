/*
 * Serves the invoice endpoints under the billing/Invoices route prefix, and every action also
 * carries the ValidateRights filter. Each action delegates to the injected invoice transaction and
 * wraps its result with the Request response helpers. Read actions cover invoice details, filtered
 * invoice lists, unbilled items and users, single item details and item tax rules. Write actions
 * create manual invoices, run day-based and manual invoice generation, and cancel or charge back
 * invoice items; those last two also run a tax step chosen by whether the item's tax rule is
 * valid. When a read comes back null, the caller's billing read role decides between a 404 and a
 * 403.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using AutoMapper;
using BRARENEX.Common.Helpers;
using BRARENEX.Common.Logging;
using BRARENEX.Workflow.Apis.Attributes.Filters;
using BRARENEX.Workflow.Apis.Constants;
using BRARENEX.Workflow.Apis.Models;
using BRARENEX.Workflow.Apis.Models.BillingConfig;
using BRARENEX.Workflow.Apis.Models.Common;
using BRARENEX.Workflow.Apis.Models.Invoice;
using BRARENEX.Workflow.Apis.Transactions.Helper.Emails;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;

namespace BRARENEX.Workflow.Apis.Controllers
{
    /// <summary>
    /// Invoice Controller to Manage invoice operations
    /// </summary>
    [RoutePrefix("billing/Invoices")]
    [ValidateRights]
    public class InvoiceController : BaseController
    {
        #region transaction variables

        /// <summary>
        /// Main dependency: every action in this controller calls into it, and it does all invoice
        /// reading, creation, generation, cancellation and chargeback.
        /// </summary>
        private readonly IInvoiceTransaction _invoiceTransaction;

        private readonly IUserPermissionsTransaction _userPermissionsTransaction;

        private readonly IUserTransaction _userTransaction;

        private readonly IBillingReportTransaction _billingReportTransaction;

        private readonly IBillingConfigTransaction _billingConfigTransaction;

        private readonly IEmailHelperTransaction _emailHelperTransaction;

        /// <summary>
        /// Only the cancel and chargeback actions use this, through CheckVaildTaxRule, to choose
        /// which tax follow-up runs on an invoice item.
        /// </summary>
        private readonly ITaxRuleTransaction _taxRuleTransaction;

        #endregion

        #region constructor

        /// <summary>
        /// Constructor to inject Invoice service
        /// </summary>
        /// <param name="invoiceTransaction"></param>
        /// <param name="userPermTransaction"></param>
        /// <param name="userTransaction"></param>
        /// <param name="ibillingReportTransaction"></param>
        /// <param name="emailHelperTransaction"></param>
        /// <param name="billingConfigTransaction"></param>
        /// <param name="taxRuleTransaction"></param>
        public InvoiceController(IInvoiceTransaction invoiceTransaction, IUserPermissionsTransaction userPermTransaction, IUserTransaction userTransaction, IBillingReportTransaction ibillingReportTransaction, IEmailHelperTransaction emailHelperTransaction, IBillingConfigTransaction billingConfigTransaction, ITaxRuleTransaction taxRuleTransaction)
        {
            // The injected dependencies are stored without null checks, so a missing registration
            // only shows up when an action first uses that dependency.
            _invoiceTransaction = invoiceTransaction;
            _userPermissionsTransaction = userPermTransaction;
            _userTransaction = userTransaction;
            _billingReportTransaction = ibillingReportTransaction;
            _emailHelperTransaction = emailHelperTransaction;
            _billingConfigTransaction = billingConfigTransaction;
            _taxRuleTransaction = taxRuleTransaction;
        }

        #endregion

        /// <summary>
        /// Get Invoice items for invoice id
        /// </summary>
        /// <param name="invoiceId"></param>
        /// <returns></returns>
        [Route("{invoiceId:int:min(1)}")]
        [HttpGet]
        [ValidateModel]
        public HttpResponseMessage GetInvoiceDetails(int invoiceId)
        {
            Logger.Info(methodStartingText());
            // Every collection starts out empty rather than null, so TaxItem stays an empty list
            // when the invoice has no tax lines and the response still carries arrays.
            InvoiceDto invoiceDto = new InvoiceDto()
            {
                Invoice = new InvoiceDetailDto(),
                Items = new List<InvoiceItemDetailDto>(),
                TaxDetails = new List<InvoiceTaxDetailsDto>(),
                TaxItem = new List<ItemsTaxs>()
            };
            // The current user's name goes along with the id, and a null result covers both a
            // missing invoice and one the transaction did not return for this user.
            var result = _invoiceTransaction.GetInvoiceDetails(invoiceId, CurrentlyLoggedInUserName);
            if (result != null)
            {
                invoiceDto.Invoice = Mapper.Map<InvoiceDetailDto>(result.Invoices);

                //All tax related items
                invoiceDto.TaxDetails = Mapper.Map<IEnumerable<InvoiceTaxDetailsDto>>(result.TaxDetails);

                // TaxItem is only rebuilt when at least one tax line was mapped; otherwise the
                // empty list seeded above is kept.
                if (invoiceDto.TaxDetails.Count() > 0)
                {
                    //Assign item tax and item wise invoices
                    invoiceDto.TaxItem = invoiceDto.TaxDetails.Select(a => new ItemsTaxs()
                    {
                        InvoiceItemId = a.InvoiceItemId,
                        Name = a.Name,
                        TaxName = a.TaxName,
                        Amount = a.Amount,
                        Currency = invoiceDto.Invoice.CurrencyCode,
                        Rate = a.Rate

                    });
                }


                invoiceDto.Items = Mapper.Map<IEnumerable<InvoiceItemDetailDto>>(result.Items);
                // The current time goes through ConvertingDateTimeToUtc before CreationDate is
                // subtracted from it.
                DateTime time = BRARENEX.Common.DateTimeConverter.ConvertingDateTimeToUtc(DateTime.Now);

                TimeSpan ts = time.Subtract(invoiceDto.Invoice.CreationDate);


                // TimeSpan.Days counts whole days only: an invoice 30 days and 23 hours old gives
                // Days = 30, which is not greater than 30, so cancellation stays as mapped; at 31
                // days it is forced off.
                if (ts.Days > 30)
                {
                    // The flag is only ever cleared here, never set to true, so for newer invoices
                    // the value mapped from the transaction result stands.
                    invoiceDto.Invoice.IsCancellationAllowed = false;
                }



                // The response body has three parts: the invoice DTO, the allowed actions computed
                // from it for the current context, and the tax lines wrapped under
                // invoiceItemsTaxsModel.Data.
                var finalResult = new { invoice = invoiceDto, allowedActions = invoiceDto.Invoice.GetAllowedActions(MyContext), invoiceItemsTaxsModel = new { Data = invoiceDto.TaxItem } };

                // The composed object goes through ResolveAuthorizationAndAllowedData instead of
                // straight into an OK response.
                return ResolveAuthorizationAndAllowedData(finalResult);
            }
            else
            {
                // The role string is Modules.Bil, Permissions.Read and AppSites.View joined with
                // dots. A caller with that role gets 404 and any other caller gets 403, so a
                // caller without read rights cannot tell a missing invoice from a forbidden one.
                return RequestContext.Principal.IsInRole(Modules.Bil + "." + Permissions.Read + "." + AppSites.View)
                    ? Request.ReturnNotFoundResponse(APIMessages.NoInvoiceDetailsFound)
                    : Request.ThrowForbiddenResponse(APIMessages.NoInvoiceDetailsFound);
            }
        }


        /// <summary>
        /// Get invoice lists based on the supplied search criteria
        /// </summary>
        /// <param name="searchDto"></param>
        /// <returns></returns>
        [Route("")]
        [HttpGet]
        [ValidateModel]
        public HttpResponseMessage Invoices([FromUri] InvoiceSearchDto searchDto)
        {
            Logger.Info(methodStartingText());
            // Whatever MyContext the query string bound is replaced with the server-side context
            // before the search runs.
            searchDto.MyContext = MyContext;
            var result = _invoiceTransaction.Invoices(searchDto);
            if (result != null)
            {
                // Result.Data is enumerated without a null check, so a non-null result must carry
                // a non-null Data. Each row gets its AllowedActions computed for the current
                // context.
                foreach (InvoiceDto model in result.Data)
                {
                    model.AllowedActions = model.GetAllowedActions(MyContext);
                }
                return Request.ReturnOkResponse(result);
            }
            else
            {
                // Same role test as in GetInvoiceDetails: callers with the billing read/view role
                // get 404, everyone else gets 403.
                return RequestContext.Principal.IsInRole(Modules.Bil + "." + Permissions.Read + "." + AppSites.View)
                    ? Request.ReturnNotFoundResponse(APIMessages.InvoiceDetailsNotFound)
                    : Request.ThrowForbiddenResponse(APIMessages.InvoiceDetailsNotFound);
            }
        }

        /// <summary>
        /// Create manual invoice
        /// </summary>
        /// <param name="inputInvoiceDto"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("manual")]
        public HttpResponseMessage ManualInvoice(ManualInvoiceDto inputInvoiceDto)
        {
            // Unlike most actions here, this one has neither ValidateModel nor a start log entry,
            // and the input is run through AutoMapper into the same DTO type before creation.
            ManualInvoiceDto mappedInvoice = Mapper.Map<ManualInvoiceDto>(inputInvoiceDto);

            // The created invoice returned here is what the POST response carries back.
            ManualInvoiceDto invoice = _invoiceTransaction.CreateManualInvoice(mappedInvoice);

            List<Items> items = inputInvoiceDto.Items.Select(item => new Items()
            {
                Name = item.TransactionName,
                Description = item.Description,
                Amount = ManualInvoiceController.GetCurrencySymbol() + item.Amount,
                Quantity = item.Quantity.GetValueOrDefault(),
                TotalAmount = item.Amount * item.Quantity.GetValueOrDefault(),
                TaxAmount = item.TotalTax,
                TaxDetails = item.TaxDetails.Select((a) => new ItemsTaxs()
                {
                    Name = a.TaxRuleName,
                    Rate = a.Rate,
                    Amount = a.TaxAmount,
                }).ToList()
            }).ToList();

            var emailmodel = new InvoiceModel()
            {
                InvoiceNumber = invoice.Id,
                InvoiceDate = invoice.CreationDate.ToShortDateString(),
                InvoiceTotalAmount = invoice.InvoiceTotalAmount + invoice.TotalTax,
                TotalTax = invoice.TotalTax,
                BalanceDue = invoice.InvoiceTotalAmount + invoice.TotalTax,
                Currency = ManualInvoiceController.GetCurrencySymbol(),
                DueDate = invoice.CreationDate.ToShortDateString(),
                HealthCareOrgId = MyContext.HcOrgId.Value.ToString(),
                ClinicName = MyContext.HcUserFirstName,
                ClinicAddressLine1 = MyContext.HcUserAddressLine1,
                ClinicAddressLine2 = MyContext.HcUserAddressLine2,
                ClinicCity = MyContext.HcUserCity,
                ClinicAddressState = MyContext.HcUserStateName,
                ClinicCountry = MyContext.HcUserCountryName,
                ClinicEmailId = MyContext.HcUserEmail,
                ClinicMobileno = MyContext.HcUserMobile,
                ClinicZipCode = MyContext.HcUserZipOrPincode,
                ContactPerson = mappedInvoice.FirstName + " " + mappedInvoice.LastName,
                EmailTo = mappedInvoice.Email,

                Items = items.ToList(),


            };

            if (emailmodel.Currency == "No Currency found")
            {
                emailmodel.Currency = "";
            }

            // The response body is the invoice returned by CreateManualInvoice.
            return Request.ReturnPostResponse(invoice);

        }

        /// <summary>
        /// Generate Invoice for Invoice Items
        /// </summary>
        /// <returns></returns>
        [HttpPut]
        [ValidateModel]
        [Route("generatetodayinvoices")]
        public HttpResponseMessage GenerateTodayInvoice(InvoiceSearchDto invoiceSearchDto)
        {
            Logger.Info(methodStartingText());
            // Only ProcessingDate is taken from the bound search DTO; every other search field is
            // ignored for generation.
            return Request.ReturnPutResponse(_invoiceTransaction.GenerateTodayInvoice(invoiceSearchDto.ProcessingDate));
        }

        /// <summary>
        /// Cancel particular invoiceitem id
        /// </summary>
        /// <param name="model">invoice item</param>
        /// <returns></returns>
        [Route("invoiceitem-cancel")]
        [HttpPut]
        [ValidateModel]
        public HttpResponseMessage CancelInvoiceItem(InvoiceItemDto model)
        {
            string reason;
            // Both cancel and chargeback require the role built from Modules.Bil,
            // Permissions.Write and AppSites.InvItm; start logging only happens once that check
            // passes.
            if (RequestContext.Principal.IsInRole(Modules.Bil + "." + Permissions.Write + "." + AppSites.InvItm))
            {
                Logger.Info(methodStartingText());
                // The item is cancelled under the caller's API user id, and a null response means
                // nothing was cancelled, so the tax step is skipped.
                var response=_invoiceTransaction.CancelInvoiceItem(model.Id, CurrentlyLoggedInUserApiId);
                if (response != null)
                {
                    // Tax follow-up: a rule that CheckVaildTaxRule accepts leads to
                    // InvoiceItemTaxCancel, any other leads to InvoiceItemTaxChargeBack. The
                    // results of these calls are not checked.
                    if (_taxRuleTransaction.CheckVaildTaxRule(model.RuleId))
                    {
                        _invoiceTransaction.InvoiceItemTaxCancel(model.Id, CurrentlyLoggedInUserApiId);
                    }
                    else
                    {
                        _invoiceTransaction.InvoiceItemTaxChargeBack(model.Id, CurrentlyLoggedInUserApiId);
                    }
                }
                // The cancel response is returned whether or not it is null, and the tax step has
                // no effect on it.
                return Request.ReturnPutResponse(response);
            }
            else
            {
                // The 403 reason is the Upd prefix, then the vendor type name for HcVendorId (0
                // when that id is null), then the cancel-item suffix. The same text is logged
                // before it is returned.
                reason = BillingModelValidationMessages.PermissionMessages.Upd + GetVendorTypeName(MyContext.HcVendorId.GetValueOrDefault()) + BillingModelValidationMessages.PermissionMessages.CancelInvoiceItem;
                LogForbiddenResponse(reason);
                return Request.ThrowForbiddenResponse(reason);
            }
        }

        /// <summary>
        /// Chargeback particular invoiceitem id
        /// </summary>
        /// <param name="model">invoice item</param>
        /// <returns></returns>
        [Route("invoiceitem-chargeback")]
        [HttpPut]
        [ValidateModel]
        public HttpResponseMessage ChargeBackInvoiceItem(InvoiceItemDto model)
        {
            string reason;
            if (RequestContext.Principal.IsInRole(Modules.Bil + "." + Permissions.Write + "." + AppSites.InvItm))
            {
                Logger.Info(methodStartingText());
                // The chargeback runs under the caller's API user id, and the tax follow-up only
                // runs when this returns non-null.
                var response = _invoiceTransaction.ChargeBackInvoiceItem(model.Id, CurrentlyLoggedInUserApiId);
                if (response != null)
                {
                    // The tax step is chosen the same way as in CancelInvoiceItem: a valid rule
                    // leads to InvoiceItemTaxCancel, otherwise InvoiceItemTaxChargeBack.
                    if (_taxRuleTransaction.CheckVaildTaxRule(model.RuleId))
                    {
                        _invoiceTransaction.InvoiceItemTaxCancel(model.Id, CurrentlyLoggedInUserApiId);
                    }
                    else
                    {
                       _invoiceTransaction.InvoiceItemTaxChargeBack(model.Id, CurrentlyLoggedInUserApiId);
                    }
                }
                return Request.ReturnPutResponse(response);
            }
            else
            {
                // Built like the cancel reason, but ending with the chargeback suffix.
                reason = BillingModelValidationMessages.PermissionMessages.Upd + GetVendorTypeName(MyContext.HcVendorId.GetValueOrDefault()) + BillingModelValidationMessages.PermissionMessages.ChargeBackInvoiceItem;
                LogForbiddenResponse(reason);
                return Request.ThrowForbiddenResponse(reason);
            }
        }

        /// <summary>
        /// Get UnBilled invoice items details
        /// </summary>
        /// <param name="invoiceItemSearchDto"></param>
        /// <returns></returns>
        [Route("unbilledinvoiceItems")]
        [HttpGet]
        [ValidateModel]
        public HttpResponseMessage GetUserUnbilledInvoiceItems([FromUri]InvoiceItemSearchDto invoiceItemSearchDto)
        {
            Logger.Info(methodStartingText());
            // Straight pass-through: the search DTO goes to the transaction and its result is
            // returned as 200, with no not-found branch.
            return Request.ReturnOkResponse(_invoiceTransaction.GetUserUnbilledInvoiceItems(invoiceItemSearchDto));
        }

        /// <summary>
        /// Get invoice details for invoice id
        /// </summary>
        /// <param name="invoiceItemId"></param>
        /// <returns></returns>
        [Route("invoiceitem-details/{invoiceItemId:int:min(1)}")]
        [HttpGet]
        [ValidateModel]
        public HttpResponseMessage GetInvoiceItemDetails([FromUri]int invoiceItemId)
        {
            Logger.Info(methodStartingText());
            // The null check below tests the mapped DTO, not the raw transaction result.
            var result = Mapper.Map<InvoiceItemDetailsDto>(_invoiceTransaction.GetInvoiceItemDetails(invoiceItemId));
            if (result != null)
            {
                // A found item goes through the same authorization helper used for invoice
                // details.
                return ResolveAuthorizationAndAllowedData(result);
            }
            else
            {
                // Same 404-or-403 choice on the billing read/view role as for a missing invoice.
                return RequestContext.Principal.IsInRole(Modules.Bil + "." + Permissions.Read + "." + AppSites.View)
                    ? Request.ReturnNotFoundResponse(APIMessages.NoInvoiceDetailsFound)
                    : Request.ThrowForbiddenResponse(APIMessages.NoInvoiceDetailsFound);
            }
        }

        /// <summary>
        /// Get Invoice Item Tax Rules
        /// </summary>
        /// <param name="invoiceItemSearchDto"></param>
        /// <returns></returns>
        [Route("item-tax-rules")]
        [HttpGet]
        [ValidateModel]
        public HttpResponseMessage GetInvoiceItemTaxRules([FromUri]InvoiceItemTaxDetailDto invoiceItemSearchDto)
        {
            Logger.Info(methodStartingText());
            var listOfValidParameters = AppLogger.GetValidParameters(new { invoiceItemSearchDto.Tax });
            // Tax rules are resolved in two lookups first: the product comes from ProductId and
            // the user's location from ApiUserId.
            var product = _invoiceTransaction.GetProductInfo(invoiceItemSearchDto.ProductId);
            var location = _invoiceTransaction.GetUserLocationInfo(invoiceItemSearchDto.ApiUserId);

            // The product, the location, the process date and the same ApiUserId together decide
            // which tax rules come back, and the list is returned as 200.
            return Request.ReturnOkResponse(_invoiceTransaction.GetInvoiceItemTaxRules(product, location, invoiceItemSearchDto.ProcessDate,invoiceItemSearchDto.ApiUserId));
        }

        /// <summary>
        /// Pass-through lookup of unbilled users for the given search parameters, with no model
        /// validation and no start log entry.
        /// </summary>
        [Route("unbilled-users")]
        [HttpGet]
        public HttpResponseMessage GetUnbilledUser([FromUri] InvoiceItemSearchDto searchParams)
        {
            // The transaction result is returned as 200 even when it is empty or null.
            return Request.ReturnOkResponse(_invoiceTransaction.GetUnbilledUser(searchParams));
        }

        #region Generate Manual Invoice Item

        /// <summary>
        /// Generate Invoice for Invoice Items
        /// </summary>
        /// <returns></returns>
        [HttpPut]
        [Route("generate-manual-invoice-item")]
        public HttpResponseMessage GenerateManualInvoiceItem(ManualInvoiceItemDto invoiceItem)
        {
            Logger.Info(methodStartingText());
          
            // The server-side context overwrites any MyContext sent in the body, so the
            // transaction always sees the caller's own context.
            invoiceItem.MyContext = MyContext;
            // The item DTO, now carrying the context, goes to GenerateManualInvoice, and its
            // result becomes the PUT response.
            return Request.ReturnPutResponse(_invoiceTransaction.GenerateManualInvoice(invoiceItem));
        }

        #endregion
    }
}
