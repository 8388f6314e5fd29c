using System;

namespace BRARENEX.Workflow.Apis.Helpers
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// The value converted to T.
        /// </summary>
        public static T To<T>(this object value)
        {
            return (T)Convert.ChangeType(value, typeof(T));
        }
    }
}
