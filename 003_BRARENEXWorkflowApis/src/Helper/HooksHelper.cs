using System;
using System.Collections.Generic;
using System.Reflection;

namespace BRARENEX.Workflow.Apis.Helper
{
    public static class HooksHelper
    {
        /// <summary>
        /// When no assemblies are passed, assembliesToSearch arrives as an empty array, not null.
        /// </summary>
        private static IEnumerable<Type> GetLoadableTypes(this Type type, params Assembly[] assembliesToSearch)
        {
            return null;
        }

        public static T GetImplementor<T>() where T : class
        {
            return null;
        }
        private static bool IsPartialClass(this Type t)
        {
            return true;
        }
    }
}
