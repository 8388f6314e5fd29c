using System;
using System.Text;

namespace BRARENEX.Common.Helpers
{
    public static class Helpers
    {
        /// <summary>
        /// The name of an action as permissions and logs know it: "Controller.Action".
        /// </summary>
        public static string GetActionName(string controllerName, string actionName)
        {
            return controllerName + "." + actionName;
        }
    }

    public static class HelperMethods
    {
        /// <summary>
        /// The UTF-8 text of the base64 value; a FormatException when it is no base64.
        /// </summary>
        public static string DecodeFrom64(string value)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(value));
        }
    }
}
