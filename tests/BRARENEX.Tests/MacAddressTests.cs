/*
 * Tests the store of virtual machine MAC addresses through a fresh Api per test. Addresses are
 * accepted with dashes or colons in either case and read back upper case with colons. Duplicates
 * and searches are judged on that normalized form.
 */
using System.Linq;
using System.Net;
using Xunit;

namespace BRARENEX.Tests
{
    public class MacAddressTests
    {
        [Fact]
        public void A_mac_address_is_added_found_read_and_deleted()
        {
            using (var api = new Api())
            {
                // Posted with dashes and in lower case, yet read back below as 00:15:5D:01:02:03.
                var id = (int)api.Post("virtualization/mac-addresses", new { MacAddress = "00-15-5d-01-02-03" })["Id"];
                api.Post("virtualization/mac-addresses", new { MacAddress = "00:15:5D:0A:0B:0C" });
                // The keyword is matched against the normalized form, so 01:02 finds only the
                // first address.
                var found = api.Get("virtualization/mac-addresses?SearchKeyword=01:02");
                Assert.Equal("00:15:5D:01:02:03", (string)found.Single()["MacAddress"]);
                Assert.Equal(2, api.Get("virtualization/mac-addresses").Count());
                Assert.Equal("00:15:5D:01:02:03", (string)api.Get("virtualization/mac-addresses/" + id)["MacAddress"]);

                api.Delete("virtualization/mac-addresses/" + id);
                api.Get("virtualization/mac-addresses/" + id);
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
            }
        }

        [Fact]
        public void A_duplicate_or_malformed_address_is_refused()
        {
            using (var api = new Api())
            {
                api.Post("virtualization/mac-addresses", new { MacAddress = "00:15:5D:01:02:03" });
                // The same address as above in another notation, so it counts as a duplicate.
                api.Post("virtualization/mac-addresses", new { MacAddress = "00-15-5D-01-02-03" });
                Assert.Equal(HttpStatusCode.Conflict, api.Status);
                // Three octets instead of six give 400.
                api.Post("virtualization/mac-addresses", new { MacAddress = "00:15:5D" });
                Assert.Equal(HttpStatusCode.BadRequest, api.Status);
            }
        }
    }
}
