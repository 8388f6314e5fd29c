using System.Collections.Generic;
using System.Linq;
using BRARENEX.DAL;
using BRARENEX.DAL.Models;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.ServerRoles;
using Stubs;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// Sends commands to the managed server that holds a role.
    /// </summary>
    internal static class ManagedServers
    {
        public const string ActiveDirectory = "Active Directory";
        public const string Exchange = "Exchange";
        public const string SharePoint = "SharePoint";
        public const string Skype = "Skype for Business";
        public const string Office365 = "Office 365";
        public const string MailServer = "Mail Server";
        public const string DomainRegistry = "Domain Registry";
        public const string Aws = "AWS EC2";

        public static Server ServerOf(string role)
        {
            var serverRole = DataStore.Find<ServerRoleDto>(r => r.Name == role);
            var server = serverRole == null ? null : DataStore.Find<Server>(serverRole.ServerId ?? 0);
            if (server == null)
            {
                throw new SystemLevelException("No server holds the " + role + " role.", ErrorCodes.PreconditionFailed);
            }
            return server;
        }

        /// <summary>
        /// The server that holds the management role: the panel's primary server.
        /// </summary>
        public static Server Primary()
        {
            var role = DataStore.Find<ServerRoleDto>(r => r.IsManagementRole);
            return ServerOf(role == null ? "management" : role.Name);
        }

        /// <summary>
        /// The server at that address; the primary server for none.
        /// </summary>
        public static Server At(string ipAddress)
        {
            var server = string.IsNullOrEmpty(ipAddress) ? Primary() : DataStore.Find<Server>(s => s.IpAddress == ipAddress);
            if (server == null)
            {
                throw new SystemLevelException("No server has the address '" + ipAddress + "'.", ErrorCodes.NotFound);
            }
            return server;
        }

        /// <summary>
        /// The role of the server named so (by name or host name); NotFound when no server is.
        /// </summary>
        public static string RoleOf(string server)
        {
            var found = DataStore.Find<Server>(s => server != null && (string.Equals(s.Name, server, System.StringComparison.OrdinalIgnoreCase) || string.Equals(s.HostName, server, System.StringComparison.OrdinalIgnoreCase)));
            var serverRole = found == null ? null : DataStore.Find<ServerRoleDto>(r => r.ServerId == found.Id);
            if (serverRole == null)
            {
                throw new SystemLevelException("Server '" + server + "' not found.", ErrorCodes.NotFound);
            }
            return serverRole.Name;
        }

        /// <summary>
        /// Runs the command with the parameters' properties; an identity the server does not know
        /// is a SystemLevelException with the NotFound code. The parameters are an object's
        /// properties or a dictionary.
        /// </summary>
        public static List<Dictionary<string, object>> Run(string role, string command, object parameters)
        {
            return RunOn(ServerOf(role), command, parameters);
        }

        /// <summary>
        /// Runs the command on that server, as Run does.
        /// </summary>
        public static List<Dictionary<string, object>> RunOn(Server server, string command, object parameters)
        {
            var values = parameters as IDictionary<string, object>
                         ?? parameters.GetType().GetProperties().ToDictionary(p => p.Name, p => p.GetValue(parameters));
            try
            {
                return RemoteServer.Run(server.Name, command, values);
            }
            catch (RemoteServerException e)
            {
                throw new SystemLevelException(e.Message, ErrorCodes.NotFound);
            }
        }

        /// <summary>
        /// The value of an object the server gave, as text; "" when it has none.
        /// </summary>
        public static string Text(Dictionary<string, object> found, string key)
        {
            object value;
            return found.TryGetValue(key, out value) ? System.Convert.ToString(value) : "";
        }
    }
}
