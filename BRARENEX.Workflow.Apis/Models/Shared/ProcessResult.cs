namespace BRARENEX.Workflow.Apis.Models.Shared
{
    /// <summary>
    /// What a transaction hands back to its controller.
    /// </summary>
    public class ProcessResult<T>
    {
        public ProcessResult(T result)
        {
            Result = result;
        }

        public T Result { get; private set; }
    }

    /// <summary>
    /// One page of a grid and the number of records the whole search found.
    /// </summary>
    public class GridResultsDto<T> : PagedResultDto<T>
    {
    }
}
