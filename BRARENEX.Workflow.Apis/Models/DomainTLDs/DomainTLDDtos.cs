using System.ComponentModel.DataAnnotations;

namespace BRARENEX.Workflow.Apis.Models.DomainTLDs
{
    /// <summary>
    /// A TLD (extension) a registrant registers domains under.
    /// </summary>
    public class DomainTLDDto
    {
        public int Id { get; set; }
        [Range(1, int.MaxValue)]
        public int RegistrantId { get; set; }
        [Required]
        public string TLDName { get; set; }
    }

    public class DomainTLDPriceDto
    {
        public int Id { get; set; }
        public string TLDName { get; set; }
        public decimal RegistrationPrice { get; set; }
        public decimal RenewalPrice { get; set; }
        public decimal TransferPrice { get; set; }
    }

    /// <summary>
    /// A search over TLDs or their prices: the registrant's (0: all) whose name holds Query.
    /// </summary>
    public class DomainTLDSearchDto
    {
        public int RegistrantId { get; set; }
        public string Query { get; set; }
        public int Skip { get; set; }
        public int Take { get; set; }
        public string OrderBy { get; set; }
        public string OrderDirection { get; set; }
    }

    /// <summary>
    /// Moves a registrant's resources: its domains from one TLD to another, or all to a new owner.
    /// </summary>
    public class MigrateDomainRegistrationResourcesDto
    {
        public int SourceTldId { get; set; }
        public int DestinationTldId { get; set; }
        public int NewOwnerId { get; set; }
    }
}
