/*
 * Exposes the HTTP endpoints under the domain-registration route prefix for checking, registering,
 * listing and maintaining registered domains, their contacts, auth info and migrations. Every
 * action runs its body as a lambda passed to the base class's TryCatch together with
 * BuildApiResponse. Most bodies first call ValidateUserPermissionRights with the caller's API user
 * id and the right the action needs, and only then call the registration transaction. The API user
 * id, domain owner id and correlation id are read from ExecutionContext on each call, not from the
 * request body. The two migrate actions start background tasks and wait for all of them before
 * they return.
 */
using BRARENEX.Provisioning.Endpoints;
using BRARENEX.Provisioning.Endpoints.Contracts;
using BRARENEX.Workflow.Apis.Attributes.Filters;
using BRARENEX.Workflow.Apis.Helpers;
using BRARENEX.Workflow.Apis.Models.DomainRegistration;
using BRARENEX.Workflow.Apis.Models.DomainRegistrants;
using BRARENEX.Workflow.Apis.Models.DomainTLDs;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Threading.Tasks;
using BRARENEX.Common.Constants;

namespace BRARENEX.Workflow.Apis.Controllers
{
    /// <summary>
    /// Domain Registration Controller
    /// </summary>
    [RoutePrefix("domain-registration")]
    [ValidateRights]
    public class DomainRegistrationController : BaseController
    {
        /// <summary>
        /// Used at the top of each action except CheckConnectivity, MigrateDomains and
        /// MigrateContacts. The call is made with the API user id and one of DOMAIN_ACCESS,
        /// DOMAIN_ADD or DOMAIN_DELETE before any registration work starts.
        /// </summary>
        private readonly IUserPermissionsTransaction _userPermTransaction;
        /// <summary>
        /// Receives every domain, contact, auth-info and migration call. The controller only adds
        /// the permission check, the route-to-body id matching, and the order of multi-step
        /// operations around these calls.
        /// </summary>
        private readonly IDomainRegistrationTransaction _domainRegistrationTransaction;
        private readonly IDomainRegistrantsTransaction _domainRegistrantsTransaction;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="domainRegistrationTransaction"></param>
        /// <param name="userPermTransaction"></param>
        /// <param name="domainRegistrantsTransaction"></param>
        public DomainRegistrationController(IDomainRegistrationTransaction domainRegistrationTransaction,
            IUserPermissionsTransaction userPermTransaction,
            IDomainRegistrantsTransaction domainRegistrantsTransaction)
        {
            // The three transactions are stored as given and are not checked here. A null
            // dependency therefore only surfaces as a NullReferenceException when an action first
            // dereferences it.
            _domainRegistrationTransaction = domainRegistrationTransaction;
            _userPermTransaction = userPermTransaction;
            _domainRegistrantsTransaction = domainRegistrantsTransaction;
        }
        /// <summary>
        /// Get All Registered Domains
        /// </summary>
        /// <param name="searchDto"></param>
        /// <returns></returns>
        [ValidateModel]
        [Route]
        [HttpGet]
        public HttpResponseMessage GetAllRegisteredDomains([FromUri]RegisteredDomainSearchDto searchDto)
        {
            // Requires DOMAIN_ACCESS. The search DTO is bound from the query string and forwarded
            // unchanged. Only the correlation id goes with it; no user or owner id is passed from
            // this action.
            return TryCatch(BuildApiResponse, () =>
            {
                // The permission call comes before the transaction call. Any exception it throws
                // therefore leaves the lambda before any registration data is read.
                _userPermTransaction.ValidateUserPermissionRights(ExecutionContext.ApiUserId.To<int>(), UserActions.DOMAIN_ACCESS);
                return _domainRegistrationTransaction.GetAllRegisteredDomains(searchDto, ExecutionContext.CorrelationId.To<long>());
            });
        }

        /// <summary>
        /// Check Domain Availability
        /// </summary>
        /// <param name="domainName"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("check-availabilty/{domainName}")]
        public HttpResponseMessage CheckDomainAvailability(string domainName)
        {
            // Gated by DOMAIN_ADD, the same right RegisterDomain and AddDomain require, not by
            // DOMAIN_ACCESS. The domain name comes straight from the route segment.
            return TryCatch(BuildApiResponse, () =>
            {
                _userPermTransaction.ValidateUserPermissionRights(ExecutionContext.ApiUserId.To<int>(), UserActions.DOMAIN_ADD);
                var result = _domainRegistrationTransaction.CheckDomainAvailability(domainName,
                                                                    ExecutionContext.ApiUserId.To<int>(),
                                                                    ExecutionContext.CorrelationId.To<long>());
                // The value is wrapped in an anonymous object, so the response carries it under a
                // property named result instead of as a bare value. For example, a true
                // availability becomes { result: true }.
                return new { result };
            });
        }

        /// <summary>
        /// Register Domain
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateModel]
        [Audit("DomainRegistration", "RegisterDomain", "", "input.DomainName")]
        [Route]
        public HttpResponseMessage RegisterDomain(RegisteredDomainDto input)
        {
            // Registration is tied to ExecutionContext.Domain_OwnerId rather than to the API user
            // id. The new record therefore belongs to the owner in the current context, whichever
            // API user made the call.
            return TryCatch(BuildApiResponse, () =>
            {
                _userPermTransaction.ValidateUserPermissionRights(ExecutionContext.ApiUserId.To<int>(), UserActions.DOMAIN_ADD);
                return _domainRegistrationTransaction.Register(input, ExecutionContext.Domain_OwnerId.To<int>(),
                                                    ExecutionContext.CorrelationId.To<long>());
            });
        }

