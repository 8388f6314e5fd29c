using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRARENEX.Tests
{
    public class ServerInfoTests
    {
        private const string Exchange = "server-info/192.0.2.2/system-services";

        [Fact]
        public void Servers_are_listed_with_their_roles_by_name_and_address()
        {
            using (var api = new Api())
            {
                // Name filters by a partial match ("exchange"), and an IpAddress with no server
                // gives an empty array, not NotFound.
                var server = api.Get("server-info?Name=exchange").Single();
                Assert.Equal("192.0.2.2", (string)server["IpAddress"]);
                Assert.Equal("Exchange", (string)server["Roles"].Single());
                Assert.Empty(api.Get("server-info?IpAddress=198.51.100.1"));
            }
        }

        [Fact]
        public void System_information_of_this_host_is_given_without_a_token()
        {
            using (var api = new Api())
            {
                // No token is needed here. The figures describe the machine running the tests, so
                // ProcessorCount must equal Environment.ProcessorCount.
                var info = api.Get("system-info", null);
                Assert.Equal(Environment.ProcessorCount, (int)info["ProcessorCount"]);
                Assert.True((long)info["TotalMemory"] > (long)info["FreeMemory"]);
                Assert.NotEmpty(info["Disks"]);
            }
        }

        [Fact]
        public void Services_change_state_and_startup_type_on_the_server()
        {
            using (var api = new Api())
            {
                // Reads Status and StartupType of MSExchangeIS joined by a space, for example
                // "Running Automatic".
                Func<string> state = () => string.Join(" ", new[] { "Status", "StartupType" }.Select(k => (string)api.Get(Exchange).First(s => (string)s["ServiceName"] == "MSExchangeIS")[k]));
                Assert.Contains("Spooler", api.Get("server-info/system-services").Select(s => (string)s["ServiceName"]));
                var service = new { ServiceName = "MSExchangeIS" };
                // Each step is "verb:expected state". Status and startup type change
                // independently: manual and disable change only the startup type, and a disabled
                // service keeps running.
                foreach (var step in new[] { "stop:Stopped Automatic", "start:Running Automatic", "pause:Paused Automatic", "continue:Running Automatic", "manual:Running Manual", "disable:Running Disabled", "automatic:Running Automatic" })
                {
                    api.Put(Exchange + "/" + step.Split(':')[0], service);
                    Assert.Equal(HttpStatusCode.NoContent, api.Status);
                    Assert.Equal(step.Split(':')[1], state());
                }
                // Restart works from Stopped too, leaving the service Running on exchange-01.
                api.Put(Exchange + "/stop", service);
                api.Put(Exchange + "/restart", service);
                Assert.Equal("Running", (string)api.Remote("exchange-01", "Get-Service", new { Identity = "MSExchangeIS" })[0]["Status"]);
            }
        }

        [Fact]
        public void Unknown_services_and_addresses_are_not_found_and_only_a_paused_service_continues()
        {
            using (var api = new Api())
            {
                // An unknown service is NotFound on a remote server and on the local host alike,
                // as is an address with no server.
                api.Put(Exchange + "/start", new { ServiceName = "NoSuchService" });
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
                api.Put("server-info/system-services/stop", new { ServiceName = "nancy" });
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
                api.Get("server-info/198.51.100.1/system-services");
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
                // Continue is allowed only on a paused service. A running one gives
                // PreconditionFailed, and a body without ServiceName is BadRequest.
                api.Put(Exchange + "/continue", new { ServiceName = "MSExchangeIS" });
                Assert.Equal(HttpStatusCode.PreconditionFailed, api.Status);
                api.Put(Exchange + "/start", new JObject());
                Assert.Equal(HttpStatusCode.BadRequest, api.Status);
            }
        }
    }
}
