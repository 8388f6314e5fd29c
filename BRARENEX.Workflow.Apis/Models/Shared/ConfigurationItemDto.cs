using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace BRARENEX.Workflow.Apis.Models.Shared
{
    /// <summary>
    /// A setting of a configuration section: a panel setting (Name, Value) or whether an owner's
    /// notification of a service goes out, to which address.
    /// </summary>
    public class ConfigurationItemDto
    {
        public int Id { get; set; }
        public string Section { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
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
