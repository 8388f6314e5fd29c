/*
 * Runs the organization endpoints end to end, with a fresh Api per test. Each test creates
 * organizations over HTTP, then checks listings, details, imports, adding and deleting services,
 * profile defaults, directory sync and UPN suffixes. The outcome of every call is read afterwards
 * from api.Status, so a Status assertion must come straight after the call it checks. Api.Remote
 * reads or changes state directly on a named server (ad-01, exchange-01, skype-01). This lets a
 * test plant objects the panel must discover, or confirm what the panel did there.
 */
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRARENEX.Tests
{
    public class OrganizationsTests
    {
        /// <summary>
        /// Posts a directory organization and returns the Id from the response. OrganizationName is
        /// the same on every call, so only systemName tells two calls apart. The token decides
        /// whose organization it becomes: the admin's by default, or the customer's when
        /// Api.CustomerToken is passed.
        /// </summary>
        private static int AddDirectory(Api api, string systemName = "contoso", string token = Api.AdminToken)
        {
            return (int)api.Post("organizations/active-directory", new { SystemName = systemName, OrganizationName = "Contoso Ltd" }, token)["Id"];
        }

        [Fact]
        public void The_overview_lists_organizations_and_details_merge_every_server_role()
        {
            using (var api = new Api())
            {
                var id = AddDirectory(api);
                // Only contoso gets an exchange service below, so two directory organizations but
                // one exchange organization must exist for the Type filter to be meaningful.
                AddDirectory(api, "fabrikam");
                api.Post("organizations/exchange", new { SystemName = "contoso" });
                var exchange = api.Get("organizations?Type=Exchange");
                Assert.Equal("contoso", (string)exchange["Items"].Single()["SystemName"]);
                // TotalCount counts every match, not the page: with PageSize=1 it still reports
                // both organizations.
                Assert.Equal(2, (int)api.Get("organizations?SortColumn=SystemName&SortOrder=desc&PageSize=1")["TotalCount"]);

                var details = api.Get("organizations/" + id);
                // Details merge every server role into nine entries, whether or not the
                // organization uses it. Two are marked assigned, matching the directory and
                // exchange services contoso has, and the first entry's Name is an empty string.
                var roles = details["OrganizationStats"]["ResourceDetails"]["ServerResourcesDetails"]["ServerResourceRoles"];
                Assert.Equal(9, roles.Count());
                Assert.Equal(2, roles.Count(r => (bool)r["IsAssigned"]));
                Assert.Equal("", (string)roles[0]["Name"]);
                Assert.Equal("exchange-01", (string)details["ServerResourceReports"].Single(r => (string)r["RoleName"] == "Exchange")["ServerName"]);
                // The stats response nests the organization itself under "Organization".
                Assert.Equal("contoso", (string)api.Get("organizations/" + id + "/stats")["Organization"]["SystemName"]);
            }
        }

        [Fact]
        public void A_customer_reaches_only_its_own_organizations_and_its_reports_hide_server_names()
        {
            using (var api = new Api())
            {
                var admins = AddDirectory(api);
                // Created with the customer token, so this organization belongs to the customer
                // while the one above belongs to the admin.
                var own = AddDirectory(api, "tailspin", Api.CustomerToken);
                Assert.Equal("tailspin", (string)api.Get("organizations", Api.CustomerToken)["Items"].Single()["SystemName"]);
                // An organization the customer doesn't own answers NotFound, the same as one that
                // doesn't exist.
                api.Get("organizations/" + admins, Api.CustomerToken);
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
                // For a customer caller the report keeps the entry but blanks ServerName to an
                // empty string.
                Assert.Equal("", (string)api.Get("organizations/" + own, Api.CustomerToken)["ServerResourceReports"][0]["ServerName"]);
                // The admin sees both organizations, but IsOrganizationView=true narrows the
                // admin's count to one.
                Assert.Equal(2, (int)api.Get("organizations")["TotalCount"]);
                Assert.Equal(1, (int)api.Get("organizations?IsOrganizationView=true")["TotalCount"]);
            }
        }

        [Fact]
        public void An_existing_organization_is_imported_with_its_directory_objects_and_exchange()
        {
            using (var api = new Api())
            {
                // Import reads an organization that already exists on the servers, with its users,
                // units, groups and exchange setup. The search below finds it by the partial term
                // "north".
                api.Post("organizations/import", new { SystemName = "northwind" });
                var organization = api.Get("organizations?SearchTerm=north")["Items"].Single();
                Assert.True((bool)organization["IsExchange"]);
                var id = (int)organization["Id"];
                var stats = api.Get("organizations/" + id + "/stats");
                Assert.Equal(2, (int)stats["UsersCount"]);
                Assert.Equal(1, (int)stats["OrganizationalUnitsCount"]);
                // The imported group carries both members' ids and a ManagedById, so membership
                // and manager links survive the import.
                var group = api.Get("organizations/" + id + "/groups")["Items"].Single();
                Assert.Equal(2, group["MemberIds"].Count());
                Assert.NotNull((int?)group["ManagedById"]);

                // Importing the same system name twice is a Conflict, and importing a directory
                // that the server doesn't have is NotFound.
                api.Post("organizations/import", new { SystemName = "northwind" });
                Assert.Equal(HttpStatusCode.Conflict, api.Status);
                api.Post("organizations/active-directory/import", new { SystemName = "nowhere" });
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
            }
        }

        [Fact]
        public void An_exchange_organization_is_added_listed_transferred_and_deleted()
        {
            using (var api = new Api())
            {
                var id = (int)api.Post("organizations/exchange", new { SystemName = "contoso" })["Id"];
                Assert.Single(api.Get("organizations/exchange")["Items"]);
                // Two mailboxes are created directly on the server. Only the one at
                // contoso.panel.local is listed below; the one at contoso.com is left out.
                api.Remote("exchange-01", "New-Mailbox", new { Identity = "admin-contoso", Organization = "contoso", PrimarySmtpAddress = "admin@contoso.panel.local" });
                api.Remote("exchange-01", "New-Mailbox", new { Identity = "info-contoso", Organization = "contoso", PrimarySmtpAddress = "info@contoso.com" });
                Assert.Equal("admin-contoso", (string)api.Get("organizations/" + id + "/exchange/mailboxes").Single()["Identity"]);

                // The organization is removed behind the panel's back. Transfer then recreates it
                // on exchange-01 with the contoso.panel.local domain.
                api.Remote("exchange-01", "Remove-Organization", new { Identity = "contoso" });
                api.Put("organizations/exchange/transfer", new { });
                Assert.Equal("contoso.panel.local", (string)api.Remote("exchange-01", "Get-Organization", new { Identity = "contoso" })[0]["DomainName"]);

                api.Delete("organizations/" + id + "/exchange");
                Assert.Equal(HttpStatusCode.OK, api.Status);
                // Deleting is one-time: the repeat is NotFound, and the organization is gone from
                // exchange-01.
                api.Delete("organizations/" + id + "/exchange");
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
                Assert.Empty(api.Remote("exchange-01", "Get-Organization", new { Name = "contoso" }));
            }
        }

        [Fact]
        public void A_sharepoint_organization_is_added_listed_deleted_and_a_site_imported()
        {
            using (var api = new Api())
            {
                var id = (int)api.Post("organizations/sharepoint", new { SystemName = "contoso" })["Id"];
                Assert.Equal("https://sharepoint-01.panel.local/sites/contoso", (string)api.Get("organizations/sharepoint")["Items"].Single()["SharePointUrl"]);
                api.Delete("organizations/" + id + "/sharepoint");
                Assert.Empty(api.Get("organizations/sharepoint")["Items"]);

                api.Post("organizations/sharepoint/import", new { SystemName = "northwind", Url = "https://sharepoint-01.panel.local/sites/northwind" });
                Assert.Equal("northwind", (string)api.Get("organizations/sharepoint")["Items"].Single()["SystemName"]);
                // Import needs a site that exists at the given URL; /sites/none is NotFound.
                api.Post("organizations/sharepoint/import", new { SystemName = "northwind", Url = "https://sharepoint-01.panel.local/sites/none" });
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
            }
        }

        [Fact]
        public void A_skype_organization_is_added_listed_deleted_and_a_sip_domain_imported()
        {
            using (var api = new Api())
            {
                var id = (int)api.Post("organizations/skype", new { SystemName = "contoso", SipDomain = "contoso.com" })["Id"];
                // A SIP domain belongs to one organization only. A second organization asking for
                // contoso.com is a Conflict, and the list keeps one entry.
                api.Post("organizations/skype", new { SystemName = "fabrikam", SipDomain = "contoso.com" });
                Assert.Equal(HttpStatusCode.Conflict, api.Status);
                Assert.Equal("contoso.com", (string)api.Get("organizations/skype")["Items"].Single()["SipDomain"]);
                api.Delete("organizations/" + id + "/skype");
                // Deleting the skype service also removes the organization's SIP domain from
                // skype-01.
                Assert.Empty(api.Remote("skype-01", "Get-CsSipDomain", new { Organization = "contoso" }));

                // Skype import identifies the organization by OrganizationName, unlike the other
                // imports, which take SystemName.
                api.Post("organizations/skype/import", new { OrganizationName = "northwind", SipDomain = "northwind.example" });
                Assert.Equal("northwind.example", (string)api.Get("organizations/skype")["Items"].Single()["SipDomain"]);
            }
        }

        [Fact]
        public void Profile_defaults_are_added_then_updated_and_fill_new_users()
        {
            using (var api = new Api())
            {
                var organizationId = AddDirectory(api);
                var id = (int)api.Put("organizations/profile-defaults", new { Company = "Contoso", City = "Oslo" })["Id"];
                // PUT on profile-defaults updates in place: the second call returns the same Id
                // with new values.
                Assert.Equal(id, (int)api.Put("organizations/profile-defaults", new { Company = "Contoso AS", City = "Bergen" })["Id"]);
                // A new user takes the defaults for fields it leaves out (Company becomes "Contoso
                // AS"). A field it sends wins over the default (City stays "Tromso", not
                // "Bergen").
                var user = api.Post("active-directory/users", new { OrganizationId = organizationId, SystemName = "carol", Password = "Secret123!", City = "Tromso" });
                Assert.Equal("Contoso AS", (string)user["Company"]);
                Assert.Equal("Tromso", (string)user["City"]);
            }
        }

        [Fact]
        public void A_directory_organization_gets_units_syncs_and_is_deleted_after_its_services()
        {
            using (var api = new Api())
            {
                var id = AddDirectory(api);
                api.Post("organizations/" + id + "/active-directory/sub-ou", new { OrganizationId = id, SystemName = "Sales" });
                // A sub-OU is not an organization of its own: the directory list still holds one
                // item. On ad-01 it appears as OU=Sales,OU=contoso.
                Assert.Single(api.Get("organizations/active-directory")["Items"]);
                Assert.Equal("Sales", (string)api.Remote("ad-01", "Get-ADOrganizationalUnit", new { Identity = "OU=Sales,OU=contoso" })[0]["Name"]);

                // A user made directly on ad-01 is picked up only by trigger-sync, which reports
                // it as Added 1, Updated 0. Removing it on the server then syncs as Removed 1.
                api.Remote("ad-01", "New-ADUser", new { Identity = "dave", Name = "dave", Organization = "contoso", Path = "OU=Sales,OU=contoso", Type = "User", Enabled = true });
                var sync = api.Put("organizations/" + id + "/trigger-sync", null);
                Assert.Equal(1, (int)sync["Added"]);
                Assert.Equal(0, (int)sync["Updated"]);
                Assert.Equal("dave", (string)api.Get("organizations/" + id + "/existing-users")["Items"].Single()["SystemName"]);
                api.Remote("ad-01", "Remove-ADUser", new { Identity = "dave" });
                Assert.Equal(1, (int)api.Put("organizations/" + id + "/trigger-sync", null)["Removed"]);

                // The user, group and membership don't block deleting the directory. Only the
                // skype service does, giving PreconditionFailed until it is deleted first.
                var user = api.Post("active-directory/users", new { OrganizationId = id, SystemName = "erin", Password = "Secret123!" })["Id"];
                var group = api.Post("active-directory/groups", new { OrganizationId = id, SystemName = "staff" })["Id"];
                api.Put("organizations/" + id + "/group/members", new { ObjectIds = new[] { user }, DestId = group });
                api.Post("organizations/skype", new { SystemName = "contoso", SipDomain = "contoso.com" });
                api.Delete("organizations/" + id + "/active-directory");
                Assert.Equal(HttpStatusCode.PreconditionFailed, api.Status);
                api.Delete("organizations/" + id + "/skype");
                api.Delete("organizations/" + id + "/active-directory");
                Assert.Equal(HttpStatusCode.OK, api.Status);
                // A second delete is NotFound, and no OU for contoso remains on ad-01.
                api.Delete("organizations/" + id + "/active-directory");
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
                Assert.Empty(api.Remote("ad-01", "Get-ADOrganizationalUnit", new { Organization = "contoso" }));
            }
        }

        [Fact]
        public void Upn_suffixes_are_listed_added_and_deleted_unless_in_use()
        {
            using (var api = new Api())
            {
                var id = AddDirectory(api);
                var suffixId = (int)api.Put("organizations/" + id + "/suffixes", new { Suffix = "contoso.com" })["Id"];
                // Adding a suffix the organization already has is a Conflict.
                api.Put("organizations/" + id + "/suffixes", new { Suffix = "contoso.com" });
                Assert.Equal(HttpStatusCode.Conflict, api.Status);
                Assert.Equal("contoso.com", (string)api.Get("organizations/" + id + "/suffixes")["Items"].Single()["Suffix"]);

                var user = api.Post("active-directory/users", new { OrganizationId = id, SystemName = "alice", Password = "Secret123!", UserPrincipalName = "alice@contoso.com" });
                // The suffix can't be deleted while a user's UPN ends in it (PreconditionFailed).
                // Once that user is deleted the same call succeeds, and a third call is NotFound.
                api.Delete("organizations/" + id + "/suffixes?SuffixId=" + suffixId);
                Assert.Equal(HttpStatusCode.PreconditionFailed, api.Status);
                api.Delete("active-directory/users/" + user["Id"]);
                api.Delete("organizations/" + id + "/suffixes?SuffixId=" + suffixId);
                Assert.Equal(HttpStatusCode.OK, api.Status);
                api.Delete("organizations/" + id + "/suffixes?SuffixId=" + suffixId);
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
            }
        }

        [Fact]
        public void Directory_users_and_groups_are_browsed_by_term_address_and_page()
        {
            using (var api = new Api())
            {
                var id = AddDirectory(api);
                api.Post("active-directory/users", new { OrganizationId = id, SystemName = "alice", Password = "Secret123!", Email = "alice@contoso.com" });
                api.Post("active-directory/users", new { OrganizationId = id, SystemName = "bob", Password = "Secret123!", Email = "bob@contoso.com" });
                api.Post("active-directory/groups", new { OrganizationId = id, SystemName = "staff" });
                // Two users and one group exist, yet TotalCount is 2, so existing-users lists
                // users only. Sorted descending, the order is bob, alice, and PageNo=1 with
                // PageSize=1 returns bob, so page numbers start at 1.
                var page = api.Get("organizations/" + id + "/existing-users?SortColumn=SystemName&SortOrder=desc&PageNo=1&PageSize=1");
                Assert.Equal(2, (int)page["TotalCount"]);
                Assert.Equal("bob", (string)page["Items"].Single()["SystemName"]);
                Assert.Equal("alice", (string)api.Get("organizations/" + id + "/existing-users?PrimarySmtpAddress=alice@")["Items"].Single()["SystemName"]);
                Assert.Equal("staff", (string)api.Get("organizations/" + id + "/groups?SearchTerm=sta")["Items"].Single()["SystemName"]);
            }
        }
    }
}
