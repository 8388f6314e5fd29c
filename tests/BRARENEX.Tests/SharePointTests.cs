/*
 * xUnit tests that drive the panel's SharePoint endpoints through an Api client, then check the
 * effect both in the API replies and on the server sharepoint-01 through Api.Remote. Every test
 * opens its own Api in a using block, so the organizations, sites and users it checks are the ones
 * that test builds itself. Most tests start with AddSite, which returns the id of a site
 * collection; AddUser and Roles then work on that site. A refused call is checked by reading
 * api.Status right after it. Lists and single objects are read as JToken values, so each field is
 * picked by its key and cast.
 */
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRARENEX.Tests
{
    public class SharePointTests
    {
        private const string Url = "https://sharepoint-01.panel.local/sites/";

        /// <summary>
        /// The site collection of a new SharePoint organization of the caller.
        /// </summary>
        private static int AddSite(Api api, string name = "contoso", string token = Api.AdminToken)
        {
            // The directory organization is posted first under the given system name, and then the
            // SharePoint organization under the same name, whose id comes back in the reply's Id
            // field.
            api.Post("organizations/active-directory", new { SystemName = name }, token);
            var organizationId = (int)api.Post("organizations/sharepoint", new { SystemName = name }, token)["Id"];
            // Single throws unless the organization lists exactly one site, so this also checks
            // that making the SharePoint organization created one site collection.
            return (int)api.Get("sharepoint/sites?OrganizationId=" + organizationId, token)["Data"].Single()["Id"];
        }

        private static int AddUser(Api api, int siteId, string name, string token = Api.AdminToken)
        {
            // Every user made here gets the password Secret123!, the display name name + " Smith"
            // and only the Read role; the new user's id is read from the reply.
            return (int)api.Post("sharepoint/sites/" + siteId + "/users", new { UserName = name, DisplayName = name + " Smith", Password = "Secret123!", Roles = new[] { "Read" } }, token)["Id"];
        }

        private static string[] Roles(Api api, string userName)
        {
            return ((JArray)api.Remote("sharepoint-01", "Get-SPUser", new { Identity = Url + "contoso|" + userName }).Single()["Roles"]).ToObject<string[]>();
        }

        [Fact]
        public void A_site_collection_waits_for_approval_and_is_listed_and_deleted()
        {
            using (var api = new Api())
            {
                // The organization id is read back from the site AddSite made, so the new site
                // goes to that same organization.
                var organizationId = (int)api.Get("sharepoint/sites/" + AddSite(api))["OrganizationId"];
                var site = api.Post("sharepoint/sites", new { OrganizationId = organizationId, ServerId = 3, SystemName = "projects", Url = Url + "projects" });
                // A new site is not provisioned at once: it waits as ApprovalPending, and the
                // check that follows shows the server has no such site yet.
                Assert.Equal("ApprovalPending", (string)site["ActionStatus"]);
                Assert.Empty(api.Remote("sharepoint-01", "Get-SPSite", new { Name = "projects" }));
                // The search text "proj" matches only "projects" and not the organization's own
                // contoso site, so Single holds.
                Assert.Equal("projects", (string)api.Get("sharepoint/sites?SearchText=proj")["Data"].Single()["SystemName"]);
                api.Delete("sharepoint/sites/" + site["Id"]);
                // After the delete the site can't be read back, which the NotFound status
                // confirms.
                api.Get("sharepoint/sites/" + site["Id"]);
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
                // ServerId 3 is accepted in this test, while ServerId 99 is refused with
                // BadRequest.
                api.Post("sharepoint/sites", new { OrganizationId = organizationId, ServerId = 99, SystemName = "x", Url = Url + "x" });
                Assert.Equal(HttpStatusCode.BadRequest, api.Status);
                // The same kind of request made with Api.CustomerToken is refused with Forbidden,
                // so adding a site this way depends on the caller's token.
                api.Post("sharepoint/sites", new { OrganizationId = organizationId, ServerId = 3, SystemName = "x", Url = Url + "x" }, Api.CustomerToken);
                Assert.Equal(HttpStatusCode.Forbidden, api.Status);
            }
        }

        [Fact]
        public void Subsites_are_made_under_their_site_listed_and_deleted()
        {
            using (var api = new Api())
            {
                // A second directory organization, fabrikam, is made only so that its id can be
                // passed with a subsite request below.
                var other = (int)api.Post("organizations/active-directory", new { SystemName = "fabrikam" })["Id"];
                var siteId = AddSite(api);
                // The reply body is the new subsite's id itself, cast straight to int.
                var subSiteId = (int)api.Post("sharepoint/sites/" + siteId + "/subsites", new { Name = "sales" });
                // The subsite is created on the server as a web under the site's URL,
                // contoso/sales.
                Assert.Single(api.Remote("sharepoint-01", "Get-SPWeb", new { Identity = Url + "contoso/sales" }));
                // A second "sales" subsite carrying fabrikam's id is refused with BadRequest, and
                // the total checked next stays at 1.
                api.Post("sharepoint/sites/" + siteId + "/subsites", new { Name = "sales", OrganizationId = other });
                Assert.Equal(HttpStatusCode.BadRequest, api.Status);
                Assert.Equal(1, (int)api.Get("sharepoint/sites/" + siteId + "/subsites")["Total"]);
                api.Delete("sharepoint/sites/" + subSiteId + "/subsites");
                // After the delete, both the list and the server lack the subsite.
                Assert.Empty(api.Get("sharepoint/sites/" + siteId + "/subsites")["Data"]);
                Assert.Empty(api.Remote("sharepoint-01", "Get-SPWeb", new { Name = "sales" }));
            }
        }

        [Fact]
        public void The_organizations_sharepoint_is_removed_after_its_site_was_deleted()
        {
            using (var api = new Api())
            {
                api.Delete("sharepoint/sites/" + AddSite(api));
                // Id 1 is the directory organization AddSite made, the first one in this fresh
                // Api, as other tests here also use; OK shows its SharePoint can be removed once
                // its only site is deleted.
                api.Delete("organizations/1/sharepoint");
                Assert.Equal(HttpStatusCode.OK, api.Status);
            }
        }

        [Fact]
        public void Only_a_subsite_of_the_same_name_is_a_duplicate()
        {
            using (var api = new Api())
            {
                var siteId = AddSite(api);
                // Names that share a prefix ("team" and "team1") or equal a word of the site URL
                // ("sites") are all accepted: three posts give Total 3, so only an equal name
                // would count as a duplicate.
                foreach (var name in new[] { "team1", "team", "sites" })
                {
                    api.Post("sharepoint/sites/" + siteId + "/subsites", new { Name = name });
                }
                Assert.Equal(3, (int)api.Get("sharepoint/sites/" + siteId + "/subsites")["Total"]);
            }
        }

        [Fact]
        public void The_site_roles_are_the_servers_role_definitions()
        {
            using (var api = new Api())
            {
                // The site's roles are the server's role definitions, five of them, each given as
                // a Key name and a Value description.
                var roles = api.Get("sharepoint/sites/" + AddSite(api) + "/roles");
                Assert.Equal(5, (int)roles["Total"]);
                Assert.Equal("Has full control.", (string)roles["Data"].Single(r => (string)r["Key"] == "Full Control")["Value"]);
            }
        }

        [Fact]
        public void Stats_are_collected_from_the_server_and_the_last_ones_kept()
        {
            using (var api = new Api())
            {
                var siteId = AddSite(api);
                AddUser(api, siteId, "alice");
                // With one user added, the first stats read reports UsersCount 1 and IsRecentStats
                // false.
                var stats = api.Get("sharepoint/sites/" + siteId + "/stats");
                Assert.Equal(1, (int)stats["UsersCount"]);
                Assert.False((bool)stats["IsRecentStats"]);
                // The site is removed on the server directly, past the API; the next stats read
                // still answers and reports IsRecentStats true, serving the last stats kept rather
                // than failing.
                api.Remote("sharepoint-01", "Remove-SPSite", new { Identity = Url + "contoso" });
                Assert.True((bool)api.Get("sharepoint/sites/" + siteId + "/stats")["IsRecentStats"]);
                // A site that is still ApprovalPending has no stats, so the read returns NotFound.
                var pending = api.Post("sharepoint/sites", new { OrganizationId = 1, ServerId = 3, SystemName = "p", Url = Url + "p" })["Id"];
                api.Get("sharepoint/sites/" + pending + "/stats");
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
            }
        }

        [Fact]
        public void Site_users_are_added_listed_and_deleted_new_or_existing()
        {
            using (var api = new Api())
            {
                var siteId = AddSite(api);
                var userId = AddUser(api, siteId, "alice");
                Assert.Equal(new[] { "Read" }, Roles(api, "alice"));
                // bob is only a directory account; the existing-users list offers him, and Single
                // shows that alice, already on the site, is not offered.
                var bobId = (int)api.Post("active-directory/users", new { OrganizationId = 1, SystemName = "bob", Password = "Secret123!" })["Id"];
                Assert.Equal("bob", (string)api.Get("sharepoint/sites/" + siteId + "/users/existing").Single()["SystemName"]);
                // An existing account is added by ActiveDirectoryObjectId alone, with no name or
                // password.
                api.Post("sharepoint/sites/" + siteId + "/users", new { ActiveDirectoryObjectId = bobId });
                // The users list uses the keys TotalCount and Items, unlike the sites lists, which
                // use Total and Data.
                Assert.Equal(2, (int)api.Get("sharepoint/sites/" + siteId + "/users")["TotalCount"]);
                Assert.Equal("alice Smith", (string)api.Get("sharepoint/sites/" + siteId + "/users/" + userId)["DisplayName"]);
                api.Delete("sharepoint/sites/" + siteId + "/users/" + userId);
                Assert.Equal("bob", (string)api.Get("sharepoint/sites/" + siteId + "/users")["Items"].Single()["UserName"]);
                // Deleting alice through the API removes her from the server as well.
                Assert.Empty(api.Remote("sharepoint-01", "Get-SPUser", new { UserAlias = "alice" }));
            }
        }

        [Fact]
        public void A_users_site_roles_are_read_and_replaced()
        {
            using (var api = new Api())
            {
                var siteId = AddSite(api);
                var path = "sharepoint/sites/" + siteId + "/users/" + AddUser(api, siteId, "alice") + "/roles";
                // Posting roles replaces them: Read is gone and the result is exactly Edit, Design
                // in that order, both in the API and on the server.
                api.Post(path, new { Roles = new[] { "Edit", "Design" } });
                Assert.Equal(new[] { "Edit", "Design" }, api.Get(path)["Roles"].ToObject<string[]>());
                Assert.Equal(new[] { "Edit", "Design" }, Roles(api, "alice"));
            }
        }

        [Fact]
        public void The_password_is_set_on_the_directory_account()
        {
            using (var api = new Api())
            {
                var siteId = AddSite(api);
                // The new password lands on alice's directory account on ad-01, whose NewPassword
                // field the check reads.
                api.Put("sharepoint/sites/" + siteId + "/users/" + AddUser(api, siteId, "alice") + "/change-password", new { Password = "NewSecret9" });
                Assert.Equal("NewSecret9", (string)api.Remote("ad-01", "Get-ADUser", new { Identity = "alice" }).Single()["NewPassword"]);
            }
        }

        [Fact]
        public void The_general_profile_is_the_directory_accounts()
        {
            using (var api = new Api())
            {
                var siteId = AddSite(api);
                var path = "sharepoint/sites/" + siteId + "/users/" + AddUser(api, siteId, "alice") + "/general-profile";
                // Only some profile fields are sent; the department is read back, and the display
                // name also shows on the SharePoint user on the server.
                api.Put(path, new { FirstName = "Alice", DisplayName = "Alice S.", Department = "Sales" });
                Assert.Equal("Sales", (string)api.Get(path)["Department"]);
                Assert.Equal("Alice S.", (string)api.Remote("sharepoint-01", "Get-SPUser", new { Identity = Url + "contoso|alice" }).Single()["DisplayName"]);
            }
        }

        [Fact]
        public void Others_than_the_owner_stay_within_its_slots_and_roles()
        {
            using (var api = new Api())
            {
                // The site belongs to tailspin, made under Api.CustomerToken, while alice and bob
                // are added under AddUser's default Api.AdminToken.
                var siteId = AddSite(api, "tailspin", Api.CustomerToken);
                AddUser(api, siteId, "alice");
                var bobId = AddUser(api, siteId, "bob");
                // This post, which has no token argument and no roles or display name, is refused
                // with BadRequest; carol is then added by AddUser under the owner's token.
                api.Post("sharepoint/sites/" + siteId + "/users", new { UserName = "carol", Password = "Secret123!" });
                Assert.Equal(HttpStatusCode.BadRequest, api.Status);
                AddUser(api, siteId, "carol", Api.CustomerToken);
                // Changing bob's password is refused with Unauthorized, yet deleting him right
                // after returns OK.
                api.Put("sharepoint/sites/" + siteId + "/users/" + bobId + "/change-password", new { Password = "NewSecret9" });
                Assert.Equal(HttpStatusCode.Unauthorized, api.Status);
                api.Delete("sharepoint/sites/" + siteId + "/users/" + bobId);
                Assert.Equal(HttpStatusCode.OK, api.Status);
            }
        }

        [Fact]
        public void Unknown_roles_and_a_user_added_twice_are_refused()
        {
            using (var api = new Api())
            {
                var siteId = AddSite(api);
                var userId = AddUser(api, siteId, "alice");
                // "Owner" is not one of the server's role definitions, so both setting it on a
                // user and adding a user with it give BadRequest.
                api.Post("sharepoint/sites/" + siteId + "/users/" + userId + "/roles", new { Roles = new[] { "Owner" } });
                Assert.Equal(HttpStatusCode.BadRequest, api.Status);
                api.Post("sharepoint/sites/" + siteId + "/users", new { UserName = "dave", Roles = new[] { "Owner" } });
                Assert.Equal(HttpStatusCode.BadRequest, api.Status);
                // A second user named alice gives Conflict.
                api.Post("sharepoint/sites/" + siteId + "/users", new { UserName = "alice", Password = "Secret123!" });
                Assert.Equal(HttpStatusCode.Conflict, api.Status);
                var bobId = (int)api.Post("active-directory/users", new { OrganizationId = 1, SystemName = "bob", Password = "Secret123!" })["Id"];
                api.Post("sharepoint/sites/" + siteId + "/users", new { ActiveDirectoryObjectId = bobId });
                // The same directory account is added twice, and the second post gives Conflict.
                api.Post("sharepoint/sites/" + siteId + "/users", new { ActiveDirectoryObjectId = bobId });
                Assert.Equal(HttpStatusCode.Conflict, api.Status);
            }
        }
    }
}
