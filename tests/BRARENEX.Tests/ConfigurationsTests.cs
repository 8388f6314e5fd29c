/*
 * Drives the panel's settings endpoints under one route prefix through the shared Api client and
 * checks each write by reading it back. The areas covered are plain name/value sections, host
 * panel access rules, login providers, two-factor setup, form fields, and the password rules that
 * user creation obeys. Each test opens its own Api, issues calls in order, and after a refused
 * request reads api.Status to check the HTTP code. Writes send an Items list of Name/Value pairs;
 * reads either return a list of items with metadata or, with metadata=false, one object keyed by
 * setting name. Two-factor tests compute codes with Otp.NET and take mailed codes from files in
 * the App_Data/mail folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using OtpNet;
using Xunit;

namespace BRARENEX.Tests
{
    public class ConfigurationsTests
    {
        /// <summary>
        /// Prefix shared by every settings route below; it ends with a slash so routes are appended
        /// directly, e.g. Root + "general-settings" gives panel-conf/general-settings.
        /// </summary>
        private const string Root = "panel-conf/";

        /// <summary>
        /// Builds the body that settings writes expect: an Items array holding exactly one
        /// Name/Value pair.
        /// </summary>
        private static object Items(string name, string value)
        {
            return new { Items = new[] { new { Name = name, Value = value } } };
        }

        /// <summary>
        /// Saves the setting through the route and reads it back without metadata.
        /// </summary>
        private static string SaveAndRead(Api api, string route, string name, string value, string verb = "POST")
        {
            // The verb is built from a string so the same helper serves sections saved by POST and
            // the password complexity section saved by PUT.
            api.Send(new HttpMethod(verb), Root + route, Items(name, value));
            // A failed save stops the test here rather than letting the read-back compare against
            // an older value.
            Assert.Equal(HttpStatusCode.OK, api.Status);
            // With metadata=false the response is indexed by setting name, so the value is picked
            // directly instead of searched for in an item list.
            return (string)api.Get(Root + route + "?metadata=false")[name];
        }

        [Fact]
        public void Disk_and_bandwidth_usage_settings_are_saved_and_read()
        {
            using (var api = new Api())
            {
                // Before any write, the warning level is read in the metadata form, a list of
                // items searched by Name.
                Assert.Equal("90", (string)api.Get(Root + "disk-usage-settings").Single(i => (string)i["Name"] == "DiskUsageWarningPercent")["Value"]);
                Assert.Equal("80", SaveAndRead(api, "disk-usage-settings", "DiskUsageWarningPercent", "80"));
                Assert.Equal("12", SaveAndRead(api, "bandwidth-usage-settings", "BandwidthCheckHours", "12"));
                // An empty body carries no Items, so the save is refused with 400.
                api.Post(Root + "disk-usage-settings", new { });
                Assert.Equal(HttpStatusCode.BadRequest, api.Status);
            }
        }

        [Fact]
        public void Password_complexity_general_additional_and_device_settings_are_saved_and_read()
        {
            using (var api = new Api())
            {
                // Password complexity is the one section here saved with PUT.
                Assert.Equal("12", SaveAndRead(api, "password-complexity", "MinLength", "12", "PUT"));
                Assert.Equal("Acme Hosting", SaveAndRead(api, "general-settings", "PanelName", "Acme Hosting"));
                Assert.Equal("true", SaveAndRead(api, "additional-services", "Monitoring", "true"));
                // Device notifications are read back in the metadata list form rather than through
                // SaveAndRead.
                api.Post(Root + "device-notifications", Items("NotificationEmail", "ops@acme.example"));
                Assert.Equal("ops@acme.example", (string)api.Get(Root + "device-notifications").Single(i => (string)i["Name"] == "NotificationEmail")["Value"]);
            }
        }

        [Fact]
        public void Host_panel_access_is_configured_permitted_listed_and_deleted()
        {
            using (var api = new Api())
            {
                api.Post(Root + "host-panel-access-conf", new { IsRestricted = true });
                Assert.True((bool)api.Get(Root + "host-panel-access-conf")["IsRestricted"]);
                // The Id of the static rule is kept for the delete below; the dynamic rule, keyed
                // by a website instead of an address, is there to check that listings filter by
                // accessType.
                var id = (int)api.Post(Root + "host-panel-access", new { AccessType = "static", IpAddress = "10.0.0.5" })["Id"];
                api.Post(Root + "host-panel-access", new { AccessType = "dynamic", Website = "www.acme.example" });
                Assert.Equal("10.0.0.5", (string)api.Get(Root + "host-panel-access?accessType=static").Single()["IpAddress"]);
                // Deletion sends DELETE with a body naming HostPanelAccessId and removes only the
                // static rule, while the dynamic one stays listed.
                api.Send(HttpMethod.Delete, Root + "host-panel-access", new { HostPanelAccessId = id });
                Assert.Empty(api.Get(Root + "host-panel-access?accessType=static"));
                Assert.Single(api.Get(Root + "host-panel-access?accessType=dynamic"));
                // The last octet is above 255, so the address is invalid and the add is refused.
                api.Post(Root + "host-panel-access", new { AccessType = "static", IpAddress = "10.0.0.999" });
                Assert.Equal(HttpStatusCode.BadRequest, api.Status);
            }
        }

        [Fact]
        public void A_saved_login_provider_becomes_active_and_verifies_accounts_through_the_directory()
        {
            using (var api = new Api())
            {
                // Three login provider types are expected to exist.
                Assert.Equal(3, api.Get(Root + "auth-setting-types").Count());
                // Saving LDAP settings returns the stored items and makes LDAP the active
                // provider, which the next two reads confirm as the active type and in the section
                // read without metadata.
                Assert.Equal("636", (string)api.Post(Root + "auth-settings?authType=LDAP", Items("Port", "636"))[0]["Value"]);
                Assert.Equal("LDAP", (string)api.Get(Root + "auth-setting-types/active")["Name"]);
                Assert.Equal("636", (string)api.Get(Root + "auth-settings?sectionName=LDAP&metadata=false")["Port"]);
                // Verifying an account the directory knows succeeds, while an unknown account name
                // gives 404.
                Assert.True((bool)api.Post(Root + "verify-auth-settings", new { AuthType = "LDAP", UserName = "nancy" })["IsSuccess"]);
                api.Post(Root + "verify-auth-settings", new { AuthType = "LDAP", UserName = "mallory" });
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
            }
        }

        [Fact]
        public void A_user_sets_up_the_authenticator_app_and_a_mailed_code_and_verifies_each()
        {
            using (var api = new Api())
            {
                // Enables two-factor login with two active methods; the stored flag reads back as
                // the string True and both methods are listed as active.
                api.Post(Root + "2fa/settings", new { IsEnabled = true, ActiveTypes = new[] { "AuthApp", "Email" } });
                Assert.Equal("True", (string)api.Get(Root + "2fa/settings").Single()["Value"]);
                Assert.Equal(2, api.Get(Root + "2fa/types?isActive=true").Count());
                // Selecting the authenticator app for the current user produces setup data: a QR
                // image as a PNG data URI and a Base32 manual entry key.
                api.Post(Root + "2fa/user-settings", new { AuthType = "AuthApp" });
                var setup = api.Get(Root + "2fa/auth-app-settings");
                Assert.StartsWith("data:image/png;base64,", (string)setup["QrCodeSetupImageUrl"]);
                // The token travels in the query string with null in the token argument, and the
                // selected method must be the one chosen just above.
                Assert.Equal("AuthApp", (string)api.Get(Root + "2fa/types/selected?authToken=" + Api.AdminToken, null)["AuthType"]);
                // Decodes the Base32 key and computes the current code with Otp.NET defaults
                // (30-second steps, six digits), as an authenticator app would, so the server must
                // accept it.
                var code = new Totp(Base32Encoding.ToBytes((string)setup["ManualEntryKey"])).ComputeTotp();
                Assert.True((bool)api.Put(Root + "2fa/settings/auth-app/otp", new { AuthType = "AuthApp", Otp = code })["IsVerified"]);

                // After switching to email, the send call writes a message into App_Data/mail
                // under the test's base directory.
                api.Post(Root + "2fa/user-settings", new { AuthType = "Email" });
                var mail = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data/mail");
                // The cutoff is one second back so a file written in the same second as the
                // request still counts, while older mail is ignored; Single fails if zero or
                // several new messages mention a verification code.
                var sent = DateTime.UtcNow.AddSeconds(-1);
                api.Put(Root + "2fa/types/send-verification-code?authtype=Email", null);
                var message = Directory.GetFiles(mail).Where(f => File.GetLastWriteTimeUtc(f) >= sent).Select(File.ReadAllText).Single(m => m.Contains("verification code"));
                // Takes the six digits after "code is", e.g. a body with "code is 482913" yields
                // 482913, and submits them through the same OTP route with AuthType Email.
                var mailed = Regex.Match(message, @"code is (\d{6})").Groups[1].Value;
                Assert.True((bool)api.Put(Root + "2fa/settings/auth-app/otp", new { AuthType = "Email", Otp = mailed })["IsVerified"]);
            }
        }

        [Fact]
        public void A_forms_mandatory_fields_are_read()
        {
            using (var api = new Api())
            {
                // The mandatory fields come back in order and are compared as a sequence.
                Assert.Equal(new[] { "UserName", "Email" }, api.Get(Root + "form-mandatory-fields/AddUser").Select(f => (string)f["FieldName"]));
                // An unknown form name gives 404.
                api.Get(Root + "form-mandatory-fields/NoSuchForm");
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
            }
        }

        [Fact]
        public void A_wrong_or_stale_code_is_refused_and_an_unknown_token_gets_no_two_factor_type()
        {
            using (var api = new Api())
            {
                api.Post(Root + "2fa/user-settings", new { AuthType = "AuthApp" });
                var totp = new Totp(Base32Encoding.ToBytes((string)api.Get(Root + "2fa/auth-app-settings")["ManualEntryKey"]));
                // Three bad codes: one computed for ten minutes ago, far outside any 30-second
                // window, one containing a letter, and none at all; each must give 400.
                foreach (var code in new[] { totp.ComputeTotp(DateTime.UtcNow.AddMinutes(-10)), "12345x", null })
                {
                    api.Put(Root + "2fa/settings/auth-app/otp", new { AuthType = "AuthApp", Otp = code });
                    Assert.Equal(HttpStatusCode.BadRequest, api.Status);
                }
                // After only refused attempts the user's setting stays unverified.
                Assert.False((bool)api.Get(Root + "2fa/user-settings")["IsVerified"]);
                // Asking to send a code for the authenticator app is refused with 400, unlike the
                // email method.
                api.Put(Root + "2fa/types/send-verification-code?authtype=AuthApp", null);
                Assert.Equal(HttpStatusCode.BadRequest, api.Status);
                // A token the panel does not know gives 401 instead of a method.
                api.Get(Root + "2fa/types/selected?authToken=nope", null);
                Assert.Equal(HttpStatusCode.Unauthorized, api.Status);
            }
        }

        [Fact]
        public void A_password_that_breaks_the_saved_complexity_is_refused()
        {
            using (var api = new Api())
            {
                // A user needs an organization, so one is created first.
                var organizationId = (int)api.Post("organizations/active-directory", new { SystemName = "contoso" })["Id"];
                // Saves a minimum length of 10 and a required digit in one PUT.
                api.Put(Root + "password-complexity", new { Items = new[] { new { Name = "MinLength", Value = "10" }, new { Name = "RequireDigit", Value = "true" } } });
                // Each password breaks one rule: the first has 12 characters but no digit, the
                // second has a digit but only 6 characters.
                foreach (var password in new[] { "NoDigitsHere", "Short1" })
                {
                    api.Post("active-directory/users", new { OrganizationId = organizationId, SystemName = "zoe", Password = password });
                    Assert.Equal(HttpStatusCode.BadRequest, api.Status);
                }
                // This one has 11 characters including digits, so both rules pass and the user is
                // created.
                api.Post("active-directory/users", new { OrganizationId = organizationId, SystemName = "zoe", Password = "Digits12345" });
                Assert.Equal(HttpStatusCode.OK, api.Status);
            }
        }

        [Fact]
        public void Only_an_administrator_changes_settings_and_only_the_sections_own_names()
        {
            using (var api = new Api())
            {
                // A customer token may not write settings and gets 403.
                api.Post(Root + "general-settings", Items("PanelName", "Mine"), Api.CustomerToken);
                Assert.Equal(HttpStatusCode.Forbidden, api.Status);
                // A name the general section does not define is refused with 400.
                api.Post(Root + "general-settings", Items("Coffee", "yes"));
                Assert.Equal(HttpStatusCode.BadRequest, api.Status);
                // An item naming another section inside the LDAP save is refused as well.
                api.Post(Root + "auth-settings?authType=LDAP", new { Items = new[] { new { Section = "Radius", Name = "Port", Value = "1" } } });
                Assert.Equal(HttpStatusCode.BadRequest, api.Status);
                // Reading the panel name afterward shows that none of the refused writes reached
                // the store.
                Assert.Equal("BRARENEX", (string)api.Get(Root + "general-settings?metadata=false")["PanelName"]);
            }
        }

        [Fact]
        public void A_customer_may_not_read_login_provider_settings_or_verify_accounts()
        {
            using (var api = new Api())
            {
                // A customer may neither read provider settings nor run account verification; both
                // give 403.
                api.Get(Root + "auth-settings?sectionName=Radius", Api.CustomerToken);
                Assert.Equal(HttpStatusCode.Forbidden, api.Status);
                api.Post(Root + "verify-auth-settings", new { AuthType = "LDAP", UserName = "nancy" }, Api.CustomerToken);
                Assert.Equal(HttpStatusCode.Forbidden, api.Status);
            }
        }
    }
}