        /// <summary>
        /// Get Registered Domain Details
        /// </summary>
        /// <param name="registrationId"></param>
        /// <returns></returns>
        [Route("{registrationId:int:min(1)}", Name = "GetRegisteredDomainDetails")]
        [HttpGet]
        public HttpResponseMessage GetRegisteredDomainDetails(int registrationId)
        {
            // The route constraint int:min(1) means a request whose id is zero, negative or
            // non-numeric does not match this route at all.
            return TryCatch(BuildApiResponse, () =>
            {
                _userPermTransaction.ValidateUserPermissionRights(ExecutionContext.ApiUserId.To<int>(), UserActions.DOMAIN_ACCESS);
                if (registrationId == 0)
                {
                    throw new HttpResponseException(HttpStatusCode.BadRequest);
                }
                // Argument order here is owner id, registration id, then API user id. This differs
                // from most calls below, which put the registration id first, so keep the order
                // when editing.
                return _domainRegistrationTransaction.GetRegisteredDomainDetails(ExecutionContext.Domain_OwnerId.To<int>(),
                                                                            registrationId, ExecutionContext.ApiUserId.To<int>(),
                                                                            ExecutionContext.CorrelationId.To<long>());
            });
        }

        /// <summary>
        /// Change Password of Domain
        /// </summary>
        /// <param name="registrationId"></param>
        /// <param name="inputDto"></param>
        /// <returns></returns>
        [Route("{registrationId:int:min(1)}/change-password")]
        [HttpPut]
        [ValidateModel]
        [Audit("DomainRegistration", "ChangePassword", "registrationId", "")]
        public HttpResponseMessage ChangePassword(int registrationId, DomainChangePasswordDto inputDto)
        {
            // Requires DOMAIN_ACCESS even though it changes data. All the later update actions
            // (nameservers, lock, renew, contacts, auth info) use the same right.
            return TryCatch(BuildApiResponse, () =>
            {
                _userPermTransaction.ValidateUserPermissionRights(ExecutionContext.ApiUserId.To<int>(), UserActions.DOMAIN_ACCESS);
                // The registration id appears both in the route and in the body. A mismatch, such
                // as route 42 with DomainRegistrationId 43, throws HttpResponseException with 400.
                // This stops the body from acting on a different registration than the URL names.
                if (registrationId != inputDto.DomainRegistrationId)
                {
                    throw new HttpResponseException(HttpStatusCode.BadRequest);
                }
                // Only the DTO is passed; the route id is not. The transaction relies on
                // inputDto.DomainRegistrationId, which the check above has already tied to the
                // route.
                return _domainRegistrationTransaction.ChangePassword(inputDto,
                                                                    ExecutionContext.ApiUserId.To<int>(),
                                                                    ExecutionContext.CorrelationId.To<long>());
            });
        }
        /// <summary>
        /// Change Nameservers
        /// </summary>
        /// <param name="registrationId"></param>
        /// <param name="inputDto"></param>
        /// <returns></returns>
        [Route("{registrationId:int:min(1)}/change-nameservers")]
        [HttpPut]
        [Audit("DomainRegistration", "ChangeNameServers", "registrationId", "")]
        [ValidateModel]
        public HttpResponseMessage ChangeNameServers(int registrationId, DomainNameServersDto inputDto)
        {
            // Changes nameservers on the main registration first, then repeats the same change for
            // every sub-domain the first call reports.
            return TryCatch(BuildApiResponse, () =>
            {
                _userPermTransaction.ValidateUserPermissionRights(ExecutionContext.ApiUserId.To<int>(), UserActions.DOMAIN_ACCESS);
                if (registrationId != inputDto.DomainRegistrationId)
                {
                    throw new HttpResponseException(HttpStatusCode.BadRequest);
                }
                // This first call runs with the DTO exactly as the client sent it, including its
                // original Type. The sub-domain loop below must stay after it because the loop
                // rewrites the same DTO.
                var result = _domainRegistrationTransaction.ChangeNameservers(inputDto, ExecutionContext.ApiUserId.To<int>(),
                                                                    ExecutionContext.CorrelationId.To<long>());
                //update nameservers for all the subdomains attached with the main domain
                if (result != null && result.RegisteredDomains != null && result.RegisteredDomains.Count > 0)
                {
                    // The single DTO instance is reused for every sub-domain. Type is switched to
                    // the sub-domain resource type once, before the loop. The nameserver list in
                    // the DTO is left as the client sent it, so every sub-domain receives the same
                    // nameservers as the main domain.
                    inputDto.Type = ProvisioningDefaultsConstants.RESOURCE_TYPE_SUB_DOMAIN;
                    // List<T>.ForEach runs the calls one after another on this thread. An
                    // exception from any sub-domain call stops the loop, so later sub-domains keep
                    // their old nameservers while earlier ones are already changed.
                    result.RegisteredDomains.ForEach(x =>
                    {
                        // DomainRegistrationId is overwritten on each pass. For main domain 10
                        // with sub-domains 21 and 22, the DTO holds 21 and then 22, and ends
                        // holding 22 after the loop.
                        inputDto.DomainRegistrationId = x.RegisteredDomainId;
                        _domainRegistrationTransaction.ChangeNameservers(inputDto, ExecutionContext.ApiUserId.To<int>(),
                                                                    ExecutionContext.CorrelationId.To<long>());

                    });
                }
                // The return value is the main domain's result from the first call. The results of
                // the sub-domain calls are discarded.
                return result;
            });
        }


