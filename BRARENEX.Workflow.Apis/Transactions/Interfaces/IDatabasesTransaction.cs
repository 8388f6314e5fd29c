/*
 * Declares the database service for databases and database users. Each is listed in pages, added
 * for a customer, read, changed, deleted and imported from names found on the server. It also
 * covers assignments between databases and users, and tasks run on a database.
 */
using System.Collections.Generic;
using BRARENEX.Workflow.Apis.Models.Databases;
using BRARENEX.Workflow.Apis.Models.Shared;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    /// <summary>
    /// Databases and logins of customers on the database server (MariaDB), their grants, and the
    /// backups, shrinks, restores and connectivity tests run on the databases.
    /// </summary>
    public interface IDatabasesTransaction
    {
        PagedResultDto<DatabaseDto> GetAllDatabases(DatabaseSearchDto searchDto);
        List<DatabaseDto> GetUserAssignedDatabases(int databaseUserId);
        DatabaseDto AddDatabase(DatabaseDto input, int customerId);
        DatabaseDto GetDatabaseDetail(int databaseId);
        DatabaseDto UpdateDatabase(int databaseId, UpdateDatabaseDto input);
        StatusDto DeleteDatabase(int databaseId);
        /// <summary>
        /// Assignment is declared from both sides; each call returns the other side's list for the
        /// named database or user.
        /// </summary>
        List<DatabaseUserDto> AssignUsersToDatabase(int databaseId, AssignUserstoDatabaseDto input);
        DatabaseTaskDto TestDatabaseConnectivity(int databaseId, DatabaseConnectivityDto input, int userId);
        /// <summary>
        /// Names found on the server come back as plain strings, not DTOs.
        /// </summary>
        List<string> GetSystemDatabases(ImportDatabaseSearchDto searchDto);
        DatabaseDto ImportDatabase(ImportDatabaseDto input, int customerId);
        PagedResultDto<DatabaseUserDto> GetAllDatabaseUsers(DatabaseUserSearchDto searchDto);
        List<DatabaseUserDto> GetDatabaseAssignedUsers(int databaseId);
        DatabaseUserDto AddDatabaseUser(DatabaseUserDto input, int customerId);
        DatabaseUserDto GetDatabaseUserDetail(int databaseUserId);
        StatusDto ChangeDatabaseUserPassword(int databaseUserId, UpdateDatabaseUserDto input);
        StatusDto DeleteDatabaseUser(int databaseUserId);
        List<DatabaseDto> AssignDatabasesToUser(int databaseUserId, AssignDatabasestoUserDto input);
        List<string> GetSystemDatabaseUsers(ImportDatabaseSearchDto searchDto);
        PagedResultDto<DatabaseTaskDto> GetAllDatabaseTasks(int databaseId, DatabaseTaskSearchDto searchDto);
        /// <summary>
        /// Backup, shrink, restore and the connectivity test each return a DatabaseTaskDto, the
        /// type GetAllDatabaseTasks pages through for a database.
        /// </summary>
        DatabaseTaskDto BackupDatabase(int databaseId, int userId);
        DatabaseTaskDto ShrinkDatabase(int databaseId, int userId);
        DatabaseTaskDto RestoreDatabase(int databaseId, RestoreDatabaseDto input, int userId);
    }
}
