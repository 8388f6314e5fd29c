/*
 * Data for the invoice e-mail: the invoice header and totals, the clinic it is addressed to, and
 * its items, each with its tax lines. Dates arrive as ready-formatted strings, and money arrives
 * as decimals with a currency code.
 */
using System.Collections.Generic;

namespace BRARENEX.Workflow.Apis.Transactions.Helper.Emails
{
    public class ItemsTaxs
    {
        /// <summary>
        /// Ties the tax line to the invoice item it belongs to.
        /// </summary>
        public int InvoiceItemId { get; set; }
        public string Name { get; set; }
        public string TaxName { get; set; }
        public decimal Amount { get; set; }
        public string Currency { get; set; }
        /// <summary>
        /// Rate is carried beside Amount; nothing here derives one from the other.
        /// </summary>
        public decimal Rate { get; set; }
    }

    public class Items
    {
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Amount is a string, unlike TotalAmount and TaxAmount, so it reaches the template exactly
        /// as it was given.
        /// </summary>
        public string Amount { get; set; }
        public int Quantity { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal TaxAmount { get; set; }
        /// <summary>
        /// The tax lines of this item, each one an ItemsTaxs.
        /// </summary>
        public List<ItemsTaxs> TaxDetails { get; set; }
    }

    /// <summary>
    /// The invoice e-mail's model, as InvoiceController fills it.
    /// </summary>
    public class InvoiceModel
    {
        public int InvoiceNumber { get; set; }
        public string InvoiceDate { get; set; }
        public decimal InvoiceTotalAmount { get; set; }
        public decimal TotalTax { get; set; }
        public decimal BalanceDue { get; set; }
        public string Currency { get; set; }
        public string DueDate { get; set; }
        public string HealthCareOrgId { get; set; }
        public string ClinicName { get; set; }
        public string ClinicAddressLine1 { get; set; }
        public string ClinicAddressLine2 { get; set; }
        public string ClinicCity { get; set; }
        public string ClinicAddressState { get; set; }
        public string ClinicCountry { get; set; }
        public string ClinicEmailId { get; set; }
        public string ClinicMobileno { get; set; }
        public string ClinicZipCode { get; set; }
        public string ContactPerson { get; set; }
        public string EmailTo { get; set; }
        public List<Items> Items { get; set; }
    }
}
