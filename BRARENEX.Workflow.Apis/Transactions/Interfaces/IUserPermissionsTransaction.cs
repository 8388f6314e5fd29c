using System.Collections.Generic;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Models.User;
using BRARENEX.Workflow.Data.Models;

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

        /// <summary>
        /// Refuses (InvalidAccess) a user who does not hold the permission.
        /// </summary>
        void ValidateUserPermissionRights(int apiUserId, UsersPermissions action);

        /// <summary>
        /// Refuses (NotFound) an action on an organization that does not exist; the panel holds
        /// no finer rights per action.
        /// </summary>
        void ValidateUserPermission(int organizationId, string actionName);

        /// <summary>
        /// The user who manages the owner's registrant for it: the administrator.
        /// </summary>
        int GetConditionalApiUserId(int ownerId, int registrantId);
        DomainUserPermission GetUserPermission(int apiUserId, int registrantId);
    }
}
