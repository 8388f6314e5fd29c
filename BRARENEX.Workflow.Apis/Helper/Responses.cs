using System.Collections.Generic;

namespace BRARENEX.Workflow.Apis.Helper
{
    /// <summary>
    /// The body of an error answer: the model errors, each under its key.
    /// </summary>
    public class ErrorResponse
    {
        public List<ModelErrorDto> Errors { get; set; } = new List<ModelErrorDto>();
    }

    public class ModelErrorDto
    {
        public ModelErrorDto(string key, string message)
        {
            Key = key;
            Message = message;
        }

        public string Key { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// One page of data with the page asked for and the number of records the search found.
    /// </summary>
    public class PagedResponse<T>
    {
        public PagedResponse(T data, int pageNumber, int pageSize, int total)
        {
            Data = data;
            PageNumber = pageNumber;
            PageSize = pageSize;
            Total = total;
        }

        public T Data { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public int Total { get; set; }
    }

    public class CustomKeyValuePair<TKey, TValue>
    {
        public CustomKeyValuePair(TKey key, TValue value)
        {
            Key = key;
            Value = value;
        }

        public TKey Key { get; set; }
        public TValue Value { get; set; }
    }

    /// <summary>
    /// What a server resource report is of.
    /// </summary>
    public enum ReportTypeSettings
    {
        SPSite
    }

    /// <summary>
    /// Which collector gathered a report; None for the panel itself.
    /// </summary>
    public enum CollectorSettings
    {
        None
    }
}
