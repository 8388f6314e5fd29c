/*
 * Tests manual invoices, tax calculation, unbilled items, item cancellation and charge backs, each
 * through a fresh Api. The Invoice helper adds a 15% ZA VAT rule and posts a two-item manual
 * invoice for ApiUserId 2, which the customer token then sees in its own list. Later tests read
 * the items back by position and act on them. Admin calls use the default token and customer calls
 * pass Api.CustomerToken. That lets one request be checked both ways, for example 404 for the
 * admin but 403 for the customer.
 */
using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRARENEX.Tests
{
    public class InvoiceTests
    {
        /// <summary>
        /// VAT 15% for customers in ZA, and an invoice of two items (2 x 100 of product 1, 50) for the customer.
        /// </summary>
        public static JToken Invoice(Api api, int daysAgo = 0)
        {
            api.Post("billing/tax-rules", new { TaxRuleName = "VAT", Rate = 15, Country = "ZA" });
            // CreationDate is moved back by daysAgo so a test can make an invoice that is already
            // old; 2 x 100 + 50 gives the total of 250.
            return api.Post("billing/Invoices/manual", new
            {
                ApiUserId = 2,
                CreationDate = DateTime.UtcNow.AddDays(-daysAgo),
                Items = new object[] { new { TransactionName = "Hosting", Amount = 100, Quantity = 2, ProductId = 1 }, new { TransactionName = "Domain", Amount = 50 } }
            });
        }

        [Fact]
        public void A_manual_invoice_is_taxed_and_listed_with_its_tax_lines_and_allowed_actions()
        {
            using (var api = new Api())
            {
                var invoice = Invoice(api);
                Assert.Equal(HttpStatusCode.Created, api.Status);
                // The total of 250 excludes tax, and 15% of 250 is 37.5.
                Assert.Equal(new[] { 250m, 37.5m }, new[] { (decimal)invoice["InvoiceTotalAmount"], (decimal)invoice["TotalTax"] });
                var id = (int)invoice["Id"];
                // The customer's own list holds exactly this one invoice and offers Pay, while the
                // admin's detail view below offers Cancel.
                var listed = api.Get("billing/Invoices", Api.CustomerToken)["Data"].Single();
                Assert.Contains("Pay", listed["AllowedActions"].Select(a => (string)a));
                var details = api.Get("billing/Invoices/" + id);
                Assert.Equal(2, details["invoice"]["TaxDetails"].Count());
                // One tax line per item: 15% of 200 is 30 and 15% of 50 is 7.5.
                Assert.Equal(new[] { 30m, 7.5m }, details["invoiceItemsTaxsModel"]["Data"].Select(t => (decimal)t["Amount"]));
                Assert.Contains("Cancel", details["allowedActions"].Select(a => (string)a));
                api.Get("billing/Invoices/99");
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
                // The same missing invoice gives the customer 403 where the admin got 404.
                api.Get("billing/Invoices/99", Api.CustomerToken);
                Assert.Equal(HttpStatusCode.Forbidden, api.Status);
                // ApiUserId 99 names no user, so a manual invoice for it is refused with 404.
                api.Post("billing/Invoices/manual", new { ApiUserId = 99, Items = new[] { new { TransactionName = "X", Amount = 1 } } });
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
            }
        }

        [Fact]
        public void Manual_items_wait_unbilled_until_the_run_bills_them_each_taxed_by_its_rules()
        {
            using (var api = new Api())
            {
                api.Post("billing/tax-rules", new { TaxRuleName = "VAT", Rate = 15, Country = "ZA" });
                // This rule has a ProductId and no country, so it adds 2% only to items of product
                // 1.
                api.Post("billing/tax-rules", new { TaxRuleName = "Hosting levy", Rate = 2, ProductId = 1 });
                var item = api.Put("billing/Invoices/generate-manual-invoice-item", new { ApiUserId = 2, TransactionName = "Setup", Amount = 20, ProductId = 1 });
                // 20 at 15% VAT is 3 and at the 2% levy is 0.4, giving 3.4.
                Assert.Equal(3.4m, (decimal)item["TotalTax"]);
                api.Put("billing/Invoices/generate-manual-invoice-item", new { ApiUserId = 1, TransactionName = "Other", Amount = 10 });
                Assert.Equal("Setup", (string)api.Get("billing/Invoices/unbilledinvoiceItems?ApiUserId=2").Single()["TransactionName"]);
                // Sorted by name because the order of the returned users is not asserted.
                Assert.Equal(new[] { "admin", "customer" }, api.Get("billing/Invoices/unbilled-users").Select(u => (string)u["UserName"]).OrderBy(n => n));
                // Product 2 matches only the country rule, so the levy is left out.
                Assert.Equal(new[] { "VAT" }, api.Get("billing/Invoices/item-tax-rules?ApiUserId=2&ProductId=2").Select(r => (string)r["TaxRuleName"]));
                api.Get("billing/Invoices/item-tax-rules?ApiUserId=99");
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
                // Two invoices come back, one for each user with an unbilled item.
                Assert.Equal(2, api.Put("billing/Invoices/generatetodayinvoices", new { }).Count());
                Assert.Empty(api.Get("billing/Invoices/unbilledinvoiceItems"));
                // Once billed, the item carries the id of the invoice that took it.
                Assert.NotNull(api.Get("billing/Invoices/invoiceitem-details/" + (int)item["Id"])["InvoiceId"]);
                api.Get("billing/Invoices/invoiceitem-details/99");
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
                // With tax switched off, no rule is returned even for product 1, which matched
                // both rules before.
                api.Post("billing/billing-config/tax-status/disabled", null);
                Assert.Empty(api.Get("billing/Invoices/item-tax-rules?ApiUserId=2&ProductId=1"));
            }
        }

        [Fact]
        public void A_cancelled_item_leaves_the_invoice_with_its_tax_and_a_charge_back_reverses_its_tax()
        {
            using (var api = new Api())
            {
                var id = (int)Invoice(api)["Id"];
                var items = api.Get("billing/Invoices/" + id)["invoice"]["Items"];
                int hosting = (int)items[0]["Id"], domain = (int)items[1]["Id"];
                // A customer may not cancel an item, so this gives 403 and changes nothing.
                api.Put("billing/Invoices/invoiceitem-cancel", new { Id = hosting, RuleId = 1 }, Api.CustomerToken);
                Assert.Equal(HttpStatusCode.Forbidden, api.Status);
                Assert.Equal("Cancelled", (string)api.Put("billing/Invoices/invoiceitem-cancel", new { Id = hosting, RuleId = 1 })["Status"]);
                // An item that is already cancelled is not found for cancelling again, hence 404.
                api.Put("billing/Invoices/invoiceitem-cancel", new { Id = hosting, RuleId = 1 });
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
                api.Put("billing/Invoices/invoiceitem-chargeback", new { Id = domain, RuleId = 0 });
                var invoice = api.Get("billing/Invoices/" + id)["invoice"];
                // Both items are out of the amounts, so total and tax fall to 0 while the tax
                // lines stay as a record.
                Assert.Equal(new[] { 0m, 0m }, new[] { (decimal)invoice["Invoice"]["InvoiceTotalAmount"], (decimal)invoice["Invoice"]["TotalTax"] });
                // The cancelled item keeps its 30 line marked Cancelled, while the charge back
                // leaves the 7.5 line Active and adds a -7.5 line that reverses it.
                Assert.Equal(new[] { 30m, 7.5m, -7.5m }, invoice["TaxDetails"].Select(t => (decimal)t["Amount"]));
                Assert.Equal(new[] { "Cancelled", "Active", "ChargedBack" }, invoice["TaxDetails"].Select(t => (string)t["Status"]));
            }
        }

        [Fact]
        public void An_invoice_whose_items_are_all_cancelled_is_settled_and_its_customer_not_refused()
        {
            using (var api = new Api())
            {
                // Dated 30 days back so the invoice is already old when its items are cancelled.
                var id = (int)Invoice(api, 30)["Id"];
                foreach (var item in api.Get("billing/Invoices/" + id)["invoice"]["Items"])
                {
                    api.Put("billing/Invoices/invoiceitem-cancel", new { Id = (int)item["Id"], RuleId = 1 });
                }
                // With every item cancelled nothing is owed, and the invoice is marked Paid.
                Assert.Equal("Paid", (string)api.Get("billing/Invoices/" + id)["invoice"]["Invoice"]["Status"]);
                api.Get("billing/Invoices", Api.CustomerToken);
                // The customer's invoice list still answers 200 once the old invoice is settled.
                Assert.Equal(HttpStatusCode.OK, api.Status);
            }
        }
    }
}
