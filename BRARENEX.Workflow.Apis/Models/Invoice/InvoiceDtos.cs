/*
 * Invoice, invoice item and tax line records, their search and manual-entry requests, and the
 * AutoMapper maps between them. An invoice works out its balance and the actions the caller may
 * take. Those actions follow from its status, its cancellation flag and the caller's context,
 * where a null ConditionalApiUserId grants cancel and charge-back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using AutoMapper;
using BRARENEX.Workflow.Apis.Models.Common;
using BRARENEX.Workflow.Apis.Transactions.Helper.Emails;
using Newtonsoft.Json;

namespace BRARENEX.Workflow.Apis.Models.Invoice
{
    /// <summary>
    /// An invoice (the stored record).
    /// </summary>
    public class InvoiceDetailDto
    {
        /// <summary>
        /// Status is compared with these exact strings, so any other text, including a different
        /// case, counts as neither.
        /// </summary>
        public const string Unpaid = "Unpaid", Paid = "Paid";

        public int Id { get; set; }
        public int ApiUserId { get; set; }
        public string CurrencyCode { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime DueDate { get; set; }
        public decimal InvoiceTotalAmount { get; set; }
        public decimal TotalTax { get; set; }
        public decimal AmountPaid { get; set; }
        public string Status { get; set; }
        public bool IsCancellationAllowed { get; set; } = true;

        public decimal BalanceDue
        {
            // Tax is added on top of the total: 100 + 20 tax - 50 paid gives 70.
            get { return InvoiceTotalAmount + TotalTax - AmountPaid; }
        }

        public List<string> GetAllowedActions(MyContext context)
        {
            // View is always offered and Pay only for an Unpaid invoice. Cancel and ChargeBack
            // need cancellation allowed and a context with no id filter. An unpaid invoice seen by
            // an administrator gives View, Pay, Cancel, ChargeBack; a paid one seen by a customer
            // gives only View.
            var actions = new List<string> { "View" };
            if (Status == Unpaid)
            {
                actions.Add("Pay");
            }
            // context is read only when IsCancellationAllowed is true, so a null context fails
            // only then.
            if (IsCancellationAllowed && context.ConditionalApiUserId == null)
            {
                actions.Add("Cancel");
                actions.Add("ChargeBack");
            }
            return actions;
        }
    }

    /// <summary>
    /// An invoice item (the stored record), billed when InvoiceId is set, with its tax lines.
    /// </summary>
    public class InvoiceItemDetailDto
    {
        public const string Active = "Active", Cancelled = "Cancelled", ChargedBack = "ChargedBack";

        public int Id { get; set; }
        public int? InvoiceId { get; set; }
        public int ApiUserId { get; set; }
        public int? ProductId { get; set; }
        public string TransactionName { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Both ends are inclusive: 0.01 passes, 0 fails.
        /// </summary>
        [Range(0.01, 1000000)]
        public decimal Amount { get; set; }
        /// <summary>
        /// RangeAttribute passes a null value, so Quantity may be left out; when given it must be 1
        /// to 10000.
        /// </summary>
        [Range(1, 10000)]
        public int? Quantity { get; set; }
        public decimal TotalTax { get; set; }
        public string Status { get; set; }
        public DateTime CreationDate { get; set; }
        /// <summary>
        /// Starts as an empty list, so it is null only if set to null.
        /// </summary>
        public List<InvoiceTaxDetailsDto> TaxDetails { get; set; } = new List<InvoiceTaxDetailsDto>();
    }

    public class InvoiceItemDetailsDto : InvoiceItemDetailDto
    {
    }

    /// <summary>
    /// One tax line of an item: a charge-back adds a reversing line of the negative amount.
    /// </summary>
    public class InvoiceTaxDetailsDto
    {
        public int InvoiceItemId { get; set; }
        public string Name { get; set; }
        public int RuleId { get; set; }
        public string TaxName { get; set; }
        public decimal Rate { get; set; }
        public decimal Amount { get; set; }
        public string Status { get; set; }

        /// <summary>
        /// TaxRuleName and TaxAmount are read-only aliases of TaxName and Amount kept out of JSON,
        /// so serialized lines carry each value once.
        /// </summary>
        [JsonIgnore]
        public string TaxRuleName
        {
            get { return TaxName; }
        }

        [JsonIgnore]
        public decimal TaxAmount
        {
            get { return Amount; }
        }
    }

    public class InvoiceDto
    {
        public InvoiceDetailDto Invoice { get; set; }
        public IEnumerable<InvoiceItemDetailDto> Items { get; set; }
        public IEnumerable<InvoiceTaxDetailsDto> TaxDetails { get; set; }
        public IEnumerable<ItemsTaxs> TaxItem { get; set; }
        public List<string> AllowedActions { get; set; }

        public List<string> GetAllowedActions(MyContext context)
        {
            // Invoice must be set. The result comes only from the invoice and the context, not
            // from Items or AllowedActions.
            return Invoice.GetAllowedActions(context);
        }
    }

    /// <summary>
    /// An invoice as the store holds it: the invoice, its items and their tax lines.
    /// </summary>
    public class InvoiceDetailsModel
    {
        public InvoiceDetailDto Invoices { get; set; }
        public List<InvoiceItemDetailDto> Items { get; set; }
        public List<InvoiceTaxDetailsDto> TaxDetails { get; set; }
    }

    public class InvoiceListDto
    {
        public List<InvoiceDto> Data { get; set; }
        public int TotalCount { get; set; }
    }

    public class InvoiceSearchDto
    {
        public int? ApiUserId { get; set; }
        public string Status { get; set; }
        public int PageNo { get; set; }
        public int PageSize { get; set; }
        public DateTime ProcessingDate { get; set; }
        /// <summary>
        /// Ignored by JSON, so after binding it is null until the server sets it.
        /// </summary>
        [JsonIgnore]
        public MyContext MyContext { get; set; }
    }

    public class ManualInvoiceDto
    {
        public int Id { get; set; }
        /// <summary>
        /// The range starts at 1, so an unset user id of 0 fails.
        /// </summary>
        [Range(1, int.MaxValue)]
        public int ApiUserId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// The invoice's date; today when not given.
        /// </summary>
        public DateTime CreationDate { get; set; }
        public decimal InvoiceTotalAmount { get; set; }
        public decimal TotalTax { get; set; }
        public List<InvoiceItemDetailDto> Items { get; set; }
    }

    public class ManualInvoiceItemDto
    {
        [Range(1, int.MaxValue)]
        public int ApiUserId { get; set; }
        public int? ProductId { get; set; }
        [Required]
        public string TransactionName { get; set; }
        public string Description { get; set; }
        [Range(0.01, 1000000)]
        public decimal Amount { get; set; }
        [Range(1, 10000)]
        public int? Quantity { get; set; }
        [JsonIgnore]
        public MyContext MyContext { get; set; }
    }

    public class InvoiceItemDto
    {
        [Range(1, int.MaxValue)]
        public int Id { get; set; }
        public int RuleId { get; set; }
    }

    public class InvoiceItemSearchDto
    {
        public int? ApiUserId { get; set; }
        public int PageNo { get; set; }
        public int PageSize { get; set; }
    }

    public class InvoiceItemTaxDetailDto
    {
        public decimal? Tax { get; set; }
        public int? ProductId { get; set; }
        [Range(1, int.MaxValue)]
        public int ApiUserId { get; set; }
        public DateTime ProcessDate { get; set; }
    }

    public class InvoiceProfile : Profile
    {
        public InvoiceProfile()
        {
            CreateMap<InvoiceDetailDto, InvoiceDetailDto>();
            CreateMap<InvoiceItemDetailDto, InvoiceItemDetailDto>();
            CreateMap<InvoiceTaxDetailsDto, InvoiceTaxDetailsDto>();
            CreateMap<InvoiceItemDetailDto, InvoiceItemDetailsDto>();
            CreateMap<ManualInvoiceDto, ManualInvoiceDto>();
            // Members are matched by name. Target members with no source, such as Id, InvoiceId,
            // Status and CreationDate, keep their defaults, and TaxDetails keeps its empty list.
            CreateMap<ManualInvoiceItemDto, InvoiceItemDetailDto>();
        }
    }
}
