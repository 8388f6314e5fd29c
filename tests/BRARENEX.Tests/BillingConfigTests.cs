/*
 * Drives the billing endpoints through Api: the global and per-owner configuration, its three
 * switches, currencies and the default currency, tax rules and recurring durations. Each test
 * starts from the seed on its own Api, so ids such as 1, 2 or 4 follow from the seed plus the
 * calls made earlier in that test. The assertions show three ways a request is refused:
 * NotModified for a forbidden or invalid configuration write, a message with "could not be" for a
 * rejected add or change, and NotFound or BadRequest for missing ids or bad input.
 */
using System.Linq;
using System.Net;
using Xunit;

namespace BRARENEX.Tests
{
    public class BillingConfigTests
    {
        /// <summary>
        /// Builds a configuration body with all three switches on; ownerBilling false targets the
        /// global record, true targets the caller's own.
        /// </summary>
        private static object Config(int dueDays, int currencyId, bool ownerBilling = false)
        {
            return new { OwnerBilling = ownerBilling, DueDays = dueDays, CurrencyId = currencyId, BillingEnabled = true, TaxEnabled = true, GatewaysEnabled = true };
        }

        [Fact]
        public void The_global_and_an_owners_configuration_are_saved_updated_and_read()
        {
            using (var api = new Api())
            {
                api.Post("billing/billing-config", Config(30, 2));
                Assert.Equal(HttpStatusCode.OK, api.Status);
                // The global configuration is record 1, so this Put overwrites the DueDays of 30
                // posted just before with 7.
                api.Put("billing/billing-config/1", Config(7, 1));
                Assert.Equal(7, (int)api.Get("billing/billing-config")["Data"]["DueDays"]);
                // The customer has no own configuration yet, so this read answers NotFound.
                api.Get("billing/billing-config?ownerBilling=true", Api.CustomerToken);
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
                api.Post("billing/billing-config", Config(21, 2, true), Api.CustomerToken);
                var own = api.Get("billing/billing-config?ownerBilling=true", Api.CustomerToken)["Data"];
                Assert.Equal(21, (int)own["DueDays"]);
                Assert.True((bool)own["OwnerBilling"]);
                // A customer writing to the global record is refused with NotModified and nothing
                // changes.
                api.Put("billing/billing-config/1", Config(1, 1), Api.CustomerToken);
                Assert.Equal(HttpStatusCode.NotModified, api.Status);
                // Currency id 9 does not exist (the seed has two), and the admin write is refused
                // with NotModified rather than BadRequest.
                api.Post("billing/billing-config", Config(7, 9));
                Assert.Equal(HttpStatusCode.NotModified, api.Status);
            }
        }

        [Fact]
        public void Switches_change_the_global_configuration_and_a_users_settings_show_it()
        {
            using (var api = new Api())
            {
                // Status words are matched without regard to case: "Disabled" turns billing off
                // and "ENABLED" turns tax on. A word that is not "enabled" in any casing, as on
                // the next line, still answers OK and turns gateways off.
                api.Post("billing/billing-config/billing-status/Disabled", null);
                api.Post("billing/billing-config/tax-status/ENABLED", null);
                api.Post("billing/billing-config/gateway-status/enabeld", null);
                Assert.Equal(HttpStatusCode.OK, api.Status);
                var config = api.Get("billing/billing-config")["Data"];
                Assert.Equal(new[] { false, true, false }, new[] { (bool)config["BillingEnabled"], (bool)config["TaxEnabled"], (bool)config["GatewaysEnabled"] });
                // Only the admin may flip a global switch; the customer gets NotModified.
                api.Post("billing/billing-config/billing-status/enabled", null, Api.CustomerToken);
                Assert.Equal(HttpStatusCode.NotModified, api.Status);
                // User 2's settings combine the currency code ZAR with the global billing switch
                // turned off above.
                var settings = api.Get("billing/billing-settings/2")["Data"];
                Assert.Equal("ZAR", (string)settings["CurrencyCode"]);
                Assert.False((bool)settings["BillingEnabled"]);
                api.Get("billing/billing-settings/99");
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
            }
        }

