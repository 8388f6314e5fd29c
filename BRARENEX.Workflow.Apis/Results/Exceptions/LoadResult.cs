using BRARENEX.Workflow.Apis.Models.Shared;

namespace BRARENEX.Workflow.Apis.Results.Exceptions
{
    public enum ResultStatus
    {
        Successful,
        Failed
    }

    /// <summary>
    /// What a load found, or why it failed: an ErrorCodes code and its status.
    /// </summary>
    public class LoadResult
    {
        public ResultStatus ResultStatus { get; set; }
        public string ResultErrorCode { get; set; }
        public object Result { get; set; }
        public StatusDto Error { get; set; }
    }
}
