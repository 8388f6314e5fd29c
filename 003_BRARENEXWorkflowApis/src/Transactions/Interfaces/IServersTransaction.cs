using BRARENEX.DAL.Models;
using BRARENEX.Workflow.Apis.Models.ServerRoles;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    public interface IServersTransaction
    {
        /// <summary>
        /// The server role with its licence information; null when it holds no licence.
        /// </summary>
        ServerRoleDto GetValidLicenseInformation(int serverRoleId);
        Server GetServer(int serverId);
    }
}
