/*
 * Tests domain transfer requests against a remote registry host. Each test first seeds the
 * registry with New-Domain and an AuthInfo, then posts transfer requests whose AuthCode must match
 * it. Results are checked both in the API's listings and in the registry's own TransferStatus.
 */
using System.Linq;
using System.Net;
using Xunit;

namespace BRARENEX.Tests
{
    public class TransferDomainTests
    {
        [Fact]
        public void A_transfer_is_requested_at_the_registry_listed_read_and_deleted()
        {
            using (var api = new Api())
            {
                api.Remote("registry-01", "New-Domain", new { Identity = "away.co.za", DomainName = "away.co.za", AuthInfo = "key-1" });
                api.Remote("registry-01", "New-Domain", new { Identity = "other.co.za", DomainName = "other.co.za", AuthInfo = "key-2" });
                var id = (int)api.Post("transfer-domain", new { DomainName = "away.co.za", AuthCode = "key-1" })["Id"];
                api.Post("transfer-domain", new { DomainName = "other.co.za", AuthCode = "key-2" });
                // The request is made at the registry itself, which marks the domain pending.
                Assert.Equal("pending", (string)api.Remote("registry-01", "Get-Domain", new { Identity = "away.co.za" })[0]["TransferStatus"]);
                var list = api.Get("transfer-domain?SearchKeyword=away&PageSize=5");
                // The keyword "away" matches one of the two requests, and FilteredDomainCount
                // counts only the matches.
                Assert.Equal(1, (int)list["FilteredDomainCount"]);
                Assert.Equal("pending", (string)list["DomainList"].Single()["TransferStatus"]);
                Assert.Equal("away.co.za", (string)api.Get("transfer-domain/" + id)["DomainName"]);
                // Both requests were made without the customer token, so the customer sees none.
                Assert.Equal(0, (int)api.Get("transfer-domain", Api.CustomerToken)["FilteredDomainCount"]);
                Assert.True((bool)api.Delete("transfer-domain/" + id));
                // The first delete reports true; the second finds nothing and reports false rather
                // than failing.
                Assert.False((bool)api.Delete("transfer-domain/" + id));
            }
        }

        [Fact]
        public void A_wrong_auth_code_a_locked_or_an_unknown_domain_is_refused_by_the_registry()
        {
            using (var api = new Api())
            {
                api.Remote("registry-01", "New-Domain", new { Identity = "away.co.za", DomainName = "away.co.za", AuthInfo = "key-1" });
                api.Post("transfer-domain", new { DomainName = "away.co.za", AuthCode = "wrong" });
                Assert.Equal(HttpStatusCode.BadRequest, api.Status);
                // Once the registry locks the domain, even the right code is refused.
                api.Remote("registry-01", "Set-Domain", new { Identity = "away.co.za", IsLocked = true });
                api.Post("transfer-domain", new { DomainName = "away.co.za", AuthCode = "key-1" });
                Assert.Equal(HttpStatusCode.BadRequest, api.Status);
                api.Post("transfer-domain", new { DomainName = "nowhere.co.za", AuthCode = "key-1" });
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
                // None of the three refused requests was recorded.
                Assert.Equal(0, (int)api.Get("transfer-domain")["FilteredDomainCount"]);
            }
        }
    }
}
