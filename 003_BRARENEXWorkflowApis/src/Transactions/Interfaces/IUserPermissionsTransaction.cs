using System.Collections.Generic;
using BRARENEX.Workflow.Apis.Models.User;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    public interface IUserPermissionsTransaction
    {
        /// <summary>
        /// Whether the user holds each of the named permissions.
        /// </summary>
        Dictionary<string, bool> CheckPermissions(IEnumerable<string> permissions, int userId);
        List<UserOrganizationDto> GetUserOrganizations(int userId);
        bool IsOwner(int ownerId, int organizationId);

        /// <summary>
        /// Whether the user (an administrator when null) holds the permission.
        /// </summary>
        bool HasPermission(int? apiUserId, string permission);
    }
}
