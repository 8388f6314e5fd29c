/*
 * Exercises the panel's database endpoints against a live MariaDB and checks each effect directly
 * on the server through MySqlConnector. Every test makes random names with Unique and drives the
 * panel through Api. It inspects databases, logins and grants with raw SQL under the panel's own
 * login. In finally it drops everything it named, so a failed assertion leaves nothing behind.
 * Coverage spans creation and removal, logins and passwords, two-way assignment with grants, and
 * import of objects made outside the panel. It also covers connectivity, backup, shrink and
 * restore with their history, refusals, underscores in grants, and triggers surviving a restore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using MySqlConnector;
using Xunit;

namespace BRARENEX.Tests
{
    /// <summary>
    /// On the MariaDB of this machine (the seeded db-01); each test drops the databases and logins it named.
    /// </summary>
    public class DatabasesTests
    {
        /// <summary>
        /// Appends the first eight hex digits of a dash-less GUID, e.g. "db" becomes db_3f9a0c12,
        /// so repeated or parallel runs do not collide; the underscore also matters to the wildcard
        /// test below.
        /// </summary>
        private static string Unique(string prefix)
        {
            return prefix + "_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>
        /// The first column of what MariaDB answers, as the panel's login or the one given.
        /// </summary>
        private static List<string> Sql(string sql, string user = "panel", string password = "Panel-Db-1", string database = "")
        {
            // The connection string is assembled from the arguments; an empty database leaves the
            // session without a default schema, so callers qualify table names unless they pass
            // one.
            using (var connection = new MySqlConnection("Server=127.0.0.1;User ID=" + user + ";Password=" + password + ";Database=" + database))
            using (var command = new MySqlCommand(sql, connection))
            {
                connection.Open();
                // Only column 0 of each row is read and converted to a string, so a query
                // returning several columns yields just its first; an empty result yields an empty
                // list.
                using (var reader = command.ExecuteReader())
                {
                    var found = new List<string>();
                    while (reader.Read())
                    {
                        found.Add(Convert.ToString(reader[0]));
                    }
                    return found;
                }
            }
        }

        private static void Drop(params string[] names)
        {
            foreach (var name in names)
            {
                // Each name is dropped both as a database and as a login; IF EXISTS turns the
                // wrong kind and already removed names into no-ops, so one list serves both.
                Sql("DROP DATABASE IF EXISTS `" + name + "`; DROP USER IF EXISTS `" + name + "`@'%'");
            }
        }

        private static bool ServerHas(string database)
        {
            // Checks presence by exact name in the server's database list.
            return Sql("SHOW DATABASES").Contains(database);
        }

        private static List<string> Grants(string user)
        {
            // SHOW GRANTS escapes underscores in database names, e.g. db\_3f9a0c12, so the
            // backslashes are removed before tests search for the plain name.
            return Sql("SHOW GRANTS FOR `" + user + "`@'%'").Select(g => g.Replace("\\_", "_")).ToList();
        }

        [Fact]
        public void A_database_is_added_listed_read_altered_and_dropped()
        {
            // Declared outside try so finally can drop them whatever fails.
            string one = Unique("db"), two = Unique("db");
            try
            {
                using (var api = new Api())
                {
                    var id = (int)api.Post("databases", new { DatabaseName = one })["Id"];
                    // A database created with an explicit collation reports it back; the other
                    // uses the default.
                    Assert.Equal("utf8mb4_bin", (string)api.Post("databases", new { DatabaseName = two, Collation = "utf8mb4_bin" })["Collation"]);
                    Assert.True(ServerHas(one) && ServerHas(two));
                    // The panel's list holds exactly the two databases just created.
                    Assert.Equal(2, (int)api.Get("databases")["TotalCount"]);
                    // SearchTerm narrows the list to the single matching name.
                    Assert.Equal(two, (string)api.Get("databases?SearchTerm=" + two)["Items"].Single()["DatabaseName"]);
                    Assert.Equal(9, (int)api.Get("databases/" + id)["ServerId"]);

                    // The collation change is checked on the server through information_schema
                    // rather than through the panel's own record.
                    api.Put("databases/" + id, new { DatabaseId = id, Collation = "utf8mb4_unicode_ci" });
                    Assert.Equal("utf8mb4_unicode_ci", Sql("SELECT DEFAULT_COLLATION_NAME FROM information_schema.SCHEMATA WHERE SCHEMA_NAME = '" + one + "'").Single());

                    // Deleting removes the schema from the server and the record from the panel,
                    // which then answers 404.
                    api.Delete("databases/" + id);
                    Assert.False(ServerHas(one));
                    api.Get("databases/" + id);
                    Assert.Equal(HttpStatusCode.NotFound, api.Status);
                }
            }
            finally
            {
                Drop(one, two);
            }
        }

        [Fact]
        public void A_login_is_added_with_its_database_listed_read_given_a_new_password_and_dropped()
        {
            string database = Unique("db"), login = Unique("usr");
            try
            {
                using (var api = new Api())
                {
                    var databaseId = (int)api.Post("databases", new { DatabaseName = database })["Id"];
                    // The login is created with access to the new database in the same call.
                    var added = api.Post("databases/users", new { UserName = login, Password = "Old-pass-1", DatabaseIds = new[] { databaseId } });
                    var id = (int)added["Id"];
                    // The response must not echo the password.
                    Assert.Null((string)added["Password"]);
                    Assert.Equal(login, (string)api.Get("databases/users")["Items"].Single()["UserName"]);
                    Assert.Equal(databaseId, (int)api.Get("databases/users/" + id)["DatabaseIds"].Single());

                    // A password change answers 201; the proof is a fresh connection as the login
                    // with the new password, whose default schema, returned by SELECT DATABASE(),
                    // is the database.
                    api.Put("databases/users/" + id + "/change-password", new { Password = "New-pass-2" });
                    Assert.Equal(HttpStatusCode.Created, api.Status);
                    Assert.Equal(database, Sql("SELECT DATABASE()", login, "New-pass-2", database).Single());

                    api.Delete("databases/users/" + id);
                    // Deleting the login removes it from mysql.user, not only from the panel.
                    Assert.Empty(Sql("SELECT User FROM mysql.user WHERE User = '" + login + "'"));
                    api.Delete("databases/" + databaseId);
                }
            }
            finally
            {
                Drop(database, login);
            }
        }

        [Fact]
        public void Logins_and_databases_are_assigned_both_ways_with_grants_and_revokes()
        {
            string one = Unique("db"), two = Unique("db"), ann = Unique("usr"), bob = Unique("usr");
            try
            {
                using (var api = new Api())
                {
                    var oneId = (int)api.Post("databases", new { DatabaseName = one })["Id"];
                    var twoId = (int)api.Post("databases", new { DatabaseName = two })["Id"];
                    var annId = (int)api.Post("databases/users", new { UserName = ann, Password = "Ann-pass-1" })["Id"];
                    var bobId = (int)api.Post("databases/users", new { UserName = bob, Password = "Bob-pass-1" })["Id"];

                    // Assigning from the database side grants both logins at once and returns both
                    // assignments.
                    Assert.Equal(2, api.Put("databases/" + oneId + "/assign", new { DatabaseId = oneId, DatabaseUserIds = new[] { annId, bobId } }).Count());
                    Assert.Contains(Grants(bob), g => g.Contains("`" + one + "`.*"));
                    // Assigning from the login side replaces the login's whole list: the first
                    // login ends with only the second database and loses its grant on the first,
                    // while the first database keeps only the other login.
                    api.Put("databases/users/" + annId + "/assign", new { DatabaseIds = new[] { twoId } });
                    Assert.Equal(two, (string)api.Get("databases/users/" + annId + "/assigned-databases").Single()["DatabaseName"]);
                    Assert.Equal(bob, (string)api.Get("databases/" + oneId + "/users/assigned-users").Single()["UserName"]);
                    Assert.DoesNotContain(Grants(ann), g => g.Contains("`" + one + "`.*"));
                    Assert.Contains(Grants(ann), g => g.Contains("`" + two + "`.*"));

                    // Dropping a database clears its assignments and revokes the matching grant
                    // from the login that had it.
                    api.Delete("databases/" + oneId);
                    Assert.Empty(api.Get("databases/users/" + bobId + "/assigned-databases"));
                    Assert.DoesNotContain(Grants(bob), g => g.Contains("`" + one + "`.*"));
                    api.Delete("databases/" + twoId);
                    api.Delete("databases/users/" + annId);
                    api.Delete("databases/users/" + bobId);
                }
            }
            finally
            {
                Drop(one, two, ann, bob);
            }
        }

        [Fact]
        public void Databases_and_logins_of_the_server_are_listed_and_imported()
        {
            string database = Unique("db"), login = Unique("usr"), lone = Unique("usr");
            try
            {
                // Creates a database, a login granted on it and a login with no grant directly on
                // the server, outside the panel, so they appear as system objects.
                Sql("CREATE DATABASE `" + database + "`; CREATE USER `" + login + "`@'%' IDENTIFIED BY 'Imp-pass-1'; GRANT ALL ON `" + database + "`.* TO `" + login + "`@'%'; CREATE USER `" + lone + "`@'%' IDENTIFIED BY 'Imp-pass-2'");
                using (var api = new Api())
                {
                    // Before import, the database and both logins appear in the server listings.
                    Assert.Equal(database, (string)api.Get("databases/system?SearchTerm=" + database).Single());
                    Assert.Equal(2, api.Get("databases/users/system").Count(u => (string)u == login || (string)u == lone));

                    // Importing the database also brings in the login that holds a grant on it, so
                    // afterward the database leaves the system list and only the ungranted login
                    // remains there.
                    var id = (int)api.Post("databases/import", new { DatabaseName = database })["Id"];
                    Assert.Equal(login, (string)api.Get("databases/" + id + "/users/assigned-users").Single()["UserName"]);
                    Assert.Empty(api.Get("databases/system?SearchTerm=" + database));
                    Assert.Equal(new[] { lone }, api.Get("databases/users/system").Select(u => (string)u).Where(u => u == login || u == lone));
                    api.Delete("databases/" + id);
                }
            }
            finally
            {
                Drop(database, login, lone);
            }
        }

        [Fact]
        public void Connectivity_backup_shrink_and_restore_run_and_stand_in_the_history()
        {
            string database = Unique("db"), login = Unique("usr");
            try
            {
                using (var api = new Api())
                {
                    var id = (int)api.Post("databases", new { DatabaseName = database })["Id"];
                    api.Post("databases/users", new { UserName = login, Password = "Con-pass-1", DatabaseIds = new[] { id } });
                    // Connectivity succeeds with the login's real password and fails with a wrong
                    // one; both attempts enter the history.
                    Assert.True((bool)api.Post("databases/" + id + "/connectivity", new { UserName = login, Password = "Con-pass-1" })["IsSuccess"]);
                    Assert.False((bool)api.Post("databases/" + id + "/connectivity", new { UserName = login, Password = "wrong" })["IsSuccess"]);

                    // Two rows go into table t before the backup.
                    Sql("CREATE TABLE `" + database + "`.t (n int); INSERT INTO `" + database + "`.t VALUES (1), (2)");
                    Assert.True((bool)api.Post("databases/" + id + "/backup", new { })["IsSuccess"]);
                    // After the backup the rows are deleted and a second table is added, so the
                    // shrink covers two tables and the restore must undo both changes.
                    Sql("DELETE FROM `" + database + "`.t; CREATE TABLE `" + database + "`.later (n int)");
                    Assert.Equal("2 tables optimized.", (string)api.Post("databases/" + id + "/shrink", new { })["Message"]);
                    // The restore returns the schema to the backup state: only table t, holding
                    // its 2 rows.
                    Assert.True((bool)api.Post("databases/" + id + "/restore", new { })["IsSuccess"]);
                    Assert.Equal(new[] { "t" }, Sql("SHOW TABLES FROM `" + database + "`"));
                    Assert.Equal("2", Sql("SELECT COUNT(*) FROM `" + database + "`.t").Single());

                    var history = api.Get("databases/" + id + "/action-history");
                    // The history holds one entry per call, in order: two connectivity checks,
                    // then backup, shrink and restore; searching for Backup finds one.
                    Assert.Equal(new[] { "Connectivity", "Connectivity", "Backup", "Shrink", "Restore" }, history["Items"].Select(t => (string)t["TaskType"]));
                    Assert.Equal(1, (int)api.Get("databases/" + id + "/action-history?SearchTerm=Backup")["TotalCount"]);
                    api.Delete("databases/" + id);
                }
            }
            finally
            {
                Drop(database, login);
            }
        }

        [Fact]
        public void A_taken_name_an_unknown_database_or_login_and_a_restore_without_backup_are_refused()
        {
            string database = Unique("db"), login = Unique("usr");
            try
            {
                using (var api = new Api())
                {
                    var id = (int)api.Post("databases", new { DatabaseName = database })["Id"];
                    // A second database with the same name is refused with 409.
                    api.Post("databases", new { DatabaseName = database });
                    Assert.Equal(HttpStatusCode.Conflict, api.Status);

                    // A login asked for a database id one past the real one gets 404, and the
                    // server shows no such login, so the refused request leaves no partial
                    // account.
                    api.Post("databases/users", new { UserName = login, Password = "Err-pass-1", DatabaseIds = new[] { id + 1 } });
                    Assert.Equal(HttpStatusCode.NotFound, api.Status);
                    Assert.Empty(Sql("SELECT User FROM mysql.user WHERE User = '" + login + "'"));
                    // Assigning a login id that none of this test's logins has gets 404.
                    api.Put("databases/" + id + "/assign", new { DatabaseId = id, DatabaseUserIds = new[] { 42 } });
                    Assert.Equal(HttpStatusCode.NotFound, api.Status);

                    // Restoring a database that was never backed up gets 404, and the history
                    // stays empty.
                    api.Post("databases/" + id + "/restore", new { });
                    Assert.Equal(HttpStatusCode.NotFound, api.Status);
                    Assert.Equal(0, (int)api.Get("databases/" + id + "/action-history")["TotalCount"]);
                    api.Delete("databases/" + id);
                }
            }
            finally
            {
                Drop(database, login);
            }
        }

        [Fact]
        public void A_grant_on_a_name_with_an_underscore_covers_that_database_only()
        {
            // The second name swaps the underscore for X, e.g. db_3f9a0c12 and dbX3f9a0c12; in a
            // MariaDB grant an unescaped underscore matches any single character, so a grant on
            // the first would also cover the second.
            string one = Unique("db"), other = one.Replace("_", "X"), login = Unique("usr");
            try
            {
                using (var api = new Api())
                {
                    var oneId = (int)api.Post("databases", new { DatabaseName = one })["Id"];
                    var otherId = (int)api.Post("databases", new { DatabaseName = other })["Id"];
                    api.Post("databases/users", new { UserName = login, Password = "Wild-pass-1", DatabaseIds = new[] { oneId } });
                    // The login connects to its own database and must fail on the look-alike,
                    // showing the grant is scoped to the exact name.
                    Assert.True((bool)api.Post("databases/" + oneId + "/connectivity", new { UserName = login, Password = "Wild-pass-1" })["IsSuccess"]);
                    Assert.False((bool)api.Post("databases/" + otherId + "/connectivity", new { UserName = login, Password = "Wild-pass-1" })["IsSuccess"]);
                }
            }
            finally
            {
                Drop(one, other, login);
            }
        }

        [Fact]
        public void A_restore_brings_back_the_triggers_of_the_backup()
        {
            string database = Unique("db");
            try
            {
                using (var api = new Api())
                {
                    var id = (int)api.Post("databases", new { DatabaseName = database })["Id"];
                    // The trigger body has two statements inside BEGIN and END, so a restore that
                    // split the dump at every semicolon would break it; the connection's default
                    // schema here is the new database.
                    Sql("CREATE TABLE t (n int); CREATE TRIGGER doubled BEFORE INSERT ON t FOR EACH ROW BEGIN SET NEW.n = NEW.n * 2; SET NEW.n = NEW.n + 1; END", database: database);
                    api.Post("databases/" + id + "/backup", new { });
                    Assert.True((bool)api.Post("databases/" + id + "/restore", new { })["IsSuccess"]);
                    Sql("INSERT INTO t VALUES (3)", database: database);
                    // After the restore, an insert of 3 runs both steps: 3 × 2 = 6, then 6 + 1 =
                    // 7.
                    Assert.Equal("7", Sql("SELECT n FROM t", database: database).Single());
                    api.Delete("databases/" + id);
                }
            }
            finally
            {
                Drop(database);
            }
        }
    }
}
