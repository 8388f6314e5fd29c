/*
 * Tests the resource (room and equipment) mailbox routes against one seeded organization. The seed
 * holds two users, a group and one room mailbox, and xUnit rebuilds it for every test. Mbx builds
 * routes under the room's mailbox id, and Recipients builds the alias list body that the
 * permission, membership, delegate and policy routes share. Each test checks the API's own answers
 * and, through OnExchange, the Exchange-side record. Refusals are read from _api.Status straight
 * after the call.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRARENEX.Tests
{
    public class ExchangeResourceMailboxTests
    {
        private const string Root = "exchange/resource-mailboxes";
        private readonly Api _api = new Api();
        private readonly int _roomId;

        /// <summary>
        /// bob and carol are the known recipients used below, and staff is the only group. The room
        /// is created last, so its id comes from the post response and not from a fixed number.
        /// </summary>
        public ExchangeResourceMailboxTests()
        {
            _api.Post("organizations/active-directory", new { SystemName = "contoso" });
            _api.Post("organizations/exchange", new { SystemName = "contoso" });
            _api.Post("active-directory/users", new { OrganizationId = 1, SystemName = "bob", Password = "Secret123!" });
            _api.Post("active-directory/users", new { OrganizationId = 1, SystemName = "carol", Password = "Secret123!" });
            _api.Post("active-directory/groups", new { OrganizationId = 1, SystemName = "staff" });
            // The id is read from ExgMailboxId in the create response and is used for every room
            // route.
            _roomId = (int)_api.Post(Root, new { Alias = "room1", DisplayName = "Room 1", ResourceType = "Room" })["ExgMailboxId"];
        }

        private string Mbx(string path)
        {
            return Root + "/" + _roomId + "/" + path;
        }

        /// <summary>
        /// JToken.FromObject turns the first remote result into JSON, so its properties can be
        /// indexed and cast like API responses. The default command reads the mailbox;
        /// Get-CalendarProcessing reads booking settings.
        /// </summary>
        private JToken OnExchange(string command = "Get-Mailbox")
        {
            return JToken.FromObject(_api.Remote("exchange-01", command, new { Identity = "room1" })[0]);
        }

        private static object Recipients(params string[] aliases)
        {
            // Gives { Recipients: [ { Alias } ... ] }. For example, Recipients("bob", "carol")
            // sends two entries.
            return new { Recipients = aliases.Select(a => new { Alias = a }) };
        }

        [Fact]
        public void Resource_mailboxes_are_created_listed_read_disabled_and_deleted()
        {
            using (_api)
            {
                Assert.Equal("Room", (string)OnExchange()["Type"]);
                // A lower-case resource type is accepted; the listing below reports it as
                // "Equipment".
                var projector = _api.Post(Root, new { Alias = "beamer", DisplayName = "Projector", ResourceType = "equipment" });
                Assert.Equal(HttpStatusCode.Created, _api.Status);
                Assert.Equal(1, (int)projector["OrganizationId"]);
                // This creates an ordinary user mailbox for the first user. The next assertion
                // shows it is not counted among resource mailboxes: the count of 2 is the room
                // plus the projector.
                _api.Post("exchange/mailboxes", new { ObjectId = 1 });
                Assert.Equal(2, (int)_api.Get(Root)["TotalCount"]);
                // The search term "proj" matches the display name Projector, not the alias beamer,
                // and exactly one item comes back.
                Assert.Equal("Equipment", (string)_api.Get(Root + "?SearchTerm=proj")["Items"].Single()["MailboxType"]);
                Assert.Equal("room1@contoso.panel.local", (string)_api.Get(Root + "/" + _roomId)["PrimarySmtpAddress"]);
                _api.Put(Mbx("enable-disable"), new { IsEnabled = false });
                Assert.True((bool)OnExchange()["AccountDisabled"]);
                // One delete removes both the Exchange mailbox and the directory account behind
                // it, as the two checks after it show.
                _api.Delete(Root + "/" + _roomId);
                Assert.Empty(_api.Remote("exchange-01", "Get-Mailbox", new { Type = "Room" }));
                Assert.Empty(_api.Remote("ad-01", "Get-ADUser", new { DisplayName = "Room 1" }));
                // Stored() exposes the stored tables. Exactly one operation log entry with that
                // ActionType is expected, and its RecordId must be the deleted room.
                var deleted = _api.Stored()["OperationLogDto"].Single(l => (int?)l["ActionType"] == 2);
                Assert.Equal(_roomId, (int)deleted["RecordId"]);
                // Vehicle is not an accepted resource type, so creation is refused with
                // BadRequest.
                _api.Post(Root, new { Alias = "car", DisplayName = "Car", ResourceType = "Vehicle" });
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
            }
        }

        [Fact]
        public void An_archive_is_added_read_updated_and_disabled()
        {
            using (_api)
            {
                _api.Post(Mbx("archive-mailbox"), new { ArchiveName = "Old bookings" });
                _api.Put(Mbx("archive-mailbox"), new { ArchiveName = "Older bookings", ArchiveQuota = "10GB" });
                // Disabling the archive makes Archive read false, while the renamed archive name
                // stays.
                _api.Put(Mbx("archive-mailbox/enable-disable"), new { IsDisabledArchiveMailbox = true });
                var archive = _api.Get(Mbx("archive-mailbox"));
                Assert.Equal("Older bookings", (string)archive["ArchiveName"]);
                Assert.False((bool)archive["Archive"]);
                // The room already has an archive, so a second add answers Conflict.
                _api.Post(Mbx("archive-mailbox"), new { ArchiveName = "Again" });
                Assert.Equal(HttpStatusCode.Conflict, _api.Status);
            }
        }

        [Fact]
        public void General_and_advanced_properties_are_updated_and_read()
        {
            using (_api)
            {
                _api.Put(Mbx("general-properties"), new { DisplayName = "Board room", Office = "HQ" });
                Assert.Equal("HQ", (string)_api.Get(Mbx("general-properties"))["Office"]);
                Assert.Equal("Board room", (string)OnExchange()["DisplayName"]);
                _api.Put(Mbx("advanced-properties"), new { ProhibitSendQuota = "1GB", HiddenFromAddressListsEnabled = true });
                Assert.True((bool)_api.Get(Mbx("advanced-properties"))["HiddenFromAddressListsEnabled"]);
                // A general properties update without DisplayName is refused, even though the
                // Office value is valid.
                _api.Put(Mbx("general-properties"), new { Office = "HQ" });
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
            }
        }

        [Fact]
        public void Addresses_are_added_made_primary_and_deleted()
        {
            using (_api)
            {
                // Two addresses are added and board@ becomes primary, then b2@ is removed. That
                // leaves board@ and the original room1@ address, which gives the count of 2.
                _api.Post(Mbx("email-addresses"), new { EmailAddresses = new[] { "board@contoso.panel.local", "b2@contoso.panel.local" } });
                _api.Put(Mbx("email-addresses"), new { EmailAddress = "board@contoso.panel.local" });
                _api.Send(HttpMethod.Delete, Mbx("email-addresses?EmailAddresses=b2@contoso.panel.local"));
                var addresses = _api.Get(Mbx("email-addresses"));
                Assert.Equal("board@contoso.panel.local", (string)addresses["PrimarySmtpAddress"]);
                Assert.Equal(2, addresses["EmailAddresses"].Count());
                // Changing the primary address is also reflected in the mailbox's own record.
                Assert.Equal("board@contoso.panel.local", (string)_api.Get(Root + "/" + _roomId)["PrimarySmtpAddress"]);
                _api.Post(Mbx("email-addresses"), new { EmailAddresses = new[] { "board@contoso.panel.local" } });
                Assert.Equal(HttpStatusCode.Conflict, _api.Status);
            }
        }

        [Fact]
        public void Permissions_and_senders_are_added_listed_and_removed()
        {
            using (_api)
            {
                // Every list runs the same cycle. bob and carol are added, carol is removed, only
                // bob should remain, and removing carol again must answer NotFound.
                foreach (var list in new[] { "send-on-behalf", "full-access-permissions", "send-as-permissions", "accepted-senders", "rejected-senders" })
                {
                    _api.Put(Mbx(list), Recipients("bob", "carol"));
                    _api.Send(HttpMethod.Delete, Mbx(list), Recipients("carol"));
                    var holders = _api.Get(Mbx(list));
                    // Some of these lists answer under a Recipients key and others under Items, so
                    // the code reads whichever one is present.
                    Assert.Equal("bob", (string)(holders["Recipients"] ?? holders["Items"]).Single()["Alias"]);
                    _api.Send(HttpMethod.Delete, Mbx(list), Recipients("carol"));
                    Assert.Equal(HttpStatusCode.NotFound, _api.Status);
                }
                // rejected-senders is the last list in the loop and still holds bob, so Exchange
                // reports him in RejectMessagesFrom.
                Assert.Equal("bob", (string)OnExchange()["RejectMessagesFrom"].Single());
            }
        }

        [Fact]
        public void Forwarding_is_set_and_statistics_are_read()
        {
            using (_api)
            {
                // ForwardingAddress takes a recipient alias, and DeliverToMailboxAndForward is
                // sent with it.
                _api.Put(Mbx("forwarding-address"), new { ForwardingAddress = "bob", DeliverToMailboxAndForward = true });
                Assert.Equal("bob", (string)_api.Get(Mbx("forwarding-address"))["ForwardingAddress"]);
                // The item count is changed directly on Exchange. Reading stats then returns 12,
                // so stats come from Exchange at read time, not from a stored copy.
                _api.Remote("exchange-01", "Set-Mailbox", new { Identity = "room1", ItemCount = 12 });
                Assert.Equal(12, (int)_api.Get(Mbx("stats"))["ItemCount"]);
                // An alias that matches no recipient is refused with BadRequest.
                _api.Put(Mbx("forwarding-address"), new { ForwardingAddress = "ghost" });
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
            }
        }

        [Fact]
        public void The_resource_joins_and_leaves_groups()
        {
            using (_api)
            {
                // The room joins the group staff, and the group is listed under Items by its
                // alias.
                _api.Put(Mbx("memberships"), Recipients("staff"));
                Assert.Equal("staff", (string)_api.Get(Mbx("memberships"))["Items"].Single()["Alias"]);
                _api.Send(HttpMethod.Delete, Mbx("memberships"), Recipients("staff"));
                Assert.Empty(_api.Get(Mbx("memberships"))["Items"]);
                // The room has already left staff, so leaving again answers NotFound.
                _api.Send(HttpMethod.Delete, Mbx("memberships"), Recipients("staff"));
                Assert.Equal(HttpStatusCode.NotFound, _api.Status);
            }
        }

        [Fact]
        public void Delegates_are_added_replaced_listed_and_removed()
        {
            using (_api)
            {
                _api.Put(Mbx("delegates"), Recipients("bob"));
                // update-delegates replaces the delegate list instead of adding to it. bob is gone
                // afterwards, which is why removing him later answers NotFound.
                _api.Put(Mbx("update-delegates"), Recipients("carol", "staff"));
                _api.Send(HttpMethod.Delete, Mbx("delegates"), Recipients("staff"));
                Assert.Equal("carol", (string)_api.Get(Mbx("delegates")).Single()["Alias"]);
                // Delegates are stored in the Exchange calendar processing settings, not on the
                // mailbox record.
                Assert.Equal("carol", (string)OnExchange("Get-CalendarProcessing")["ResourceDelegates"].Single());
                _api.Send(HttpMethod.Delete, Mbx("delegates"), Recipients("bob"));
                Assert.Equal(HttpStatusCode.NotFound, _api.Status);
            }
        }

        [Fact]
        public void Policy_user_lists_are_added_listed_and_removed()
        {
            using (_api)
            {
                // Each policy list gets bob and carol, loses bob, and must then list only carol.
                foreach (var list in new[] { "book-in-policy-users", "request-in-policy-users", "request-out-policy-users" })
                {
                    _api.Put(Mbx(list), Recipients("bob", "carol"));
                    _api.Send(HttpMethod.Delete, Mbx(list), Recipients("bob"));
                    Assert.Equal("carol", (string)_api.Get(Mbx(list)).Single()["Alias"]);
                }
                // The request-out-policy-users list is the one that Exchange reports as
                // RequestOutOfPolicy.
                Assert.Equal("carol", (string)OnExchange("Get-CalendarProcessing")["RequestOutOfPolicy"].Single());
            }
        }

        [Fact]
        public void Booking_policy_settings_are_updated_and_read()
        {
            using (_api)
            {
                _api.Put(Mbx("resource-mailbox-policy-settings"), new { AutomateProcessing = "AutoAccept", BookingWindowInDays = 90, AllBookInPolicy = true });
                var settings = _api.Get(Mbx("resource-mailbox-policy-settings"));
                Assert.Equal(90, (int)settings["BookingWindowInDays"]);
                Assert.True((bool)settings["AllBookInPolicy"]);
                // A booking window of 5000 days is refused with BadRequest.
                _api.Put(Mbx("resource-mailbox-policy-settings"), new { BookingWindowInDays = 5000 });
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
            }
        }

        [Fact]
        public void Unknown_mailboxes_recipients_and_callers_without_an_organization_are_refused()
        {
            using (_api)
            {
                // This mailbox is an ordinary user mailbox, so the resource route does not find it
                // and answers NotFound.
                var userMailbox = (int)_api.Post("exchange/mailboxes", new { ObjectId = 1 })["ExgMailboxId"];
                _api.Get(Root + "/" + userMailbox);
                Assert.Equal(HttpStatusCode.NotFound, _api.Status);
                _api.Put(Root + "/99/delegates", Recipients("bob"));
                Assert.Equal(HttpStatusCode.NotFound, _api.Status);
                // ghost matches no recipient, so a policy list refuses it with BadRequest rather
                // than NotFound.
                _api.Put(Mbx("book-in-policy-users"), Recipients("ghost"));
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
                // The same listing requested with Api.CustomerToken is refused with Forbidden.
                _api.Get(Root, Api.CustomerToken);
                Assert.Equal(HttpStatusCode.Forbidden, _api.Status);
            }
        }
    }
}
