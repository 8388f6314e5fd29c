/*
 * Builds billing outcome texts and HTTP answers. ActionEnumHelper turns an action and a condition
 * into a phrase. BillingResponseExtensions wraps data in a response: null data always becomes a
 * 404 carrying a StatusDto, and a refusal becomes a 403 with InvalidAccess.
 */
using System.Net;
using System.Net.Http;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Models.Shared;

namespace BRARENEX.Common.Helpers
{
    public enum Actions
    {
        Crud,
        Delete
    }

    public enum ConditionalTypes
    {
        Added,
        Modified
    }

    public static class ActionEnumHelper
    {
        public static string GetDescription(Actions action, ConditionalTypes? type)
        {
            // Delete ignores the type; otherwise a null type counts as Added, so (Crud, null)
            // gives "added successfully" and (Crud, Modified) gives "modified successfully".
            return action == Actions.Delete ? "deleted successfully" : ConditionText(type.GetValueOrDefault(), true);
        }

        /// <summary>
        /// "added successfully" / "could not be added", and so on.
        /// </summary>
        public static string ConditionText(ConditionalTypes type, bool result)
        {
            // Every value but Added reads as modified.
            var verb = type == ConditionalTypes.Added ? "added" : "modified";
            // For example, (Modified, false) gives "could not be modified".
            return result ? verb + " successfully" : "could not be " + verb;
        }
    }

    /// <summary>
    /// The billing controllers' answers: the data with its status, 404 where there is none.
    /// </summary>
    public static class BillingResponseExtensions
    {
        public static HttpResponseMessage ReturnOkResponse(this HttpRequestMessage request, object data)
        {
            return Respond(request, HttpStatusCode.OK, data);
        }

        public static HttpResponseMessage ReturnPostResponse(this HttpRequestMessage request, object data)
        {
            return Respond(request, HttpStatusCode.Created, data);
        }

        public static HttpResponseMessage ReturnPutResponse(this HttpRequestMessage request, object data)
        {
            return Respond(request, HttpStatusCode.OK, data);
        }

        public static HttpResponseMessage ReturnNotFoundResponse(this HttpRequestMessage request, string message)
        {
            return request.CreateResponse(HttpStatusCode.NotFound, new StatusDto { ErrorCode = ErrorCodes.NotFound, Message = message });
        }

        /// <summary>
        /// Returns the 403 answer rather than throwing it; the caller sends it.
        /// </summary>
        public static HttpResponseMessage ThrowForbiddenResponse(this HttpRequestMessage request, string message)
        {
            return request.CreateResponse(HttpStatusCode.Forbidden, new StatusDto { ErrorCode = ErrorCodes.InvalidAccess, Message = message });
        }

        private static HttpResponseMessage Respond(HttpRequestMessage request, HttpStatusCode status, object data)
        {
            // Ok, post and put answers all share this rule, so null data is never sent as 200 or
            // 201.
            return data == null ? request.ReturnNotFoundResponse("The record was not found.") : request.CreateResponse(status, data);
        }
    }
}
