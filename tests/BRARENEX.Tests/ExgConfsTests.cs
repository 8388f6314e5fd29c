/*
 * Tests the Exchange server-role configuration routes under the "exchange/2/" prefix: mailbox
 * databases, public folder mailboxes, ActiveSync policies and Outlook Anywhere. It also covers how
 * users and organizations are tied to databases, and the per-organization sync settings. Each test
 * makes its own Api inside a using block and seeds only what it needs. AddDatabases creates
 * databases for the assignment and placement tests. Results are checked both through the API and
 * on the Exchange side through Remote.
 */
using System.Linq;
using System.Net;
using Xunit;

namespace BRARENEX.Tests
{
    public class ExgConfsTests
    {
        /// <summary>
        /// Every server-role route in these tests goes through this prefix. The same routes under
        /// "exchange/1/" answer NotFound.
        /// </summary>
        private const string Role = "exchange/2/";

        /// <summary>
        /// Posts one database per name, one after another. The EDB path is built from the name, so
        /// DB01 becomes D:\DB01.edb. Names may repeat, and the caller then reads api.Status from
        /// the last post.
        /// </summary>
        private static void AddDatabases(Api api, params string[] names)
        {
            foreach (var name in names)
            {
                api.Post(Role + "mailbox-databases", new { MailboxDatabaseName = name, EdbFilePath = "D:\\" + name + ".edb" });
            }
        }

        [Fact]
        public void Mailbox_databases_are_added_updated_listed_and_deleted_on_the_exchange_server()
        {
            using (var api = new Api())
            {
                // The second DB02 is refused. Status holds Conflict because that post is the last
                // one AddDatabases makes.
                AddDatabases(api, "DB01", "DB02", "DB02");
                Assert.Equal(HttpStatusCode.Conflict, api.Status);
                api.Put(Role + "mailbox-databases", new { MailboxDatabaseName = "DB01", ProhibitSendReceiveQuota = "5GB" });
                Assert.Equal("5GB", (string)api.Remote("exchange-01", "Get-MailboxDatabase", new { Identity = "DB01" })[0]["ProhibitSendReceiveQuota"]);
                // Sorted by name in descending order with a page size of 1, the page holds DB02.
                // TotalCount still counts both stored databases; the refused duplicate is not
                // among them.
                var page = api.Get(Role + "mailbox-databases?SortColumn=MailboxDatabaseName&SortOrder=desc&PageSize=1");
                Assert.Equal(2, (int)page["TotalCount"]);
                Assert.Equal("DB02", (string)page["Items"].Single()["MailboxDatabaseName"]);
                api.Get("exchange/1/mailbox-databases");
                Assert.Equal(HttpStatusCode.NotFound, api.Status);

                api.Delete(Role + "mailbox-databases/DB01");
                // Deleting through the API also removes the database on Exchange. The second
                // delete of the same name answers NotFound.
                Assert.Empty(api.Remote("exchange-01", "Get-MailboxDatabase", new { Name = "DB01" }));
                api.Delete(Role + "mailbox-databases/DB01");
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
            }
        }

        [Fact]
        public void A_user_gets_default_and_archive_databases_and_a_database_exchange_lacks_fails_with_412()
        {
            using (var api = new Api())
            {
                AddDatabases(api, "DB01", "DB02");
                // Assigns user 1 a default database and an archive database in one call. On full
                // success the per-part results sit at the top level of the response.
                var result = api.Post("exchange/mailbox-databases/1/assign", new { AssignExgMailboxDatabases = new[] { "DB01" }, AssignExgArchiveMailboxDatabases = new[] { "DB02" } });
                Assert.Equal("Success", (string)result["assign2ArchiveResult"]["ErrorCode"]);
                var assigned = api.Get(Role + "mailbox-databases/1")["Items"];
                // UserIds lists users whose default database this is, and ArchiveUserIds lists
                // users whose archive database it is.
                Assert.Equal(new[] { 1 }, assigned.Single(d => (string)d["MailboxDatabaseName"] == "DB01")["UserIds"].Select(i => (int)i));
                Assert.Equal(new[] { 1 }, assigned.Single(d => (string)d["MailboxDatabaseName"] == "DB02")["ArchiveUserIds"].Select(i => (int)i));

                // DB09 does not exist. The call answers PreconditionFailed, and its per-part
                // results are wrapped under Data. The default part still succeeds while the
                // archive part reports PowerShellError.
                result = api.Post("exchange/mailbox-databases/1/assign", new { AssignExgMailboxDatabases = new[] { "DB02" }, AssignExgArchiveMailboxDatabases = new[] { "DB09" } });
                Assert.Equal(HttpStatusCode.PreconditionFailed, api.Status);
                Assert.Equal("Success", (string)result["Data"]["assign2DefaultResult"]["ErrorCode"]);
                Assert.Equal("PowerShellError", (string)result["Data"]["assign2ArchiveResult"]["ErrorCode"]);
                // DB02 is now the only database that lists any user, so the default reassignment
                // moved user 1 off DB01 and did not add a second default.
                Assert.Equal("DB02", (string)api.Get(Role + "mailbox-databases/1")["Items"].Single(d => d["UserIds"].Any())["MailboxDatabaseName"]);

                // Assigning for id 2 answers NotFound.
                api.Post("exchange/mailbox-databases/2/assign", new { AssignExgMailboxDatabases = new[] { "DB01" } });
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
            }
        }

