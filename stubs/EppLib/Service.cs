// Stand-in for EppLib, the EPP client library of the domain registries, which no package registry
// serves. Only the members the callers use are here. A session sends each EPP command, such as
// ("domain:create", {Identity, ...}), to the RemoteServer stand-in named by the host of the
// registry's address: info runs Get, create New, update, renew and transfer Set, delete Remove, on
// the object's kind (Domain, Contact, Registrar). The server keeps one object per identity: a command
// sees only an object of its kind, and a create of a taken identity answers 2302; any other refusal
// answers EPP code 2303 with its message.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Stubs;

namespace EppLib
{
    /// <summary>
    /// A session with a domain registry.
    /// </summary>
    public class Service
    {
        private static readonly Dictionary<string, string> Verbs = new Dictionary<string, string>
        {
            { "info", "Get" }, { "create", "New" }, { "update", "Set" }, { "renew", "Set" }, { "transfer", "Set" }, { "delete", "Remove" }
        };
        private readonly string _server;

        public Service(string address)
        {
            _server = new Uri(address).Host;
        }

        /// <summary>
        /// Sends the command with the parameters' non-null values.
        /// </summary>
        public EppResponse Execute(string command, object parameters)
        {
            var parts = command.Split(':');
            var kind = char.ToUpper(parts[0][0]) + parts[0].Substring(1);
            var values = JObject.FromObject(parameters, new JsonSerializer { NullValueHandling = NullValueHandling.Ignore });
            try
            {
                var kinds = KindsOf((string)values["Identity"]);
                if (parts[1] == "create" ? kinds.Count > 0 : !kinds.Contains(kind))
                {
                    return new EppResponse
                    {
                        Code = parts[1] == "create" ? 2302 : 2303,
                        Message = _server + ": " + command + ": '" + values["Identity"] + "' is " + (kinds.Count > 0 ? "a " + string.Join(", ", kinds) : "unknown") + "."
                    };
                }
                return new EppResponse
                {
                    Code = 1000,
                    Data = RemoteServer.Run(_server, Verbs[parts[1]] + "-" + kind, values.ToObject<Dictionary<string, object>>())
                };
            }
            catch (RemoteServerException e)
            {
                return new EppResponse { Code = 2303, Message = e.Message };
            }
        }

        /// <summary>
        /// The kinds of the server's object with the identity; none when there is no such object.
        /// </summary>
        private List<string> KindsOf(string identity)
        {
            try
            {
                var found = RemoteServer.Run(_server, "Get-Object", new Dictionary<string, object> { { "Identity", identity } });
                return JArray.FromObject(found[0]["Kinds"]).ToObject<List<string>>();
            }
            catch (RemoteServerException)
            {
                return new List<string>();
            }
        }
    }

    /// <summary>
    /// The registry's answer: a code below 2000 is success; Data holds the objects read.
    /// </summary>
    public class EppResponse
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public List<Dictionary<string, object>> Data { get; set; }
    }
}
