using System.Net;

namespace BRARENEX.Workflow.Apis.Models.Shared
{
    /// <summary>
    /// A transaction's answer with the status it stands for.
    /// </summary>
    public class ServiceResult<T>
    {
        public HttpStatusCode HttpStatusCode { get; set; }
        public T Value { get; set; }
    }

    /// <summary>
    /// A list or record handed back under Data.
    /// </summary>
    public class DataDto<T>
    {
        public T Data { get; set; }
    }

    public static class ServiceResult
    {
        public static ServiceResult<T> Ok<T>(T value)
        {
            return new ServiceResult<T> { HttpStatusCode = HttpStatusCode.OK, Value = value };
        }

        public static ServiceResult<DataDto<T>> Data<T>(T data)
        {
            return Ok(new DataDto<T> { Data = data });
        }
    }

    public class MessageModel
    {
        public string Message { get; set; }
    }
}
