/*
 * Creates, changes and drops databases and logins on the server of the database role, and mirrors
 * each one as a record in DataStore. Almost every statement goes through Query, which opens a new
 * connection as the server record's login. Query also turns a server refusal into a
 * SystemLevelException before the store changes. Assign keeps GRANT and REVOKE in step with a
 * login's stored DatabaseIds. Backup, shrink, restore and connectivity tests run through Record,
 * which stores each run in the database's task history whether it failed or not.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.Databases;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;
using MySqlConnector;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// Databases and logins on the server of the database role, a MariaDB reached with the server
    /// record's address and login. Names go into the SQL as quoted identifiers, values as parameters
    /// (@p0, @p1, ...). Logins are made for any host ('%'); each assigned database grants all on it.
    /// </summary>
    public class DatabasesTransaction : IDatabasesTransaction
    {
        /// <summary>
        /// Passed to ManagedServers.ServerOf to pick the server whose host and login serve every
        /// connection and every mysqldump run.
        /// </summary>
        private const string Role = "Database Server";
        /// <summary>
        /// Appended straight after a quoted name, giving for example `shop`@'%'.
        /// </summary>
        private const string Host = "@'%'";

        /// <summary>
        /// Backups are written under the application's base directory. They stay there until
        /// DeleteDatabase removes the files of that database's tasks.
        /// </summary>
        private static readonly string BackupFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data/backups");

        public PagedResultDto<DatabaseDto> GetAllDatabases(DatabaseSearchDto searchDto)
        {
            return Paged(DataStore.Where<DatabaseDto>(d => d.DatabaseName.Matches(searchDto.SearchTerm)), searchDto);
        }

        public List<DatabaseDto> GetUserAssignedDatabases(int databaseUserId)
        {
            // Throws through GetDatabaseUserDetail for an unknown login, and through
            // GetDatabaseDetail for any listed id whose record is gone.
            return GetDatabaseUserDetail(databaseUserId).DatabaseIds.Select(GetDatabaseDetail).ToList();
        }

        public DatabaseDto AddDatabase(DatabaseDto input, int customerId)
        {
            // Refuses the name if the panel holds it or the server has a schema of that name
            // outside the panel. This happens before any SQL runs.
            Unused(input.DatabaseName, GetSystemDatabases(new ImportDatabaseSearchDto()), DataStore.Find<DatabaseDto>(d => d.DatabaseName == input.DatabaseName));
            // The collation goes in as @p0 only when one is given; otherwise the server picks its
            // default.
            Execute("CREATE DATABASE " + Quote(input.DatabaseName) + (string.IsNullOrEmpty(input.Collation) ? "" : " COLLATE @p0"), input.Collation);
            // Owned reads back the collation the server actually set, so the stored value is the
            // server's, not the input's.
            return DataStore.Insert(Owned(input, customerId));
        }

        public DatabaseDto GetDatabaseDetail(int databaseId)
        {
            return QueryExtensions.Found(DataStore.Find<DatabaseDto>(databaseId), "Database");
        }

        public DatabaseDto UpdateDatabase(int databaseId, UpdateDatabaseDto input)
        {
            var database = GetDatabaseDetail(databaseId);
            // The server is changed first. The record is updated only if the ALTER went through,
            // because a refusal throws from Query.
            Execute("ALTER DATABASE " + Quote(database.DatabaseName) + " COLLATE @p0", input.Collation);
            database.Collation = input.Collation;
            DataStore.Update(database);
            return database;
        }

        /// <summary>
        /// Revokes the database from its logins, drops it and deletes its history and backups.
        /// </summary>
        public StatusDto DeleteDatabase(int databaseId)
        {
            // The database record must still exist while the grants are revoked, because Assign
            // looks up each database name by id.
            var database = GetDatabaseDetail(databaseId);
            // Revoking first also strips the id from every login's stored list.
            foreach (var user in GetDatabaseAssignedUsers(databaseId))
            {
                Assign(user, user.DatabaseIds.Where(id => id != databaseId));
            }
            // If the server refuses the drop, the revokes already done stay done, and the records
            // and backups are kept.
            Execute("DROP DATABASE " + Quote(database.DatabaseName));
            foreach (var task in DataStore.Where<DatabaseTaskDto>(t => t.DatabaseId == databaseId && t.BackupFile != null))
            {
                File.Delete(task.BackupFile);
            }
            // Clears the whole task history after the backup files are removed, then the database
            // record itself.
            DataStore.Delete<DatabaseTaskDto>(t => t.DatabaseId == databaseId);
            DataStore.Delete<DatabaseDto>(databaseId);
            return new StatusDto { IsSuccess = true, Message = "Database deleted." };
        }

        /// <summary>
        /// The listed logins get the database, the others lose it.
        /// </summary>
        public List<DatabaseUserDto> AssignUsersToDatabase(int databaseId, AssignUserstoDatabaseDto input)
        {
            GetDatabaseDetail(databaseId);
            // Resolves every listed login first, so an unknown id throws before any grant changes.
            var listed = input.DatabaseUserIds.Select(GetDatabaseUserDetail).ToList();
            // The assigned users are read before any additions, so only previously assigned logins
            // missing from the list lose the database.
            foreach (var user in GetDatabaseAssignedUsers(databaseId).Where(u => !input.DatabaseUserIds.Contains(u.Id)))
            {
                Assign(user, user.DatabaseIds.Where(id => id != databaseId));
            }
            foreach (var user in listed)
            {
                // Concat can repeat the id. Assign removes duplicates, and it grants nothing for a
                // login that already held the database.
                Assign(user, user.DatabaseIds.Concat(new[] { databaseId }));
            }
            return GetDatabaseAssignedUsers(databaseId);
        }

        /// <summary>
        /// Signs in to the database as the login; a refusal is a failed test in the history.
        /// </summary>
        public DatabaseTaskDto TestDatabaseConnectivity(int databaseId, DatabaseConnectivityDto input, int userId)
        {
            var database = GetDatabaseDetail(databaseId);
            // No backup file is attached. A refused sign-in, such as a wrong password, is caught
            // by Record and stored as a failed Connectivity task, not thrown.
            return Record(database, "Connectivity", userId, null, () =>
            {
                // The connection is opened only to prove the login works and is closed at once.
                using (Open(database.DatabaseName, input.UserName, input.Password))
                {
                    return "Connected to " + database.DatabaseName + " as " + input.UserName + ".";
                }
            });
        }

        /// <summary>
        /// The databases of the server that the panel does not hold, its own schemas left out.
        /// </summary>
        public List<string> GetSystemDatabases(ImportDatabaseSearchDto searchDto)
        {
            var held = DataStore.All<DatabaseDto>().Select(d => d.DatabaseName);
            // Lists every schema except the four system ones. Except then drops the names the
            // panel holds (and any duplicates), and the search term filters what is left.
            return Query("SELECT SCHEMA_NAME FROM information_schema.SCHEMATA WHERE SCHEMA_NAME NOT IN ('information_schema', 'mysql', 'performance_schema', 'sys') ORDER BY 1")
                .Except(held).Where(n => n.Matches(searchDto.SearchTerm)).ToList();
        }

        /// <summary>
        /// Takes a database of the server into the panel, with the logins granted on it.
        /// </summary>
        public DatabaseDto ImportDatabase(ImportDatabaseDto input, int customerId)
        {
            // Only a schema on the server that the panel does not hold yet can be imported.
            if (!GetSystemDatabases(new ImportDatabaseSearchDto()).Contains(input.DatabaseName))
            {
                throw new SystemLevelException("The server has no database " + input.DatabaseName + " outside the panel.", ErrorCodes.NotFound);
            }
            // Owned fills in the owner, the server and the collation the server reports for this
            // schema.
            var database = DataStore.Insert(Owned(new DatabaseDto { DatabaseName = input.DatabaseName }, customerId));
            // Finds the logins that hold a database-level grant for any host on exactly this name.
            foreach (var name in Query("SELECT DISTINCT User FROM mysql.db WHERE Db = @p0 AND Host = '%'", input.DatabaseName))
            {
                // Reuses the panel's login of that name or stores a new one. No CREATE USER runs,
                // because the login already exists on the server.
                var user = DataStore.Find<DatabaseUserDto>(u => u.UserName == name) ?? DataStore.Insert(new DatabaseUserDto { UserName = name, CustomerId = customerId });
                // The id is added directly without Assign, since the server already holds the
                // grant.
                user.DatabaseIds.Add(database.Id);
                DataStore.Update(user);
            }
            return database;
        }

        public PagedResultDto<DatabaseUserDto> GetAllDatabaseUsers(DatabaseUserSearchDto searchDto)
        {
            return Paged(DataStore.Where<DatabaseUserDto>(u => u.UserName.Matches(searchDto.SearchTerm)), searchDto);
        }

        public List<DatabaseUserDto> GetDatabaseAssignedUsers(int databaseId)
        {
            GetDatabaseDetail(databaseId);
            return DataStore.Where<DatabaseUserDto>(u => u.DatabaseIds.Contains(databaseId));
        }

        public DatabaseUserDto AddDatabaseUser(DatabaseUserDto input, int customerId)
        {
            // The same two-sided name check as for databases, here against logins for any host.
            Unused(input.UserName, GetSystemDatabaseUsers(new ImportDatabaseSearchDto()), DataStore.Find<DatabaseUserDto>(u => u.UserName == input.UserName));
            // Every database id is checked before the login is created, so an unknown id throws
            // before CREATE USER.
            var databaseIds = input.DatabaseIds.Select(id => GetDatabaseDetail(id).Id).ToList();
            // The password goes to the server as a parameter only.
            Execute("CREATE USER " + Quote(input.UserName) + Host + " IDENTIFIED BY @p0", input.Password);
            // It is cleared before storing, and the empty list makes Assign treat every requested
            // database as new and grant each one.
            input.Password = null;
            input.DatabaseIds = new List<int>();
            input.CustomerId = customerId;
            var user = DataStore.Insert(input);
            Assign(user, databaseIds);
            return user;
        }

        public DatabaseUserDto GetDatabaseUserDetail(int databaseUserId)
        {
            return QueryExtensions.Found(DataStore.Find<DatabaseUserDto>(databaseUserId), "Database login");
        }

        public StatusDto ChangeDatabaseUserPassword(int databaseUserId, UpdateDatabaseUserDto input)
        {
            // Only the server changes; the stored record has no password to update.
            Execute("ALTER USER " + Quote(GetDatabaseUserDetail(databaseUserId).UserName) + Host + " IDENTIFIED BY @p0", input.Password);
            return new StatusDto { IsSuccess = true, Message = "Password changed." };
        }

        public StatusDto DeleteDatabaseUser(int databaseUserId)
        {
            // The login is dropped on the server first; its record is deleted only if the server
            // accepts.
            Execute("DROP USER " + Quote(GetDatabaseUserDetail(databaseUserId).UserName) + Host);
            DataStore.Delete<DatabaseUserDto>(databaseUserId);
            return new StatusDto { IsSuccess = true, Message = "Database login deleted." };
        }

        /// <summary>
        /// The login gets the listed databases and loses the others.
        /// </summary>
        public List<DatabaseDto> AssignDatabasesToUser(int databaseUserId, AssignDatabasestoUserDto input)
        {
            var user = GetDatabaseUserDetail(databaseUserId);
            // Every id is checked before Assign runs, so an unknown id changes nothing.
            input.DatabaseIds.ForEach(id => GetDatabaseDetail(id));
            Assign(user, input.DatabaseIds);
            return GetUserAssignedDatabases(databaseUserId);
        }

        /// <summary>
        /// The logins of the server (for any host) that the panel does not hold.
        /// </summary>
        public List<string> GetSystemDatabaseUsers(ImportDatabaseSearchDto searchDto)
        {
            var held = DataStore.All<DatabaseUserDto>().Select(u => u.UserName);
            // Only logins for any host count. Except removes the logins the panel already holds.
            return Query("SELECT User FROM mysql.user WHERE Host = '%' ORDER BY 1").Except(held).Where(n => n.Matches(searchDto.SearchTerm)).ToList();
        }

        public PagedResultDto<DatabaseTaskDto> GetAllDatabaseTasks(int databaseId, DatabaseTaskSearchDto searchDto)
        {
            GetDatabaseDetail(databaseId);
            // Checks the database exists, then filters its tasks by type with the search term.
            return Paged(DataStore.Where<DatabaseTaskDto>(t => t.DatabaseId == databaseId && t.TaskType.Matches(searchDto.SearchTerm)), searchDto);
        }

        /// <summary>
        /// Dumps the database with mysqldump into a file of App_Data/backups.
        /// </summary>
        public DatabaseTaskDto BackupDatabase(int databaseId, int userId)
        {
            var database = GetDatabaseDetail(databaseId);
            var server = ManagedServers.ServerOf(Role);
            // For example, database 7 gets a file named database-7- followed by a UTC timestamp
            // down to milliseconds and .sql, so backups never overwrite each other.
            var file = Path.Combine(BackupFolder, "database-" + databaseId + "-" + DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + ".sql");
            // The file path is stored on the task even when the dump fails. RestoreDatabase only
            // takes successful backups.
            return Record(database, "Backup", userId, file, () =>
            {
                // Creates the folder if it is missing; this does nothing if it exists.
                Directory.CreateDirectory(BackupFolder);
                // Each value is wrapped by Argument. The password never appears on the command
                // line.
                var start = new ProcessStartInfo("mysqldump", "--single-transaction -h " + Argument(server.HostName) + " -u " + Argument(server.UserName)
                                                              + " --result-file=" + Argument(file) + " " + Argument(database.DatabaseName))
                {
                    UseShellExecute = false,
                    RedirectStandardError = true
                };
                // mysqldump reads the password from the MYSQL_PWD environment variable.
                start.EnvironmentVariables["MYSQL_PWD"] = server.Password;
                using (var process = Process.Start(start))
                {
                    // Standard error is read to the end before waiting, so a full pipe cannot
                    // block the child process.
                    var error = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        // A non-zero exit throws with the tool's error text. Record then stores it
                        // as the message of a failed task.
                        throw new InvalidOperationException(error);
                    }
                }
                return "Backed up to " + Path.GetFileName(file) + ".";
            });
        }

        /// <summary>
        /// Optimizes each table of the database.
        /// </summary>
        public DatabaseTaskDto ShrinkDatabase(int databaseId, int userId)
        {
            var database = GetDatabaseDetail(databaseId);
            return Record(database, "Shrink", userId, null, () =>
            {
                // Only base tables are listed, so views are left alone.
                var tables = Query("SELECT TABLE_NAME FROM information_schema.TABLES WHERE TABLE_SCHEMA = @p0 AND TABLE_TYPE = 'BASE TABLE'", database.DatabaseName);
                // Each OPTIMIZE runs on its own connection through Execute, and its result rows
                // are discarded.
                tables.ForEach(t => Execute("OPTIMIZE TABLE " + Quote(database.DatabaseName) + "." + Quote(t)));
                return tables.Count + " tables optimized.";
            });
        }

        /// <summary>
        /// Creates the database anew from the backup of the given task, else of its latest one.
        /// </summary>
        public DatabaseTaskDto RestoreDatabase(int databaseId, RestoreDatabaseDto input, int userId)
        {
            var database = GetDatabaseDetail(databaseId);
            // A BackupTaskId of 0 means any successful backup of this database. The last match in
            // the order DataStore.Where returns is taken.
            var backup = DataStore.Where<DatabaseTaskDto>(t => t.DatabaseId == databaseId && t.TaskType == "Backup" && t.IsSuccess
                                                               && (input.BackupTaskId == 0 || t.Id == input.BackupTaskId)).LastOrDefault();
            // A missing record or missing file throws before anything is dropped.
            if (backup == null || !File.Exists(backup.BackupFile))
            {
                throw new SystemLevelException("No backup of the database to restore.", ErrorCodes.NotFound);
            }
            return Record(database, "Restore", userId, backup.BackupFile, () =>
            {
                Execute("DROP DATABASE " + Quote(database.DatabaseName));
                // The database is created again with the collation stored on its record.
                Execute("CREATE DATABASE " + Quote(database.DatabaseName) + " COLLATE @p0", database.Collation);
                // Connects as the panel login with this database as the default, so the dump's
                // unqualified statements apply to it.
                using (var connection = Open(database.DatabaseName))
                // mysqldump ends each trigger with ;; between DELIMITER lines, which only the mysql client reads.
                using (var command = new MySqlCommand(Regex.Replace(File.ReadAllText(backup.BackupFile), @"^DELIMITER ;;\r?\n(.*?);;\r?\nDELIMITER ;\r?$", "$1;",
                                                                    RegexOptions.Multiline | RegexOptions.Singleline), connection))
                {
                    // The whole rewritten script runs as one command. For example, "DELIMITER ;;",
                    // "CREATE TRIGGER t ... END ;;", "DELIMITER ;" on three lines become the
                    // single line "CREATE TRIGGER t ... END ;". The lazy match ends each block at
                    // its own ;; line.
                    command.ExecuteNonQuery();
                }
                return "Restored from " + Path.GetFileName(backup.BackupFile) + ".";
            });
        }

        /// <summary>
        /// Grants the login the databases it newly gets and revokes those it loses.
        /// </summary>
        private static void Assign(DatabaseUserDto user, IEnumerable<int> databaseIds)
        {
            // Duplicates are removed, so a repeated id grants once and is stored once.
            var ids = databaseIds.Distinct().ToList();
            // The ids the login gets that it did not hold before. Pattern escapes _ and % so the
            // grant covers this name only.
            foreach (var id in ids.Except(user.DatabaseIds))
            {
                Execute("GRANT ALL PRIVILEGES ON " + Quote(Pattern(DataStore.Find<DatabaseDto>(id).DatabaseName)) + ".* TO " + Quote(user.UserName) + Host);
            }
            // The ids the login held that are not in the new list, turned into database names.
            foreach (var name in user.DatabaseIds.Except(ids).Select(id => DataStore.Find<DatabaseDto>(id).DatabaseName))
            {
                // The grant as the server holds it: the panel's own, or an imported one made without escaping.
                foreach (var granted in Query("SELECT Db FROM mysql.db WHERE User = @p0 AND Host = '%' AND Db IN (@p1, @p2)", user.UserName, Pattern(name), name))
                {
                    // Revokes under the exact Db text the server holds. For my_db that is `my\_db`
                    // or `my_db`. If neither is found, nothing is revoked, but the id still leaves
                    // the stored list.
                    Execute("REVOKE ALL PRIVILEGES ON " + Quote(granted) + ".* FROM " + Quote(user.UserName) + Host);
                }
            }
            // The list is stored only after every GRANT and REVOKE has run, so a refusal throws
            // before the record changes.
            user.DatabaseIds = ids;
            DataStore.Update(user);
        }

        /// <summary>
        /// Runs the task now and keeps it in the database's history, failed or not.
        /// </summary>
        private static DatabaseTaskDto Record(DatabaseDto database, string taskType, int userId, string backupFile, Func<string> run)
        {
            var task = new DatabaseTaskDto { DatabaseId = database.Id, TaskType = taskType, UserId = userId, BackupFile = backupFile, Date = DateTime.UtcNow };
            try
            {
                task.Message = run();
                task.IsSuccess = true;
            }
            catch (Exception e)
            {
                // Any exception becomes the task's message with IsSuccess left false. The task is
                // always inserted, and the caller gets no exception.
                task.Message = e.Message;
            }
            return DataStore.Insert(task);
        }

        /// <summary>
        /// Refuses a name the panel or the server has already.
        /// </summary>
        private static void Unused(string name, List<string> outsideThePanel, object inThePanel)
        {
            // For example, a name only on the server gives "shop exists already on the server;
            // import it.", while a name the panel holds gives "shop exists already."
            if (inThePanel != null || outsideThePanel.Contains(name))
            {
                throw new SystemLevelException(name + " exists already" + (inThePanel == null ? " on the server; import it." : "."), ErrorCodes.AlreadyExist);
            }
        }

        private static DatabaseDto Owned(DatabaseDto database, int customerId)
        {
            database.CustomerId = customerId;
            database.ServerId = ManagedServers.ServerOf(Role).Id;
            // Read from the server after the schema exists. It is null if the server reports no
            // such schema.
            database.Collation = Query("SELECT DEFAULT_COLLATION_NAME FROM information_schema.SCHEMATA WHERE SCHEMA_NAME = @p0", database.DatabaseName).FirstOrDefault();
            return database;
        }

        private static PagedResultDto<T> Paged<T>(List<T> found, DatabaseSearchDto searchDto)
        {
            return QueryExtensions.Paged(found, searchDto.PageNo, searchDto.PageSize, searchDto.SortColumn, searchDto.SortOrder);
        }

        private static string Quote(string name)
        {
            // Backticks inside the name are doubled: a`b becomes `a``b`.
            return "`" + name.Replace("`", "``") + "`";
        }

        /// <summary>
        /// The name as GRANT reads it, its _ and % no wildcards.
        /// </summary>
        private static string Pattern(string name)
        {
            // For example, my_db becomes my\_db, which Quote then wraps in backticks.
            return name.Replace("_", "\\_").Replace("%", "\\%");
        }

        private static string Argument(string value)
        {
            // Backslashes are doubled and double quotes escaped before wrapping: a"b becomes
            // "a\"b".
            return "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        /// <summary>
        /// A connection to the database server, as the panel's login unless another is given.
        /// </summary>
        private static MySqlConnection Open(string database = null, string userName = null, string password = null)
        {
            // The server record is looked up on every call.
            var server = ManagedServers.ServerOf(Role);
            // AllowUserVariables lets @name variables that are not parameters through. Restored
            // dump scripts use such variables, and without this MySqlConnector would take them for
            // missing parameters.
            var connection = new MySqlConnection(new MySqlConnectionStringBuilder
            {
                Server = server.HostName,
                UserID = userName ?? server.UserName,
                Password = password ?? server.Password,
                Database = database ?? "",
                AllowUserVariables = true
            }.ConnectionString);
            // Returned open; the caller must dispose it.
            connection.Open();
            return connection;
        }

        private static void Execute(string sql, params object[] values)
        {
            // Runs the statement through Query and throws its rows away.
            Query(sql, values);
        }

        /// <summary>
        /// The first column of what the statement answers; a refusal of the server is bad input.
        /// </summary>
        private static List<string> Query(string sql, params object[] values)
        {
            try
            {
                // A new connection with no default database, so statements name their schema
                // themselves.
                using (var connection = Open())
                using (var command = new MySqlCommand(sql, connection))
                {
                    for (var i = 0; i < values.Length; i++)
                    {
                        // Values bind by position: the first is @p0, the second @p1.
                        command.Parameters.AddWithValue("@p" + i, values[i]);
                    }
                    using (var reader = command.ExecuteReader())
                    {
                        var found = new List<string>();
                        while (reader.Read())
                        {
                            // Only the first column of each row is kept, as text.
                            found.Add(Convert.ToString(reader[0]));
                        }
                        return found;
                    }
                }
            }
            catch (MySqlException e)
            {
                // Only server errors are wrapped as InvalidData. Any other exception passes
                // through unchanged.
                throw new SystemLevelException(e.Message, ErrorCodes.InvalidData);
            }
        }
    }
}
