/*
 * Serves read-only diagnostic reports over HTTP GET, each built by the injected diagnostic
 * transaction and returned with status 200. The two per-server endpoints take a server id from the
 * route and go through ServerChecks, which resolves the id with the servers transaction before
 * running the chosen check. Every other endpoint passes nothing except the portal-and-API one,
 * which forwards the port of the incoming request.
 */
using System;
using System.Net;
using System.Web.Http;
using BRARENEX.DAL.Models;
using BRARENEX.Workflow.Apis.Attributes.Filters;
using BRARENEX.Workflow.Apis.Helper;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;
using System.Net.Http;
using System.Runtime.CompilerServices;

namespace BRARENEX.Workflow.Apis.Controllers
{
    /// <summary>
    /// The class-level route prefix and ValidateRights cover every action here, so each path starts
    /// with "diagnostic" and a new action gets the rights check without its own attribute.
    /// </summary>
    [RoutePrefix("diagnostic")]
    [ValidateRights]
    public class DiagnosticController : BaseController
    {
        /// <summary>
        /// Builds every report the actions return.
        /// </summary>
        private readonly IDiagnosticTransaction _diagnosticTransaction;
        /// <summary>
        /// Used only by ServerChecks, to turn a route id into a Server.
        /// </summary>
        private readonly IServersTransaction _serversTransaction;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DiagnosticController(IDiagnosticTransaction diagnosticTransaction, IServersTransaction serversTransaction)
        {
            _diagnosticTransaction = diagnosticTransaction;
            // Both arguments are stored as given; a null one fails only when an action first uses
            // it.
            _serversTransaction = serversTransaction;
        }

        /// <summary>
        /// The checks of the server; 404 for an id no server has.
        /// </summary>
        private HttpResponseMessage ServerChecks(int serverId, Func<Server, object> checks)
        {
            // A null result counts as an unknown id, so the check delegate runs only with a
            // non-null server.
            var server = _serversTransaction.GetServer(serverId);
            return server == null
                ? Request.CreateNotFoundResponse(ErrorCodes.NotFound)
                : Request.CreateResponse(HttpStatusCode.OK, checks(server));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpGet]
        [Route("{serverId:int:min(1)}/general-info")]
        public HttpResponseMessage GetGeneralInfo(int serverId)
        {
            // The method group converts to Func<Server, object>, so it runs only after the lookup
            // succeeds. The min(1) route constraint rejects ids such as 0 or -3 before the action
            // is chosen.
            return ServerChecks(serverId, _diagnosticTransaction.GetGeneralInfo);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Route("database-info")]
        [HttpGet]
        public HttpResponseMessage GetDatabaseInfo()
        {
            // Takes no server id, so there is no lookup and no 404 path.
            return Request.CreateResponse(HttpStatusCode.OK, _diagnosticTransaction.GetDatabaseInfo());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Route("portalandapi-info")]
        [HttpGet]
        public HttpResponseMessage GetPortalAndApiInfo()
        {
            return Request.CreateResponse(HttpStatusCode.OK, _diagnosticTransaction.GetPortalAndApiInfo(Request.RequestUri.Port));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Route("primaryserver-info")]
        [HttpGet]
        public HttpResponseMessage GetPrimaryServerInfo()
        {
            return Request.CreateResponse(HttpStatusCode.OK, _diagnosticTransaction.GetPrimaryServerInfo());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Route("winservice-info")]
        [HttpGet]
        public HttpResponseMessage GetWinServicesInfo()
        {
            return Request.CreateResponse(HttpStatusCode.OK, _diagnosticTransaction.GetWinServicesInfo());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Route("wcfservice-info")]
        [HttpGet]
        public HttpResponseMessage GetWcfServicesInfo()
        {
            return Request.CreateResponse(HttpStatusCode.OK, _diagnosticTransaction.GetWcfServicesInfo());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Route("hcport-info")]
        [HttpGet]
        public HttpResponseMessage GetHcPortInfo()
        {
            return Request.CreateResponse(HttpStatusCode.OK, _diagnosticTransaction.GetHcPortInfo());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Route("hccom-info")]
        [HttpGet]
        public HttpResponseMessage GetHcComInfo()
        {
            return Request.CreateResponse(HttpStatusCode.OK, _diagnosticTransaction.GetHcComInfo());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpGet]
        [Route("{serverId:int:min(1)}/taskscheduler-info")]
        public HttpResponseMessage GetTaskSchedulerInfo(int serverId)
        {
            // Follows the same lookup-then-check path as GetGeneralInfo, with the same 404 for an
            // unknown id.
            return ServerChecks(serverId, _diagnosticTransaction.GetTaskSchedulerInfo);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Route("servers-info")]
        [HttpGet]
        public HttpResponseMessage GetServersInfo()
        {
            // Covers servers without a route id, so it never returns 404.
            return Request.CreateResponse(HttpStatusCode.OK, _diagnosticTransaction.GetServersInfo());
        }
    }
}
