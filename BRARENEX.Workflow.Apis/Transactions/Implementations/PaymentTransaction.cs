/*
 * Takes invoices through payment. Unpaid loads an invoice the caller may reach and refuses any
 * whose status is not Unpaid. Payment charges the whole BalanceDue through PaymentGateway and
 * stores the attempt as a gateway transaction. RegisterPayment records an offline amount no
 * greater than the balance. Both, and the gateway callback PaymentResponse, end in Settle, which
 * stores the payment, raises AmountPaid, marks the invoice Paid once nothing is due and e-mails
 * the owner a receipt. The list and detail queries filter by ApiUserId whenever a conditional user
 * is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRARENEX.Common.Helpers;
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.Gateway;
using BRARENEX.Workflow.Apis.Models.Invoice;
using BRARENEX.Workflow.Apis.Models.Payments;
using BRARENEX.Workflow.Apis.Models.User;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;
using Stubs;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// Payments of invoices: online through the payment gateway, or registered offline. A payment
    /// of the balance settles the invoice, and the payer gets a receipt by e-mail.
    /// </summary>
    public class PaymentTransaction : IPaymentTransaction
    {
        /// <summary>
        /// Compared with the status strings returned by PaymentGateway.Charge and
        /// PaymentGateway.Status.
        /// </summary>
        private const string Approved = "Approved";

        public GatewayTransactionDto Payment(PaymentDto paymentDto, int? conditionalApiUserId)
        {
            var invoice = Unpaid(paymentDto.InvoiceId, conditionalApiUserId);
            // The switch is read from the billing config of the invoice's owner, not the caller's.
            if (!BillingTransaction.Config(invoice.ApiUserId).GatewaysEnabled)
            {
                throw new SystemLevelException("Payment gateways are switched off.", ErrorCodes.PreconditionFailed);
            }
            // A fresh GUID in "N" format, 32 hex digits without hyphens; PaymentResponse finds the
            // transaction by this value.
            var reference = Guid.NewGuid().ToString("N");
            // The transaction is stored whatever status Charge returns, so declined attempts are
            // kept too. Its Amount is always the full BalanceDue.
            var transaction = DataStore.Insert(new GatewayTransactionDto
            {
                InvoiceId = invoice.Id, ApiUserId = invoice.ApiUserId, Amount = invoice.BalanceDue, Reference = reference,
                Status = PaymentGateway.Charge(reference, invoice.BalanceDue), Date = DateTime.UtcNow
            });
            // Only an Approved charge settles now; any other status can still settle later through
            // PaymentResponse.
            if (transaction.Status == Approved)
            {
                Settle(invoice, transaction.Amount, "Online", reference);
            }
            return transaction;
        }

        /// <summary>
        /// The gateway's callback: what the gateway itself answers for the reference counts, not the payload.
        /// </summary>
        public GatewayTransactionDto PaymentResponse(PaymentResponseDto paymentResponseDto)
        {
            var transaction = DataStore.Find<GatewayTransactionDto>(t => t.Reference == paymentResponseDto.Reference);
            if (transaction == null)
            {
                throw new SystemLevelException("Unknown payment reference.", ErrorCodes.NotFound);
            }
            var status = PaymentGateway.Status(transaction.Reference);
            // Settles only on a change from not approved to approved, so a repeated callback, or
            // one for a charge Payment already settled, does not record the payment twice.
            if (transaction.Status != Approved && status == Approved)
            {
                transaction.Status = status;
                DataStore.Update(transaction);
                // The invoice is loaded by id alone, with no scope or status check.
                Settle(DataStore.Find<InvoiceDetailDto>(transaction.InvoiceId), transaction.Amount, "Online", transaction.Reference);
            }
            return transaction;
        }

        public List<PaymentDto> GetAllPayments(PaymentsSearchDto searchDto, int? conditionalApiUserId)
        {
            // A null search means no invoice filter, with paging taken from a new
            // PaymentsSearchDto.
            searchDto = searchDto ?? new PaymentsSearchDto();
            return DataStore.Where<PaymentDto>(p => (conditionalApiUserId == null || p.ApiUserId == conditionalApiUserId)
                && (searchDto.InvoiceId == null || p.InvoiceId == searchDto.InvoiceId)).OrderByDescending(p => p.Id)
                .Page(searchDto.PageNo, searchDto.PageSize);
        }

        public PaymentDto GetPaymentDetails(int paymentId, int? conditionalApiUserId)
        {
            // Returns null instead of throwing when the payment is missing or out of scope.
            return DataStore.Find<PaymentDto>(p => p.Id == paymentId && (conditionalApiUserId == null || p.ApiUserId == conditionalApiUserId));
        }

        public PaymentDto RegisterPayment(RegisterPaymentsDto registerPaymentDto, int? conditionalApiUserId)
        {
            var invoice = Unpaid(registerPaymentDto.InvoiceId, conditionalApiUserId);
            // A balance of 100 rejects 120; exactly 100 is accepted and settles the invoice.
            if (registerPaymentDto.Amount > invoice.BalanceDue)
            {
                throw new SystemLevelException("The amount exceeds the balance due of " + invoice.BalanceDue + ".", ErrorCodes.InvalidData);
            }
            return Settle(invoice, registerPaymentDto.Amount, "Offline", registerPaymentDto.Reference);
        }

        public List<GatewayTransactionDto> GetAllGatewayTransactions(GatewayTransactionsSearchDto searchDto, int? conditionalApiUserId)
        {
            searchDto = searchDto ?? new GatewayTransactionsSearchDto();
            return DataStore.Where<GatewayTransactionDto>(t => (conditionalApiUserId == null || t.ApiUserId == conditionalApiUserId)
                && (searchDto.InvoiceId == null || t.InvoiceId == searchDto.InvoiceId) && (searchDto.Status == null || t.Status == searchDto.Status))
                .OrderByDescending(t => t.Id).Page(searchDto.PageNo, searchDto.PageSize);
        }

        private static InvoiceDetailDto Unpaid(int invoiceId, int? conditionalApiUserId)
        {
            var invoice = DataStore.Find<InvoiceDetailDto>(i => i.Id == invoiceId && (conditionalApiUserId == null || i.ApiUserId == conditionalApiUserId));
            if (invoice == null)
            {
                throw new SystemLevelException("Invoice not found.", ErrorCodes.NotFound);
            }
            if (invoice.Status != InvoiceDetailDto.Unpaid)
            {
                throw new SystemLevelException("The invoice is already paid.", ErrorCodes.InvalidData);
            }
            return invoice;
        }

        private static PaymentDto Settle(InvoiceDetailDto invoice, decimal amount, string method, string reference)
        {
            var payment = DataStore.Insert(new PaymentDto
            {
                InvoiceId = invoice.Id, ApiUserId = invoice.ApiUserId, Amount = amount, Method = method, Reference = reference, PaymentDate = DateTime.UtcNow
            });
            // The invoice becomes Paid only if BalanceDue is zero or below at this point;
            // otherwise it stays Unpaid and accepts further payments.
            invoice.AmountPaid += amount;
            if (invoice.BalanceDue <= 0)
            {
                invoice.Status = InvoiceDetailDto.Paid;
            }
            // The invoice is saved before the e-mail is sent, so the payment and invoice are
            // already stored if sending fails.
            DataStore.Update(invoice);
            SendEmailHelper.Send(DataStore.Find<UserDto>(invoice.ApiUserId).Email, "Payment receipt for invoice " + invoice.Id,
                "We received " + amount + " " + invoice.CurrencyCode + " (" + method + ") for invoice " + invoice.Id + ". Balance due: " + invoice.BalanceDue + ".");
            return payment;
        }
    }
}
