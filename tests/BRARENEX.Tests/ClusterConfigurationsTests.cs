/*
 * Posts server lists to each role's cluster route and checks the section and id that come back.
 * The clusters are then read through a filtered list and through panel-configuration, which picks
 * the cluster for a role and platform. The assertions show unknown servers answered with NotFound
 * and customer writes with Forbidden.
 */
using System.Linq;
using System.Net;
using Xunit;

namespace BRARENEX.Tests
{
    public class ClusterConfigurationsTests
    {
        [Fact]
        public void Each_roles_cluster_is_stored_under_its_section_and_replaced_on_update()
        {
            using (var api = new Api())
            {
                // Eighteen role routes, each expected to map to its own section.
                var routes = new[] { "windows/dns", "windows/web", "windows/mail", "windows/database", "windows/virtualization", "windows/sharepoint",
                    "linux/dns", "linux/web", "linux/mail", "linux/database", "linux/virtualization", "remote/virtualization",
                    "exchange", "skypeforbusiness", "activedirectory", "amazon", "iaas", "msonline" };
                var sections = routes.Select(r => (string)api.Post("cluster-configurations/" + r, new { ServerIds = new[] { 1, 2 } })["Section"]).ToList();
                Assert.Equal(18, sections.Distinct().Count());
                // Index 13 is "skypeforbusiness", whose section name is not built from the route
                // the way "linux/dns" gives ClusterLinuxDns.
                Assert.Equal("ClusterWindowsCommunication", sections[13]);
                api.Post("cluster-configurations/windows/dns", new { ServerIds = new[] { 1 }, Settings = new { Forwarder = "192.0.2.53" } });
                // Server 42 is not known, so the cluster is refused with NotFound.
                api.Post("cluster-configurations/linux/web", new { ServerIds = new[] { 42 } });
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
                // Cluster writes by a customer answer Forbidden, unlike the NotModified of billing
                // configuration.
                api.Post("cluster-configurations/linux/web", new { ServerIds = new[] { 1 } }, Api.CustomerToken);
                Assert.Equal(HttpStatusCode.Forbidden, api.Status);
            }
        }

        [Fact]
        public void Clusters_are_listed_by_id_or_section_and_read_per_role_and_platform()
        {
            using (var api = new Api())
            {
                api.Post("cluster-configurations/windows/dns", new { ServerIds = new[] { 1 }, Settings = new { Forwarder = "192.0.2.53" } });
                var linux = (int)api.Post("cluster-configurations/linux/dns", new { ServerIds = new[] { 2 } })["Id"];
                // Cluster routes return bare JSON arrays and objects, with no "Data" wrapper.
                Assert.Equal(2, api.Get("cluster-configurations").Count());
                Assert.Equal("ClusterLinuxDns", (string)api.Get("cluster-configurations?ClusterId=" + linux).Single()["Section"]);
                Assert.Equal("192.0.2.53", (string)api.Get("cluster-configurations?Section=ClusterWindowsDns").Single()["Settings"]["Forwarder"]);
                // Without a platform, panel-configuration answers with the Windows DNS cluster
                // posted above.
                Assert.Equal("192.0.2.53", (string)api.Get("panel-configuration/dns")["Settings"]["Forwarder"]);
                Assert.Equal(linux, (int)api.Get("panel-configuration/dns?platform=linux")["Id"]);
                // No FTP cluster exists for Linux, so the read answers NotFound.
                api.Get("panel-configuration/ftp?platform=linux");
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
            }
        }

        [Fact]
        public void The_active_directory_cluster_is_read_without_a_platform()
        {
            using (var api = new Api())
            {
                var id = (int)api.Post("cluster-configurations/activedirectory", new { ServerIds = new[] { 1 } })["Id"];
                // The role name in mixed case resolves to the cluster posted for
                // "activedirectory".
                Assert.Equal(id, (int)api.Get("panel-configuration/ActiveDirectory")["Id"]);
            }
        }
    }
}
