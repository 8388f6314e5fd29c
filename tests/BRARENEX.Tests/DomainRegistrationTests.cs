/*
 * Exercises the domain-registration endpoints, checking panel responses against the registry-01
 * server through Remote and reading mail written to App_Data/mail. Register creates a one-year
 * domain with password pw-1 and one nameserver and returns its RegisteredDomainId, which later
 * calls put into both the route and the body. Contact creates a contact handle on a TLD. Each test
 * owns its Api through a using block and reads Status after the call it checks: registration,
 * password and auth code, nameservers, locking, renewal, contact roles, contact handles, migration
 * between TLDs, registrar connectivity, and the refusals for conflicts and foreign owners.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Xunit;

namespace BRARENEX.Tests
{
    public class DomainRegistrationTests
    {
        private const string Root = "domain-registration/";

        /// <summary>
        /// Always registers for registrant 1 on TLD 1 for a period of 1, so expiry is expected one
        /// year ahead and the initial auth code is "pw-1".
        /// </summary>
        private static int Register(Api api, string name)
        {
            return (int)api.Post("domain-registration", new { DomainName = name, Period = 1, Password = "pw-1", RegistrantId = 1, TldId = 1, NameServers = new[] { "ns1.host.co.za" } })["RegisteredDomainId"];
        }

        private static void Contact(Api api, string handle, int tldId = 1)
        {
            api.Post(Root + "panel/contact", new { Handle = handle, Given = "Ann", Surname = "Lee", Email = handle + "@example.co.za", TldId = tldId });
        }

        [Fact]
        public void A_free_domain_is_registered_at_the_registry_listed_read_and_an_existing_one_added()
        {
            using (var api = new Api())
            {
                Assert.True((bool)api.Get(Root + "check-availabilty/example.co.za")["result"]);
                var id = Register(api, "example.co.za");
                Assert.False((bool)api.Get(Root + "check-availabilty/example.co.za")["result"]);
                // The nameserver given at registration must reach the registry's own record of the
                // domain.
                Assert.Contains("ns1.host.co.za", api.Remote("registry-01", "Get-Domain", new { Identity = "example.co.za" })[0]["NameServers"].ToString());
                // Adding an existing domain does not register it at the registry; the admin
                // contact handle is stored and found by search.
                api.Post(Root + "add-domain", new { DomainName = "shop.example.co.za", RegistrantId = 1, TldId = 1, Contacts = new[] { new { ContactType = "Admin", Handle = "ADM1" } } });
                Assert.Equal("ADM1", (string)api.Get(Root + "?SearchKeyword=shop").Single()["AdminHandle"]);
                Assert.Equal(2, api.Get("domain-registration").Count());
                Assert.Equal("example.co.za", (string)api.Get(Root + id)["DomainName"]);
                // A period of 1 puts expiry in next year's calendar year.
                Assert.Equal(DateTime.UtcNow.Year + 1, api.Get(Root + id + "/whois-contact")["ExpiryDate"].ToObject<DateTime>().Year);
            }
        }

        [Fact]
        public void Password_nameservers_with_sub_domains_lock_renew_and_delete()
        {
            using (var api = new Api())
            {
                var id = Register(api, "example.co.za");
                // The sub-domain is added with only a name; the test later expects it to share the
                // parent's nameservers.
                var sub = (int)api.Post(Root + "add-domain", new { DomainName = "shop.example.co.za" })["RegisteredDomainId"];
                Assert.Equal("pw-2", (string)api.Put(Root + id + "/change-password", new { DomainRegistrationId = id, Password = "pw-2" })["Password"]);
                var detail = api.Put(Root + id + "/change-nameservers", new { DomainRegistrationId = id, NameServers = new[] { "ns9.host.co.za" } });
                Assert.Equal("ns9.host.co.za", (string)detail["NameServers"][0]);
                // Changing the parent's nameservers is expected to carry over to the sub-domain.
                Assert.Equal("ns9.host.co.za", (string)api.Get(Root + sub)["NameServers"][0]);
                Assert.True((bool)api.Put(Root + id + "/change-lock", new { DomainRegistrationId = id, IsLocked = true })["IsLocked"]);
                Assert.True((bool)api.Remote("registry-01", "Get-Domain", new { Identity = "example.co.za" })[0]["IsLocked"]);
                // Renewing by 2 years on top of the first year gives an expiry year of now + 3 (1
                // + 2).
                Assert.Equal(DateTime.UtcNow.Year + 3, api.Put(Root + id + "/domain-renew", new { DomainRegistrationId = id, Period = 2 })["ExpiryDate"].ToObject<DateTime>().Year);
                // A zero period is rejected with BadRequest.
                api.Put(Root + id + "/domain-renew", new { DomainRegistrationId = id, Period = 0 });
                Assert.Equal(HttpStatusCode.BadRequest, api.Status);
                Assert.True((bool)api.Delete(Root + sub)["result"]);
                api.Get(Root + sub);
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
            }
        }

        [Fact]
        public void A_changed_password_is_the_auth_code_at_the_registry()
        {
            using (var api = new Api())
            {
                var id = Register(api, "example.co.za");
                api.Put(Root + id + "/change-password", new { DomainRegistrationId = id, Password = "pw-2" });
                // The domain password and the registry auth code are treated as one value, so the
                // changed password is what auth-info returns.
                Assert.Equal("pw-2", (string)api.Get(Root + id + "/auth-info")["AuthInfo"]);
            }
        }

        [Fact]
        public void The_epp_code_is_mailed_read_reset_and_verified_against_the_registry()
        {
            using (var api = new Api())
            {
                var id = Register(api, "example.co.za");
                var mail = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data/mail");
                // Files already present are counted first, so the check below depends only on a
                // new mail arriving, not on an empty folder.
                var before = Directory.Exists(mail) ? Directory.GetFiles(mail).Length : 0;
                Assert.True((bool)api.Put(Root + id + "/email-eppcode", null)["result"]);
                // The mailed message must contain the current code, still the pw-1 set at
                // registration.
                Assert.Contains(Directory.GetFiles(mail).Select(File.ReadAllText), m => m.Contains("pw-1"));
                Assert.True(Directory.GetFiles(mail).Length > before);
                Assert.Equal("pw-1", (string)api.Get(Root + id + "/auth-info")["AuthInfo"]);
                var code = (string)api.Put(Root + id + "/auth-info/reset", null)["AuthInfo"];
                // A reset code generated by the panel must match the registry's stored auth code.
                Assert.Equal(code, (string)api.Remote("registry-01", "Get-Domain", new { Identity = "example.co.za" })[0]["AuthInfo"]);
                Assert.True((bool)api.Put(Root + id + "/auth-info/verify", new { AuthInfo = code }));
                // After the reset, the old pw-1 no longer verifies.
                Assert.False((bool)api.Put(Root + id + "/auth-info/verify", new { AuthInfo = "pw-1" }));
            }
        }

        [Fact]
        public void A_domain_takes_its_four_contacts_at_the_registry()
        {
            using (var api = new Api())
            {
                var id = Register(api, "example.co.za");
                Contact(api, "C1");
                Contact(api, "C2");
                foreach (var role in new[] { "administrative", "technical", "registrant", "bill" })
                {
                    // Technical goes to C2 and every other role to C1, giving the expected handles
                    // in admin, tech, registrant, billing order.
                    api.Put(Root + id + "/" + role + "-contact", new { DomainRegistrationId = id, DomainName = "example.co.za", Handle = role == "technical" ? "C2" : "C1" });
                }
                var domain = api.Remote("registry-01", "Get-Domain", new { Identity = "example.co.za" })[0];
                Assert.Equal(new[] { "C1", "C2", "C1", "C1" }, new[] { "AdminHandle", "TechHandle", "RegistrantHandle", "BillingHandle" }.Select(h => (string)domain[h]));
                // The four roles use two handles, and whois lists two contacts.
                Assert.Equal(2, api.Get(Root + id + "/whois-contact")["Contacts"].Count());
            }
        }

        [Fact]
        public void Contact_handles_are_created_updated_listed_read_copied_and_deleted_at_the_registry()
        {
            using (var api = new Api())
            {
                Contact(api, "C1");
                Contact(api, "C2");
                // A partial update changes Given and Email and keeps the Surname set at creation.
                Assert.Equal("Anna", (string)api.Put(Root + "panel/contact", new { Handle = "C1", Given = "Anna", Email = "a@example.co.za" })["Given"]);
                Assert.Equal("Anna", (string)api.Remote("registry-01", "Get-Contact", new { Identity = "C1" })[0]["Given"]);
                Assert.Equal(2, api.Get(Root + "panel/contact").Count());
                Assert.Equal("C2@example.co.za", (string)api.Get(Root + "panel/contacts-with-details?SearchKeyword=C2").Single()["Email"]);
                Assert.Equal("Lee", (string)api.Get(Root + "panel/contact/C2")["Surname"]);
                // Copying C1 from TLD 1 to TLD 2 produces the suffixed handle "C1-2".
                Assert.Equal("C1-2", (string)api.Post(Root + "panel/contact/copy", new { Handle = "C1", ExistingTldId = 1, NewTldId = 2 })["Handle"]);
                // After the copy, registrant 1 exists on TLD 2 but still not on TLD 3.
                Assert.True((bool)api.Get(Root + "registrant/existence?RegistrantId=1&TldId=2"));
                Assert.False((bool)api.Get(Root + "registrant/existence?RegistrantId=1&TldId=3"));
                Assert.True((bool)api.Delete(Root + "panel/contact/C2"));
                // A deleted handle is gone at the registry too, whose lookup then throws.
                Assert.Throws<Stubs.RemoteServerException>(() => api.Remote("registry-01", "Get-Contact", new { Identity = "C2" }));
            }
        }

        [Fact]
        public void A_registrants_domains_and_contacts_move_between_its_tlds()
        {
            using (var api = new Api())
            {
                var id = Register(api, "example.co.za");
                Contact(api, "C1");
                // Migrating domains moves only domains; contacts stay on TLD 1 until the separate
                // contacts migrate call below.
                api.Put(Root + "1/migrate", new { SourceTldId = 1, DestinationTldId = 2 });
                Assert.Equal(2, (int)api.Get(Root + id)["TldId"]);
                api.Put(Root + "1/contacts/migrate", new { SourceTldId = 1, DestinationTldId = 2 });
                Assert.Equal("C1", (string)api.Get(Root + "panel/contact?TldId=2").Single()["Handle"]);
                // TLD 4 is not a destination available to registrant 1, so the migration returns
                // NotFound.
                api.Put(Root + "1/migrate", new { SourceTldId = 2, DestinationTldId = 4 });
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
            }
        }

        [Fact]
        public void A_wrong_registrar_password_is_refused_and_a_contact_is_no_taken_domain()
        {
            using (var api = new Api())
            {
                // A contact handle spelled like a domain must not make that domain look taken.
                Contact(api, "example.co.za");
                Assert.True((bool)api.Get(Root + "check-availabilty/example.co.za")["result"]);
                // Changing the registrar password directly at the registry puts the panel's stored
                // password out of step, so the connectivity check fails as a precondition.
                api.Remote("registry-01", "Set-Registrar", new { Identity = "panel-registrar", Password = "changed" });
                api.Put(Root + "reflex/connectivity", new { });
                Assert.Equal(HttpStatusCode.PreconditionFailed, api.Status);
            }
        }

        [Fact]
        public void Connectivity_is_the_registrar_account_at_the_registry()
        {
            using (var api = new Api())
            {
                Assert.True((bool)api.Put(Root + "reflex/connectivity", new { }));
                // With the registrar account removed at the registry, connectivity fails the same
                // way.
                api.Remote("registry-01", "Remove-Registrar", new { Identity = "panel-registrar" });
                api.Put(Root + "reflex/connectivity", new { });
                Assert.Equal(HttpStatusCode.PreconditionFailed, api.Status);
            }
        }

        [Fact]
        public void A_taken_domain_a_customer_without_domain_add_and_an_unknown_handle_are_refused()
        {
            using (var api = new Api())
            {
                var id = Register(api, "example.co.za");
                api.Post("domain-registration", new { DomainName = "example.co.za", Period = 1 });
                Assert.Equal(HttpStatusCode.Conflict, api.Status);
                // The customer token may not register domains and is refused with Forbidden.
                api.Post("domain-registration", new { DomainName = "other.co.za", Period = 1 }, Api.CustomerToken);
                Assert.Equal(HttpStatusCode.Forbidden, api.Status);
                // An unknown contact handle at registration returns NotFound rather than
                // registering without it.
                api.Post("domain-registration", new { DomainName = "other.co.za", Period = 1, AdminHandle = "NOPE" });
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
                api.Put(Root + id + "/administrative-contact", new { DomainRegistrationId = id, Handle = "NOPE" });
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
                // A body id that differs from the route id is rejected with BadRequest before the
                // handle is looked up.
                api.Put(Root + id + "/administrative-contact", new { DomainRegistrationId = id + 1, Handle = "NOPE" });
                Assert.Equal(HttpStatusCode.BadRequest, api.Status);
            }
        }

        [Fact]
        public void A_customer_reaches_neither_another_owners_domain_nor_its_epp_code()
        {
            using (var api = new Api())
            {
                var id = Register(api, "example.co.za");
                // Another owner's domain is reported as NotFound, not Forbidden, so its existence
                // is not revealed.
                api.Get(Root + id, Api.CustomerToken);
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
                api.Get(Root + id + "/auth-info", Api.CustomerToken);
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
            }
        }

        [Fact]
        public void Migrated_domains_take_their_contact_to_the_new_tld_once()
        {
            using (var api = new Api())
            {
                Contact(api, "C1");
                api.Post("domain-registration", new { DomainName = "example.co.za", Period = 1, RegistrantId = 1, TldId = 1, RegistrantHandle = "C1", AdminHandle = "C1" });
                api.Put(Root + "1/migrate", new { SourceTldId = 1, DestinationTldId = 2 });
                // Migration copies the contact C1 to TLD 2 as C1-2.
                Assert.Equal("C1-2", (string)api.Get(Root + "panel/contact?TldId=2").Single()["Handle"]);
                api.Put(Root + "1/migrate", new { SourceTldId = 2, DestinationTldId = 1 });
                // Migrating back and then forward again, after C1-2 already exists, still succeeds
                // and leaves the domain on TLD 2.
                api.Put(Root + "1/migrate", new { SourceTldId = 1, DestinationTldId = 2 });
                Assert.Equal(HttpStatusCode.OK, api.Status);
                Assert.Equal(2, (int)api.Get(Root + "1")["TldId"]);
            }
        }
    }
}