        /// <summary>
        /// Update Lock Status for Domain
        /// </summary>
        /// <param name="registrationId"></param>
        /// <param name="inputDto"></param>
        /// <returns></returns>
        [Route("{registrationId:int:min(1)}/change-lock")]
        [Audit("DomainRegistration", "ChangeDomainLockStatus", "registrationId", "")]
        [HttpPut]
        [ValidateModel]
        public HttpResponseMessage ChangeDomainLockStatus(int registrationId, DomainLockStatusDto inputDto)
        {
            // Same pattern as ChangePassword: the DOMAIN_ACCESS check, the route-to-body id match
            // returning 400, then a single transaction call with the API user id and correlation
            // id.
            return TryCatch(BuildApiResponse, () =>
            {
                _userPermTransaction.ValidateUserPermissionRights(ExecutionContext.ApiUserId.To<int>(), UserActions.DOMAIN_ACCESS);
                if (registrationId != inputDto.DomainRegistrationId)
                {
                    throw new HttpResponseException(HttpStatusCode.BadRequest);
                }
                // The route id is not forwarded separately. The lock target is
                // inputDto.DomainRegistrationId, which has already been matched to the route.
                return _domainRegistrationTransaction.ChangeDomainLockStatus(inputDto,
                                                                    ExecutionContext.ApiUserId.To<int>(),
                                                                    ExecutionContext.CorrelationId.To<long>());
            });
        }
        /// <summary>
        /// Email EPP Code
        /// </summary>
        /// <param name="registrationId"></param>
        /// <returns></returns>
        [Route("{registrationId:int:min(1)}/email-eppcode")]
        [Audit("DomainRegistration", "EmailEPPCode", "registrationId", "")]
        [HttpPut]
        [ValidateModel]
        public HttpResponseMessage EmailEPPCode(int registrationId)
        {
            // Takes no body. The registration id from the route is the only input, and the result
            // is wrapped as { result: ... } like CheckDomainAvailability.
            return TryCatch(BuildApiResponse, () =>
            {
                _userPermTransaction.ValidateUserPermissionRights(ExecutionContext.ApiUserId.To<int>(), UserActions.DOMAIN_ACCESS);
                if (registrationId == 0)
                {
                    throw new HttpResponseException(HttpStatusCode.BadRequest);
                }
                var result = _domainRegistrationTransaction.EmailEPPCode(registrationId, ExecutionContext.ApiUserId.To<int>(),
                                                                    ExecutionContext.CorrelationId.To<long>());
                return new { result };
            });
        }

        /// <summary>
        /// Delete Registered Domain
        /// </summary>
        /// <param name="registrationId"></param>
        /// <returns></returns>
        [Route("{registrationId:int:min(1)}")]
        [HttpDelete]
        [Audit("DomainRegistration", "DeleteRegisteredDomain", "registrationId", "")]
        public HttpResponseMessage DeleteRegisteredDomain(int registrationId)
        {
            // The only registration-level action gated by DOMAIN_DELETE. Every other action on a
            // single registration uses DOMAIN_ACCESS.
            return TryCatch(BuildApiResponse, () =>
            {
                _userPermTransaction.ValidateUserPermissionRights(ExecutionContext.ApiUserId.To<int>(), UserActions.DOMAIN_DELETE);
                if (registrationId == 0)
                {
                    throw new HttpResponseException(HttpStatusCode.BadRequest);
                }
                var result = _domainRegistrationTransaction.DeleteRegisteredDomain(registrationId,
                                                                                   ExecutionContext.ApiUserId.To<int>(),
                                                                                   ExecutionContext.CorrelationId.To<long>());

                // Wrapped in an anonymous object, so the deletion outcome is returned under the
                // result property.
                return new { result };
            });
        }

        /// <summary>
        /// Renew Domain
        /// </summary>
        /// <param name="registrationId"></param>
        /// <param name="inputDto"></param>
        /// <returns></returns>
        [Route("{registrationId:int:min(1)}/domain-renew")]
        [Audit("DomainRegistration", "RenewDomain", "registrationId", "")]
        [HttpPut]
        [ValidateModel]
        public HttpResponseMessage RenewDomain(int registrationId, DomainRenewDto inputDto)
        {
            // Renewal is the only update that passes both Domain_OwnerId and the API user id to
            // the transaction, in that order, after the DTO.
            return TryCatch(BuildApiResponse, () =>
            {
                _userPermTransaction.ValidateUserPermissionRights(ExecutionContext.ApiUserId.To<int>(), UserActions.DOMAIN_ACCESS);
                // Same route-to-body id match as the other PUT actions. For example, route 5 with
                // body DomainRegistrationId 5 proceeds, while body 6 gets 400.
                if (registrationId != inputDto.DomainRegistrationId)
                {
                    throw new HttpResponseException(HttpStatusCode.BadRequest);
                }
                return _domainRegistrationTransaction.RenewDomain(inputDto,
                                                                        ExecutionContext.Domain_OwnerId.To<int>(),
                                                                        ExecutionContext.ApiUserId.To<int>(),
                                                                        ExecutionContext.CorrelationId.To<long>());
            });
        }

        /// <summary>
        /// Get WhoIs Details
        /// </summary>
        /// <param name="registrationId"></param>
        /// <returns></returns>
        [Route("{registrationId:int:min(1)}/whois-contact", Name = "GetWhoIsDetails")]
        [HttpGet]
        public HttpResponseMessage GetWhoIsDetails(int registrationId)
        {
            // Read-only WHOIS lookup, gated by DOMAIN_ACCESS. The route id is forwarded with the
            // API user id and correlation id, but no owner id.
            return TryCatch(BuildApiResponse, () =>
            {
                _userPermTransaction.ValidateUserPermissionRights(ExecutionContext.ApiUserId.To<int>(), UserActions.DOMAIN_ACCESS);
                if (registrationId == 0)
                {
                    throw new HttpResponseException(HttpStatusCode.BadRequest);
                }
                return _domainRegistrationTransaction.GetWhoIsDetails(registrationId,
                                                                            ExecutionContext.ApiUserId.To<int>(),
                                                                            ExecutionContext.CorrelationId.To<long>());
            });
        }

