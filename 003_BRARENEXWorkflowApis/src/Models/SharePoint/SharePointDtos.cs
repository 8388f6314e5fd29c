using System.ComponentModel.DataAnnotations;

namespace BRARENEX.Workflow.Apis.Models.SharePoint
{
    /// <summary>
    /// A new SharePoint organization: a site collection of its own.
    /// </summary>
    public class SharePointOrganizationDto
    {
        [Required]
        [RegularExpression("^[A-Za-z0-9][A-Za-z0-9-]{1,63}$")]
        public string SystemName { get; set; }
        public string OrganizationName { get; set; }
        public int CustomerId { get; set; }
        public int? ConditionalApiUserId { get; set; }
    }

    /// <summary>
    /// A SharePoint site; on import, one that exists on the SharePoint server.
    /// </summary>
    public class SharePointSiteDto
    {
        public int Id { get; set; }
        [Required]
        public string SystemName { get; set; }
        [Required]
        public string Url { get; set; }
        public int CustomerId { get; set; }
    }
}
