namespace BRARENEX.Workflow.Apis.Controllers
{
    #region Using directives

    using System.Collections.Generic;
    using System.Net;
    using System.Net.Http;
    using System.Web.Http;

    using BRARENEX.Workflow.Apis.Attributes.Filters;
    using BRARENEX.Workflow.Apis.Models.Databases;
    using BRARENEX.Workflow.Apis.Transactions.Interfaces;
    
    #endregion

    /// <summary>
    /// Databases Controller.
    /// </summary>
    [RoutePrefix("databases")]
    [ValidateRights]
    public class DatabasesController : BaseController
    {
        /// <summary>
        /// The user permissions transaction.
        /// </summary>
        private readonly IUserPermissionsTransaction userPermissionsTransaction;

        /// <summary>
        /// The database transaction.
        /// </summary>
        private readonly IDatabasesTransaction databasesTransaction;

        /// <summary>
        /// The user transaction.
        /// </summary>
        private readonly IUserTransaction userTransaction;

        /// <summary>
        /// The websites transaction.
        /// </summary>
        private readonly IWebsitesTransaction websitesTransaction;

        /// <summary>
        /// The email helper transaction.
        /// </summary>
        private readonly IEmailHelperTransaction emailHelperTransaction;

        /// <summary>
        /// The servers transaction.
        /// </summary>
        private readonly IServersTransaction serversTransaction;
        
        /// <summary>
        /// The provider transaction.
        /// </summary>
        private readonly IProviderTransaction providerTransaction;

        /// <summary>
        /// The customer setting transaction.
        /// </summary>
        private readonly ICustomerSettingTransaction customerSettingTransaction;

        #region  Constructor

        /// <summary> 
        /// Initializes a new instance of the <see cref="DatabasesController"/> class.
        /// </summary> 
        /// <param name="databaseTransaction">The database transaction.</param>
        /// <param name="userPermTransaction">The user perm transaction.</param>
        /// <param name="userTransaction">The user transaction.</param>
        /// <param name="websitesTransaction">The websites transaction.</param>
        /// <param name="emailHelperTransaction">The email helper transaction.</param>
        /// <param name="serversTransaction">The servers transaction.</param>
        /// <param name="providerTransaction">The provider transaction.</param>
        /// <param name="customerSettingTransaction">The customer setting transaction.</param>
        public DatabasesController(
            IDatabasesTransaction databaseTransaction,
            IUserPermissionsTransaction userPermTransaction,
            IUserTransaction userTransaction, 
            IWebsitesTransaction websitesTransaction,
            IEmailHelperTransaction emailHelperTransaction,
            IServersTransaction serversTransaction,
            IProviderTransaction providerTransaction,
            ICustomerSettingTransaction customerSettingTransaction)
        {
            // Each injected dependency is stored as given, and none is checked for null here.
            this.userPermissionsTransaction = userPermTransaction;
            this.userTransaction = userTransaction;
            this.databasesTransaction = databaseTransaction;
            this.websitesTransaction = websitesTransaction;
            this.emailHelperTransaction = emailHelperTransaction;
            this.serversTransaction = serversTransaction;
            this.providerTransaction = providerTransaction;
            this.customerSettingTransaction = customerSettingTransaction;
        }
        #endregion

        /// <summary>
        /// Listing all databases
        /// </summary>
        /// <param name="searchDto">Serch Dto.</param>
        /// <returns> returns Databases List </returns>
        /// <response code="200">Get matching databases successfully.</response>
        /// <response code="401">Unauthorized to get the details.</response>
        [Route("")]
        [HttpGet]
        [ValidateModel]
        public HttpResponseMessage ListAllDatabases([FromUri]DatabaseSearchDto searchDto)
        {
            // searchDto is bound from the query string because of [FromUri]. Without it, Web API
            // would look for this complex type in the request body, which a GET request normally
            // does not carry.
            return ModelResult(databasesTransaction.GetAllDatabases(searchDto));
        }
        