        /// <summary>
        /// Get Details of the registrant from existing domain registration
        /// </summary>
        /// <param name="addedBy"></param>
        /// <param name="registrantId"></param>
        /// <param name="registrantType"></param>
        /// <returns></returns>
        private bool GetRegistrantDetails(ref int addedBy, ref int registrantId, string registrantType)
        {
            // Private helper for AddDomain, not an endpoint. It reports results through its ref
            // parameters. foundRegistrantId starts at 0, and foundAddedBy keeps the caller's
            // addedBy so it can be restored if the later lookup finds nothing.
            var foundRegistrantId = 0;
            var foundAddedBy = addedBy;
            // The registrant is looked up by the owner in ExecutionContext only. The caller's
            // incoming registrantId value is ignored and overwritten here.
            registrantId = (int)_domainRegistrationTransaction.GetRegistrantIdFromRegiDomain(ExecutionContext.Domain_OwnerId.To<int>(), ExecutionContext.CorrelationId.To<long>());
            // A value of zero or less means no existing registrant. In that case addedBy is left
            // untouched and registrantId is reset to 0 below.
            if (registrantId > 0)
            {
                foundRegistrantId = registrantId;
                // The adder is looked up using the owner id, the contact type and the registrant
                // just found. The (int) cast narrows whatever numeric value the transaction
                // returns.
                addedBy = (int)_domainRegistrationTransaction.GetAddedByAddedDateFromDomainReg(ExecutionContext.Domain_OwnerId.To<int>(), registrantType, foundRegistrantId, ExecutionContext.CorrelationId.To<long>());
                // A positive result replaces addedBy; any other result falls back to the caller's
                // value. Example: entering with addedBy 7 and registrant 12, a lookup of 3 leaves
                // addedBy 3, while a lookup of 0 restores 7.
                if (addedBy > 0)
                {
                    foundAddedBy = addedBy;
                }
                addedBy = foundAddedBy;
            }
            // Writes back the found id, or 0 when none was found. After this call the caller's
            // registrantId is either a positive id or 0.
            registrantId = foundRegistrantId;
            return true;
        }

        /// <summary>
        /// Add Domain
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [Route("add-domain")]
        [ValidateModel]
        [HttpPost]
        [Audit("DomainRegistration", "AddDomain", "", "input.DomainName")]
        public HttpResponseMessage AddDomain(AddRegisteredDomainDto input)
        {
            // Requires DOMAIN_ADD. It finds the registrant contact in the request, works out who
            // the new domain is attributed to, and then adds the domain under the context's owner
            // id.
            return TryCatch(BuildApiResponse, () =>
            {
                _userPermTransaction.ValidateUserPermissionRights(ExecutionContext.ApiUserId.To<int>(), UserActions.DOMAIN_ADD);
                // Picks the first contact whose ContactType equals RESOURCE_REGISTRANT. The result
                // is null when no such contact exists. If input.Contacts itself is null,
                // FirstOrDefault throws ArgumentNullException.
                var registrantData = input.Contacts.FirstOrDefault(x => x.ContactType == ProvisioningDefaultsConstants.RESOURCE_REGISTRANT);
                // Defaults the adder to the calling API user. GetRegistrantDetails may replace
                // this value through its ref parameter.
                var addedBy = ExecutionContext.ApiUserId.To<int>();
                var registrantId = 0;
                // && short-circuits here. GetRegistrantDetails, and the ref updates to addedBy and
                // registrantId, run only when a registrant contact was supplied; otherwise addedBy
                // stays the API user id.
                if (registrantData != null && !GetRegistrantDetails(ref addedBy, ref registrantId,
                                                           registrantData.ContactType))
                {
                    //get registrant info from Provisioning
                    var resourcePolicy = new ResourcePolicies
                    {
                        Service = ProvisioningDefaultsConstants.SERVICE_OPENPROVIDER,
                        Key = ProvisioningDefaultsConstants.RESOURCE_TYPE_CONTACT,
                        Contacts = new List<Contacts>
                        {
                            new Contacts
                            {
                                Type =registrantData.ContactType
                            }
                        }
                    };
                    var groupDetails = _domainRegistrationTransaction.CreateGroup("GETREGCONTACTGROUP", null, new List<ResourcePolicies>
                    {
                        resourcePolicy
                    },ExecutionContext.ApiUserId.To<int>());
                    var policyGroup = groupDetails.Groups.FirstOrDefault();
                    policyGroup.Resource[ProvisioningDefaultsConstants.RESOURCE_TYPE_CONTACT] = input.ContactDetails.ToDictionary(x => x.Key,x=>(object)x.Value);
                    var result = _domainRegistrationTransaction.GetRegistrantDetails(groupDetails, ExecutionContext.Domain_OwnerId.To<int>(), ExecutionContext.ApiUserId.To<int>(), ExecutionContext.CorrelationId.To<long>());
                    if (result != null && result.ResourcePolicies != null)
                    {
                        var registrantContact = result.ResourcePolicies.FirstOrDefault();
                        if (registrantContact != null)
                        {
                            ExecutionContext.Result = registrantContact.Contacts.FirstOrDefault();
                            return _domainRegistrationTransaction.AddDomain(input, ExecutionContext.Domain_OwnerId.To<int>(), addedBy,
                                ExecutionContext.CorrelationId.To<long>());
                        }
                    }
                }
                // Receives whatever addedBy the helper left. When the owner already has a
                // registrant with a recorded adder, the new domain is attributed to that adder
                // instead of the current API user.
                return _domainRegistrationTransaction.AddDomain(input, ExecutionContext.Domain_OwnerId.To<int>(), addedBy,
                                ExecutionContext.CorrelationId.To<long>());
            });
        }


