/*
 * Checks billing payments against the PaymentGateway stub, which declines unless approval is
 * switched on. The switch is static, so it is shared by every test in the process; the one test
 * that turns it on resets it in a finally block. Invoices come from InvoiceTests.Invoice, and
 * 287.5 is that invoice's total as reported by the charge.
 */
using System.IO;
using System.Linq;
using System.Net;
using Stubs;
using Xunit;

namespace BRARENEX.Tests
{
    public class PaymentTests
    {
        [Fact]
        public void The_gateway_declines_and_the_invoice_stays_unpaid_until_its_callback_approves()
        {
            using (var api = new Api())
            {
                var id = (int)InvoiceTests.Invoice(api)["Id"];
                // The gateway declines by default, yet the charge is still Created with the
                // invoice's full amount and a Reference for the callback.
                var charge = api.Post("billing/payments", new { InvoiceId = id }, Api.CustomerToken);
                Assert.Equal(new object[] { HttpStatusCode.Created, "Declined", 287.5m }, new object[] { api.Status, (string)charge["Status"], (decimal)charge["Amount"] });
                var callback = new { Reference = (string)charge["Reference"], Status = "Approved" };
                // A callback that claims Approved changes nothing while the gateway declines. The
                // result follows the gateway, not the callback's Status, so the invoice stays
                // Unpaid.
                Assert.Equal("Declined", (string)api.Post("billing/payments/payment-response", callback, null)["Status"]);
                Assert.Equal("Unpaid", (string)api.Get("billing/Invoices/" + id)["invoice"]["Invoice"]["Status"]);
                try
                {
                    PaymentGateway.Approve(true);
                    Assert.Equal("Approved", (string)api.Post("billing/payments/payment-response", callback, null)["Status"]);
                }
                finally
                {
                    // Resetting in finally keeps a failed assertion from leaving the gateway
                    // approving for later tests.
                    PaymentGateway.Approve(false);
                }
                Assert.Equal("Paid", (string)api.Get("billing/Invoices/" + id)["invoice"]["Invoice"]["Status"]);
                // A paid invoice can't be charged again (BadRequest), and a callback with an
                // unknown reference is NotFound.
                api.Post("billing/payments", new { InvoiceId = id }, Api.CustomerToken);
                Assert.Equal(HttpStatusCode.BadRequest, api.Status);
                api.Post("billing/payments/payment-response", new { Reference = "nothing" }, null);
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
            }
        }

        [Fact]
        public void Offline_payments_settle_the_invoice_and_are_listed_with_the_gateway_log()
        {
            using (var api = new Api())
            {
                var id = (int)InvoiceTests.Invoice(api)["Id"];
                // This declined charge is logged as a gateway transaction, which is what the
                // filter at the end of the test finds.
                api.Post("billing/payments", new { InvoiceId = id });
                // Registered amounts can't exceed what is still owed: 300 against 287.5 is
                // refused. Then 200 leaves the invoice Unpaid, and 87.5 more makes 287.5, so it
                // becomes Paid.
                api.Post("billing/payments/registerpayment", new { InvoiceId = id, Amount = 300 });
                Assert.Equal(HttpStatusCode.BadRequest, api.Status);
                var first = api.Post("billing/payments/registerpayment", new { InvoiceId = id, Amount = 200, Reference = "EFT-1" });
                Assert.Equal("Unpaid", (string)api.Get("billing/Invoices/" + id)["invoice"]["Invoice"]["Status"]);
                api.Post("billing/payments/registerpayment", new { InvoiceId = id, Amount = 87.5 });
                Assert.Equal("Paid", (string)api.Get("billing/Invoices/" + id)["invoice"]["Invoice"]["Status"]);
                api.Post("billing/payments/registerpayment", new { InvoiceId = 99, Amount = 1 });
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
                // Payments come back in the order 87.5, 200, the reverse of registration.
                Assert.Equal(new[] { 87.5m, 200m }, api.Get("billing/payments/all-payments", Api.CustomerToken).Select(p => (decimal)p["Amount"]));
                Assert.Equal("EFT-1", (string)api.Get("billing/payments/" + (int)first["Id"])["Reference"]);
                api.Get("billing/payments/99");
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
                Assert.Single(api.Get("billing/payments/all-gatewaytransactions?Status=Declined&InvoiceId=" + id));
            }
        }

        [Fact]
        public void A_customer_in_default_is_refused_except_on_AllowDefaulter_actions_until_the_invoice_is_paid()
        {
            using (var api = new Api())
            {
                var id = (int)InvoiceTests.Invoice(api, 30)["Id"];
                // With this overdue invoice the customer gets 402 even on routes outside billing.
                // Billing settings still answer and report InDefault, and the admin is unaffected.
                api.Get("billing/Invoices", Api.CustomerToken);
                Assert.Equal((HttpStatusCode)402, api.Status);
                api.Get("transfer-domain", Api.CustomerToken);
                Assert.Equal((HttpStatusCode)402, api.Status);
                Assert.True((bool)api.Get("billing/billing-settings/2", Api.CustomerToken)["Data"]["InDefault"]);
                api.Get("billing/Invoices");
                Assert.Equal(HttpStatusCode.OK, api.Status);
                // Paying while in default is allowed. Once the invoice is paid, the customer's
                // other requests succeed again.
                api.Post("billing/payments/registerpayment", new { InvoiceId = id, Amount = 287.5 }, Api.CustomerToken);
                Assert.Equal(HttpStatusCode.Created, api.Status);
                api.Get("billing/Invoices", Api.CustomerToken);
                Assert.Equal(HttpStatusCode.OK, api.Status);
            }
        }
    }
}