        /// <summary>
        /// Listing all databases assigned to users
        /// </summary>
        /// <param name="databaseUserId">The database User Id.</param>
        /// <returns> returns Databases List </returns>
        /// <response code="200">Get matching databases successfully.</response>
        /// <response code="401">Unauthorized to get the details.</response>
        [Route("users/{databaseUserId:int:min(1)}/assigned-databases")]
        [HttpGet]
        public HttpResponseMessage GetUsersAssignedDatabase(int databaseUserId)
        {
            // The int:min(1) constraint means an id of zero or below, or a non-numeric segment,
            // never matches this route, so such requests never reach the action. This lists the
            // databases held by one user. "{databaseId}/users/assigned-users" lists the users held
            // by one database.
            return ModelResult(databasesTransaction.GetUserAssignedDatabases(databaseUserId));
        }

        /// <summary>
        /// Adding Databases
        /// </summary>
        /// <param name="input">Database Dto.</param>
        /// <returns>Success message</returns>
        /// <response code="200">Database added successfully.</response>
        /// <response code="401">Unauthorized to add Database.</response>
        [Route("")]
        [HttpPost]
        [Audit("Databases", "AddDatabase", "", "input.DatabaseName")]
        [ValidateModel]
        public HttpResponseMessage AddDatabase(DatabaseDto input)
        {
            // input has no [FromUri], so Web API binds it from the request body. The empty POST
            // route has the same path as ListAllDatabases, and only the HTTP verb tells the two
            // apart.
            return ModelResult(databasesTransaction.AddDatabase(input, OrganizationId));
        }

        /// <summary>
        /// Get Database By Id.
        /// </summary>
        /// <param name="databaseId"> Datase Id.</param>
        /// <returns>Success message</returns>
        /// <response code="200">Get database successfully.</response>
        /// <response code="401">Unauthorized to get a Database.</response>
        [Route("{databaseId:int:min(1)}")]
        [HttpGet]
        public HttpResponseMessage GetDatabaseDetail(int databaseId)
        {
            // Get, update and delete all use "{databaseId:int:min(1)}" and are chosen by HTTP verb
            // alone. Literal segments such as "system", "import" or "users" fail the int
            // constraint, so they are never read as a database id.
            return ModelResult(databasesTransaction.GetDatabaseDetail(databaseId));
        }

        /// <summary>
        /// Updating Database
        /// </summary>
        /// <param name="databaseId">Database Id</param>
        /// <param name="input">Database Dto.</param>
        /// <returns>Success message</returns>
        /// <response code="200">Database updated successfully.</response>
        /// <response code="401">Unauthorized to update Database.</response>
        [Route("{databaseId:int:min(1)}")]
        [HttpPut]
        [Audit("Database", "UpdateDatabase", "input.DatabaseId", "")]
        [ValidateModel]
        public HttpResponseMessage UpdateDatabase(
            int databaseId,
            UpdateDatabaseDto input)
        {
            // databaseId is bound from the URL and input from the request body. The two are bound
            // separately, and nothing shown here ties one to the other.
            return ModelResult(databasesTransaction.UpdateDatabase(databaseId, input));
        }

        /// <summary>
        /// Delete Database
        /// </summary>
        /// <param name="databaseId">The Database Id.</param>
        /// <returns>Success message</returns>
        /// <response code="200">Database deleted successfully.</response>
        /// <response code="401">Unauthorized to delete Database.</response>
        [Route("{databaseId:int:min(1)}")]
        [HttpDelete]
        [Audit("Database", "DeleteDatabase", "databaseId", "")]
        public HttpResponseMessage DeleteDatabase(int databaseId)
        {
            // There is no request body, so the audit attribute names the route parameter
            // databaseId rather than a member of an input object.
            return ModelResult(databasesTransaction.DeleteDatabase(databaseId));
        }

