/*
 * Runs every public folder action against both the exchange and office365 prefixes, each paired
 * with its own server. xUnit builds a new instance for each test, so _api and the contoso
 * organization that the constructor seeds are fresh each time. Each test disposes _api through
 * using. Because every test starts empty, the first folder added gets id 1, and tests address it
 * as prefix + "1".
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRARENEX.Tests
{
    /// <summary>
    /// Exchange and Office 365 public folders: each action runs on both (prefix, server).
    /// </summary>
    public class PublicFolderTests
    {
        private const string Exg = "exchange/public-folders/";
        private const string O365 = "office365/public-folders/";
        private readonly Api _api = new Api();

        public PublicFolderTests()
        {
            DistributionListTests.Contoso(_api);
        }

        /// <summary>
        /// Adds a folder for organization 1, the seeded contoso, owned by alice. server and
        /// secondary choose the target server and an extra mail domain. A failed call still
        /// returns, so callers check _api.Status.
        /// </summary>
        private JToken Add(string prefix, string name = "Sales", string server = "exchange-01", string secondary = null)
        {
            return _api.Post(prefix, new { RecipientOrganizationId = 1, SmtpIpAddress = server, PFName = name, PFOwner = "alice", SecondaryMailDomain = secondary });
        }

        /// <summary>
        /// Builds a Recipients body in which each name becomes an address at contoso.panel.local.
        /// </summary>
        private static object Senders(params string[] names)
        {
            return new { Recipients = names.Select(n => new { Email = n + "@contoso.panel.local" }) };
        }

        [Theory]
        [InlineData(Exg, "exchange-01")]
        [InlineData(O365, "o365-01")]
        public void A_folder_is_made_mail_enabled_found_read_and_deleted(string prefix, string server)
        {
            using (_api)
            {
                Assert.Equal("sales@contoso.panel.local", (string)Add(prefix)["PrimarySmtpAddress"]);
                Assert.Equal("\\contoso\\Sales", (string)_api.Remote(server, "Get-PublicFolder", new { Identity = "\\contoso\\Sales" })[0]["Identity"]);
                Assert.Equal(1, (int)_api.Get(prefix + "?SearchTerm=sal")["TotalCount"]);
                Assert.Equal("Sales", (string)_api.Get(prefix + "1")["Name"]);
                // Adding a folder with the same name again is a Conflict.
                Add(prefix);
                Assert.Equal(HttpStatusCode.Conflict, _api.Status);
                _api.Delete(prefix + "1");
                Assert.Equal(HttpStatusCode.OK, _api.Status);
                // Deleting removes the mail-enabled folder from the server, and reading it
                // afterwards is NotFound.
                Assert.Empty(_api.Remote(server, "Get-MailPublicFolder", new { }));
                _api.Get(prefix + "1");
                Assert.Equal(HttpStatusCode.NotFound, _api.Status);
            }
        }

        [Theory]
        [InlineData(Exg, "general-properties", "MaxItemSize", "10MB", "10XB")]
        [InlineData(O365, "general-properties", "MaxItemSize", "10MB", "10XB")]
        [InlineData(Exg, "advanced-properties", "ProhibitPostQuota", "2GB", "lots")]
        [InlineData(O365, "advanced-properties", "ProhibitPostQuota", "2GB", "lots")]
        public void Properties_are_set_on_the_folder_and_read(string prefix, string path, string property, string value, string wrong)
        {
            using (_api)
            {
                Add(prefix);
                // A JObject lets the theory choose the property name. AgeLimit goes along to show
                // that several properties are set in one call. A malformed size such as "10XB" or
                // "lots" is BadRequest.
                _api.Put(prefix + "1/" + path, new JObject { [property] = value, ["AgeLimit"] = 30 });
                Assert.Equal(HttpStatusCode.OK, _api.Status);
                Assert.Equal(value, (string)_api.Get(prefix + "1/" + path)[property]);
                _api.Put(prefix + "1/" + path, new JObject { [property] = wrong });
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
            }
        }

        [Theory]
        [InlineData(Exg)]
        [InlineData(O365)]
        public void Client_permissions_are_granted_to_recipients(string prefix)
        {
            using (_api)
            {
                Add(prefix);
                _api.Put(prefix + "1/permissions", new { User = "bob@contoso.panel.local", AccessRights = "rl" });
                // Permissions are keyed by user name without the domain: bob, granted by address,
                // is listed as "bob". The owner holds rwidpsa and Default holds l.
                var permissions = _api.Get(prefix + "1/permissions")["Permissions"].ToDictionary(p => (string)p["User"], p => (string)p["AccessRights"]);
                Assert.Equal("rwidpsa", permissions["alice"]);
                Assert.Equal("l", permissions["Default"]);
                Assert.Equal("rl", permissions["bob"]);
                // Granting to a name that isn't a recipient of the organization is BadRequest.
                _api.Put(prefix + "1/permissions", new { User = "nobody", AccessRights = "r" });
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
            }
        }

        [Theory]
        [InlineData(Exg, "accepted-senders")]
        [InlineData(O365, "accepted-senders")]
        [InlineData(Exg, "rejected-senders")]
        [InlineData(O365, "rejected-senders")]
        public void Sender_lists_take_the_organizations_recipients(string prefix, string path)
        {
            using (_api)
            {
                Add(prefix);
                var senders = prefix + "1/" + path;
                // PUT adds senders and DELETE with a body removes them, leaving bob. The two
                // sender lists answer in different shapes, an array of Email entries or an object
                // with Value, so the check reads either.
                _api.Put(senders, Senders("alice", "bob"));
                _api.Send(HttpMethod.Delete, senders, Senders("alice"));
                var list = _api.Get(senders);
                Assert.Equal("bob@contoso.panel.local", list is JArray ? (string)list.Single()["Email"] : (string)list["Value"]);
                // A sender outside the organization is BadRequest, and removing a sender who is
                // already gone is NotFound.
                _api.Put(senders, Senders("nobody"));
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
                _api.Send(HttpMethod.Delete, senders, Senders("alice"));
                Assert.Equal(HttpStatusCode.NotFound, _api.Status);
            }
        }

        [Theory]
        [InlineData(Exg)]
        [InlineData(O365)]
        public void Addresses_of_the_organizations_domains_are_added_and_deleted(string prefix)
        {
            using (_api)
            {
                Add(prefix);
                _api.Post(prefix + "1/email-addresses", new { EmailAddresses = new[] { "info@contoso.panel.local" } });
                Assert.Equal(HttpStatusCode.Created, _api.Status);
                Assert.Contains("info@contoso.panel.local", _api.Get(prefix + "1/email-addresses")["EmailAddresses"].Values<string>());
                _api.Delete(prefix + "1/email-addresses?EmailAddresses=info@contoso.panel.local");
                Assert.Equal(new[] { "sales@contoso.panel.local" }, _api.Get(prefix + "1/email-addresses")["EmailAddresses"].Values<string>());
                _api.Post(prefix + "1/email-addresses", new { EmailAddresses = new[] { "info@fabrikam.com" } });
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
            }
        }

        [Theory]
        [InlineData(Exg)]
        [InlineData(O365)]
        public void Mail_is_forwarded_to_a_recipient(string prefix)
        {
            using (_api)
            {
                Add(prefix);
                // The forwarding target must be a recipient of the organization; an outside
                // address is BadRequest.
                var forwarding = _api.Put(prefix + "1/forwarding-address", new { ForwardingServer = "bob@contoso.panel.local", ForwardingAddress = "bob@contoso.panel.local" });
                Assert.Equal("bob@contoso.panel.local", (string)forwarding["ForwardingAddress"]);
                Assert.Equal("bob@contoso.panel.local", (string)_api.Get(prefix + "1/forwarding-address")["ForwardingAddress"]);
                _api.Put(prefix + "1/forwarding-address", new { ForwardingServer = "nobody@x.com", ForwardingAddress = "nobody@x.com" });
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
            }
        }

        [Theory]
        [InlineData(Exg, "exchange-01")]
        [InlineData(O365, "o365-01")]
        public void A_folder_is_mail_disabled_and_enabled_once(string prefix, string server)
        {
            using (_api)
            {
                Add(prefix);
                // Mail-disabling removes the mail folder from the server. While the folder is
                // disabled, its email-addresses route is NotFound.
                _api.Put(prefix + "1/enable-disable", new { MailEnabled = false });
                Assert.Empty(_api.Remote(server, "Get-MailPublicFolder", new { }));
                _api.Get(prefix + "1/email-addresses");
                Assert.Equal(HttpStatusCode.NotFound, _api.Status);
                // Each state change is allowed once: disabling again is PreconditionFailed.
                // Enabling reports IsSuccess and brings back exactly one mail folder.
                _api.Put(prefix + "1/enable-disable", new { MailEnabled = false });
                Assert.Equal(HttpStatusCode.PreconditionFailed, _api.Status);
                Assert.True((bool)_api.Put(prefix + "1/enable-disable", new { MailEnabled = true })["IsSuccess"]);
                Assert.Single(_api.Remote(server, "Get-MailPublicFolder", new { }));
            }
        }

        [Fact]
        public void An_office365_folder_of_an_organization_without_exchange_takes_the_tenants_domain()
        {
            using (_api)
            {
                // This is organization 2. It has no exchange service, so its office365 folder
                // takes the tenant domain fabrikam.onmicrosoft.com. The name "Board R" becomes
                // boardr, lowercased with the space dropped.
                _api.Post("organizations/active-directory", new { SystemName = "fabrikam" });
                _api.Post("active-directory/users", new { OrganizationId = 2, SystemName = "dora", Password = "Secret123!" });
                var folder = _api.Post(O365, new { RecipientOrganizationId = 2, PFName = "Board R", PFOwner = "dora" });
                Assert.Equal("boardr@fabrikam.onmicrosoft.com", (string)folder["PrimarySmtpAddress"]);
                _api.Post(O365 + folder["Id"] + "/email-addresses", new { EmailAddresses = new[] { "info-r@fabrikam.onmicrosoft.com" } });
                Assert.Equal(HttpStatusCode.Created, _api.Status);
            }
        }

        [Fact]
        public void A_folder_needs_a_server_of_its_role_an_owner_and_domains_of_the_organization()
        {
            using (_api)
            {
                // The server is checked first: an unknown address is NotFound, and a server of the
                // other role is BadRequest. A secondary domain the organization doesn't own is
                // also BadRequest.
                Add(Exg, "Sales", "nowhere");
                Assert.Equal(HttpStatusCode.NotFound, _api.Status);
                Add(Exg, "Sales", "o365-01");
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
                Add(Exg, "Sales", "exchange-01", "fabrikam.com");
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
                // Once contoso.com is a suffix of organization 1 it is accepted as the secondary
                // domain. The folder then holds the primary address first and the contoso.com
                // address after it.
                _api.Put("organizations/1/suffixes", new { Suffix = "contoso.com" });
                Assert.Equal(new[] { "sales@contoso.panel.local", "sales@contoso.com" },
                    _api.Get(Exg + (int)Add(Exg, "Sales", "exchange-01", "contoso.com")["Id"] + "/email-addresses")["EmailAddresses"].Values<string>());
                // Folders are kept per prefix: none exists under office365, so id 1 there is
                // NotFound.
                _api.Get(O365 + "1");
                Assert.Equal(HttpStatusCode.NotFound, _api.Status);
                _api.Put(Exg + "9/permissions", new { User = "bob", AccessRights = "r" });
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
            }
        }
    }
}
