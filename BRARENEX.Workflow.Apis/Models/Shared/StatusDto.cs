namespace BRARENEX.Workflow.Apis.Models.Shared
{
    /// <summary>
    /// The outcome of an operation as the client reads it.
    /// </summary>
    public class StatusDto
    {
        public bool IsSuccess { get; set; }
        public string ErrorCode { get; set; }
        public string Message { get; set; }
    }
}
