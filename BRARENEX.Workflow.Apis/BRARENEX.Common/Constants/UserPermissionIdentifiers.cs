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

    /// <summary>
    /// The permissions the domain controllers ask for.
    /// </summary>
    public static class UserActions
    {
        public const UsersPermissions DOMAIN_ACCESS = UsersPermissions.DomainAccess;
        public const UsersPermissions DOMAIN_ADD = UsersPermissions.DomainAdd;
        public const UsersPermissions DOMAIN_DELETE = UsersPermissions.DomainDelete;
    }
}
