using System;

namespace BRARENEX.Workflow.Apis.Models.Gateway
{
    /// <summary>
    /// One charge sent to the payment gateway and its answer (the stored record).
    /// </summary>
    public class GatewayTransactionDto
    {
        public int Id { get; set; }
        public int InvoiceId { get; set; }
        public int ApiUserId { get; set; }
        public decimal Amount { get; set; }
        public string Reference { get; set; }
        public string Status { get; set; }
        public DateTime Date { get; set; }
    }

    public class GatewayTransactionsSearchDto
    {
        public int? InvoiceId { get; set; }
        public string Status { get; set; }
        public int PageNo { get; set; }
        public int PageSize { get; set; }
    }
}
