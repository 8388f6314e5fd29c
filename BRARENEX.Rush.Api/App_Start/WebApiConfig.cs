/*
 * Sets the whole program up in one call, in an order the later steps rely on. The data and server
 * stores open first, then AutoMapper is rebuilt. The transaction interfaces get their implementors
 * in a new Unity container. Only then are Web API's resolver, routes, filters and JSON output set,
 * and after them the MVC route and view lookup.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http.Formatting;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;
using AutoMapper;
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Attributes.Filters;
using BRARENEX.Workflow.Apis.Controllers;
using BRARENEX.Workflow.Apis.Helper;
using BRARENEX.Workflow.Apis.Models.ServerRoles;
using Stubs;
using Unity;

namespace BRARENEX.Rush.Api
{
    /// <summary>
    /// The program's one registration: Web API (attribute routes, the container, the filters,
    /// JSON), the MVC routes and view locations, and the store. Application_Start and the tests call it.
    /// </summary>
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config, RouteCollection mvcRoutes, string dataFile, string seedFile)
        {
            DataStore.Open(dataFile, seedFile);
            RemoteServer.Open(Path.ChangeExtension(dataFile, ".servers.json"), Path.Combine(Path.GetDirectoryName(seedFile), "servers.seed.json"));
            // Clears any earlier static mapping, so a repeated Register starts afresh.
            Mapper.Reset();
            Mapper.Initialize(c =>
            {
                c.CreateMap<ServerRoleDto, ServerRoleDto>();
                c.AddProfiles(typeof(BaseController).Assembly);
            });

            var container = new UnityContainer();
            // Only interfaces whose namespace is exactly this one count; sub-namespaces are left
            // out.
            var transactions = typeof(BaseController).Assembly.GetTypes()
                .Where(t => t.IsInterface && t.Namespace == "BRARENEX.Workflow.Apis.Transactions.Interfaces");
            var getImplementor = typeof(HooksHelper).GetMethod("GetImplementor");
            foreach (var transaction in transactions)
            {
                // GetImplementor is a static generic method with no parameters, so it is closed
                // over each interface and invoked without a target or arguments.
                var implementor = getImplementor.MakeGenericMethod(transaction).Invoke(null, null);
                // An interface with no implementor stays unregistered, and the resolver then gives
                // null for it.
                if (implementor != null)
                {
                    container.RegisterInstance(transaction, implementor);
                }
            }
            config.DependencyResolver = new UnityResolver(container);

            config.MapHttpAttributeRoutes();
            config.Filters.Add(new ValidateRightsAttribute());
            config.Filters.Add(new SystemLevelExceptionFilterAttribute());
            config.Filters.Add(new DefaultSearchAttribute());
            // With JSON as the only formatter, every answer is JSON whatever the Accept header
            // asks.
            config.Formatters.Clear();
            config.Formatters.Add(new JsonMediaTypeFormatter());

            // There is no default controller, so the site root does not match this route;
            // /TriggerActions/List/5 runs List with id 5, and /TriggerActions runs Index.
            mvcRoutes.MapRoute("Default", "{controller}/{action}/{id}", new { action = "Index", id = UrlParameter.Optional });
            // {1} is the controller and {0} the view: List of TriggerActions is sought in
            // ~/Views/Modules/TriggerActions/List.cshtml, then in
            // ~/Views/Modules/Shared/List.cshtml.
            var screens = new[] { "~/Views/Modules/{1}/{0}.cshtml", "~/Views/Modules/Shared/{0}.cshtml" };
            // Clearing removes the built-in engines, so views are looked up only in these two
            // places.
            ViewEngines.Engines.Clear();
            ViewEngines.Engines.Add(new RazorViewEngine { ViewLocationFormats = screens, PartialViewLocationFormats = screens });
        }
    }
}
