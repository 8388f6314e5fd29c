/*
 * Builds the Web API's error responses, each carrying a StatusDto with an error code and message,
 * and reports whether the authenticated user is an admin. CreateExceptionResponse picks one of the
 * specific helpers by the exception's code. Most helpers funnel through the private Create, which
 * fills the StatusDto. CreateUnAuthResponse builds its response directly, so a caller can pass a
 * StatusDto of its own.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.Authentication;
using BRARENEX.Workflow.Apis.Models.Shared;
using Newtonsoft.Json;

namespace BRARENEX.Workflow.Apis.Helper
{
    public static class HttpRequestMessageExtensions
    {
        public static bool IsCurrentUserAdmin(this HttpRequestMessage request)
        {
            object user;
            // Returns false when no user is stored under AuthenticatedUser.PropertyKey; a stored
            // value of another type throws InvalidCastException rather than returning false.
            return request.Properties.TryGetValue(AuthenticatedUser.PropertyKey, out user) && ((AuthenticatedUser)user).IsAdmin;
        }

        public static HttpResponseMessage CreateNotFoundResponse(this HttpRequestMessage request,
            string errorCode)
        {
            return Create(request, HttpStatusCode.NotFound, errorCode, "The record was not found.");
        }

        public static HttpResponseMessage CreateInvalidAccessResponse(this HttpRequestMessage request)
        {
            return Create(request, HttpStatusCode.Forbidden, ErrorCodes.InvalidAccess, "Access denied.");
        }

        /// <summary>
        /// Default argument values are compiled into each call site, so changing a default only
        /// reaches callers that are rebuilt afterwards.
        /// </summary>
        public static HttpResponseMessage CreateBadRequestResponse(this HttpRequestMessage request,
            string errorDetail = null,
            string errorCode = "10001030")
        {
            // The default errorCode is the literal value InvalidData starts with, because a
            // default must be a compile-time constant; reassigning InvalidData at run time does
            // not change this default.
            return Create(request, HttpStatusCode.BadRequest, errorCode, errorDetail);
        }

        public static HttpResponseMessage CreateUnAuthResponse(this HttpRequestMessage request,
            StatusDto status=null)
        {
            return request.CreateResponse(HttpStatusCode.Unauthorized,
                status ?? new StatusDto { ErrorCode = ErrorCodes.AuthenticationFailed, Message = "Authentication failed." });
        }

        public static HttpResponseMessage CreateConflictResponse(this HttpRequestMessage request,
            string errorCode = "10001060")
        {
            return Create(request, HttpStatusCode.Conflict, errorCode, "The record already exists.");
        }

        /// <summary>
        /// errorDesc defaults to an empty string rather than null, while errorCode must always be
        /// supplied.
        /// </summary>
        public static HttpResponseMessage CreatePreConditionFailedResponse(this HttpRequestMessage request,
            string errorCode,string errorDesc="")
        {
            return Create(request, HttpStatusCode.PreconditionFailed, errorCode, errorDesc);
        }

        /// <summary>
        /// The error response a SystemLevelException's code stands for; any other exception is a
        /// server error.
        /// </summary>
        public static HttpResponseMessage CreateExceptionResponse(this HttpRequestMessage request, Exception exp)
        {
            var exception = exp as SystemLevelException;
            // Any exception that is not a SystemLevelException becomes a 500 carrying ServerError
            // and the exception's own message, so exp must not be null when it reaches
            // exp.Message.
            if (exception == null)
            {
                return Create(request, HttpStatusCode.InternalServerError, ErrorCodes.ServerError, exp.Message);
            }
            // Codes are tested in order. NotFound gives 404 and AlreadyExist gives 409, both with
            // fixed messages that drop the exception's text. InvalidAccess gives 403 with its
            // fixed code and message, and PreconditionFailed gives 412 with the exception's
            // message. Any other code becomes a 400 carrying the exception's code and message.
            if (exception.ErrorCode == ErrorCodes.NotFound)
            {
                return request.CreateNotFoundResponse(exception.ErrorCode);
            }
            if (exception.ErrorCode == ErrorCodes.AlreadyExist)
            {
                return request.CreateConflictResponse(exception.ErrorCode);
            }
            if (exception.ErrorCode == ErrorCodes.InvalidAccess)
            {
                return request.CreateInvalidAccessResponse();
            }
            return exception.ErrorCode == ErrorCodes.PreconditionFailed
                ? request.CreatePreConditionFailedResponse(exception.ErrorCode, exception.Message)
                : request.CreateBadRequestResponse(exception.Message, exception.ErrorCode);
        }

        private static HttpResponseMessage Create(HttpRequestMessage request, HttpStatusCode statusCode,
            string errorCode, string message)
        {
            // CreateResponse negotiates the body's format from the request, so the request must be
            // attached to a Web API configuration.
            return request.CreateResponse(statusCode, new StatusDto { ErrorCode = errorCode, Message = message });
        }
    }
}
