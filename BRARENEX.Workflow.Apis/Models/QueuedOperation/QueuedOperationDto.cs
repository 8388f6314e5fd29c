using System;
using System.ComponentModel.DataAnnotations;

namespace BRARENEX.Workflow.Apis.Models.QueuedOperation
{
    /// <summary>
    /// A queued operation: a master job (bulk create or edit, PST export or import) and the child
    /// operations it is carried out in (ParentId and MasterId name the master).
    /// </summary>
    public class QueuedOperationDto
    {
        [Key]
        public int QueuedOperationId { get; set; }
        public int MasterId { get; set; }
        public int ParentId { get; set; }
        public string OperationType { get; set; }
        public int MailboxId { get; set; }
        public string OperationState { get; set; }
        public string ExceptionDetails { get; set; }
        /// <summary>
        /// The request's identity on the Exchange server, for PST operations.
        /// </summary>
        public string RemoteIdentity { get; set; }
        /// <summary>
        /// The input the operation carries out, as JSON.
        /// </summary>
        public string Data { get; set; }
        public bool IsDisabled { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
