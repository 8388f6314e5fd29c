using System.Collections.Generic;

namespace BRARENEX.Workflow.Data.Entities
{
    /// <summary>
    /// The billing configuration: the global one (no owner) or an owner's.
    /// </summary>
    public class BillingConfig
    {
        public int Id { get; set; }
        public int? OwnerId { get; set; }
        public int DueDays { get; set; }
        public int CurrencyId { get; set; }
        public bool BillingEnabled { get; set; }
        public bool TaxEnabled { get; set; }
        public bool GatewaysEnabled { get; set; }
    }

    public class Currency
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Symbol { get; set; }
        public decimal ExchangeRate { get; set; }
    }

    public class RecurringDuration
    {
        public int Id { get; set; }
        public string RecurringType { get; set; }
        public string DisplayName { get; set; }
        public int Months { get; set; }
        public int? OwnerId { get; set; }
    }

    /// <summary>
    /// The durations an item (product) is sold for, with their prices.
    /// </summary>
    public class ItemRecurringDuration
    {
        public int Id { get; set; }
        public int SourceItemId { get; set; }
        public string SourceItemType { get; set; }
        public int RecurringDurationId { get; set; }
        public decimal Price { get; set; }
    }
}
