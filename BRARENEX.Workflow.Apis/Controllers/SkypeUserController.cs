/*
 * Exposes HTTP endpoints under skype/users for creating, listing, reading, updating and deleting
 * Skype users, their settings, delegates and team members. Most actions put one Skype user
 * transaction call in a lambda and pass it to a base-class ProcessGetRequest, ProcessPostRequest,
 * ProcessPutRequest or ProcessDeleteRequest helper, together with the result of the matching
 * SkypeUserValidator check; the lambda turns the transaction's status into an HTTP response.
 * AddSkypeUser first rejects a SIP address that already exists and fills in a missing dial plan
 * and hosting provider from the organization's primary entries. Bulk creation has a separate
 * capacity check that combines a configured limit, pool capacity and servers that have no users
 * yet; the bulk add then runs its own validation and calls the transaction directly. The only
 * shared state is the set of readonly transaction services injected through the constructor.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using BRARENEX.Common.Constants;
using BRARENEX.Workflow.Apis.Constants;
using BRARENEX.Workflow.Apis.Attributes.Filters;
using BRARENEX.Workflow.Apis.Models.Skype;
using BRARENEX.Workflow.Apis.Models.ServerResourcesReport;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;
using BRARENEX.Workflow.Apis.Common;
using BRARENEX.Common.ActionResultTransformer;
using BRARENEX.Common.Helpers;
using CookComputing.XmlRpc;
using BRARENEX.Common.HelpersExtensions;

namespace BRARENEX.Workflow.Apis.Controllers
{
    /// <summary>
    /// With the prefix, routes resolve to paths such as skype/users/5/forwarding. The int:min(1)
    /// route constraints below mean that an id of 0 or a negative id matches no route, so such a
    /// request never reaches the action or its validator.
    /// </summary>
    [RoutePrefix("skype/users")]
    [ValidateRights]
    public class SkypeUserController : BaseController
    {
        #region Fields

        private readonly IUserPermissionsTransaction _userPermissionsTransaction;
        private readonly ISkypeSipDomainTransaction _skypeSipDomainTransaction;
        private readonly IOrganizationTransaction _organizationTransaction;
        /// <summary>
        /// Every action below uses this transaction except CheckBulkSkypeUsersFeasibility, which
        /// reads from the server and SIP domain transactions instead.
        /// </summary>
        private readonly ISkypeUserTransaction _skypeUserTransaction;
        /// <summary>
        /// Only the bulk feasibility check uses this transaction. It reports which of the requested
        /// servers have no Skype users yet, along with their available user counts.
        /// </summary>
        private readonly ISkypeServerTransaction _skypeServerTransaction;
        /// <summary>
        /// AddSkypeUser uses this transaction to list the organization's dial plans and registrar
        /// pools when the request leaves those choices at 0.
        /// </summary>
        private readonly IServersTransaction _serverTransaction;
        private readonly IServerResourcesReportTransaction _serverResourceTransaction;
        private readonly ILineUriTransaction _lineUriTransactions;
        private readonly ISkypePolicyProfileTransaction _skypePolicyProfileTransaction;
        private readonly ISkypePolicyProfiles2UserTransaction _policyProfiles2UserTransaction;
        #endregion

        #region Constructor

        /// <summary>
        /// Dealing with the api requests regarding the user skype module
        /// </summary>
        /// <param name="skypeSipDomainTransaction">used for accessing skype domain records</param>
        /// <param name="serversTransaction">used for accessing skype domain related records</param>
        public SkypeUserController(ISkypeSipDomainTransaction skypeSipDomainTransaction, IServersTransaction serversTransaction, IServerResourcesReportTransaction serverResourceTransaction,
                                IUserPermissionsTransaction userPermTransaction, IOrganizationTransaction orgTransaction, ISkypeUserTransaction skypeUserTransaction, ISkypeServerTransaction skypeServerTransaction,
                                ILineUriTransaction lineUriTransaction, ISkypePolicyProfileTransaction skypePolicyProfileTransaction, ISkypePolicyProfiles2UserTransaction policyProfiles2UserTransaction)
        {
            // Every injected dependency is stored, whether or not one of the actions shown here
            // uses it.
            _skypeSipDomainTransaction = skypeSipDomainTransaction;
            _serverTransaction = serversTransaction;
            _serverResourceTransaction = serverResourceTransaction;
            _userPermissionsTransaction = userPermTransaction;
            _organizationTransaction = orgTransaction;
            _skypeUserTransaction = skypeUserTransaction;
            _skypeServerTransaction = skypeServerTransaction;
            _lineUriTransactions = lineUriTransaction;
            _skypePolicyProfileTransaction = skypePolicyProfileTransaction;
            _policyProfiles2UserTransaction = policyProfiles2UserTransaction;
        }

        #endregion

        #region SKYPE

        #region USER

        [HttpPost]
        [Route("")]
        [ValidateModel]
        [Audit("SkypeUser", "AddSkypeUser", "", "")]
        public HttpResponseMessage AddSkypeUser(SkypeUserDto input)
        {
            // The caller's principal is read here, on the request, before the lambda is built. The
            // lambda then uses the captured value instead of reading HttpContext itself.
            var user = HttpContext.Current.User;
            // The duplicate check runs before the defaults are filled in, so a clashing SIP
            // address stops the request before any dial plan or pool lookup takes place.
            var sipExists = _skypeUserTransaction.UserSpecifiedSipExists(input.OrganizationId, input.SipAddress);
            if (sipExists)
            {
                ModelState.AddModelError("SipAddress", CommonConstants.SipError);
                // Adding the error always makes ModelState invalid, so a duplicate SIP address
                // always returns 400 with the collected validation errors.
                if (!ModelState.IsValid)
                {
                    return Request.CreateResponse(HttpStatusCode.BadRequest, ModelState.GetValidationErrors());
                }
            }

            // A DialPlanId of 0 means none was chosen. If the organization has no dial plan
            // flagged as primary, the value stays 0 and goes to the validator and transaction
            // unchanged.
            if (input.DialPlanId == 0)
            {
                // if no dial plan has been specified, then check if a primary dial plan exists
                var dialPlans = _serverTransaction.ListDialPlansByOrgId(input.OrganizationId);
                var primaryDialPlan = dialPlans.ListDialPlans.FirstOrDefault(x => x.IsPrimaryPool == true);
                if (primaryDialPlan != null)
                {
                    input.DialPlanId = primaryDialPlan.DialPlanId;
                }
            }

            // A HostingProviderId of 0 means none was chosen. The fallback only applies when the
            // organization has a primary registrar pool. With no primary pool, the value stays 0.
            if (input.HostingProviderId == 0)
            {
                // if no hosting provider has been selected, then check if a primary hosting provider is default
                var pools = _serverTransaction.ListRegistrarPoolsByOrgId(input.OrganizationId);
                var primaryPool = pools.ListRegistrarPools.FirstOrDefault(x => x.IsPrimaryPool);
                if (primaryPool != null)
                {

                    // Example: pools A (primary, unverified, provider 3) and B (verified, provider
                    // 7) give provider 7. If A were verified, the result would be 3. If no pool is
                    // verified, the value stays 0.
                    if (primaryPool.IsVerified)
                    {
                        input.HostingProviderId = primaryPool.HostingProviderId;
                    }
                    else
                    {
                        // find any other hosting provider
                        var firstPool = pools.ListRegistrarPools.FirstOrDefault(x => x.IsVerified);
                        if (firstPool != null)
                        {
                            input.HostingProviderId = firstPool.HostingProviderId;
                        }
                    }
                }
            }


            // The validator runs on the input after the defaults above are applied, so it sees the
            // filled-in dial plan and hosting provider.
            return ProcessPostRequest(() =>
            {
                var result = _skypeUserTransaction.AddSkypeUser(input, user);
                switch (result.Status)
                {
                    case AddUpdateActionStatus.Success:
                        return Request.CreateResponse(HttpStatusCode.OK, new { id = result.Id });
                    case AddUpdateActionStatus.Error:
                        return Request.CreateErrorResponse(HttpStatusCode.OK, result.Exception.Message);
                    // A warning returns 202 with the whole result object, not just the id, so the
                    // client receives the warning details.
                    case AddUpdateActionStatus.Warning:
                        return Request.CreateResponse(HttpStatusCode.Accepted, result);
                    // Any other status is answered like Success, with the new id.
                    default:
                        return Request.CreateResponse(HttpStatusCode.OK, new { id = result.Id });
                }
            }, SkypeUserValidator.Instance.ValidateAddUser(input));
        }

        [HttpGet]
        [ValidateModel]
        [Route("")]
        public HttpResponseMessage ListSkypeUsers([FromUri] SkypeUserSearchDto searchDetails)
        {
            // The search criteria are bound from the query string because of FromUri.
            return ProcessGetRequest(() =>
            {
                var result = _skypeUserTransaction.ListSkypeUsers(searchDetails);
                return Request.CreateResponse(HttpStatusCode.OK, result);
            }, SkypeUserValidator.Instance.SkypeUserList(searchDetails));
        }

        [HttpGet]
        [Route("{skypeUserId:int:min(1)}", Name = "GetSkypeUserDetails")]
        public HttpResponseMessage GetSkypeUserDetails(int skypeUserId)
        {
            return ProcessGetRequest(() =>
            {
                var result = _skypeUserTransaction.GetSkypeUserDetails(skypeUserId);
                return Request.CreateResponse(HttpStatusCode.OK, result);
            }, SkypeUserValidator.Instance.GetSkypeUserDetails(skypeUserId));
        }

        [HttpDelete]
        [Route("{skypeUserId:int:min(1)}")]
        [Audit("SkypeUser", "DeleteSkypeUser", "skypeUserId", "")]
        public HttpResponseMessage DeleteSkypeUser(int skypeUserId)
        {
            return ProcessDeleteRequest(() =>
            {
                var status = _skypeUserTransaction.DeleteSkypeUser(skypeUserId);
                // The provisioning count is queried after the delete attempt. It only changes the
                // error text, and that text is used only when the delete did not return
                // Successfull. A successful delete returns a plain 200 whatever the count is.
                var userProvIsued = this._skypeUserTransaction.UserHasProvisioningIssued(skypeUserId);
                var errMessage = status.Message;
                if (userProvIsued > 0)
                {
                    // The {msg} placeholder in the standard error text is replaced with the
                    // explanation that the user is being processed, which replaces the
                    // transaction's own message.
                    errMessage = CommonConstants.StandardErrorText.Replace("{msg}", "The user that you are trying to delete is currently being processed by our engineers.");
                }
                // Failures are returned with the status code that the transaction reports.
                return (status.Status == ActionStatus.Successfull) ?
                                                Request.CreateResponse(HttpStatusCode.OK) :
                                                Request.CreateErrorResponse(status.StatusCode, errMessage);
            }, SkypeUserValidator.Instance.DeleteSkypeUser(skypeUserId));
        }

        [HttpPut]
        [Route("{userId:int:min(1)}/change-password", Name = "ChangeSkypeUserPassword")]
        [Audit("SkypeUser", "ChangeSkypeUserPassword", "", "")]
        public HttpResponseMessage ChangeSkypeUserPassword(int userId, SkypeUserChangePasswordDto passwordDto)
        {
            // This follows the pattern shared by the PUT actions: a Success flag gives an empty
            // 200, otherwise an error response carries the transaction's status code and message.
            return ProcessPutRequest(() =>
            {
                var status = _skypeUserTransaction.ChangeSkypeUserPassword(userId, passwordDto);
                return (status.Success) ? Request.CreateResponse(HttpStatusCode.OK) :
                                            Request.CreateErrorResponse(status.StatusCode, status.Message);
            }, SkypeUserValidator.Instance.ChangeSkypeUserPassword(userId, passwordDto));
        }

        [HttpPut]
        [Route("{userId:int:min(1)}/general-profile", Name = "UpdateSkypeUserProperties")]
        [Audit("SkypeUser", "UpdateSkypeUserProperties", "", "")]
        public HttpResponseMessage UpdateSkypeUserProperties(int userId, SkypeUserGeneralProfileDto userProfileDto)
        {
            // The principal is captured outside the lambda, as in AddSkypeUser, because this
            // update needs the caller passed to the transaction.
            var user = HttpContext.Current.User;
            return ProcessPutRequest(() =>
            {
                var status = _skypeUserTransaction.UpdateSkypeUserGeneralSettings(userId, userProfileDto, user);
                return (status.Success) ? Request.CreateResponse(HttpStatusCode.OK) :
                                            Request.CreateErrorResponse(status.StatusCode, status.Message);
            }, SkypeUserValidator.Instance.UpdateSkypeUserProperties(userId, userProfileDto));
        }

        [HttpGet]
        [Route("{userId:int:min(1)}/general-profile", Name = "GetSkypeUserProperties")]
        public HttpResponseMessage GetSkypeUserProperties(int userId)
        {
            return ProcessGetRequest(() =>
            {
                var result = _skypeUserTransaction.GetSkypeUserGeneralSettings(userId);
                return Request.CreateResponse(HttpStatusCode.OK, result);
            }, SkypeUserValidator.Instance.SkypeUserGeneralSettingList(userId));
        }

        [HttpGet]
        [Route("{userId:int:min(1)}/advanced-properties", Name = "GetSkypeUserAdvancedSettings")]
        public HttpResponseMessage GetSkypeUserAdvancedSettings(int userId)
        {
            return ProcessGetRequest(() =>
            {
                var result = _skypeUserTransaction.GetSkypeUserAdvancedSettings(userId);
                return Request.CreateResponse(HttpStatusCode.OK, result);
            }, SkypeUserValidator.Instance.SkypeUserAdvancedSettingList(userId));
        }

        [HttpPut]
        [Route("{userId:int:min(1)}/telephony-settings", Name = "UpdateSkypeUserTelephonySettings")]
        [Audit("SkypeUser", "UpdateSkypeUserTelephonySettings", "", "")]
        public HttpResponseMessage UpdateSkypeUserTelephonySettings(int userId, SkypeUserTelephonySettingsDto userTelephonySettingsDto)
        {
            return ProcessPutRequest(() =>
            {
                var status = _skypeUserTransaction.UpdateSkypeUserTelephonySettings(userId, userTelephonySettingsDto);
                return (status.Success) ? Request.CreateResponse(HttpStatusCode.OK) :
                                            Request.CreateErrorResponse(status.StatusCode, status.Message);
            }, SkypeUserValidator.Instance.UpdateSkypeUserTelephonySettings(userId, userTelephonySettingsDto));
        }

        [HttpPut]
        [Route("{userId:int:min(1)}/advanced-properties", Name = "UpdateSkypeUserAdvancedProperties")]
        [Audit("SkypeUser", "UpdateSkypeUserAdvancedProperties", "", "")]
        public HttpResponseMessage UpdateSkypeUserAdvancedProperties(int userId, SkypeUserAdvancedPropertiesDto userPropDto)
        {
            return ProcessPutRequest(() =>
            {
                var status = _skypeUserTransaction.UpdateSkypeUserAdvancedSettings(userId, userPropDto);
                return (status.Success) ? Request.CreateResponse(HttpStatusCode.OK) :
                                            Request.CreateErrorResponse(status.StatusCode, status.Message);
            }, SkypeUserValidator.Instance.UpdateSkypeUserAdvancedSettings(userId, userPropDto));
        }

        [HttpPut]
        [Route("{userId:int:min(1)}/status", Name = "UpdateSkypeUserStatus")]
        [Audit("SkypeUser", "UpdateSkypeUserStatus", "", "")]
        public HttpResponseMessage UpdateSkypeUserStatus(int userId, SkypeUserStatusDto userStatusDto)
        {
            return ProcessPutRequest(() =>
            {
                // The transaction method updates the provisioning status, which is what this
                // status route changes.
                var status = _skypeUserTransaction.UpdateSkypeUserProvStatus(userId, userStatusDto);
                return (status.Success) ? Request.CreateResponse(HttpStatusCode.OK) :
                            Request.CreateErrorResponse(status.StatusCode, status.Message);
            }, SkypeUserValidator.Instance.UpdateSkypeUserStatus(userId, userStatusDto));
        }

        [HttpPut]
        [Route("{userId:int:min(1)}/forwarding", Name = "UpdateSkypeUserForwardingSettings")]
        [Audit("SkypeUser", "UpdateSkypeUserForwardingSettings", "", "")]
        public HttpResponseMessage UpdateSkypeUserForwardingSettings(int userId, SkypeUserForwardingSettingsDto userForwardingDto)
        {
            return ProcessPutRequest(() =>
            {
                var status = _skypeUserTransaction.UpdateSkypeUserForwardingSettings(userId, userForwardingDto);
                return (status.Success) ? Request.CreateResponse(HttpStatusCode.OK) :
                                            Request.CreateErrorResponse(status.StatusCode, status.Message);
            }, SkypeUserValidator.Instance.UpdateSkypeUserForwardingSettings(userId, userForwardingDto));
        }

        [HttpGet]
        [Route("{userId:int:min(1)}/forwarding", Name = "GetSkypeUserForwardingSettings")]
        public HttpResponseMessage GetSkypeUserForwardingSettings(int userId)
        {
            return ProcessGetRequest(() =>
            {
                var result = _skypeUserTransaction.GetSkypeUserForwardingSettings(userId);
                return Request.CreateResponse(HttpStatusCode.OK, result);
            }, SkypeUserValidator.Instance.SkypeUserForwardingSettingsList(userId));
        }

        /// <summary>
        /// This action has no Audit attribute and no validator call, so only ValidateModel and the
        /// class-level rights check apply before the logic below.
        /// </summary>
        [HttpPut]
        [Route("bulk/feasibility")]
        [ValidateModel]
        public HttpResponseMessage CheckBulkSkypeUsersFeasibility(SkypeBulkUsersFeasibilityDto input)
        {
            //confirm server servers have skype users provisioned already
            var serversWithNoSkypeUsers = _skypeServerTransaction.GetListOfServersWhichHaveNoUsers(input.Servers);
            // The sum counts the capacity of servers that have no users yet. It is added to the
            // total only if at least one such server exists.
            var usersForNewServers = serversWithNoSkypeUsers.Sum(x => x.AvailableUsersCount);

            //confirm the maximum bulk addition
            var maxUsersAllowedToAdd = ApplicationSettings.SkypeMaximumUsersAllowedToAddInBulk;

            // A request above the configured bulk limit is refused before the pool is queried. The
            // answer is still HTTP 200, with success false and availableUsers 0, so the client
            // reads the result from the body.
            if (input.NumberOfUsers > maxUsersAllowedToAdd)
            {
                return Request.CreateResponse(HttpStatusCode.OK, new
                {
                    success = false,
                    message = String.Format(CommonConstants.SkypeBulkAdditionLimitExceedErrorMessage, maxUsersAllowedToAdd),
                    availableUsers = 0
                });
            }
            //get the available number of users
            var availableUsersCount = _skypeSipDomainTransaction.CheckBulkSkypeUsersServerLimitation(input.PoolId);

            //to add users on new servers
            if (serversWithNoSkypeUsers != null)
            {
                // Example: the pool reports 40 free slots and two empty servers offer 10 and 15,
                // so availableUsersCount becomes 65. A request for 60 users then returns success
                // true, and a request for 70 returns success false.
                if (serversWithNoSkypeUsers.Count > 0)
                {
                    availableUsersCount += usersForNewServers;
                }
            }

            // The message is formatted with the available count whether success is true or false,
            // so the client can show how many users would fit.
            return Request.CreateResponse(HttpStatusCode.OK, new
            {
                success = (input.NumberOfUsers <= availableUsersCount),
                message = String.Format(CommonConstants.SkypeBulkAdditionErrorMessage, availableUsersCount),
                availableUsers = availableUsersCount
            });
        }

        [HttpPost]
        [Route("bulk")]
        [ValidateModel]
        [Audit("SkypeUser", "AddBulkSkypeUsers", "", "")]
        public HttpResponseMessage AddBulkSkypeUsers(SkypeBulkUsersListDto input)
        {
            // Bulk add validates inline instead of using ProcessPostRequest. An invalid request
            // returns 400 with the validator's result as the error body.
            var validate = SkypeUserValidator.Instance.ValidateBulkAddUser(input);
            if (!validate.IsValid())
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, validate);
            }

            var user = HttpContext.Current.User;

            // The caller is passed so the transaction receives the identity of whoever made the
            // request.
            var result = _skypeUserTransaction.AddBulkSkypeUsers(input, user);
            // Only an Error status returns 400, with the exception's message. Success and Warning
            // both return 200 with the full result, so any per-user warnings reach the client.
            if (result.Status == AddUpdateActionStatus.Error)
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, result.Exception.Message);
            }

            return Request.CreateResponse(HttpStatusCode.OK, result);
        }

        [HttpPut]
        [Route("{userId:int:min(1)}/policy-settings", Name = "UpdateSkypeUserPolicySettings")]
        [Audit("SkypeUser", "UpdateSkypeUserPolicySettings", "", "")]
        public HttpResponseMessage UpdateSkypeUserPolicySettings(int userId, SkypeUserPolicySettingsDto userPolicySettingsDto)
        {
            return ProcessPutRequest(() =>
            {
                var status = _skypeUserTransaction.UpdateSkypeUserPolicySettings(userId, userPolicySettingsDto);
                return (status.Success) ? Request.CreateResponse(HttpStatusCode.OK) :
                                           Request.CreateErrorResponse(status.StatusCode, status.Message);
            }, SkypeUserValidator.Instance.UpdateSkypeUserPolicySettings(userId, userPolicySettingsDto));
        }

        [HttpGet]
        [Route("{skypeUserId:int:min(1)}/pin-policy", Name = "GetSkypeUserPinPolicySettings")]
        public HttpResponseMessage GetSkypeUserPinPolicySettings(int skypeUserId)
        {
            return ProcessGetRequest(() =>
            {
                var result = _skypeUserTransaction.GetSkypeUserPinPolicySettings(skypeUserId);
                return Request.CreateResponse(HttpStatusCode.OK, result);
            }, SkypeUserValidator.Instance.SkypeUserPinPolicySettings(skypeUserId));
        }

        /// <summary>
        /// This route has no user id; the target is carried in the DTO, while the matching GET
        /// takes the id from the path.
        /// </summary>
        [HttpPut]
        [Route("pin-policy", Name = "UpdateSkypeUserPinPolicySettings")]
        [Audit("SkypeUser", "UpdateSkypeUserPinPolicySettings", "", "")]
        public HttpResponseMessage UpdateSkypeUserPinPolicySettings(SkypeUserPinPolicySettingsDto dto)
        {
            return ProcessPutRequest(() =>
            {
                var status = _skypeUserTransaction.UpdateSkypeUserPinPolicySettings(dto);
                return (status.Success) ? Request.CreateResponse(HttpStatusCode.OK) :
                                            Request.CreateErrorResponse(status.StatusCode, status.Message);
            }, SkypeUserValidator.Instance.UpdateSkypeUserPinPolicySettings(dto));
        }

        /// <summary>
        /// Delegate changes use a fixed route, with both parties identified in the DTO body.
        /// Success is checked against ActionStatus.Successfull and not a Success flag.
        /// </summary>
        [HttpPost]
        [Route("delegate", Name = "AddSkypeUserDelegate")]
        [Audit("SkypeUser", "AddSkypeUserDelegate", "", "")]
        public HttpResponseMessage AddSkypeUserDelegate(SkypeUserDelegateDto dto)
        {
            var user = HttpContext.Current.User;
            return ProcessPostRequest(() =>
            {
                var addActionStatus = _skypeUserTransaction.AddSkypeUserDelegate(dto, user);

                return (addActionStatus.Status == ActionStatus.Successfull) ? Request.CreateResponse(HttpStatusCode.OK) :
                                                                Request.CreateErrorResponse(addActionStatus.StatusCode, addActionStatus.Message);
            }, SkypeUserValidator.Instance.AddSkypeUserDelegate(dto));
        }

        /// <summary>
        /// The DTO of this DELETE is bound from the request body, as for any complex parameter in
        /// Web API, so clients must send a body with the delete.
        /// </summary>
        [HttpDelete]
        [Route("delegate", Name = "RemoveSkypeUserDelegate")]
        [Audit("SkypeUser", "RemoveSkypeUserDelegate", "", "")]
        public HttpResponseMessage RemoveSkypeUserDelegate(SkypeUserDelegateDto dto)
        {
            var user = HttpContext.Current.User;
            return ProcessDeleteRequest(() =>
            {
                var delActionStatus = _skypeUserTransaction.RemoveSkypeUserDelegate(dto, user);
                return (delActionStatus.Status == ActionStatus.Successfull) ? Request.CreateResponse(HttpStatusCode.OK) :
                                        Request.CreateErrorResponse(delActionStatus.StatusCode, delActionStatus.Message);
            }, SkypeUserValidator.Instance.RemoveSkypeUserDelegate(dto));
        }

        /// <summary>
        /// This follows the delegate pattern: the caller's principal is captured, then the status
        /// is mapped to an empty 200 or to an error with the transaction's code and message.
        /// </summary>
        [HttpPost]
        [Route("teammember", Name = "AddSkypeUserTeamMember")]
        [Audit("SkypeUser", "AddSkypeUserTeamMember", "", "")]
        public HttpResponseMessage AddSkypeUserTeamMember(SkypeUserTeamDto dto)
        {
            var user = HttpContext.Current.User;
            return ProcessPostRequest(() =>
            {
                var addActionStatus = _skypeUserTransaction.AddSkypeUserTeamMember(dto, user);

                return (addActionStatus.Status == ActionStatus.Successfull) ? Request.CreateResponse(HttpStatusCode.OK) :
                                        Request.CreateErrorResponse(addActionStatus.StatusCode, addActionStatus.Message);
            }, SkypeUserValidator.Instance.AddSkypeUserTeamMember(dto));
        }

        /// <summary>
        /// Team member removal mirrors delegate removal and takes the member details from the
        /// request body of the DELETE.
        /// </summary>
        [HttpDelete]
        [Route("teammember", Name = "RemoveSkypeUserTeamMember")]
        [Audit("SkypeUser", "RemoveSkypeUserTeamMember", "", "")]
        public HttpResponseMessage RemoveSkypeUserTeamMember(SkypeUserTeamDto dto)
        {
            var user = HttpContext.Current.User;
            return ProcessDeleteRequest(() =>
            {
                var delActionStatus = _skypeUserTransaction.RemoveSkypeUserTeamMember(dto, user);
                return (delActionStatus.Status == ActionStatus.Successfull) ? Request.CreateResponse(HttpStatusCode.OK) :
                                        Request.CreateErrorResponse(delActionStatus.StatusCode, delActionStatus.Message);
            }, SkypeUserValidator.Instance.RemoveSkypeUserTeamMember(dto));
        }

        #endregion

        #region Private Methods

        #endregion

        #endregion
    }
}
