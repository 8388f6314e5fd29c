/*
 * Declares an empty Web API controller with a parameterless constructor.
 */
using System.Net.Http;
using System.Web.Http;

namespace BRARENEX.Workflow.Apis.Controllers
{
    public class StatsController : ApiController
    {
        public StatsController()
        {            
        }
    }
}
