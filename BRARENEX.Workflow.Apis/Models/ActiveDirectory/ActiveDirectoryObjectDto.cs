using System.Collections.Generic;

namespace BRARENEX.Workflow.Apis.Models.ActiveDirectory
{
    /// <summary>
    /// A directory object of an organization: a user, contact, group or organizational unit. The
    /// input of a new user, contact or group; the password only travels to the directory.
    /// </summary>
    public class ActiveDirectoryObjectDto
    {
        public const string User = "User";
        public const string Contact = "Contact";
        public const string Group = "Group";
        public const string OrganizationalUnit = "OrganizationalUnit";

        public int Id { get; set; }
        public int OrganizationId { get; set; }
        public string ObjectType { get; set; }
        /// <summary>
        /// The account name of a user or group, the name of a contact or organizational unit.
        /// </summary>
        public string SystemName { get; set; }
        public string DisplayName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string UserPrincipalName { get; set; }
        public string Description { get; set; }
        public string Password { get; set; }
        public string Department { get; set; }
        public string Title { get; set; }
        public string Company { get; set; }
        public string Office { get; set; }
        public string Phone { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public bool IsEnabled { get; set; }
        public bool PasswordNeverExpires { get; set; }
        public bool MustChangePassword { get; set; }
        /// <summary>
        /// The organizational unit that holds it; 0 for the organization's own.
        /// </summary>
        public int ParentOuId { get; set; }
        public string UserType { get; set; }
        public List<int> MemberIds { get; set; }
        public int? ManagedById { get; set; }
    }

    public class ActiveDirectoryObjectSearchDto
    {
        public string SearchText { get; set; }
        public int OrgId { get; set; }
    }

    public class ActiveDirectoryChangePasswordDto
    {
        public string Password { get; set; }
    }

    public class ActiveDirectoryObjectStatusDto
    {
        public bool IsEnabled { get; set; }
    }
}
