using System;
using System.Collections.Generic;
using System.Net;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using Newtonsoft.Json;

namespace BRARENEX.Common.ActionResultTransformer
{
    public enum AddUpdateActionStatus
    {
        Success,
        Error,
        Warning
    }

    public enum ActionStatus
    {
        Successfull,
        Failed
    }

    /// <summary>
    /// The outcome of an addition: the new record's id, or the refusal. A warning added some of
    /// several records: Ids holds those added, Message what went wrong with the others.
    /// </summary>
    public class AddUpdateActionResult
    {
        public AddUpdateActionStatus Status { get; set; }
        public int Id { get; set; }
        public List<int> Ids { get; set; }
        [JsonIgnore]
        public Exception Exception { get; set; }
        public string Message
        {
            get { return Exception == null ? null : Exception.Message; }
        }

        /// <summary>
        /// Runs the addition; a refusal (SystemLevelException) is an Error result.
        /// </summary>
        public static AddUpdateActionResult Of(Func<int> add)
        {
            try
            {
                return new AddUpdateActionResult { Status = AddUpdateActionStatus.Success, Id = add() };
            }
            catch (SystemLevelException e)
            {
                return new AddUpdateActionResult { Status = AddUpdateActionStatus.Error, Exception = e };
            }
        }
    }

    /// <summary>
    /// The outcome of a change, with the status code of its refusal.
    /// </summary>
    public class OperationStatus
    {
        public ActionStatus Status { get; set; }
        public bool Success
        {
            get { return Status == ActionStatus.Successfull; }
        }
        public HttpStatusCode StatusCode { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// Runs the change; a refusal (SystemLevelException) fails with the status its code stands for.
        /// </summary>
        public static OperationStatus Of(Action change)
        {
            try
            {
                change();
                return new OperationStatus { StatusCode = HttpStatusCode.OK };
            }
            catch (SystemLevelException e)
            {
                return new OperationStatus { Status = ActionStatus.Failed, StatusCode = StatusOf(e.ErrorCode), Message = e.Message };
            }
        }

        private static HttpStatusCode StatusOf(string errorCode)
        {
            return errorCode == ErrorCodes.NotFound ? HttpStatusCode.NotFound
                : errorCode == ErrorCodes.AlreadyExist ? HttpStatusCode.Conflict
                : errorCode == ErrorCodes.InvalidAccess ? HttpStatusCode.Forbidden
                : errorCode == ErrorCodes.PreconditionFailed ? HttpStatusCode.PreconditionFailed
                : HttpStatusCode.BadRequest;
        }
    }
}
