/*
 * Keeps one log-rotation setting per caller at the log-rotation route. All four actions share the
 * empty route, so only the HTTP verb picks add, read, update or delete. No action takes an id.
 * Each one passes ApiUserId from the base controller to the log rotation transaction and returns
 * that transaction's result with status 200.
 */
namespace BRARENEX.Workflow.Apis.Controllers
{
    using Attributes.Filters;
    using Models.LogRotation;
    using System.Net;
    using System.Net.Http;
    using System.Web.Http;
    using Transactions.Interfaces;
    [RoutePrefix("log-rotation")]
    [ValidateRights]
    public class LogRotationsController : BaseController
    {
        private readonly IUserPermissionsTransaction userPermTransaction;
        private readonly ILogRotationTransaction logRotationTransaction;
        private readonly IUserTransaction _userTransaction;

        public LogRotationsController(ILogRotationTransaction logRotationTransaction, IUserPermissionsTransaction userPermTransaction, IUserTransaction userTransaction)
        {
            this.logRotationTransaction = logRotationTransaction;
            this.userPermTransaction = userPermTransaction;
            _userTransaction = userTransaction;
        }

        [HttpPost]
        [Route("")]
        [Audit("LogRotations", "AddLogRotation", "", "")]
        [ValidateModel]
        public HttpResponseMessage AddLogRotation(LogRotationDto input)
        {
            var logRotation = logRotationTransaction.AddLogRotation(input, ApiUserId);
            return Request.CreateResponse(HttpStatusCode.OK, logRotation);
        }

        [HttpGet]
        [Route("")]
        [Audit("LogRotation", "GetLogRotationDetail", "ownerId", "")]
      
        public HttpResponseMessage GetLogRotationDetail()
        {
            // There is no route or query input here, so the caller's user id is the only key and
            // decides which rotation comes back.
            var log = logRotationTransaction.GetLogRotationDetail(ApiUserId);
            return Request.CreateResponse(HttpStatusCode.OK, log);
        }

        [HttpPut]
        [Route("")]
        [ValidateModel]
        [Audit("LogRotation", "UpdateLogRotation", "", "")]
        public HttpResponseMessage UpdateLogRotation(LogRotationDto input)
        {
            var result = logRotationTransaction.UpdateLogRotation(input, ApiUserId);
            return Request.CreateResponse(HttpStatusCode.OK, result);
        }

        [HttpDelete]
        [Route("")]
        [Audit("LogRotation", "DeleteLogRotation", "", "")]      
        public HttpResponseMessage DeleteLogRotation()
        {
            // DELETE carries no id either. The transaction's result is returned as the body with
            // 200 whatever its value, so callers must read the body to tell what happened.
            var result = logRotationTransaction.DeleteLogRotation(ApiUserId);
            return Request.CreateResponse(HttpStatusCode.OK, result);
        }
    }
}
