/*
 * Reads the Skype for Business topology (services, sites, time zones and PSTN usages) from the
 * server. It also keeps the panel's record of which services and policies each user holds on a
 * Skype server role. Every cmdlet goes through Run to the Skype role of ManagedServers, and most
 * public methods call CheckRole first, so a wrong role id fails before the server is asked. The
 * internal helpers are shared with the policy and policy profile transactions, and Assign replaces
 * a user's SkypeUserAssignmentDto rows one set of kinds at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRARENEX.DAL;
using BRARENEX.DAL.Models;
using BRARENEX.Workflow.Apis.Exceptions;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.ServerRoles;
using BRARENEX.Workflow.Apis.Models.Skype;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;
using Newtonsoft.Json.Linq;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// The topology of the Skype for Business server and what panel users may hand out on it.
    /// </summary>
    public partial class SkypeServerTransaction : ISkypeServerTransaction
    {
        /// <summary>
        /// The policy kinds a panel user or a policy profile holds.
        /// </summary>
        internal static readonly string[] PolicyKinds = { "DialPlan", "VoicePolicy", "PersistentChatPolicy", "MobilityPolicy", "PinPolicy", "LocationPolicy", "ExternalAccessPolicy", "ArchivingPolicy", "ConferencingPolicy" };

        public int CheckSkypeServerConnectivity(SkypeSettingsDto settings)
        {
            // The given name may match either the server's Name or its HostName.
            var server = DataStore.Find<Server>(s => s.Name == settings.ServerName || s.HostName == settings.ServerName);
            var role = server == null ? null : DataStore.Find<ServerRoleDto>(r => r.ServerId == server.Id && r.Name == ManagedServers.Skype);
            // Throws when the server is unknown or has no Skype role.
            ExceptionFactory.ThrowIfNull(role, "No Skype for Business server at " + settings.ServerName + ".");
            // Probes the server: an exception from the command reaches the caller, and the role id
            // is returned only when the command succeeds.
            Run("Get-CsServerVersion", new { });
            return role.Id;
        }

        public List<SkypeServiceDto> GetServices(int serverRoleId, string role)
        {
            CheckRole(serverRoleId);
            // role filters the services by their Skype role, such as Registrar.
            return Run("Get-CsService", new { Role = role }).Select(Read<SkypeServiceDto>).ToList();
        }

        public List<SkypeTopologyDto> GetRegistrarPoolSites(int serverRoleId)
        {
            // GetServices does the role check. Each distinct site id is read once, and Single
            // needs exactly one site per id.
            return GetServices(serverRoleId, "Registrar").Select(s => s.SiteId).Distinct()
                .Select(id => Read<SkypeTopologyDto>(Run("Get-CsSite", new { Identity = id }).Single())).ToList();
        }

        public List<SkypeTopologyDto> GetServerTimeZones(int serverRoleId)
        {
            CheckRole(serverRoleId);
            return Run("Get-TimeZone", new { }).Select(Read<SkypeTopologyDto>).ToList();
        }

        public List<string> ListPstnUsage(int serverRoleId)
        {
            CheckRole(serverRoleId);
            // Each returned object carries a Usage list; all of them are flattened into one list,
            // and repeats are kept.
            return Run("Get-CsPstnUsage", new { }).SelectMany(u => JObject.FromObject(u)["Usage"].ToObject<List<string>>()).ToList();
        }

        public List<SkypeUserAssignmentDto> GetUserServices(string role, int serverRoleId, int userId, string searchTerm)
        {
            // Returns the assignments of that one role whose name matches the search term; a
            // userId of 0 takes every user.
            return Assignments(serverRoleId, userId, new[] { role }).Where(a => a.Name.Matches(searchTerm)).ToList();
        }

        public List<SkypeUserAssignmentDto> AssignServices2User(string role, int userId, AssignSkypeServerPoolListDto input)
        {
            // Each FQDN becomes an item of the role's kind; Assign replaces the user's items of
            // that kind with them, and the new set is returned.
            Assign(userId, input.ServerRoleId, new[] { role }, input.Fqdns.Select(f => new SkypeUserPolicyDto { Kind = role, Name = f }).ToList());
            return Assignments(input.ServerRoleId, userId, new[] { role });
        }

        public SkypeUserPoliciesListDto GetSkypeUserPolicies(int serverRoleId, int userId)
        {
            // Reads only the policy kinds; Cast needs each assignment to be a SkypeUserPolicyDto.
            return new SkypeUserPoliciesListDto { Policies = Assignments(serverRoleId, userId, PolicyKinds).Cast<SkypeUserPolicyDto>().ToList() };
        }

        public void AssignSkypeUserPolicies2User(int userId, AssignSkypeUserPolicyListDto input)
        {
            // Replaces every policy kind at once, so a kind missing from the input leaves the user
            // without that policy.
            Assign(userId, input.ServerRoleId, PolicyKinds, input.Policies);
        }

        /// <summary>
        /// Each item must be of one of the kinds and be on the server, as "Kind:Name": a policy as
        /// "VoicePolicy:Sales", a service as "Role:PoolFqdn".
        /// </summary>
        internal static void Check(int serverRoleId, string[] kinds, List<SkypeUserPolicyDto> items)
        {
            CheckRole(serverRoleId);
            foreach (var item in items)
            {
                // Stops at the first item whose kind is not listed, with InvalidData.
                if (!kinds.Contains(item.Kind))
                {
                    throw new SystemLevelException("Not one of " + string.Join(", ", kinds) + ": " + item.Kind, ErrorCodes.InvalidData);
                }
                var isPolicy = PolicyKinds.Contains(item.Kind);
                // Policy kinds are looked up under Cs plus the kind, and any other kind as a
                // CsService; each lookup fetches the whole list from the server.
                ExceptionFactory.ThrowIfNull(Find(isPolicy ? "Cs" + item.Kind : "CsService", item.Kind + ":" + item.Name), item.Kind + " " + item.Name + " is not on the server.");
            }
        }

        /// <summary>
        /// The panel's record with the id; NotFound when there is none.
        /// </summary>
        internal static T Stored<T>(int id, string what) where T : class
        {
            var record = DataStore.Find<T>(id);
            ExceptionFactory.ThrowIfNull(record, "No " + what + " " + id + ".");
            return record;
        }

        /// <summary>
        /// Refuses (AlreadyExist) a name that one of the panel's records holds already.
        /// </summary>
        internal static void Unique<T>(Func<T, string> name, string value) where T : class
        {
            // Compares case-insensitively across every record of T.
            if (DataStore.Find<T>(r => string.Equals(name(r), value, StringComparison.OrdinalIgnoreCase)) != null)
            {
                throw new SystemLevelException(value + " is in the panel already.", ErrorCodes.AlreadyExist);
            }
        }

        /// <summary>
        /// The id of the Skype for Business server role; 0 when there is none.
        /// </summary>
        internal static int RoleId()
        {
            // Takes the first role with the Skype name, or 0 when there is none.
            var role = DataStore.Find<ServerRoleDto>(r => r.Name == ManagedServers.Skype);
            return role == null ? 0 : role.Id;
        }

        internal static void CheckRole(int serverRoleId)
        {
            var role = DataStore.Find<ServerRoleDto>(serverRoleId);
            // Throws when the id is unknown or belongs to a role other than Skype.
            ExceptionFactory.ThrowIfNull(role == null || role.Name != ManagedServers.Skype ? null : role, "No Skype for Business server role " + serverRoleId + ".");
        }

        internal static List<Dictionary<string, object>> Run(string command, object parameters)
        {
            return ManagedServers.Run(ManagedServers.Skype, command, parameters);
        }

        /// <summary>
        /// The object of the kind with the identity on the server; null when there is none.
        /// </summary>
        internal static Dictionary<string, object> Find(string noun, string identity)
        {
            // Lists all objects of the noun and compares Identity with Equals, so both must be
            // equal strings; a returned object with no Identity key throws.
            return Run("Get-" + noun, new { }).FirstOrDefault(o => Equals(o["Identity"], identity));
        }

        private static T Read<T>(Dictionary<string, object> values)
        {
            // Copies values by property name through JSON.
            return JObject.FromObject(values).ToObject<T>();
        }

        private static List<SkypeUserAssignmentDto> Assignments(int serverRoleId, int userId, string[] kinds)
        {
            // A userId of 0 takes every user of the role.
            return DataStore.Where<SkypeUserAssignmentDto>(a => a.ServerRoleId == serverRoleId && (userId == 0 || a.UserId == userId) && kinds.Contains(a.Kind));
        }

        /// <summary>
        /// The user holds exactly the items of those kinds on the server role.
        /// </summary>
        private static void Assign(int userId, int serverRoleId, string[] kinds, List<SkypeUserPolicyDto> items)
        {
            // Checks first, so invalid input leaves the current assignments untouched.
            Check(serverRoleId, kinds, items);
            // Removes only the kinds given, so assigning services leaves policies alone, and
            // assigning policies leaves services alone.
            DataStore.Delete<SkypeUserAssignmentDto>(a => a.UserId == userId && a.ServerRoleId == serverRoleId && kinds.Contains(a.Kind));
            foreach (var item in items)
            {
                // Each item becomes its own row, repeats included.
                DataStore.Insert(new SkypeUserAssignmentDto { UserId = userId, ServerRoleId = serverRoleId, Kind = item.Kind, Name = item.Name });
            }
        }
    }
}
