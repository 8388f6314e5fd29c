using System;

namespace BRARENEX.Workflow.Apis.Attributes.Filters
{
    /// <summary>
    /// Marks an action that a customer in default (with an overdue invoice) may still call.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class AllowDefaulterAttribute : Attribute
    {
    }
}
