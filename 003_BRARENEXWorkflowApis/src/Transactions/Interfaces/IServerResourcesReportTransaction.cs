using System.Collections.Generic;
using BRARENEX.Workflow.Apis.Models.ServerResourcesReport;
using BRARENEX.Workflow.Apis.Models.Shared;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    public interface IServerResourcesReportTransaction
    {
        List<ServerResourceReportDto> GetOrganizationServerResources(int organizationId, int? conditionalApiUserId, CustomerSettingDto systemSettings);
        ServerRoleResourcesDto GetServerRoleResources(int serverId, int serverRoleId);
    }
}
