// Stand-in for the managed servers and online services the panel commands (Active Directory,
// Exchange, SharePoint, Skype for Business, ...). It takes one command at a time for a named server,
// such as ("ad-01", "New-ADUser", {Identity, DisplayName}), and keeps, per server, one object per
// identity: New (or Enable) creates it, Add/Enable/Set (and any other verb) merge the parameters into it,
// Remove/Disable drop it, and Get returns it, or every object of the command's kind whose values
// equal the other parameters. A Set with a new SamAccountName renames the account: it is known by
// that name from then on. A command on an identity the server never saw fails as the real server
// would. It computes nothing else.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Stubs
{
    public static class RemoteServer
    {
        private const string Kinds = "Kinds";
        private static readonly object Sync = new object();
        private static Dictionary<string, Dictionary<string, Dictionary<string, object>>> _servers =
            new Dictionary<string, Dictionary<string, Dictionary<string, object>>>();
        private static string _stateFile;

        /// <summary>
        /// Keeps the servers' objects in the state file; a missing state file starts from the seed file.
        /// </summary>
        public static void Open(string stateFile, string seedFile)
        {
            lock (Sync)
            {
                _stateFile = stateFile;
                var source = File.Exists(stateFile) ? stateFile : seedFile;
                _servers = File.Exists(source)
                    ? JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, Dictionary<string, object>>>>(File.ReadAllText(source))
                    : new Dictionary<string, Dictionary<string, Dictionary<string, object>>>();
            }
        }

        public static List<Dictionary<string, object>> Run(string server, string command, IDictionary<string, object> parameters)
        {
            var verb = command.Substring(0, command.IndexOf('-'));
            var kind = command.Substring(verb.Length + 1);
            object identityValue;
            parameters.TryGetValue("Identity", out identityValue);
            var identity = identityValue == null ? null : identityValue.ToString();
            lock (Sync)
            {
                Dictionary<string, Dictionary<string, object>> objects;
                if (!_servers.TryGetValue(server, out objects))
                {
                    objects = new Dictionary<string, Dictionary<string, object>>();
                    _servers[server] = objects;
                }
                if (verb == "Get" && identity == null)
                {
                    return objects.Values
                        .Where(o => KindsOf(o).Contains(kind) && parameters.All(p => Equals(Text(o, p.Key), Convert.ToString(p.Value))))
                        .Select(Copy).ToList();
                }
                Dictionary<string, object> found;
                objects.TryGetValue(identity ?? "", out found);
                if (found == null && verb != "New" && verb != "Enable")
                {
                    throw new RemoteServerException(server + ": " + command + ": cannot find an object with identity '" + identity + "'.");
                }
                if (verb == "Get")
                {
                    return new List<Dictionary<string, object>> { Copy(found) };
                }
                if (verb == "Remove" || verb == "Disable")
                {
                    objects.Remove(identity);
                    Save();
                    return new List<Dictionary<string, object>>();
                }
                if (found == null)
                {
                    found = new Dictionary<string, object>();
                    objects[identity] = found;
                }
                foreach (var parameter in parameters)
                {
                    found[parameter.Key] = parameter.Value;
                }
                object accountName;
                if (verb == "Set" && parameters.TryGetValue("SamAccountName", out accountName) && Convert.ToString(accountName) != identity)
                {
                    objects.Remove(identity);
                    found["Identity"] = accountName;
                    objects[Convert.ToString(accountName)] = found;
                }
                var kinds = KindsOf(found);
                if (verb == "New" || verb == "Enable")
                {
                    kinds.Add(kind);
                }
                found[Kinds] = kinds.Distinct().ToList();
                Save();
                return new List<Dictionary<string, object>> { Copy(found) };
            }
        }

        private static List<string> KindsOf(Dictionary<string, object> found)
        {
            object kinds;
            return found.TryGetValue(Kinds, out kinds) && kinds != null
                ? JsonConvert.DeserializeObject<List<string>>(JsonConvert.SerializeObject(kinds))
                : new List<string>();
        }

        private static string Text(Dictionary<string, object> found, string key)
        {
            object value;
            return found.TryGetValue(key, out value) ? Convert.ToString(value) : "";
        }

        private static Dictionary<string, object> Copy(Dictionary<string, object> found)
        {
            return JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(found));
        }

        private static void Save()
        {
            if (_stateFile != null)
            {
                File.WriteAllText(_stateFile, JsonConvert.SerializeObject(_servers, Formatting.Indented));
            }
        }
    }

    /// <summary>
    /// A command the managed server refused.
    /// </summary>
    public class RemoteServerException : Exception
    {
        public RemoteServerException(string message)
            : base(message)
        {
        }
    }
}
