using System.ComponentModel.DataAnnotations;

namespace BRARENEX.Workflow.Apis.Models.Customer
{
    public class GetO365CustomerDto
    {
        public string BrokerId { get; set; }
        public string CompanyName { get; set; }
    }

    /// <summary>
    /// A Partner Center customer to import as a tenant of the caller.
    /// </summary>
    public class O365CustomerDto
    {
        [Required]
        public string TenantId { get; set; }
        public string CompanyName { get; set; }
        [Range(1, int.MaxValue)]
        public int CustomerId { get; set; }
    }
}
