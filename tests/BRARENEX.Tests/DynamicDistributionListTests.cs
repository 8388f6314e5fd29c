/*
 * Exercises the dynamic distribution list routes end to end. xUnit creates a new instance for each
 * test, so the constructor seeds one organization, a user with a mailbox and one list every time.
 * Each test then drives HTTP calls and checks two things: what the API answers, and what the
 * Exchange side reports through _api.Remote. Refusals are read from _api.Status, so each status
 * assertion sits right after the request it judges.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;

namespace BRARENEX.Tests
{
    public class DynamicDistributionListTests
    {
        private const string Ddl = "exchange/dynamic-distribution-list/";
        private readonly Api _api = new Api();

        /// <summary>
        /// The list is posted last and is the only one, so every route below reaches it as id 1.
        /// The mailbox for alice is created from the Id that her user post returns.
        /// </summary>
        public DynamicDistributionListTests()
        {
            _api.Post("organizations/active-directory", new { SystemName = "contoso" });
            _api.Post("organizations/exchange", new { SystemName = "contoso" });
            var alice = _api.Post("active-directory/users", new { OrganizationId = 1, SystemName = "alice", Password = "Secret123!" });
            _api.Post("exchange/mailboxes", new { ObjectId = (int)alice["Id"] });
            _api.Post(Ddl, new { OrganizationId = 1, DisplayName = "Sales Staff", Rules = new[] { new { Property = "Department", Operator = "-eq", Value = "Sales" } } });
        }

        private object OnExchange(string property)
        {
            // The Exchange identity SalesStaff is the display name "Sales Staff" with its space
            // dropped. Index 0 takes the first group that Remote returns, and the named property
            // is read from it.
            return _api.Remote("exchange-01", "Get-DynamicDistributionGroup", new { Identity = "SalesStaff" })[0][property];
        }

        [Fact]
        public void A_dynamic_list_is_created_once_and_deleted()
        {
            using (_api)
            {
                // The test expects the primary address to be the lower-cased alias at the
                // organization's domain.
                Assert.Equal("salesstaff@contoso.panel.local", OnExchange("PrimarySmtpAddress"));
                // A second list with the same display name would map to the same alias, so it is
                // refused with Conflict rather than created.
                _api.Post(Ddl, new { OrganizationId = 1, DisplayName = "Sales Staff" });
                Assert.Equal(HttpStatusCode.Conflict, _api.Status);
                _api.Delete(Ddl + "1");
                Assert.Empty(_api.Remote("exchange-01", "Get-DynamicDistributionGroup", new { Alias = "SalesStaff" }));
                // Deleting the same id again gives NotFound, which shows the first delete also
                // dropped the stored record and not only the Exchange group.
                _api.Delete(Ddl + "1");
                Assert.Equal(HttpStatusCode.NotFound, _api.Status);
            }
        }

        [Fact]
        public void Rules_make_the_recipient_filter()
        {
            using (_api)
            {
                var rule = new { Property = "City", Operator = "-like", Value = "O'Hare*" };
                // The rules route takes the whole rule set, so the existing Department rule is
                // sent again next to the new City rule.
                _api.Put(Ddl + "1/rules", new { Rules = new object[] { new { Property = "Department", Operator = "-eq", Value = "Sales" }, rule } });
                // Each rule becomes a parenthesized clause and the clauses are joined by -and. A
                // single quote in a value is doubled, so the value O'Hare* is written as
                // 'O''Hare*'.
                Assert.Equal("(Department -eq 'Sales') -and (City -like 'O''Hare*')", (string)_api.Get(Ddl + "1/rules")["RecipientFilter"]);
                _api.Put(Ddl + "1/rule-remove", rule);
                Assert.Equal("(Department -eq 'Sales')", OnExchange("RecipientFilter"));
                // The rule was already removed, so removing it a second time answers NotFound.
                _api.Put(Ddl + "1/rule-remove", rule);
                Assert.Equal(HttpStatusCode.NotFound, _api.Status);
                // A rule that has no Value and uses "=" as its operator is refused with
                // BadRequest.
                _api.Put(Ddl + "1/rules", new { Rules = new[] { new { Property = "City", Operator = "=" } } });
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
            }
        }

        [Fact]
        public void Properties_and_addresses_are_set()
        {
            using (_api)
            {
                _api.Put(Ddl + "1/advprop", new { HiddenFromAddressListsEnabled = true, MaxReceiveSize = "20MB" });
                Assert.Equal("20MB", (string)_api.Get(Ddl + "1/advprop")["MaxReceiveSize"]);
                _api.Put(Ddl + "1/advprop", new { MaxReceiveSize = "big" });
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
                _api.Post(Ddl + "1/email-addresses", new { EmailAddresses = new[] { "sales@contoso.panel.local" } });
                _api.Put(Ddl + "1/email-addresses", new { EmailAddress = "sales@contoso.panel.local" });
                // This delete takes the address from the query string, not from a body. Only the
                // added address is then left, and the previous step made it primary.
                _api.Send(HttpMethod.Delete, Ddl + "1/email-addresses?EmailAddresses=salesstaff@contoso.panel.local");
                Assert.Equal(new[] { "sales@contoso.panel.local" }, _api.Get(Ddl + "1/email-addresses")["EmailAddresses"].Select(a => (string)a));
                _api.Post(Ddl + "1/email-addresses", new { EmailAddresses = new[] { "sales@contoso.panel.local" } });
                Assert.Equal(HttpStatusCode.Conflict, _api.Status);
            }
        }

        [Fact]
        public void Senders_send_on_behalf_and_send_as_are_granted_and_revoked()
        {
            using (_api)
            {
                // Every list runs the same cycle: grant, read back, revoke, confirm empty. For
                // send-as-permissions the revoke goes to a /delete sub-path; the other lists use
                // the plain path.
                foreach (var path in new[] { "accepted-senders", "rejected-senders", "send-on-behalf", "send-as-permissions" })
                {
                    _api.Put(Ddl + "1/" + path, DistributionListTests.Data("alice"));
                    Assert.Equal("alice", (string)_api.Get(Ddl + "1/" + path).Single()["AccountName"]);
                    _api.Send(HttpMethod.Delete, Ddl + "1/" + path + (path == "send-as-permissions" ? "/delete" : ""), DistributionListTests.Data("alice"));
                    Assert.Empty(_api.Get(Ddl + "1/" + path));
                }
                // An account name that does not exist in the directory is refused with BadRequest.
                _api.Put(Ddl + "1/accepted-senders", DistributionListTests.Data("nobody"));
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
            }
        }
    }
}
