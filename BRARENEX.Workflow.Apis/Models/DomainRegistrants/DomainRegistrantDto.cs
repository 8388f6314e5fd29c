using BRARENEX.Workflow.Data.Models;

namespace BRARENEX.Workflow.Apis.Models.DomainRegistrants
{
    /// <summary>
    /// A registrant: the account of an owner (a user) at the registries, with its TLDs, domains and contacts.
    /// </summary>
    public class DomainRegistrantDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int OwnerId { get; set; }
        public DomainRegistrantStatus Status { get; set; }
        /// <summary>
        /// Set when its TLDs changed, until they are verified.
        /// </summary>
        public bool IsAddVerificationPending { get; set; }
    }
}
