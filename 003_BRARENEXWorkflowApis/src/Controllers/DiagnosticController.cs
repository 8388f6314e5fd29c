using System.Web.Http;
using BRARENEX.Workflow.Apis.Attributes.Filters;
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
        private readonly IDiagnosticTransaction _diagnosticTransaction;
        private readonly IServersTransaction _serversTransaction;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DiagnosticController(IDiagnosticTransaction diagnosticTransaction, IServersTransaction serversTransaction)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpGet]
        [Route("{serverId:int:min(1)}/general-info")]
        public HttpResponseMessage GetGeneralInfo(int serverId)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Route("database-info")]
        [HttpGet]
        public HttpResponseMessage GetDatabaseInfo()
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Route("portalandapi-info")]
        [HttpGet]
        public HttpResponseMessage GetPortalAndApiInfo()
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Route("primaryserver-info")]
        [HttpGet]
        public HttpResponseMessage GetPrimaryServerInfo()
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Route("winservice-info")]
        [HttpGet]
        public HttpResponseMessage GetWinServicesInfo()
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Route("wcfservice-info")]
        [HttpGet]
        public HttpResponseMessage GetWcfServicesInfo()
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Route("hcport-info")]
        [HttpGet]
        public HttpResponseMessage GetHcPortInfo()
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Route("hccom-info")]
        [HttpGet]
        public HttpResponseMessage GetHcComInfo()
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpGet]
        [Route("{serverId:int:min(1)}/taskscheduler-info")]
        public HttpResponseMessage GetPrimaryServerInfo(int serverId)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Route("servers-info")]
        [HttpGet]
        public HttpResponseMessage GetServersInfo()
        {
            return null;
        }
    }
}
