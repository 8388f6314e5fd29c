using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using BRARENEX.Common.Logging;
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Helper;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.HttpRequestExtensions;
using BRARENEX.Workflow.Apis.Models.Authentication;
using BRARENEX.Workflow.Apis.Models.Office365;
using BRARENEX.Workflow.Apis.Models.Organization;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Transactions.Implementations;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;
using BRARENEX.Workflow.Apis.Utilities;
using Newtonsoft.Json;

namespace BRARENEX.Workflow.Apis.Controllers
{
    /// <summary>
    /// The base of the panel's controllers: the caller that ValidateRights authenticated.
    /// </summary>
    public abstract partial class BaseController : ApiController
    {
        protected BaseController()
        {
        }

        /// <summary>
        /// For a controller that keeps the customer settings itself; the base reads none.
        /// </summary>
        protected BaseController(ICustomerSettingTransaction customerSettingTransaction)
        {
        }

        /// <summary>
        /// The authenticated caller; null on actions that skip ValidateRights.
        /// </summary>
        protected AuthenticatedUser CurrentPrincipal
        {
            get
            {
                object user;
                return Request.Properties.TryGetValue(AuthenticatedUser.PropertyKey, out user) ? (AuthenticatedUser)user : null;
            }
        }

        protected AuthenticatedUser ApiUserInformation
        {
            get { return CurrentPrincipal; }
        }

        protected int ApiUserId
        {
            get { return CurrentPrincipal.UserId; }
        }

        protected int GetTokenUserId()
        {
            return ApiUserId;
        }

        /// <summary>
        /// The caller and its request's data.
        /// </summary>
        protected AuthenticatedUser ExecutionContext
        {
            get { return CurrentPrincipal; }
        }

        /// <summary>
        /// The action's result through build; an error other than an HttpResponseException is the
        /// error response it (or the first error of its tasks) stands for.
        /// </summary>
        protected HttpResponseMessage TryCatch(Func<object, HttpResponseMessage> build, Func<object> action)
        {
            try
            {
                return build(action());
            }
            catch (Exception e) when (!(e is HttpResponseException))
            {
                var aggregate = e as AggregateException;
                return Request.CreateExceptionResponse(aggregate == null ? e : aggregate.Flatten().InnerExceptions[0]);
            }
        }

        protected HttpResponseMessage BuildApiResponse(object result)
        {
            return Request.CreateResponse(System.Net.HttpStatusCode.OK, result);
        }

        /// <summary>
        /// Who asks and from which client.
        /// </summary>
        protected AuthenticatedUser GetRequestInfo()
        {
            return CurrentPrincipal;
        }

        /// <summary>
        /// The records a list skips, and how many it gives (below 1: all): query offset and limit.
        /// </summary>
        protected int Offset
        {
            get { return Query("offset"); }
        }

        protected int Limit
        {
            get { return Query("limit"); }
        }

        private int Query(string name)
        {
            int value;
            return int.TryParse(Request.GetQueryNameValuePairs().FirstOrDefault(p => p.Key == name).Value, out value) ? value : 0;
        }

        /// <summary>
        /// The list's offset, limit and total go out as cursor-* headers of the response.
        /// </summary>
        protected void SetPagingHeaders<T>(PaginationDataModel<T> model)
        {
            Request.Properties[typeof(PagingDto).Name] = new[] { model.offset, model.limit, model.totalCount };
        }

        public override async Task<HttpResponseMessage> ExecuteAsync(HttpControllerContext controllerContext, CancellationToken cancellationToken)
        {
            var response = await base.ExecuteAsync(controllerContext, cancellationToken);
            object paging;
            if (controllerContext.Request.Properties.TryGetValue(typeof(PagingDto).Name, out paging))
            {
                var values = (int[])paging;
                response.Headers.Add("cursor-offset", values[0].ToString());
                response.Headers.Add("cursor-limit", values[1].ToString());
                response.Headers.Add("cursor-totalcount", values[2].ToString());
            }
            return response;
        }

        /// <summary>
        /// The caller must reach the organization (VerifyUserAccess); the panel holds no finer rights.
        /// </summary>
        protected void CheckPermission(int organizationId, SecurableItem item, Permission permission)
        {
            var user = VerifyUserAccess();
            VerifyOperationAccess(user);
            var organization = DataStore.Find<OrganizationDto>(organizationId);
            if (organization == null || !Organizations.InScope(organization, user.ConditionalApiUserId))
            {
                throw new SystemLevelException("No " + permission + " right on " + item + " of organization " + organizationId + ".", ErrorCodes.InvalidAccess);
            }
        }

        protected AuthenticatedUser Identity
        {
            get { return CurrentPrincipal; }
        }

        /// <summary>
        /// The caller's own customer account, which owns the organizations it made.
        /// </summary>
        protected int OrganizationId
        {
            get { return CurrentPrincipal.CustomerId; }
        }

        /// <summary>
        /// The user whose own resources of the artifact bound what the caller hands out to userId:
        /// 0 (none) for an administrator, else the caller.
        /// </summary>
        protected int GetDelegationRecord(int userId, ArtifactEnum artifact)
        {
            return CurrentPrincipal.ConditionalApiUserId ?? 0;
        }

        protected HttpResponseMessage GetExceptionResponse(Exception exp)
        {
            return Request.CreateExceptionResponse(exp);
        }

        protected HttpResponseMessage ModelResult(object model)
        {
            return Request.CreateSuccessResponse(model);
        }

        protected HttpResponseMessage Unauthorized(string message, int code)
        {
            return Request.CreateUnAuthResponse(new StatusDto { ErrorCode = code.ToString(), Message = message });
        }

        protected HttpResponseMessage Error(string message, int code)
        {
            return Request.CreateBadRequestResponse(message, code.ToString());
        }

        /// <summary>
        /// The caller with its own organization: the first organization of its customer.
        /// </summary>
        protected AuthenticatedUser VerifyUserAccess()
        {
            var user = CurrentPrincipal;
            var organization = DataStore.Where<OrganizationDto>(o => o.CustomerId == user.CustomerId).OrderBy(o => o.Id).FirstOrDefault();
            user.OrganizationId = organization == null ? 0 : organization.Id;
            return user;
        }

        /// <summary>
        /// A caller who is no administrator works within its organization; without one it has no access.
        /// </summary>
        protected void VerifyOperationAccess(AuthenticatedUser user)
        {
            if (!user.IsAdmin && user.OrganizationId == 0)
            {
                throw new SystemLevelException("The caller has no organization.", ErrorCodes.InvalidAccess);
            }
        }

        /// <summary>
        /// Logs the start of the request's operation; its success is logged on the same entry.
        /// </summary>
        protected Guid LogOperationStart(int? apiUserId)
        {
            var log = DataStore.Insert(new OperationLogDto { OperationGuid = Guid.NewGuid(), ApiUserId = apiUserId, Started = DateTime.UtcNow });
            Request.Properties[typeof(OperationLogDto).Name] = log;
            return log.OperationGuid;
        }

        protected void LogOperationSuccess(LogActionTypeEnum actionType, LogTypeEnum logType, int recordId, object details = null)
        {
            var log = (OperationLogDto)Request.Properties[typeof(OperationLogDto).Name];
            log.ActionType = actionType;
            log.LogType = logType;
            log.RecordId = recordId;
            log.Details = details == null ? null : JsonConvert.SerializeObject(details);
            log.Succeeded = DateTime.UtcNow;
            DataStore.Update(log);
        }
    }
}
