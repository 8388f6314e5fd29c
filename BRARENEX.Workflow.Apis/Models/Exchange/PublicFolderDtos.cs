using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using BRARENEX.Workflow.Apis.Models.Office365;
using BRARENEX.Workflow.Apis.Models.Shared;

namespace BRARENEX.Workflow.Apis.Models.Exchange
{
    public class ExchangePublicFolderSearchDto : ExgMailboxSearchDto
    {
    }

    public class PaginationDto<T> : PagedResultDto<T>
    {
    }

    /// <summary>
    /// A public folder on the server that holds it (SmtpIpAddress names a managed server).
    /// </summary>
    public class ExchangePublicFolderDto : O365PublicFolderDto
    {
        [Required]
        public string SmtpIpAddress { get; set; }
    }

    /// <summary>
    /// The panel's record of a public folder: Identity is its path, Alias the identity of its mail
    /// object, Server the server that holds it; Permissions are the client permissions granted.
    /// </summary>
    public class PFTreeDto : O365PublicFolderGridDto
    {
        public int OrganizationId { get; set; }
        public string Server { get; set; }
        public string Alias { get; set; }
        public List<UpdatePFClientPermission> Permissions { get; set; } = new List<UpdatePFClientPermission>();
    }

    /// <summary>
    /// One client permission: the user (an alias or "Default") and its rights letters.
    /// </summary>
    public class UpdatePFClientPermission
    {
        [Required]
        public string User { get; set; }
        [Required, RegularExpression("^[lrswipkxtecda]+$")]
        public string AccessRights { get; set; }
    }

    public class ExchangePublicFolderGeneralPropertiesDto
    {
        public bool PerUserReadStateEnabled { get; set; }
        [RegularExpression("^(Unlimited|[0-9]+(KB|MB|GB))$")]
        public string MaxItemSize { get; set; }
    }

    public class ExchangePublicFolderAdvancedPropertiesDto
    {
        [RegularExpression("^(Unlimited|[0-9]+(KB|MB|GB))$")]
        public string IssueWarningQuota { get; set; }
        [RegularExpression("^(Unlimited|[0-9]+(KB|MB|GB))$")]
        public string ProhibitPostQuota { get; set; }
        [Range(0, 24855)]
        public int AgeLimit { get; set; }
    }

    public class ExchangePublicFolderEmailAddressDto : ExchangeMailboxEmailAddressResultDto
    {
    }

    public class ExchangePublicFolderForwardingInputDto
    {
        [Required]
        public string ForwardingServer { get; set; }
    }

    public class ExchangePublicFolderEnableDisableDto
    {
        public bool MailEnabled { get; set; }
    }
}
