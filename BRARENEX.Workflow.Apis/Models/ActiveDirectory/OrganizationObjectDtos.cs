using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace BRARENEX.Workflow.Apis.Models.ActiveDirectory
{
    public class ActiveDirectoryOrganizationDto
    {
        [Required]
        [RegularExpression("^[A-Za-z0-9][A-Za-z0-9-]{1,63}$")]
        public string SystemName { get; set; }
        public string OrganizationName { get; set; }
        public int CustomerId { get; set; }
        public int? ConditionalApiUserId { get; set; }
    }

    /// <summary>
    /// A new organizational unit inside an organization, or inside one of its units.
    /// </summary>
    public class ActiveDirectorySubOrganizationDto
    {
        [Range(1, int.MaxValue)]
        public int OrganizationId { get; set; }
        public int ParentOuId { get; set; }
        [Required]
        [RegularExpression("^[A-Za-z0-9][A-Za-z0-9 -]{0,63}$")]
        public string SystemName { get; set; }
        public string Description { get; set; }
        public int CustomerId { get; set; }
        public int? ConditionalApiUserId { get; set; }
    }

    public class ImportADOrganizationDto
    {
        [Required]
        public string SystemName { get; set; }
        public int CustomerId { get; set; }
    }

    public class AdObjectsDto
    {
        [Required]
        public List<int> ObjectIds { get; set; }
    }

    /// <summary>
    /// Directory objects and the one they go to: the unit to move them to, the group whose members
    /// they become, or the object whose groups they become.
    /// </summary>
    public class AdObjectsListDto
    {
        [Required]
        public List<int> ObjectIds { get; set; }
        public int DestId { get; set; }
    }

    public class AdObjectDto
    {
        public int ObjectId { get; set; }
        public string ObjectType { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class AdUserPasswordDto
    {
        [Range(1, int.MaxValue)]
        public int ObjectId { get; set; }
        [Required]
        [MinLength(8)]
        public string Password { get; set; }
    }

    /// <summary>
    /// The general profile of a user or contact.
    /// </summary>
    public class UserGeneralProfileDto
    {
        public int ObjectId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public string Description { get; set; }
        public string Department { get; set; }
        public string Title { get; set; }
        public string Company { get; set; }
        public string Office { get; set; }
        public string Phone { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
    }

    public class ADUserAccountSettingDto
    {
        public int ObjectId { get; set; }
        public string UserPrincipalName { get; set; }
        public bool IsEnabled { get; set; }
        public bool PasswordNeverExpires { get; set; }
        public bool MustChangePassword { get; set; }
    }

    public class GroupMangaedByDto
    {
        public int GroupId { get; set; }
        public int? ManagedById { get; set; }
    }

    /// <summary>
    /// What a sync with the directory changed in the panel.
    /// </summary>
    public class SyncResultDto
    {
        public int Added { get; set; }
        public int Updated { get; set; }
        public int Removed { get; set; }
    }
}
