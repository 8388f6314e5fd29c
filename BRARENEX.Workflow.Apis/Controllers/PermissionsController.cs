/*
 * Checks a set of permission names for the current API user and returns the transaction's result
 * with 200 OK. The names can arrive as a comma-separated path segment or as a list in a request
 * body. Both actions pass the names and ApiUserId to the same CheckPermissions call. This class
 * carries no ValidateRights attribute of its own.
 */
using System.Net;
using System.Net.Http;
using System.Web.Http;
using BRARENEX.Workflow.Apis.Models.PermissionCategory;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;

namespace BRARENEX.Workflow.Apis.Controllers
{
    [RoutePrefix("permissions")]
    public class PermissionsController : BaseController
    {
        private readonly IUserPermissionsTransaction _userPermTransaction;

        /// <summary>
        /// PermissionsController
        /// </summary>
        /// <param name="userPermTransaction"></param>
        public PermissionsController(IUserPermissionsTransaction userPermTransaction)
        {
            _userPermTransaction = userPermTransaction;
        }



        [Route("{permissions}")]
        [HttpGet]
        public HttpResponseMessage CheckPermissions(string permissions)
        {
            // Split(',') keeps spaces and empty entries. For example, "a,b" becomes ["a","b"], "a,
            // b" passes " b", and "a,,b" passes an empty middle name.
            return Request.CreateResponse(HttpStatusCode.OK,
                _userPermTransaction.CheckPermissions(permissions.Split(','), ApiUserId));
        }


        /// <summary>
        /// CheckPermissionsInBulk
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [Route("bulk")]
        [HttpPut]
        public HttpResponseMessage CheckPermissionsInBulk(PermissionsInBulkDto input)
        {
            // The names come from the body's Permissions property instead of the URL, and the same
            // CheckPermissions call and 200 response are used.
            return Request.CreateResponse(HttpStatusCode.OK,
                _userPermTransaction.CheckPermissions(input.Permissions, ApiUserId));
        }

    }
}
