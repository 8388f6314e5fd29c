using System.Collections.Generic;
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

    /// <summary>
    /// Whether an owner's notification of a service goes out, to which address.
    /// </summary>
    public class ConfigurationItemDto
    {
        public int Id { get; set; }
        public int OwnerId { get; set; }
        public string EmailAccountId { get; set; }
        public bool IsActive { get; set; }
        public int ServiceId { get; set; }
        public string ServiceName { get; set; }
        public List<string> AccountEvents { get; set; }
    }

    public class ConfigurationItemsInputDto
    {
        [Required]
        public List<ConfigurationItemDto> Items { get; set; }
    }
}
