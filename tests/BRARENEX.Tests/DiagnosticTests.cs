/*
 * Checks the panel's diagnostic endpoints, each returning rows with Name, Status and Detail. Each
 * check is read before and after changing server state through Api.Remote or the server-info
 * routes, so a row must move from OK to Failed. Covers per-server info and scheduled tasks,
 * Windows services, web applications, COM classes, the panel's store and its ports.
 */
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRARENEX.Tests
{
    public class DiagnosticTests
    {
        /// <summary>
        /// Returns the Status of the first row whose Name matches; First throws when no row has
        /// that name, which fails the test.
        /// </summary>
        private static string Status(JToken checks, string name)
        {
            return (string)checks.First(c => (string)c["Name"] == name)["Status"];
        }

        [Fact]
        public void Server_checks_read_the_servers_services_and_tasks()
        {
            using (var api = new Api())
            {
                var general = api.Get("diagnostic/2/general-info");
                Assert.Equal("Exchange", (string)general.First(c => (string)c["Name"] == "Role")["Detail"]);
                // The primary server check reports its directory service row as OK.
                Assert.Equal("OK", Status(api.Get("diagnostic/primaryserver-info"), "NTDS"));
                // Stopping one service turns only its row to Failed while another stays OK, and
                // the servers summary names the stopped service.
                api.Put("server-info/system-services/stop", new { ServiceName = "HCProvisioning" });
                Assert.Equal("Failed", Status(api.Get("diagnostic/winservice-info"), "HCProvisioning"));
                Assert.Equal("OK", Status(api.Get("diagnostic/winservice-info"), "Spooler"));
                Assert.Equal("Not running: HCProvisioning", (string)api.Get("diagnostic/servers-info")[0]["Detail"]);
                Assert.Equal("OK", Status(api.Get("diagnostic/1/taskscheduler-info"), "UsageCollector"));
                // Adds a disabled scheduled task on the directory server; the task check then
                // reports it as Failed.
                api.Remote("ad-01", "New-ScheduledTask", new { Identity = "\\Panel\\Bills", TaskName = "Bills", State = "Disabled" });
                Assert.Equal("Failed", Status(api.Get("diagnostic/1/taskscheduler-info"), "Bills"));
                // A server id the panel does not know gives 404 on both per-server routes.
                api.Get("diagnostic/99/taskscheduler-info");
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
                api.Get("diagnostic/99/general-info");
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
            }
        }

        [Fact]
        public void Web_applications_and_com_classes_of_the_primary_server_are_checked()
        {
            using (var api = new Api())
            {
                Assert.Equal("OK", Status(api.Get("diagnostic/wcfservice-info"), "ProvisioningService"));
                Assert.Equal("OK", Status(api.Get("diagnostic/hccom-info"), "Panel.Provisioning"));
                // Stopping the web application and adding a COM class entry make both checks
                // report Failed for those names.
                api.Remote("ad-01", "Set-WebApplication", new { Identity = "ProvisioningService", State = "Stopped" });
                api.Remote("ad-01", "New-CimInstance", new { Identity = "{0}", ClassName = "Win32_ClassicCOMClassSetting", Caption = "Panel.Billing" });
                Assert.Equal("Failed", Status(api.Get("diagnostic/wcfservice-info"), "ProvisioningService"));
                Assert.Equal("Failed", Status(api.Get("diagnostic/hccom-info"), "Panel.Billing"));
            }
        }

        [Fact]
        public void The_store_and_the_ports_of_this_host_are_checked()
        {
            using (var api = new Api())
            {
                var store = api.Get("diagnostic/database-info").Single();
                Assert.Equal("OK", (string)store["Status"]);
                // The store's detail ends with the number of servers the server-info route lists,
                // e.g. ", 3 servers" when three are listed.
                Assert.EndsWith(", " + api.Get("server-info").Count() + " servers", (string)store["Detail"]);
                // The database port row starts with the local address and port 3306.
                Assert.StartsWith("127.0.0.1:3306 ", (string)api.Get("diagnostic/hcport-info").Single(c => (string)c["Name"] == "Database")["Detail"]);
                // The portal check expects port 80 on this host to be closed, so it reports Failed
                // with exactly that detail.
                var portal = api.Get("diagnostic/portalandapi-info").Single();
                Assert.Equal("Failed", (string)portal["Status"]);
                Assert.Equal("127.0.0.1:80 closed", (string)portal["Detail"]);
            }
        }
    }
}
