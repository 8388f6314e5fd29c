using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace BRARENEX.Workflow.Apis.Helper
{
    public static class HooksHelper
    {
        /// <summary>
        /// When no assemblies are passed, assembliesToSearch arrives as an empty array, not null.
        /// </summary>
        private static IEnumerable<Type> GetLoadableTypes(this Type type, params Assembly[] assembliesToSearch)
        {
            var assemblies = assembliesToSearch.Length == 0 ? AppDomain.CurrentDomain.GetAssemblies() : assembliesToSearch;
            foreach (var assembly in assemblies)
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (var candidate in types.Where(t => t.IsClass && type.IsAssignableFrom(t)))
                {
                    yield return candidate;
                }
            }
        }

        /// <summary>
        /// Creates the one loadable class that implements T; null when there is none or more than one.
        /// </summary>
        public static T GetImplementor<T>() where T : class
        {
            var implementors = typeof(T).GetLoadableTypes().Where(t => !t.IsPartialClass()).Distinct().ToList();
            return implementors.Count == 1 ? (T)Activator.CreateInstance(implementors[0]) : null;
        }

        /// <summary>
        /// Abstract, open generic and compiler-generated classes are only part of a class and are
        /// never created on their own.
        /// </summary>
        private static bool IsPartialClass(this Type t)
        {
            return t.IsAbstract || t.ContainsGenericParameters || t.IsDefined(typeof(CompilerGeneratedAttribute), false);
        }
    }
}