        [Fact]
        public void Currencies_are_listed_read_updated_and_one_is_the_default()
        {
            using (var api = new Api())
            {
                Assert.Equal(2, api.Get("billing/currencies")["Data"].Count());
                // The keyword "us" matches only the code "USD", so the search ignores case.
                Assert.Equal("USD", (string)api.Get("billing/currencies?SearchKeyword=us")["Data"].Single()["Code"]);
                Assert.Contains("modified successfully", (string)api.Put("billing/currencies/2", new { Symbol = "US$", ExchangeRate = 0.06 })["Message"]);
                Assert.Equal("US$", (string)api.Get("billing/currencies/2")["Data"]["Symbol"]);
                // An exchange rate of 0 is refused through the message text, not through the
                // status code.
                Assert.Contains("could not be modified", (string)api.Put("billing/currencies/2", new { ExchangeRate = 0 })["Message"]);
                api.Get("billing/currencies/9");
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
                api.Post("billing/billing-config/currency-config", new { DefaultCurrencyId = 2 });
                Assert.Equal("USD", (string)api.Get("billing/billing-config/currency-config")["Data"]["DefaultCurrency"]["Code"]);
                // Default currency id 0 is refused with BadRequest.
                api.Post("billing/billing-config/currency-config", new { DefaultCurrencyId = 0 });
                Assert.Equal(HttpStatusCode.BadRequest, api.Status);
            }
        }

        [Fact]
        public void Tax_rules_are_added_updated_read_listed_and_deleted()
        {
            using (var api = new Api())
            {
                Assert.Contains("added successfully", (string)api.Post("billing/tax-rules", new { TaxRuleName = "VAT", Rate = 15, Country = "ZA" })["Message"]);
                // A second rule named "VAT" is refused even with a different rate, so names must
                // be unique.
                Assert.Contains("could not be added", (string)api.Post("billing/tax-rules", new { TaxRuleName = "VAT", Rate = 14 })["Message"]);
                // "Levy" becomes rule 2; it is the rule counted, then deleted, below.
                api.Post("billing/tax-rules", new { TaxRuleName = "Levy", Rate = 1 });
                api.Put("billing/tax-rules/1", new { TaxRuleName = "VAT", Rate = 16, Country = "ZA" });
                Assert.Equal(16m, (decimal)api.Get("billing/tax-rules/1")["Data"]["Rate"]);
                Assert.Equal(2, api.Get("billing/tax-rules")["Data"].Count());
                api.Delete("billing/tax-rules/2");
                // Deleting the same id again answers NotFound.
                api.Delete("billing/tax-rules/2");
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
                // A body with no name and a rate of 200 is rejected with BadRequest.
                api.Post("billing/tax-rules", new { Rate = 200 });
                Assert.Equal(HttpStatusCode.BadRequest, api.Status);
            }
        }

        [Fact]
        public void Recurring_durations_are_listed_by_type_added_updated_read_and_deleted()
        {
            using (var api = new Api())
            {
                // The seed holds two hosting durations; the one added next gets id 4.
                Assert.Equal(2, api.Get("billing/recurring-durations/hosting")["Data"].Count());
                Assert.Contains("added successfully", (string)api.Post("billing/recurring-durations", new { RecurringType = "hosting", DisplayName = "Quarterly", Months = 3 })["Message"]);
                // The same type and month count are refused even under another display name.
                Assert.Contains("could not be added", (string)api.Post("billing/recurring-durations", new { RecurringType = "hosting", DisplayName = "Again", Months = 3 })["Message"]);
                api.Put("billing/recurring-durations/4", new { RecurringType = "hosting", DisplayName = "Three months", Months = 3 });
                Assert.Equal("Three months", (string)api.Get("billing/recurring-durations/4")["Data"]["DisplayName"]);
                api.Delete("billing/recurring-durations/4");
                Assert.Equal(HttpStatusCode.OK, api.Status);
                // Deleting id 1 answers NotFound, and id 1 still appears in the item listing
                // below.
                api.Delete("billing/recurring-durations/1");
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
                // Lists hosting durations for item 1 with the customer token: ids 1 and 2 in
                // order, while id 4, deleted above, is gone.
                Assert.Equal(new[] { 1, 2 }, api.Get("billing/item-recurring-durations/1/type-name/hosting", Api.CustomerToken)["Data"].Select(d => (int)d["RecurringDurationId"]));
            }
        }
    }
}
