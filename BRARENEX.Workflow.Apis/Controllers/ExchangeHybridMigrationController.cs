using System.Net;
using System.Net.Http;
using System.Web.Http;
using BRARENEX.Workflow.Apis.Attributes.Filters;
using BRARENEX.Workflow.Apis.Constants;
using BRARENEX.Workflow.Apis.Extensions;
using BRARENEX.Workflow.Apis.Models.Exchange;
using BRARENEX.Workflow.Apis.Models.Organization;
using BRARENEX.Workflow.Apis.Models.Office365;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;
using BRARENEX.Workflow.Apis.Wrappers;

namespace BRARENEX.Workflow.Apis.Controllers
{
    /// <summary>
    /// Manages all things related to Office 365 hybrid migrations
    /// </summary>
    [ValidateRights]
    [RoutePrefix("office365")]
    public class ExchangeHybridMigrationController : BaseController
    {
        /// <summary>
        /// The class-level ValidateRights attribute applies to every action below, including the
        /// ones that carry no filter of their own.
        /// </summary>
        private readonly IExchangeHybridMigrationTransaction _exchangeHybridMigrationTransaction;
        private readonly IUserPermissionsTransaction _userPermTransaction;
        private readonly IOrganizationTransaction _organizationTransaction;
        private readonly IExgMailboxTransaction _exgMailboxTransaction;

        /// <summary>
        /// Constructor including all required dependencies
        /// </summary>
        /// <param name="exchangeHybridMigrationTransaction"></param>
        /// <param name="organizationTransaction"></param>
        /// <param name="userPermTransaction"></param>
        /// <param name="exgMailboxTransaction"></param>
        public ExchangeHybridMigrationController(IExchangeHybridMigrationTransaction exchangeHybridMigrationTransaction, IOrganizationTransaction organizationTransaction, IUserPermissionsTransaction userPermTransaction, IExgMailboxTransaction exgMailboxTransaction)
        {
            // The constructor takes its arguments in a different order from the field
            // declarations. Each one is assigned by name, so reordering the parameters does not
            // change which field receives which dependency.
            _exchangeHybridMigrationTransaction = exchangeHybridMigrationTransaction;
            _organizationTransaction = organizationTransaction;
            _userPermTransaction = userPermTransaction;
            _exgMailboxTransaction = exgMailboxTransaction;
        }

        #region Migration Endpoints

        /// <summary>
        ///     Creates migration endpoint.
        /// </summary>
        /// <param name="input">Migration endpoint containing input.</param>
        /// <returns>Confirmation of endpoint creation.</returns>
        [HttpPost]
        [Audit("ExchangeHybridMigration", "CreateMigrationEndpoint", "", "input.EndpointName")]
        [ValidateModel]
        [Route("migration-endpoint")]
        public HttpResponseMessage CreateMigrationEndpoint(ExchangeMigrationEndpointDto input)
        {
            // The audit attribute reaches the endpoint name through the string path
            // "input.EndpointName", which is tied to this parameter's name. Rename the parameter
            // and the path together.
            return Request.CreateResponse(HttpStatusCode.OK, _exchangeHybridMigrationTransaction.CreateMigrationEndpoint(input));
        }

        /// <summary>
        ///     Gets all migration endpoints
        /// </summary>
        /// <param name="searchDto">Search criteria</param>
        /// <remarks>
        ///     A list of migration endpoints. This action runs server side against O365 powershell and data is retrieved live.
        /// </remarks>
        /// <returns>Response with boolean result</returns>
        [Route("migration-endpoint")]
        [HttpGet]
        [ValidateModel]
        public HttpResponseMessage GetAllMigrationEndpoints([FromUri] ExchangeMigrationEndpointSearchDto searchDto)
        {
            // FromUri makes Web API bind the search criteria from the query string, because this
            // GET action takes no body.
            return Request.CreateResponse(HttpStatusCode.OK, _exchangeHybridMigrationTransaction.GetAllMigrationEndpoints(searchDto));
        }

        #endregion Migration Endpoints

        #region Migration Batches

        /// <summary>
        ///     Creates migration batch.
        /// </summary>
        /// <param name="input">Migration batch containing input.</param>
        /// <returns>Confirmation of batch creation.</returns>
        [HttpPost]
        [Route("migration-batch")]
        [Audit("ExchangeHybridMigration", "CreateMigrationBatch", "", "input.BatchName")]
        [ValidateModel]
        public HttpResponseMessage CreateMigrationBatch(NewMigrationBatchDto input)
        {
            return Request.CreateResponse(HttpStatusCode.OK, _exchangeHybridMigrationTransaction.CreateMigrationBatch(input));
        }

