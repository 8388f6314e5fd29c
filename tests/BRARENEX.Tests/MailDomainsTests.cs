/*
 * Tests mail domains, mailboxes, aliases and distribution lists through one Api that the
 * constructor seeds and each test disposes. The seed adds example.org, which later calls address
 * as domain 1 owned by customer 1, and its mailbox info as mailbox 1. Several checks ask the
 * mail-01 server directly through Remote to see that panel changes reached it. xUnit builds a new
 * instance per test, so each test starts from just that seed.
 */
using System.Linq;
using System.Net;
using Xunit;

namespace BRARENEX.Tests
{
    public class MailDomainsTests
    {
        /// <summary>
        /// Route prefix shared by every mail domain call; ids and sub-routes are appended to it.
        /// </summary>
        private const string Md = "mail-domains/";
        private readonly Api _api = new Api();

        public MailDomainsTests()
        {
            _api.Post(Md, new { MailDomainName = "example.org" });
            _api.Post(Md + "1/mailboxes", new { MailBoxName = "info", Password = "Secret123!" });
        }

        [Fact]
        public void Domains_are_added_once_found_imported_and_deleted_with_their_mailboxes()
        {
            using (_api)
            {
                Assert.Equal("example.org", (string)_api.Get(Md + "?SearchTerm=exam")["Items"].Single()["MailDomainName"]);
                Assert.Equal(1, (int)_api.Get(Md + "1")["CustomerId"]);
                // Differs from example.org only in case, yet still conflicts.
                _api.Post(Md, new { MailDomainName = "Example.org" });
                Assert.Equal(HttpStatusCode.Conflict, _api.Status);
                // Creates legacy.com with a mailbox bob only on mail-01, so the panel does not
                // list it yet.
                _api.Remote("mail-01", "New-MailDomain", new { Identity = "legacy.com" });
                _api.Remote("mail-01", "New-Mailbox", new { Identity = "bob@legacy.com", Domain = "legacy.com" });
                // A domain that is on the mail server but not in the panel still blocks a plain
                // add and must be imported instead.
                _api.Post(Md, new { MailDomainName = "legacy.com" });
                Assert.Equal(HttpStatusCode.Conflict, _api.Status);
                _api.Post(Md + "import", new { MailDomainName = "legacy.com" });
                // The import takes the domain in as id 2 together with the mailbox already on the
                // server.
                Assert.Equal("bob", (string)_api.Get(Md + "2/mailboxes")["Items"].Single()["MailBoxName"]);
                _api.Delete(Md + "1");
                // Deleting the domain also removed its mailboxes on mail-01.
                Assert.Empty(_api.Remote("mail-01", "Get-Mailbox", new { Domain = "example.org" }));
                _api.Get(Md + "1");
                Assert.Equal(HttpStatusCode.NotFound, _api.Status);
                // Importing a domain the server does not hold gives 404.
                _api.Post(Md + "import", new { MailDomainName = "nowhere.com" });
                Assert.Equal(HttpStatusCode.NotFound, _api.Status);
            }
        }

        [Fact]
        public void A_domain_is_transferred_to_a_customer_that_exists()
        {
            using (_api)
            {
                Assert.Equal(2, (int)_api.Put(Md + "1/transfer", new { CustomerId = 2 })["CustomerId"]);
                // Customer 9 does not exist, so the transfer gives 404.
                _api.Put(Md + "1/transfer", new { CustomerId = 9 });
                Assert.Equal(HttpStatusCode.NotFound, _api.Status);
            }
        }

        [Fact]
        public void A_mail_server_shows_its_domains_and_counts()
        {
            using (_api)
            {
                // Server 6 is the one holding the seeded domain, and it reports one mailbox for
                // it.
                Assert.Equal("example.org", (string)_api.Get("mail-server/6/mail-domains").Single()["MailDomainName"]);
                Assert.Equal(1, (int)_api.Get("servers/6/mail/info?MailDomainName=example.org")["MailboxCount"]);
                _api.Get("servers/2/mail/info");
                Assert.Equal(HttpStatusCode.NotFound, _api.Status);
            }
        }

        [Fact]
        public void Mailboxes_are_made_once_read_updated_and_deleted()
        {
            using (_api)
            {
                // Same name as the seeded mailbox, so 409.
                _api.Post(Md + "1/mailboxes", new { MailBoxName = "info", Password = "Secret123!" });
                Assert.Equal(HttpStatusCode.Conflict, _api.Status);
                _api.Put(Md + "1/mailboxes/1", new { DisplayName = "Info desk", QuotaMB = 500 });
                Assert.Equal("Info desk", (string)_api.Get(Md + "1/mailboxes?SearchTerm=desk")["Items"].Single()["DisplayName"]);
                // Read from mail-01, so the quota set above reached the server; the value comes
                // back as a long.
                Assert.Equal(500L, _api.Remote("mail-01", "Get-Mailbox", new { Identity = "info@example.org" })[0]["QuotaMB"]);
                _api.Delete(Md + "1/mailboxes/1");
                _api.Get(Md + "1/mailboxes/1");
                Assert.Equal(HttpStatusCode.NotFound, _api.Status);
            }
        }

        [Fact]
        public void Aliases_are_free_addresses_of_the_mailboxs_domain()
        {
            using (_api)
            {
                _api.Post(Md + "1/mailboxes/1/email-aliases", new { EmailAddress = "hello@example.org" });
                _api.Post(Md + "1/mailboxes/1/email-aliases", new { EmailAddress = "info@example.org" });
                Assert.Equal(HttpStatusCode.Conflict, _api.Status);
                // An alias must be on the mailbox's own domain, example.org here.
                _api.Post(Md + "1/mailboxes/1/email-aliases", new { EmailAddress = "hello@example.net" });
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
                Assert.Equal("hello@example.org", (string)_api.Get(Md + "1/mailboxes/1/email-aliases")["Items"].Single()["EmailAddress"]);
                _api.Delete(Md + "1/mailboxes/1/email-aliases/hello@example.org");
                // The alias was removed by the call above, so a second delete gives 404.
                _api.Delete(Md + "1/mailboxes/1/email-aliases/hello@example.org");
                Assert.Equal(HttpStatusCode.NotFound, _api.Status);
            }
        }

        [Fact]
        public void Lists_hold_addresses_of_the_mail_server()
        {
            using (_api)
            {
                _api.Post(Md + "1/distribution-lists", new { DistributionListName = "team", Members = new[] { "info@example.org" } });
                _api.Post(Md + "1/distribution-lists", new { DistributionListName = "bad", Members = new[] { "ghost@example.org" } });
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
                // The update sends no Members and the list reads back with none below, so members
                // not sent are dropped.
                _api.Put(Md + "1/distribution-lists/team", new { DistributionListName = "team", Description = "Staff" });
                Assert.Equal("Staff", (string)_api.Get(Md + "1/distribution-lists").Single()["Description"]);
                Assert.Empty(_api.Get(Md + "1/distribution-lists/team")["Members"]);
                _api.Delete(Md + "1/distribution-lists/team");
                _api.Get(Md + "1/distribution-lists/team");
                Assert.Equal(HttpStatusCode.NotFound, _api.Status);
            }
        }
    }
}
