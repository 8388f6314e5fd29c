/*
 * Error body types and a helper that sends one as an HTTP response.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;

namespace BRARENEX.Workflow.Apis.Models.Errors
{
    public enum ErrorRefCodes
    {
        /// <summary>
        /// The values equal the HTTP status codes 403 and 400.
        /// </summary>
        AccessDeniedError = 403,
        ModelValidationError = 400
    }

    public class ErrorField
    {
        public string Field { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// An error body: the message, its code and the fields at fault.
    /// </summary>
    public class ModelValidationError
    {
        public ModelValidationError(string message, ErrorRefCodes code, List<ErrorField> fields)
        {
            Message = message;
            // ErrorCode holds the enum name, such as "ModelValidationError", not the number 400.
            ErrorCode = code.ToString();
            Errors = fields;
        }

        public string Message { get; private set; }
        public string ErrorCode { get; private set; }
        public List<ErrorField> Errors { get; private set; }
    }

    public static class ErrorResponses
    {
        public static HttpResponseMessage CreateErrorResponse(this HttpRequestMessage request, HttpStatusCode statusCode, ModelValidationError error)
        {
            // The caller chooses the status code; it is not taken from the error's code.
            return request.CreateResponse(statusCode, error);
        }
    }

    /// <summary>
    /// Adds nothing to its base; the code passed in decides ErrorCode.
    /// </summary>
    public class AccessDeniedError : ModelValidationError
    {
        public AccessDeniedError(string message, ErrorRefCodes code, List<ErrorField> fields)
            : base(message, code, fields)
        {
        }
    }
}