        /// <summary>
        ///     Gets migration batches.
        /// </summary>
        /// <param name="input">Input parameters</param>
        /// <remarks>
        ///     A list of migration batches. This action runs server side against O365 powershell and data is retrieved live.
        /// </remarks>
        /// <returns>Response with list of migration batches</returns>
        [Route("migration-batch")]
        [HttpGet]
        public HttpResponseMessage GetMigrationBatches([FromUri]MigrationBatchOpsDto input)
        {
            // Unlike the batch actions that change state, this GET has no ValidateModel filter.
            // Query values reach this action without passing through that filter.
            return Request.CreateResponse(HttpStatusCode.OK, _exchangeHybridMigrationTransaction.GetMigrationBatches(input));
        }

        /// <summary>
        ///     Starts a given migration batch
        ///     Required:
        ///     Organization
        ///     BatchName
        /// </summary>
        [Route("migration-batch/start")]
        [HttpPut]
        [ValidateModel]
        [Audit("ExchangeHybridMigration", "StartMigrationBatch", "", "input.Name")]
        public HttpResponseMessage StartMigrationBatch(MigrationBatchOpsDto input)
        {
            // Start and complete are PUT requests that take the batch details from the body. The
            // fixed segment after migration-batch selects the operation, not a value in the body.
            return Request.CreateResponse(HttpStatusCode.OK, _exchangeHybridMigrationTransaction.StartMigrationBatch(input));
        }

        /// <summary>
        ///     Completes a given migration batch
        ///     Required:
        ///     Organization
        ///     BatchName
        /// </summary>
        [Route("migration-batch/complete")]
        [HttpPut]
        [ValidateModel]
        [Audit("ExchangeHybridMigration", "CompleteMigrationBatch", "", "input.Name")]
        public HttpResponseMessage CompleteMigrationBatch(MigrationBatchOpsDto input)
        {
            return Request.CreateResponse(HttpStatusCode.OK, _exchangeHybridMigrationTransaction.CompleteMigrationBatch(input));
        }

        /// <summary>
        ///     Removes a migration batch
        ///     Required:
        ///     Organization
        ///     BatchName
        /// </summary>
        [Route("migration-batch/{batchName}")]
        [HttpDelete]
        [ValidateModel]
        [Audit("ExchangeHybridMigration", "RemoveMigrationBatch", "", "batchName")]
        public HttpResponseMessage RemoveMigrationBatch(string batchName, [FromBody]MigrationBatchOpsDto input)
        {
            // The batch name comes from the route and the other batch details come from the body.
            // The audit entry names the route parameter batchName, not a property of input.
            return Request.CreateResponse(HttpStatusCode.OK, _exchangeHybridMigrationTransaction.RemoveMigrationBatch(batchName, input));
        }

        #endregion Migration Batches

        #region Migration Batch Users

        /// <summary>
        ///     Gets migration users.
        /// </summary>
        /// <param name="input">Input parameters</param>
        /// <remarks>
        ///     A list of migration users. This action runs server side against O365 powershell and data is retrieved live.
        /// </remarks>
        /// <returns>Response containing list of migration users</returns>
        [Route("migration-batch/users")]
        [HttpGet]
        public HttpResponseMessage GetMigrationUsers([FromUri]MigrationBatchOpsDto input)
        {
            // This GET and the DELETE below both use the users segment. They are told apart by
            // verb and by the extra user name segment on the DELETE.
            return Request.CreateResponse(HttpStatusCode.OK, _exchangeHybridMigrationTransaction.GetMigrationUsers(input));
        }

        /// <summary>
        ///     Removes a given migration batch user
        ///     Required:
        ///     -Organization
        ///     -BatchName
        ///     -UserToRemove
        /// </summary>
        [Route("migration-batch/users/{userName}")]
        [HttpDelete]
        [ValidateModel]
        [Audit("ExchangeHybridMigration", "RemoveMigrationBatchUser", "", "userName")]
        public HttpResponseMessage RemoveMigrationBatchUser(string userName, [FromBody] MigrationBatchUserDeletionDto input)
        {
            // The user to remove is taken from the route, and the audit entry reads it from there.
            // The remaining deletion details are bound from the request body.
            return Request.CreateResponse(HttpStatusCode.OK, _exchangeHybridMigrationTransaction.RemoveMigrationBatchUser(userName, input));
        }

        #endregion Migration Batch Users
    }
}
