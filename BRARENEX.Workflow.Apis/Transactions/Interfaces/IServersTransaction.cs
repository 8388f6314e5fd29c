using System.Collections.Generic;
using BRARENEX.Common.Helpers;
using BRARENEX.DAL.Models;
using BRARENEX.Provisioning.Endpoints.Base;
using BRARENEX.Workflow.Apis.Models.Exchange;
using BRARENEX.Workflow.Apis.Models.ServerInfo;
using BRARENEX.Workflow.Apis.Models.ServerRoles;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Models.Skype;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    public interface IServersTransaction
    {
        /// <summary>
        /// The server role with its licence information; null when it holds no licence.
        /// </summary>
        ServerRoleDto GetValidLicenseInformation(int serverRoleId);

        /// <summary>
        /// The organization's server role with its server's address and credentials.
        /// </summary>
        ProcessResult<ServerRoleDto> GetServerByRoleIdSettings(int organizationId, int serverRoleId);

        /// <summary>
        /// The organization's Exchange policies, read from the Exchange server.
        /// </summary>
        ProcessResult<List<ExchangePolicyResultDto>> GetExchangePolicyByOrganization(int organizationId);

        Server GetServer(int serverId);

        /// <summary>
        /// RoleUsedMultipleTime when a role of the machine is held by more than one server.
        /// </summary>
        EndpointResult ValidateServerRole(int virtualMachineId, List<int> roleIds);

        /// <summary>
        /// The servers with their roles, narrowed by the query's name and address.
        /// </summary>
        IEnumerable<ServerInfoDto> GetServersInfo(ServerInfoDto serverInfo);

        /// <summary>
        /// The account the panel signs in to the server with.
        /// </summary>
        UserInformationEntity GetProvisionedServerAsync(int serverId);

        DialPlanListResult ListDialPlansByOrgId(int organizationId);
        RegistrarPoolListResult ListRegistrarPoolsByOrgId(int organizationId);
    }
}
