using System;
using System.ComponentModel.DataAnnotations;

namespace BRARENEX.Workflow.Apis.Models.Payments
{
    /// <summary>
    /// A payment of an invoice (the stored record); the start of an online payment carries only the invoice.
    /// </summary>
    public class PaymentDto
    {
        public int Id { get; set; }
        [Range(1, int.MaxValue)]
        public int InvoiceId { get; set; }
        public int ApiUserId { get; set; }
        public decimal Amount { get; set; }
        public string Method { get; set; }
        public string Reference { get; set; }
        public DateTime PaymentDate { get; set; }
    }

    /// <summary>
    /// The gateway's callback: which charge, and what it says of it.
    /// </summary>
    public class PaymentResponseDto
    {
        [Required]
        public string Reference { get; set; }
        public string Status { get; set; }
    }

    public class RegisterPaymentsDto
    {
        [Range(1, int.MaxValue)]
        public int InvoiceId { get; set; }
        [Range(0.01, 1000000)]
        public decimal Amount { get; set; }
        public string Reference { get; set; }
    }

    public class PaymentsSearchDto
    {
        public int? InvoiceId { get; set; }
        public int PageNo { get; set; }
        public int PageSize { get; set; }
    }
}