        /// <summary>
        /// Assign databases to user.
        /// </summary>
        /// <param name="databaseId">The Database Id</param>
        /// <param name="input">Database User Dto.</param>
        /// <returns>database user Dto</returns>
        /// <response code="200">Database assigned to users successfully.</response>
        /// <response code="401">Unauthorized request.</response>
        [Route("{databaseId:int:min(1)}/assign")]
        [HttpPut]
        [Audit("Database", "AssignUserstoDatabase", "input.DatabaseId", "")]
        [ValidateModel]
        public HttpResponseMessage AssignUserstoDatabase(int databaseId, AssignUserstoDatabaseDto input)
        {
            // This is the database-side assignment. The user-side counterpart is
            // "users/{databaseUserId}/assign". Both are PUTs, but their paths differ in the first
            // segment.
            return ModelResult(databasesTransaction.AssignUsersToDatabase(databaseId, input));
        }

        /// <summary>
        /// Test connection.
        /// </summary>
        /// <param name="databaseId">Database Id.</param>
        /// <param name="input">Database User Connectivity.</param>
        /// <returns>Success message</returns>
        /// <response code="200">Connected to database successfully.</response>
        /// <response code="401">Unauthorized to connect database.</response>
        [Route("{databaseId:int:min(1)}/connectivity")]
        [HttpPost]
        [Audit("Databases", "TestDatabaseConnectivity", "databaseId", "")]
        [ValidateModel]
        public HttpResponseMessage TestDatabaseConnectivity(int databaseId, DatabaseConnectivityDto input)
        {
            // This is a POST with a body even though it only tests a connection. input carries the
            // connectivity details and databaseId comes from the route.
            return ModelResult(databasesTransaction.TestDatabaseConnectivity(databaseId, input, ApiUserId));
        }

        /// <summary>
        /// List System Databases
        /// </summary>
        /// <param name="searchDto">Import database search dto.</param>
        /// <returns>List of Import Databases</returns>
        /// <response code="200">Listed system databases successfully.</response>
        /// <response code="401">Unauthorized to list system databases.</response>
        [Route("system")]
        [HttpGet]
        [ValidateModel]
        public HttpResponseMessage ListSystemDatabases([FromUri]ImportDatabaseSearchDto searchDto)
        {
            // "system" is a literal segment, so a request for it never matches
            // "{databaseId:int:min(1)}". The search criteria come from the query string via
            // [FromUri].
            return ModelResult(databasesTransaction.GetSystemDatabases(searchDto));
        }

        /// <summary>
        /// Import Database
        /// </summary>
        /// <param name="input">Import Database Dto.</param>
        /// <returns>Success message</returns>
        /// <response code="200">Database imported successfully.</response>
        /// <response code="401">Unauthorized to add database.</response>
        [Route("import")]
        [HttpPost]
        [Audit("Databases", "ImportDatabase", "", "input.DatabaseName")]
        [ValidateModel]
        public HttpResponseMessage ImportDatabase(ImportDatabaseDto input)
        {
            // "import" is a literal segment that takes a POST body. It cannot collide with the id
            // routes because it fails their int constraint.
            return ModelResult(databasesTransaction.ImportDatabase(input, OrganizationId));
        }

        /// <summary>
        /// Listing all database users
        /// </summary>
        /// <param name="searchDto">Serch Dto.</param>
        /// <returns> returns Database Users List </returns>
        /// <response code="200">Get matching database users.</response>
        /// <response code="401">Unauthorized to get the details.</response>
        [Route("users")]
        [HttpGet]
        [ValidateModel]
        public HttpResponseMessage ListAllDatabaseUsers([FromUri]DatabaseUserSearchDto searchDto)
        {
            // "users" is a literal segment under the databases prefix, so database-user routes
            // live beside the database routes without matching the int-constrained databaseId.
            return ModelResult(databasesTransaction.GetAllDatabaseUsers(searchDto));
        }

        /// <summary>
        /// Listing all users assigned to a database
        /// </summary>
        /// <param name="databaseId"> Database Id.</param>
        /// <returns> returns Database Users List </returns>
        /// <response code="200">Get database.</response>
        /// <response code="401">Unauthorized to get the details.</response>
        [Route("{databaseId:int:min(1)}/users/assigned-users")]
        [HttpGet]
        public HttpResponseMessage GetDatabasesAssignedUser(int databaseId)
        {
            // The id in this path is a database id, not a database user id. The segment order,
            // "{databaseId}/users/...", is what tells it apart from "users/{databaseUserId}/...".
            return ModelResult(databasesTransaction.GetDatabaseAssignedUsers(databaseId));
        }

