using System.Collections.Generic;
using BRARENEX.Workflow.Apis.Models.ServerRoles.LicenseInformation;

namespace BRARENEX.Workflow.Apis.Models.ServerRoles
{
    /// <summary>
    /// A server role (Active Directory, Exchange, SharePoint, Skype for Business) on the server
    /// that holds it; in an organization's stats, with what the organization uses of it.
    /// </summary>
    public class ServerRoleDto
    {
        public int Id { get; set; }
        public int ServerRoleId { get; set; }
        public int? ServerId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsManagementRole { get; set; }
        public bool IsPerUser { get; set; }
        public bool IsMonitored { get; set; }
        public bool IsAssigned { get; set; }
        public int ResourceCount { get; set; }
        public int ResourceInUseCount { get; set; }
        public int AssignedOrganizationsCount { get; set; }
        public LicenseInformationDto LicenseInformationDto { get; set; }
        /// <summary>
        /// The address and credentials of the role's server, and the resource its allow and deny
        /// lists belong to; set only for a job that connects to the server.
        /// </summary>
        public string IpAddress { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public int ResourceId { get; set; }
    }

    public class ServerRolesListDto
    {
        public List<ServerRoleDto> ServerRolesList { get; set; }
        public int TotalCount { get; set; }
    }
}
