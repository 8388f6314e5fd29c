using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace BRARENEX.Common.Helpers
{
    /// <summary>
    /// The outcome of a step that ran on a managed server.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ResponseCodes
    {
        Success,
        ModelValidationError,
        PowerShellError
    }

    public static class ErrorHelpers
    {
        /// <summary>
        /// The body of an error response: its message and code, and what the failed steps returned.
        /// </summary>
        public static object GetErrorResponse(string message, ResponseCodes code, object data = null)
        {
            return new { ErrorCode = code, Message = message, Data = data };
        }
    }
}