        /// <summary>
        /// Adding Database User.
        /// </summary>
        /// <param name="input">Database User Dto.</param>
        /// <returns>database Dto</returns>
        /// <response code="200">Database user added successfully.</response>
        /// <response code="401">Unauthorized to add database user.</response>
        [Route("users")]
        [HttpPost]
        [Audit("Databases", "AddDatabaseUser", "", "input.UserName")]
        [ValidateModel]
        public HttpResponseMessage AddDatabaseUser(DatabaseUserDto input)
        {
            return ModelResult(databasesTransaction.AddDatabaseUser(input, OrganizationId));
        }

        /// <summary>
        /// Get Database user.
        /// </summary>
        /// <param name="databaseUserId">The Database User Id.</param>
        /// <returns>Success message</returns>
        /// <response code="200">Get Database user successfully.</response>
        /// <response code="401">Unauthorized to get a Database.</response>
        [Route("users/{databaseUserId:int:min(1)}")]
        [HttpGet]
        public HttpResponseMessage GetDatabaseUserDetail(int databaseUserId)
        {
            // "users/system" and "users/{databaseUserId:int:min(1)}" do not conflict, because
            // "system" cannot satisfy the int constraint.
            return ModelResult(databasesTransaction.GetDatabaseUserDetail(databaseUserId));
        }

        /// <summary>
        /// Changing database user password.
        /// </summary>
        /// <param name="databaseUserId"> The Database User Id.</param>
        /// <param name="input"> Update Database user Dto.</param>
        /// <returns>return success or validation error</returns>
        /// <response code="201">Change password successfully.</response>
        /// <response code="422">Unprocessable entity to change password.</response>
        /// <response code="401">Unauthorized to get the details.</response>           
        [Route("users/{databaseUserId:int:min(1)}/change-password")]
        [HttpPut]
        [Audit("Database", "ChangeDatabaseUserPassword", "databaseUserId", "")]
        [ValidateModel]
        public HttpResponseMessage ChangePassword(
            int databaseUserId,
            UpdateDatabaseUserDto input)
        {
            // databaseUserId comes from the URL and the new password details from the request
            // body.
            return Request.CreateResponse(HttpStatusCode.Created, databasesTransaction.ChangeDatabaseUserPassword(databaseUserId, input));
        }

        /// <summary>
        /// Deleting database user.
        /// </summary>
        /// <param name="databaseUserId"> Database User Id</param>
        /// <returns>return success or validation error</returns>
        /// <response code="200"> Database user deleted successfully.</response>
        /// <response code="401">Unauthorized to delete database user.</response>
        [Route("users/{databaseUserId:int:min(1)}")]
        [HttpDelete]
        [Audit("Database", "DeleteDatabaseUser", "databaseUserId", "")]
        public HttpResponseMessage DeleteDatabaseUser(int databaseUserId)
        {
            // There is no request body. The audit attribute names the route parameter
            // databaseUserId.
            return ModelResult(databasesTransaction.DeleteDatabaseUser(databaseUserId));
        }

        /// <summary>
        /// Assign a database user to database.
        /// </summary>
        /// <param name="databaseUserId">The Database User Id</param>
        /// <param name="input">Assign Database to user Dto</param>
        /// <returns>Success message.</returns>
        /// <response code="200">Database user assigned to Database successfully.</response>
        /// <response code="401">Unauthorized to assign user to Database.</response>
        [Route("users/{databaseUserId:int:min(1)}/assign")]
        [HttpPut]
        [ValidateModel]
        [Audit("Database", "AssignDatabasestoUser", "input.databaseUserId", "")]
        public HttpResponseMessage AssignDatabasestoUser(int databaseUserId, AssignDatabasestoUserDto input)
        {
            // input is bound from the request body and databaseUserId from the route. This is the
            // user-side counterpart of AssignUserstoDatabase.
            return ModelResult(databasesTransaction.AssignDatabasesToUser(databaseUserId, input));
        }

