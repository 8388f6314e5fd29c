/*
 * Integration tests that drive the panel's Office 365 routes through the Api test client. Each
 * test posts, puts and reads routes, then checks the returned JSON, api.Status after each call,
 * and the remote PowerShell host o365-01 queried through api.Remote. The helpers build a common
 * starting point: Tenant posts an EU offer catalogue and creates an organization with one E3
 * subscription, Subscription and Hosted read that back, and User provisions a user with the chosen
 * SKUs. Each test opens its own Api in a using block, so all state is built and disposed inside
 * that test. A failing call still returns normally, so each error case is checked by reading
 * api.Status on the next line.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRARENEX.Tests
{
    public class O365OrganizationsTests
    {
        /// <summary>
        /// Tenant id of an existing customer. The tests import it with PUT office365/customers and
        /// find it by company name instead of creating it through Tenant.
        /// </summary>
        private const string Northwind = "5e1c7a0e-0000-4000-8000-00000000a001";

        /// <summary>
        /// A subscription read, which looks into the application state that the host gives.
        /// </summary>
        private static JToken Hosted(Api api, string path)
        {
            // Subscription reads go through this helper, not api.Get alone. For the length of the
            // call it installs a bare request context in HttpContext.Current, with an empty query
            // string and a response that discards its output.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
            var answer = api.Get(path);
            // The context is cleared right after the read, so later calls in the same test run
            // without one, as every other route in these tests does.
            HttpContext.Current = null;
            return answer;
        }

        /// <summary>
        /// A new tenant with one licence of Office 365 E3, with E3 and Business Premium in the catalogue.
        /// </summary>
        private static int Tenant(Api api, string name = "contoso")
        {
            // The catalogue must exist before the organization, because SubscriptionIds names an
            // offer from it by its OfferId.
            api.Post("office365/offers", new { Region = "EU", Offers = new[] { new { OfferId = "O365-E3", Price = 20 }, new { OfferId = "O365-BP", Price = 15 } } });
            // The returned Id is the panel's organization id, which every later route takes in its
            // path. The name also sets the domain, name plus .onmicrosoft.com, which the first
            // test checks.
            return (int)api.Post("office365/organizations", new { SystemName = name, SubscriptionIds = new[] { "O365-E3" } })["Id"];
        }

        /// <summary>
        /// Returns the O365SubscriptionId of the first entry in the organization's subscription
        /// list, read through Hosted. Right after Tenant the only entry is the E3 subscription.
        /// </summary>
        private static int Subscription(Api api, int organizationId)
        {
            return (int)Hosted(api, "office365/" + organizationId + "/subscriptions")["Data"][0]["O365SubscriptionId"];
        }

        /// <summary>
        /// Creates a user in the given organization with one ProvisionLicenses entry per SKU; with
        /// no SKUs the user gets no licence. The response body is returned even when the request is
        /// refused, so callers read ErrorMessage or Message there and cast Id only where success is
        /// expected.
        /// </summary>
        private static JToken User(Api api, int organizationId, string name, params string[] skus)
        {
            return api.Post("office365/" + organizationId + "/users", new { O365OrganizationId = organizationId, UserName = name, DisplayName = name + " Smith", Password = "Secret123!", ProvisionLicenses = skus.Select(s => new { SkuId = s }) });
        }

        /// <summary>
        /// Runs Get-CsOnlineUser for one identity on the remote host and returns the result as a
        /// JToken so fields can be read by name. Single throws unless exactly one user matches.
        /// </summary>
        private static JToken Remote(Api api, string identity)
        {
            return JToken.FromObject(api.Remote("o365-01", "Get-CsOnlineUser", new { Identity = identity }).Single());
        }

        /// <summary>
        /// The domain must be the system name plus .onmicrosoft.com, and exactly one matching
        /// Partner Center customer must exist on the remote host. A second organization with the
        /// same system name is refused with Conflict, even when it asks for no subscriptions.
        /// </summary>
        [Fact]
        public void Tenants_are_made_at_partner_center_listed_transferred_and_deleted()
        {
            using (var api = new Api())
            {
                var id = Tenant(api);
                var tenant = api.Get("office365/organizations/" + id)["Data"];
                Assert.Equal("contoso.onmicrosoft.com", (string)tenant["Domain"]);
                Assert.Single(api.Remote("o365-01", "Get-PartnerCustomer", new { Domain = "contoso.onmicrosoft.com" }));
                Assert.Single(api.Get("office365/organizations")["Data"]);
                api.Post("office365/organizations", new { SystemName = "contoso", SubscriptionIds = new string[0] });
                Assert.Equal(HttpStatusCode.Conflict, api.Status);
                // Both SubscriptionIds entries are the same id, because the tenant holds only its
                // E3 subscription. After the transfer to customer 2, the tenant appears in the
                // list read with Api.CustomerToken.
                api.Put("office365/organizations/" + id + "/transfer", new { CustomerId = 2, SubscriptionIds = new[] { Subscription(api, id), Subscription(api, id) } });
                Assert.Single(api.Get("office365/organizations", Api.CustomerToken)["Data"]);
                // Deleting the tenant empties the list read without a token.
                api.Delete("office365/organizations/" + id);
                Assert.Empty(api.Get("office365/organizations")["Data"]);
            }
        }

        [Fact]
        public void Skype_online_privacy_meeting_and_push_settings_are_set_and_read()
        {
            using (var api = new Api())
            {
                var id = Tenant(api);
                var identity = (string)api.Get("office365/organizations/" + id + "/skype")["Data"]["Identity"];
                // Anonymous user handling is stored per device type and read back keyed by it, so
                // the Wifi entry carries Actions 1. The Web entry that allows both actions and
                // transfers is refused with PreconditionFailed.
                api.Put("office365/organizations/" + id + "/skype-privacy", new { AnonymousUserHandling = new[] { new { DeviceType = "Wifi", Actions = 1, Transfers = 0 } } });
                Assert.Equal(1, (int)api.Get("office365/organizations/" + id + "/skype-privacy")["Data"]["Wifi"]["Actions"]);
                api.Put("office365/organizations/" + id + "/skype-privacy", new { AnonymousUserHandling = new[] { new { DeviceType = "Web", Actions = 1, Transfers = 1 } } });
                Assert.Equal(HttpStatusCode.PreconditionFailed, api.Status);
                api.Put("office365/organizations/" + id + "/skype-meeting", new { MeetingUrl = "https://meet.contoso.example", LiveMeetingConfigured = true });
                Assert.Equal("https://meet.contoso.example", (string)api.Get("office365/organizations/" + id + "/skype-meeting")["Data"]["MeetingUrl"]);
                // The push notification settings are addressed by the Identity read from the
                // tenant's skype route, so that read has to come first.
                api.Put("office365/organizations/" + id + "/skype-push-notification-config", new { Identity = identity, IosPush = true });
                Assert.True((bool)api.Get("office365/organizations/" + id + "/skype-push-notification-config")["Data"]["IosPush"]);
            }
        }

        [Fact]
        public void Federated_domains_are_allowed_blocked_removed_and_the_flags_set()
        {
            using (var api = new Api())
            {
                // All calls below use the tenant's federation route. The unknown-domains flag is
                // written there but read from the plain skype route, which is the same path with
                // "-federation" removed.
                var url = "office365/organizations/" + Tenant(api) + "/skype-federation";
                api.Put(url + "/allowed-domains", new { AllowedFederatedDomains = new[] { "fabrikam.example", "tailspin.example" } });
                api.Put(url + "/blocked-domains", new { BlockedFederatedDomains = new[] { "spam.example", "junk.example" } });
                // Removal uses Send with HttpMethod.Delete because the domains to remove travel in
                // the request body, and the plain Delete helper takes no body.
                api.Send(HttpMethod.Delete, url + "/allowed-domains", new { AllowedFederatedDomains = new[] { "tailspin.example" } });
                api.Send(HttpMethod.Delete, url + "/blocked-domains", new { BlockedFederatedDomains = new[] { "junk.example" } });
                // Two domains were allowed and two blocked, and one of each was removed, so only
                // the first of each list remains.
                Assert.Equal(new[] { "fabrikam.example" }, api.Get(url + "/allowed-domains")["Data"]["AllowedDomains"].ToObject<string[]>());
                Assert.Single(api.Get(url + "/blocked-domains")["Data"]["BlockedDomains"]);
                api.Put(url, new { AllowUnknownDomains = true });
                Assert.True((bool)api.Get(url.Replace("-federation", ""))["Data"]["AllowFederationWithUnknownDomains"]);
                // An empty allowed list is refused with BadRequest; it does not clear the list.
                api.Put(url + "/allowed-domains", new { AllowedFederatedDomains = new string[0] });
                Assert.Equal(HttpStatusCode.BadRequest, api.Status);
            }
        }

        [Fact]
        public void Users_get_licences_and_the_last_ones_send_a_mail()
        {
            using (var api = new Api())
            {
                var id = Tenant(api);
                // Before any user exists, the single E3 subscription is raised to a quantity of 6;
                // all licences in this test come from it.
                api.Put("office365/subscriptions/" + Subscription(api, id), new { O365SubscriptionId = Subscription(api, id), OfferId = "O365-E3", Quantity = 6 });
                // The mail folder under the application's base directory is counted before any
                // user is created, starting from zero if the folder is missing. Exactly one new
                // file is expected once the licence-free user receives an E3 licence.
                var mail = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "App_Data/mail");
                var mails = Directory.Exists(mail) ? Directory.GetFiles(mail).Length : 0;
                var userId = (int)User(api, id, "anna", "O365-E3")["Id"];
                // The second user asks for E3 and Business Premium together and is refused with
                // this exact text, misspelling included. That user is never created, which is why
                // the later user count is two.
                Assert.Equal("25% of availble licenses exceeded.", (string)User(api, id, "ben", "O365-E3", "O365-BP")["ErrorMessage"]);
                // This user is created with no licence, so only the licences route decides what
                // they hold.
                var bob = (int)User(api, id, "bob")["Id"];
                api.Put("office365/" + id + "/users/" + bob + "/licenses", new { ProvisionLicenses = new[] { new { SkuId = "O365-E3", Quantity = 1 } } });
                Assert.Equal(new[] { "O365-E3" }, api.Get("office365/users/" + bob)["Licenses"].ToObject<string[]>());
                Assert.Equal(mails + 1, Directory.GetFiles(mail).Length);
                // Removal sends a Quantity of -1 for the SKU in the body of a DELETE, after which
                // the user holds no licences.
                api.Send(HttpMethod.Delete, "office365/" + id + "/users/" + bob + "/licenses", new { ProvisionLicenses = new[] { new { SkuId = "O365-E3", Quantity = -1 } } });
                Assert.Empty(api.Get("office365/users/" + bob)["Licenses"]);
                Assert.Equal(2, api.Get("office365/" + id + "/users").Count());
                // The password is changed with Force set. The remote host then shows the new
                // password on that user, while the panel's own user list leaves NewPassword null.
                api.Put("office365/" + id + "/users/" + userId + "/password", new { Password = "Other123!", Force = true });
                Assert.Equal("Other123!", (string)Remote(api, "anna@contoso.onmicrosoft.com")["NewPassword"]);
                Assert.Null(api.Get("office365/" + id + "/users")[0]["NewPassword"]);
                // Deleting the first user leaves only the licence-free one in the list.
                api.Delete("office365/" + id + "/users/" + userId);
                Assert.Single(api.Get("office365/" + id + "/users"));
            }
        }

        [Fact]
        public void Skype_users_audio_video_and_policies_go_through_the_powershell_service()
        {
            using (var api = new Api())
            {
                // This test imports an existing tenant instead of calling Tenant. PUT
                // office365/customers links that tenant to customer 1 and returns the organization
                // id that every later route uses.
                var id = (int)api.Put("office365/customers", new { TenantId = Northwind, CustomerId = 1 })["Id"];
                var userId = (int)User(api, id, "nancy", "O365-E3")["Id"];
                var url = "office365/" + id + "/users/" + userId;
                // The Skype identity is the user name at the imported tenant's onmicrosoft.com
                // domain. These Skype routes wrap their result in a Response object.
                Assert.Equal("nancy@northwind.onmicrosoft.com", (string)api.Get(url + "/skype")["Data"]["Response"]["Identity"]);
                api.Put(url + "/audio-video-status", new { AudioVideoDisabled = true, Identity = "nancy" });
                // The stored value is the PowerShell literal "$true" as a string, not a JSON
                // boolean.
                Assert.Equal("$true", (string)api.Get(url + "/audio-video-status")["Data"]["Response"]["AudioVideoDisabled"]);
                Assert.Equal(new[] { "Tag:InternationalCalls" }, api.Get("office365/organizations/" + id + "/user-policies?Type=Voice")["Data"]["Voice"].ToObject<string[]>());
                api.Put(url + "/voice-policy", new { PolicyName = "Tag:InternationalCalls" });
                // A PolicyName of "-" reaches the remote host as a quoted space, as the
                // MobilityPolicy check shows, while a named policy passes through unchanged.
                api.Put(url + "/mobility-policy", new { PolicyName = "-" });
                Assert.Equal("Tag:InternationalCalls", (string)Remote(api, "nancy@northwind.onmicrosoft.com")["VoicePolicy"]);
                Assert.Equal("\" \"", (string)Remote(api, "nancy@northwind.onmicrosoft.com")["MobilityPolicy"]);
                // A voice policy request without a PolicyName is refused with BadRequest.
                api.Put(url + "/voice-policy", new { });
                Assert.Equal(HttpStatusCode.BadRequest, api.Status);
            }
        }

        [Fact]
        public void Subscriptions_are_added_changed_suspended_resumed_and_upgraded()
        {
            using (var api = new Api())
            {
                var id = Tenant(api);
                // Buying three Business Premium licences adds a second subscription next to the E3
                // one from Tenant, so TotalCount becomes 2.
                api.Post("office365/" + id + "/subscriptions", new { O365OrganizationId = id, Subscriptions = new[] { new { OfferId = "O365-BP", Quantity = 3 } } });
                Assert.Equal(2, (int)Hosted(api, "office365/" + id + "/subscriptions")["TotalCount"]);
                // Subscription takes the first entry of that list. Suspend, resume and upgrade
                // below all act on whichever subscription that entry is.
                var subscriptionId = Subscription(api, id);
                api.Put("office365/subscriptions/" + subscriptionId + "/suspend", null);
                Assert.Equal("suspended", (string)Hosted(api, "office365/subscriptions/" + subscriptionId)["Data"]["Status"]);
                api.Put("office365/subscriptions/" + subscriptionId + "/resume", null);
                // Exactly one upgrade target is offered, E5, even though E5 is not in the
                // catalogue Tenant posts.
                Assert.Equal("O365-E5", (string)api.Get("office365/subscriptions/upgrade/" + subscriptionId).Single()["Identity"]);
                // A Full upgrade to a plan outside that list is refused with BadRequest. Upgrading
                // to the offered target succeeds and replaces the subscription's OfferId.
                api.Put("office365/subscriptions/upgrade/" + subscriptionId, new { UpgradeType = "Full", PlanId = "O365-BP" });
                Assert.Equal(HttpStatusCode.BadRequest, api.Status);
                api.Put("office365/subscriptions/upgrade/" + subscriptionId, new { UpgradeType = "Full", PlanId = "O365-E5" });
                Assert.Equal("O365-E5", (string)Hosted(api, "office365/subscriptions/" + subscriptionId)["Data"]["OfferId"]);
            }
        }

        [Fact]
        public void Add_ons_of_the_subscriptions_offer_are_bought_at_partner_center()
        {
            using (var api = new Api())
            {
                var id = Tenant(api);
                var subscriptionId = Subscription(api, id);
                // Before any purchase the subscription's add-on list answers NotFound, while the
                // all route lists the single add-on its offer allows.
                api.Get("office365/subscriptions/addons?O365SubscriptionId=" + subscriptionId);
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
                Assert.Equal("O365-STORAGE", (string)api.Get("office365/subscriptions/addons/all?O365SubscriptionId=" + subscriptionId)["Data"].Single()["Identity"]);
                var url = "office365/subscriptions/addons/purchase/" + id + "/" + subscriptionId;
                // Buying an offer that is not an add-on of this subscription fails with 404 in two
                // places: the body's HttpStatusCode and api.Status.
                Assert.Equal(404, (int)api.Post(url, new { Orders = new[] { new { OfferId = "O365-BP", Quantity = 1 } } })["HttpStatusCode"]);
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
                api.Post(url, new { Orders = new[] { new { OfferId = "O365-STORAGE", Quantity = 2 } } });
                // After buying two of the listed add-on, the subscription's add-on list holds one
                // entry with quantity 2.
                Assert.Equal(2L, api.Get("office365/subscriptions/addons?O365SubscriptionId=" + subscriptionId)["Data"].Single()["Quantity"]);
            }
        }

        [Fact]
        public void An_imported_customer_shows_its_exchange_and_sharepoint_online()
        {
            using (var api = new Api())
            {
                // The company-name search matches the partial name north and returns the tenant id
                // as Identity, before anything has been imported.
                Assert.Equal(Northwind, (string)api.Get("office365/customers?CompanyName=north").Single()["Identity"]);
                var id = (int)api.Put("office365/customers", new { TenantId = Northwind, CustomerId = 2 })["Id"];
                // Importing the same tenant a second time is refused with Conflict.
                api.Put("office365/customers", new { TenantId = Northwind, CustomerId = 2 });
                Assert.Equal(HttpStatusCode.Conflict, api.Status);
                // The imported tenant comes with one subscription of quantity 10. Its Exchange and
                // SharePoint routes read the existing tenant's data: one public folder mailbox,
                // the Default ActiveSync policy and two web templates.
                Assert.Equal(10, (int)Hosted(api, "office365/" + id + "/subscriptions")["Data"].Single()["Quantity"]);
                Assert.Equal("northwind-pf-01", (string)api.Get("office365/organizations/" + id + "/public-folder-mailboxes")["Data"].Single()["Identity"]);
                Assert.Equal("Default", (string)api.Get("office365/organizations/" + id + "/activesync-policies")["Data"].Single()["Name"]);
                Assert.Equal(2, api.Get("office365/organizations/" + id + "/sharepoint-web-templates?O365OrganizationId=" + id).Count());
            }
        }

        [Fact]
        public void Offers_are_kept_refreshed_and_deleted_and_the_cloud_agreement_is_signed()
        {
            using (var api = new Api())
            {
                var id = Tenant(api);
                // The catalogue starts with a monthly billing cycle. Posting an offer id that
                // Partner Center does not know is refused with NotFound.
                Assert.Equal("monthly", (string)api.Get("office365/offers").First()["BillingCycle"]);
                api.Post("office365/offers", new { Region = "EU", Offers = new[] { new { OfferId = "O365-E9", Price = 1 } } });
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
                // The billing cycle is first changed on the remote host. The update-billing-cycle
                // route then refreshes the catalogue from there and returns the new list, so
                // annual shows without a separate read.
                api.Remote("o365-01", "Set-PartnerOffer", new { Identity = "O365-E3", BillingCycle = "annual" });
                Assert.Equal("annual", (string)api.Put("office365/offers/update-billing-cycle", null).First()["BillingCycle"]);
                // Deleting Business Premium leaves only E3 in the catalogue.
                api.Delete("office365/offers/O365-BP");
                Assert.Single(api.Get("office365/offers"));
                // A new tenant has no cloud agreement, so reads answer NotFound until the PUT
                // signs one.
                api.Get("office365/organizations/" + id + "/cloud-agreement");
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
                api.Put("office365/organizations/" + id + "/cloud-agreement", new { O365OrganizationId = id, FirstName = "Ann", LastName = "Lee", Email = "ann@contoso.example" });
                Assert.Equal("Lee", (string)api.Get("office365/organizations/" + id + "/cloud-agreement")["LastName"]);
            }
        }

        [Fact]
        public void The_office_365_notification_settings_are_saved()
        {
            using (var api = new Api())
            {
                // The settings exist before anything is saved and start out active. After the PUT
                // turns the single item off, the read with metadata=false shows it inactive.
                Assert.True((bool)api.Get("office365/o365-noti-settings").Single()["IsActive"]);
                api.Put("office365/o365-noti-settings", new { Items = new[] { new { OwnerId = 1, ServiceId = 5, ServiceName = "Office365 Service", IsActive = false, EmailAccountId = "ops@panel.local" } } });
                Assert.False((bool)api.Get("office365/o365-noti-settings?metadata=false").Single()["IsActive"]);
                // An item with OwnerId 0 is refused with BadRequest.
                api.Put("office365/o365-noti-settings", new { Items = new[] { new { OwnerId = 0, ServiceId = 5 } } });
                Assert.Equal(HttpStatusCode.BadRequest, api.Status);
            }
        }

        [Fact]
        public void Unknown_tenants_licences_it_does_not_hold_and_a_second_suspension_are_refused()
        {
            using (var api = new Api())
            {
                var id = Tenant(api);
                var subscriptionId = Subscription(api, id);
                // The tenant holds only E3, now raised to 8. Asking for Business Premium is
                // therefore refused with BadRequest and a message naming that SKU.
                api.Put("office365/subscriptions/" + subscriptionId, new { O365SubscriptionId = subscriptionId, OfferId = "O365-E3", Quantity = 8 });
                // Organization 99 does not exist, so both the user post and the Skype read answer
                // NotFound.
                User(api, 99, "x", "O365-E3");
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
                api.Get("office365/organizations/99/skype");
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
                Assert.Contains("no free licence of O365-BP", (string)User(api, id, "x", "O365-BP")["Message"]);
                Assert.Equal(HttpStatusCode.BadRequest, api.Status);
                // The first suspension succeeds. Suspending a subscription that is already
                // suspended answers PreconditionFailed.
                api.Put("office365/subscriptions/" + subscriptionId + "/suspend", null);
                api.Put("office365/subscriptions/" + subscriptionId + "/suspend", null);
                Assert.Equal(HttpStatusCode.PreconditionFailed, api.Status);
            }
        }
    }
}
