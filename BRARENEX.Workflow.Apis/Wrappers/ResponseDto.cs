namespace BRARENEX.Workflow.Apis.Wrappers
{
    /// <summary>
    /// The answer to a change: whether it succeeded, the id of the record it touched and a message.
    /// </summary>
    public class ResponseDto
    {
        public bool IsSuccess { get; set; }
        public int Id { get; set; }
        public string Message { get; set; }
    }
}
