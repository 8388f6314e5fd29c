/*
 * Integration tests for Exchange Online resource mailboxes (rooms and equipment) managed through
 * the office365/resource-mailboxes routes. The constructor builds the starting point: an Active
 * Directory organization with two users and two groups, an Office 365 organization with an E3
 * subscription, and one Room mailbox whose id every test uses. xUnit creates a new instance of the
 * class for each test case, so each test gets its own Api and room and disposes that Api in its
 * using block. Results are checked both against the panel's answers and against the remote host
 * o365-01, read through Online.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRARENEX.Tests
{
    public class Office365ResourceMailboxTests
    {
        private const string Root = "office365/resource-mailboxes";
        private const string Identity = "room1@contoso.onmicrosoft.com";
        /// <summary>
        /// One client per test instance, used first by the constructor and then by the test, which
        /// disposes it at the end.
        /// </summary>
        private readonly Api _api = new Api();
        /// <summary>
        /// ExgMailboxId of the room created in the constructor. Mbx and the per-id routes are built
        /// from it.
        /// </summary>
        private readonly int _roomId;

        public Office365ResourceMailboxTests()
        {
            // The OrganizationId of 1 used below relies on this being the first organization
            // created in this Api.
            _api.Post("organizations/active-directory", new { SystemName = "contoso" });
            _api.Post("active-directory/users", new { OrganizationId = 1, SystemName = "bob", Password = "Secret123!" });
            _api.Post("active-directory/users", new { OrganizationId = 1, SystemName = "carol", Password = "Secret123!" });
            _api.Post("active-directory/groups", new { OrganizationId = 1, SystemName = "staff" });
            _api.Post("active-directory/groups", new { OrganizationId = 1, SystemName = "board" });
            // The offer and an Office 365 organization with the same system name give organization
            // 1 its Exchange Online subscription. Without one, mailbox routes answer
            // PreconditionFailed, as the test with organization 2 shows.
            _api.Post("office365/offers", new { Region = "EU", Offers = new[] { new { OfferId = "O365-E3", Price = 20 } } });
            _api.Post("office365/organizations", new { SystemName = "contoso", SubscriptionIds = new[] { "O365-E3" } });
            _roomId = (int)_api.Post(Root, new { OrganizationId = 1, Alias = "room1", DisplayName = "Room 1", ResourceType = "Room" })["ExgMailboxId"];
        }

        private string Mbx(string path)
        {
            // Builds a route under the room mailbox; with a room id of 1 and path stats, the
            // result is Root/1/stats.
            return Root + "/" + _roomId + "/" + path;
        }

        private JToken Online(string command = "Get-Mailbox")
        {
            // Runs a command on the remote host for the room and returns its first result as a
            // JToken. new { Identity } takes its property name from the constant, so the command
            // receives Identity set to the room's address.
            return JToken.FromObject(_api.Remote("o365-01", command, new { Identity })[0]);
        }

        private static object Recipients(params string[] aliases)
        {
            // Builds the body shared by the recipient-list routes: one object with an Alias per
            // name. Called with no names, it produces an empty Recipients list.
            return new { Recipients = aliases.Select(a => new { Alias = a }) };
        }

        [Fact]
        public void Resource_mailboxes_are_created_read_listed_and_deleted()
        {
            using (_api)
            {
                Assert.Equal("Room", (string)Online()["Type"]);
                // A second mailbox, of type Equipment, is created with Created. The search matches
                // part of its display name, and paging with offset 1 and limit 1 skips the room
                // and returns it as the second of two.
                _api.Post(Root, new { OrganizationId = 1, Alias = "beamer", DisplayName = "Projector", ResourceType = "Equipment" });
                Assert.Equal(HttpStatusCode.Created, _api.Status);
                Assert.Equal(Identity, (string)_api.Get(Root + "/" + _roomId)["PrimarySmtpAddress"]);
                Assert.Equal("Projector", (string)_api.Get(Root + "?OrganizationId=1&SearchTerm=proj").Single()["DisplayName"]);
                Assert.Equal("beamer", (string)_api.Get(Root + "?OrganizationId=1&offset=1&limit=1").Single()["Alias"]);
                // After the room is deleted, the remote host holds no Room mailbox. Reusing an
                // alias that is already taken is refused with Conflict, even with a different
                // display name.
                _api.Delete(Root + "/" + _roomId);
                Assert.Empty(_api.Remote("o365-01", "Get-Mailbox", new { Type = "Room" }));
                _api.Post(Root, new { OrganizationId = 1, Alias = "beamer", DisplayName = "Again", ResourceType = "Equipment" });
                Assert.Equal(HttpStatusCode.Conflict, _api.Status);
            }
        }

        [Fact]
        public void A_mailbox_of_an_organization_without_an_exchange_online_subscription_is_refused()
        {
            using (_api)
            {
                // The second organization gets id 2 and has no Office 365 organization, so reading
                // its mailbox's properties answers PreconditionFailed.
                _api.Post("organizations/active-directory", new { SystemName = "fabrikam" });
                var id = _api.Post(Root, new { OrganizationId = 2, Alias = "hall", DisplayName = "Hall", ResourceType = "Room" })["ExgMailboxId"];
                _api.Get(Root + "/" + id + "/general-properties");
                Assert.Equal(HttpStatusCode.PreconditionFailed, _api.Status);
            }
        }

        [Fact]
        public void An_archive_is_enabled_read_and_disabled()
        {
            using (_api)
            {
                _api.Post(Mbx("archive-mailbox"), new { ArchiveName = "Old bookings" });
                // The archive is created and then disabled. The read shows Enabled as the string
                // "Disabled" along with the quota values the test pins, and the remote mailbox
                // reports no archive.
                _api.Put(Mbx("archive-mailbox/enable-disable"), new { Enable = false });
                var archive = _api.Get(Mbx("archive-mailbox"));
                Assert.Equal("Disabled", (string)archive["Enabled"]);
                Assert.Equal(92160, (long)archive["WarningQuota"]);
                Assert.Equal(-1, (long)archive["ProhibitSendQuota"]);
                Assert.False((bool)Online()["Archive"]);
                // Creating an archive again is refused with PreconditionFailed, even while the
                // existing archive is disabled.
                _api.Post(Mbx("archive-mailbox"), new { ArchiveName = "Again" });
                Assert.Equal(HttpStatusCode.PreconditionFailed, _api.Status);
            }
        }

        [Fact]
        public void General_and_advanced_properties_are_updated_and_read()
        {
            using (_api)
            {
                // A DisplayName change is carried into the mailbox record, so the read by id shows
                // the new name as well.
                _api.Put(Mbx("general-properties"), new { DisplayName = "Board room", Office = "HQ" });
                Assert.Equal("HQ", (string)_api.Get(Mbx("general-properties"))["Office"]);
                Assert.Equal("Board room", (string)_api.Get(Root + "/" + _roomId)["DisplayName"]);
                // A general-properties update without DisplayName is refused with BadRequest.
                _api.Put(Mbx("general-properties"), new { Office = "HQ" });
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
                // ProhibitSendQuota is sent as a string such as "1GB" and reaches the remote
                // mailbox unchanged.
                _api.Put(Mbx("advanced-properties"), new { ProhibitSendQuota = "1GB", HiddenFromAddressListsEnabled = true });
                Assert.True((bool)_api.Get(Mbx("advanced-properties"))["HiddenFromAddressListsEnabled"]);
                Assert.Equal("1GB", (string)Online()["ProhibitSendQuota"]);
            }
        }

        [Fact]
        public void Addresses_are_added_made_primary_and_deleted()
        {
            using (_api)
            {
                // Two addresses are added next to the room's own, one is made primary and the
                // other removed, leaving two: the original and the new primary. The removal names
                // its address in the query string, not the body.
                _api.Post(Mbx("email-addresses"), new { EmailAddresses = new[] { "board@contoso.onmicrosoft.com", "b2@contoso.onmicrosoft.com" } });
                _api.Put(Mbx("email-addresses"), new { EmailAddress = "board@contoso.onmicrosoft.com" });
                _api.Send(HttpMethod.Delete, Mbx("email-addresses?EmailAddresses=b2@contoso.onmicrosoft.com"));
                var addresses = _api.Get(Mbx("email-addresses"))["EmailAddresses"];
                Assert.Equal("board@contoso.onmicrosoft.com", (string)addresses["PrimarySmtpAddress"]);
                Assert.Equal(2, addresses["EmailAddresses"].Count());
                // Making an address primary also changes PrimarySmtpAddress in the mailbox record.
                Assert.Equal("board@contoso.onmicrosoft.com", (string)_api.Get(Root + "/" + _roomId)["PrimarySmtpAddress"]);
                // An address in a domain outside the tenant is refused with BadRequest.
                _api.Post(Mbx("email-addresses"), new { EmailAddresses = new[] { "x@fabrikam.com" } });
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
            }
        }

        /// <summary>
        /// Each case pairs a recipient-list route with the key its read answers under. The key does
        /// not always follow the route, as with request-out-policy-users and OutPolicyUsers, or
        /// memberships and Lists.
        /// </summary>
        [Theory]
        [InlineData("send-on-behalf", "DelegateUsers")]
        [InlineData("accepted-senders", "AcceptedSenders")]
        [InlineData("rejected-senders", "RejectedSenders")]
        [InlineData("full-access-permissions", "FullAccessUsers")]
        [InlineData("send-as-permissions", "SendAsUsers")]
        [InlineData("delegates", "Delegates")]
        [InlineData("book-in-policy-users", "BookInPolicyUsers")]
        [InlineData("request-in-policy-users", "RequestInPolicyUsers")]
        [InlineData("request-out-policy-users", "OutPolicyUsers")]
        [InlineData("memberships", "Lists")]
        public void To_J10_J13_to_J16_J18_recipient_lists_are_added_listed_and_removed(string list, string key)
        {
            using (_api)
            {
                // Memberships take groups, so that case uses the constructor's two groups and
                // every other case uses its two users.
                var members = list == "memberships" ? new[] { "staff", "board" } : new[] { "bob", "carol" };
                _api.Put(Mbx(list), Recipients(members));
                // With both members added and the second removed, the list holds only the first.
                // Removing the second again answers NotFound because it is no longer in the list.
                _api.Send(HttpMethod.Delete, Mbx(list), Recipients(members[1]));
                Assert.Equal(members[0], (string)_api.Get(Mbx(list))[key].Single()["Alias"]);
                _api.Send(HttpMethod.Delete, Mbx(list), Recipients(members[1]));
                Assert.Equal(HttpStatusCode.NotFound, _api.Status);
            }
        }

        [Fact]
        public void Forwarding_is_set_and_statistics_are_read()
        {
            using (_api)
            {
                // The forwarding address is given and read back as an alias. An alias that matches
                // no recipient is refused with BadRequest.
                _api.Put(Mbx("forwarding-address"), new { ForwardingAddress = "bob", DeliverToMailboxAndForward = true });
                Assert.Equal("bob", (string)_api.Get(Mbx("forwarding-address"))["ForwardingAddress"]);
                // ItemCount is set directly on the remote mailbox, and the stats route reads it
                // from there, so the value 12 comes back.
                _api.Remote("o365-01", "Set-Mailbox", new { Identity, ItemCount = 12 });
                Assert.Equal(12, (int)_api.Get(Mbx("stats"))["ItemCount"]);
                _api.Put(Mbx("forwarding-address"), new { ForwardingAddress = "ghost" });
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
            }
        }

        [Fact]
        public void Booking_policy_settings_are_updated_and_read()
        {
            using (_api)
            {
                // The booking settings are written and read back, and AllBookInPolicy reaches the
                // remote calendar processing. A booking window of 5000 days is refused with
                // BadRequest.
                _api.Put(Mbx("resource-mailbox-policy-settings"), new { AutomateProcessing = "AutoAccept", BookingWindowInDays = 90, AllBookInPolicy = true });
                var settings = _api.Get(Mbx("resource-mailbox-policy-settings"));
                Assert.Equal(90, (int)settings["BookingWindowInDays"]);
                Assert.True((bool)Online("Get-CalendarProcessing")["AllBookInPolicy"]);
                _api.Put(Mbx("resource-mailbox-policy-settings"), new { BookingWindowInDays = 5000 });
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
                // This relies on subscription 1 being the constructor's E3 subscription. Once it
                // is suspended, changes answer PreconditionFailed and the window stays at 90,
                // while reads still succeed.
                _api.Put("office365/subscriptions/1/suspend", null);
                _api.Put(Mbx("resource-mailbox-policy-settings"), new { BookingWindowInDays = 30 });
                Assert.Equal(HttpStatusCode.PreconditionFailed, _api.Status);
                Assert.Equal(90, (int)_api.Get(Mbx("resource-mailbox-policy-settings"))["BookingWindowInDays"]);
            }
        }

        [Fact]
        public void Unknown_mailboxes_recipients_non_groups_empty_policy_lists_and_foreign_callers_are_refused()
        {
            using (_api)
            {
                // Refusals: an unknown mailbox id answers NotFound, an unknown recipient
                // BadRequest, a user given where memberships take groups BadRequest, an empty
                // book-in policy list PreconditionFailed, and a read with Api.CustomerToken
                // Forbidden.
                _api.Put(Root + "/99/delegates", Recipients("bob"));
                Assert.Equal(HttpStatusCode.NotFound, _api.Status);
                _api.Put(Mbx("send-on-behalf"), Recipients("ghost"));
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
                _api.Put(Mbx("memberships"), Recipients("bob"));
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
                _api.Put(Mbx("book-in-policy-users"), Recipients());
                Assert.Equal(HttpStatusCode.PreconditionFailed, _api.Status);
                _api.Get(Root + "/" + _roomId, Api.CustomerToken);
                Assert.Equal(HttpStatusCode.Forbidden, _api.Status);
            }
        }

        [Fact]
        public void A_linked_user_is_answered_with_its_master_account()
        {
            using (_api)
            {
                // The remote user is marked as linked to a master account. The general properties
                // then carry linkedUsers with that master account's display name.
                _api.Remote("o365-01", "Set-User", new { Identity, IsLinkedUser = true, LinkedMasterAccount = "nancy" });
                Assert.Equal("Nancy Davolio", (string)_api.Get(Mbx("general-properties"))["linkedUsers"]["DisplayName"]);
            }
        }
    }
}
