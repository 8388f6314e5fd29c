/*
 * Tests the directory endpoints for users, contacts, groups and organizational units, checking
 * each change both in the panel and on the directory server through Api.Remote. xUnit builds a new
 * instance for every test, so the constructor gives each test its own Api and a freshly created
 * organization. Each test disposes that Api in its using block. Helpers build organization-scoped
 * routes, add users with a fixed valid password, and fetch a directory object from the server by
 * identity.
 */
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRARENEX.Tests
{
    public class DirectoryObjectsTests
    {
        /// <summary>
        /// Shared by the helpers and disposed by each test's using block.
        /// </summary>
        private readonly Api _api = new Api();
        private readonly int _organizationId;

        public DirectoryObjectsTests()
        {
            // Creates the organization that every user, group and route in the test belongs to.
            _organizationId = (int)_api.Post("organizations/active-directory", new { SystemName = "contoso" })["Id"];
        }

        private string Org(string path)
        {
            // With organization 5, for example, Org("stats") gives organizations/5/stats.
            return "organizations/" + _organizationId + "/" + path;
        }

        private int AddUser(string name)
        {
            // The display name becomes first and last name joined by a space, which the tests read
            // back; the password passes the rules that the refusal tests rely on.
            return (int)_api.Post("active-directory/users", new { OrganizationId = _organizationId, SystemName = name, FirstName = name, LastName = "Smith", Password = "Secret123!" })["Id"];
        }

        private JToken OnServer(string identity)
        {
            // Runs Get-ADObject on the directory server and converts the first returned object to
            // JSON, so tests can read its properties by name.
            return JToken.FromObject(_api.Remote("ad-01", "Get-ADObject", new { Identity = identity })[0]);
        }

        [Fact]
        public void Directory_users_are_added_listed_read_and_deleted()
        {
            using (_api)
            {
                var id = AddUser("alice");
                Assert.Equal("alice Smith", (string)OnServer("alice")["DisplayName"]);
                // A partial SearchText finds the user within the organization.
                Assert.Equal("alice", (string)_api.Get("active-directory/users?SearchText=ali&OrgId=" + _organizationId).Single()["SystemName"]);
                // A read never returns the password.
                Assert.Null((string)_api.Get("active-directory/users/" + id)["Password"]);
                _api.Delete("active-directory/users/" + id);
                _api.Get("active-directory/users/" + id);
                Assert.Equal(HttpStatusCode.NotFound, _api.Status);
                // After deletion the panel answers 404 and the server holds no user in the
                // organization.
                Assert.Empty(_api.Remote("ad-01", "Get-ADUser", new { Organization = "contoso" }));
            }
        }

        [Fact]
        public void A_user_needs_a_free_name_a_password_and_an_existing_organization()
        {
            using (_api)
            {
                AddUser("alice");
                // A taken name gives 409, a too-short password gives 400, and an organization id
                // not created here gives 404.
                _api.Post("active-directory/users", new { OrganizationId = _organizationId, SystemName = "alice", Password = "Secret123!" });
                Assert.Equal(HttpStatusCode.Conflict, _api.Status);
                _api.Post("active-directory/users", new { OrganizationId = _organizationId, SystemName = "bob", Password = "short" });
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
                _api.Post("active-directory/users", new { OrganizationId = 99, SystemName = "bob", Password = "Secret123!" });
                Assert.Equal(HttpStatusCode.NotFound, _api.Status);
            }
        }

        [Fact]
        public void A_users_password_profile_and_state_are_changed()
        {
            using (_api)
            {
                var id = AddUser("alice");
                // This read carries a new password in its body; it returns the profile, and the
                // server records the password as NewPassword.
                var profile = _api.Send(System.Net.Http.HttpMethod.Get, "active-directory/users/" + id + "/general-profile", new { Password = "NewSecret99" });
                Assert.Equal("alice Smith", (string)profile["DisplayName"]);
                Assert.Equal("NewSecret99", (string)OnServer("alice")["NewPassword"]);
                // Disabling through the status route shows as Enabled false on the server.
                _api.Put("active-directory/users/" + id + "/status", new { IsEnabled = false });
                Assert.False((bool)OnServer("alice")["Enabled"]);
            }
        }

        [Fact]
        public void An_existing_account_is_looked_up_by_name_within_its_unit()
        {
            using (_api)
            {
                // An account that exists in the Sales unit is found by name; an account outside
                // that unit, and an unknown name with an empty unit, both give 404.
                Assert.Equal("Nancy", (string)_api.Get("active-directory/users/nancy/general-profile?subOu=Sales")["FirstName"]);
                _api.Get("active-directory/users/andrew/general-profile?subOu=Sales");
                Assert.Equal(HttpStatusCode.NotFound, _api.Status);
                _api.Get("active-directory/users/ghost/general-profile?subOu=");
                Assert.Equal(HttpStatusCode.NotFound, _api.Status);
            }
        }

        [Fact]
        public void Contacts_are_added_listed_read_and_profiled()
        {
            using (_api)
            {
                // The contact's server object is named CN=display name,OU=organization.
                var id = (int)_api.Post("active-directory/contacts", new { OrganizationId = _organizationId, DisplayName = "Bob Vendor", Email = "bob@vendor.example" })["Id"];
                Assert.Equal("bob@vendor.example", (string)OnServer("CN=Bob Vendor,OU=contoso")["EmailAddress"]);
                Assert.Single(_api.Get("active-directory/contacts?OrgId=" + _organizationId));
                Assert.Equal("Contact", (string)_api.Get("active-directory/contacts/" + id)["ObjectType"]);
                Assert.Equal("Bob Vendor", (string)_api.Get("active-directory/contacts/" + id + "/general-profile")["DisplayName"]);
                // A contact without an email address is refused with 400.
                _api.Post("active-directory/contacts", new { OrganizationId = _organizationId, DisplayName = "No Mail" });
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
            }
        }

        [Fact]
        public void Groups_are_added_listed_read_and_deleted_leaving_no_trace_in_other_groups()
        {
            using (_api)
            {
                var staff = (int)_api.Post("active-directory/groups", new { OrganizationId = _organizationId, SystemName = "staff" })["Id"];
                var all = (int)_api.Post("active-directory/groups", new { OrganizationId = _organizationId, SystemName = "all" })["Id"];
                // Makes the first group a member of the second, so the delete below can be checked
                // for leftover membership.
                _api.Put(Org("group/members"), new { ObjectIds = new[] { staff }, DestId = all });
                Assert.Equal(2, _api.Get("active-directory/groups?SearchText=&OrgId=" + _organizationId).Count());
                Assert.Equal("staff", (string)_api.Get("active-directory/groups/" + staff)["SystemName"]);
                // Deleting the member group leaves the other group's member list empty, both in
                // the panel and on the server.
                _api.Delete("active-directory/groups/" + staff);
                Assert.Empty(_api.Get("active-directory/groups/" + all)["MemberIds"]);
                Assert.Empty((JArray)OnServer("all")["Members"]);
            }
        }

        [Fact]
        public void Object_profile_account_and_details_are_read_and_set()
        {
            using (_api)
            {
                var id = AddUser("alice");
                _api.Put(Org("objects/general-profile"), new { ObjectId = id, DisplayName = "Alice S.", Department = "Sales" });
                Assert.Equal("Sales", (string)_api.Get(Org("objects/general-profile?ObjectId=" + id))["Department"]);
                Assert.Equal("Sales", (string)OnServer("alice")["Department"]);

                // Registers a UPN suffix for the organization; a principal name with another
                // suffix is then refused with 400, while one using it is accepted.
                _api.Put(Org("suffixes"), new { Suffix = "contoso.com" });
                _api.Put(Org("objects/account"), new { ObjectId = id, UserPrincipalName = "alice@other.com", IsEnabled = true });
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
                _api.Put(Org("objects/account"), new { ObjectId = id, UserPrincipalName = "alice@contoso.com", IsEnabled = true, PasswordNeverExpires = true });
                Assert.True((bool)_api.Get(Org("objects/account?ObjectId=" + id))["PasswordNeverExpires"]);

                // Details are read per object type; asking for a user's details as a Group gives
                // 404.
                _api.Put(Org("objects/details"), new { ObjectId = id, ObjectType = "User", Name = "Alice Smith", Description = "Sales lead" });
                Assert.Equal("Sales lead", (string)_api.Get(Org("objects/details?ObjectId=" + id + "&ObjectType=User"))["Description"]);
                _api.Get(Org("objects/details?ObjectId=" + id + "&ObjectType=Group"));
                Assert.Equal(HttpStatusCode.NotFound, _api.Status);
            }
        }

        [Fact]
        public void Objects_are_moved_between_units_and_deleted_in_bulk_but_not_a_full_unit()
        {
            using (_api)
            {
                // Creates a sub-unit and moves the user into it; the panel's parent id and the
                // server path, which nests the sub-unit inside the organization's unit, both
                // reflect the move.
                var unit = (int)_api.Post(Org("active-directory/sub-ou"), new { OrganizationId = _organizationId, SystemName = "Sales" })["Id"];
                var id = AddUser("alice");
                _api.Put(Org("object/move"), new { ObjectIds = new[] { id }, DestId = unit });
                Assert.Equal(unit, (int)_api.Get("active-directory/users/" + id)["ParentOuId"]);
                Assert.Equal("OU=Sales,OU=contoso", (string)OnServer("alice")["Path"]);

                // Deleting the unit alone is refused with 412 while it still holds the user;
                // deleting the unit and the user in one request succeeds and leaves no users.
                _api.Put(Org("objects"), new { ObjectIds = new[] { unit } });
                Assert.Equal(HttpStatusCode.PreconditionFailed, _api.Status);
                _api.Put(Org("objects"), new { ObjectIds = new[] { unit, id } });
                Assert.Equal(0, (int)_api.Get(Org("stats"))["UsersCount"]);
            }
        }

        [Fact]
        public void User_state_is_toggled_per_user_and_passwords_are_changed()
        {
            using (_api)
            {
                var alice = AddUser("alice");
                var bob = AddUser("bob");
                // The state route toggles each listed user: the first call disables the first
                // user, and the second call enables it again while disabling the second user.
                _api.Put(Org("users/state"), new { ObjectIds = new[] { alice } });
                var states = _api.Put(Org("users/state"), new { ObjectIds = new[] { alice, bob } });
                Assert.True((bool)states.Single(u => (int)u["Id"] == alice)["IsEnabled"]);
                Assert.False((bool)OnServer("bob")["Enabled"]);

                // Password changes reach the server; a too-short password is refused with 400.
                _api.Put(Org("users/password"), new { ObjectId = bob, Password = "Another123" });
                Assert.Equal("Another123", (string)OnServer("bob")["NewPassword"]);
                _api.Put(Org("users/password"), new { ObjectId = bob, Password = "short" });
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
            }
        }

        [Fact]
        public void Group_members_owner_and_memberships_are_read_and_replaced()
        {
            using (_api)
            {
                var alice = AddUser("alice");
                var bob = AddUser("bob");
                var staff = (int)_api.Post("active-directory/groups", new { OrganizationId = _organizationId, SystemName = "staff" })["Id"];
                var sales = (int)_api.Post("active-directory/groups", new { OrganizationId = _organizationId, SystemName = "sales" })["Id"];

                // Setting members puts both users in the group, in the panel and on the server.
                _api.Put(Org("group/members"), new { ObjectIds = new[] { alice, bob }, DestId = staff });
                Assert.Equal(2, _api.Get(Org("group/members?ObjectId=" + staff)).Count());
                Assert.Equal(new[] { "alice", "bob" }, OnServer("staff")["Members"].Select(m => (string)m));

                // Makes the second user the group's manager, read back through the admin route.
                _api.Put(Org("group/admin"), new { GroupId = staff, ManagedById = bob });
                Assert.Equal("bob", (string)_api.Get(Org("group/admin?ObjectId=" + staff))["SystemName"]);

                // Setting the first user's memberships to the second group alone removes it from
                // the first group, which keeps one member.
                _api.Put(Org("object/memberof"), new { ObjectIds = new[] { sales }, DestId = alice });
                Assert.Equal("sales", (string)_api.Get(Org("object/memberof?ObjectId=" + alice)).Single()["SystemName"]);
                Assert.Single(_api.Get(Org("group/members?ObjectId=" + staff)));

                // A group cannot be made a member of itself and the request gets 400.
                _api.Put(Org("group/members"), new { ObjectIds = new[] { staff }, DestId = staff });
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
            }
        }
    }
}
