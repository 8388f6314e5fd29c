using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using BRARENEX.Common.Constants;
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Helper;
using Newtonsoft.Json.Linq;

namespace BRARENEX.Common.Helpers
{
    /// <summary>
    /// Whether an action reads the panel's stored copy (Active) rather than the server.
    /// </summary>
    public class ConfigKeyRetrivalDto
    {
        public int Id { get; set; }
        public string Action { get; set; }
        public bool Active { get; set; }
    }

    public static class HCRegistry
    {
        public static IEnumerable<ConfigKeyRetrivalDto> EPCXMLConfigKeyRetrivals
        {
            get { return DataStore.All<ConfigKeyRetrivalDto>(); }
        }
    }

    public class PublicFolderSettingParameter
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// A setting of a mail-enabled public folder: the property it is kept in (Name), its value,
    /// and the parameters, by position, of the one change it describes.
    /// </summary>
    public class PublicFolderSetting
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public List<PublicFolderSettingParameter> Parameters { get; set; }
    }

    public static class ExchangePublicFolderAuth
    {
        private static readonly string[] Sender = { "Identity", "Alias", "DisplayName", "RecipientType", "Organization", "PrimarySmtpAddress" };

        private static readonly Dictionary<string, string[]> Classes = new Dictionary<string, string[]>
        {
            { GlobalConstants.PublicFolderAcceptedSendersClass, Sender },
            { GlobalConstants.PublicFolderRejectedSendersClass, Sender },
            { GlobalConstants.PublicFolderForwardingClass, new[] { "Identity", "DeliverToMailboxAndForward", "ForwardingAddress" } }
        };

        /// <summary>
        /// The class's setting with its parameters unset; null for an unknown class.
        /// </summary>
        public static PublicFolderSetting GetPublicFolderAuthClass(string className)
        {
            string[] parameters;
            return Classes.TryGetValue(className, out parameters)
                ? new PublicFolderSetting { Name = className, Parameters = parameters.Select(p => new PublicFolderSettingParameter { Name = p }).ToList() }
                : null;
        }

        public static JObject ExportToJson(PublicFolderSetting setting)
        {
            return JObject.FromObject(setting);
        }
    }

    public static class SenderAuthenticationObject
    {
        /// <summary>
        /// The setting of a sender list class; null for any other class.
        /// </summary>
        public static PublicFolderSetting SenderAuthObjet(string senderClass)
        {
            return senderClass == GlobalConstants.PublicFolderForwardingClass ? null : ExchangePublicFolderAuth.GetPublicFolderAuthClass(senderClass);
        }

        public static JObject ExportToJson(PublicFolderSetting setting)
        {
            return ExchangePublicFolderAuth.ExportToJson(setting);
        }
    }

    public static class PublicFolderResponses
    {
        public static HttpResponseMessage BadRequestError(this HttpRequestMessage request, string message)
        {
            return request.CreateBadRequestResponse(message);
        }

        public static HttpResponseMessage CreateSuccessResponse<T>(this HttpRequestMessage request, HttpStatusCode status, T content)
        {
            return request.CreateResponse(status, content);
        }
    }
}
