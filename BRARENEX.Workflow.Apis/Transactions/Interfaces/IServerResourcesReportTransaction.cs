/*
 * Declares the server resource reports: per organization with customer settings, per server role,
 * per server and report type, and a search by hcUserName, owner and server.
 */
using System.Collections.Generic;
using BRARENEX.Workflow.Apis.Helper;
using BRARENEX.Workflow.Apis.Models.ServerResourcesReport;
using BRARENEX.Workflow.Apis.Models.Shared;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    public interface IServerResourcesReportTransaction
    {
        List<ServerResourceReportDto> GetOrganizationServerResources(int organizationId, int? conditionalApiUserId, CustomerSettingDto systemSettings);
        ServerRoleResourcesDto GetServerRoleResources(int serverId, int serverRoleId);
        /// <summary>
        /// live defaults to true, collector to CollectorSettings.None and recent to false; this
        /// name differs from GetServerResourcesReport by one letter, and the two take different
        /// arguments.
        /// </summary>
        ServerResourceUsageDto GetServerResourseReport(int id, ReportTypeSettings reportType, bool live = true, CollectorSettings collector = CollectorSettings.None, bool recent = false);
        ServerResourcesReportSearchResultDto GetServerResourcesReport(string hcUserName, int ownerId, int serverId);
    }
}
