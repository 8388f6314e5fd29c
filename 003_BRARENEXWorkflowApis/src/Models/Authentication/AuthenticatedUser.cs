namespace BRARENEX.Workflow.Apis.Models.Authentication
{
    /// <summary>
    /// The caller of the current request, as ValidateRights resolved it from its token.
    /// </summary>
    public class AuthenticatedUser
    {
        public const string PropertyKey = "AuthenticatedUser";

        public int UserId { get; set; }
        public string UserName { get; set; }
        public int CustomerId { get; set; }
        public bool IsAdmin { get; set; }
    }
}
