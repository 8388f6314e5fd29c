/*
 * Serves CRUD, price listing and migration endpoints for domain TLDs under the "domain-tlds"
 * route, delegating the data work to injected transaction services. Every endpoint that acts on a
 * single registrant first runs the same access check. The registrant's owner is compared with the
 * token's user id, and a non-owner must match the conditional API user for that owner and
 * registrant. An owner must instead have a user permission with DomainRegsAccess set. A failed
 * check throws an HttpResponseException carrying a 403. Create, update, delete and migrate then
 * call SetAddVerificationStatus on the affected registrant after the change.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using BRARENEX.Workflow.Apis.Attributes.Filters;
using BRARENEX.Workflow.Apis.Models;
using BRARENEX.Workflow.Apis.Models.DomainTLDs;
using BRARENEX.Workflow.Apis.Models.Errors;
using BRARENEX.Workflow.Apis.Results.Messages;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;
using BRARENEX.Workflow.Data.Models;

namespace BRARENEX.Workflow.Apis.Controllers
{
    /// <summary>
    /// Managing domain TLDs controller
    /// </summary>
    [RoutePrefix("domain-tlds")]
    [ValidateRights]
    public class DomainTLDsController : BaseController
    {
        /// <summary>
        /// Supplies both halves of the access check: the conditional API user lookup for non-owners
        /// and the permission record for owners.
        /// </summary>
        private readonly IUserPermissionsTransaction _userPermTransaction;
        /// <summary>
        /// Reads and writes the TLD records themselves.
        /// </summary>
        private readonly IDomainTLDsTransaction _domainTldTransaction;
        /// <summary>
        /// Used only by the price listing endpoint.
        /// </summary>
        private readonly IDomainTLDPricesTransaction _domainTldPricesTransaction;
        /// <summary>
        /// Gives the owner id used by every access check and updates the registrant after each
        /// change, including its status during migration.
        /// </summary>
        private readonly IDomainRegistrantsTransaction _domainRegistrantsTransaction;

        /// <summary>
        /// Managing domain TLDs constructor
        /// </summary>
        /// <param name="domainTldTransaction"></param>
        /// <param name="domainTldPricesTransaction"></param>
        /// <param name="userPermTransaction"></param>
        /// <param name="domainRegistrantsTransaction"></param>
        public DomainTLDsController(IDomainTLDsTransaction domainTldTransaction,
            IDomainTLDPricesTransaction domainTldPricesTransaction, IUserPermissionsTransaction userPermTransaction,
            IDomainRegistrantsTransaction domainRegistrantsTransaction)
        {
            // The constructor only stores its dependencies. It does not check them for null.
            this._domainTldTransaction = domainTldTransaction;
            this._domainTldPricesTransaction = domainTldPricesTransaction;
            this._userPermTransaction = userPermTransaction;
            this._domainRegistrantsTransaction = domainRegistrantsTransaction;
        }

        /// <summary>
        /// Gets all domain TLDs
        /// </summary>
        /// <param name="searchDto"></param>
        /// <returns></returns>
        [Route("")]
        [HttpGet]
        [ValidateModel]
        public HttpResponseMessage GetAllDomainTLDs([FromUri] DomainTLDSearchDto searchDto)
        {
            // Listing runs no owner or permission check here. The caller's id is passed to
            // GetAllDomainTLDs, and any filtering by user happens inside that call.
            var useriD = GetTokenUserId();
            // The search text is wrapped in percent signs, so "com" becomes "%com%". A null Query
            // gives "%%". Skip, Take and ordering are forwarded unchanged.
            var result = _domainTldTransaction.GetAllDomainTLDs(useriD, null,
                searchDto.RegistrantId, String.Format("%{0}%", searchDto.Query), searchDto.Skip, searchDto.Take,
                searchDto.OrderBy, searchDto.OrderDirection);

            // The transaction result is converted to the paged JSON DTO shape and always returned
            // with 200.
            var successResult = ObjectUtil.ConvertTo<JsonResultDto<DomainTLDDto>>(result.Result);
            return Request.CreateResponse(HttpStatusCode.OK, successResult);
        }

        /// <summary>
        /// Adding new domain TLD
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [Route("")]
        [HttpPost]
        [Audit("DomainTLDs", "AddTLD", "", "input.TLDName")]
        [ValidateModel]
        public HttpResponseMessage AddTLD(DomainTLDDto input)
        {
            // The owner is looked up from the RegistrantId in the body, so the check applies to
            // the registrant the new TLD will belong to.
            var ownerId = _domainRegistrantsTransaction.GetOwnerId(input.RegistrantId);
            var apiUserId = GetTokenUserId();
            // A caller who does not own the registrant passes only through the conditional API
            // user path. This branch does not look at the DomainRegsAccess permission.
            if (ownerId != apiUserId) {
                var conditionalApiUserId = _userPermTransaction.GetConditionalApiUserId(ownerId,
                    input.RegistrantId);

                // Any mismatch, including a lookup that finds no conditional user, fails with 403
                // and an AccessDeniedError.
                if (conditionalApiUserId != apiUserId)
                {
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.Forbidden,
                        new AccessDeniedError(ErrorMessages.T_LEVEL_TOO_HIGH, ErrorRefCodes.AccessDeniedError, null)));
                }

            }
            else {
                // The owner path needs an explicit permission record for this registrant.
                var userPermission = _userPermTransaction.GetUserPermission(apiUserId, input.RegistrantId);
                // GetValueOrDefault treats a null DomainRegsAccess as false. So both a missing
                // record and an unset flag are refused with 403, reported as a model validation
                // error on the "errors" field.
                if (userPermission == null || !userPermission.DomainRegsAccess.GetValueOrDefault())
                {
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.Forbidden,
                        new ModelValidationError(ErrorMessages.MODEL_VALIDATION, ErrorRefCodes.ModelValidationError,
                            new List<ErrorField>
                            {
                                new ErrorField
                                {
                                    Field = "errors",
                                    Message = ErrorMessages.DOAMIN_REGISTRATION_NO_ACCESS
                                } 
                            })));
                }
            }
            
            // GetTokenUserId is read again here rather than reusing apiUserId. Both calls read the
            // same request token.
            var result = _domainTldTransaction.CreateTLD(input.TLDName, input.RegistrantId, GetTokenUserId());
            // Runs only after CreateTLD has returned. If the create throws, the registrant is not
            // updated.
            _domainRegistrantsTransaction.SetAddVerificationStatus(input.RegistrantId);
            return Request.CreateResponse(HttpStatusCode.OK,
                new Message(ResultMessages.ADD_TLD_SUCCESS, new { tldId = result.Value }));
        }

        /// <summary>
        /// Updates the domain TLD
        /// </summary>
        /// <param name="tldId"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        [Route("{tldId:int:min(1)}")]
        [HttpPut]
        [Audit("DomainTLDs", "UpdateTLD", "tldId", "input.TLDName")]
        [ValidateModel]
        public HttpResponseMessage UpdateTLD(int tldId, DomainTLDDto input)
        {
            // The check uses the RegistrantId from the body, not the registrant the existing tldId
            // belongs to.
            var ownerId = _domainRegistrantsTransaction.GetOwnerId(input.RegistrantId);
            var apiUserId = GetTokenUserId();
            if (ownerId != apiUserId)
            {
                var conditionalApiUserId = _userPermTransaction.GetConditionalApiUserId(ownerId,
                    input.RegistrantId);

                if (conditionalApiUserId != apiUserId)
                {
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.Forbidden,
                        new AccessDeniedError(ErrorMessages.T_LEVEL_TOO_HIGH, ErrorRefCodes.AccessDeniedError, null)));
                }

            }
            else
            {
                var userPermission = _userPermTransaction.GetUserPermission(apiUserId, input.RegistrantId);
                if (userPermission == null || !userPermission.DomainRegsAccess.GetValueOrDefault())
                {
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.Forbidden,
                        new ModelValidationError(ErrorMessages.MODEL_VALIDATION, ErrorRefCodes.ModelValidationError,
                            new List<ErrorField>
                            {
                                new ErrorField
                                {
                                    Field = "errors",
                                    Message = ErrorMessages.DOAMIN_REGISTRATION_NO_ACCESS
                                }
                            })));
                }
            }


            // The registrant, TLD id and new name go to UpdateTLD. The returned Value is sent back
            // as tldId.
            var result = _domainTldTransaction.UpdateTLD(input.RegistrantId, tldId, input.TLDName,
                GetTokenUserId());
            _domainRegistrantsTransaction.SetAddVerificationStatus(input.RegistrantId);
            return Request.CreateResponse(HttpStatusCode.OK,
                new Message(ResultMessages.UPDATE_TLD_SUCCESS, new { tldId = result.Value }));
        }

        /// <summary>
        /// Deletes the domain TLD
        /// </summary>
        /// <param name="tldId"></param>
        /// <returns></returns>
        [Route("{tldId:int:min(1)}")]
        [HttpDelete]
        [Audit("DomainTLDs", "DeleteTLD", "tldId", "")]
        public HttpResponseMessage DeleteTLD(int tldId)
        {
            var apiUserId = GetTokenUserId();
            // Unlike create and update, delete finds the registrant from the stored TLD, so the
            // body is not needed.
            var TLD = _domainTldTransaction.GetTLDDetails(tldId);
            // A missing TLD gives 400 before any access check runs. A null TLD result counts as
            // missing too.
            if (TLD == null || TLD.Result == null)
            {
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.BadRequest,
                         new ModelValidationError("error in tld or access", ErrorRefCodes.ModelValidationError, null)));
            }
            else {
                // The owner lookup uses the TLD's own registrant. The access rules are then the
                // same as in AddTLD.
                var ownerId = _domainRegistrantsTransaction.GetOwnerId(TLD.Result.RegistrantId);
                var registrantId = TLD.Result.RegistrantId;
                if (ownerId != apiUserId)
                {

                    var conditionalApiUserId = _userPermTransaction.GetConditionalApiUserId(ownerId, registrantId);

                    if (conditionalApiUserId != apiUserId)
                    {
                        throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.Forbidden,
                            new AccessDeniedError(ErrorMessages.T_LEVEL_TOO_HIGH, ErrorRefCodes.AccessDeniedError, null)));
                    }

                }
                else
                {
                    var userPermission = _userPermTransaction.GetUserPermission(apiUserId, registrantId);
                    if (userPermission == null || !userPermission.DomainRegsAccess.GetValueOrDefault())
                    {
                        throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.Forbidden,
                            new ModelValidationError(ErrorMessages.MODEL_VALIDATION, ErrorRefCodes.ModelValidationError,
                                new List<ErrorField>
                                {
                                    new ErrorField
                                    {
                                        Field = "errors",
                                        Message = ErrorMessages.DOAMIN_REGISTRATION_NO_ACCESS
                                    }
                                })));
                    }
                }
            }

            // Runs only after the access check has passed. The deleted id is echoed back as tldId
            // in the success message.
            var result = _domainTldTransaction.DeleteTLD(tldId);
            // Uses the RegistrantId captured before the delete. The TLD record is not read again
            // after it is removed.
            _domainRegistrantsTransaction.SetAddVerificationStatus(TLD.Result.RegistrantId);
            return Request.CreateResponse(HttpStatusCode.OK,
                new Message(ResultMessages.DELETE_TLD_SUCCESS, new { tldId = result.Value }));
        }

        /// <summary>
        /// Gets the details of the selected domain TLD
        /// </summary>
        /// <param name="tldId"></param>
        /// <returns></returns>
        [Route("{tldId:int:min(1)}", Name = "GetTLDDetails")]
        [HttpGet]
        public HttpResponseMessage GetTLDDetails(int tldId)
        {
            var apiUserId = GetTokenUserId();
            // A read of one TLD runs the same lookup and the same access check as DeleteTLD, so
            // someone without access gets 403 rather than the data.
            var TLD = _domainTldTransaction.GetTLDDetails(tldId);
            if (TLD == null || TLD.Result == null)
            {
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.BadRequest,
                         new ModelValidationError("error in tld or access", ErrorRefCodes.ModelValidationError, null)));
            }
            else {
                var ownerId = _domainRegistrantsTransaction.GetOwnerId(TLD.Result.RegistrantId);
                var registrantId = TLD.Result.RegistrantId;
                if (ownerId != apiUserId)
                {

                    var conditionalApiUserId = _userPermTransaction.GetConditionalApiUserId(ownerId, registrantId);

                    if (conditionalApiUserId != apiUserId)
                    {
                        throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.Forbidden,
                            new AccessDeniedError(ErrorMessages.T_LEVEL_TOO_HIGH, ErrorRefCodes.AccessDeniedError, null)));
                    }

                }
                else
                {
                    var userPermission = _userPermTransaction.GetUserPermission(apiUserId, registrantId);
                    if (userPermission == null || !userPermission.DomainRegsAccess.GetValueOrDefault())
                    {
                        throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.Forbidden,
                            new ModelValidationError(ErrorMessages.MODEL_VALIDATION, ErrorRefCodes.ModelValidationError,
                                new List<ErrorField>
                                {
                                    new ErrorField
                                    {
                                        Field = "errors",
                                        Message = ErrorMessages.DOAMIN_REGISTRATION_NO_ACCESS
                                    }
                                })));
                    }
                }
            }
            // The stored TLD is converted to the DomainTLDDto shape that the create and update
            // endpoints accept.
            var successResult = ObjectUtil.ConvertTo<DomainTLDDto>(TLD.Result);
            return Request.CreateResponse(HttpStatusCode.OK, successResult);
        }

        /// <summary>
        /// Gets the details of the all domain TLDs prices
        /// </summary>
        /// <returns></returns>
        [Route("prices")]
        [HttpGet]
        [ValidateModel]
        public HttpResponseMessage GetTLDAllPrices([FromUri] DomainTLDSearchDto searchDto)
        {
            var useriD = GetTokenUserId();
            // Same search wrapping and paging as GetAllDomainTLDs, but it reads price rows through
            // the prices transaction. There is no owner or permission check here.
            var result = _domainTldPricesTransaction.GetTLDPrices(useriD, null, searchDto.RegistrantId, 
                String.Format("%{0}%", searchDto.Query), searchDto.Skip, searchDto.Take, searchDto.OrderBy, 
                searchDto.OrderDirection); 

            // The price rows come back wrapped in the paged JSON DTO and always with 200.
            var successResult = ObjectUtil.ConvertTo<JsonResultDto<DomainTLDPriceDto>>(result.Result);
            return Request.CreateResponse(HttpStatusCode.OK, successResult);
        }

        /// <summary>
        /// Migrates the domain TLDs
        /// </summary>
        /// <param name="registrantId"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        [Route("{registrantId:int:min(1)}/migrate")]
        [HttpPut]
        [Audit("DomainTLDs", "MigrateTLDs", "registrantId", "")]
        [ValidateModel]
        public HttpResponseMessage MigrateTLDs(int registrantId, MigrateDomainRegistrationResourcesDto input)
        {
            // The registrant comes from the route, not the body. The owner lookup passes true as a
            // second argument, unlike the other endpoints.
            var ownerId = _domainRegistrantsTransaction.GetOwnerId(registrantId, true);
            var apiUserId = GetTokenUserId();
            if (ownerId != apiUserId)
            {

                var conditionalApiUserId = _userPermTransaction.GetConditionalApiUserId(ownerId, registrantId);


                if (conditionalApiUserId != apiUserId)
                {
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.Forbidden,
                        new AccessDeniedError(ErrorMessages.T_LEVEL_TOO_HIGH, ErrorRefCodes.AccessDeniedError, null)));
                }

            }
            else
            {
                var userPermission = _userPermTransaction.GetUserPermission(apiUserId, registrantId);
                if (userPermission == null || !userPermission.DomainRegsAccess.GetValueOrDefault())
                {
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.Forbidden,
                        new ModelValidationError(ErrorMessages.MODEL_VALIDATION, ErrorRefCodes.ModelValidationError,
                            new List<ErrorField>
                            {
                                new ErrorField
                                {
                                    Field = "errors",
                                    Message = ErrorMessages.DOAMIN_REGISTRATION_NO_ACCESS
                                }
                            })));
                }
            }
            // The registrant is loaded so its Name can be passed to the migration.
            var registrant = _domainRegistrantsTransaction.GetRegistrant(registrantId);
            // Moves the registrant's domain registration resources to input.NewOwnerId, with the
            // calling user recorded as the actor. The returned value is sent back as Status.
            var result = _domainRegistrantsTransaction.MigrateDomainRegistrationResources(registrantId,
                registrant.Name, input.NewOwnerId, apiUserId);
            // The status is set to MigrationCompleted only after
            // MigrateDomainRegistrationResources returns. A throwing migration leaves the status
            // unchanged.
            _domainRegistrantsTransaction.UpdateStatus(registrantId, DomainRegistrantStatus.MigrationCompleted);
            // As with the other changes, the registrant is updated last, after the status change.
            _domainRegistrantsTransaction.SetAddVerificationStatus(registrantId);
            return Request.CreateResponse(HttpStatusCode.OK,
                new Message(ResultMessages.MIGRATE_TLD_SUCCESS, new { Status = result }));
        }
    }
}
