/*
 * Reports this host's system information, read locally, and lists or changes the Windows services
 * of managed servers through Get-Service and Set-Service run by ManagedServers. Every change goes
 * through Set, which first re-reads the named service, so an unknown name or a wrong starting
 * status fails before any Set-Service is sent. Restart is two such changes in a row, a stop and
 * then a start.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using BRARENEX.DAL.Models;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.ServerInfo;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// The panel host's system information, read from this machine, and the Windows services of the
    /// managed servers (Get-Service / Set-Service on the server).
    /// </summary>
    public class ServerInfoTransaction : IServerInfoTransaction
    {
        /// <summary>
        /// Values sent as Set-Service's Status or StartupType and compared as exact text with the
        /// Status that Get-Service returns.
        /// </summary>
        internal const string Running = "Running";
        internal const string Automatic = "Automatic";
        private const string Stopped = "Stopped";
        private const string Paused = "Paused";
        private const string Status = "Status";
        private const string StartupType = "StartupType";

        public SystemInfoDto GetSystemInformation()
        {
            // Each /proc/meminfo line is split at ':' into name and figure; the figure's first
            // word is taken as kibibytes and multiplied by 1024 to give bytes, e.g. 'MemTotal:
            // 16384 kB' gives 16777216.
            var memory = File.ReadAllLines("/proc/meminfo").Select(l => l.Split(':')).ToDictionary(l => l[0], l => long.Parse(l[1].Trim().Split(' ')[0]) * 1024);
            // Uptime is the Stopwatch tick count divided by its frequency in integer arithmetic,
            // so it is whole seconds. Only fixed drives that report ready are listed, so a drive
            // that is not ready is skipped before its sizes are read.
            return new SystemInfoDto
            {
                Version = typeof(ServerInfoTransaction).Assembly.GetName().Version.ToString(),
                MachineName = Environment.MachineName,
                OperatingSystem = Environment.OSVersion.ToString(),
                Architecture = RuntimeInformation.OSArchitecture.ToString(),
                ProcessorCount = Environment.ProcessorCount,
                TotalMemory = memory["MemTotal"],
                FreeMemory = memory["MemAvailable"],
                Uptime = TimeSpan.FromSeconds(Stopwatch.GetTimestamp() / Stopwatch.Frequency),
                Disks = DriveInfo.GetDrives().Where(d => d.IsReady && d.DriveType == DriveType.Fixed)
                    .Select(d => new DiskInfoDto { Name = d.Name, Format = d.DriveFormat, TotalSize = d.TotalSize, FreeSpace = d.AvailableFreeSpace }).ToList()
            };
        }

        /// <summary>
        /// The services the server runs.
        /// </summary>
        internal static List<SystemServiceInfoDto> Services(Server server, object filter = null)
        {
            // No filter sends an empty parameter object, listing every service; each result is
            // mapped by reading its Name, DisplayName, Status and StartupType as text.
            return ManagedServers.RunOn(server, "Get-Service", filter ?? new { })
                .Select(s => new SystemServiceInfoDto
                {
                    ServiceName = ManagedServers.Text(s, "Name"),
                    DisplayName = ManagedServers.Text(s, "DisplayName"),
                    Status = ManagedServers.Text(s, "Status"),
                    StartupType = ManagedServers.Text(s, "StartupType")
                }).ToList();
        }

        public IEnumerable<SystemServiceInfoDto> GetAllSystemServices(string serverIp)
        {
            return Services(ManagedServers.At(serverIp));
        }

        /// <summary>
        /// Set-Service of the value on the named service of the server; a name the server has no
        /// service of is NotFound, and one not in the status it must come from a failed precondition.
        /// </summary>
        private static void Set(string serviceName, string serverIp, string key, string value, string from = null)
        {
            var server = ManagedServers.At(serverIp);
            // Looked up with a Name filter; SingleOrDefault gives null when nothing matches and
            // throws if more than one service comes back.
            var service = Services(server, new { Name = serviceName }).SingleOrDefault();
            if (service == null)
            {
                throw new SystemLevelException("No service '" + serviceName + "' on " + server.Name + ".", ErrorCodes.NotFound);
            }
            // The status is checked only when from is given, as exact text; e.g. Continue passes
            // 'Paused', so a service that is 'Running' fails with PreconditionFailed.
            if (from != null && service.Status != from)
            {
                throw new SystemLevelException("Service '" + serviceName + "' is " + service.Status + ", not " + from + ".", ErrorCodes.PreconditionFailed);
            }
            // A dictionary lets the parameter name vary; e.g. StartupType 'Manual' for service
            // 'svc' sends Identity=svc, StartupType=Manual.
            ManagedServers.RunOn(server, "Set-Service", new Dictionary<string, object> { { "Identity", serviceName }, { key, value } });
        }

        public void StartSystemService(string serviceName, string serverIp)
        {
            Set(serviceName, serverIp, Status, Running);
        }

        public void StopSystemService(string serviceName, string serverIp)
        {
            Set(serviceName, serverIp, Status, Stopped);
        }

        public void PauseSystemService(string serviceName, string serverIp)
        {
            Set(serviceName, serverIp, Status, Paused);
        }

        /// <summary>
        /// Continue applies to a paused service only.
        /// </summary>
        public void ContinueSystemService(string serviceName, string serverIp)
        {
            Set(serviceName, serverIp, Status, Running, Paused);
        }

        public void RestartSystemService(string serviceName, string serverIp)
        {
            // Stop then start, each a full Set with its own lookup; if the stop throws, the start
            // is never attempted.
            Set(serviceName, serverIp, Status, Stopped);
            Set(serviceName, serverIp, Status, Running);
        }

        public void SetServiceStatusManual(string serviceName, string serverIp)
        {
            Set(serviceName, serverIp, StartupType, "Manual");
        }

        public void SetServiceStatusAutomatic(string serviceName, string serverIp)
        {
            Set(serviceName, serverIp, StartupType, Automatic);
        }

        public void SetServiceStatusDisable(string serviceName, string serverIp)
        {
            Set(serviceName, serverIp, StartupType, "Disabled");
        }
    }
}
