using BRARENEX.Workflow.Apis.Helper.Enums;

namespace BRARENEX.Common.Constants
{
    /// <summary>
    /// The names under which users hold the permissions the controllers ask for.
    /// </summary>
    public static class UserPermissionIdentifiers
    {
        public static readonly string ManageExchangeDistributionLists = UsersPermissions.ManageExchangeDistributionLists.ToFriendlyString();
        public static readonly string ManageOrganizationExchangeDistributionLists = UsersPermissions.ManageOrganizationExchangeDistributionLists.ToFriendlyString();
    }
}