        /// <summary>
        /// List System Databases Users
        /// </summary>
        /// <param name="searchDto">Import database search dto.</param>
        /// <returns>List of Import Users</returns>
        /// <response code="200">Listed system database users successfully.</response>
        /// <response code="401">Unauthorized to list system database users.</response>
        [Route("users/system")]
        [ValidateModel]
        [HttpGet]
        public HttpResponseMessage ListSystemDatabaseUsers([FromUri]ImportDatabaseSearchDto searchDto)
        {
            // This shares ImportDatabaseSearchDto with ListSystemDatabases. The criteria are read
            // from the query string via [FromUri].
            return ModelResult(databasesTransaction.GetSystemDatabaseUsers(searchDto));
        }

        /// <summary>
        /// Listing all database tasks
        /// </summary>
        /// <param name="searchDto">Serch Dto.</param>
        /// <param name="databaseId">The Database Id</param>
        /// <returns> returns Database Tasks List </returns>
        /// <response code="200">Get matching database tasks.</response>
        /// <response code="401">Unauthorized to get the details.</response>
        [Route("{databaseId:int:min(1)}/action-history")]
        [ValidateModel]
        [HttpGet]
        public HttpResponseMessage ListAllDatabaseTasks(int databaseId, [FromUri]DatabaseTaskSearchDto searchDto)
        {
            // This takes two sources: databaseId from the route and the paging or filter criteria
            // from the query string via [FromUri].
            return ModelResult(databasesTransaction.GetAllDatabaseTasks(databaseId, searchDto));
        }

        /// <summary>
        /// To go for backup.
        /// </summary>
        /// <param name="databaseId">database id.</param>
        /// <returns>return success or validation error</returns>
        /// <response code="200">Started database backup successfully.</response>
        /// <response code="401">Unauthorized to go for backup.</response>
        [Route("{databaseId:int:min(1)}/backup")]
        [ValidateModel]
        [HttpPost]
        [Audit("Databases", "BackupDatabase", "databaseId", "")]
        public HttpResponseMessage BackupDatabase(int databaseId)
        {
            // Only the route id is bound; there is no body. The audit attribute records the action
            // against databaseId.
            return ModelResult(databasesTransaction.BackupDatabase(databaseId, ApiUserId));

        }

        /// <summary>
        /// To go for shrink.
        /// </summary>
        /// <param name="databaseId">database id.</param>
        /// <returns>return success or validation error</returns>
        /// <response code="200">Started shrink database successfully.</response>
        /// <response code="401">Unauthorized to shrink database.</response>
        [Route("{databaseId:int:min(1)}/shrink")]
        [ValidateModel]
        [HttpPost]
        [Audit("Databases", "ShrinkDatabase", "databaseId", "")]
        public HttpResponseMessage ShrinkDatabase(int databaseId)
        {
            // Like backup, this takes no body, and the audit attribute is keyed on the route
            // parameter databaseId.
            return ModelResult(databasesTransaction.ShrinkDatabase(databaseId, ApiUserId));
        }

        /// <summary>
        /// Restoration of database.
        /// </summary>
        /// <param name="databaseId">Database id.</param>
        /// <param name="input">Restore Databse Dto.</param>
        /// <returns>return success or validation error</returns>
        /// <response code="200">Started restore database successfully.</response>
        /// <response code="401">Unauthorized to restore the database.</response>
        [Route("{databaseId:int:min(1)}/restore")]
        [HttpPost]
        [ValidateModel]
        [Audit("Databases", "RestoreDatabase", "databaseId", "")]
        public HttpResponseMessage RestoreDatabase(int databaseId, RestoreDatabaseDto input)
        {
            // databaseId comes from the route and the restore details from the request body. The
            // audit attribute records the action against the route id.
            return ModelResult(databasesTransaction.RestoreDatabase(databaseId, input, ApiUserId));
        }
    }
}
