/*
 * Declares the single paged lookup of server roles, scoped by conditionalApiUserId and customerId.
 */
using BRARENEX.Workflow.Apis.Models.ServerRoles;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    public interface IServerRoleTransaction
    {
        ServerRolesListDto GetServerRolesList(int? conditionalApiUserId, int customerId, string searchTerm, string filterType, int pageNo, int pageSize);
    }
}
