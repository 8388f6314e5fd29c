/*
 * Checks that the permissions endpoint answers, for each requested name, whether the calling token
 * holds it, so admin and customer tokens give different maps.
 */
using System.Net;
using Xunit;

namespace BRARENEX.Tests
{
    public class PermissionsTests
    {
        [Fact]
        public void The_caller_learns_which_named_permissions_it_holds()
        {
            using (var api = new Api())
            {
                // Names are sent comma-separated in the path, and the response has one boolean per
                // name.
                var admin = api.Get("permissions/DOMAIN_ACCESS,DOMAIN_DELETE");
                Assert.True((bool)admin["DOMAIN_DELETE"]);
                var customer = api.Get("permissions/DOMAIN_ACCESS,DOMAIN_DELETE", Api.CustomerToken);
                Assert.True((bool)customer["DOMAIN_ACCESS"]);
                Assert.False((bool)customer["DOMAIN_DELETE"]);
            }
        }

        [Fact]
        public void The_bulk_check_reads_the_list_from_the_body_and_refuses_unknown_names()
        {
            using (var api = new Api())
            {
                var bulk = api.Put("permissions/bulk", new { Permissions = new[] { "DOMAIN_ADD" } }, Api.CustomerToken);
                Assert.False((bool)bulk["DOMAIN_ADD"]);
                // One unknown name makes the whole bulk request BadRequest instead of returning
                // false for that name.
                api.Put("permissions/bulk", new { Permissions = new[] { "FLY" } });
                Assert.Equal(HttpStatusCode.BadRequest, api.Status);
            }
        }
    }
}