        [Fact]
        public void New_mailboxes_and_archives_go_to_the_users_and_the_organizations_databases()
        {
            using (var api = new Api())
            {
                AddDatabases(api, "DB01", "DB02", "DB03");
                // The assignment for user id 1 is made before any user exists. The assertions
                // expect ann, the first user created, to pick it up.
                api.Post("exchange/mailbox-databases/1/assign", new { AssignExgMailboxDatabases = new[] { "DB01" }, AssignExgArchiveMailboxDatabases = new[] { "DB02" } });
                api.Post("organizations/active-directory", new { SystemName = "contoso" });
                api.Post("organizations/exchange", new { SystemName = "contoso" });
                foreach (var name in new[] { "ann", "bob" })
                {
                    var user = (int)api.Post("active-directory/users", new { OrganizationId = 1, SystemName = name, Password = "Secret123!" })["Id"];
                    var mailbox = (int)api.Post("exchange/mailboxes", new { ObjectId = user })["ExgMailboxId"];
                    api.Post("exchange/mailboxes/" + mailbox + "/archive-mailbox", new { ArchiveName = "Old" });
                    // The organization default is set inside the loop, after each mailbox. ann's
                    // mailbox comes before it and bob's mailbox after it. The expected result is
                    // that ann gets her per-user databases and bob gets the organization default
                    // DB03.
                    api.Put("exchange/organizations-settings/1", new { MailboxDatabaseName = "DB03" });
                }
                var ann = api.Remote("exchange-01", "Get-Mailbox", new { Identity = "ann" })[0];
                // The order is ann's default database, ann's archive database, then bob's default
                // database.
                Assert.Equal(new object[] { "DB01", "DB02", "DB03" }, new[] { ann["Database"], ann["ArchiveDatabase"], api.Remote("exchange-01", "Get-Mailbox", new { Identity = "bob" })[0]["Database"] });
            }
        }

        [Fact]
        public void Public_folder_mailboxes_are_added_updated_listed_and_deleted_on_the_exchange_server()
        {
            using (var api = new Api())
            {
                api.Post(Role + "public-folder-mailboxes", new { PfMailboxName = "PF01", MailboxDatabaseName = "DB01" });
                // PF02 is created without a mailbox database name.
                api.Post(Role + "public-folder-mailboxes", new { PfMailboxName = "PF02" });
                api.Post(Role + "public-folder-mailboxes", new { PfMailboxName = "PF02" });
                Assert.Equal(HttpStatusCode.Conflict, api.Status);
                api.Put(Role + "public-folder-mailboxes", new { PfMailboxName = "PF02", IsExcludedFromServingHierarchy = true });
                Assert.True((bool)api.Remote("exchange-01", "Get-Mailbox", new { Identity = "PF02" })[0]["IsExcludedFromServingHierarchy"]);
                // The listing under the "exchange/0/" prefix returns both public folder mailboxes.
                Assert.Equal(2, api.Get("exchange/0/public-folder-mailboxes").Count());

                api.Delete(Role + "public-folder-mailboxes/PF01");
                Assert.Equal("PF02", (string)api.Get(Role + "public-folder-mailboxes").Single()["PfMailboxName"]);
                // No public folder mailbox is named "assign", so the delete answers NotFound.
                api.Delete(Role + "public-folder-mailboxes/assign");
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
            }
        }

        [Fact]
        public void Public_folder_mailboxes_assigned_to_a_user_are_all_that_user_sees()
        {
            using (var api = new Api())
            {
                api.Post(Role + "public-folder-mailboxes", new { PfMailboxName = "PF01" });
                api.Post(Role + "public-folder-mailboxes", new { PfMailboxName = "PF02" });
                // The assign call returns the mailboxes it assigned, which is 2 here.
                Assert.Equal(2, api.Put(Role + "public-folder-mailboxes/assign", new { UserId = 2, PfMailboxNames = new[] { "PF01", "PF02" } }).Count());
                // A second assignment for the same user replaces the first. The customer token
                // then sees only PF02, not the full list of two.
                api.Put(Role + "public-folder-mailboxes/assign", new { UserId = 2, PfMailboxNames = new[] { "PF02" } });
                Assert.Equal("PF02", (string)api.Get("exchange/0/public-folder-mailboxes", Api.CustomerToken).Single()["PfMailboxName"]);
                // The per-user route for user 2 lists exactly one assigned mailbox.
                Assert.Single(api.Get(Role + "public-folder-mailboxes/2"));
                // PF09 does not exist, so the assignment answers NotFound.
                api.Put(Role + "public-folder-mailboxes/assign", new { UserId = 2, PfMailboxNames = new[] { "PF09" } });
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
            }
        }

