using System;
using System.Collections.Generic;
using BRARENEX.DAL.Models;
using BRARENEX.Workflow.Apis.Helper;
using BRARENEX.Workflow.Apis.Models.Licensing;

namespace BRARENEX.Workflow.Apis.Models.ServerResourcesReport
{
    /// <summary>
    /// What an organization keeps on one server role.
    /// </summary>
    public class ServerResourceReportDto
    {
        public string RoleName { get; set; }
        /// <summary>
        /// Empty where the customer's settings hide server names.
        /// </summary>
        public string ServerName { get; set; }
        public int ObjectCount { get; set; }
    }

    public class ServerRoleResourcesDto
    {
        public List<RoleLicenseDto> Licenses { get; set; }
    }

    /// <summary>
    /// The roles and user slots an owner is given on a server.
    /// </summary>
    public class ServerResourcesReportSearchResultDto
    {
        public IEnumerable<RolesListDto> Roles { get; set; }
        public IEnumerable<ServerResourceDto> Resources { get; set; }
    }

    /// <summary>
    /// A role an owner is given on a server; a sync role only mirrors the server and grants nothing.
    /// </summary>
    public class RolesListDto
    {
        public int Id { get; set; }
        public int OwnerId { get; set; }
        public int ServerId { get; set; }
        public int ServerRoleId { get; set; }
        public string RoleName { get; set; }
        public bool IsSyncRole { get; set; }
    }

    /// <summary>
    /// The users an owner may have of a server role on a server, and how many it has.
    /// </summary>
    public class ServerResourceDto
    {
        public int Id { get; set; }
        public int OwnerId { get; set; }
        public int ServerId { get; set; }
        public int ServerRoleId { get; set; }
        public int UserAllowedCount { get; set; }
        public int UserUsedCount { get; set; }
    }

    /// <summary>
    /// The usage of an object (a site collection) on its server, as collected at CollectedDate.
    /// </summary>
    public class ServerResourceUsageDto
    {
        public int Id { get; set; }
        public ReportTypeSettings ReportType { get; set; }
        public int ObjectId { get; set; }
        public DAL.Models.Server Server { get; set; }
        public string Url { get; set; }
        public int UsersCount { get; set; }
        public int SubSitesCount { get; set; }
        public DateTime CollectedDate { get; set; }
    }
}