        /// <summary>
        /// Administrative Contact
        /// </summary>
        /// <param name="registrationId"></param>
        /// <param name="inputDto"></param>
        /// <returns></returns>
        [Route("{registrationId:int:min(1)}/administrative-contact")]
        [ValidateModel]
        [HttpPut]
        [Audit("DomainRegistration", "AdministrativeContact", "registrationId", "inputDto.DomainName")]
        public HttpResponseMessage AdministrativeContact(int registrationId, DomainContactDto inputDto)
        {
            // Updates the administrative contact only after the route and body ids match and the
            // owner has an existing registrant.
            return TryCatch(BuildApiResponse, () =>
            {
                _userPermTransaction.ValidateUserPermissionRights(ExecutionContext.ApiUserId.To<int>(), UserActions.DOMAIN_ACCESS);
                if (registrationId != inputDto.DomainRegistrationId)
                {
                    throw new HttpResponseException(HttpStatusCode.BadRequest);
                }
                DomainDetailDto result = null;
                // The registrant is looked up by Domain_OwnerId alone, not by the registration id
                // in the route. Any owner with a registrant on record passes this check.
                int registrantId = (int)_domainRegistrationTransaction.GetRegistrantIdFromRegiDomain(ExecutionContext.Domain_OwnerId.To<int>(), ExecutionContext.CorrelationId.To<long>());
                // When no registrant is found (zero or less), the update call is skipped. The
                // action then returns a null result, and BuildApiResponse handles that null
                // instead of an error.
                if (registrantId > 0)
                {
                     result = _domainRegistrationTransaction.AdministrativeContact(inputDto,
                                                                        ExecutionContext.ApiUserId.To<int>(),
                                                                        ExecutionContext.CorrelationId.To<long>());

                }
                // Returns either the transaction's DomainDetailDto or null, depending on the
                // registrant check above.
                return result;
            });
        }
        /// <summary>
        /// Technical Contact
        /// </summary>
        /// <param name="registrationId"></param>
        /// <param name="inputDto"></param>
        /// <returns></returns>
        [Route("{registrationId:int:min(1)}/technical-contact")]
        [HttpPut]
        [Audit("DomainRegistration", "TechnicalContact", "registrationId", "inputDto.DomainName")]
        [ValidateModel]
        public HttpResponseMessage TechnicalContact(int registrationId, DomainContactDto inputDto)
        {
            // Identical gatekeeping to AdministrativeContact: the DOMAIN_ACCESS check, the id
            // match returning 400, and the owner registrant check. Only the transaction method
            // called differs.
            return TryCatch(BuildApiResponse, () =>
            {
                _userPermTransaction.ValidateUserPermissionRights(ExecutionContext.ApiUserId.To<int>(), UserActions.DOMAIN_ACCESS);
                if (registrationId != inputDto.DomainRegistrationId)
                {
                    throw new HttpResponseException(HttpStatusCode.BadRequest);
                }
                DomainDetailDto result = null;
                // A registrant value of zero or less leaves result null, and the technical contact
                // update is skipped.
                int registrantId = (int)_domainRegistrationTransaction.GetRegistrantIdFromRegiDomain(ExecutionContext.Domain_OwnerId.To<int>(), ExecutionContext.CorrelationId.To<long>());
                if (registrantId > 0)
                {
                    result = _domainRegistrationTransaction.TechnicalContact(inputDto,
                                                                         ExecutionContext.ApiUserId.To<int>(),
                                                                         ExecutionContext.CorrelationId.To<long>());

                }
                return result;
            });
        }

        /// <summary>
        /// Registrant Contact
        /// </summary>
        /// <param name="registrationId"></param>
        /// <param name="inputDto"></param>
        /// <returns></returns>
        [Route("{registrationId:int:min(1)}/registrant-contact")]
        [HttpPut]
        [Audit("DomainRegistration", "RegistrantContact", "registrationId", "inputDto.DomainName")]
        [ValidateModel]
        public HttpResponseMessage RegistrantContact(int registrationId, DomainContactDto inputDto)
        {
            // Same gatekeeping as the other contact updates. The registrant contact itself is
            // changed only after the owner's registrant id is confirmed to be positive.
            return TryCatch(BuildApiResponse, () =>
            {
                _userPermTransaction.ValidateUserPermissionRights(ExecutionContext.ApiUserId.To<int>(), UserActions.DOMAIN_ACCESS);
                if (registrationId != inputDto.DomainRegistrationId)
                {
                    throw new HttpResponseException(HttpStatusCode.BadRequest);
                }
                DomainDetailDto result = null;
                // This lookup reads the registrant id only to decide whether to proceed. The value
                // itself is not passed to RegistrantContact.
                int registrantId = (int)_domainRegistrationTransaction.GetRegistrantIdFromRegiDomain(ExecutionContext.Domain_OwnerId.To<int>(), ExecutionContext.CorrelationId.To<long>());
                if (registrantId > 0)
                {
                     result = _domainRegistrationTransaction.RegistrantContact(inputDto, ExecutionContext.ApiUserId.To<int>(), ExecutionContext.CorrelationId.To<long>());
                }
                return result;
            });
        }

        /// <summary>
        /// Bill Contact
        /// </summary>
        /// <param name="registrationId"></param>
        /// <param name="inputDto"></param>
        /// <returns></returns>
        [Route("{registrationId:int:min(1)}/bill-contact")]
        [HttpPut]
        [ValidateModel]
        [Audit("DomainRegistration", "BillContact", "registrationId", "")]
        public HttpResponseMessage BillContact(int registrationId, DomainContactDto inputDto)
        {
            // Bill contact update with the same three gates: permission, route-to-body id match,
            // and the owner's registrant existing.
            return TryCatch(BuildApiResponse, () =>
            {
                _userPermTransaction.ValidateUserPermissionRights(ExecutionContext.ApiUserId.To<int>(), UserActions.DOMAIN_ACCESS);
                if (registrationId != inputDto.DomainRegistrationId)
                {
                    throw new HttpResponseException(HttpStatusCode.BadRequest);
                }
                DomainDetailDto result = null;

                int registrantId = (int)_domainRegistrationTransaction.GetRegistrantIdFromRegiDomain(ExecutionContext.Domain_OwnerId.To<int>(), ExecutionContext.CorrelationId.To<long>());
                if (registrantId > 0)
                {
                    // Called only when the owner has a registrant. Otherwise the action returns a
                    // null result without contacting the transaction.
                    result = _domainRegistrationTransaction.BillContact(inputDto,
                                                                         ExecutionContext.ApiUserId.To<int>(),
                                                                         ExecutionContext.CorrelationId.To<long>());
                }
                return result;

            });
        }

