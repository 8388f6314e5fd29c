using System.Collections.Generic;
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
}
