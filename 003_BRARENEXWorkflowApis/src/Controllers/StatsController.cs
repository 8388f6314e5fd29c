using System.Net.Http;
using System.Web.Http;
using AutoMapper;
using BRARENEX.Common;
using BRARENEX.Workflow.Apis.Common.Language;
using BRARENEX.Workflow.Apis.Models.Stats;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;

namespace BRARENEX.Workflow.Apis.Controllers
{
    /// <summary>
    /// Derives from ApiController rather than BaseController, and carries neither ValidateRights
    /// nor a route prefix.
    /// </summary>
    public class StatsController : ApiController
    {
        public StatsController()
        {            
        }
    }
}
