using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace BRARENEX.Workflow.Apis.Models.Databases
{
    /// <summary>
    /// A database of a customer on the database server.
    /// </summary>
    public class DatabaseDto
    {
        public int Id { get; set; }
        [Required]
        [StringLength(64)]
        public string DatabaseName { get; set; }
        /// <summary>
        /// The server's default when empty.
        /// </summary>
        public string Collation { get; set; }
        public int CustomerId { get; set; }
        public int ServerId { get; set; }
    }

    public class UpdateDatabaseDto
    {
        public int DatabaseId { get; set; }
        [Required]
        public string Collation { get; set; }
    }

    /// <summary>
    /// A login of the database server; the panel keeps no password, only the databases it is granted.
    /// </summary>
    public class DatabaseUserDto
    {
        public int Id { get; set; }
        [Required]
        [StringLength(80)]
        public string UserName { get; set; }
        [Required]
        public string Password { get; set; }
        public int CustomerId { get; set; }
        public List<int> DatabaseIds { get; set; } = new List<int>();
    }

    public class UpdateDatabaseUserDto
    {
        [Required]
        public string Password { get; set; }
    }

    public class AssignUserstoDatabaseDto
    {
        public int DatabaseId { get; set; }
        [Required]
        public List<int> DatabaseUserIds { get; set; }
    }

    public class AssignDatabasestoUserDto
    {
        [Required]
        public List<int> DatabaseIds { get; set; }
    }

    public class ImportDatabaseDto
    {
        [Required]
        public string DatabaseName { get; set; }
    }

    public class DatabaseConnectivityDto
    {
        [Required]
        public string UserName { get; set; }
        [Required]
        public string Password { get; set; }
    }

    /// <summary>
    /// The backup to restore: the id of its task; 0 or none means the latest.
    /// </summary>
    public class RestoreDatabaseDto
    {
        public int BackupTaskId { get; set; }
    }

    /// <summary>
    /// A backup, shrink, restore or connectivity test run on a database, as its history shows it.
    /// </summary>
    public class DatabaseTaskDto
    {
        public int Id { get; set; }
        public int DatabaseId { get; set; }
        public string TaskType { get; set; }
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
        public string BackupFile { get; set; }
        public int UserId { get; set; }
        public DateTime Date { get; set; }
    }

    public class DatabaseSearchDto
    {
        public string SearchTerm { get; set; }
        public int PageNo { get; set; }
        public int PageSize { get; set; }
        public string SortColumn { get; set; }
        public string SortOrder { get; set; }
    }

    public class DatabaseUserSearchDto : DatabaseSearchDto
    {
    }

    /// <summary>
    /// SearchTerm matches the task type.
    /// </summary>
    public class DatabaseTaskSearchDto : DatabaseSearchDto
    {
    }

    public class ImportDatabaseSearchDto
    {
        public string SearchTerm { get; set; }
    }
}