        [Fact]
        public void Activesync_policies_are_added_updated_read_made_default_and_deleted()
        {
            using (var api = new Api())
            {
                api.Post(Role + "activesync-policies", new { Name = "Strict", DevicePasswordEnabled = true });
                api.Post(Role + "activesync-policies", new { Name = "Open" });
                // A second policy with the same name answers Conflict.
                api.Post(Role + "activesync-policies", new { Name = "Open" });
                Assert.Equal(HttpStatusCode.Conflict, api.Status);
                api.Put(Role + "activesync-policies", new { Name = "Open", MinDevicePasswordLength = 4 });
                Assert.Equal(4, (int)api.Get(Role + "activesync-policies/Open")["MinDevicePasswordLength"]);
                // Making Open the default takes the flag away from Strict, so exactly one policy
                // reports IsDefault afterwards.
                api.Put(Role + "activesync-policies/set-default", new { Name = "Strict" });
                api.Put(Role + "activesync-policies/set-default", new { Name = "Open" });
                Assert.Equal("Open", (string)api.Get(Role + "activesync-policies").Single(p => (bool)p["IsDefault"])["Name"]);

                api.Delete(Role + "activesync-policies/Strict");
                Assert.Single(api.Get(Role + "activesync-policies"));
                // A GET on the set-default path answers NotFound.
                api.Get(Role + "activesync-policies/set-default");
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
            }
        }

        [Fact]
        public void Outlook_anywhere_of_the_cas_servers_is_read_and_updated()
        {
            using (var api = new Api())
            {
                // Two CAS servers are expected, one Outlook Anywhere entry each.
                Assert.Equal(2, api.Get(Role + "outlook-anywhere").Count());
                api.Put(Role + "outlook-anywhere", new { Server = "exchange-02", HostName = "mail.contoso.com", SSLOffloading = true });
                Assert.Equal("mail.contoso.com", (string)api.Get(Role + "outlook-anywhere/exchange-02").Single()["HostName"]);
                // The HostName set for exchange-02 is what Exchange reports as ExternalHostname,
                // and it is read through exchange-01 with the server-qualified identity.
                Assert.Equal("mail.contoso.com", (string)api.Remote("exchange-01", "Get-OutlookAnywhere", new { Identity = "exchange-02\\Rpc (Default Web Site)" })[0]["ExternalHostname"]);
                api.Get(Role + "outlook-anywhere/exchange-09");
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
            }
        }

        [Fact]
        public void Organizations_exchange_sync_settings_are_listed_saved_and_synced()
        {
            using (var api = new Api())
            {
                foreach (var name in new[] { "contoso", "fabrikam" })
                {
                    api.Post("organizations/active-directory", new { SystemName = name });
                    api.Post("organizations/exchange", new { SystemName = name });
                }
                // plain has only a directory organization and no Exchange organization, so it is
                // left out of the settings listing, and TotalCount stays 2.
                api.Post("organizations/active-directory", new { SystemName = "plain" });
                Assert.Equal(2, (int)api.Get("exchange/organizations-settings")["TotalCount"]);
                AddDatabases(api, "DB01", "DB02");
                api.Put("exchange/organizations-settings/1", new { MailboxDatabaseName = "DB01" });
                api.Put("exchange/organizations-settings/2/resource-sync", new { IsResourceSync = true });
                // The user is created directly in the directory, bypassing the API. The ad-sync
                // that follows brings it in, which gives a UsersCount of 1.
                api.Remote("ad-01", "New-ADUser", new { Identity = "ann", Name = "ann", Organization = "contoso", Path = "OU=contoso", Type = "User" });
                api.Put("exchange/organizations-settings/1/ad-sync", new { IsADSync = true });
                Assert.Equal(1, (int)api.Get("organizations/1/stats")["UsersCount"]);
                // The mailbox is placed in DB02 directly on Exchange. contoso's stored setting
                // still names DB01 at this point.
                api.Remote("exchange-01", "New-Mailbox", new { Identity = "ann", Organization = "contoso", Database = "DB02" });
                // The sync is sent with a null body. Afterwards the stored database name is DB02,
                // so the sync takes its value from Exchange and overwrites DB01.
                api.Put("exchange/organizations-settings/1/mailboxdb-sync", null);

                var contoso = api.Get("exchange/organizations-settings/1");
                Assert.Equal("DB02", (string)contoso["MailboxDatabaseName"]);
                Assert.True((bool)contoso["IsADSync"]);
                Assert.True((bool)api.Get("exchange/organizations-settings?SearchTerm=fab")["Items"].Single()["IsResourceSync"]);
                // Organization 3 is plain, which has no Exchange settings, so the route answers
                // NotFound.
                api.Get("exchange/organizations-settings/3");
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
            }
        }
    }
}
