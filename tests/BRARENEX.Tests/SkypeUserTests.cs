/*
 * xUnit tests of Skype users: adding them alone or in bulk, and setting passwords, profiles,
 * telephony, status, forwarding, policies, PINs, delegates and team members, with the results
 * checked in the API, on skype-01 and on ad-01. xUnit creates the class per test, so each test
 * gets its own Api and the contoso organization made by Organization; Dispose releases the Api.
 * Posts that add users, delegates or team members, and some profile writes, run inside Hosted.
 * AddUser chains a directory account and a Skype user on contoso.com, and OnServer reads that user
 * back from the server.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRARENEX.Tests
{
    public class SkypeUserTests : IDisposable
    {
        private readonly Api _api = new Api();
        private readonly int _organizationId;

        public SkypeUserTests()
        {
            _organizationId = Organization(_api);
        }

        /// <summary>
        /// The Skype organization contoso with the SIP domain contoso.com.
        /// </summary>
        public static int Organization(Api api)
        {
            // The id returned is the directory organization's id, which every Skype call then
            // passes as OrganizationId.
            var id = (int)api.Post("organizations/active-directory", new { SystemName = "contoso" })["Id"];
            // The Skype organization takes the same system name and gets contoso.com as its SIP
            // domain.
            api.Post("organizations/skype", new { SystemName = "contoso", SipDomain = "contoso.com" });
            return id;
        }

        /// <summary>
        /// A call in a hosted request, whose caller the controller reads from the host.
        /// </summary>
        public static JToken Hosted(Func<JToken> call)
        {
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
            try
            {
                return call();
            }
            finally
            {
                // The finally resets the context to null even when the call throws, so no later
                // call runs with a host context.
                HttpContext.Current = null;
            }
        }

        public static int AddUser(Api api, int organizationId, string name)
        {
            // The directory account comes first, and its id is passed as UserId for the Skype
            // user.
            var account = (int)api.Post("active-directory/users", new { OrganizationId = organizationId, SystemName = name, Password = "Secret123!" })["Id"];
            // The Skype user's id is read from the lowercase key "id"; JToken keys are case
            // sensitive, so "Id" would not match.
            return (int)Hosted(() => api.Post("skype/users", new { OrganizationId = organizationId, UserId = account, SipAddress = name + "@contoso.com" }))["id"];
        }

        private JToken OnServer(string name)
        {
            return JToken.FromObject(_api.Remote("skype-01", "Get-CsUser", new { Identity = "sip:" + name + "@contoso.com" })[0]);
        }

        public void Dispose()
        {
            _api.Dispose();
        }

        [Fact]
        public void Skype_users_are_added_with_the_default_dial_plan_and_pool_listed_read_and_deleted()
        {
            // Two dial plans, and both pools given to panel user 1, are set up before alice is
            // added.
            _api.Post("skype-server/dial-plan-policy", new { ServerRoleId = 4, Name = "contoso-dp" });
            _api.Post("skype-server/dial-plan-policy", new { ServerRoleId = 4, Name = "other-dp" });
            var pools = _api.Post("skype-server/registrar-pools/1/assign", new { ServerRoleId = 4, Fqdns = new[] { "pool01.skype.panel.local", "pool02.skype.panel.local" } });
            var id = AddUser(_api, _organizationId, "alice");
            // With no DialPlanId or HostingProviderId, alice lands on pool01 with the dial plan
            // contoso-dp.
            Assert.Equal("pool01.skype.panel.local", (string)OnServer("alice")["RegistrarPool"]);
            Assert.Equal("contoso-dp", (string)OnServer("alice")["DialPlan"]);
            Assert.Equal("admin", (string)_api.Get("skype/users/" + id)["CreatedBy"]);
            Assert.Equal(id, (int)_api.Get("skype/users?SearchTerm=ali&OrganizationId=" + _organizationId)["Items"].Single()["Id"]);
            _api.Delete("skype/users/" + id);
            // Deleting alice removes her from the server as well.
            Assert.Empty(_api.Remote("skype-01", "Get-CsUser", new { Organization = "contoso" }));
            _api.Get("skype/users/" + id);
            Assert.Equal(HttpStatusCode.NotFound, _api.Status);
            var account = (int)_api.Post("active-directory/users", new { OrganizationId = _organizationId, SystemName = "bob", Password = "Secret123!" })["Id"];
            // DialPlanId 2 and the id of the second assigned pool put bob on pool02 with other-dp.
            Hosted(() => _api.Post("skype/users", new { OrganizationId = _organizationId, UserId = account, SipAddress = "bob@contoso.com", DialPlanId = 2, HostingProviderId = (int)pools[1]["Id"] }));
            Assert.Equal("pool02.skype.panel.local", (string)OnServer("bob")["RegistrarPool"]);
            Assert.Equal("other-dp", (string)OnServer("bob")["DialPlan"]);
        }

        [Fact]
        public void Bulk_users_are_checked_for_room_and_added_together()
        {
            // Asked about 21 users, the check fails and reports 10 free places.
            var answer = _api.Put("skype/users/bulk/feasibility", new { Servers = new[] { 4 }, NumberOfUsers = 21, PoolId = 4 });
            Assert.False((bool)answer["success"]);
            Assert.Equal(10, (int)answer["availableUsers"]);
            var pool = (int)_api.Post("skype-server/registrar-pools/1/assign", new { ServerRoleId = 4, Fqdns = new[] { "pool01.skype.panel.local" } }).Single()["Id"];
            var accounts = new[] { "bob", "carol" }.Select(n => (int)_api.Post("active-directory/users", new { OrganizationId = _organizationId, SystemName = n, Password = "Secret123!" })["Id"]).ToList();
            var users = accounts.Select((a, i) => new { OrganizationId = _organizationId, UserId = a, SipAddress = (i == 0 ? "bob" : "carol") + "@contoso.com" });
            // Both users go in one bulk request, which returns two ids.
            Assert.Equal(2, Hosted(() => _api.Post("skype/users/bulk", new { Users = users }))["Ids"].Count());
            // With two users placed, 10 − 2 = 8 places are left, so asking for 8 reports 8
            // available.
            Assert.Equal(8, (int)_api.Put("skype/users/bulk/feasibility", new { Servers = new[] { 4 }, NumberOfUsers = 8, PoolId = pool })["availableUsers"]);
        }

        [Fact]
        public void A_users_password_is_changed_in_the_directory()
        {
            var id = AddUser(_api, _organizationId, "alice");
            _api.Put("skype/users/" + id + "/change-password", new { Password = "NewSecret99" });
            // The new password lands on alice's directory account on ad-01.
            Assert.Equal("NewSecret99", (string)_api.Remote("ad-01", "Get-ADUser", new { Identity = "alice" })[0]["NewPassword"]);
        }

        [Fact]
        public void The_general_profile_is_read_and_written_in_the_directory()
        {
            var id = AddUser(_api, _organizationId, "alice");
            // The profile is written to the directory account: the display name shows on ad-01 and
            // the department is read back.
            Hosted(() => _api.Put("skype/users/" + id + "/general-profile", new { DisplayName = "Alice Liddell", Department = "Sales" }));
            Assert.Equal("Alice Liddell", (string)_api.Remote("ad-01", "Get-ADUser", new { Identity = "alice" })[0]["DisplayName"]);
            Assert.Equal("Sales", (string)_api.Get("skype/users/" + id + "/general-profile")["Department"]);
        }

        [Fact]
        public void Advanced_properties_are_read_and_set_on_the_server()
        {
            var id = AddUser(_api, _organizationId, "alice");
            // The advanced properties are set on the server user, and HostedVoiceMail is read
            // back.
            _api.Put("skype/users/" + id + "/advanced-properties", new { PrivateLine = "tel:+15550100", HostedVoiceMail = true, ExchangeArchivingPolicy = "NoArchiving" });
            Assert.Equal("tel:+15550100", (string)OnServer("alice")["PrivateLine"]);
            Assert.True((bool)_api.Get("skype/users/" + id + "/advanced-properties")["HostedVoiceMail"]);
        }

        [Fact]
        public void Telephony_settings_go_to_the_server_and_a_line_uri_is_one_users()
        {
            var id = AddUser(_api, _organizationId, "alice");
            var other = AddUser(_api, _organizationId, "bob");
            _api.Put("skype/users/" + id + "/telephony-settings", new { TelephonyOption = "EnterpriseVoice", LineUri = "tel:+15550101" });
            Assert.True((bool)OnServer("alice")["EnterpriseVoiceEnabled"]);
            // The line URI already given to alice makes the same request for bob give Conflict.
            _api.Put("skype/users/" + other + "/telephony-settings", new { TelephonyOption = "EnterpriseVoice", LineUri = "tel:+15550101" });
            Assert.Equal(HttpStatusCode.Conflict, _api.Status);
            // Enterprise voice without a line URI gives BadRequest.
            _api.Put("skype/users/" + other + "/telephony-settings", new { TelephonyOption = "EnterpriseVoice" });
            Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
        }

        [Fact]
        public void A_user_whose_provisioning_is_issued_is_not_deleted()
        {
            var id = AddUser(_api, _organizationId, "alice");
            _api.Put("skype/users/" + id + "/status", new { ProvisioningStatus = "Issued" });
            // While the status is Issued, the delete is refused with PreconditionFailed and a
            // message saying the user is being processed.
            Assert.Contains("being processed", (string)_api.Delete("skype/users/" + id)["Message"]);
            Assert.Equal(HttpStatusCode.PreconditionFailed, _api.Status);
            _api.Put("skype/users/" + id + "/status", new { ProvisioningStatus = "Disabled" });
            Assert.False((bool)OnServer("alice")["Enabled"]);
            // Setting Disabled turns the user off on the server and leaves UpdateSkypeUserStatus
            // as the last action in the stored audit log.
            Assert.Equal("UpdateSkypeUserStatus", (string)_api.Stored()["AuditLogDto"].Last()["Action"]);
        }

        [Fact]
        public void Call_forwarding_is_read_and_set()
        {
            var id = AddUser(_api, _organizationId, "alice");
            // A new user's forwarding reads as Off.
            Assert.Equal("Off", (string)_api.Get("skype/users/" + id + "/forwarding")["ForwardingType"]);
            _api.Put("skype/users/" + id + "/forwarding", new { ForwardingType = "Immediate", ForwardingTarget = "tel:+15550102", UnansweredDelay = 20 });
            Assert.Equal("tel:+15550102", (string)OnServer("alice")["ForwardingTarget"]);
            Assert.Equal("Immediate", (string)_api.Get("skype/users/" + id + "/forwarding")["ForwardingType"]);
        }

        [Fact]
        public void Policies_are_granted()
        {
            var id = AddUser(_api, _organizationId, "alice");
            _api.Post("skype-server/voice-policy", new { ServerRoleId = 4, Name = "Gold" });
            _api.Post("skype-server/conferencing-policy", new { ServerRoleId = 4, Name = "Large" });
            _api.Put("skype/users/" + id + "/policy-settings", new { VoicePolicy = "Gold", ConferencingPolicy = "Large" });
            Assert.Equal("Gold", (string)OnServer("alice")["VoicePolicy"]);
            Assert.Equal("Large", (string)_api.Get("skype/users/" + id)["Policies"]["ConferencingPolicy"]);
            // An unknown voice policy gives NotFound, and the Gold policy granted before stays.
            _api.Put("skype/users/" + id + "/policy-settings", new { VoicePolicy = "nowhere-R" });
            Assert.Equal(HttpStatusCode.NotFound, _api.Status);
            Assert.Equal("Gold", (string)_api.Get("skype/users/" + id)["Policies"]["VoicePolicy"]);
        }

        [Fact]
        public void A_dial_in_pin_is_set_and_not_kept()
        {
            var id = AddUser(_api, _organizationId, "alice");
            // Before any PIN is set, IsPinSet is false.
            Assert.False((bool)_api.Get("skype/users/" + id + "/pin-policy")["IsPinSet"]);
            _api.Put("skype/users/pin-policy", new { SkypeUserId = id, Pin = "12345" });
            Assert.Equal("12345", (string)OnServer("alice")["Pin"]);
            Assert.True((bool)_api.Get("skype/users/" + id + "/pin-policy")["IsPinSet"]);
            // A PIN holding a letter gives BadRequest.
            _api.Put("skype/users/pin-policy", new { SkypeUserId = id, Pin = "12a" });
            Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
        }

        [Fact]
        public void Delegates_are_added_and_removed()
        {
            var id = AddUser(_api, _organizationId, "alice");
            AddUser(_api, _organizationId, "bob");
            Hosted(() => _api.Post("skype/users/delegate", new { SkypeUserId = id, DelegateSipAddress = "bob@contoso.com" }));
            // The server keeps the delegate with a sip: prefix.
            Assert.Equal("sip:bob@contoso.com", (string)OnServer("alice")["Delegates"].Single());
            // The removal is a DELETE that carries a body, so it is sent through Send.
            Hosted(() => _api.Send(System.Net.Http.HttpMethod.Delete, "skype/users/delegate", new { SkypeUserId = id, DelegateSipAddress = "bob@contoso.com" }));
            Assert.Empty(_api.Get("skype/users/" + id)["Delegates"]);
        }

        [Fact]
        public void Team_call_members_are_added_and_removed()
        {
            var id = AddUser(_api, _organizationId, "alice");
            AddUser(_api, _organizationId, "bob");
            Hosted(() => _api.Post("skype/users/teammember", new { SkypeUserId = id, MemberSipAddress = "bob@contoso.com" }));
            Assert.Equal("sip:bob@contoso.com", (string)OnServer("alice")["CallGroupTargets"].Single());
            // Adding bob as a team member a second time gives Conflict.
            Hosted(() => _api.Post("skype/users/teammember", new { SkypeUserId = id, MemberSipAddress = "bob@contoso.com" }));
            Assert.Equal(HttpStatusCode.Conflict, _api.Status);
            Hosted(() => _api.Send(System.Net.Http.HttpMethod.Delete, "skype/users/teammember", new { SkypeUserId = id, MemberSipAddress = "bob@contoso.com" }));
            Assert.Empty(_api.Get("skype/users/" + id)["TeamMembers"]);
        }

        [Fact]
        public void A_user_is_added_once_on_a_sip_domain_of_the_organization()
        {
            var account = (int)_api.Post("active-directory/users", new { OrganizationId = _organizationId, SystemName = "alice", Password = "Secret123!" })["Id"];
            Hosted(() => _api.Post("skype/users", new { OrganizationId = _organizationId, UserId = account, SipAddress = "alice@contoso.com" }));
            // The same account with the same address a second time gives BadRequest.
            Hosted(() => _api.Post("skype/users", new { OrganizationId = _organizationId, UserId = account, SipAddress = "alice@contoso.com" }));
            Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
            // The same account under another address is refused with a message saying it is
            // already there.
            Assert.Contains("already", (string)Hosted(() => _api.Post("skype/users", new { OrganizationId = _organizationId, UserId = account, SipAddress = "alice2@contoso.com" }))["Message"]);
            // An address on a domain the organization doesn't own is refused with a message naming
            // the SIP domain.
            Assert.Contains("SIP domain", (string)Hosted(() => _api.Post("skype/users", new { OrganizationId = _organizationId, UserId = account, SipAddress = "alice@fabrikam.com" }))["Message"]);
            // An address without a domain gives BadRequest.
            Hosted(() => _api.Post("skype/users", new { OrganizationId = _organizationId, UserId = account, SipAddress = "alice" }));
            Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
        }
    }
}
