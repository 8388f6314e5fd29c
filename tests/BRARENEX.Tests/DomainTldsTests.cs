/*
 * Exercises the domain-tlds endpoints for listing, creating, updating, pricing, reading and
 * deleting a registrant's TLDs and for moving a registrant with its domains to a new owner. Each
 * test builds its own Api and compares counts, prices and statuses under the default token and the
 * customer token.
 */
using System.Linq;
using System.Net;
using Xunit;

namespace BRARENEX.Tests
{
    public class DomainTldsTests
    {
        [Fact]
        public void A_registrants_tlds_are_listed_added_updated_read_and_deleted()
        {
            using (var api = new Api())
            {
                // The created TLD's id is read from Data.tldId in the response.
                var id = (int)api.Post("domain-tlds", new { RegistrantId = 1, TLDName = "net.za" })["Data"]["tldId"];
                api.Put("domain-tlds/" + id, new { RegistrantId = 1, TLDName = "web.za" });
                Assert.Equal("web.za", (string)api.Get("domain-tlds/" + id)["TLDName"]);
                // Registrant 1's count of 4 includes the newly added TLD.
                Assert.Equal(4, (int)api.Get("domain-tlds?RegistrantId=1")["TotalCount"]);
                Assert.Equal("web.za", (string)api.Get("domain-tlds?Query=web")["Items"].Single()["TLDName"]);
                Assert.Equal(1, (int)api.Get("domain-tlds", Api.CustomerToken)["TotalCount"]);
                Assert.Equal("TLD deleted.", (string)api.Delete("domain-tlds/" + id)["Message"]);
                // A deleted TLD is reported as BadRequest, not NotFound.
                api.Get("domain-tlds/" + id);
                Assert.Equal(HttpStatusCode.BadRequest, api.Status);
            }
        }

        [Fact]
        public void Tld_prices_are_listed_for_all_or_a_registrants_tlds()
        {
            using (var api = new Api())
            {
                Assert.Equal(3, (int)api.Get("domain-tlds/prices")["TotalCount"]);
                // Registrant 2 has exactly one priced TLD, at 95.
                Assert.Equal(95m, (decimal)api.Get("domain-tlds/prices?RegistrantId=2")["Items"].Single()["RegistrationPrice"]);
                Assert.Equal("co.uk", (string)api.Get("domain-tlds/prices?OrderBy=TLDName&Take=1")["Items"].Single()["TLDName"]);
            }
        }

        [Fact]
        public void A_registrant_with_its_domains_moves_to_a_new_owner()
        {
            using (var api = new Api())
            {
                api.Post("domain-registration", new { DomainName = "example.co.za", Period = 1, RegistrantId = 1, TldId = 1 });
                // Moving registrant 1 to owner 2 also moves its domain, whose OwnerId becomes 2.
                Assert.True((bool)api.Put("domain-tlds/1/migrate", new { NewOwnerId = 2 })["Data"]["Status"]);
                Assert.Equal(2, (int)api.Get("domain-registration").Single()["OwnerId"]);
                Assert.Equal(4, (int)api.Get("domain-tlds", Api.CustomerToken)["TotalCount"]);
                // The customer token cannot move a registrant to owner 9 and gets NotFound.
                api.Put("domain-tlds/1/migrate", new { NewOwnerId = 9 }, Api.CustomerToken);
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
            }
        }

        [Fact]
        public void A_customer_reaches_only_its_own_registrants_and_a_tld_needs_a_name()
        {
            using (var api = new Api())
            {
                api.Post("domain-tlds", new { RegistrantId = 1, TLDName = "net.za" }, Api.CustomerToken);
                Assert.Equal(HttpStatusCode.Forbidden, api.Status);
                api.Get("domain-tlds/4", Api.CustomerToken);
                Assert.Equal(HttpStatusCode.OK, api.Status);
                // A TLD without a TLDName is rejected with BadRequest.
                api.Post("domain-tlds", new { RegistrantId = 2 }, Api.CustomerToken);
                Assert.Equal(HttpStatusCode.BadRequest, api.Status);
            }
        }
    }
}
