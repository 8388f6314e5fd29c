using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace BRARENEX.Workflow.Apis.Models.ServerInfo
{
    /// <summary>
    /// A managed server with its roles; as a query, Name and IpAddress narrow the list.
    /// </summary>
    public class ServerInfoDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string HostName { get; set; }
        public string IpAddress { get; set; }
        public List<string> Roles { get; set; }
    }

    /// <summary>
    /// The machine that runs the panel.
    /// </summary>
    public class SystemInfoDto
    {
        public string Version { get; set; }
        public string MachineName { get; set; }
        public string OperatingSystem { get; set; }
        public string Architecture { get; set; }
        public int ProcessorCount { get; set; }
        public long TotalMemory { get; set; }
        public long FreeMemory { get; set; }
        public TimeSpan Uptime { get; set; }
        public List<DiskInfoDto> Disks { get; set; }
    }

    public class DiskInfoDto
    {
        public string Name { get; set; }
        public string Format { get; set; }
        public long TotalSize { get; set; }
        public long FreeSpace { get; set; }
    }

    /// <summary>
    /// A Windows service of a server: Status Running, Stopped or Paused; StartupType Automatic,
    /// Manual or Disabled.
    /// </summary>
    public class SystemServiceInfoDto
    {
        public string ServiceName { get; set; }
        public string DisplayName { get; set; }
        public string Status { get; set; }
        public string StartupType { get; set; }
    }

    public class UpdateSystemServiceDto
    {
        [Required]
        public string ServiceName { get; set; }
    }
}
