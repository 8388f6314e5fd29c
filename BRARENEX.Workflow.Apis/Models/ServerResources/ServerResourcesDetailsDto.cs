using System.Collections.Generic;
using BRARENEX.Workflow.Apis.Models.ServerRoles;

namespace BRARENEX.Workflow.Apis.Models.ServerResources
{
    public class ServerResourcesDetailsDto
    {
        /// <summary>
        /// The server roles the organization is given, with what it uses of each.
        /// </summary>
        public List<ServerRoleDto> ServerResourceRoles { get; set; }
    }
}
