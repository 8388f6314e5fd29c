namespace BRARENEX.Workflow.Apis.Models.Shared
{
    /// <summary>
    /// A customer's own settings of the panel.
    /// </summary>
    public class CustomerSettingDto
    {
        public int Id { get; set; }
        public int CustomerId { get; set; }
        /// <summary>
        /// Whether the customer's reports name the servers.
        /// </summary>
        public bool ShowServerNames { get; set; } = true;
    }
}
