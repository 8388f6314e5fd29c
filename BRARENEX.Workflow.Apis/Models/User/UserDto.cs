using System.Collections.Generic;

namespace BRARENEX.Workflow.Apis.Models.User
{
    /// <summary>
    /// A panel user with the names of the permissions it holds.
    /// </summary>
    public class UserDto
    {
        public int Id { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public int CustomerId { get; set; }
        public bool IsAdmin { get; set; }
        public string DataSource { get; set; }
        /// <summary>
        /// The user's entry in the directory; empty for a user who has none.
        /// </summary>
        public string ActiveDirectoryEntryId { get; set; }
        public List<string> Permissions { get; set; }
        /// <summary>
        /// Where the user is billed: the tax rules of this country apply.
        /// </summary>
        public string Country { get; set; }
    }

    /// <summary>
    /// An API token and the user it signs in.
    /// </summary>
    public class UserTokenDto
    {
        public int Id { get; set; }
        public string Token { get; set; }
        public int UserId { get; set; }
    }

    /// <summary>
    /// An organization a user reaches.
    /// </summary>
    public class UserOrganizationDto
    {
        public int OrganizationId { get; set; }
    }
}
