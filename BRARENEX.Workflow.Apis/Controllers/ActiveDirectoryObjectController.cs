/*
 * Exposes Active Directory users, contacts and groups as HTTP endpoints under the
 * "active-directory" prefix, with every action first passing the class-level ValidateRights
 * filter. Each endpoint forwards its route, query or body values to the injected AD object
 * transaction and wraps the result in a 200 OK response. Creates and deletes also carry an Audit
 * attribute. The one non-action helper combines the servers and server-resources transactions to
 * attach a license count to a server role.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using BRARENEX.Workflow.Apis.Attributes.Filters;
using BRARENEX.Workflow.Apis.Models;
using BRARENEX.Workflow.Apis.Models.ActiveDirectory;
using BRARENEX.Workflow.Apis.Models.Licensing;
using BRARENEX.Workflow.Apis.Models.ServerRoles;
using BRARENEX.Workflow.Apis.Models.ServerRoles.LicenseInformation;
using BRARENEX.Workflow.Apis.Models.ServerResourcesReport;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;

namespace BRARENEX.Workflow.Apis.Controllers
{
    [RoutePrefix("active-directory")]
    [ValidateRights]
    public class ActiveDirectoryObjectController : BaseController
    {
        /// <summary>
        /// Carries every AD operation in this controller, so all endpoints depend on it.
        /// </summary>
        private readonly IActiveDirectoryObjectTransaction _adObjectTransaction;
        private readonly IExgMailboxTransaction _exgMailboxTransaction;
        private readonly IOrganizationTransaction _orgTransaction;
        private readonly IUserPermissionsTransaction _userPermissionsTransaction;
        private readonly IServersTransaction _serversTransaction;
        /// <summary>
        /// Only used by GetLicensingInformation, together with _serversTransaction, to read the
        /// role resources that hold license counts.
        /// </summary>
        private readonly IServerResourcesReportTransaction _serverResourceTransaction;

        public ActiveDirectoryObjectController(IServersTransaction serversTransaction, IServerResourcesReportTransaction serverResourceTransaction,
                                               IActiveDirectoryObjectTransaction activeDirectoryTransaction,
                                               IOrganizationTransaction organizationTransaction,
                                               IUserPermissionsTransaction userPermTransaction,
                                               IExgMailboxTransaction exgMailboxTransaction)
        {
            _adObjectTransaction = activeDirectoryTransaction;
            _orgTransaction = organizationTransaction;
            _userPermissionsTransaction = userPermTransaction;
            _exgMailboxTransaction = exgMailboxTransaction;
            _serversTransaction = serversTransaction;
            _serverResourceTransaction = serverResourceTransaction;
        }

        /// <summary>
        /// NonAction keeps this public method off the route table, so it can be called only from
        /// code and not over HTTP. It returns null when no valid license information exists for the
        /// role id. Otherwise it overwrites the DTO's license count with the sum of RoleCount over
        /// the role's licenses; for example, licenses with role counts 3 and 5 give a count of 8.
        /// </summary>
        [NonAction]
        public ServerRoleDto GetLicensingInformation(int serverRoleId)
        {
            var serverRoleDto = _serversTransaction.GetValidLicenseInformation(serverRoleId);
            // If server role Found, retrive License information and map back to server Object.
            if (serverRoleDto != null)
            {
                // ServerId is converted with Convert.ToInt32 before the lookup, and the role's own
                // Id selects the role's resources on that server.
                var roleVm = _serverResourceTransaction.GetServerRoleResources(Convert.ToInt32(serverRoleDto.ServerId), serverRoleDto.Id);
                serverRoleDto.LicenseInformationDto.LicenseCount = roleVm.Licenses.Sum(ls => ls.RoleCount);
            }

            return serverRoleDto;
        }

        /// <summary>
        /// The audit attribute gets the entity and action names, no id parameter, and the path
        /// input.SystemName for naming the created user.
        /// </summary>
        [Audit("ActiveDirectoryUser", "AddActiveDirectoryUser", "", "input.SystemName")]
        [Route("users")]
        [HttpPost]
        public HttpResponseMessage AddActiveDirectoryUser(ActiveDirectoryObjectDto input)
        {
            return Request.CreateResponse(HttpStatusCode.OK, _adObjectTransaction.AddActiveDirectoryUser(input));
        }

        /// <summary>
        /// The int:min(1) constraint means ids of zero or less, and any non-numeric segment, never
        /// match this route.
        /// </summary>
        [Route("users/{userId:int:min(1)}", Name = "GetActiveDirectoryObjectDetails")]
        [HttpGet]
        public HttpResponseMessage GetActiveDirectoryObjectDetails(int userId)
        {
            return Request.CreateResponse(HttpStatusCode.OK, _adObjectTransaction.GetOrganizationObjectById(userId));
        }

        /// <summary>
        /// Served as a GET on the general-profile path, this action changes the password first when
        /// a change-password DTO is bound. It then always returns the user's general properties, so
        /// the response holds the state after any change. With no DTO it is a plain read.
        /// </summary>
        [Route("users/{userId:int:min(1)}/general-profile", Name = "GetActiveDirectoryObjectGeneralProperties")]
        [HttpGet]
        public HttpResponseMessage ChangeActiveDirectoryPassword(int userId, ActiveDirectoryChangePasswordDto userProfileDto)
        {
            if (userProfileDto != null)
            {
                _adObjectTransaction.ChangeActiveDirectoryPassword(userId, userProfileDto);
            }
            return Request.CreateResponse(HttpStatusCode.OK,
                _adObjectTransaction.GetActiveDirectoryObjectGeneralProperties(userId, ActiveDirectoryObjectDto.User));
        }

        [Route("users/{userId:int:min(1)}/status", Name = "UpdateActiveDirectoryUserStatus")]
        [HttpPut]
        public HttpResponseMessage UpdateActiveDirectoryUserStatus(int userId, ActiveDirectoryObjectStatusDto statusDto)
        {
            // The status DTO goes to the transaction unchanged, and the transaction's result
            // becomes the response body.
            return Request.CreateResponse(HttpStatusCode.OK, _adObjectTransaction.UpdateActiveDirectoryUserStatus(userId, statusDto));
        }

        [ValidateModel]
        [Route("users")]
        [HttpGet]
        public HttpResponseMessage GetAllActiveDirectoryUsers([FromUri] ActiveDirectoryObjectSearchDto searchDto)
        {
            // Users are searched by text and organisation id from the query string. The caller
            // type is always passed as the name of the Customer API user type, never taken from
            // the request.
            var aduser = _adObjectTransaction.GetActiveDirectoriesBySearchCriteria(searchDto.SearchText, searchDto.OrgId, BRARENEX.Common.Models.API.ApiUserType.Customer.ToString());

            return Request.CreateResponse(HttpStatusCode.OK, aduser);
        }

        /// <summary>
        /// Here the audit records the userId route parameter instead of an input property, since a
        /// delete has no body.
        /// </summary>
        [Audit("ActiveDirectoryUser", "DeleteActiveDirectoryUser", "userId", "")]
        [Route("users/{userId:int:min(1)}")]
        [HttpDelete]
        public HttpResponseMessage DeleteActiveDirectoryUser(int userId)
        {
            // One shared delete method serves users and groups, and the object-type constant picks
            // which kind is removed.
            return Request.CreateResponse(HttpStatusCode.OK,
                _adObjectTransaction.DeleteActiveDirectoryObject(userId, ActiveDirectoryObjectDto.User));
        }

        /// <summary>
        /// A segment that isn't an integer of at least 1 can't match the id-based general-profile
        /// route, so it reaches this one. The object is then looked up by name, with subOu read
        /// from the query string.
        /// </summary>
        [Route("users/{userName}/general-profile", Name = "GetExistingActiveDirectoryObjectGeneralProperties")]
        [HttpGet]
        public HttpResponseMessage GetActiveDirectoryObjectGeneralProperties(string userName, string subOu)
        {
            return Request.CreateResponse(HttpStatusCode.OK,
                _adObjectTransaction.GetActiveDirectoryObjectGeneralProperties(userName, subOu));
        }

        /// <summary>
        /// Audits contact creation under the contact's display name instead of a system name.
        /// </summary>
        [HttpPost]
        [Audit("ActiveDirectoryContact", "AddActiveDirectoryContact", "", "input.DisplayName")]
        [Route("contacts")]
        public HttpResponseMessage AddActiveDirectoryContact(ActiveDirectoryObjectDto input)
        {
            return Request.CreateResponse(HttpStatusCode.OK, _adObjectTransaction.AddActiveDirectoryContact(input));

        }

        [Route("contacts")]
        [HttpGet]
        [ValidateModel]
        public HttpResponseMessage GetAllActiveDirectoryContacts([FromUri] ActiveDirectoryObjectSearchDto searchDto)
        {
            // Follows the same search pattern as users, with the caller type fixed to Customer.
            var contacts = _adObjectTransaction.GetActiveDirectoryContactsBySearchCriteria(searchDto.SearchText, searchDto.OrgId, BRARENEX.Common.Models.API.ApiUserType.Customer.ToString());

            return Request.CreateResponse(HttpStatusCode.OK, contacts);
        }

        [Route("contacts/{contactId:int:min(1)}", Name = "GetActiveDirectoryContactDetails")]
        [HttpGet]
        public HttpResponseMessage GetActiveDirectoryContactDetails(int contactId)
        {
            return Request.CreateResponse(HttpStatusCode.OK, _adObjectTransaction.GetContactObjectById(contactId));
        }

        /// <summary>
        /// Reuses the general-properties lookup used for users, with the Contact type constant
        /// selecting the object kind.
        /// </summary>
        [Route("contacts/{contactId:int:min(1)}/general-profile", Name = "GetActiveDirectoryContactGeneralProperties")]
        [HttpGet]
        public HttpResponseMessage GetActiveDirectoryContactGeneralProperties(int contactId)
        {
            return Request.CreateResponse(HttpStatusCode.OK,
                _adObjectTransaction.GetActiveDirectoryObjectGeneralProperties(contactId, ActiveDirectoryObjectDto.Contact));
        }

        [Route("groups")]
        [HttpPost]
        [Audit("ActiveDirectoryGroup", "AddActiveDirectoryGroup", "", "input.DisplayName")]
        public HttpResponseMessage AddActiveDirectoryGroup(ActiveDirectoryObjectDto input)
        {
            return Request.CreateResponse(HttpStatusCode.OK, _adObjectTransaction.AddActiveDirectoryGroup(input));
        }

        [Route("groups")]
        [ValidateModel]
        [HttpGet]
        public HttpResponseMessage GetAllActiveDirectoryGroups([FromUri] ActiveDirectoryObjectSearchDto searchDto)
        {
            // Follows the same search pattern as users and contacts, with the caller type fixed to
            // Customer.
            var adGroup = _adObjectTransaction.GetActiveDirectoriesGroupBySearchCriteria(searchDto.SearchText, searchDto.OrgId, BRARENEX.Common.Models.API.ApiUserType.Customer.ToString());

            return Request.CreateResponse(HttpStatusCode.OK, adGroup);
        }

        [Route("groups/{groupId:int:min(1)}", Name = "GetActiveDirectoryGroupDetails")]
        [HttpGet]
        public HttpResponseMessage GetActiveDirectoryGroupDetails(int groupId)
        {
            return Request.CreateResponse(HttpStatusCode.OK, _adObjectTransaction.GetGroupObjectById(groupId));
        }

        /// <summary>
        /// The audit records the groupId route parameter. The delete itself goes through the same
        /// transaction method as user deletion, with the Group type constant.
        /// </summary>
        [HttpDelete]
        [Audit("ActiveDirectoryGroup", "DeleteActiveDirectoryGroup", "groupId", "")]
        [Route("groups/{groupId:int:min(1)}")]
        public HttpResponseMessage DeleteActiveDirectoryGroup(int groupId)
        {
            return Request.CreateResponse(HttpStatusCode.OK,
                _adObjectTransaction.DeleteActiveDirectoryObject(groupId, ActiveDirectoryObjectDto.Group));
        }

    }
}
