using System;
using System.Collections.Generic;
using System.Web.Http.Filters;
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Models.Authentication;
using BRARENEX.Workflow.Apis.Models.Shared;

namespace BRARENEX.Workflow.Apis.Attributes.Filters
{
    /// <summary>
    /// After the action succeeds, stores an audit entry. idField and customFieldValue are dotted
    /// paths into the action's arguments, such as "input.TriggerName"; a path that names nothing
    /// leaves its value empty.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public class AuditAttribute : ActionFilterAttribute
    {
        private readonly string _module;
        private readonly string _action;
        private readonly string _idField;
        private readonly string _customFieldValue;

        public AuditAttribute(string module, string action, string idField = "", string customFieldValue = "")
        {
            _module = module;
            _action = action;
            _idField = idField;
            _customFieldValue = customFieldValue;
        }

        /// <summary>
        /// With the id path alone; without it a call of three strings would fit both others.
        /// </summary>
        public AuditAttribute(string module, string action, string idField)
            : this(module, action, idField, "")
        {
        }

        /// <summary>
        /// The same with the names the Office 365 controller gives the paths.
        /// </summary>
        public AuditAttribute(string module, string action, string resourceId, object customData = null)
            : this(module, action, resourceId, (string)customData ?? "")
        {
        }

        public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
        {
            if (actionExecutedContext.Exception != null || !actionExecutedContext.Response.IsSuccessStatusCode)
            {
                return;
            }
            var arguments = actionExecutedContext.ActionContext.ActionArguments;
            object user;
            actionExecutedContext.Request.Properties.TryGetValue(AuthenticatedUser.PropertyKey, out user);
            DataStore.Insert(new AuditLogDto
            {
                Module = _module,
                Action = _action,
                RecordId = Resolve(arguments, _idField),
                CustomFieldValue = Resolve(arguments, _customFieldValue),
                UserId = user == null ? 0 : ((AuthenticatedUser)user).UserId,
                Date = DateTime.UtcNow
            });
        }

        private static string Resolve(IDictionary<string, object> arguments, string path)
        {
            var parts = string.IsNullOrEmpty(path) ? new string[0] : path.Split('.');
            object value;
            if (parts.Length == 0 || !arguments.TryGetValue(parts[0], out value))
            {
                return null;
            }
            for (var i = 1; i < parts.Length && value != null; i++)
            {
                var property = value.GetType().GetProperty(parts[i]);
                value = property == null ? null : property.GetValue(value);
            }
            return value == null ? null : value.ToString();
        }
    }
}
