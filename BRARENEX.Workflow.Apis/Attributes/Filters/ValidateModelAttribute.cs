using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace BRARENEX.Workflow.Apis.Attributes.Filters
{
    /// <summary>
    /// Refuses with 400 a call whose body is missing (but for a GET, which sends none) or whose input
    /// breaks its model's rules.
    /// </summary>
    public class ValidateModelAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            foreach (var binding in actionContext.ActionDescriptor.ActionBinding.ParameterBindings.Where(b => b.WillReadBody && actionContext.Request.Method != HttpMethod.Get))
            {
                object value;
                if (!actionContext.ActionArguments.TryGetValue(binding.Descriptor.ParameterName, out value) || value == null)
                {
                    actionContext.ModelState.AddModelError(binding.Descriptor.ParameterName, "The request body is required.");
                }
            }
            if (!actionContext.ModelState.IsValid)
            {
                actionContext.Response = actionContext.Request.CreateErrorResponse(HttpStatusCode.BadRequest, actionContext.ModelState);
            }
        }
    }
}
