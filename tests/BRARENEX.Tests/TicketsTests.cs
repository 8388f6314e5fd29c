/*
 * Exercises the support-ticket API with two callers, the default token and Api.CustomerToken, and
 * checks the mail it writes to App_Data/mail. The constructor seeds category 1 "Mail", then ticket
 * 1 owned by the customer, then ticket 2 posted without the customer token. The ids used in every
 * test depend on that order. Each test wraps its body in using (_api), because the class has no
 * Dispose of its own.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Xunit;

namespace BRARENEX.Tests
{
    public class TicketsTests
    {
        private const string Categories = "panel-conf/tickets/categories/";
        private readonly Api _api = new Api();

        public TicketsTests()
        {
            _api.Post(Categories, new { DisplayName = "Mail" });
            // Ticket 1 belongs to the customer and is filed under the category just created as id
            // 1.
            _api.Post("tickets", new { Subject = "Mailbox full", Description = "Cannot receive", CategoryId = 1 }, Api.CustomerToken);
            _api.Post("tickets", new { Subject = "Invoice wrong" });
        }

        [Fact]
        public void Tickets_are_opened_counted_found_updated_and_deleted()
        {
            using (_api)
            {
                Assert.Equal("TKT-000001", (string)_api.Get("tickets/1")["TicketNumber"]);
                // Open counts both seeded tickets for the default caller, while the customer's
                // summary on the next line counts only ticket 1.
                Assert.Equal(2, (int)_api.Get("tickets/summary")["Open"]);
                Assert.Equal(1, (int)_api.Get("tickets/summary", Api.CustomerToken)["Total"]);
                // The search term "invoice" matches "Invoice wrong", so the search is not
                // case-sensitive.
                Assert.Equal("Invoice wrong", (string)_api.Get("tickets?SearchTerm=invoice")["Items"].Single()["Subject"]);
                _api.Put("tickets/1", new { Status = "Closed" });
                Assert.Equal("Mailbox full", (string)_api.Get("tickets?Status=Closed")["Items"].Single()["Subject"]);
                _api.Delete("tickets/2");
                Assert.Equal(1, (int)_api.Get("tickets/summary")["Total"]);
                var mail = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data/mail");
                // Some file in the mail directory must carry the ticket number with the subject
                // and be addressed to the customer who owns ticket 1.
                Assert.Contains(Directory.GetFiles(mail).Select(File.ReadAllText), m => m.Contains("[TKT-000001] Mailbox full") && m.Contains("To: customer@panel.local"));
            }
        }

        [Fact]
        public void Replies_are_kept_in_order_and_mailed_to_the_ticket_owner()
        {
            using (_api)
            {
                // The first reply on ticket 1 gets TicketResponseId 1.
                Assert.Equal(1, (int)_api.Post("tickets/1/replies", new { Message = "We enlarged it." })["TicketResponseId"]);
                _api.Post("tickets/1/replies", new { Message = "Thanks" }, Api.CustomerToken);
                // Replies come back in the order they were posted: the one sent without the
                // customer token carries UserId 1 and the customer's carries UserId 2.
                Assert.Equal(new[] { 1, 2 }, _api.Get("tickets/1/replies").Select(r => (int)r["UserId"]));
                var mail = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data/mail");
                // The reply posted without the customer token is mailed to the ticket's owner, the
                // customer.
                Assert.Contains(Directory.GetFiles(mail).Select(File.ReadAllText), m => m.Contains("We enlarged it.") && m.Contains("To: customer@panel.local"));
            }
        }

        [Fact]
        public void Categories_are_added_listed_updated_and_deleted()
        {
            using (_api)
            {
                _api.Post(Categories, new { DisplayName = "Billing" });
                // Category 2 is the one posted just above; category 1 is the constructor's "Mail".
                _api.Put(Categories + "2", new { DisplayName = "Invoices" });
                Assert.Equal("Invoices", (string)_api.Get(Categories + "2")["DisplayName"]);
                _api.Delete(Categories + "1");
                // After category 1 is deleted, only the renamed category 2 remains.
                Assert.Equal("Invoices", (string)_api.Get(Categories).Single()["DisplayName"]);
                // A ticket may not name a deleted category; the answer is NotFound.
                _api.Post("tickets", new { Subject = "x", CategoryId = 1 });
                Assert.Equal(HttpStatusCode.NotFound, _api.Status);
            }
        }

        [Fact]
        public void Files_are_attached_to_a_ticket()
        {
            using (_api)
            {
                _api.Post("tickets/1/attachments", new { FileName = "error.txt", Content = "NTUwIG1haWxib3ggZnVsbA==" }, Api.CustomerToken);
                _api.Post("tickets/1/attachments", new { FileName = "b.png", Content = "iVBORw0KGgo=" });
                // Both attachments count, whichever caller posted them.
                Assert.Equal(2, _api.Get("tickets/1/attachments").Count());
                Assert.Equal("error.txt", (string)_api.Get("tickets/1/attachments/1")["FileName"]);
                // Attachment 1 belongs to ticket 1, so asking for it under ticket 2 gives
                // NotFound: attachment ids are looked up within their ticket.
                _api.Get("tickets/2/attachments/1");
                Assert.Equal(HttpStatusCode.NotFound, _api.Status);
            }
        }

        [Fact]
        public void A_ticket_that_does_not_exist_or_is_anothers_is_not_found()
        {
            using (_api)
            {
                foreach (var path in new[] { "tickets/9", "tickets/9/replies", "tickets/9/attachments", Categories + "9" })
                {
                    _api.Get(path);
                    Assert.Equal(HttpStatusCode.NotFound, _api.Status);
                }
                _api.Put("tickets/9", new { Status = "Closed" });
                Assert.Equal(HttpStatusCode.NotFound, _api.Status);
                // Ticket 2 exists but is not the customer's. Reading or deleting it as the
                // customer answers NotFound, the same as for a missing ticket, rather than
                // Forbidden.
                _api.Get("tickets/2", Api.CustomerToken);
                Assert.Equal(HttpStatusCode.NotFound, _api.Status);
                _api.Delete("tickets/2", Api.CustomerToken);
                Assert.Equal(HttpStatusCode.NotFound, _api.Status);
            }
        }

        [Fact]
        public void A_customer_may_not_add_change_or_delete_categories()
        {
            using (_api)
            {
                _api.Post(Categories, new { DisplayName = "Mine" }, Api.CustomerToken);
                Assert.Equal(HttpStatusCode.Forbidden, _api.Status);
                _api.Put(Categories + "1", new { DisplayName = "Mine" }, Api.CustomerToken);
                Assert.Equal(HttpStatusCode.Forbidden, _api.Status);
                _api.Delete(Categories + "1", Api.CustomerToken);
                Assert.Equal(HttpStatusCode.Forbidden, _api.Status);
                // The refused calls left category 1 unchanged, and the customer may still read the
                // list.
                Assert.Equal("Mail", (string)_api.Get(Categories, Api.CustomerToken).Single()["DisplayName"]);
            }
        }
    }
}
