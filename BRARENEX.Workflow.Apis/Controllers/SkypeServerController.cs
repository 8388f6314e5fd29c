/*
 * Exposes Skype server administration over HTTP: connectivity checks, registrar pools and
 * application services, line URIs, federated and XMPP partner domains, user policies, policy
 * profiles and per-kind policy lists. Each action binds values from the route, query string or
 * body, hands them to the injected transactions and wraps the result in a 200 OK response, so the
 * real work and most failures live in those transactions. Some actions chain calls. The body-based
 * pool and service lookups run the connectivity check first and pass its server role id to
 * GetServices, and every action that assigns something to a user calls CheckUser before writing.
 * The only state is the set of readonly transaction references filled by the constructor.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using BRARENEX.Workflow.Apis.Attributes.Filters;
using BRARENEX.Workflow.Apis.Exceptions;
using BRARENEX.Workflow.Apis.Models.Skype;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;

namespace BRARENEX.Workflow.Apis.Controllers
{
    /// <summary>
    /// Every action here sits under the "skype-server" prefix and passes through the ValidateRights
    /// filter, so a new action gets both without declaring them.
    /// </summary>
    [RoutePrefix("skype-server")]
    [ValidateRights]
    public class SkypeServerController : BaseController
    {
        /// <summary>
        /// The service roles of the topology whose pools panel users are given.
        /// </summary>
        private const string Registrar = "Registrar";
        /// <summary>
        /// These strings are passed as the role argument to GetServices, GetUserServices and
        /// AssignServices2User. The registrar-pool and application-service action groups are built
        /// the same way and differ only in which of the two constants they pass, so a change to one
        /// group usually belongs in the other as well.
        /// </summary>
        private const string ApplicationServer = "ApplicationServer";

        /// <summary>
        /// Backs every line-uris route: add, list, details, delete and assignment to a user.
        /// </summary>
        private readonly ILineUriTransaction _lineUriTransaction;

        private readonly IServersTransaction _serversTransaction;

        /// <summary>
        /// This field and the other per-kind policy transactions below each serve one region of
        /// this controller through List, Add, Update and Delete. None of them is shared across
        /// regions.
        /// </summary>
        private readonly ISkypeArchivingPolicyTransaction _skypeArchivingPolicyTransaction;

        private readonly ISkypeConferencingPolicyTransaction _skypeConferencingPolicyTransaction;

        private readonly ISkypeDialPlanPolicyTransaction _skypeDialPlanPolicyTransaction;

        private readonly ISkypeExternalAccessPolicyTransaction _skypeExternalAccessPolicyTransaction;

        private readonly ISkypeFederatedDomainTransaction _skypeFederatedDomainTransaction;

        private readonly ISkypeLocationPolicyTransaction _skypeLocationPolicyTransaction;

        private readonly ISkypeMeetingConfigurationTransaction _skypeMeetingConfigurationTransaction;

        private readonly ISkypeMobilityPolicyTransaction _skypeMobilityPolicyTransaction;

        private readonly ISkypePersistanChatPolicyTransaction _skypePersistanChatPolicyTransaction;

        private readonly ISkypePinPolicyTransaction _skypePinPolicyTransaction;

        /// <summary>
        /// Handles the links between policy profiles and users. The profile transaction just below
        /// handles the profiles themselves.
        /// </summary>
        private readonly ISkypePolicyProfiles2UserTransaction _skypePolicyProfile2UserTransaction;

        private readonly ISkypePolicyProfileTransaction _skypePolicyProfileTransaction;

        /// <summary>
        /// Used by more actions than any other dependency: the connectivity check, pool and service
        /// lookups and assignments, time zones, user policies and PSTN usage.
        /// </summary>
        private readonly ISkypeServerTransaction _skypeServerTransaction;

        private readonly ISkypeVoicePolicyTransaction _skypeVoicePolicyTransaction;

        private readonly ISkypeXmppFederatedPartnerTransaction _skypeXmppFederatedPartnerTransaction;
        private readonly IUserPermissionsTransaction _userPermissionsTransaction;

        /// <summary>
        /// Read only by CheckUser, to confirm that a user exists before an assignment.
        /// </summary>
        private readonly IUserTransaction _userTransaction;


        /// <summary>
        /// All nineteen collaborators come in through the constructor and are resolved by the
        /// container. The parameter order differs from the field order, so match new dependencies
        /// by type, not by position.
        /// </summary>
        public SkypeServerController(
            ISkypeServerTransaction skypeServerTransaction,
            IServersTransaction serversTransaction,
            ILineUriTransaction lineUriTransaction,
            IUserPermissionsTransaction userPermTransaction,
            ISkypeFederatedDomainTransaction federatedDomainTransaction,
            ISkypePolicyProfileTransaction skypePolicyProfileTransaction,
            ISkypePolicyProfiles2UserTransaction policyProfiles2UserTransaction,
            IUserTransaction userTransaction,
            ISkypeXmppFederatedPartnerTransaction skypeXmppFederatedPartnerTransaction,
            ISkypeDialPlanPolicyTransaction dialPlanPolicyTransaction, ISkypeVoicePolicyTransaction skypeVoicePolicyTransaction,
            ISkypePersistanChatPolicyTransaction persistanChatPolicyTransaction, ISkypeMobilityPolicyTransaction mobilityPolicyTransaction, ISkypePinPolicyTransaction pinPolicyTransaction,
            ISkypeLocationPolicyTransaction locationPolicyTransaction, ISkypeConferencingPolicyTransaction conferencingPolicyTransaction, ISkypeArchivingPolicyTransaction archivingPolicyTransaction,
            ISkypeExternalAccessPolicyTransaction externalAccessPolicyTransaction, ISkypeMeetingConfigurationTransaction meetingConfigurationTransaction)
        {
            // Each argument is stored once here, and no action reassigns a field afterwards, so
            // every request handled by this instance sees the same collaborators.
            _skypeServerTransaction = skypeServerTransaction;
            _serversTransaction = serversTransaction;
            _lineUriTransaction = lineUriTransaction;
            _userPermissionsTransaction = userPermTransaction;
            _skypePolicyProfileTransaction = skypePolicyProfileTransaction;
            _skypeFederatedDomainTransaction = federatedDomainTransaction;
            _skypePolicyProfile2UserTransaction = policyProfiles2UserTransaction;
            _userTransaction = userTransaction;
            _skypeXmppFederatedPartnerTransaction = skypeXmppFederatedPartnerTransaction;

            // From here down, each assignment feeds one of the policy regions further on, in the
            // same order as those regions appear.
            _skypeDialPlanPolicyTransaction = dialPlanPolicyTransaction;
            _skypeVoicePolicyTransaction = skypeVoicePolicyTransaction;
            _skypePersistanChatPolicyTransaction = persistanChatPolicyTransaction;
            _skypeMobilityPolicyTransaction = mobilityPolicyTransaction;
            _skypePinPolicyTransaction = pinPolicyTransaction;
            _skypeLocationPolicyTransaction = locationPolicyTransaction;
            _skypeConferencingPolicyTransaction = conferencingPolicyTransaction;
            _skypeArchivingPolicyTransaction = archivingPolicyTransaction;
            _skypeExternalAccessPolicyTransaction = externalAccessPolicyTransaction;
            _skypeMeetingConfigurationTransaction = meetingConfigurationTransaction;
        }

        /// <summary>
        /// Connection settings arrive in the request body rather than as a stored server role id,
        /// which is why this lookup is a POST and not a GET.
        /// </summary>
        [HttpPost]
        [Route("connect", Name = "CheckSkypeServerConnectivity")]
        public HttpResponseMessage CheckSkypeServerConnectivity(SkypeSettingsDto skypeSettings)
        {
            // The returned id is wrapped in an anonymous object, so the JSON body is an object
            // with a ServerRoleId property rather than a bare number. Clients that read the id
            // must look for that property.
            return Request.CreateResponse(HttpStatusCode.OK, new { ServerRoleId = _skypeServerTransaction.CheckSkypeServerConnectivity(skypeSettings) });
        }

        /// <summary>
        /// Lets a caller list registrar pools for settings that have not been stored. The settings
        /// are checked first, and the server role id that comes back drives the pool lookup.
        /// </summary>
        [HttpPost]
        [Route("registrar-pools")]
        public HttpResponseMessage GetRegistrarPools(SkypeSettingsDto skypeSettings)
        {
            // C# evaluates the inner connectivity call before GetServices. If that check throws,
            // GetServices is never reached and no pool list is produced.
            return Request.CreateResponse(HttpStatusCode.OK, _skypeServerTransaction.GetServices(_skypeServerTransaction.CheckSkypeServerConnectivity(skypeSettings), Registrar));
        }

        /// <summary>
        /// min(1) is a route constraint, so a serverRoleId of 0 or below matches no route and never
        /// reaches this action. Without an int constraint, min alone decides whether the segment
        /// matches.
        /// </summary>
        [HttpGet]
        [Route("{serverRoleId:min(1)}/registrar-pools", Name = "GetServerRegistrarPools")]
        public HttpResponseMessage GetServerRegistrarPools(int serverRoleId)
        {
            // This is the stored-id variant of the lookup above. It skips the connectivity check
            // and passes the route id straight to GetServices.
            return Request.CreateResponse(HttpStatusCode.OK, _skypeServerTransaction.GetServices(serverRoleId, Registrar));
        }

        /// <summary>
        /// The route name lets other code build links to this action, so renaming it breaks those
        /// lookups.
        /// </summary>
        [HttpGet]
        [Route("{serverRoleId:min(1)}/registrar-pool-site", Name = "GetRegistrarPoolSite")]
        public HttpResponseMessage GetRegistrarPoolSite(int serverRoleId)
        {
            // Delegates directly. What the site result holds for a role with no registrar pool is
            // decided by the transaction.
            return Request.CreateResponse(HttpStatusCode.OK, _skypeServerTransaction.GetRegistrarPoolSites(serverRoleId));
        }

        /// <summary>
        /// userId accepts 0 here (min(0)), while the assign routes require 1 or more. The search
        /// DTO binds from the query string because [FromUri] overrides the default body binding for
        /// complex types, and a GET carries no body.
        /// </summary>
        [HttpGet]
        [Route("{serverRoleId:int:min(1)}/registrar-pools/{userId:int:min(0)}")]
        public HttpResponseMessage GetUserAssignedServerPools([FromUri] UserServerPoolSearchDto searchDto,
            int serverRoleId, int userId = 0)
        {
            // A null searchDto becomes a null search term instead of a dereference. A userId of 0
            // is passed on unchanged, and GetUserServices decides what 0 means.
            return Request.CreateResponse(HttpStatusCode.OK, _skypeServerTransaction.GetUserServices(Registrar, serverRoleId, userId, searchDto == null ? null : searchDto.SearchTerm));
        }

        /// <summary>
        /// The third Audit argument is the string "userId", which matches the action parameter by
        /// name. Renaming the parameter without updating the attribute breaks that link.
        /// </summary>
        [HttpPost]
        [Route("registrar-pools/{userId:int:min(1)}/assign")]
        [ValidateModel]
        [Audit("SkypeServer", "AssignServerPools2User", "userId")]
        public HttpResponseMessage AssignServerPools2User(int userId, AssignSkypeServerPoolListDto input)
        {
            // The user must be resolved before AssignServices2User runs. Removing this call would
            // hand an unknown id straight to the write.
            CheckUser(userId);
            // The response body is whatever AssignServices2User returns, not a fresh read of the
            // user's pools.
            return Request.CreateResponse(HttpStatusCode.OK, _skypeServerTransaction.AssignServices2User(Registrar, userId, input));
        }

        /// <summary>
        /// Time zones are looked up for the stored server role only. No settings-in-body variant
        /// exists here.
        /// </summary>
        [HttpGet]
        [Route("{serverRoleId:min(1)}/time-zones", Name = "GetServerTimeZones")]
        public HttpResponseMessage GetServerTimeZones(int serverRoleId)
        {
            return Request.CreateResponse(HttpStatusCode.OK, _skypeServerTransaction.GetServerTimeZones(serverRoleId));
        }

        /// <summary>
        /// "input.LineURI" is a property path into the bound DTO. It has to follow both the
        /// parameter name "input" and the DTO property name exactly.
        /// </summary>
        [HttpPost]
        [Route("line-uris")]
        [ValidateModel]
        [Audit("SkypeServer", "AddLineUri", "", "input.LineURI")]
        public HttpResponseMessage AddLineUri(LineUriDto input)
        {
            // ValidateModel is applied to this action and runs before the body, so the transaction
            // only sees input that passed that filter.
            return Request.CreateResponse(HttpStatusCode.OK, _lineUriTransaction.AddLineUri(input));
        }

        /// <summary>
        /// LineUriSearchDto is read from the query string, so its filters arrive as URL parameters.
        /// </summary>
        [HttpGet]
        [Route("line-uris")]
        public HttpResponseMessage ListUserLineUris([FromUri]LineUriSearchDto searchDetails)
        {
            // If the binder supplies no object, a new empty LineUriSearchDto takes its place, so
            // ListUserLineUris always receives a non-null argument.
            return Request.CreateResponse(HttpStatusCode.OK, _lineUriTransaction.ListUserLineUris(searchDetails ?? new LineUriSearchDto()));
        }
        /// <summary>
        /// Named route. Renaming "GetLineUriDetails" breaks any link built from that name.
        /// </summary>
        [HttpGet]
        [Route("line-uris/{lineUriId:int:min(1)}", Name = "GetLineUriDetails")]
        public HttpResponseMessage GetLineUriDetails(int lineUriId)
        {
            // The lineUriId route constraint lets only ids of 1 or more through. Handling an id
            // that matches no record is left to GetLineUriDetails.
            return Request.CreateResponse(HttpStatusCode.OK, _lineUriTransaction.GetLineUriDetails(lineUriId));
        }

        /// <summary>
        /// The delete action answers 200 with no body. A missing or failed delete can only reach
        /// the caller as an exception from DeleteLineUri.
        /// </summary>
        [HttpDelete]
        [Route("line-uris/{lineUriId:int:min(1)}")]
        public HttpResponseMessage DeleteLineUri(int lineUriId)
        {
            _lineUriTransaction.DeleteLineUri(lineUriId);
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        [HttpPost]
        [Route("line-uris/{userId:int:min(1)}/assign")]
        [ValidateModel]
        [Audit("SkypeServer", "AssignLineUri2User", "userId")]
        public HttpResponseMessage AssignLineUri2User(int userId, AssignLineUriListDto input)
        {
            // Runs before AssignLineUri2User so an unknown user stops the request before any line
            // URI is assigned.
            CheckUser(userId);
            // The route's userId and the body's list are passed separately, and the transaction
            // combines them.
            return Request.CreateResponse(HttpStatusCode.OK, _lineUriTransaction.AssignLineUri2User(userId, input));
        }

        /// <summary>
        /// "input.DomainName" names a DTO property, so renaming either the parameter or the
        /// property must be mirrored in this attribute.
        /// </summary>
        [HttpPost]
        [Route("{serverRoleId:min(1)}/federated-domains")]
        [ValidateModel]
        [Audit("SkypeServer", "AddFederatedDomain", "serverRoleId", "input.DomainName")]
        public HttpResponseMessage AddFederatedDomain(int serverRoleId, SkypeFederatedDomainDto input)
        {
            // The route id overwrites any ServerRoleId sent in the body, so the path decides the
            // target. For example, a POST to 5/federated-domains whose body says 9 adds the domain
            // under role 5.
            input.ServerRoleId = serverRoleId;
            return Request.CreateResponse(HttpStatusCode.OK, _skypeFederatedDomainTransaction.Add(input));
        }

        /// <summary>
        /// domainName takes the whole last path segment. The DeleteSkypeFederatedDomainDto is
        /// filled from the query string, not the body.
        /// </summary>
        [HttpDelete]
        [Route("{serverRoleId:min(1)}/federated-domains/{domainName}")]
        [ValidateModel]
        [Audit("SkypeServer", "DeleteFederatedDomain", "", "domainName")]
        public HttpResponseMessage DeleteFederatedDomain(int serverRoleId, string domainName, [FromUri] DeleteSkypeFederatedDomainDto input)
        {
            // Delete is given only the route's serverRoleId and domainName, and success returns
            // 200 with no content.
            _skypeFederatedDomainTransaction.Delete(serverRoleId, domainName);
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        [HttpGet]
        [Route("{serverRoleId:min(1)}/federated-domains")]
        [ValidateModel]
        [Audit("SkypeServer", "GetFederatedDomains", "", "")]
        public HttpResponseMessage GetFederatedDomains(int serverRoleId)
        {
            // Lists the federated domains stored for the role in the path.
            return Request.CreateResponse(HttpStatusCode.OK, _skypeFederatedDomainTransaction.List(serverRoleId));
        }

        /// <summary>
        /// userId may be 0 on this read route, while the matching assign route needs 1 or more.
        /// </summary>
        [HttpGet]
        [Route("{serverRoleId:int:min(1)}/user-policies/{userId:int:min(0)}")]
        public HttpResponseMessage GetSkypeUserPolicies(int serverRoleId, int userId)
        {
            // userId is passed unchanged, including 0, and GetSkypeUserPolicies decides what a 0
            // lookup returns.
            return Request.CreateResponse(HttpStatusCode.OK, _skypeServerTransaction.GetSkypeUserPolicies(serverRoleId, userId));
        }

        [HttpPost]
        [Route("user-policies/{userId:int:min(1)}/assign")]
        [ValidateModel]
        [Audit("SkypeServer", "AssignSkypeUserPolicies2User", "userId")]
        public HttpResponseMessage AssignSkypeUserPolicies2User(int userId, AssignSkypeUserPolicyListDto input)
        {
            // The user check comes first, before the two policy reads and the possible write
            // below.
            CheckUser(userId);
            // The current policies are read with input.ServerRoleId from the body, not from the
            // route, which has no server role segment. The assignment runs only when the stored
            // and requested sets differ.
            if (AreSkypeUserPoliciesModified(_skypeServerTransaction.GetSkypeUserPolicies(input.ServerRoleId, userId), input))
            {
                // Skipping this call when nothing changed avoids a write for a request that
                // repeats the current assignment.
                _skypeServerTransaction.AssignSkypeUserPolicies2User(userId, input);
            }
            // Re-reads after the possible write so the response shows the stored state rather than
            // echoing the request. This read also runs when no write happened.
            return Request.CreateResponse(HttpStatusCode.OK, _skypeServerTransaction.GetSkypeUserPolicies(input.ServerRoleId, userId));
        }

        /// <summary>
        /// Turns every policy on both sides into a "Kind:Name" key, sorts each key list and
        /// compares the two in order. Order in the request therefore does not count, but repeated
        /// entries do.
        /// </summary>
        private bool AreSkypeUserPoliciesModified(SkypeUserPoliciesListDto currentPolicies, AssignSkypeUserPolicyListDto requestedPolicies)
        {
            // Current [Voice:A, Pin:B] and requested [Pin:B, Voice:A] both sort to
            // ["Pin:B","Voice:A"], so SequenceEqual is true and the result is false. Requested
            // [Pin:B, Pin:B, Voice:A] has three keys against two, so the result is true.
            return !currentPolicies.Policies.Select(p => p.Kind + ":" + p.Name).OrderBy(p => p).SequenceEqual(requestedPolicies.Policies.Select(p => p.Kind + ":" + p.Name).OrderBy(p => p));
        }

        /// <summary>
        /// The int constraint on skypePolicyProfileId keeps this route apart from the bare
        /// "user-policy-profiles/assign" used by the list and add actions.
        /// </summary>
        [HttpGet]
        [Route("user-policy-profiles/assign/{skypePolicyProfileId:int:min(1)}", Name = "GetSkypePolicyProfile2UsersList")]
        public HttpResponseMessage GetSkypePolicyProfile2UsersList(int skypePolicyProfileId)
        {
            // The details call's return value is not used. It runs before the listing, so any
            // exception it raises for this id ends the request before
            // ListSkypePolicyProfiles2Users is called.
            _skypePolicyProfileTransaction.GetSkypePolicyProfileDetails(skypePolicyProfileId);
            // The list is filtered by the profile id with 0 in the user slot.
            // ListAllSkypePolicyProfiles2Users below does the reverse, passing 0 for the profile
            // and a user id.
            return Request.CreateResponse(HttpStatusCode.OK, _skypePolicyProfile2UserTransaction.ListSkypePolicyProfiles2Users(skypePolicyProfileId, 0));
        }

        [HttpPost]
        [Route("user-policy-profiles/assign")]
        [ValidateModel]
        [Audit("SkypeServer", "AddSkypePolicyProfile2User")]
        public HttpResponseMessage AddSkypePolicyProfile2User(SkypePolicyProfile2UsersDto profile2UsersDto)
        {
            // Unlike the other assign actions, the user id here comes from the body DTO, so
            // CheckUser checks profile2UsersDto.UserId.
            CheckUser(profile2UsersDto.UserId);
            // Returns the transaction's result for the new profile-user link.
            return Request.CreateResponse(HttpStatusCode.OK, _skypePolicyProfile2UserTransaction.AddSkypePolicyProfile2User(profile2UsersDto));
        }

        /// <summary>
        /// The route "user-policy-profiles/assign" is shared with the POST above, and the HTTP verb
        /// alone separates the two actions.
        /// </summary>
        [HttpGet]
        [Route("user-policy-profiles/assign")]
        public HttpResponseMessage ListAllSkypePolicyProfiles2Users([FromUri] SkypePolicyProfile2UsersSearchDto searchDetails)
        {
            // A null search object or an omitted UserId both become user id 0, and the profile
            // slot is always 0 here.
            return Request.CreateResponse(HttpStatusCode.OK, _skypePolicyProfile2UserTransaction.ListSkypePolicyProfiles2Users(0, searchDetails == null ? 0 : searchDetails.UserId));
        }

        /// <summary>
        /// Both ids sit in the path and each must be 1 or more, so a request missing either segment
        /// matches no route.
        /// </summary>
        [HttpDelete]
        [Route("user-policy-profiles/assign/{policyProfileId:int:min(1)}/{userId:int:min(1)}")]
        [Audit("SkypeServer", "DeleteSkypePolicyProfile2User")]
        public HttpResponseMessage DeleteSkypePolicyProfile2User(int policyProfileId, int userId)
        {
            // Removes one profile-user link identified by both ids. No CheckUser runs first, so an
            // unknown user is left to the transaction.
            _skypePolicyProfile2UserTransaction.DeleteSkypePolicyProfile2User(policyProfileId, userId);
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>
        /// The int constraint stops GET "user-policy-profiles/assign" from matching here, because
        /// "assign" is not an integer. Without it, the two GET routes would collide.
        /// </summary>
        [HttpGet]
        [Route("user-policy-profiles/{skypePolicyProfileId:int:min(1)}", Name = "GetSkypePolicyProfileDetails")]
        public HttpResponseMessage GetSkypePolicyProfileDetails(int skypePolicyProfileId)
        {
            // The same details call that GetSkypePolicyProfile2UsersList makes, but here its
            // result is returned.
            return Request.CreateResponse(HttpStatusCode.OK, _skypePolicyProfileTransaction.GetSkypePolicyProfileDetails(skypePolicyProfileId));
        }

        /// <summary>
        /// "profileDto.ProfileName" follows the parameter name "profileDto", and the two must
        /// change together.
        /// </summary>
        [HttpPost]
        [Route("user-policy-profiles")]
        [ValidateModel]
        [Audit("SkypeServer", "AddSkypePolicyProfile", "", "profileDto.ProfileName")]
        public HttpResponseMessage AddSkypePolicyProfile(SkypePolicyProfileDto profileDto)
        {
            // Returns whatever AddSkypePolicyProfile produces for the new profile.
            return Request.CreateResponse(HttpStatusCode.OK, _skypePolicyProfileTransaction.AddSkypePolicyProfile(profileDto));
        }

        /// <summary>
        /// Search filters bind from the query string through [FromUri].
        /// </summary>
        [HttpGet]
        [Route("user-policy-profiles")]
        public HttpResponseMessage ListAllSkypePolicyProfiles([FromUri]SkypePolicyProfileSearchDto searchDetails)
        {
            // Uses the same null fallback as the line-uri listing, so the transaction never
            // receives a null search object.
            return Request.CreateResponse(HttpStatusCode.OK, _skypePolicyProfileTransaction.ListAllSkypePolicyProfiles(searchDetails ?? new SkypePolicyProfileSearchDto()));
        }

        [HttpDelete]
        [Route("user-policy-profiles/{policyProfileId:int:min(1)}")]
        [Audit("SkypeServer", "DeleteSkypePolicyProfile")]
        public HttpResponseMessage DeleteSkypePolicyProfile(int policyProfileId)
        {
            // Deletes the profile by id and answers 200 with no body.
            _skypePolicyProfileTransaction.DeleteSkypePolicyProfile(policyProfileId);
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>
        /// This action uses POST for the same reason as the connect and registrar-pool lookups: the
        /// settings travel in the body.
        /// </summary>
        [HttpPost]
        [Route("application-services")]
        public HttpResponseMessage GetApplicationServices(SkypeSettingsDto skypeSettings)
        {
            // This is the same two-step chain as GetRegistrarPools, with ApplicationServer as the
            // role. The connectivity check still runs first and its id feeds GetServices.
            return Request.CreateResponse(HttpStatusCode.OK, _skypeServerTransaction.GetServices(_skypeServerTransaction.CheckSkypeServerConnectivity(skypeSettings), ApplicationServer));
        }

        [HttpGet]
        [Route("{serverRoleId:min(1)}/application-services", Name = "GetServerApplicationServices")]
        public HttpResponseMessage GetServerApplicationServices(int serverRoleId)
        {
            // This is the stored-id counterpart of the action above, with no connectivity check.
            return Request.CreateResponse(HttpStatusCode.OK, _skypeServerTransaction.GetServices(serverRoleId, ApplicationServer));
        }

        /// <summary>
        /// This route follows the same rules as the registrar-pool lookup: userId may be 0, and the
        /// search DTO comes from the query string.
        /// </summary>
        [HttpGet]
        [Route("{serverRoleId:int:min(1)}/application-services/{userId:int:min(0)}")]
        public HttpResponseMessage GetUserAssignedApplicationServices([FromUri] UserServerApplicationServiceSearchDto searchDto,
            int serverRoleId, int userId = 0)
        {
            // searchDto is null-guarded as in the registrar variant, and userId 0 is passed
            // through as is.
            return Request.CreateResponse(HttpStatusCode.OK, _skypeServerTransaction.GetUserServices(ApplicationServer, serverRoleId, userId, searchDto == null ? null : searchDto.SearchTerm));
        }

        [HttpPost]
        [Route("application-services/{userId:int:min(1)}/assign")]
        [ValidateModel]
        [Audit("SkypeServer", "AssignApplicationServices2User", "userId")]
        public HttpResponseMessage AssignApplicationServices2User(int userId, AssignSkypeApplicationServiceListDto input)
        {
            // Checks the user before AssignServices2User writes the application-service
            // assignment.
            CheckUser(userId);
            // The same transaction method as the registrar assignment, with the ApplicationServer
            // constant as the role.
            return Request.CreateResponse(HttpStatusCode.OK, _skypeServerTransaction.AssignServices2User(ApplicationServer, userId, input));
        }

        #region skype xmpp-federated-partners


        /// <summary>
        /// The list action shares the "xmpp" base with add and update. It is told apart from them
        /// by the HTTP verb and by its serverRoleId segment.
        /// </summary>
        [HttpGet]
        [Route("xmpp/{serverRoleId:int:min(1)}")]
        public HttpResponseMessage ListSkypeXmppFederatedPartners(int serverRoleId)
        {
            // Lists the XMPP partners stored under the path's server role.
            return Request.CreateResponse(HttpStatusCode.OK, _skypeXmppFederatedPartnerTransaction.List(serverRoleId));
        }

        /// <summary>
        /// "dto.DomainName" is resolved against the parameter named dto, and renaming the parameter
        /// must be mirrored here.
        /// </summary>
        [HttpPost]
        [Route("xmpp")]
        [Audit("SkypeServer", "AddSkypeXmppFederatedPartners", "", "dto.DomainName")]
        public HttpResponseMessage AddSkypeXmppFederatedPartners(SkypeXmppFederatedPartnerDto dto)
        {
            // The body DTO alone identifies what is added. The route carries no server role id.
            return Request.CreateResponse(HttpStatusCode.OK, _skypeXmppFederatedPartnerTransaction.Add(dto));
        }

        /// <summary>
        /// Add and update share the route "xmpp", and the verb chooses between them: POST adds, PUT
        /// updates.
        /// </summary>
        [HttpPut]
        [Route("xmpp")]
        [Audit("SkypeServer", "UpdateSkypeXmppFederatedPartners", "", "dto.DomainName")]
        public HttpResponseMessage UpdateSkypeXmppFederatedPartners(SkypeXmppFederatedPartnerDto dto)
        {
            // Returns Update's result, which is built from the body only.
            return Request.CreateResponse(HttpStatusCode.OK, _skypeXmppFederatedPartnerTransaction.Update(dto));
        }


        /// <summary>
        /// Here both serverRoleId and domainName are named in Audit, and both must keep these exact
        /// parameter names.
        /// </summary>
        [HttpDelete]
        [Route("xmpp/{serverRoleId:int:min(1)}/{domainName}")]
        [Audit("SkypeServer", "DeleteSkypeXmppFederatedPartner", "serverRoleId", "domainName")]
        public HttpResponseMessage DeleteSkypeXmppFederatedPartner(int serverRoleId, string domainName)
        {
            // domainName is the last path segment and is passed to Delete unchanged.
            _skypeXmppFederatedPartnerTransaction.Delete(serverRoleId, domainName);
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        #endregion skype xmpp-federated-partners


        #region skype dialplan-policy

        /// <summary>
        /// Every policy region below follows this same pattern. GET lists policies by serverRoleId
        /// in the path, POST adds and PUT updates from a body DTO at the bare route, and DELETE
        /// takes serverRoleId and the policy name as path segments.
        /// </summary>
        [HttpGet]
        [Route("dial-plan-policy/{serverRoleId:int:min(1)}")]
        public HttpResponseMessage ListSkypeDialPlanPolicies(int serverRoleId)
        {
            // Lists dial-plan policies for the role in the path.
            return Request.CreateResponse(HttpStatusCode.OK, _skypeDialPlanPolicyTransaction.List(serverRoleId));
        }

        /// <summary>
        /// Takes the whole policy from the body. The route supplies no server role id.
        /// </summary>
        [HttpPost]
        [Route("dial-plan-policy")]
        [Audit("SkypeServer", "AddSkypeDialPlanPolicy", "", "dto.Name")]
        public HttpResponseMessage AddSkypeDialPlanPolicy(SkypeDialPlanPolicyDto dto)
        {
            // Add's return value becomes the response body.
            return Request.CreateResponse(HttpStatusCode.OK, _skypeDialPlanPolicyTransaction.Add(dto));
        }

        [HttpPut]
        [Route("dial-plan-policy")]
        [Audit("SkypeServer", "UpdateSkypeDialPlanPolicy", "", "dto.Name")]
        public HttpResponseMessage UpdateSkypeDialPlanPolicy(SkypeDialPlanPolicyDto dto)
        {
            // Update receives the same DTO type as Add, so both use one body shape.
            return Request.CreateResponse(HttpStatusCode.OK, _skypeDialPlanPolicyTransaction.Update(dto));
        }

        /// <summary>
        /// policyName is bound from its path segment and is also the value named in the Audit
        /// attribute.
        /// </summary>
        [HttpDelete]
        [Route("dial-plan-policy/{serverRoleId:int:min(1)}/{policyName}")]
        [Audit("SkypeServer", "DeleteSkypeDialPlanPolicy", "serverRoleId", "policyName")]
        public HttpResponseMessage DeleteSkypeDialPlanPolicy(int serverRoleId, string policyName)
        {
            // In this region's Audit, serverRoleId is named as the third argument, while most of
            // the later policy deletes pass an empty string there.
            _skypeDialPlanPolicyTransaction.Delete(serverRoleId, policyName);
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        #endregion


        #region skype voice-policy
        /// <summary>
        /// The voice-policy routes use VoicePolicyDto for both add and update, and "dto.Name" in
        /// Audit depends on that property name.
        /// </summary>
        [HttpGet]
        [Route("voice-policy/{serverRoleId:int:min(1)}")]
        public HttpResponseMessage ListSkypeVoicePolicies(int serverRoleId)
        {
            // Reads voice policies through the voice transaction, keyed by the role in the path.
            return Request.CreateResponse(HttpStatusCode.OK, _skypeVoicePolicyTransaction.List(serverRoleId));
        }

        [HttpPost]
        [Route("voice-policy")]
        [Audit("SkypeServer", "AddSkypeVoicePolicy", "", "dto.Name")]
        public HttpResponseMessage AddSkypeVoicePolicy(VoicePolicyDto dto)
        {
            // Add and Update below both take VoicePolicyDto.
            return Request.CreateResponse(HttpStatusCode.OK, _skypeVoicePolicyTransaction.Add(dto));
        }

        [HttpPut]
        [Route("voice-policy")]
        [Audit("SkypeServer", "UpdateSkypeVoicePolicy", "", "dto.Name")]
        public HttpResponseMessage UpdateSkypeVoicePolicy(VoicePolicyDto dto)
        {
            // PUT on the same route as POST. The verb alone picks update.
            return Request.CreateResponse(HttpStatusCode.OK, _skypeVoicePolicyTransaction.Update(dto));
        }

        /// <summary>
        /// The Audit here passes an empty third argument and names only policyName, unlike the
        /// dial-plan delete, which also names serverRoleId.
        /// </summary>
        [HttpDelete]
        [Route("voice-policy/{serverRoleId:int:min(1)}/{policyName}")]
        [Audit("SkypeServer", "DeleteSkypeVoicePolicy", "", "policyName")]
        public HttpResponseMessage DeleteSkypeVoicePolicy(int serverRoleId, string policyName)
        {
            // The path's serverRoleId and policyName go to Delete, and success returns an empty
            // 200.
            _skypeVoicePolicyTransaction.Delete(serverRoleId, policyName);
            return Request.CreateResponse(HttpStatusCode.OK);
        }


        #endregion



        #region skype persistant-chat-policy

        /// <summary>
        /// The route segment is spelled "persistant-chat-policy", and clients must use that exact
        /// spelling.
        /// </summary>
        [HttpGet]
        [Route("persistant-chat-policy/{serverRoleId:int:min(1)}")]
        public HttpResponseMessage ListSkypePersistantChatPolicies(int serverRoleId)
        {
            // The transaction field is _skypePersistanChatPolicyTransaction, while the DTO type
            // below is PersistentChatPolicyDto, so searches for one spelling miss the other.
            return Request.CreateResponse(HttpStatusCode.OK, _skypePersistanChatPolicyTransaction.List(serverRoleId));
        }

        [HttpPost]
        [Route("persistant-chat-policy")]
        [Audit("SkypeServer", "AddSkypePersistantChat", "", "dto.Name")]
        public HttpResponseMessage AddSkypePersistantChat(PersistentChatPolicyDto dto)
        {
            // Add takes PersistentChatPolicyDto from the body.
            return Request.CreateResponse(HttpStatusCode.OK, _skypePersistanChatPolicyTransaction.Add(dto));
        }

        [HttpPut]
        [Route("persistant-chat-policy")]
        [Audit("SkypeServer", "UpdateSkypePersistantChat", "", "dto.Name")]
        public HttpResponseMessage UpdateSkypePersistantChat(PersistentChatPolicyDto dto)
        {
            // Update uses the same DTO and the same route as Add. The verb selects the action.
            return Request.CreateResponse(HttpStatusCode.OK, _skypePersistanChatPolicyTransaction.Update(dto));
        }


        /// <summary>
        /// The delete route keeps the "persistant" spelling of the list route.
        /// </summary>
        [HttpDelete]
        [Route("persistant-chat-policy/{serverRoleId:int:min(1)}/{policyName}")]
        [Audit("SkypeServer", "DeleteSkypePersistantChat", "", "policyName")]
        public HttpResponseMessage DeleteSkypePersistantChat(int serverRoleId, string policyName)
        {
            // Deletes by role and policy name and returns no content.
            _skypePersistanChatPolicyTransaction.Delete(serverRoleId, policyName);
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        #endregion

        #region skype Mobility

        /// <summary>
        /// Lists mobility policies for the path's server role.
        /// </summary>
        [HttpGet]
        [Route("mobility-policy/{serverRoleId:int:min(1)}")]
        public HttpResponseMessage ListSkypeMobilityPolicies(int serverRoleId)
        {
            return Request.CreateResponse(HttpStatusCode.OK, _skypeMobilityPolicyTransaction.List(serverRoleId));
        }

        [HttpPost]
        [Route("mobility-policy")]
        [Audit("SkypeServer", "AddSkypeMobility", "", "dto.Name")]
        public HttpResponseMessage AddSkypeMobility(MobilityPolicyDto dto)
        {
            // MobilityPolicyDto comes from the body. The role it applies to is not taken from the
            // route.
            return Request.CreateResponse(HttpStatusCode.OK, _skypeMobilityPolicyTransaction.Add(dto));
        }

        [HttpPut]
        [Route("mobility-policy")]
        [Audit("SkypeServer", "UpdateSkypeMobility", "", "dto.Name")]
        public HttpResponseMessage UpdateSkypeMobility(MobilityPolicyDto dto)
        {
            // PUT counterpart of the add above on the same route.
            return Request.CreateResponse(HttpStatusCode.OK, _skypeMobilityPolicyTransaction.Update(dto));
        }


        [HttpDelete]
        [Route("mobility-policy/{serverRoleId:int:min(1)}/{policyName}")]
        [Audit("SkypeServer", "DeleteSkypeMobility", "", "policyName")]
        public HttpResponseMessage DeleteSkypeMobility(int serverRoleId, string policyName)
        {
            // Deletes the named mobility policy under the path's role.
            _skypeMobilityPolicyTransaction.Delete(serverRoleId, policyName);
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        #endregion

        #region skype pin-policy
        /// <summary>
        /// Lists PIN policies for the path's server role.
        /// </summary>
        [HttpGet]
        [Route("pin-policy/{serverRoleId:int:min(1)}")]
        public HttpResponseMessage ListSkypePinPolicies(int serverRoleId)
        {
            return Request.CreateResponse(HttpStatusCode.OK, _skypePinPolicyTransaction.List(serverRoleId));
        }

        [HttpPost]
        [Route("pin-policy")]
        [Audit("SkypeServer", "AddSkypePin", "", "dto.Name")]
        public HttpResponseMessage AddSkypePin(PinPolicyDto dto)
        {
            // PinPolicyDto is read from the body for both add and update.
            return Request.CreateResponse(HttpStatusCode.OK, _skypePinPolicyTransaction.Add(dto));
        }

        [HttpPut]
        [Route("pin-policy")]
        [Audit("SkypeServer", "UpdateSkypePin", "", "dto.Name")]
        public HttpResponseMessage UpdateSkypePin(PinPolicyDto dto)
        {
            // Update shares the route with Add and differs only by verb.
            return Request.CreateResponse(HttpStatusCode.OK, _skypePinPolicyTransaction.Update(dto));
        }

        [HttpDelete]
        [Route("pin-policy/{serverRoleId:int:min(1)}/{policyName}")]
        [Audit("SkypeServer", "DeleteSkypePin", "", "policyName")]
        public HttpResponseMessage DeleteSkypePin(int serverRoleId, string policyName)
        {
            // Deletes the named PIN policy and returns an empty 200.
            _skypePinPolicyTransaction.Delete(serverRoleId, policyName);
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        #endregion

        #region skype location-policy

        [HttpGet]
        [Route("location-policy/{serverRoleId:int:min(1)}")]
        public HttpResponseMessage ListSkypeLocationPolicies(int serverRoleId)
        {
            // Lists location policies for the path's server role.
            return Request.CreateResponse(HttpStatusCode.OK, _skypeLocationPolicyTransaction.List(serverRoleId));
        }

        [HttpPost]
        [Route("location-policy")]
        [Audit("SkypeServer", "AddSkypeLocation", "", "dto.Name")]
        public HttpResponseMessage AddSkypeLocation(LocationPolicyDto dto)
        {
            // LocationPolicyDto comes from the body.
            return Request.CreateResponse(HttpStatusCode.OK, _skypeLocationPolicyTransaction.Add(dto));
        }

        [HttpPut]
        [Route("location-policy")]
        [Audit("SkypeServer", "UpdateSkypeLocation", "", "dto.Name")]
        public HttpResponseMessage UpdateSkypeLocation(LocationPolicyDto dto)
        {
            // Same route as Add, selected by PUT.
            return Request.CreateResponse(HttpStatusCode.OK, _skypeLocationPolicyTransaction.Update(dto));
        }

        [HttpDelete]
        [Route("location-policy/{serverRoleId:int:min(1)}/{policyName}")]
        [Audit("SkypeServer", "DeleteSkypeLocation", "", "policyName")]
        public HttpResponseMessage DeleteSkypeLocation(int serverRoleId, string policyName)
        {
            // Deletes the named location policy under the path's role.
            _skypeLocationPolicyTransaction.Delete(serverRoleId, policyName);
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        #endregion

        #region skype external-access-policy

        [HttpGet]
        [Route("external-access-policy/{serverRoleId:int:min(1)}")]
        public HttpResponseMessage ListSkypeExternalAccessPolicies(int serverRoleId)
        {
            // Lists external-access policies for the path's server role.
            return Request.CreateResponse(HttpStatusCode.OK, _skypeExternalAccessPolicyTransaction.List(serverRoleId));
        }

        [HttpPost]
        [Route("external-access-policy")]
        [Audit("SkypeServer", "AddSkypeExternalAccess", "", "dto.Name")]
        public HttpResponseMessage AddSkypeExternalAccess(ExternalAccessPolicyDto dto)
        {
            // ExternalAccessPolicyDto is read from the body.
            return Request.CreateResponse(HttpStatusCode.OK, _skypeExternalAccessPolicyTransaction.Add(dto));
        }

        [HttpPut]
        [Route("external-access-policy")]
        [Audit("SkypeServer", "UpdateSkypeExternalAccess", "", "dto.Name")]
        public HttpResponseMessage UpdateSkypeExternalAccess(ExternalAccessPolicyDto dto)
        {
            // The PUT counterpart on the same route as Add.
            return Request.CreateResponse(HttpStatusCode.OK, _skypeExternalAccessPolicyTransaction.Update(dto));
        }

        [HttpDelete]
        [Route("external-access-policy/{serverRoleId:int:min(1)}/{policyName}")]
        [Audit("SkypeServer", "DeleteSkypeExternalAccess", "", "policyName")]
        public HttpResponseMessage DeleteSkypeExternalAccess(int serverRoleId, string policyName)
        {
            // Deletes by role and policy name with no response body.
            _skypeExternalAccessPolicyTransaction.Delete(serverRoleId, policyName);
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        #endregion

        #region skype archiving-policy

        [HttpGet]
        [Route("archiving-policy/{serverRoleId:int:min(1)}")]
        public HttpResponseMessage ListSkypeArchivingPolicies(int serverRoleId)
        {
            // Lists archiving policies for the path's server role.
            return Request.CreateResponse(HttpStatusCode.OK, _skypeArchivingPolicyTransaction.List(serverRoleId));
        }

        [HttpPost]
        [Route("archiving-policy")]
        [Audit("SkypeServer", "AddSkypeArchiving", "", "dto.Name")]
        public HttpResponseMessage AddSkypeArchiving(ArchivingPolicyDto dto)
        {
            // ArchivingPolicyDto is taken from the body for both Add and Update.
            return Request.CreateResponse(HttpStatusCode.OK, _skypeArchivingPolicyTransaction.Add(dto));
        }

        [HttpPut]
        [Route("archiving-policy")]
        [Audit("SkypeServer", "UpdateSkypeArchiving", "", "dto.Name")]
        public HttpResponseMessage UpdateSkypeArchiving(ArchivingPolicyDto dto)
        {
            // The verb alone separates this update from the add above.
            return Request.CreateResponse(HttpStatusCode.OK, _skypeArchivingPolicyTransaction.Update(dto));
        }

        [HttpDelete]
        [Route("archiving-policy/{serverRoleId:int:min(1)}/{policyName}")]
        [Audit("SkypeServer", "DeleteSkypeArchiving", "", "policyName")]
        public HttpResponseMessage DeleteSkypeArchiving(int serverRoleId, string policyName)
        {
            // Deletes the named archiving policy and returns an empty 200.
            _skypeArchivingPolicyTransaction.Delete(serverRoleId, policyName);
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        #endregion

        #region skype conferencing-policy

        [HttpGet]
        [Route("conferencing-policy/{serverRoleId:int:min(1)}")]
        public HttpResponseMessage ListSkypeConferencingPolicies(int serverRoleId)
        {
            // Lists conferencing policies for the path's server role.
            return Request.CreateResponse(HttpStatusCode.OK, _skypeConferencingPolicyTransaction.List(serverRoleId));
        }

        [HttpPost]
        [Route("conferencing-policy")]
        [Audit("SkypeServer", "AddSkypeConferencing", "", "dto.Name")]
        public HttpResponseMessage AddSkypeConferencing(ConferencingPolicyDto dto)
        {
            // ConferencingPolicyDto comes from the body.
            return Request.CreateResponse(HttpStatusCode.OK, _skypeConferencingPolicyTransaction.Add(dto));
        }

        [HttpPut]
        [Route("conferencing-policy")]
        [Audit("SkypeServer", "UpdateSkypeConferencing", "", "dto.Name")]
        public HttpResponseMessage UpdateSkypeConferencing(ConferencingPolicyDto dto)
        {
            // PUT on the shared conferencing route selects the update.
            return Request.CreateResponse(HttpStatusCode.OK, _skypeConferencingPolicyTransaction.Update(dto));
        }

        [HttpDelete]
        [Route("conferencing-policy/{serverRoleId:int:min(1)}/{policyName}")]
        [Audit("SkypeServer", "DeleteSkypeConferencing", "", "policyName")]
        public HttpResponseMessage DeleteSkypeConferencing(int serverRoleId, string policyName)
        {
            // Deletes the named conferencing policy under the path's role.
            _skypeConferencingPolicyTransaction.Delete(serverRoleId, policyName);
            return Request.CreateResponse(HttpStatusCode.OK);
        }
        #endregion

        #region Skype PSTNUsage

        /// <summary>
        /// PSTN usage exposes only a list action, keyed by serverRoleId in the path.
        /// </summary>
        [HttpGet]
        [Route("pstn-usage/{serverRoleId:int:min(1)}")]
        public HttpResponseMessage ListPstnUsage(int serverRoleId)
        {
            // This list goes through _skypeServerTransaction rather than a dedicated PSTN
            // transaction.
            return Request.CreateResponse(HttpStatusCode.OK, _skypeServerTransaction.ListPstnUsage(serverRoleId));
        }

        #endregion

        #region skype meeting configurtation

        [HttpGet]
        [Route("meeting-configuration/{serverRoleId:int:min(1)}")]
        public HttpResponseMessage ListSkypeMeetingConfiguration(int serverRoleId)
        {
            // Lists meeting configurations for the path's server role.
            return Request.CreateResponse(HttpStatusCode.OK, _skypeMeetingConfigurationTransaction.List(serverRoleId));
        }

        [HttpPost]
        [Route("meeting-configuration")]
        [Audit("SkypeServer", "AddSkypeMeetingConfiguration", "", "dto.Name")]
        public HttpResponseMessage AddSkypeMeetingConfiguration(MeetingConfigurationDto dto)
        {
            // MeetingConfigurationDto is read from the body.
            return Request.CreateResponse(HttpStatusCode.OK, _skypeMeetingConfigurationTransaction.Add(dto));
        }

        [HttpPut]
        [Route("meeting-configuration")]
        [Audit("SkypeServer", "UpdateSkypeMeetingConfiguration", "", "dto.Name")]
        public HttpResponseMessage UpdateSkypeMeetingConfiguration(MeetingConfigurationDto dto)
        {
            // Update shares the "meeting-configuration" route with Add and is chosen by PUT.
            return Request.CreateResponse(HttpStatusCode.OK, _skypeMeetingConfigurationTransaction.Update(dto));
        }

        /// <summary>
        /// The template segment is {Name} while the parameter is name. Web API matches route values
        /// to parameters without regard to case, so the two still bind.
        /// </summary>
        [HttpDelete]
        [Route("meeting-configuration/{serverRoleId:int:min(1)}/{Name}")]
        [Audit("SkypeServer", "DeleteSkypeMeetingConfiguration", "", "name")]
        public HttpResponseMessage DeleteSkypeMeetingConfiguration(int serverRoleId, string name)
        {
            // Deletes the configuration whose name came from the {Name} segment, and success
            // returns no content.
            _skypeMeetingConfigurationTransaction.Delete(serverRoleId, name);
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        #endregion

        /// <summary>
        /// Shared by every action that assigns something to a user. It loads the user through
        /// _userTransaction and passes the result to ExceptionFactory.ThrowIfNull, so callers must
        /// run it before their write for the check to guard that write.
        /// </summary>
        private void CheckUser(int userId)
        {
            // The message is built from the id, so userId 42 yields "No user 42.".
            ExceptionFactory.ThrowIfNull(_userTransaction.GetUserDetails(userId), "No user " + userId + ".");
        }
    }
}
