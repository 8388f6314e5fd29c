/*
 * Exposes HTTP endpoints under skype/sip-domains to add, list, fetch and delete SIP domains, with
 * each action handing its real work to ISkypeSipDomainTransaction. Each action gets a validation
 * result from SkypeSipDomainValidator.Instance and passes it, together with a lambda that builds
 * the 200 response, to a request helper inherited from BaseController. The transaction call inside
 * that lambda runs only if the helper invokes it. The controller keeps no state beyond the
 * transaction references injected through its constructor.
 */
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using AutoMapper;
using BRARENEX.Workflow.Apis.Constants;
using BRARENEX.Workflow.Apis.Models;
using BRARENEX.Workflow.Apis.Models.ServerResourcesReport;
using BRARENEX.Workflow.Apis.Models.Skype;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;
using BRARENEX.Workflow.Apis.Attributes.Filters;
using BRARENEX.Workflow.Apis.Common;
using ServerResourceDto = BRARENEX.Workflow.Apis.Models.ServerResourcesReport.ServerResourceDto;

namespace BRARENEX.Workflow.Apis.Controllers
{
    /// <summary>
    /// The class-level ValidateRights filter applies to every action here, in addition to each
    /// action's own attributes.
    /// </summary>
    [RoutePrefix("skype/sip-domains")]
    [ValidateRights]
    public class SkypeSipDomainController:BaseController
    {
        private readonly IUserPermissionsTransaction _userPermTransaction;
        private readonly ISkypeSipDomainTransaction _skypeSipDomainTransaction;
        private readonly IOrganizationTransaction _organizationTransaction;
        private readonly IServersTransaction _serversTransaction;
        private readonly IServerResourcesReportTransaction _serverResourceTransaction;

        public SkypeSipDomainController(ISkypeSipDomainTransaction skypeSipDomainTransaction,
           IServerResourcesReportTransaction serverResourceTransaction,
            IServersTransaction serversTransaction,
            IUserPermissionsTransaction userPermTransaction,
            IOrganizationTransaction orgTransaction
            )
        {
            _skypeSipDomainTransaction = skypeSipDomainTransaction;
            _serverResourceTransaction = serverResourceTransaction;
            _serversTransaction = serversTransaction;
            _userPermTransaction = userPermTransaction;
            _organizationTransaction = orgTransaction;
        }

        [HttpPost]
        [Route("")]
        [Audit("SkypeSipDomain", "AddSkypeSipDomain", "", "input.SIPDomainName")]
        [ValidateModel]
        public HttpResponseMessage AddSkypeSipDomain(SkypeSipDomainDto input)
        {
            // The validator call is an ordinary argument, so it runs before ProcessPostRequest
            // starts, while AddSkypeSipDomain inside the lambda waits until the helper calls it.
            return ProcessPostRequest(() => Request.CreateResponse(HttpStatusCode.OK, _skypeSipDomainTransaction.AddSkypeSipDomain(input)),
                SkypeSipDomainValidator.Instance.ValidateAddSipDomain(input));
        }




        [HttpGet]
        [Route("")]
        [ValidateModel]
        public HttpResponseMessage ListSipDomains([FromUri]SkypeSipDomainSearchDto searchDetails)
        {
            return ProcessGetRequest(() => Request.CreateResponse(HttpStatusCode.OK, _skypeSipDomainTransaction.ListSipDomains(searchDetails)),
                SkypeSipDomainValidator.Instance.ListSipDomains(searchDetails));
        }

        /// <summary>
        /// The int:min(1) constraint stops ids of zero or below from matching this route, and the
        /// route name lets other code generate links to this endpoint.
        /// </summary>
        [Route("{sipDomainId:int:min(1)}", Name = "GetSipDomainDetails")]
        [HttpGet]
        public HttpResponseMessage GetSipDomainDetails(int sipDomainId)
        {
            return ProcessGetRequest(() => Request.CreateResponse(HttpStatusCode.OK, _skypeSipDomainTransaction.GetSipDomainDetails(sipDomainId)),
                SkypeSipDomainValidator.Instance.Id(sipDomainId));
        }


        [Route("{sipDomainId:int:min(1)}")]
        [Audit("SkypeSipDomain", "DeleteSipDomain", "sipDomainId", "")]
        [HttpDelete]
        public HttpResponseMessage DeleteSipDomain(int sipDomainId)
        {
            // The response has no content, so only the 200 status goes back once DeleteSipDomain
            // returns.
            return ProcessDeleteRequest(() =>
            {
                _skypeSipDomainTransaction.DeleteSipDomain(sipDomainId);
                return Request.CreateResponse(HttpStatusCode.OK);
            }, SkypeSipDomainValidator.Instance.Id(sipDomainId));
        }
    }
}
