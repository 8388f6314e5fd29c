/*
 * Serves GET panel-configuration/{serverRoleType}, which asks the cluster configuration
 * transaction for a role's panel configuration and turns a missing result into a 404 with a
 * readable message. The constructor stores the injected transactions in readonly fields for the
 * action to use.
 */
using BRARENEX.Workflow.Apis.Attributes.Filters;
using System.Net.Http;
using System.Web.Http;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;

namespace BRARENEX.Workflow.Apis.Controllers
{
    [ValidateRights]
    [RoutePrefix("panel-configuration")]
    public class PanelConfigurationController : BaseController
    {
        private readonly IHcConfigurationsTransaction _hcConfigurationsTransection;
        private readonly IClusterConfigurationsTransaction _clusterConfigurationTransaction;

        /// <summary>
        /// PanelConfigurationController
        /// </summary>
        /// <param name="hcConfigurationsTransection"></param>
        /// <param name="clusterConfigurationTransaction"></param>
        /// <param name="serversTransection"></param>
        public PanelConfigurationController(IHcConfigurationsTransaction hcConfigurationsTransection
            , IClusterConfigurationsTransaction clusterConfigurationTransaction, IServersTransaction serversTransection)
        {
            _hcConfigurationsTransection = hcConfigurationsTransection;
            _clusterConfigurationTransaction = clusterConfigurationTransaction;
        }


        /// <summary>
        /// The role type comes from the path, and platform comes from the query string. Platform is
        /// optional and defaults to an empty string, which leaves the " on ..." part out of the
        /// error text.
        /// </summary>
        [Route("{serverRoleType}", Name = "GetPanelConfigurations")]
        [HttpGet]

        public HttpResponseMessage GetPanelConfigurations(string serverRoleType, string platform = "")
        {
            var configuration = _clusterConfigurationTransaction.GetPanelConfigurations(serverRoleType, platform);
            // A null result means nothing is configured. With serverRoleType "web" and platform ""
            // the 404 reads "No web cluster is configured.", and with platform "linux" it reads
            // "No web cluster is configured on linux.".
            return configuration == null ? Request.CreateErrorResponse(System.Net.HttpStatusCode.NotFound, "No " + serverRoleType + " cluster is configured" + (platform == "" ? "" : " on " + platform) + ".")
                : Request.CreateResponse(configuration);
        }

    }
}
