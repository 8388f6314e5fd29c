/*
 * Serves transfer-domain records: a filtered listing, plus adding, reading and deleting single
 * domains by id. Each action forwards its input and ApiUserId from the base controller to the
 * transferred-domain transaction and wraps the outcome in a 200 response. Scoping to the caller is
 * therefore left to that transaction. The listing is the only action that makes two transaction
 * calls, one for the list and one for a count.
 */
namespace BRARENEX.Workflow.Apis.Controllers
{
    using System.Net;
    using System.Net.Http;
    using Attributes.Filters;
    using BRARENEX.Common.Constants;
    using BRARENEX.Common.Logging;
    using Models.TransferedDomain;
    using System.Web.Http;
    using Transactions.Interfaces;

    [RoutePrefix("transfer-domain")]
    [ValidateRights]
    public class TransferDomainController : BaseController
    {
        private readonly IUserPermissionsTransaction userPermTransaction;
        private readonly ITransferedDomainTransaction transferedDomainTransaction;
        public TransferDomainController(ITransferedDomainTransaction transferedDomainTransaction, IUserPermissionsTransaction userPermTransaction)
        {
            this.transferedDomainTransaction = transferedDomainTransaction;
            this.userPermTransaction = userPermTransaction;
        }

        /// <summary>
        /// Get All Transfer Domain
        /// </summary>
        /// <param name="searchDto"></param>
        /// <returns>Returns list of all transfer Domain</returns>
        [HttpGet]
        [Route("")]
        [ValidateModel]
        public HttpResponseMessage GetAllTransferDomain([FromUri] TransferedDomainSearchDto searchDto)
        {
            var domainList = transferedDomainTransaction.GetAllTransferDomain(searchDto, ApiUserId);
            // Only SearchKeyword is passed here. Any other criteria in searchDto shape the list
            // above but not this count, so the count may differ from the list length.
            var totalDomainCount = transferedDomainTransaction.GetAllTransferDomainCount(searchDto.SearchKeyword, ApiUserId);
            // The anonymous object gives the body two properties, DomainList and
            // FilteredDomainCount, which clients read by these names.
            return Request.CreateResponse(HttpStatusCode.OK,
                (new { DomainList = domainList, FilteredDomainCount = totalDomainCount }));
        }

        /// <summary>
        /// Adds new Transefer Domain
        /// </summary>
        /// <param name="input"></param>
        /// <returns>returns true</returns>
        [HttpPost]
        [Route("")]
        [ValidateModel]
        [Audit("TransferDomain", "AddTransferDomain", "", "input.DomainName")]
        public HttpResponseMessage AddTransferDomain(TransferedDomainDto input)
        {
            var transferedDomain = transferedDomainTransaction.AddTransferDomain(input, ApiUserId);
            return Request.CreateResponse(HttpStatusCode.OK, transferedDomain);
        }

        /// <summary>
        /// Delete Transfered Domain
        /// </summary>
        /// <param name="domainId"></param>
        /// <returns>true or false</returns>
        [HttpDelete]
        [Route("{domainId:int:min(1)}")]
        [Audit("TransferDomain", "DeleteDomain", "domainId", "")]
        public HttpResponseMessage DeleteTransferedDomain(int domainId)
        {
            // The int:min(1) route constraint means only ids of 1 or more reach this call; zero,
            // negative or non-numeric segments do not match the route.
            var result = transferedDomainTransaction.DeleteTransferedDomain(domainId, ApiUserId);
            return Request.CreateResponse(HttpStatusCode.OK, result);
        }

        /// <summary>
        /// Get transfered domain details
        /// </summary>
        /// <param name="domainId"></param>
        [HttpGet]
        [Route("{domainId:int:min(1)}", Name = "GetTransferedDomainDetails")]
        public HttpResponseMessage GetTransferedDomainDetails(int domainId)
        {
            // This route is named GetTransferedDomainDetails, so other code can build a link to a
            // domain's details by that name and a domain id.
            var domainDetails = transferedDomainTransaction.GetTransferedDomainDetails(domainId, ApiUserId);
            return Request.CreateResponse(HttpStatusCode.OK, domainDetails);
        }


    }
}