        /// <summary>
        /// Create Contact
        /// </summary>
        /// <param name="registrantName"></param>
        /// <param name="inputDto"></param>
        /// <returns></returns>
        [Route("{registrantName}/contact")]
        [ValidateModel]
        [Audit("DomainRegistration", "CreateContact", "Given", "")]
        [HttpPost]
        public HttpResponseMessage CreateContact(string registrantName, DomainContactDto inputDto)
        {
            // Contact actions are addressed by registrant name in the route rather than by a
            // numeric id. There is no route-to-body id match here, and the name is forwarded as
            // given.
            return TryCatch(BuildApiResponse, () =>
            {
                _userPermTransaction.ValidateUserPermissionRights(ExecutionContext.ApiUserId.To<int>(), UserActions.DOMAIN_ADD);
              
                return _domainRegistrationTransaction.CreateContact(registrantName, ExecutionContext.Domain_OwnerId.To<int>(),
                                                                         inputDto, ExecutionContext.ApiUserId.To<int>(),
                                                                         ExecutionContext.CorrelationId.To<long>());
            });
        }

        /// <summary>
        /// Update Contact
        /// </summary>
        /// <param name="registrantName"></param>
        /// <param name="inputDto"></param>
        /// <returns></returns>
        [Route("{registrantName}/contact")]
        [ValidateModel]
        [Audit("DomainRegistration", "UpdateContact", "Given", "")]
        [HttpPut]
        public HttpResponseMessage UpdateContact(string registrantName, DomainContactDto inputDto)
        {
            // Shares its route with CreateContact and GetAllContacts; the HTTP verb alone selects
            // PUT here. The argument order matches CreateContact: name, owner id, DTO, user id,
            // correlation id.
            return TryCatch(BuildApiResponse, () =>
            {
                _userPermTransaction.ValidateUserPermissionRights(ExecutionContext.ApiUserId.To<int>(), UserActions.DOMAIN_ADD);
          
                return _domainRegistrationTransaction.UpdateContact(registrantName,
                                                                            ExecutionContext.Domain_OwnerId.To<int>(),
                                                                            inputDto, ExecutionContext.ApiUserId.To<int>(),
                                                                            ExecutionContext.CorrelationId.To<long>());
            });
        }

        /// <summary>
        /// Get All Contacts
        /// </summary>
        /// <param name="registrantName"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        [Route("{registrantName}/contact")]
        [HttpGet]
        public HttpResponseMessage GetAllContacts(string registrantName, [FromUri]DomainContactSearchDto input)
        {
            // A read-only listing, but it is gated by DOMAIN_ADD rather than DOMAIN_ACCESS. The
            // same applies to the other contact read endpoints below.
            return TryCatch(BuildApiResponse, () =>
            {

                _userPermTransaction.ValidateUserPermissionRights(ExecutionContext.ApiUserId.To<int>(), UserActions.DOMAIN_ADD);

                return _domainRegistrationTransaction.GetAllContacts(registrantName, ExecutionContext.Domain_OwnerId.To<int>(),
                                                                         input, ExecutionContext.ApiUserId.To<int>(),
                                                                         ExecutionContext.CorrelationId.To<long>());
            });
        }

        /// <summary>
        /// Get All Contacts with Details
        /// </summary>
        /// <param name="registrantName"></param>
        /// <param name="searchDto"></param>
        /// <returns></returns>
        [Route("{registrantName}/contacts-with-details")]
        [HttpGet]
        public HttpResponseMessage GetAllContactsWithDetails(string registrantName, [FromUri]DomainContactSearchDto searchDto)
        {
            // Same inputs as GetAllContacts but routed to contacts-with-details. The search DTO is
            // bound from the query string and forwarded.
            return TryCatch(BuildApiResponse, () =>
            {
                _userPermTransaction.ValidateUserPermissionRights(ExecutionContext.ApiUserId.To<int>(), UserActions.DOMAIN_ADD);
                return _domainRegistrationTransaction.GetAllContactsWithDetails(registrantName, ExecutionContext.Domain_OwnerId.To<int>(),
                    searchDto, ExecutionContext.ApiUserId.To<int>(), ExecutionContext.CorrelationId.To<long>());
            });
        }

        /// <summary>
        /// Get Contact Details
        /// </summary>
        /// <param name="registrantName"></param>
        /// <param name="handle"></param>
        /// <param name="searchDto"></param>
        /// <returns></returns>
        [Route("{registrantName}/contact/{handle}")]
        [HttpGet]
        public HttpResponseMessage GetContactsDetails(string registrantName, string handle, [FromUri]DomainContactSearchDto searchDto)
        {
            // The handle route segment identifies a single contact under the registrant name. It
            // is forwarded together with the owner id.
            return TryCatch(BuildApiResponse, () =>
            {
                _userPermTransaction.ValidateUserPermissionRights(ExecutionContext.ApiUserId.To<int>(), UserActions.DOMAIN_ADD);
                return _domainRegistrationTransaction.GetContactsDetails(registrantName, handle, ExecutionContext.Domain_OwnerId.To<int>(),
                     ExecutionContext.ApiUserId.To<int>(), ExecutionContext.CorrelationId.To<long>());
            });
        }

        /// <summary>
        /// Delete Contact
        /// </summary>
        /// <param name="registrantName"></param>
        /// <param name="handle"></param>
        /// <param name="searchDto"></param>
        /// <returns></returns>
        [Route("{registrantName}/contact/{handle}")]
        [HttpDelete]
        public HttpResponseMessage DeleteContact(string registrantName, string handle, [FromUri]DomainContactSearchDto searchDto)
        {
            // Gated by DOMAIN_DELETE. It shares its route with GetContactsDetails, and the DELETE
            // verb selects this action. The query-bound search DTO is forwarded to the
            // transaction.
            return TryCatch(BuildApiResponse, () =>
            {
                 _userPermTransaction.ValidateUserPermissionRights(ExecutionContext.ApiUserId.To<int>(), UserActions.DOMAIN_DELETE);
                return _domainRegistrationTransaction.DeleteContact(registrantName, handle, ExecutionContext.Domain_OwnerId.To<int>(),
                     searchDto, ExecutionContext.ApiUserId.To<int>(), ExecutionContext.CorrelationId.To<long>());

            });
        }

