/*
 * Tests the user mailbox routes against one seeded organization. xUnit rebuilds the seed for every
 * test: a user bob, a group staff, and a user alice with a mailbox. Mbx builds routes under
 * alice's mailbox id, and Recipients builds the alias list body. Tests check the API's answers,
 * the Exchange mailbox read through OnExchange, and directory objects read through Remote on
 * ad-01. They cover permissions, addresses, bulk create and edit, PST export and import, and id
 * handling after deletes. Refusals are read from _api.Status right after each call.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRARENEX.Tests
{
    public class ExgMailboxTests
    {
        private readonly Api _api = new Api();
        private readonly int _mailboxId;

        /// <summary>
        /// bob is created first. Later tests that post ObjectId 1 to create a second mailbox rely
        /// on that being bob's id. alice is created last and gets the only mailbox.
        /// </summary>
        public ExgMailboxTests()
        {
            _api.Post("organizations/active-directory", new { SystemName = "contoso" });
            _api.Post("organizations/exchange", new { SystemName = "contoso" });
            AddUser("bob");
            _api.Post("active-directory/groups", new { OrganizationId = 1, SystemName = "staff" });
            _mailboxId = (int)_api.Post("exchange/mailboxes", new { ObjectId = AddUser("alice") })["ExgMailboxId"];
        }

        /// <summary>
        /// Returns the new user's Id, so the caller can create a mailbox for that user.
        /// </summary>
        private int AddUser(string name)
        {
            return (int)_api.Post("active-directory/users", new { OrganizationId = 1, SystemName = name, Password = "Secret123!" })["Id"];
        }

        private string Mbx(string path)
        {
            return "exchange/mailboxes/" + _mailboxId + "/" + path;
        }

        /// <summary>
        /// Defaults to alice. The bulk test passes "carol" to read a mailbox that a bulk create
        /// made.
        /// </summary>
        private JToken OnExchange(string identity = "alice")
        {
            return JToken.FromObject(_api.Remote("exchange-01", "Get-Mailbox", new { Identity = identity })[0]);
        }

        private static object Recipients(params string[] aliases)
        {
            return new { Recipients = aliases.Select(a => new { Alias = a }) };
        }

        [Fact]
        public void Mailboxes_are_created_listed_read_disabled_and_deleted()
        {
            using (_api)
            {
                Assert.Equal("alice@contoso.panel.local", (string)OnExchange()["PrimarySmtpAddress"]);
                // "ali" matches only alice, so TotalCount is 1 regardless of the page size.
                Assert.Equal(1, (int)_api.Get("exchange/mailboxes?SearchTerm=ali&PageSize=1")["TotalCount"]);
                Assert.Equal("alice", (string)_api.Get("exchange/mailboxes/" + _mailboxId)["Alias"]);
                _api.Put(Mbx("enable-disable"), new { IsEnabled = false });
                Assert.True((bool)OnExchange()["AccountDisabled"]);
                // Disabling a mailbox that is already disabled answers PreconditionFailed, not OK.
                _api.Put(Mbx("enable-disable"), new { IsEnabled = false });
                Assert.Equal(HttpStatusCode.PreconditionFailed, _api.Status);
                _api.Delete("exchange/mailboxes/" + _mailboxId);
                // The deleted mailbox was the organization's only one, so Exchange lists none for
                // contoso.
                Assert.Empty(_api.Remote("exchange-01", "Get-Mailbox", new { Organization = "contoso" }));
                // There is no user with id 99, so no mailbox can be created for it.
                _api.Post("exchange/mailboxes", new { ObjectId = 99 });
                Assert.Equal(HttpStatusCode.NotFound, _api.Status);
            }
        }

        [Fact]
        public void The_activesync_policy_is_set_and_read()
        {
            using (_api)
            {
                _api.Put(Mbx("async-policies"), new { ActiveSyncMailboxPolicy = "Default" });
                Assert.Equal("Default", (string)_api.Get(Mbx("async-policies"))["ActiveSyncMailboxPolicy"]);
                // Mailbox id 0 does not exist, and the route answers NotFound.
                _api.Get("exchange/mailboxes/0/async-policies");
                Assert.Equal(HttpStatusCode.NotFound, _api.Status);
            }
        }

        [Fact]
        public void An_archive_is_added_read_updated_and_disabled()
        {
            using (_api)
            {
                _api.Post(Mbx("archive-mailbox"), new { ArchiveName = "Old mail" });
                // An archive already exists, so adding another answers Conflict.
                _api.Post(Mbx("archive-mailbox"), new { ArchiveName = "Again" });
                Assert.Equal(HttpStatusCode.Conflict, _api.Status);
                _api.Put(Mbx("archive-mailbox"), new { ArchiveName = "Older mail", ArchiveQuota = "50GB" });
                // This disables the archive through the Archive flag. The name set just before it
                // still reads back.
                _api.Put(Mbx("archive-mailbox/enable-disable"), new { Archive = false });
                var archive = _api.Get(Mbx("archive-mailbox"));
                Assert.Equal("Older mail", (string)archive["ArchiveName"]);
                Assert.False((bool)archive["Archive"]);
            }
        }

        [Fact]
        public void General_properties_and_password_go_to_the_directory()
        {
            using (_api)
            {
                _api.Put(Mbx("general-properties"), new { DisplayName = "Alice S.", Department = "Sales" });
                Assert.Equal("Sales", (string)_api.Get(Mbx("general-properties"))["Department"]);
                Assert.Equal("Alice S.", (string)OnExchange()["DisplayName"]);
                _api.Put(Mbx("change-password"), new { Password = "NewSecret99" });
                // The password change lands on the directory account, where the remote user
                // exposes it as NewPassword.
                Assert.Equal("NewSecret99", (string)_api.Remote("ad-01", "Get-ADUser", new { Identity = "alice" })[0]["NewPassword"]);
                // A too-short password is refused with BadRequest.
                _api.Put(Mbx("change-password"), new { Password = "short" });
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
            }
        }

        [Fact]
        public void Addresses_are_added_made_primary_and_deleted()
        {
            using (_api)
            {
                _api.Post(Mbx("email-addresses"), new { EmailAddresses = new[] { "a@contoso.panel.local", "b@contoso.panel.local" } });
                _api.Put(Mbx("email-addresses"), new { EmailAddress = "a@contoso.panel.local" });
                _api.Send(HttpMethod.Delete, Mbx("email-addresses?EmailAddresses=b@contoso.panel.local"));
                var addresses = _api.Get(Mbx("email-addresses"));
                Assert.Equal("a@contoso.panel.local", (string)addresses["PrimarySmtpAddress"]);
                // a@ and b@ are added, a@ becomes primary, and b@ is removed. That leaves a@ and
                // the original alice@ address, so the count is 2.
                Assert.Equal(2, addresses["EmailAddresses"].Count());
                // An address in a domain outside the organization is refused with BadRequest.
                _api.Post(Mbx("email-addresses"), new { EmailAddresses = new[] { "x@elsewhere.example" } });
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
                // a@ is the primary address, so deleting it answers PreconditionFailed.
                _api.Send(HttpMethod.Delete, Mbx("email-addresses?EmailAddresses=a@contoso.panel.local"));
                Assert.Equal(HttpStatusCode.PreconditionFailed, _api.Status);
            }
        }

        [Fact]
        public void Delegates_and_senders_are_added_listed_and_removed()
        {
            using (_api)
            {
                foreach (var list in new[] { "send-on-behalf", "full-access-permissions", "send-as-permissions", "accepted-senders", "rejected-senders" })
                {
                    // Each list takes a user and a group together. Removing the group must leave
                    // only bob, and removing it a second time answers NotFound.
                    _api.Put(Mbx(list), Recipients("bob", "staff"));
                    _api.Send(HttpMethod.Delete, Mbx(list), Recipients("staff"));
                    var holders = _api.Get(Mbx(list));
                    Assert.Equal("bob", (string)(holders["Recipients"] ?? holders["Items"]).Single()["Alias"]);
                    _api.Send(HttpMethod.Delete, Mbx(list), Recipients("staff"));
                    Assert.Equal(HttpStatusCode.NotFound, _api.Status);
                }
                // The send-on-behalf list is what Exchange reports as GrantSendOnBehalfTo.
                Assert.Equal("bob", (string)OnExchange()["GrantSendOnBehalfTo"].Single());
                // An unknown alias is refused with BadRequest.
                _api.Put(Mbx("full-access-permissions"), Recipients("ghost"));
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
            }
        }

        [Fact]
        public void Settings_are_sent_to_exchange_and_read_back()
        {
            using (_api)
            {
                _api.Put(Mbx("advanced-properties"), new { ProhibitSendQuota = "2GB" });
                Assert.Equal("2GB", (string)_api.Get(Mbx("advanced-properties"))["ProhibitSendQuota"]);
                _api.Put(Mbx("retention-policy"), new { RetentionPolicy = "Default MRM Policy" });
                // The retention policy is checked on the Exchange mailbox rather than through the
                // API.
                Assert.Equal("Default MRM Policy", (string)OnExchange()["RetentionPolicy"]);
                _api.Put(Mbx("forwarding-address"), new { ForwardingAddress = "bob" });
                Assert.Equal("bob", (string)_api.Get(Mbx("forwarding-address"))["ForwardingAddress"]);
                _api.Put(Mbx("forwarding-address"), new { ForwardingAddress = "ghost" });
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
                _api.Put(Mbx("litigation-hold"), new { LitigationHoldEnabled = true });
                Assert.True((bool)_api.Get(Mbx("litigation-hold"))["LitigationHoldEnabled"]);
            }
        }

        [Fact]
        public void Statistics_are_what_exchange_reports()
        {
            using (_api)
            {
                // The count is set only on Exchange, so the stats route must read Exchange when
                // the request arrives. Mailbox 9 does not exist, so its stats answer NotFound.
                _api.Remote("exchange-01", "Set-Mailbox", new { Identity = "alice", ItemCount = 7 });
                Assert.Equal(7, (int)_api.Get(Mbx("stats"))["ItemCount"]);
                _api.Get("exchange/mailboxes/9/stats");
                Assert.Equal(HttpStatusCode.NotFound, _api.Status);
            }
        }

        [Fact]
        public void The_mailbox_joins_and_leaves_groups()
        {
            using (_api)
            {
                _api.Put(Mbx("memberships"), Recipients("staff"));
                Assert.Equal("staff", (string)_api.Get(Mbx("memberships"))["Items"].Single()["Alias"]);
                // Members is turned into text and split on double quotes. Index 1 is the text
                // inside the first pair of quotes, which is the first member's name; for ["alice"]
                // it gives alice.
                Assert.Equal("alice", (string)_api.Remote("ad-01", "Get-ADGroup", new { Identity = "staff" })[0]["Members"].ToString().Split('"')[1]);
                _api.Send(HttpMethod.Delete, Mbx("memberships"), Recipients("staff"));
                Assert.Empty(_api.Get(Mbx("memberships"))["Items"]);
                // bob is a user, not a group, so joining him is refused with BadRequest.
                _api.Put(Mbx("memberships"), Recipients("bob"));
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
            }
        }

        [Fact]
        public void The_mailbox_joins_and_leaves_distribution_lists()
        {
            using (_api)
            {
                _api.Post("exchange/distribution-lists", new { OrganizationId = 1, DisplayName = "Team" });
                // The lower-case alias "team" finds the list "Team", so the lookup ignores case.
                // Listings report the list by its own spelling.
                _api.Put(Mbx("memberships"), Recipients("team"));
                Assert.Equal("alice", (string)_api.Remote("exchange-01", "Get-DistributionGroup", new { Identity = "Team" })[0]["Members"].ToString().Split('"')[1]);
                Assert.Equal("Team", (string)_api.Get(Mbx("memberships"))["Items"].Single()["Alias"]);
                _api.Send(HttpMethod.Delete, Mbx("memberships"), Recipients("Team"));
                Assert.Empty(_api.Get(Mbx("memberships"))["Items"]);
            }
        }

        [Fact]
        public void A_bulk_create_is_checked_then_queued_and_carried_out()
        {
            using (_api)
            {
                var recipients = new[] { new { Alias = "carol", DisplayName = "Carol", DomainName = "contoso.panel.local", Password = "Secret123!" } };
                // The feasibility check must pass with OK before the same recipients are queued.
                _api.Put("exchange/mailboxes/1/bulk/feasibility", new { Recipients = recipients });
                Assert.Equal(HttpStatusCode.OK, _api.Status);
                // The response holds the queued operations. The second entry must already be
                // Completed, and carol's mailbox must exist once the post returns.
                var operations = _api.Post("exchange/mailboxes/bulk", new { OrganizationId = 1, ServerRoleId = 2, Recipients = recipients });
                Assert.Equal("Completed", (string)operations[1]["OperationState"]);
                Assert.Equal("carol@contoso.panel.local", (string)OnExchange("carol")["PrimarySmtpAddress"]);
            }
        }

        [Fact]
        public void Bulk_checks_report_every_duplicate_and_infeasible_recipient()
        {
            using (_api)
            {
                // Each recipient is invalid in its own way. Both share the display name X, which
                // is a duplicate; alice is an account name already in use; erin's password is too
                // short. The response body is expected to list every one of these errors, with
                // status InternalServerError.
                var errors = (string)_api.Put("exchange/mailboxes/1/bulk/feasibility", new
                {
                    Recipients = new[]
                    {
                        new { Alias = "alice", DisplayName = "X", DomainName = "contoso.panel.local", Password = "Secret123!" },
                        new { Alias = "erin", DisplayName = "X", DomainName = "other.example", Password = "short" }
                    }
                });
                Assert.Equal(HttpStatusCode.InternalServerError, _api.Status);
                Assert.Contains("Duplicate Mailbox 'X' found", errors);
                Assert.Contains("'alice@contoso.panel.local' - The account name is taken.", errors);
                Assert.Contains("'erin@other.example' - The password must have 8 characters or more.", errors);
                // A bulk create for server role 1 is refused, and the expected message text is
                // matched verbatim.
                var refused = (string)_api.Post("exchange/mailboxes/bulk", new { OrganizationId = 1, ServerRoleId = 1, Recipients = new[] { new { Alias = "carol", DomainName = "contoso.panel.local" } } });
                Assert.Contains("Exchange username missing in configuraton", refused);
            }
        }

        [Fact]
        public void A_bulk_edit_renames_retypes_and_readdresses_mailboxes()
        {
            using (_api)
            {
                // A bulk edit that asks for no change answers InternalServerError.
                _api.Put("exchange/mailboxes/1/bulk", new { MbxIds = new[] { _mailboxId }, ServiceLocation = new { OrganizationId = 1, ServerRoleId = 2 } });
                Assert.Equal(HttpStatusCode.InternalServerError, _api.Status);
                _api.Put("exchange/mailboxes/1/bulk", new
                {
                    MbxIds = new[] { _mailboxId },
                    ChangeSAMAccountName = true,
                    Recipients = new[] { new { Alias = "alice2", DomainName = "contoso.panel.local" } },
                    SetMailBoxType = true,
                    MailboxType = "Shared",
                    RenameEmailAddress = true,
                    SearchPhrase = "alice",
                    ReplacePhrase = "alicia",
                    ServiceLocation = new { OrganizationId = 1, ServerRoleId = 2 }
                });
                var mailbox = _api.Get("exchange/mailboxes/" + _mailboxId);
                Assert.Equal("alice2", (string)mailbox["Alias"]);
                Assert.Equal("Shared", (string)OnExchange()["Type"]);
                Assert.Equal("alicia@contoso.panel.local", (string)mailbox["PrimarySmtpAddress"]);
            }
        }

        [Fact]
        public void A_renamed_account_is_known_by_its_new_name()
        {
            using (_api)
            {
                var row = new { Alias = "alice2", DisplayName = "A", DomainName = "contoso.panel.local", Password = "Secret123!" };
                // Renames the account behind the mailbox to alice2. Every step after this one
                // looks the account up by its new name.
                _api.Put("exchange/mailboxes/1/bulk", new { MbxIds = new[] { _mailboxId }, ChangeSAMAccountName = true, Recipients = new[] { row }, ServiceLocation = new { OrganizationId = 1, ServerRoleId = 2 } });
                // The new name is accepted as a forwarding target.
                _api.Put(Mbx("forwarding-address"), new { ForwardingAddress = "alice2" });
                Assert.Equal(HttpStatusCode.OK, _api.Status);
                // Checking the same row again now reports alice2 as taken.
                Assert.Contains("The account name is taken.", (string)_api.Put("exchange/mailboxes/1/bulk/feasibility", new { Recipients = new[] { row } }));
                _api.Get("active-directory/users/alice2/general-profile?subOu=");
                Assert.Equal(HttpStatusCode.OK, _api.Status);
                _api.Put(Mbx("account-expiry"), new { MailboxId = _mailboxId, AccountExpirationDate = "2027-01-01" });
                Assert.Equal(HttpStatusCode.OK, _api.Status);
                _api.Put(Mbx("send-as-permissions"), Recipients("bob"));
                Assert.Equal(HttpStatusCode.OK, _api.Status);
                var userId = (int)_api.Get("exchange/mailboxes/" + _mailboxId)["ObjectId"];
                // The old name alice is free again, so a new user can take it.
                var newcomer = (int)_api.Post("active-directory/users", new { OrganizationId = 1, SystemName = "alice", Password = "Secret123!" })["Id"];
                // After directory sync, the renamed user must keep alice2 and the newcomer must
                // keep alice. The sync must not swap the two records by matching on name.
                _api.Put("exchange/organizations-settings/1/ad-sync", new { IsADSync = true });
                Assert.Equal("alice2", (string)_api.Get("active-directory/users/" + userId)["SystemName"]);
                Assert.Equal("alice", (string)_api.Get("active-directory/users/" + newcomer)["SystemName"]);
            }
        }

        [Fact]
        public void Auto_reply_and_signature_are_set_and_read()
        {
            using (_api)
            {
                _api.Put(Mbx("auto-reply"), new { AutoReplyState = "Enabled", InternalMessage = "Away" });
                Assert.Equal("Away", (string)_api.Get(Mbx("auto-reply"))["InternalMessage"]);
                // "Maybe" is not a valid auto-reply state, so it is refused with BadRequest.
                _api.Put(Mbx("auto-reply"), new { AutoReplyState = "Maybe" });
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
                _api.Put(Mbx("email-signature"), new { MailboxId = _mailboxId, SignatureText = "Alice" });
                Assert.Equal("Alice", (string)_api.Get(Mbx("email-signature"))["SignatureText"]);
            }
        }

        [Fact]
        public void Pst_export_and_import_are_requested_and_measured()
        {
            using (_api)
            {
                // A folder with a random name under the temp path, so runs do not collide. The
                // folder is removed recursively at the end of the test.
                var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pst-" + _mailboxId + "-" + Path.GetRandomFileName())).FullName;
                // File.WriteAllText writes UTF-8 without a byte order mark by default, so "pst"
                // takes 3 bytes. That gives the expected FolderSize and FileSize of 3.
                File.WriteAllText(Path.Combine(folder, "in.pst"), "pst");
                // The path points into the folder but does not exist, so the export is refused
                // with BadRequest.
                _api.Post("exchange/mailboxes/pst-export", new { MailboxId = _mailboxId, FilePath = Path.Combine(folder, "none") });
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
                _api.Post("exchange/mailboxes/pst-export", new { MailboxId = _mailboxId, FilePath = folder });
                // The folder holds only in.pst, so its size is 3.
                Assert.Equal(3, (int)_api.Get("exchange/mailboxes/2/" + _mailboxId + "/pst-export")["FolderSize"]);
                // The expected value is larger than int.MaxValue, so both sides are compared as
                // long.
                Assert.Equal(53687091200, (long)_api.Get("exchange/mailboxes/2/pst-export-clean-up-settings")["MaxFileSize"]);
                _api.Post("exchange/mailboxes/pst-import", new { MailboxId = _mailboxId, FilePath = Path.Combine(folder, "in.pst") });
                Assert.Equal(3, (int)_api.Get("exchange/mailboxes/2/" + _mailboxId + "/pst-import")["FileSize"]);
                // The queued operation for alice is found by kind, and PstImport is the kind used
                // here.
                Assert.Equal("PstImport", (string)_api.Get(Mbx("PstImport/pst-queued-op"))["OperationType"]);
                // A missing import file is reported as IsSuccess false in the body, not through a
                // status code.
                Assert.False((bool)_api.Post("exchange/mailboxes/pst-import", new { MailboxId = _mailboxId, FilePath = Path.Combine(folder, "no.pst") })["IsSuccess"]);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void A_pst_request_is_refused_while_the_earlier_one_is_under_process()
        {
            using (_api)
            {
                var folder = Path.GetTempPath();
                // The first export is still pending on Exchange. A second export for the same
                // mailbox is refused with an "under process" message in the body.
                var first = _api.Post("exchange/mailboxes/pst-export", new { MailboxId = _mailboxId, FilePath = folder });
                Assert.Contains("under process", (string)_api.Post("exchange/mailboxes/pst-export", new { MailboxId = _mailboxId, FilePath = folder }));
                // Once the earlier request is removed on Exchange, a new export is accepted.
                _api.Remote("exchange-01", "Remove-MailboxExportRequest", new { Identity = (string)first["RemoteIdentity"] });
                _api.Post("exchange/mailboxes/pst-export", new { MailboxId = _mailboxId, FilePath = folder });
                Assert.Equal(HttpStatusCode.OK, _api.Status);

                var file = Path.GetTempFileName();
                // ObjectId 1 is bob's user id from the constructor, so bob gets a second mailbox.
                var bob = (int)_api.Post("exchange/mailboxes", new { ObjectId = 1 })["ExgMailboxId"];
                _api.Post("exchange/mailboxes/pst-import", new { MailboxId = bob, FilePath = file });
                // Two imports in a row for bob are both accepted.
                _api.Post("exchange/mailboxes/pst-import", new { MailboxId = bob, FilePath = file });
                Assert.Equal(HttpStatusCode.OK, _api.Status);
                var second = _api.Get("exchange/mailboxes/" + bob + "/PstImport/pst-queued-op");
                // The queued import is given a failure message directly on Exchange. After that, a
                // further import for the same mailbox is refused.
                _api.Remote("exchange-01", "Set-MailboxImportRequest", new { Identity = (string)second["RemoteIdentity"], FailureMessage = "Corrupt item" });
                Assert.Contains("Another PST Import of same Mailbox is under process", (string)_api.Post("exchange/mailboxes/pst-import", new { MailboxId = bob, FilePath = file }));
                File.Delete(file);
            }
        }

        [Fact]
        public void A_pst_request_judges_only_the_earlier_request_of_its_own_kind()
        {
            using (_api)
            {
                var file = Path.GetTempFileName();
                var folder = Path.GetTempPath();
                // A pending import does not block an export. Only an earlier export is judged, and
                // once it is removed the next export is accepted.
                _api.Post("exchange/mailboxes/pst-import", new { MailboxId = _mailboxId, FilePath = file });
                var export = _api.Post("exchange/mailboxes/pst-export", new { MailboxId = _mailboxId, FilePath = folder });
                _api.Remote("exchange-01", "Remove-MailboxExportRequest", new { Identity = (string)export["RemoteIdentity"] });
                _api.Post("exchange/mailboxes/pst-export", new { MailboxId = _mailboxId, FilePath = folder });
                Assert.Equal(HttpStatusCode.OK, _api.Status);

                var bob = (int)_api.Post("exchange/mailboxes", new { ObjectId = 1 })["ExgMailboxId"];
                _api.Post("exchange/mailboxes/pst-export", new { MailboxId = bob, FilePath = folder });
                _api.Post("exchange/mailboxes/pst-import", new { MailboxId = bob, FilePath = file });
                _api.Post("exchange/mailboxes/pst-import", new { MailboxId = bob, FilePath = file });
                // bob's export stays readable as a queued PstExport operation after the two
                // imports that follow it.
                _api.Get("exchange/mailboxes/" + bob + "/PstExport/pst-queued-op");
                Assert.Equal(HttpStatusCode.OK, _api.Status);
                File.Delete(file);
            }
        }

        [Fact]
        public void Photo_type_and_account_expiry_are_changed()
        {
            using (_api)
            {
                // The picture data must read back as the exact string that was sent. After
                // removal, reading the photo answers NotFound.
                _api.Post("exchange/mailboxes/set-userphoto", new { MailboxId = _mailboxId, PictureData = "iVBORw0KGgo=" });
                Assert.Equal("iVBORw0KGgo=", (string)_api.Get(Mbx("get-userphoto"))["PictureData"]);
                _api.Post(Mbx("remove-userphoto"), new { });
                _api.Get(Mbx("get-userphoto"));
                Assert.Equal(HttpStatusCode.NotFound, _api.Status);
                // The target type is part of the route. Shared is accepted, and Bogus is refused
                // with BadRequest.
                _api.Put(Mbx("change-type/Shared"), new { });
                Assert.Equal("Shared", (string)_api.Get("exchange/mailboxes/" + _mailboxId)["MailboxType"]);
                _api.Put(Mbx("change-type/Bogus"), new { });
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
                _api.Put(Mbx("account-expiry"), new { MailboxId = _mailboxId, AccountExpirationDate = "2027-06-30T00:00:00Z" });
                // Only the year is compared, so a time zone shift of the stored midnight timestamp
                // cannot fail the check.
                Assert.Equal(2027, ((System.DateTime)_api.Get(Mbx("account-expiry"))).Year);
            }
        }

        [Fact]
        public void A_deleted_users_id_is_not_given_again_so_a_new_user_gets_a_mailbox_of_its_own()
        {
            using (_api)
            {
                // alice's user is deleted. The next user, hal, must not get her id back.
                var alice = (int)_api.Get("exchange/mailboxes/" + _mailboxId)["ObjectId"];
                _api.Delete("active-directory/users/" + alice);
                var hal = AddUser("hal");
                Assert.NotEqual(alice, hal);
                _api.Post("exchange/mailboxes", new { ObjectId = hal });
                Assert.Equal(HttpStatusCode.OK, _api.Status);
                // The existing mailbox still refers to alice's old id, so hal's new mailbox is
                // created separately and does not take over hers.
                Assert.Equal(alice, (int)_api.Get("exchange/mailboxes/" + _mailboxId)["ObjectId"]);
            }
        }
    }
}
