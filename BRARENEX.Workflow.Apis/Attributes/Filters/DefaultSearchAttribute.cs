using System;
using System.Linq;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace BRARENEX.Workflow.Apis.Attributes.Filters
{
    /// <summary>
    /// A [FromUri] search whose query string holds none of its fields binds to null; this gives it
    /// its defaults instead, so a plain list call lists everything.
    /// </summary>
    public class DefaultSearchAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            foreach (var parameter in actionContext.ActionDescriptor.GetParameters()
                .Where(p => p.ParameterBinderAttribute is FromUriAttribute && p.ParameterType.IsClass
                            && actionContext.ActionArguments[p.ParameterName] == null))
            {
                actionContext.ActionArguments[parameter.ParameterName] = Activator.CreateInstance(parameter.ParameterType);
            }
        }
    }
}