        /// <summary>
        /// Copy Contact
        /// </summary>
        /// <param name="registrantName"></param>
        /// <param name="inputDto"></param>
        /// <returns></returns>
        [Route("{registrantName}/contact/copy")]
        [HttpPost]
        [ValidateModel]
        [Audit("DomainRegistration", "CopyContact", "ExistingTldId", "")]
        public HttpResponseMessage CopyContact(string registrantName, CopyContactDto inputDto)
        {
            // Copies contacts for a registrant, identified by route name, according to the body
            // DTO. It requires DOMAIN_ADD and forwards the owner id from the context.
            return TryCatch(BuildApiResponse, () =>
            {
                _userPermTransaction.ValidateUserPermissionRights(ExecutionContext.ApiUserId.To<int>(), UserActions.DOMAIN_ADD);
                return _domainRegistrationTransaction.CopyContact(registrantName, ExecutionContext.Domain_OwnerId.To<int>(), inputDto,
                ExecutionContext.ApiUserId.To<int>(), ExecutionContext.CorrelationId.To<long>());

            });
        }

        /// <summary>    
        /// Check availability of the contacts under particular registrant for the domain extension(tldId)
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [Route("registrant/existence", Name = "CheckRegistrantExistence")]
        [HttpGet]
        public HttpResponseMessage CheckRegistrantExistence([FromUri] DomainRegistrantExistenceDto input)
        {
            // All inputs come from the query string through the DTO. The owner id from the context
            // scopes the existence check.
            return TryCatch(BuildApiResponse, () =>
            {
                _userPermTransaction.ValidateUserPermissionRights(ExecutionContext.ApiUserId.To<int>(), UserActions.DOMAIN_ADD);
                return _domainRegistrationTransaction.CheckRegistrantExistence(input, ExecutionContext.Domain_OwnerId.To<int>(),
                    ExecutionContext.ApiUserId.To<int>(), ExecutionContext.CorrelationId.To<long>());
            });
        }

        /// <summary>
        /// Get Auth Info Details
        /// </summary>
        /// <param name="registeredDomainId"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("{registeredDomainId:int:min(1)}/auth-info", Name = "GetAuthInfo")]
        public HttpResponseMessage GetAuthInfo(int registeredDomainId)
        {
            // Argument order is registered domain id, then owner id. This is the reverse of
            // ResetAuthInfo and VerifyAuthInfo, which take the owner id first.
            return TryCatch(BuildApiResponse, () =>
            {
                _userPermTransaction.ValidateUserPermissionRights(ExecutionContext.ApiUserId.To<int>(), UserActions.DOMAIN_ACCESS);
                return _domainRegistrationTransaction.GetAuthInfo(registeredDomainId, ExecutionContext.Domain_OwnerId.To<int>(),
                ExecutionContext.ApiUserId.To<int>(), ExecutionContext.CorrelationId.To<long>());

            });
        }
        /// <summary>
        /// Reset Auth Info
        /// </summary>
        /// <param name="registeredDomainId"></param>
        /// <returns></returns>
        [HttpPut]
        [Route("{registeredDomainId:int:min(1)}/auth-info/reset")]
        [Audit("DomainRegistration", "ResetAuthInfo", "registeredDomainId", "")]
        public HttpResponseMessage ResetAuthInfo(int registeredDomainId)
        {
            // A PUT with no body. The route id and the context ids are the only inputs, and the
            // owner id is passed before the domain id.
            return TryCatch(BuildApiResponse, () =>
            {
                _userPermTransaction.ValidateUserPermissionRights(ExecutionContext.ApiUserId.To<int>(), UserActions.DOMAIN_ACCESS);
                return _domainRegistrationTransaction.ResetAuthInfo(ExecutionContext.Domain_OwnerId.To<int>(), registeredDomainId,
                                                            ExecutionContext.ApiUserId.To<int>(),
                                                            ExecutionContext.CorrelationId.To<long>());

            });
        }
        /// <summary>
        /// Verify Auth Info
        /// </summary>
        /// <param name="registeredDomainId"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        [HttpPut]
        [Route("{registeredDomainId:int:min(1)}/auth-info/verify", Name = "VerifyAuthInfo")]
        public HttpResponseMessage VerifyAuthInfo(int registeredDomainId, DomainAuthInfoDto input)
        {
            // Owner id, domain id, then the body DTO. The body carries the auth info to verify and
            // is forwarded without any id match against the route.
            return TryCatch(BuildApiResponse, () =>
            {
                _userPermTransaction.ValidateUserPermissionRights(ExecutionContext.ApiUserId.To<int>(), UserActions.DOMAIN_ACCESS);
                return _domainRegistrationTransaction.VerifyAuthInfo(ExecutionContext.Domain_OwnerId.To<int>(), registeredDomainId, input,
                                                            ExecutionContext.ApiUserId.To<int>(),
                                                            ExecutionContext.CorrelationId.To<long>());

            });
        }

        /// <summary>
        /// Check Connectivity
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [HttpPut]
        [Audit("DomainRegistration", "CheckConnectivity", "", "")]
        [Route("reflex/connectivity")]
        public HttpResponseMessage CheckConnectivity(ConnectivityDto input)
        {
            // Only the API user id and correlation id are forwarded. The body DTO is bound but not
            // passed on, and no registration or owner id is involved.
            return TryCatch(BuildApiResponse, () =>
            {
                return _domainRegistrationTransaction.CheckConnectivity(ExecutionContext.ApiUserId.To<int>(),
                                                            ExecutionContext.CorrelationId.To<long>());

            });
        }

