using System;

namespace BRARENEX.Workflow.Apis.Models.Shared
{
    /// <summary>
    /// One audited action: who did what to which record, and when.
    /// </summary>
    public class AuditLogDto
    {
        public int Id { get; set; }
        public string Module { get; set; }
        public string Action { get; set; }
        public string RecordId { get; set; }
        public string CustomFieldValue { get; set; }
        public int UserId { get; set; }
        public DateTime Date { get; set; }
    }
}
