using System.Collections.Generic;
using System.Net;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Models.Shared;
using Newtonsoft.Json.Linq;

namespace BRARENEX.Workflow.Apis.Models
{
    /// <summary>
    /// One page of a search and the number of records the whole search found.
    /// </summary>
    public class JsonResultDto<T> : PagedResultDto<T>
    {
    }

    public static class ObjectUtil
    {
        /// <summary>
        /// The status each error code answers with.
        /// </summary>
        public static readonly Dictionary<string, HttpStatusCode> HttpStatusCodeDictionary = new Dictionary<string, HttpStatusCode>
        {
            { ErrorCodes.AuthenticationFailed, HttpStatusCode.Unauthorized },
            { ErrorCodes.NotFound, HttpStatusCode.NotFound },
            { ErrorCodes.PreconditionFailed, HttpStatusCode.PreconditionFailed }
        };

        /// <summary>
        /// The object itself when it is a T, else its data read into a T.
        /// </summary>
        public static T ConvertTo<T>(object source)
        {
            return source is T ? (T)source : JToken.FromObject(source).ToObject<T>();
        }
    }
}
