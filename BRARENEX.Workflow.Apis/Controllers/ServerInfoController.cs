/*
 * Exposes HTTP endpoints under the server-info prefix for reading server and host information and
 * for controlling operating-system services on a server. Each action hands its input straight to
 * one transaction method on one of two injected objects and wraps the outcome: reads return 200
 * with the serialized data, while the service-control actions are PUTs that take a service name
 * from the body and an optional server address from the URL and return 204 with no body. The
 * controller keeps no state beyond the two transaction references set in the constructor, so
 * actions can be called in any order.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using BRARENEX.Workflow.Apis.Attributes.Filters;
using BRARENEX.Workflow.Apis.Models.ServerInfo;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;

namespace BRARENEX.Workflow.Apis.Controllers
{
    /// <summary>
    /// The prefix applies to every action except the one whose route starts with ~/, and
    /// ValidateRights, placed on the class, is attached to every action.
    /// </summary>
    [RoutePrefix("server-info")]
    [ValidateRights]
    public class ServerInfoController : BaseController
    {
        /// <summary>
        /// Used only by GetServerInfo; every other action goes through _serverInfoTransaction.
        /// </summary>
        private readonly IServerInfoTransaction _serverInfoTransaction;
        private readonly IServersTransaction _serversTransaction;

        /// <summary>
        /// Stores both transaction objects as given; nothing is checked here, so a null argument
        /// shows up only when an action that uses it is called.
        /// </summary>
        public ServerInfoController(
            IServerInfoTransaction serverInfoTransaction,
            IServersTransaction serversTransaction)
        {
            _serverInfoTransaction = serverInfoTransaction;
            _serversTransaction = serversTransaction;
        }

        /// <summary>
        /// The empty template makes this GET /server-info; FromUri builds the ServerInfoDto from
        /// query-string values and passes it whole to GetServersInfo.
        /// </summary>
        [Route("", Name = "GetServerInfo")]
        [HttpGet]
        public HttpResponseMessage GetServerInfo(
            [FromUri] ServerInfoDto serverInfo)
        {
            IEnumerable<ServerInfoDto> serversInfo =
                _serversTransaction.GetServersInfo(serverInfo);

            // CreateResponse with a value answers 200 OK and serializes the collection by content
            // negotiation.
            return Request.CreateResponse(serversInfo);
        }

        /// <summary>
        /// The ~/ prefix discards the class route prefix, so this answers at /system-info; it is
        /// the only action marked AllowAnonymous.
        /// </summary>
        [HttpGet]
        [AllowAnonymous]
        [Route("~/system-info", Name = "GetSystemInformation")]
        public HttpResponseMessage GetSystemInformation()
        {
            SystemInfoDto systemInformation =
                _serverInfoTransaction.GetSystemInformation();

            return Request.CreateResponse(systemInformation);
        }

        /// <summary>
        /// Two routes reach this method: without the segment, serverIp keeps its default empty
        /// string, and with /server-info/abc/system-services it is "abc"; either value goes to the
        /// transaction unchanged.
        /// </summary>
        [Route("system-services")]
        [Route("{serverIp}/system-services")]
        [HttpGet]
        public HttpResponseMessage GetAllSystemServices(string serverIp = "")
        {
            IEnumerable<SystemServiceInfoDto> systemServices =
                _serverInfoTransaction.GetAllSystemServices(serverIp);

            return Request.CreateResponse(systemServices);
        }

        /// <summary>
        /// ValidateModel is placed on the action, and the Audit attributes name the action and
        /// point at serviceInfo.ServiceName; serverIp comes from the optional URL segment as in
        /// GetAllSystemServices.
        /// </summary>
        [ValidateModel]
        [Audit("ServerInfo", "StartSystemService", "", "serviceInfo.ServiceName")]
        [Route("system-services/start")]
        [Route("{serverIp}/system-services/start")]
        [HttpPut]
        [Audit("ServerInfo",
            "StartSystemService",
            "", "serviceInfo.ServiceName")]
        public HttpResponseMessage StartSystemService(UpdateSystemServiceDto serviceInfo,
            string serverIp = "")
        {
            // serviceInfo is dereferenced directly, so a request without a body throws here unless
            // it is rejected before the action runs.
            _serverInfoTransaction.StartSystemService(serviceInfo.ServiceName, serverIp);
            // Success is signalled by status alone; an exception from the transaction propagates
            // instead of a status chosen here.
            return Request.CreateResponse(HttpStatusCode.NoContent);
        }

        /// <summary>
        /// Same request shape as StartSystemService; only the URL suffix, audit name and
        /// transaction call differ.
        /// </summary>
        [Route("system-services/stop")]
        [Route("{serverIp}/system-services/stop")]
        [Audit("ServerInfo",
            "StopSystemService",
            "", "serviceInfo.ServiceName")]
        [ValidateModel]
        [HttpPut]
        [Audit("ServerInfo",
            "StopSystemService",
            "", "serviceInfo.ServiceName")]
        public HttpResponseMessage StopSystemService(UpdateSystemServiceDto serviceInfo,
            string serverIp = "")
        {
            // The service name and the possibly empty serverIp are forwarded exactly as received.
            _serverInfoTransaction.StopSystemService(serviceInfo.ServiceName, serverIp);
            return Request.CreateResponse(HttpStatusCode.NoContent);
        }

        [ValidateModel]
        [Audit("ServerInfo",
            "PauseSystemService",
            "", "serviceInfo.ServiceName")]
        [Route("system-services/pause")]
        [Route("{serverIp}/system-services/pause")]
        [HttpPut]
        [Audit("ServerInfo",
            "PauseSystemService",
            "", "serviceInfo.ServiceName")]
        public HttpResponseMessage PauseSystemService(UpdateSystemServiceDto serviceInfo,
            string serverIp = "")
        {
            // Follows the start and stop pattern: body supplies the name, URL supplies the server.
            _serverInfoTransaction.PauseSystemService(serviceInfo.ServiceName, serverIp);
            return Request.CreateResponse(HttpStatusCode.NoContent);
        }

        [ValidateModel]
        [Audit("ServerInfo",
            "ContinueSystemService",
            "", "serviceInfo.ServiceName")]
        [Route("system-services/continue")]
        [Route("{serverIp}/system-services/continue")]
        [HttpPut]
        [Audit("ServerInfo",
            "ContinueSystemService",
            "", "serviceInfo.ServiceName")]
        public HttpResponseMessage ContinueSystemService(UpdateSystemServiceDto serviceInfo,
            string serverIp = "")
        {
            // The result is not inspected, so the response is 204 whenever this call returns
            // normally.
            _serverInfoTransaction.ContinueSystemService(
                serviceInfo.ServiceName, serverIp);
            return Request.CreateResponse(HttpStatusCode.NoContent);
        }

        [ValidateModel]
        [Audit("ServerInfo",
            "RestartSystemService",
            "", "serviceInfo.ServiceName")]
        [Route("system-services/restart")]
        [Route("{serverIp}/system-services/restart")]
        [HttpPut]
        [Audit("ServerInfo",
            "RestartSystemService",
            "", "serviceInfo.ServiceName")]
        public HttpResponseMessage RestartSystemService(
            UpdateSystemServiceDto serviceInfo,
            string serverIp = "")
        {
            // Restart is a single transaction call here; the controller does not issue a stop and
            // a start itself.
            _serverInfoTransaction.RestartSystemService(
                serviceInfo.ServiceName, serverIp);

            return Request.CreateResponse(HttpStatusCode.NoContent);
        }

        /// <summary>
        /// This and the next two actions reuse the same pattern with a different URL suffix and
        /// transaction method.
        /// </summary>
        [ValidateModel]
        [Audit("ServerInfo",
            "SetServiceStatusManual",
            "", "serviceInfo.ServiceName")]
        [Route("system-services/manual")]
        [Route("{serverIp}/system-services/manual")]
        [HttpPut]
        [Audit("ServerInfo",
            "SetServiceStatusManual",
            "", "serviceInfo.ServiceName")]
        public HttpResponseMessage SetServiceStatusManual(
            UpdateSystemServiceDto serviceInfo,
            string serverIp = "")
        {
            // Forwards the same two values as the other service actions.
            _serverInfoTransaction.SetServiceStatusManual(
                serviceInfo.ServiceName, serverIp);

            return Request.CreateResponse(HttpStatusCode.NoContent);
        }

        [ValidateModel]
        [Audit("ServerInfo",
            "SetServiceStatusAutomatic",
            "", "serviceInfo.ServiceName")]
        [Route("system-services/automatic")]
        [Route("{serverIp}/system-services/automatic")]
        [HttpPut]
        [Audit("ServerInfo",
            "SetServiceStatusAutomatic",
            "", "serviceInfo.ServiceName")]
        public HttpResponseMessage SetServiceStatusAutomatic(
            UpdateSystemServiceDto serviceInfo,
            string serverIp = "")
        {
            // Returns normally or throws; there is no return value to check.
            _serverInfoTransaction.SetServiceStatusAutomatic(
                serviceInfo.ServiceName, serverIp);

            return Request.CreateResponse(HttpStatusCode.NoContent);
        }

        [ValidateModel]
        [Audit("ServerInfo",
            "SetServiceStatusDisable",
            "", "serviceInfo.ServiceName")]
        [Route("system-services/disable")]
        [Route("{serverIp}/system-services/disable")]
        [HttpPut]
        [Audit("ServerInfo",
            "SetServiceStatusDisable",
            "", "serviceInfo.ServiceName")]
        public HttpResponseMessage SetServiceStatusDisable(
            UpdateSystemServiceDto serviceInfo,
            string serverIp = "")
        {
            // Last of the service actions; its audit name and URL suffix differ from the two
            // before it.
            _serverInfoTransaction.SetServiceStatusDisable(
                serviceInfo.ServiceName, serverIp);

            // As with every PUT here, the response carries no body.
            return Request.CreateResponse(HttpStatusCode.NoContent);
        }
    }
}