        /// <summary>
        /// Migrate Domain Registration Resources
        /// </summary>
        /// <param name="registrantId"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        [HttpPut]
        [Route("{registrantId:int:min(1)}/migrate")]
        [ValidateModel]
        [Audit("DomainRegistration", "MigrateDomains", "registrantId", "")]
        public HttpResponseMessage MigrateDomains(int registrantId, MigrateDomainRegistrationResourcesDto input)
        {
            return TryCatch(BuildApiResponse, () =>
            {
                // Shared by both lambdas below. It is written by migrateTask and read by
                // transferTask, and it stays empty until migration has finished.
                var registrantName = string.Empty;
                // Task.Factory.StartNew queues this work on the thread pool. The migration runs
                // first, then the registrant name is read so the transfer step can use it.
                var migrateTask = Task.Factory.StartNew(() =>
                    {
                        _domainRegistrationTransaction.MigrateDomains(ExecutionContext.Domain_OwnerId.To<int>(), registrantId, input,
                        ExecutionContext.ApiUserId.To<int>(), ExecutionContext.CorrelationId.To<long>());
                        registrantName = _domainRegistrationTransaction.GetRegestrantName(registrantId);
                    });

                // Starts in parallel but blocks at once on migrateTask, so the transfer always
                // sees migrated data and the registrantName written by the migration.
                var transferTask = Task.Factory.StartNew(() =>
                    {
                        // Wait also rethrows a migration failure as an AggregateException inside
                        // this task, so the transfer steps below never run after a failed
                        // migration.
                        migrateTask.Wait();
                        var regDomainRegistrants = _domainRegistrationTransaction.GetRegDomainRegistrants(ExecutionContext.Domain_OwnerId.To<int>(),
                            registrantId, ExecutionContext.ApiUserId.To<int>(), ExecutionContext.CorrelationId.To<long>());
                        // Each null or empty check ends the transfer quietly; the action still
                        // returns success with the input.
                        if (regDomainRegistrants != null && regDomainRegistrants.RegisteredDomains != null
                        && regDomainRegistrants.RegisteredDomains.Count > 0)
                        {
                            // Only the first registered domain on the source TLD is used. For
                            // example, if domains on TLDs 3, 5 and 5 come back and SourceTldId is
                            // 5, the first domain on 5 is used and the other is ignored.
                            var firstDomain = regDomainRegistrants.RegisteredDomains.FirstOrDefault(x => x.TldId == input.SourceTldId);
                            if (firstDomain != null)
                            {
                                // This overload takes a registered domain rather than the group
                                // built in AddDomain. Its resource policies supply the contact
                                // data to copy.
                                var groupDto = _domainRegistrationTransaction.GetRegistrantDetails( firstDomain, ExecutionContext.Domain_OwnerId.To<int>(),  ExecutionContext.ApiUserId.To<int>(),  
                                    ExecutionContext.CorrelationId.To<long>());
                                if (groupDto != null && groupDto.ResourcePolicies != null)
                                {
                                    foreach (var resourcePolicy in groupDto.ResourcePolicies)
                                    {
                                        // Each policy's contact resource is sent to
                                        // DestinationTldId under the registrant name fetched after
                                        // migration. If that name lookup returned empty, the empty
                                        // string is passed.
                                        _domainRegistrationTransaction.TransferRegistrantDetails(registrantName, ExecutionContext.Domain_OwnerId.To<int>(), resourcePolicy.Resource[ProvisioningDefaultsConstants.RESOURCE_TYPE_CONTACT], input.DestinationTldId,  ExecutionContext.ApiUserId.To<int>(), ExecutionContext.CorrelationId.To<long>());
                                    }
                                }
                            }
                        }
                    });
                // Blocks the request thread until both tasks finish. If either task faulted,
                // WaitAll throws AggregateException, which TryCatch receives.
                Task.WaitAll(migrateTask, transferTask);
                // Echoes the request DTO under result. Transaction outputs are not included, so
                // success means only that no exception escaped.
                return new { result = input };
            });
        }

        /// <summary>
        /// Migrate Contacts 
        /// </summary>
        /// <param name="registrantId"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        [HttpPut]
        [Route("{registrantId:int:min(1)}/contacts/migrate")]
        [ValidateModel]
        [Audit("DomainRegistration", "MigrateDomains", "registrantId", "")]
        public HttpResponseMessage MigrateContacts(int registrantId, MigrateDomainRegistrationContactsDto input)
        {
            return TryCatch(BuildApiResponse, () =>
            {

                // The contact migration starts at once on the thread pool. The request thread
                // continues to the TLD check below without waiting for it.
                var migrateTask = Task.Factory.StartNew(() =>
                {
                    _domainRegistrationTransaction.MigrateContacts(ExecutionContext.Domain_OwnerId.To<int>(), registrantId, input,
                    ExecutionContext.ApiUserId.To<int>(), ExecutionContext.CorrelationId.To<long>());
                  
                });
                
                //update contacts if the source or destination tld is com.uk
                if (input.SourceTldId.To<int>() == (int)ProvisioningDefaultExtensions.ComUk || input.DestinationTldId.To<int>() == (int)ProvisioningDefaultExtensions.ComUk)
                {
                    // Created only when the source or destination TLD id equals the ComUk value.
                    // The two tasks are not ordered, so TransferContacts may run before, during or
                    // after MigrateContacts.
                    var transferTask = Task.Factory.StartNew(() =>
                    {
                        _domainRegistrationTransaction.TransferContacts(ExecutionContext.Domain_OwnerId.To<int>(), registrantId,
                                input.DestinationTldId.To<int>(),   ExecutionContext.ApiUserId.To<int>(), 
                            ExecutionContext.CorrelationId.To<long>());
                    });
                    // Waits for both the migration and the transfer. A failure in either surfaces
                    // as AggregateException after both have completed.
                    Task.WaitAll(migrateTask, transferTask);
                }
                else
                {
                    // For other TLD pairs, only the migration is awaited. This has the same effect
                    // as migrateTask.Wait().
                    Task.WaitAll(migrateTask);
                }
                 
                // Returns the request DTO as the result, as MigrateDomains does. No migration
                // output is added.
                return new { result = input };
            });
        }
    }
}
