using System.ComponentModel.DataAnnotations;
using BRARENEX.Workflow.Apis.Models.Organization;

namespace BRARENEX.Workflow.Apis.Models.Skype
{
    /// <summary>
    /// A further SIP domain of a Skype organization (its first is the organization's SipDomain).
    /// </summary>
    public class SkypeSipDomainDto
    {
        public int Id { get; set; }
        public int OrganizationId { get; set; }
        public string SIPDomainName { get; set; }
    }

    public class SkypeSipDomainSearchDto : OrganizationExistingRecipientsDto
    {
        [Range(0, int.MaxValue)]
        public int OrganizationId { get; set; }
    }
}
