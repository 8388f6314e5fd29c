/*
 * Wraps a server's resource details as the single member of a response.
 */
using BRARENEX.Workflow.Apis.Models.ServerResources;

namespace BRARENEX.Workflow.Apis.Models.Resource
{
    public class ResourceDetailsDto
    {
        public ServerResourcesDetailsDto ServerResourcesDetails { get; set; }
    }
}
