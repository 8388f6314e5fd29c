/*
 * Declares the billing services: billing, tax and currency configuration, tax rules, currencies,
 * recurring durations, invoices and payments. Most writes carry an int levelCode and most reads a
 * nullable conditionalApiUserId. The simple writes answer only with a bool.
 */
using System;
using System.Collections.Generic;
using BRARENEX.Workflow.Apis.Models.BillingConfig;
using BRARENEX.Workflow.Apis.Models.Gateway;
using BRARENEX.Workflow.Apis.Models.Invoice;
using BRARENEX.Workflow.Apis.Models.Payments;
using BRARENEX.Workflow.Apis.Models.User;
using BRARENEX.Workflow.Data.Entities;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    public interface IBillingConfigTransaction
    {
        /// <summary>
        /// AddOrUpdate takes the config alone, while UpdateBillingConfig also names the row by
        /// billingConfigId.
        /// </summary>
        bool AddOrUpdateBillingConfig(BillingConfigDto input, int? conditionalApiUserId, int levelCode);
        bool UpdateBillingConfig(BillingConfigDto input, int billingConfigId, int? conditionalApiUserId, int levelCode);
        /// <summary>
        /// Returns the data entity BillingConfig rather than a DTO, and takes ownerBilling and
        /// orGlobal as two separate flags.
        /// </summary>
        BillingConfig GetBillingConfig(bool ownerBilling, bool orGlobal, int? conditionalApiUserId);
        UserBillingSettingsDto GetUserBillingSettings(int userId);
        /// <summary>
        /// The three Set*Action calls share one shape: an on or off flag and a levelCode.
        /// </summary>
        bool SetBillingAction(bool enabled, int levelCode);
        bool SetTaxAction(bool enabled, int levelCode);
        bool SetGatewaysAction(bool enabled, int levelCode);
        CurrencyConfigDto GetCurrencyConfig(int? conditionalApiUserId);
        bool UpdateCurrencyConfig(CurrencyConfigDto input, int levelCode);
    }

    public interface ITaxRuleTransaction
    {
        bool AddTaxRule(TaxRuleDto input, int? conditionalApiUserId, int levelCode);
        /// <summary>
        /// Unlike AddTaxRule, the update takes no conditionalApiUserId.
        /// </summary>
        bool UpdateTaxRule(TaxRuleDto input, int taxRuleId, int levelCode);
        TaxRuleDto GetTaxRuleDetails(int taxRuleId);
        List<TaxRuleDto> GetAllTaxRules(bool ownerTaxRules, int? conditionalApiUserId);
        bool DeleteTaxRule(int taxRuleId);
        bool CheckVaildTaxRule(int ruleId);
    }

    public interface ICurrencyTransaction
    {
        /// <summary>
        /// Currency reads return the Currency entity, while the update takes a CurrencyDto together
        /// with the row's id.
        /// </summary>
        Currency GetCurrencyDetails(int currencyId);
        List<Currency> GetCurrencies(int? conditionalApiUserId, CurrencySearchDto searchDto);
        bool UpdateCurrency(CurrencyDto currencyDto, int currencyId, int levelCode);
    }

    public interface IRecurringDurationsTransaction
    {
        /// <summary>
        /// Durations are listed by recurringType, and the list and detail calls return
        /// RecurringDuration entities.
        /// </summary>
        List<RecurringDuration> GetRecurringDurationList(string recurringType, int? conditionalApiUserId);
        bool AddRecurring(RecurringDurationDto input, int levelCode);
        bool UpdateRecurring(RecurringDurationDto input, int recurringDurationId, int levelCode);
        RecurringDuration GetRecurringDurationDetails(int recurringDurationId, int? conditionalApiUserId);
        bool DeleteRecurring(int recurringDurationId, int? conditionalApiUserId);
    }

    public interface IItemRecurringDurationsTransaction
    {
        /// <summary>
        /// Returns the durations attached to one item, named by its id and its type string, under
        /// an owner.
        /// </summary>
        List<ItemRecurringDuration> GetItemRecurringDurations(int sourceItemId, string sourceItemType, int ownerId, int? conditionalApiUserId);
    }

    public interface IInvoiceTransaction
    {
        InvoiceDetailsModel GetInvoiceDetails(int invoiceId, string userName);
        InvoiceListDto Invoices(InvoiceSearchDto searchDto);
        ManualInvoiceDto CreateManualInvoice(ManualInvoiceDto invoice);
        List<InvoiceDetailDto> GenerateTodayInvoice(DateTime processingDate);
        /// <summary>
        /// Cancel and charge-back exist both for an item and, through the two void calls below, for
        /// an item's tax. Each takes the acting user's id.
        /// </summary>
        InvoiceItemDetailDto CancelInvoiceItem(int id, int apiUserId);
        InvoiceItemDetailDto ChargeBackInvoiceItem(int id, int apiUserId);
        void InvoiceItemTaxCancel(int id, int apiUserId);
        void InvoiceItemTaxChargeBack(int id, int apiUserId);
        List<InvoiceItemDetailDto> GetUserUnbilledInvoiceItems(InvoiceItemSearchDto searchDto);
        InvoiceItemDetailDto GetInvoiceItemDetails(int invoiceItemId);
        /// <summary>
        /// GetProductInfo, GetUserLocationInfo and GetInvoiceItemTaxRules chain by type. The first
        /// two produce the int? product and the UserDto location that the rule lookup takes along
        /// with the processing date.
        /// </summary>
        int? GetProductInfo(int? productId);
        UserDto GetUserLocationInfo(int apiUserId);
        List<TaxRuleDto> GetInvoiceItemTaxRules(int? productId, UserDto location, DateTime processDate, int apiUserId);
        List<UserDto> GetUnbilledUser(InvoiceItemSearchDto searchParams);
        InvoiceItemDetailDto GenerateManualInvoice(ManualInvoiceItemDto invoiceItem);
        bool InDefault(int apiUserId);
    }

    public interface IPaymentTransaction
    {
        /// <summary>
        /// Payment and PaymentResponse both give a GatewayTransactionDto, the type
        /// GetAllGatewayTransactions lists. RegisterPayment gives a PaymentDto, the type
        /// GetAllPayments lists.
        /// </summary>
        GatewayTransactionDto Payment(PaymentDto paymentDto, int? conditionalApiUserId);
        GatewayTransactionDto PaymentResponse(PaymentResponseDto paymentResponseDto);
        List<PaymentDto> GetAllPayments(PaymentsSearchDto searchDto, int? conditionalApiUserId);
        PaymentDto GetPaymentDetails(int paymentId, int? conditionalApiUserId);
        PaymentDto RegisterPayment(RegisterPaymentsDto registerPaymentDto, int? conditionalApiUserId);
        List<GatewayTransactionDto> GetAllGatewayTransactions(GatewayTransactionsSearchDto searchDto, int? conditionalApiUserId);
    }

    /// <summary>
    /// Billing reports; the billing controllers take it, none calls it.
    /// </summary>
    public interface IBillingReportTransaction
    {
    }
}
