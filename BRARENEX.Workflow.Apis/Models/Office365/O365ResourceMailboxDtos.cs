using System.ComponentModel.DataAnnotations;
using BRARENEX.Workflow.Apis.Models.ActiveDirectory;

namespace BRARENEX.Workflow.Apis.Models.Office365
{
    /// <summary>
    /// A room or equipment mailbox in Exchange Online, of a panel organization.
    /// </summary>
    public class O365ResourceMailboxDto
    {
        public int Id { get; set; }
        [Range(1, int.MaxValue)]
        public int OrganizationId { get; set; }
        [Required]
        [RegularExpression("^[A-Za-z0-9][A-Za-z0-9._-]{0,63}$")]
        public string Alias { get; set; }
        [Required]
        public string DisplayName { get; set; }
        [Required]
        [RegularExpression("^(Room|Equipment)$")]
        public string ResourceType { get; set; }
        public string PrimarySmtpAddress { get; set; }
    }

    public class O365ResourceMailboxSearchDto
    {
        public int OrganizationId { get; set; }
        public string SearchTerm { get; set; }
        public string SortColumn { get; set; }
        public string SortOrder { get; set; }
    }

    /// <summary>
    /// The mailbox's user in the tenant; a linked one belongs to the master account of another forest.
    /// </summary>
    public class O365GeneralPropertiesDto : UserGeneralProfileDto
    {
        public bool IsLinkedUser { get; set; }
        public string LinkedMasterAccount { get; set; }
    }

    /// <summary>
    /// The Exchange Online subscription of an organization; its mailboxes' ExchangeId.
    /// </summary>
    public class ExchangeLicense
    {
        public int Id { get; set; }
        public int OrganizationId { get; set; }
        /// <summary>
        /// The customer account (affiliate) that holds the subscription.
        /// </summary>
        public int AffiliateId { get; set; }
    }
}
