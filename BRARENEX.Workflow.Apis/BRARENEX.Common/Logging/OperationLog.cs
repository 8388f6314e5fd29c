using System;

namespace BRARENEX.Common.Logging
{
    public enum LogActionTypeEnum
    {
        Add,
        Edit,
        Delete
    }

    public enum LogTypeEnum
    {
        ExchangeMailbox
    }

    /// <summary>
    /// One operation of a caller: started when the action begins, and what it changed once it
    /// succeeded (a read ends with its start).
    /// </summary>
    public class OperationLogDto
    {
        public int Id { get; set; }
        public Guid OperationGuid { get; set; }
        public int? ApiUserId { get; set; }
        public DateTime Started { get; set; }
        public LogActionTypeEnum? ActionType { get; set; }
        public LogTypeEnum? LogType { get; set; }
        public int RecordId { get; set; }
        /// <summary>
        /// The input of the change, as JSON.
        /// </summary>
        public string Details { get; set; }
        public DateTime? Succeeded { get; set; }
    }
}
