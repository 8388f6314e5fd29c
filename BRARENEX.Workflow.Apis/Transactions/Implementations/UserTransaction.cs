/*
 * Reads users and the tokens and permissions that decide what they may do. Permission checks
 * funnel into CheckPermissions. It first rejects any name outside the UsersPermissions values,
 * then tests the rest against the user's stored list. HasPermission, ValidateUserPermissionRights
 * and GetUserPermission are thin layers over it.
 */
using System.Collections.Generic;
using System.Linq;
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.Organization;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Models.User;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;
using BRARENEX.Workflow.Data.Models;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// Users, their tokens and their permissions, over the store.
    /// </summary>
    public partial class UserTransaction : IUserTransaction, ITokenTransaction, IUserPermissionsTransaction
    {
        public UserDto GetUserDetails(int userId)
        {
            return DataStore.Find<UserDto>(userId);
        }

        public DataDto<UserDto> GetUserProfileAsync(int apiUserId)
        {
            return new DataDto<UserDto> { Data = GetUserDetails(apiUserId) };
        }

        public UserDto GetUserByToken(string token)
        {
            var userToken = DataStore.Find<UserTokenDto>(t => t.Token == token);
            // An unknown token gives null rather than an exception.
            return userToken == null ? null : GetUserDetails(userToken.UserId);
        }

        public Dictionary<string, bool> CheckPermissions(IEnumerable<string> permissions, int userId)
        {
            // The valid names are the friendly strings of every UsersPermissions value, rebuilt on
            // each call.
            var known = System.Enum.GetValues(typeof(UsersPermissions)).Cast<UsersPermissions>()
                .Select(p => p.ToFriendlyString()).ToList();
            // Only the first unknown name is reported, and this check runs before the user is
            // read.
            var unknown = permissions.FirstOrDefault(p => !known.Contains(p));
            if (unknown != null)
            {
                throw new SystemLevelException("Unknown permission: " + unknown, ErrorCodes.InvalidData);
            }
            // A user with no permission list is treated as holding none, so every name maps to
            // false.
            var held = GetUserDetails(userId).Permissions ?? new List<string>();
            // Distinct is needed because ToDictionary throws on a repeated key: a valid name asked
            // for twice gives one entry. An empty request gives an empty dictionary.
            return permissions.Distinct().ToDictionary(p => p, held.Contains);
        }

        /// <summary>
        /// An administrator reaches every organization, a user those of its own customer.
        /// </summary>
        public List<UserOrganizationDto> GetUserOrganizations(int userId)
        {
            return Organizations.ReachedBy(userId).Select(id => new UserOrganizationDto { OrganizationId = id }).ToList();
        }

        /// <summary>
        /// Whether the customer account is the owner.
        /// </summary>
        public bool IsOwner(int ownerId, int organizationId)
        {
            return ownerId == organizationId;
        }

        public bool HasPermission(int? apiUserId, string permission)
        {
            return apiUserId == null || CheckPermissions(new[] { permission }, apiUserId.Value)[permission];
        }

        public void ValidateUserPermissionRights(int apiUserId, UsersPermissions action)
        {
            // Fails with InvalidAccess, which is distinct from the InvalidData thrown for a name
            // that is not a permission.
            if (!HasPermission(apiUserId, action.ToFriendlyString()))
            {
                throw new SystemLevelException("The user does not hold " + action.ToFriendlyString() + ".", ErrorCodes.InvalidAccess);
            }
        }

        public void ValidateUserPermission(int organizationId, string actionName)
        {
            // Only checks that the organization exists; actionName is used only in the NotFound
            // message.
            if (DataStore.Find<OrganizationDto>(organizationId) == null)
            {
                throw new SystemLevelException(actionName + ": organization " + organizationId + " not found.", ErrorCodes.NotFound);
            }
        }

        public int GetConditionalApiUserId(int ownerId, int registrantId)
        {
            // FirstOrDefault over the ids gives 0 when no admin user exists.
            return DataStore.Where<UserDto>(u => u.IsAdmin).Select(u => u.Id).FirstOrDefault();
        }

        public DomainUserPermission GetUserPermission(int apiUserId, int registrantId)
        {
            // DomainRegsAccess is true exactly when HasPermission reports DomainAccess for the
            // user.
            return new DomainUserPermission { DomainRegsAccess = HasPermission(apiUserId, UsersPermissions.DomainAccess.ToFriendlyString()) };
        }
    }
}
