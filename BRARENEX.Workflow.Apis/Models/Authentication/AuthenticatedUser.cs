namespace BRARENEX.Workflow.Apis.Models.Authentication
{
    /// <summary>
    /// The caller of the current request, as ValidateRights resolved it from its token.
    /// </summary>
    public class AuthenticatedUser
    {
        public const string PropertyKey = "AuthenticatedUser";

        public int UserId { get; set; }
        public int Id
        {
            get { return UserId; }
        }
        public int ApiUserId
        {
            get { return UserId; }
        }
        public string UserName { get; set; }
        public int CustomerId { get; set; }
        public bool IsAdmin { get; set; }
        /// <summary>
        /// Null for an administrator, who acts for every customer; the user's id otherwise.
        /// </summary>
        public int? ConditionalApiUserId
        {
            get { return IsAdmin ? (int?)null : UserId; }
        }
        /// <summary>
        /// Where the caller's directory objects live.
        /// </summary>
        public string DataSource { get; set; }
        /// <summary>
        /// The caller's own organization, as VerifyUserAccess finds it; 0 for none.
        /// </summary>
        public int OrganizationId { get; set; }
        /// <summary>
        /// The client the call came from, as its User-Agent names it.
        /// </summary>
        public string DeviceType { get; set; }
        public string AccessToken { get; set; }

        /// <summary>
        /// The user that acts for sub-users; every user acts for itself here.
        /// </summary>
        public int ParentApiUserId
        {
            get { return UserId; }
        }

        /// <summary>
        /// The customer account that owns what the user makes.
        /// </summary>
        public int OwnerId
        {
            get { return CustomerId; }
        }

        /// <summary>
        /// 1 for an administrator, 3 for a customer's user.
        /// </summary>
        public int ApiRoleId
        {
            get { return IsAdmin ? 1 : 3; }
        }

        public int RoleId
        {
            get { return ApiRoleId; }
        }

        /// <summary>
        /// The owner of the domains the user registers: the user itself.
        /// </summary>
        public int Domain_OwnerId
        {
            get { return UserId; }
        }

        /// <summary>
        /// Ties the request's operations together.
        /// </summary>
        public long CorrelationId { get; set; }

        /// <summary>
        /// What the request's action produced on the way.
        /// </summary>
        public object Result { get; set; }
    }
}
