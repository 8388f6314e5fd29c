using System.Net;
using System.Net.Http;
using System.Web.Http;
using BRARENEX.Workflow.Apis.Attributes.Filters;
using BRARENEX.Workflow.Apis.Models.Virtualization;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;
using BRARENEX.Workflow.Apis.Wrappers;

namespace BRARENEX.Workflow.Apis.Controllers
{
    /// <summary>
    /// Exposes endpoints for managing MAC Addresses from the 'virtualization'database.
    /// </summary>
    [RoutePrefix("virtualization/mac-addresses")]
    [ValidateRights]
    public class MacAddressController : BaseController
    {
        /// <summary>
        /// Every action in this controller is rights-checked through the class-level ValidateRights
        /// attribute.
        /// </summary>
        private readonly IMacAddressTransaction _macAddressTransaction;

        /// <summary>
        /// Assigns MacAddress transaction (dependancy injection).
        /// </summary>
        /// <param name="macAddressTransaction">The MacAddress transaction to inject.</param>
        public MacAddressController(IMacAddressTransaction macAddressTransaction)
        {
            _macAddressTransaction = macAddressTransaction;
        }

        /// <summary>
        /// Add a new MacAddress to the database.
        /// </summary>
        /// <param name="input">MacAddressDto</param>
        [HttpPost]
        [ValidateModel]
        [Audit("MacAddress", "AddMacAddress", "", "")]
        [Route("")]
        public HttpResponseMessage AddMacAddress(MacAddressDto input)
        {
            // The audit attribute passes empty strings for both arguments, so the entry names no
            // id or label for the added address.
            return Request.CreateResponse(HttpStatusCode.OK, _macAddressTransaction.AddMacAddress(input));
        }

        /// <summary>
        /// Delete a MacAddress
        /// </summary>
        /// <param name="macAddressId">The MacAddress id to delete.</param>
        /// <returns>Status code</returns>
        [HttpDelete]
        [Route("{macAddressId:int:min(1)}")]
        [Audit("MacAddress", "DeleteMacAddress", "macAddressId", "")]
        public HttpResponseMessage DeleteMacAddress(int macAddressId)
        {
            // Because of the int:min(1) route constraint, ids below 1 and non-numeric values never
            // reach this action and fail at routing instead. The audit attribute takes the id from
            // this parameter by name.
            return Request.CreateResponse(HttpStatusCode.OK, _macAddressTransaction.DeleteMacAddress(macAddressId));
        }

        /// <summary>
        /// Get detail about a MacAddress
        /// </summary>
        /// <param name="macAddressId">The MacAddress id to fetch.</param>
        [HttpGet]
        [Route("{macAddressId:int:min(1)}")]
        public HttpResponseMessage GetMacAddressDetail(int macAddressId)
        {
            // This action has no ValidateModel filter, since its only input is the constrained
            // route id.
            return Request.CreateResponse(HttpStatusCode.OK, _macAddressTransaction.GetMacAddressDetail(macAddressId));
        }

        /// <summary>
        /// Search for MacAddresses
        /// </summary>
        /// <param name="searchDto">MacAddressSearchDto</param>
        [HttpGet]
        [Route("")]
        [ValidateModel]
        public HttpResponseMessage GetAllMacAddresses([FromUri] MacAddressSearchDto searchDto)
        {
            // FromUri binds the search criteria from the query string, because this GET action
            // takes no body.
            return Request.CreateResponse(HttpStatusCode.OK, _macAddressTransaction.GetAllMacAddresses(searchDto));
        }
    }
}
