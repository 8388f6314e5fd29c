namespace BRARENEX.Workflow.Data.Models
{
    public enum DomainRegistrantStatus
    {
        Active,
        MigrationCompleted
    }

    /// <summary>
    /// What a user may do with a registrant's domain registration.
    /// </summary>
    public class DomainUserPermission
    {
        public bool? DomainRegsAccess { get; set; }
    }
}
