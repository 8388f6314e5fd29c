/*
 * Writes log lines to the System.Diagnostics trace listeners and builds the texts that go into
 * them: failure messages, a password fetch record, and parameters as JSON.
 */
using System;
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

        public static void Error(string message)
        {
            Trace.TraceError(message);
        }

        public static void Error(string message, Exception ex)
        {
            // The exception's ToString adds its type, message, inner exceptions and stack trace on
            // the next line.
            Trace.TraceError(message + Environment.NewLine + ex);
        }
    }

    public static class FailedReason
    {
        public static string ApiEceptionMessage(string actionName, Exception ex)
        {
            return actionName + " failed: " + ex.Message;
        }

        public static string Password(string actionName, string instanceId, int? userId, DateTime? created, string password)
        {
            // A null userId reads as admin, and a null created date leaves "(created )" empty.
            return actionName + ": password of instance " + instanceId + " (created " + created + ") fetched by user " + (userId == null ? "admin" : userId.ToString()) + ": " + password;
        }
    }

    public static class AppLogger
    {
        /// <summary>
        /// The parameters as text for the log.
        /// </summary>
        public static string GetValidParameters(object parameters)
        {
            // Null parameters give the text null.
            return JsonConvert.SerializeObject(parameters);
        }
    }
}
