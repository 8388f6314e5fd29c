/*
 * Configures the Exchange server role. Mailbox databases and public-folder mailboxes are created,
 * changed and removed through commands run on the Exchange server, and are mirrored as DataStore
 * records whose user-id lists say which users may use them. ActiveSync policies and Outlook
 * Anywhere settings are not stored; they are read back from the command results. Organizations'
 * sync settings are built by SyncOf and written by Save, which inserts a record when it is new.
 * Writes run the server command first and touch the store only after it returns. Most entry points
 * first check through ExchangeRole that the role id names the Exchange role.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRARENEX.Common.Helpers;
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.Exchange;
using BRARENEX.Workflow.Apis.Models.Organization;
using BRARENEX.Workflow.Apis.Models.ServerRoles;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Models.User;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;
using BRARENEX.Workflow.Apis.Wrappers;
using Newtonsoft.Json.Linq;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// The Exchange server roles' configuration, made on the Exchange server (databases and
    /// public-folder mailboxes also kept in the store with the users they are given to), and the
    /// organizations' Exchange sync settings.
    /// </summary>
    public class ExgConfTransaction : IExgConfTransaction
    {
        /// <summary>
        /// Appended to a server name to form the Outlook Anywhere virtual directory identity; for
        /// example, "CAS01" becomes "CAS01\Rpc (Default Web Site)".
        /// </summary>
        private const string OutlookAnywhereDirectory = @"\Rpc (Default Web Site)";

        public ProcessResult<bool> CheckAliasExistance(int organizationId, List<ExchangeRecipientDto> recipients)
        {
            // True if any recipient's alias matches, ignoring case, a stored mailbox of the
            // organization. An empty recipient list gives false.
            return new ProcessResult<bool>(recipients.Any(r => DataStore.Find<ExgMailboxDto>(m => m.OrganizationId == organizationId && string.Equals(m.Alias, r.Alias, StringComparison.OrdinalIgnoreCase)) != null));
        }

        #region Mailbox databases

        public PagedResultDto<ExgMailboxDatabaseDto> GetAllExgMailBoxDB(ExgMailboxDatabaseSearchDto searchDto, int serverRoleId, int conditionalApiUserId, int userId)
        {
            // Throws NotFound before any query when the id is not the Exchange role.
            ExchangeRole(serverRoleId);
            // A database passes when its mailbox or archive users include the given user, checked
            // once for each of the two user ids. An id of 0 drops that check.
            return QueryExtensions.Paged(DataStore.Where<ExgMailboxDatabaseDto>(d => d.ServerRoleId == serverRoleId
                && d.MailboxDatabaseName.Matches(searchDto.SearchTerm)
                && AssignedTo(d.UserIds.Concat(d.ArchiveUserIds), conditionalApiUserId)
                && AssignedTo(d.UserIds.Concat(d.ArchiveUserIds), userId)), searchDto);
        }

        /// <summary>
        /// A database the Exchange server does not know fails the whole assignment, which then
        /// changes nothing.
        /// </summary>
        public AssignExgMailboxResultDto AssignMailboxDB2User(int userId, List<string> databases, bool isArchive = false)
        {
            try
            {
                // Every name is checked on the server before the store changes. The first unknown
                // database stops the loop, and no record is touched.
                databases.ForEach(d => ManagedServers.Run(ManagedServers.Exchange, "Get-MailboxDatabase", new { Identity = d }));
            }
            catch (SystemLevelException e)
            {
                return new AssignExgMailboxResultDto { ErrorCode = ResponseCodes.PowerShellError, Message = e.Message };
            }
            // Runs over every stored database, not only one role's. The user is taken off all of
            // them and put back only on the named ones, using the archive list when isArchive is
            // set.
            Assign(DataStore.All<ExgMailboxDatabaseDto>(), d => isArchive ? d.ArchiveUserIds : d.UserIds,
                d => databases.Contains(d.MailboxDatabaseName), userId);
            return new AssignExgMailboxResultDto { ErrorCode = ResponseCodes.Success, Message = "Mailbox databases assigned." };
        }

        public ExgMailboxDatabaseDto AddExgMailboxDatabase(ExgAddMailboxDatabaseDto databaseDto, int serverRoleId)
        {
            // The duplicate check and the command both use MailboxDatabaseName. The server name
            // comes from the Exchange role's server.
            return Add<ExgMailboxDatabaseDto>(serverRoleId, databaseDto, d => d.MailboxDatabaseName == databaseDto.MailboxDatabaseName, "New-MailboxDatabase", new
            {
                Identity = databaseDto.MailboxDatabaseName,
                Name = databaseDto.MailboxDatabaseName,
                Server = ManagedServers.ServerOf(ManagedServers.Exchange).Name,
                databaseDto.EdbFilePath,
                databaseDto.LogFolderPath,
                databaseDto.ProhibitSendReceiveQuota,
                databaseDto.IsExcludedFromProvisioning
            });
        }

        public ExgMailboxDatabaseDto UpdateExgMailboxDatabase(ExgUpdateMailboxDatabaseDto databaseDto)
        {
            // Found by name alone, across all roles; throws NotFound if absent.
            var database = Named<ExgMailboxDatabaseDto>(d => d.MailboxDatabaseName == databaseDto.MailboxDatabaseName, "Mailbox database");
            // Sends only the quota and the provisioning exclusion to the server, then merges the
            // input into the stored record.
            return Change(database, databaseDto, "Set-MailboxDatabase", new
            {
                Identity = database.MailboxDatabaseName,
                databaseDto.ProhibitSendReceiveQuota,
                databaseDto.IsExcludedFromProvisioning
            });
        }

        public ResponseDto DeleteExgMailboxDatabase(string mailboxDatabaseName, int serverRoleId)
        {
            // The role and the name must both match a stored record; otherwise NotFound is thrown
            // and nothing runs on the server.
            var database = Named<ExgMailboxDatabaseDto>(d => d.ServerRoleId == serverRoleId && d.MailboxDatabaseName == mailboxDatabaseName, "Mailbox database");
            return Remove<ExgMailboxDatabaseDto>(database.Id, "Remove-MailboxDatabase", mailboxDatabaseName, "Mailbox database deleted.");
        }

        #endregion

        #region Public-folder mailboxes

        public List<ExgPfMailboxDto> GetAllExgPfMailBoxes(int serverRoleId, int userId, int conditionalApiUserId)
        {
            // A role id of 0 means all roles and skips the role check.
            if (serverRoleId != 0)
            {
                ExchangeRole(serverRoleId);
            }
            return DataStore.Where<ExgPfMailboxDto>(m => (serverRoleId == 0 || m.ServerRoleId == serverRoleId)
                && AssignedTo(m.UserIds, userId) && AssignedTo(m.UserIds, conditionalApiUserId));
        }

        public ExgPfMailboxDto AddExgPfMailBox(ExchangePfMailboxDto pfMailboxDto, int serverRoleId)
        {
            // Created as a public-folder mailbox in the named database. The name must be free in
            // the store before the command runs.
            return Add<ExgPfMailboxDto>(serverRoleId, pfMailboxDto, m => m.PfMailboxName == pfMailboxDto.PfMailboxName, "New-Mailbox", new
            {
                Identity = pfMailboxDto.PfMailboxName,
                Name = pfMailboxDto.PfMailboxName,
                PublicFolder = true,
                Database = pfMailboxDto.MailboxDatabaseName,
                pfMailboxDto.ProhibitSendReceiveQuota,
                pfMailboxDto.IsExcludedFromServingHierarchy
            });
        }

        public ExgPfMailboxDto UpdateExgPfMailBox(UpdateExchangePfMailboxDto pfMailboxDto)
        {
            var mailbox = Named<ExgPfMailboxDto>(m => m.PfMailboxName == pfMailboxDto.PfMailboxName, "Public-folder mailbox");
            return Change(mailbox, pfMailboxDto, "Set-Mailbox", new
            {
                Identity = mailbox.PfMailboxName,
                pfMailboxDto.ProhibitSendReceiveQuota,
                pfMailboxDto.IsExcludedFromServingHierarchy
            });
        }

        public ResponseDto DeleteExgPfMailBox(string pfMailboxName, int serverRoleId)
        {
            var mailbox = Named<ExgPfMailboxDto>(m => m.ServerRoleId == serverRoleId && m.PfMailboxName == pfMailboxName, "Public-folder mailbox");
            return Remove<ExgPfMailboxDto>(mailbox.Id, "Remove-Mailbox", pfMailboxName, "Public-folder mailbox deleted.");
        }

        public List<ExgPfMailboxDto> AssignExgPfMailboxes(AssignExchangePfMailboxDto pfMailboxDto, int serverRoleId)
        {
            ExchangeRole(serverRoleId);
            // Only checks that the user exists, throwing NotFound otherwise.
            Named<UserDto>(u => u.Id == pfMailboxDto.UserId, "User");
            var mailboxes = DataStore.Where<ExgPfMailboxDto>(m => m.ServerRoleId == serverRoleId);
            // Every requested name must be a mailbox of this role. The first missing one is
            // reported, and nothing is reassigned.
            var unknown = pfMailboxDto.PfMailboxNames.FirstOrDefault(n => mailboxes.All(m => m.PfMailboxName != n));
            if (unknown != null)
            {
                throw new SystemLevelException("Public-folder mailbox not found: " + unknown, ErrorCodes.NotFound);
            }
            // The user ends up on exactly the named mailboxes of this role; mailboxes of other
            // roles keep their assignments.
            Assign(mailboxes, m => m.UserIds, m => pfMailboxDto.PfMailboxNames.Contains(m.PfMailboxName), pfMailboxDto.UserId);
            // Reads the lists Assign just changed, so the result is the user's mailboxes on this
            // role after the change.
            return mailboxes.Where(m => m.UserIds.Contains(pfMailboxDto.UserId)).ToList();
        }

        #endregion

        #region ActiveSync policies

        public List<ActiveSyncPolicyDto> GetActiveSyncPolicies(int serverRoleId)
        {
            ExchangeRole(serverRoleId);
            // Policies are not stored, so each call reads them from the server.
            return Policies("Get", new { });
        }

        public ActiveSyncPolicyDto AddActiveSyncPolicy(int serverRoleId, ActiveSyncPolicyDto policyDto)
        {
            ExchangeRole(serverRoleId);
            // A Get filtered by the policy's name must return nothing before New runs.
            if (Policies("Get", new { policyDto.Name }).Any())
            {
                throw new SystemLevelException("The ActiveSync policy exists already.", ErrorCodes.AlreadyExist);
            }
            return SendPolicy("New", policyDto);
        }

        public ActiveSyncPolicyDto UpdateActiveSyncPolicy(int serverRoleId, ActiveSyncPolicyDto policyDto)
        {
            ExchangeRole(serverRoleId);
            return SendPolicy("Set", policyDto);
        }

        /// <summary>
        /// The policy that was the default stops being it.
        /// </summary>
        public ActiveSyncPolicyDto SetDefaultActiveSyncPolicy(int serverRoleId, string name)
        {
            // Checks the role and that exactly one policy has that name. Single throws otherwise,
            // before any default is touched.
            GetActiveSyncPolicy(serverRoleId, name);
            // Old defaults are cleared first, so that after the last step the named policy is the
            // only default.
            foreach (var current in Policies("Get", new { IsDefault = true }))
            {
                Policies("Set", new { Identity = current.Name, IsDefault = false });
            }
            // Single requires the Set command to return exactly one policy.
            return Policies("Set", new { Identity = name, IsDefault = true }).Single();
        }

        public ResponseDto DeleteActiveSyncPolicy(int serverRoleId, string policyName)
        {
            ExchangeRole(serverRoleId);
            // Any failure comes from the command itself; the response is built only after it
            // returns.
            Policies("Remove", new { Identity = policyName });
            return new ResponseDto { IsSuccess = true, Message = "ActiveSync policy deleted." };
        }

        public ActiveSyncPolicyDto GetActiveSyncPolicy(int serverRoleId, string policyName)
        {
            ExchangeRole(serverRoleId);
            // Single throws unless exactly one policy comes back.
            return Policies("Get", new { Identity = policyName }).Single();
        }

        private static ActiveSyncPolicyDto SendPolicy(string verb, ActiveSyncPolicyDto policy)
        {
            // New and Set get the same parameters, with the name sent as both Identity and Name.
            return Policies(verb, new
            {
                Identity = policy.Name,
                policy.Name,
                policy.DevicePasswordEnabled,
                policy.MinDevicePasswordLength,
                policy.AllowNonProvisionableDevices
            }).Single();
        }

        private static List<ActiveSyncPolicyDto> Policies(string verb, object parameters)
        {
            // The verb prefixes the cmdlet name, so "Set" runs Set-ActiveSyncMailboxPolicy. Each
            // returned object is mapped by property name into a policy.
            return ManagedServers.Run(ManagedServers.Exchange, verb + "-ActiveSyncMailboxPolicy", parameters).Select(Read<ActiveSyncPolicyDto>).ToList();
        }

        #endregion

        #region Outlook Anywhere

        public List<OutlookAnywhrDto> GetOutlookAnywhereServers(int serverRoleId, string casServer)
        {
            ExchangeRole(serverRoleId);
            // A null or empty server name lists every server's settings; otherwise only that
            // server's directory is requested.
            var parameters = string.IsNullOrEmpty(casServer) ? (object)new { } : new { Identity = casServer + OutlookAnywhereDirectory };
            return ManagedServers.Run(ManagedServers.Exchange, "Get-OutlookAnywhere", parameters).Select(ToOutlookAnywhere).ToList();
        }

        public OutlookAnywhrDto UpdateOutlookAnywhere(OutlookAnywhrDto outlookAnywhr, int serverRoleId)
        {
            ExchangeRole(serverRoleId);
            // The DTO's HostName is sent as ExternalHostname, and Single requires exactly one
            // object back.
            return ToOutlookAnywhere(ManagedServers.Run(ManagedServers.Exchange, "Set-OutlookAnywhere", new
            {
                Identity = outlookAnywhr.Server + OutlookAnywhereDirectory,
                ExternalHostname = outlookAnywhr.HostName,
                outlookAnywhr.ExternalClientAuthenticationMethod,
                outlookAnywhr.SSLOffloading
            }).Single());
        }

        private static OutlookAnywhrDto ToOutlookAnywhere(Dictionary<string, object> found)
        {
            var outlookAnywhere = Read<OutlookAnywhrDto>(found);
            // ExternalHostname has no matching DTO property, so it is copied into HostName by
            // hand. A missing key leaves HostName null.
            outlookAnywhere.HostName = (string)JObject.FromObject(found)["ExternalHostname"];
            return outlookAnywhere;
        }

        #endregion

        #region Organizations' sync settings

        public PagedResultDto<ExgOrganizationSyncDto> GetAllExchangeOrganizations(OrganizationSyncSearchDto orgSearch)
        {
            // SyncOf runs for every organization matched by system name or organization name
            // before the list is paged.
            return QueryExtensions.Paged(DataStore.Where<OrganizationDto>(o => o.IsExchange
                    && (o.SystemName.Matches(orgSearch.SearchTerm) || o.OrganizationName.Matches(orgSearch.SearchTerm)))
                .Select(SyncOf).ToList(), orgSearch);
        }

        public ExgOrganizationSyncDto GetOrganizationSyncDetails(int organizationId)
        {
            return SyncOf(Organizations.FindWithExchange(organizationId, null));
        }

        public ExgOrganizationSyncDto SaveSyncMailboxDatabase(int organizationId, ExgUpdateOrganizationADSyncDto input)
        {
            var sync = GetOrganizationSyncDetails(organizationId);
            // The database must exist in the store, and only its name is kept.
            sync.MailboxDatabaseName = Named<ExgMailboxDatabaseDto>(d => d.MailboxDatabaseName == input.MailboxDatabaseName, "Mailbox database").MailboxDatabaseName;
            return Save(sync);
        }

        public ExgOrganizationSyncDto UpdateResourceSyncStatus(int organizationId, ExgUpdateOrganizationADSyncDto input)
        {
            var sync = GetOrganizationSyncDetails(organizationId);
            sync.IsResourceSync = input.IsResourceSync;
            return Save(sync);
        }

        public ExgOrganizationSyncDto UpdateADSyncStatus(int organizationId, ExgUpdateOrganizationADSyncDto input)
        {
            var organization = Organizations.FindWithExchange(organizationId, null);
            var sync = SyncOf(organization);
            sync.IsADSync = input.IsADSync;
            // Only turning the flag on syncs directory objects and stamps LastSyncDate on the
            // organization. If the sync throws, neither record is saved.
            if (sync.IsADSync)
            {
                DirectoryObjects.Sync(organization);
                organization.LastSyncDate = DateTime.UtcNow;
                DataStore.Update(organization);
            }
            return Save(sync);
        }

        public ExgOrganizationSyncDto UpdateMailboxDatabaseName(int organizationId)
        {
            var organization = Organizations.FindWithExchange(organizationId, null);
            var sync = SyncOf(organization);
            // Takes the database used by most of the organization's mailboxes; for example, DB1,
            // DB2, DB1 gives DB1. On a tie the database met first wins, because grouping keeps
            // first-appearance order and OrderByDescending is stable. If no mailbox names a
            // database, the saved name stays.
            sync.MailboxDatabaseName = ManagedServers.Run(ManagedServers.Exchange, "Get-Mailbox", new { Organization = organization.SystemName })
                .Select(m => (string)JObject.FromObject(m)["Database"]).Where(d => !string.IsNullOrEmpty(d))
                .GroupBy(d => d).OrderByDescending(g => g.Count()).Select(g => g.Key).FirstOrDefault() ?? sync.MailboxDatabaseName;
            return Save(sync);
        }

        /// <summary>
        /// The database the organization's new mailboxes go to: the one saved for it, else the
        /// first assigned to a user of its customer; their archives go to such a user's archive database.
        /// </summary>
        internal static string DatabaseOf(OrganizationDto organization, bool isArchive)
        {
            // Takes the first stored database whose chosen list holds a user of the organization's
            // customer. For example, DB2 listing customer user 9 wins when DB1 lists none.
            var assigned = DataStore.Where<ExgMailboxDatabaseDto>(d => (isArchive ? d.ArchiveUserIds : d.UserIds)
                    .Any(id => DataStore.Find<UserDto>(u => u.Id == id && u.CustomerId == organization.CustomerId) != null))
                .Select(d => d.MailboxDatabaseName).FirstOrDefault();
            // Archives ignore the saved name. Ordinary mailboxes fall back to the assigned
            // database only when none is saved, and either result can be null.
            return isArchive ? assigned : SyncOf(organization).MailboxDatabaseName ?? assigned;
        }

        private static ExgOrganizationSyncDto SyncOf(OrganizationDto organization)
        {
            // A new record is not saved here; its Id stays 0, which Save reads as new.
            var sync = DataStore.Find<ExgOrganizationSyncDto>(s => s.OrganizationId == organization.Id)
                       ?? new ExgOrganizationSyncDto { OrganizationId = organization.Id };
            // The names are copied from the organization on every read, so any later save stores
            // the current ones.
            sync.SystemName = organization.SystemName;
            sync.OrganizationName = organization.OrganizationName;
            return sync;
        }

        private static ExgOrganizationSyncDto Save(ExgOrganizationSyncDto sync)
        {
            if (sync.Id == 0)
            {
                return DataStore.Insert(sync);
            }
            DataStore.Update(sync);
            return sync;
        }

        #endregion

        private static void ExchangeRole(int serverRoleId)
        {
            // The role must exist and be named ManagedServers.Exchange; any other id throws
            // NotFound.
            var role = DataStore.Find<ServerRoleDto>(serverRoleId);
            if (role == null || role.Name != ManagedServers.Exchange)
            {
                throw new SystemLevelException("No Exchange server role has that id.", ErrorCodes.NotFound);
            }
        }

        private static T Named<T>(Func<T, bool> match, string what) where T : class
        {
            // Returns the first match, or throws NotFound with the given label, such as "User not
            // found.".
            var found = DataStore.Find(match);
            if (found == null)
            {
                throw new SystemLevelException(what + " not found.", ErrorCodes.NotFound);
            }
            return found;
        }

        /// <summary>
        /// Makes the object on the Exchange server and keeps the input as the role's record.
        /// </summary>
        private static T Add<T>(int serverRoleId, object input, Func<T, bool> sameName, string command, object parameters) where T : class
        {
            ExchangeRole(serverRoleId);
            // The name check covers every stored record of type T that the caller's match accepts.
            if (DataStore.Find(sameName) != null)
            {
                throw new SystemLevelException("The name is taken.", ErrorCodes.AlreadyExist);
            }
            // The command runs before the insert, so a failing command leaves no record.
            ManagedServers.Run(ManagedServers.Exchange, command, parameters);
            // The stored record is the input's properties plus ServerRoleId.
            return DataStore.Insert(Merge<T>(input, new { ServerRoleId = serverRoleId }));
        }

        /// <summary>
        /// Changes the object on the Exchange server and takes the input's values into its record.
        /// </summary>
        private static T Change<T>(T record, object input, string command, object parameters)
        {
            // If the command throws, the record stays as it was.
            ManagedServers.Run(ManagedServers.Exchange, command, parameters);
            // Input properties overwrite the record's, nulls included; for example, a null quota
            // in the input clears the stored quota.
            record = Merge<T>(record, input);
            DataStore.Update(record);
            return record;
        }

        private static ResponseDto Remove<T>(int id, string command, string identity, string message)
        {
            // The record is deleted only after the command returns.
            ManagedServers.Run(ManagedServers.Exchange, command, new { Identity = identity });
            DataStore.Delete<T>(id);
            return new ResponseDto { IsSuccess = true, Id = id, Message = message };
        }

        /// <summary>
        /// The user holds, of the records, just the chosen ones.
        /// </summary>
        private static void Assign<T>(List<T> records, Func<T, List<int>> userIdsOf, Func<T, bool> chosen, int userId)
        {
            foreach (var record in records)
            {
                // Removing before adding keeps the user on a chosen record once. For example, user
                // 7 on A and B, with B and C chosen, ends on B and C only.
                userIdsOf(record).Remove(userId);
                if (chosen(record))
                {
                    userIdsOf(record).Add(userId);
                }
                // Every record is written, whether or not it changed.
                DataStore.Update(record);
            }
        }

        private static bool AssignedTo(IEnumerable<int> userIds, int userId)
        {
            // A user id of 0 means no filter. For example, user 0 passes any record, while user 5
            // passes only records listing 5.
            return userId == 0 || userIds.Contains(userId);
        }

        private static T Read<T>(object source)
        {
            // Round-trips through JSON, so properties map by name and unmatched ones are dropped.
            return JObject.FromObject(source).ToObject<T>();
        }

        private static T Merge<T>(object record, object changes)
        {
            var merged = JObject.FromObject(record);
            // Null values in the changes replace the record's values instead of being skipped.
            merged.Merge(JObject.FromObject(changes), new JsonMergeSettings { MergeNullValueHandling = MergeNullValueHandling.Merge });
            return merged.ToObject<T>();
        }
    }
}
