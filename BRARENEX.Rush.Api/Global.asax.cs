/*
 * Starts the application. The data file comes from the DataFile setting or ~/App_Data/data.json,
 * and both files are mapped to disk paths. The one registration then runs, and the Office 365
 * domains are put in application state.
 */
using System.Configuration;
using System.Web;
using System.Web.Http;
using System.Web.Routing;
using BRARENEX.Common.Constants;
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Models.Office365;

namespace BRARENEX.Rush.Api
{
    public class WebApiApplication : HttpApplication
    {
        protected void Application_Start()
        {
            var dataFile = ConfigurationManager.AppSettings["DataFile"] ?? "~/App_Data/data.json";
            GlobalConfiguration.Configure(config => WebApiConfig.Register(config, RouteTable.Routes,
                Server.MapPath(dataFile), Server.MapPath("~/App_Data/seed.json")));
            Application[Constants.Office365DomainsApplicationKey] = DataStore.All<Office365DomainDto>();
        }
    }
}
