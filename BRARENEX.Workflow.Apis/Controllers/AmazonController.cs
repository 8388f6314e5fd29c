/*
 * Exposes one POST endpoint that loads Amazon settings for a registrant through the injected
 * IAmazonTransaction and turns its outcome into an HTTP response. Successful loads return the
 * settings payload with 200, while failures return the transaction's error with a status looked up
 * from its error code.
 */
using System.Net;
using System.Net.Http;
using System.Web.Http;
using BRARENEX.Workflow.Apis.Attributes.Filters;
using BRARENEX.Workflow.Apis.Models;
using BRARENEX.Workflow.Apis.Models.Amazon;
using BRARENEX.Workflow.Apis.Results.Exceptions;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;
using BRARENEX.Workflow.Data.Models;

namespace BRARENEX.Workflow.Apis.Controllers
{
    /// <summary>
    /// Amazon Controller
    /// </summary>
    [RoutePrefix("amazon")]
    [ValidateRights]
    public class AmazonController : BaseController
    {
        /// <summary>
        /// Supplied by the constructor and used for every request. The controller keeps no other
        /// state.
        /// </summary>
        private readonly IAmazonTransaction _amazonTransaction;

        /// <summary>
        /// Amazon Controller
        /// </summary>
        /// <param name="amazonTransaction"></param>
        public AmazonController(IAmazonTransaction amazonTransaction)
        {
            this._amazonTransaction = amazonTransaction;
        }

        /// <summary>
        /// Gets the specified Amazon Settings
        /// </summary>
        /// <returns></returns>
        [Route("details")]
        [HttpPost]
        [ValidateModel]
        [Audit("Amazon", "GetAmazonSettings", "", "input.Action")]
        public HttpResponseMessage GetAmazonSettings([FromBody] AmazonDto input)
        {

            // The key, secret and ignoreCache flag from the request body are passed straight
            // through. Caching and credential handling happen inside Load, not here.
            var result = this._amazonTransaction.Load(input.RegistrantId, input.AmazonAct,input.AmazonKey,input.AmazonSecret,
                input.ignoreCache);
            
            // The status and the body are chosen from the same ResultStatus test. Success gives
            // 200 with result.Result, and any other status maps ResultErrorCode to a code through
            // ObjectUtil.HttpStatusCodeDictionary and sends result.Error. The cast to object gives
            // both branches of the conditional one type.
            return Request.CreateResponse(result.ResultStatus == ResultStatus.Successful
                ? HttpStatusCode.OK
                : ObjectUtil.HttpStatusCodeDictionary[result.ResultErrorCode],
                result.ResultStatus == ResultStatus.Successful ? (object)result.Result : result.Error);


        }

    }
}
