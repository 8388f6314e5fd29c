using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace BRARENEX.Workflow.Apis.Models.Office365
{
    /// <summary>
    /// The organization (its system name) whose migration to Office 365 is meant.
    /// </summary>
    public class ExchangeMigrationEndpointSearchDto
    {
        [Required]
        public string Organization { get; set; }
    }

    /// <summary>
    /// Where Office 365 reaches the organization's Exchange server; RemoteServer defaults to the
    /// host of the panel's Exchange server.
    /// </summary>
    public class ExchangeMigrationEndpointDto : ExchangeMigrationEndpointSearchDto
    {
        [Required]
        public string EndpointName { get; set; }
        public string RemoteServer { get; set; }
    }

    public class MigrationBatchOpsDto : ExchangeMigrationEndpointSearchDto
    {
        public string BatchName { get; set; }
    }

    public class MigrationBatchUserDeletionDto : MigrationBatchOpsDto
    {
    }

    /// <summary>
    /// A batch of the organization's mailboxes (aliases or addresses) to move over an endpoint.
    /// </summary>
    public class NewMigrationBatchDto : MigrationBatchOpsDto
    {
        [Required]
        public string EndpointName { get; set; }
        public string TargetDeliveryDomain { get; set; }
        [Required]
        public List<string> Users { get; set; }
    }

    /// <summary>
    /// A batch as the panel made it: its state (Created, Syncing, Completed) and the addresses
    /// of its users.
    /// </summary>
    public class ExchangeMigrationBatchDto
    {
        public int Id { get; set; }
        public string Organization { get; set; }
        public string BatchName { get; set; }
        public string EndpointName { get; set; }
        public string Status { get; set; }
        public List<string> Users { get; set; }
    }
}
