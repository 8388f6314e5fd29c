/*
 * Request and result types for Office 365 public folders, mostly thin subclasses of the Exchange
 * types that add no members.
 */
using System.ComponentModel.DataAnnotations;
using BRARENEX.Workflow.Apis.Models.Exchange;
using BRARENEX.Workflow.Apis.Models.Shared;

namespace BRARENEX.Workflow.Apis.Models.Office365
{
    public class DataResultSet<T> : PagedResultDto<T>
    {
    }

    public class O365PublicFolderSearchDto : ExchangePublicFolderSearchDto
    {
    }

    /// <summary>
    /// A public folder to make, mail-enabled at MailDomain (the organization's domain when empty),
    /// with an address at SecondaryMailDomain too when one is given; PFOwner gets owner rights.
    /// </summary>
    public class O365PublicFolderDto
    {
        [Range(1, int.MaxValue)]
        public int RecipientOrganizationId { get; set; }
        /// <summary>
        /// The name starts with a letter or digit, then allows letters, digits, spaces, dots,
        /// underscores and hyphens. "Sales Team" passes; "-Sales" and "a/b" fail. A null name
        /// passes the pattern but fails Required.
        /// </summary>
        [Required, RegularExpression("^[A-Za-z0-9][A-Za-z0-9 ._-]*$")]
        public string PFName { get; set; }
        [Required]
        public string PFOwner { get; set; }
        public string MailDomain { get; set; }
        /// <summary>
        /// The domain ids are not nullable, so a missing id arrives as 0.
        /// </summary>
        public int MailDomainId { get; set; }
        public string SecondaryMailDomain { get; set; }
        public int SecondaryMailDomainId { get; set; }
    }

    public class O365PublicFolderGridDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Identity { get; set; }
        public bool MailEnabled { get; set; }
        public string PrimarySmtpAddress { get; set; }
    }

    public class O365PublicFolderGeneralPropertiesDto : ExchangePublicFolderGeneralPropertiesDto
    {
    }

    public class O365PublicFolderAdvancedPropertiesDto : ExchangePublicFolderAdvancedPropertiesDto
    {
    }

    public class O365PublicFolderForwardingDto : ExchangeMailboxForwardingDto
    {
    }

    public class O365PublicFolderEnableDisableDto : ExchangePublicFolderEnableDisableDto
    {
    }
}
