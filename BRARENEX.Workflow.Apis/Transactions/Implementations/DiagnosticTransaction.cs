using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using BRARENEX.DAL;
using BRARENEX.DAL.Models;
using BRARENEX.Workflow.Apis.Models.Diagnostic;
using BRARENEX.Workflow.Apis.Models.ServerRoles;
using BRARENEX.Workflow.Apis.Models.User;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// Checks the store and the TCP ports of the panel on this host, and asks the managed servers
    /// (the primary server: the one of the management role) for their services, IIS-hosted WCF
    /// services, COM registrations and scheduled tasks.
    /// </summary>
    public class DiagnosticTransaction : IDiagnosticTransaction
    {
        public List<DiagnosticDto> GetGeneralInfo(Server server)
        {
            return General(server);
        }

        /// <summary>
        /// The store answers reads of its users and servers.
        /// </summary>
        public List<DiagnosticDto> GetDatabaseInfo()
        {
            try
            {
                return new List<DiagnosticDto> { DiagnosticDto.Check("Store", true, DataStore.All<UserDto>().Count + " users, " + DataStore.All<Server>().Count + " servers") };
            }
            catch (Exception e)
            {
                return new List<DiagnosticDto> { DiagnosticDto.Check("Store", false, e.Message) };
            }
        }

        /// <summary>
        /// The portal and the API are this program, on the port it was called on.
        /// </summary>
        public List<DiagnosticDto> GetPortalAndApiInfo(int port)
        {
            return new List<DiagnosticDto> { Port("Portal and API", port) };
        }

        public List<DiagnosticDto> GetPrimaryServerInfo()
        {
            return General(ManagedServers.Primary());
        }

        public List<DiagnosticDto> GetWinServicesInfo()
        {
            return ServiceChecks(ManagedServers.Primary());
        }

        public List<DiagnosticDto> GetWcfServicesInfo()
        {
            return ManagedServers.RunOn(ManagedServers.Primary(), "Get-WebApplication", new { })
                .Select(a => DiagnosticDto.Check(ManagedServers.Text(a, "Name"), ManagedServers.Text(a, "State") == "Started", ManagedServers.Text(a, "State"))).ToList();
        }

        /// <summary>
        /// The ports of appSetting HcPorts ("name:port,..."), on this host.
        /// </summary>
        public List<DiagnosticDto> GetHcPortInfo()
        {
            return (ConfigurationManager.AppSettings["HcPorts"] ?? "Database:3306").Split(',')
                .Select(p => p.Split(':')).Select(p => Port(p[0], int.Parse(p[1]))).ToList();
        }

        /// <summary>
        /// A COM class is registered when it names its server DLL.
        /// </summary>
        public List<DiagnosticDto> GetHcComInfo()
        {
            return ManagedServers.RunOn(ManagedServers.Primary(), "Get-CimInstance", new { ClassName = "Win32_ClassicCOMClassSetting" })
                .Select(c => DiagnosticDto.Check(ManagedServers.Text(c, "Caption"), ManagedServers.Text(c, "InprocServer32") != "", ManagedServers.Text(c, "InprocServer32"))).ToList();
        }

        /// <summary>
        /// The Task Scheduler service and the tasks of the server; a disabled task fails.
        /// </summary>
        public List<DiagnosticDto> GetTaskSchedulerInfo(Server server)
        {
            return ServiceChecks(server, new { Name = "Schedule" })
                .Concat(ManagedServers.RunOn(server, "Get-ScheduledTask", new { })
                    .Select(t => DiagnosticDto.Check(ManagedServers.Text(t, "TaskName"), ManagedServers.Text(t, "State") != "Disabled", ManagedServers.Text(t, "State")))).ToList();
        }

        public List<DiagnosticDto> GetServersInfo()
        {
            return DataStore.All<Server>().Select(s =>
            {
                var failed = ServiceChecks(s).Where(c => c.Status == DiagnosticDto.Failed).Select(c => c.Name).ToList();
                return DiagnosticDto.Check(s.Name, failed.Count == 0, failed.Count == 0 ? "Services running" : "Not running: " + string.Join(", ", failed));
            }).ToList();
        }

        /// <summary>
        /// The server, its roles and its services.
        /// </summary>
        private static List<DiagnosticDto> General(Server server)
        {
            return new[] { DiagnosticDto.Check("Server", true, server.Name + " " + server.HostName + " " + server.IpAddress) }
                .Concat(DataStore.Where<ServerRoleDto>(r => r.ServerId == server.Id).Select(r => DiagnosticDto.Check("Role", true, r.Name)))
                .Concat(ServiceChecks(server)).ToList();
        }

        /// <summary>
        /// An automatic service that is not running fails.
        /// </summary>
        private static List<DiagnosticDto> ServiceChecks(Server server, object filter = null)
        {
            return ServerInfoTransaction.Services(server, filter)
                .Select(s => DiagnosticDto.Check(s.ServiceName, s.StartupType != ServerInfoTransaction.Automatic || s.Status == ServerInfoTransaction.Running, s.Status + ", " + s.StartupType)).ToList();
        }

        private static DiagnosticDto Port(string name, int port)
        {
            using (var client = new TcpClient())
            {
                try
                {
                    client.Connect(IPAddress.Loopback, port);
                    return DiagnosticDto.Check(name, true, "127.0.0.1:" + port + " open");
                }
                catch (SocketException)
                {
                    return DiagnosticDto.Check(name, false, "127.0.0.1:" + port + " closed");
                }
            }
        }
    }
}
