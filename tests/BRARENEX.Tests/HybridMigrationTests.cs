/*
 * Tests the Office 365 hybrid migration routes against a fresh Api that the constructor seeds and
 * each test disposes through its using block. The seed creates an Active Directory organization
 * and an Exchange organization, both named contoso, and gives two users mailboxes. It then adds an
 * endpoint OnPrem and a batch Wave1 holding both users. Each test drives that batch or endpoint
 * and checks the HTTP status or what the o365-01 server reports. xUnit builds a new instance per
 * test, so every test starts from the same seed.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;

namespace BRARENEX.Tests
{
    public class HybridMigrationTests
    {
        private readonly Api _api = new Api();

        public HybridMigrationTests()
        {
            _api.Post("organizations/active-directory", new { SystemName = "contoso" });
            _api.Post("organizations/exchange", new { SystemName = "contoso" });
            foreach (var name in new[] { "alice", "bob" })
            {
                // The user goes into organization 1, the Active Directory organization posted just
                // above, and its returned Id is the ObjectId the mailbox call takes.
                var user = _api.Post("active-directory/users", new { OrganizationId = 1, SystemName = name, Password = "Secret123!" });
                _api.Post("exchange/mailboxes", new { ObjectId = (int)user["Id"] });
            }
            _api.Post("office365/migration-endpoint", new { Organization = "contoso", EndpointName = "OnPrem" });
            // alice is given by bare name and bob by full address, so the batch must accept both
            // forms.
            _api.Post("office365/migration-batch", new { Organization = "contoso", BatchName = "Wave1", EndpointName = "OnPrem", Users = new[] { "alice", "bob@contoso.panel.local" } });
        }

        /// <summary>
        /// Body that names the contoso batch; the start, complete and delete calls all identify a
        /// batch this way.
        /// </summary>
        private static object Batch(string name = "Wave1")
        {
            return new { Organization = "contoso", BatchName = name };
        }

        [Fact]
        public void An_endpoint_on_the_exchange_server_is_made_once_and_listed()
        {
            using (_api)
            {
                Assert.Equal("exchange-01.panel.local", (string)_api.Get("office365/migration-endpoint?Organization=contoso").Single()["RemoteServer"]);
                // Only the case differs from OnPrem, so the Conflict shows endpoint names are
                // matched without regard to case.
                _api.Post("office365/migration-endpoint", new { Organization = "contoso", EndpointName = "onprem" });
                Assert.Equal(HttpStatusCode.Conflict, _api.Status);
            }
        }

        [Fact]
        public void A_batch_is_made_started_once_completed_and_removed()
        {
            using (_api)
            {
                Assert.Equal("Created", (string)_api.Get("office365/migration-batch?Organization=contoso").Single()["Status"]);
                _api.Put("office365/migration-batch/start", Batch());
                // Starting a batch that is already started must give 412 rather than succeed
                // again.
                _api.Put("office365/migration-batch/start", Batch());
                Assert.Equal(HttpStatusCode.PreconditionFailed, _api.Status);
                _api.Put("office365/migration-batch/complete", Batch());
                Assert.Equal("Completed", (string)_api.Get("office365/migration-batch?Organization=contoso")[0]["Status"]);
                _api.Send(HttpMethod.Delete, "office365/migration-batch/Wave1", Batch());
                // Asks o365-01 directly, which shows the delete reached that server and not only
                // the panel's list.
                Assert.Empty(_api.Remote("o365-01", "Get-MigrationBatch", new { Organization = "contoso" }));
                // carol has no user or mailbox here, so a batch naming her is refused with 400.
                _api.Post("office365/migration-batch", new { Organization = "contoso", BatchName = "Wave2", EndpointName = "OnPrem", Users = new[] { "carol" } });
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
            }
        }

        [Fact]
        public void Users_of_a_batch_are_listed_and_removed()
        {
            using (_api)
            {
                _api.Send(HttpMethod.Delete, "office365/migration-batch/users/alice", Batch());
                Assert.Equal(new[] { "bob@contoso.panel.local" }, _api.Get("office365/migration-batch/users?Organization=contoso&BatchName=Wave1").Select(u => (string)u));
                // alice is already gone, so a repeated removal gives 404.
                _api.Send(HttpMethod.Delete, "office365/migration-batch/users/alice", Batch());
                Assert.Equal(HttpStatusCode.NotFound, _api.Status);
            }
        }
    }
}
