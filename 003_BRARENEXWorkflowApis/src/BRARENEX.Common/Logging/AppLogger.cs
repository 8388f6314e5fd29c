using System.Diagnostics;
using Newtonsoft.Json;

namespace BRARENEX.Common.Logging
{
    public static class Logger
    {
        public static void Info(string message)
        {
            Trace.TraceInformation(message);
        }
    }

    public static class AppLogger
    {
        /// <summary>
        /// The parameters as text for the log.
        /// </summary>
        public static string GetValidParameters(object parameters)
        {
            return JsonConvert.SerializeObject(parameters);
        }
    }
}
