/*
 * Exercises the distribution-list endpoints of the API end to end, through both the numeric-id
 * route under Dl and the name-based route under Ralmefen, and checks results both in API responses
 * and directly on the exchange-01 server through Remote. The constructor builds a fresh fixture
 * for every test: the contoso organization, mailboxes for alice and bob, and a Sales list that
 * becomes list 1. Each test disposes that shared Api with a using block. Data and Emails build the
 * two request body shapes that the two routes take, and Aliases reduces a listing to its Alias
 * strings for comparison.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRARENEX.Tests
{
    public class DistributionListTests
    {
        private const string Dl = "exchange/distribution-lists/";
        /// <summary>
        /// Name-based route, where lists are addressed by display name plus an organizationName
        /// query rather than by numeric id.
        /// </summary>
        private const string Ralmefen = "RALMEFEN/exchange/distribution-lists/";
        private readonly Api _api = new Api();

        /// <summary>
        /// xUnit builds a new instance per test, so every test starts with the same state:
        /// organization 1 (contoso), users alice and bob with mailboxes, and Sales as list id 1.
        /// </summary>
        public DistributionListTests()
        {
            Contoso(_api);
            _api.Post(Dl, new { OrganizationId = 1, DisplayName = "Sales" });
        }

        /// <summary>
        /// The Exchange organization contoso with the mailboxes of alice and bob.
        /// </summary>
        internal static void Contoso(Api api)
        {
            // Both the Active Directory and the Exchange organization are created; the user posts
            // below pass OrganizationId 1, so they rely on these being the first organization.
            api.Post("organizations/active-directory", new { SystemName = "contoso" });
            api.Post("organizations/exchange", new { SystemName = "contoso" });
            foreach (var name in new[] { "alice", "bob" })
            {
                var user = api.Post("active-directory/users", new { OrganizationId = 1, SystemName = name, Password = "Secret123!" });
                // Each user response's Id feeds the mailbox post, so alice and bob become
                // mail-enabled; a user created without this step has no mailbox.
                api.Post("exchange/mailboxes", new { ObjectId = (int)user["Id"] });
            }
        }

        /// <summary>
        /// Body for the id route, naming accounts by AccountName; for example, Data("alice") gives
        /// { Data = [ { AccountName = "alice" } ] }.
        /// </summary>
        internal static object Data(params string[] accountNames)
        {
            return new { Data = accountNames.Select(a => new { AccountName = a }) };
        }

        private static object Emails(params string[] emails)
        {
            return new { Data = emails.Select(e => new { Email = e + "@contoso.panel.local" }) };
        }

        /// <summary>
        /// Builds a name-route path for the Sales list; R("members") gives
        /// "RALMEFEN/exchange/distribution-lists/Sales/members?organizationName=contoso", so any
        /// extra query must be appended with &amp; rather than ?.
        /// </summary>
        private static string R(string path)
        {
            return Ralmefen + "Sales/" + path + "?organizationName=contoso";
        }

        private string[] Aliases(string path)
        {
            // Projects each returned row to its Alias so that assertions compare plain arrays, in
            // the order the API returns them.
            return _api.Get(path).Select(r => (string)r["Alias"]).ToArray();
        }

        [Fact]
        public void A_list_is_created_on_both_routes_once()
        {
            using (_api)
            {
                // Reads the group directly from the exchange server to prove the constructor's
                // Sales list was really created there, with its address derived from the display
                // name.
                Assert.Equal("sales@contoso.panel.local", (string)_api.Remote("exchange-01", "Get-DistributionGroup", new { Identity = "Sales" })[0]["PrimarySmtpAddress"]);
                _api.Post(Ralmefen, new { OrganizationName = "contoso", DisplayName = "Support", PrimarySmtpAddress = "help@contoso.panel.local" });
                Assert.Equal(HttpStatusCode.NoContent, _api.Status);
                // Support becomes list 2, and its alias is expected to come from the local part of
                // the given address ("help"), not from the display name.
                Assert.Equal("help", (string)_api.Get(Dl + "2")["Alias"]);
                // Sales already exists from the constructor, so re-creating it through the id
                // route must conflict.
                _api.Post(Dl, new { OrganizationId = 1, DisplayName = "Sales" });
                Assert.Equal(HttpStatusCode.Conflict, _api.Status);
            }
        }

        [Fact]
        public void A_bulk_create_is_checked_then_imported()
        {
            using (_api)
            {
                var rows = new[] { new { DisplayName = "Team A", Email = "teama@contoso.panel.local", ManagingOperators = new[] { "alice" }, Members = new[] { "bob" } } };
                // The feasibility check only validates rows against list 1; nothing is created,
                // and the later bulk import still yields list id 2.
                _api.Put(Dl + "1/bulk-feasibility", new { Emails = rows });
                Assert.Equal(HttpStatusCode.OK, _api.Status);
                _api.Put(Dl + "1/bulk-feasibility", new { Emails = new[] { new { DisplayName = "Sales", Members = new[] { "nobody" } } } });
                Assert.Equal(HttpStatusCode.Conflict, _api.Status);
                // List 9 does not exist, so the check fails as a precondition rather than as a
                // conflict.
                _api.Put(Dl + "9/bulk-feasibility", new { Emails = rows });
                Assert.Equal(HttpStatusCode.PreconditionFailed, _api.Status);
                var bad = new { DisplayName = "Team C", Email = "teamc@contoso.panel.local", ManagingOperators = new[] { "alice" }, Members = new[] { "nobody" } };
                // One bad row (unknown member "nobody") makes both rows report 417, including the
                // valid Team A row, so a failing batch imports nothing.
                Assert.Equal(new[] { 417, 417 }, _api.Post(Dl + "bulk", new { OrganizationId = 1, Emails = new[] { bad, rows[0] } }).Select(o => (int)o["Status"]));
                rows = new[] { rows[0], new { DisplayName = "Team B", Email = "teamb@contoso.panel.local", ManagingOperators = new[] { "alice" }, Members = new[] { "bob" } } };
                // Because the failed batch created nothing, Team A here takes id 2 and Team B id
                // 3; the next two lines check Team A's member and administrator.
                Assert.Equal(new[] { 200, 200 }, _api.Post(Dl + "bulk", new { OrganizationId = 1, Emails = rows }).Select(o => (int)o["Status"]));
                Assert.Equal(new[] { "bob" }, Aliases(Dl + "2/members"));
                Assert.Equal(new[] { "alice" }, Aliases(Dl + "2/administrator"));
            }
        }

        [Fact]
        public void Lists_are_searched_found_by_administrator_and_read()
        {
            using (_api)
            {
                _api.Post(Dl, new { OrganizationId = 1, DisplayName = "Staff" });
                _api.Put(Dl + "2/administrator", Data("alice"));
                // The term "sal" matches Sales but not Staff, giving a count of 1.
                Assert.Equal(1, (int)_api.Get(Dl + "?SearchTerm=sal")["Count"]);
                // Staff is list 2, the only list alice administers after the Put above, so the
                // lookup by her address returns exactly it.
                var managed = _api.Get(Dl + "by-administrator?Administrator=alice@contoso.panel.local");
                Assert.Equal("Staff", (string)managed["List"].Single()["DisplayName"]);
                Assert.True((bool)managed["List"][0]["CanManage"]);
                // Under the customer token no returned list may be manageable.
                Assert.DoesNotContain(_api.Get(Dl + "by-administrator", Api.CustomerToken)["List"], l => (bool)l["CanManage"]);
                _api.Get(Dl + "99");
                Assert.Equal(HttpStatusCode.NotFound, _api.Status);
            }
        }

        [Fact]
        public void A_list_is_deleted_on_both_routes()
        {
            using (_api)
            {
                _api.Post(Dl, new { OrganizationId = 1, DisplayName = "Staff" });
                _api.Delete(Dl + "1");
                // Deleting by id must also remove the group on the exchange server, not only in
                // the panel.
                Assert.Empty(_api.Remote("exchange-01", "Get-DistributionGroup", new { Alias = "Sales" }));
                _api.Delete(Ralmefen + "Staff?organizationName=contoso");
                Assert.Equal(0, (int)_api.Get(Dl)["Count"]);
                // The name-route delete of Staff already succeeded, so repeating it returns
                // NotFound.
                _api.Delete(Ralmefen + "Staff?organizationName=contoso");
                Assert.Equal(HttpStatusCode.NotFound, _api.Status);
            }
        }

        [Fact]
        public void Administrators_are_set_and_removed_on_both_routes()
        {
            using (_api)
            {
                _api.Put(Dl + "1/administrator", Data("alice"));
                _api.Put(R("administrator"), Emails("bob"));
                // Administrators added through both routes collect on the same list, so both show
                // up under the id route.
                Assert.Equal(new[] { "alice", "bob" }, Aliases(Dl + "1/administrator"));
                _api.Send(HttpMethod.Delete, Dl + "1/administrator", Data("alice"));
                _api.Send(HttpMethod.Delete, R("administrator"), Emails("bob"));
                Assert.Empty(Aliases(Dl + "1/administrator"));
            }
        }

        [Fact]
        public void Members_are_set_checked_and_removed_on_both_routes()
        {
            using (_api)
            {
                _api.Put(Dl + "1/members", Data("alice", "bob"));
                Assert.True((bool)_api.Get(Dl + "1/is-member?EmailAddress=bob@contoso.panel.local"));
                _api.Send(HttpMethod.Delete, Dl + "1/members", Data("bob"));
                // Because R already ends in a query string, the address is appended with &.
                Assert.False((bool)_api.Get(R("is-member") + "&EmailAddress=bob@contoso.panel.local"));
                _api.Put(R("members"), new { IsList = true, List = new[] { "bob@contoso.panel.local" } });
                // The members Put on the name route takes either a list body or a single-member
                // body; after both, the list holds bob and alice.
                _api.Put(R("members"), new { DisplayName = "Alice", Email = "alice@contoso.panel.local" });
                Assert.Equal(2, _api.Get(R("members")).Count());
                _api.Send(HttpMethod.Delete, R("members"), Emails("alice"));
                Assert.Equal(new[] { "bob" }, Aliases(Dl + "1/members"));
                // carol is created without a mailbox, unlike alice and bob, and adding her as a
                // member is refused with BadRequest.
                _api.Post("active-directory/users", new { OrganizationId = 1, SystemName = "carol", Password = "Secret123!" });
                _api.Put(Dl + "1/members", Data("carol"));
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
            }
        }

        [Fact]
        public void Senders_send_on_behalf_and_send_as_are_granted_and_revoked()
        {
            using (_api)
            {
                // The three permission lists share the same Put and Delete shapes, so one loop
                // adds through both routes and removes in the reverse route order.
                foreach (var path in new[] { "accepted-senders", "rejected-senders", "send-on-behalf" })
                {
                    _api.Put(Dl + "1/" + path, Data("alice"));
                    _api.Put(R(path), Emails("bob"));
                    Assert.Equal(new[] { "alice", "bob" }, Aliases(R(path)));
                    _api.Send(HttpMethod.Delete, R(path), Emails("bob"));
                    _api.Send(HttpMethod.Delete, Dl + "1/" + path, Data("alice"));
                    Assert.Empty(Aliases(Dl + "1/" + path));
                }
                _api.Put(Dl + "1/send-as-permissions", Data("alice"));
                Assert.Equal(new[] { "alice" }, Aliases(Dl + "1/send-as-permissions"));
                // Send-as removal uses its own /delete path; a second removal of the already
                // removed grant returns NotFound.
                _api.Send(HttpMethod.Delete, Dl + "1/send-as-permissions/delete", Data("alice"));
                Assert.Empty(Aliases(Dl + "1/send-as-permissions"));
                _api.Send(HttpMethod.Delete, Dl + "1/send-as-permissions/delete", Data("alice"));
                Assert.Equal(HttpStatusCode.NotFound, _api.Status);
                // An empty Data array is refused with Conflict rather than treated as a no-op.
                _api.Send(HttpMethod.Delete, Dl + "1/accepted-senders", new { Data = new object[0] });
                Assert.Equal(HttpStatusCode.Conflict, _api.Status);
            }
        }

        [Fact]
        public void Addresses_and_properties_are_set()
        {
            using (_api)
            {
                _api.Post(Dl + "1/email-addresses", new { EmailAddresses = new[] { "team@contoso.panel.local" } });
                _api.Put(Dl + "1/email-addresses", new { EmailAddress = "team@contoso.panel.local" });
                // After team is made primary, the original sales address is removed, which leaves
                // the single address asserted below.
                _api.Send(HttpMethod.Delete, Dl + "1/email-addresses?EmailAddresses=sales@contoso.panel.local");
                var addresses = _api.Get(Dl + "1/email-addresses");
                Assert.Equal("team@contoso.panel.local", (string)addresses["PrimarySmtpAddress"]);
                Assert.Single(addresses["EmailAddresses"]);
                _api.Put(Dl + "1/properties", new { MemberJoinRestriction = "Closed", MaxReceiveSize = "10MB" });
                // The name-route update overwrites the join restriction and adds the hidden flag
                // on the same list.
                _api.Put(R("properties"), new { MemberJoinRestriction = "Open", HiddenFromAddressListsEnabled = true });
                Assert.True((bool)_api.Get(Dl + "1/properties")["HiddenFromAddressListsEnabled"]);
                // A value outside the accepted join restrictions is rejected with BadRequest.
                _api.Put(Dl + "1/properties", new { MemberJoinRestriction = "Sometimes" });
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
            }
        }
    }
}
