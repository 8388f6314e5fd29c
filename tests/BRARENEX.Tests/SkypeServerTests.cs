/*
 * xUnit tests of the panel's Skype server endpoints: connecting to a server, reading its topology,
 * giving pools, application services, line URIs, policies and profiles to panel users, and keeping
 * policies and partners on the server. Connecting to skype-01.panel.local returns server role id
 * 4, and every later test passes that id in paths and bodies. Each test opens its own Api, makes
 * its own objects and checks them in the replies, through api.Status, or on skype-01 through
 * Api.Remote. The number in an assign path is the panel user, 2 in most tests. Values sorts list
 * fields so that comparisons don't depend on server order.
 */
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRARENEX.Tests
{
    public class SkypeServerTests
    {
        /// <summary>
        /// FQDN of the pool that, by these tests, also hosts the only application service of role
        /// 4.
        /// </summary>
        private const string Pool1 = "pool01.skype.panel.local";

        private static string[] Values(JToken list, string name)
        {
            // Reads one string field from every item and sorts the results; for the registrar
            // pools this gives pool01 before pool02, whatever order the server lists them in.
            return list.Select(i => (string)i[name]).OrderBy(v => v).ToArray();
        }

        [Fact]
        public void Connection_settings_must_name_the_skype_server()
        {
            using (var api = new Api())
            {
                // The same settings, naming only the server, serve three calls below: connect,
                // registrar pools and application services.
                var settings = new { ServerName = "skype-01.panel.local" };
                Assert.Equal(4, (int)api.Post("skype-server/connect", settings)["ServerRoleId"]);
                Assert.Equal(new[] { Pool1, "pool02.skype.panel.local" }, Values(api.Post("skype-server/registrar-pools", settings), "PoolFqdn"));
                Assert.Equal("ApplicationServer:" + Pool1, (string)api.Post("skype-server/application-services", settings).Single()["Identity"]);
                // A server that isn't the Skype server is refused with NotFound.
                api.Post("skype-server/connect", new { ServerName = "exchange-01" });
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
            }
        }

        [Fact]
        public void A_server_role_shows_its_topology()
        {
            using (var api = new Api())
            {
                // Role 4 shows two pools, two sites, time zones and one application service; role
                // 2 has no registrar pools to show and gives NotFound.
                Assert.Equal(2, api.Get("skype-server/4/registrar-pools").Count());
                Assert.Equal(new[] { "Cape Town", "Johannesburg" }, Values(api.Get("skype-server/4/registrar-pool-site"), "DisplayName"));
                Assert.Contains("South Africa Standard Time", Values(api.Get("skype-server/4/time-zones"), "Identity"));
                Assert.Equal(Pool1, (string)api.Get("skype-server/4/application-services").Single()["PoolFqdn"]);
                api.Get("skype-server/2/registrar-pools");
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
            }
        }

        [Fact]
        public void Pools_and_application_services_are_given_to_a_panel_user()
        {
            using (var api = new Api())
            {
                api.Post("skype-server/registrar-pools/2/assign", new { ServerRoleId = 4, Fqdns = new[] { Pool1 } });
                api.Post("skype-server/application-services/2/assign", new { ServerRoleId = 4, Fqdns = new[] { Pool1 } });
                // Assigning replaces the user's pools: after pool01 and then pool02, the reply
                // lists only pool02.
                var pools = api.Post("skype-server/registrar-pools/2/assign", new { ServerRoleId = 4, Fqdns = new[] { "pool02.skype.panel.local" } });
                Assert.Equal("pool02.skype.panel.local", (string)pools.Single()["Name"]);
                Assert.Single(api.Get("skype-server/4/registrar-pools/0?SearchTerm=pool02"));
                // The application service assigned earlier is still there, so pools and services
                // are kept apart.
                Assert.Equal(Pool1, (string)api.Get("skype-server/4/application-services/2").Single()["Name"]);
                // pool02 has no application service on the server, so assigning it as one gives
                // NotFound.
                api.Post("skype-server/application-services/2/assign", new { ServerRoleId = 4, Fqdns = new[] { "pool02.skype.panel.local" } });
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
                // An assignment naming panel user 9 gives NotFound as well.
                api.Post("skype-server/registrar-pools/9/assign", new { ServerRoleId = 4, Fqdns = new[] { Pool1 } });
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
            }
        }

        [Fact]
        public void Line_uris_are_stocked_given_to_a_user_and_deleted()
        {
            using (var api = new Api())
            {
                var first = (int)api.Post("skype-server/line-uris", new { LineURI = "tel:+27115550100" })["Id"];
                var second = (int)api.Post("skype-server/line-uris", new { LineURI = "tel:+27115550101" })["Id"];
                // Assigning a list replaces the user's line URIs: after first and second,
                // assigning second alone leaves only second, and first comes back with UserId 0.
                api.Post("skype-server/line-uris/2/assign", new { LineUriIds = new[] { first, second } });
                var held = api.Post("skype-server/line-uris/2/assign", new { LineUriIds = new[] { second } });
                Assert.Equal(second, (int)held.Single()["Id"]);
                Assert.Equal(0, (int)api.Get("skype-server/line-uris/" + first)["UserId"]);
                Assert.Equal(1, (int)api.Get("skype-server/line-uris?UserId=2")["TotalCount"]);
                api.Delete("skype-server/line-uris/" + first);
                // After first is deleted, the search "555", which both numbers contain, finds one
                // line URI.
                Assert.Equal(1, (int)api.Get("skype-server/line-uris?SearchTerm=555")["TotalCount"]);
                // A number without the tel: prefix and with spaces is refused with BadRequest.
                api.Post("skype-server/line-uris", new { LineURI = "+27 11 555" });
                Assert.Equal(HttpStatusCode.BadRequest, api.Status);
            }
        }

        [Fact]
        public void Federated_domains_are_allowed_domains_of_the_server()
        {
            using (var api = new Api())
            {
                // A federated domain is written to the server as an allowed domain whose identity
                // is AllowedDomain: plus the domain name, and it keeps its proxy FQDN.
                api.Post("skype-server/4/federated-domains", new { DomainName = "fabrikam.example", ProxyFqdn = "sip.fabrikam.example" });
                Assert.Equal("sip.fabrikam.example", (string)api.Remote("skype-01", "Get-CsAllowedDomain", new { Identity = "AllowedDomain:fabrikam.example" }).Single()["ProxyFqdn"]);
                Assert.Equal("fabrikam.example", (string)api.Get("skype-server/4/federated-domains").Single()["DomainName"]);
                api.Delete("skype-server/4/federated-domains/fabrikam.example");
                Assert.Empty(api.Get("skype-server/4/federated-domains"));
                // Deleting the same domain a second time gives NotFound.
                api.Delete("skype-server/4/federated-domains/fabrikam.example");
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
            }
        }

        [Fact]
        public void A_panel_user_is_given_policies_that_are_on_the_server()
        {
            using (var api = new Api())
            {
                // The voice policy Sales is made on the server before it is assigned to panel user
                // 2.
                api.Post("skype-server/voice-policy", new { ServerRoleId = 4, Name = "Sales" });
                api.Post("skype-server/user-policies/2/assign", new { ServerRoleId = 4, Policies = new[] { new { Kind = "VoicePolicy", Name = "Sales" } } });
                Assert.Equal("Sales", (string)api.Get("skype-server/4/user-policies/2")["Policies"].Single()["Name"]);
                // An entry of kind Registrar naming a pool is refused with BadRequest, while the
                // Sales entry of kind VoicePolicy was accepted.
                api.Post("skype-server/user-policies/2/assign", new { ServerRoleId = 4, Policies = new[] { new { Kind = "Registrar", Name = Pool1 } } });
                Assert.Equal(HttpStatusCode.BadRequest, api.Status);
                // An empty policy list is accepted.
                api.Post("skype-server/user-policies/2/assign", new { ServerRoleId = 4, Policies = new object[0] });
                Assert.Empty(api.Get("skype-server/4/user-policies/0")["Policies"]);
            }
        }

        [Fact]
        public void Policy_profiles_are_made_and_given_to_users()
        {
            using (var api = new Api())
            {
                // The profile's policy must exist on the server: Strict is made first, and a
                // profile naming Loose, which is never made, gives NotFound at the end.
                api.Post("skype-server/pin-policy", new { ServerRoleId = 4, Name = "Strict", MinPasswordLength = 8 });
                var profileId = (int)api.Post("skype-server/user-policy-profiles", new { ServerRoleId = 4, ProfileName = "Staff", Policies = new[] { new { Kind = "PinPolicy", Name = "Strict" } } })["Id"];
                Assert.Equal("Strict", (string)api.Get("skype-server/user-policy-profiles/" + profileId)["Policies"].Single()["Name"]);
                // The search "sta" matches the profile name Staff although the case differs.
                Assert.Equal(1, (int)api.Get("skype-server/user-policy-profiles?SearchTerm=sta")["TotalCount"]);
                api.Post("skype-server/user-policy-profiles/assign", new { PolicyProfileId = profileId, UserId = 2 });
                Assert.Equal(2, (int)api.Get("skype-server/user-policy-profiles/assign/" + profileId).Single()["UserId"]);
                Assert.Single(api.Get("skype-server/user-policy-profiles/assign?UserId=2"));
                // Assigning the same profile to the same user a second time gives Conflict.
                api.Post("skype-server/user-policy-profiles/assign", new { PolicyProfileId = profileId, UserId = 2 });
                Assert.Equal(HttpStatusCode.Conflict, api.Status);
                // The assignment is removed by profile id and user id in the path, which leaves no
                // assignments.
                api.Delete("skype-server/user-policy-profiles/assign/" + profileId + "/2");
                Assert.Empty(api.Get("skype-server/user-policy-profiles/assign"));
                api.Delete("skype-server/user-policy-profiles/" + profileId);
                api.Get("skype-server/user-policy-profiles/" + profileId);
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
                api.Post("skype-server/user-policy-profiles", new { ServerRoleId = 4, ProfileName = "Guests", Policies = new[] { new { Kind = "PinPolicy", Name = "Loose" } } });
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
            }
        }

        [Fact]
        public void Xmpp_partners_are_named_by_their_domain()
        {
            using (var api = new Api())
            {
                api.Post("skype-server/xmpp", new { ServerRoleId = 4, DomainName = "jabber.example", PartnerType = "Federated" });
                // A PUT with the same domain changes the partner type of the partner already
                // there, so the domain is what names a partner.
                api.Put("skype-server/xmpp", new { ServerRoleId = 4, DomainName = "jabber.example", PartnerType = "PublicVerified" });
                Assert.Equal("PublicVerified", (string)api.Get("skype-server/xmpp/4").Single()["PartnerType"]);
                api.Delete("skype-server/xmpp/4/jabber.example");
                // After the delete the server lists no XMPP partners at all.
                Assert.Empty(api.Remote("skype-01", "Get-CsXmppAllowedPartner", new { }));
            }
        }

        [Fact]
        public void Dial_plans_and_meeting_configurations_are_kept_on_the_server()
        {
            using (var api = new Api())
            {
                // Both kinds are written and read per server role, and the delete names the
                // configuration by role and name.
                api.Post("skype-server/dial-plan-policy", new { ServerRoleId = 4, Name = "Gauteng", SimpleName = "GP" });
                api.Post("skype-server/meeting-configuration", new { ServerRoleId = 4, Name = "Open", AdmitAnonymousUsersByDefault = true });
                Assert.Equal("GP", (string)api.Get("skype-server/dial-plan-policy/4").Single()["SimpleName"]);
                Assert.True((bool)api.Get("skype-server/meeting-configuration/4").Single()["AdmitAnonymousUsersByDefault"]);
                api.Delete("skype-server/meeting-configuration/4/Open");
                Assert.Empty(api.Get("skype-server/meeting-configuration/4"));
            }
        }

        /// <summary>
        /// Every policy kind is one code path over its command noun.
        /// </summary>
        [Fact]
        public void A_policy_is_added_updated_listed_and_deleted()
        {
            using (var api = new Api())
            {
                api.Post("skype-server/conferencing-policy", new { ServerRoleId = 4, Name = "Small", MaxMeetingSize = 10 });
                // The PUT changes MaxMeetingSize from 10 to 20 on the server.
                api.Put("skype-server/conferencing-policy", new { ServerRoleId = 4, Name = "Small", MaxMeetingSize = 20 });
                Assert.Equal(20L, api.Remote("skype-01", "Get-CsConferencingPolicy", new { Identity = "ConferencingPolicy:Small" }).Single()["MaxMeetingSize"]);
                Assert.Equal("Small", (string)api.Get("skype-server/conferencing-policy/4").Single()["Name"]);
                // Another kind, archiving-policy, stays empty, so the conferencing policy doesn't
                // show under it.
                Assert.Empty(api.Get("skype-server/archiving-policy/4"));
                api.Delete("skype-server/conferencing-policy/4/Small");
                Assert.Empty(api.Get("skype-server/conferencing-policy/4"));
            }
        }

        [Fact]
        public void Objects_of_two_kinds_with_one_name_stay_apart()
        {
            using (var api = new Api())
            {
                // Two kinds get the same name same-R with different descriptions; deleting the
                // conferencing one leaves the voice one and its description.
                api.Post("skype-server/voice-policy", new { ServerRoleId = 4, Name = "same-R", Description = "voice" });
                api.Post("skype-server/conferencing-policy", new { ServerRoleId = 4, Name = "same-R", Description = "conferencing" });
                api.Delete("skype-server/conferencing-policy/4/same-R");
                Assert.Equal("voice", (string)api.Get("skype-server/voice-policy/4").Single()["Description"]);
                api.Post("skype-server/4/federated-domains", new { DomainName = "northwind.example" });
                api.Delete("skype-server/4/federated-domains/northwind.example");
                // After the federated domain northwind.example is added and removed, the server
                // still has exactly one SIP domain.
                Assert.Single(api.Remote("skype-01", "Get-CsSipDomain", new { }));
            }
        }

        [Fact]
        public void Pstn_usages_are_read_from_the_server()
        {
            using (var api = new Api())
            {
                // PSTN usages come back as a plain array of names.
                Assert.Contains("Long Distance", api.Get("skype-server/pstn-usage/4").ToObject<string[]>());
            }
        }

        [Fact]
        public void A_line_uri_given_twice_or_a_policy_not_on_the_server_is_refused()
        {
            using (var api = new Api())
            {
                api.Post("skype-server/line-uris", new { LineURI = "tel:+27115550100" });
                // Posting the same line URI twice gives Conflict.
                api.Post("skype-server/line-uris", new { LineURI = "tel:+27115550100" });
                Assert.Equal(HttpStatusCode.Conflict, api.Status);
                // Updating or deleting a policy that isn't on the server gives NotFound.
                api.Put("skype-server/voice-policy", new { ServerRoleId = 4, Name = "Nowhere" });
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
                api.Delete("skype-server/mobility-policy/4/Nowhere");
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
                api.Post("skype-server/voice-policy", new { ServerRoleId = 4, Name = "Sales" });
                // A second voice policy named Sales gives Conflict.
                api.Post("skype-server/voice-policy", new { ServerRoleId = 4, Name = "Sales" });
                Assert.Equal(HttpStatusCode.Conflict, api.Status);
                // A voice policy without a name gives BadRequest.
                api.Post("skype-server/voice-policy", new { ServerRoleId = 4 });
                Assert.Equal(HttpStatusCode.BadRequest, api.Status);
            }
        }
    }
}
