namespace BRARENEX.Common.Helpers
{
    /// <summary>
    /// The names of the roles an owner is given on a server.
    /// </summary>
    public static class ServerResourceReportRolesHelper
    {
        public const string CreateUserRoleName = "Create User";
        public const string DeleteUserRoleName = "Delete User";
        public const string ChangePasswordUserRoleName = "Change Password";
    }
}
