/*
 * Manages SQL Server security by building T-SQL text and running it through DB. It adds and drops
 * server logins and their fixed server roles, moves database ownership, and adds and drops
 * database users with their schemas, roles and permissions. Each public method first checks that
 * the credential is for SQL Server and names a non-system database, then checks any name or
 * password it takes, and returns a DBError at the first failed check. Login, server role and
 * ownership-change statements run on a connection from WithoutDatabase(), while user, schema, role
 * and permission statements run in the credential's own database. LoginDrop chains
 * DatabasesOwnedByLogin and DatabaseChangeOwnership to hand databases over before it drops the
 * login.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valnotia.Systems.SQLServer
{
    /// <summary>
    /// Holds only methods and no fields. All of them are static except DatabaseUserRoleAdd, which
    /// has to be called on an instance.
    /// </summary>
    public class SQLServerSecurity
    {
        ////////////////////////////////////////
        /// Methods

        #region SERVER_LOGIN

        public static DBError LoginRoleAdd(IConnectDb credential, string LoginName, SQLServerRole Role)
        {
            // IsCredentialValid rejects a credential that is not for SQL Server, and its DBError
            // is handed straight back so the caller sees that first failure.
            DBError dbErr = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (dbErr.ErrorOccured)
                return (dbErr);

            // A database must be set and must not be a system database, even though the statement
            // below runs without one. Every public method in the class applies this same check.
            if (!credential.DBMS.IsDatabaseSetAndNonSystem)
                return DBError.Create("Invalid Database Passed In via Credential");
            if (!ValidationConsts.Generic.IsValidUserName(LoginName))
                return DBError.Create("Invalid LoginName Passed In");

            // sp_addsrvrolemember takes the login and the role as quoted strings. The login goes
            // through EscapeLiteral, so O'Brien becomes O''Brien, and the role is the enum
            // member's name as written, such as sysadmin.
            string sSQL = string.Format("sp_addsrvrolemember @loginame = '{0}', @rolename = '{1}'", EscapeLiteral(LoginName), Role.ToString());
            // Server roles are server-wide, so the connection comes from the credential's
            // WithoutDatabase() form.
            DB db = DB.Create(credential.DBMS.WithoutDatabase());
            DBRetVal dbRetVal = db.ExecuteNonQuery(sSQL);
            // The DBRetVal from the call is returned as the DBError, so callers read ErrorOccured
            // on it.
            return dbRetVal;
        }

        public static DBError LoginRoleDrop(IConnectDb credential, string LoginName, SQLServerRole Role)
        {
            DBError dbErr = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (dbErr.ErrorOccured)
                return (dbErr);
            if (!credential.DBMS.IsDatabaseSetAndNonSystem)
                return DBError.Create("Invalid Database Passed In via Credential");
            if (!ValidationConsts.Generic.IsValidUserName(LoginName))
                return DBError.Create("Invalid LoginName Passed In");

            // Mirrors LoginRoleAdd but calls sp_dropsrvrolemember, with the same escaping and role
            // naming.
            string sSQL = string.Format("sp_dropsrvrolemember @loginame = '{0}', @rolename = '{1}'", EscapeLiteral(LoginName), Role.ToString());
            DB db = DB.Create(credential.DBMS.WithoutDatabase());
            DBRetVal dbRetVal = db.ExecuteNonQuery(sSQL);
            return dbRetVal;
        }

        /// <summary>
        /// Lists a login's fixed server roles by joining sys.server_role_members to
        /// sys.server_principals twice: once for the role and once for the member login.
        /// </summary>
        public static DBError LoginRoles(IConnectDb credential, string LoginName, out SQLServerRole[] Roles)
        {
            // Roles stays null on every early return and whenever the query is not valid.
            Roles = null;

            DBError dbErr = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (dbErr.ErrorOccured)
                return (dbErr);
            if (!credential.DBMS.IsDatabaseSetAndNonSystem)
                return DBError.Create("Invalid Database Passed In via Credential");
            if (!ValidationConsts.Generic.IsValidUserName(LoginName))
                return DBError.Create("Invalid LoginName Passed In");

            // The Roles alias is joined before Logins, so under SELECT * its name column comes
            // ahead of the login's name column.
            string sSQL = "SELECT * FROM sys.server_role_members rm JOIN sys.server_principals Roles ON ";
            sSQL += "rm.role_principal_id = Roles.principal_id JOIN sys.server_principals Logins ON ";
            sSQL += "rm.member_principal_id = Logins.principal_id ";
            // The filter matches the member login's name, escaped for the quoted literal.
            sSQL += string.Format("Where Logins.name = '{0}'", EscapeLiteral(LoginName));

            DB db = DB.Create(credential.DBMS.WithoutDatabase());
            DBRetVal dbRetVal = db.FillDataTable(sSQL);

            // A login with no roles gives no valid table, so Roles stays null rather than becoming
            // an empty array.
            if (dbRetVal.IsValid)
            {
                List<SQLServerRole> roles = new List<SQLServerRole>();
                SQLServerRole role;
                foreach (System.Data.DataRow row in dbRetVal.GetDataTableRetVal().Rows)
                {
                    // Only role names from sys.server_principals that match a SQLServerRole member
                    // exactly are taken; user-defined server roles are skipped.
                    if (!Enum.IsDefined(typeof(SQLServerRole), row["name"].ToString()))
                        continue;
                    // Enum.Parse is case-sensitive by default, like the IsDefined check above, so
                    // any row that passes that check parses.
                    role = (SQLServerRole)Enum.Parse(typeof(SQLServerRole), row["name"].ToString());
                     roles.Add(role);
                }

                // Roles can be an empty array when rows came back but none of them named a
                // SQLServerRole member.
                Roles = roles.ToArray();
            }

            return dbRetVal;
        }

        /// <summary>
        /// Answers through LoginRoles, so the same checks run here and again inside that call.
        /// </summary>
        public static DBError LoginIsSysAdmin(IConnectDb credential, string LoginName, out bool IsAdmin)
        {
            // IsAdmin stays false on every early return.
            IsAdmin = false;

            DBError dbErr = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (dbErr.ErrorOccured)
                return (dbErr);
            if (!credential.DBMS.IsDatabaseSetAndNonSystem)
                return DBError.Create("Invalid Database Passed In via Credential");
            if (!ValidationConsts.Generic.IsValidUserName(LoginName))
                return DBError.Create("Invalid LoginName Passed In");

            SQLServerRole[] roles = null;
            // For a login in sysadmin and one other fixed role, LoginRoles fills an array holding
            // both, and IsAdmin becomes true.
            DBError roleErr = LoginRoles(credential, LoginName, out roles);
            if (roleErr.ErrorOccured)
                return roleErr;

            // Reached only when LoginRoles succeeded; roles is null when the login has no fixed
            // server role, which gives false.
            IsAdmin = roles != null && roles.Contains(SQLServerRole.sysadmin);
            return roleErr;
        }

        /// <summary>
        /// Looks the name up in sys.sql_logins, which holds only SQL Server authentication logins,
        /// so a Windows login is not found here.
        /// </summary>
        public static DBError LoginExists(IConnectDb credential, string LoginName, out bool bExists)
        {
            bExists = true;

            DBError dbErr = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (dbErr.ErrorOccured)
                return (dbErr);
            if (!credential.DBMS.IsDatabaseSetAndNonSystem)
                return DBError.Create("Invalid Database Passed In via Credential");
            if (!ValidationConsts.Generic.IsValidUserName(LoginName))
                return DBError.Create("Invalid LoginName Passed In");

            string sSQL = string.Format("SELECT [name] FROM sys.sql_logins WHERE [name] = '{0}'", EscapeLiteral(LoginName));
            DB db = DB.Create(credential.DBMS.WithoutDatabase());
            DBRetVal dbRetVal = db.ExecuteScalar(sSQL);
            // bExists comes from IsValid alone, so a query that fails also sets it to false.
            bExists = dbRetVal.IsValid;
            return dbRetVal;
        }

        /// <summary>
        /// Lists every name in sys.sql_logins. No name check is needed because the query takes no
        /// input.
        /// </summary>
        public static DBError Logins(IConnectDb credential, out string[] ServerLogins)
        {
            ServerLogins = null;

            DBError dbErr = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (dbErr.ErrorOccured)
                return (dbErr);
            if (!credential.DBMS.IsDatabaseSetAndNonSystem)
                return DBError.Create("Invalid Database Passed In via Credential");

            string sSQL = "SELECT [name] FROM sys.sql_logins";

            DB db = DB.Create(credential.DBMS.WithoutDatabase());
            DBRetVal dbRetVal = db.FillDataTable(sSQL);

            // When nothing comes back, ServerLogins stays null.
            if (dbRetVal.IsValid)
            {
                List<string> logins = new List<string>();
                foreach (System.Data.DataRow row in dbRetVal.GetDataTableRetVal().Rows)
                    logins.Add(row["name"].ToString());

                ServerLogins = logins.ToArray();
            }

            return dbRetVal;
        }

        /// <summary>
        /// Creates a SQL-authenticated login with password expiration and password policy checks
        /// turned off.
        /// </summary>
        public static DBError LoginAdd(IConnectDb credential, string LoginName, string LoginPassword)
        {
            DBError dbErr = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (dbErr.ErrorOccured)
                return (dbErr);
            if (!credential.DBMS.IsDatabaseSetAndNonSystem)
                return DBError.Create("Invalid Database Passed In via Credential");
            if (!ValidationConsts.Generic.IsValidUserName(LoginName))
                return DBError.Create("Invalid LoginName Passed In");
            // The password must pass IsValidPassword before it is put into the statement.
            if (!ValidationConsts.Generic.IsValidPassword(LoginPassword))
                return DBError.Create("Invalid LoginPassword Passed In");

            // The login goes inside brackets and the password inside quotes, so each gets its own
            // escape: a]b becomes [a]]b] and p'w becomes 'p''w'.
            string sSQLNewUser = string.Format("CREATE LOGIN [{0}] WITH PASSWORD = '{1}', CHECK_EXPIRATION = OFF, CHECK_POLICY = OFF", EscapeIdentifier(LoginName), EscapeLiteral(LoginPassword));

            DB db = DB.Create(credential.DBMS.WithoutDatabase());
            DBRetVal dbRetVal = db.ExecuteNonQuery(sSQLNewUser);
            return dbRetVal;
        }

        /// <summary>
        /// Drops a login after first handing any databases it owns to FallbackLoginName, when that
        /// name is valid. The login is not dropped while it still owns a database.
        /// </summary>
        public static DBError LoginDrop(IConnectDb credential, string LoginName, string FallbackLoginName)
        {
            DBError dbErr = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (dbErr.ErrorOccured)
                return (dbErr);
            if (!credential.DBMS.IsDatabaseSetAndNonSystem)
                return DBError.Create("Invalid Database Passed In via Credential");
            if (!ValidationConsts.Generic.IsValidUserName(LoginName))
                return DBError.Create("Invalid LoginName Passed In");

            string[] databasesOwned = null;
            DBError hasOwnership;
            // The result of this lookup is not checked; only whether databasesOwned came back null
            // is used.
            hasOwnership = DatabasesOwnedByLogin(credential, LoginName, out databasesOwned);

            //if we have a fallback login and we've got databases to hand off, hand ownership of them to the fallback to make them droppable in the login
            if (ValidationConsts.Generic.IsValidUserName(FallbackLoginName) && databasesOwned != null)
            {
                foreach (string database in databasesOwned)
                {
                    // WithDatabase points the credential at each owned database in turn, which
                    // DatabaseChangeOwnership needs as the database to alter. A system database
                    // fails that method's non-system check, and its error ends the loop and the
                    // drop.
                    hasOwnership = DatabaseChangeOwnership(credential.DBMS.WithDatabase(database), FallbackLoginName);

                    if (hasOwnership.ErrorOccured)
                        return hasOwnership;
                }

                //refresh these results since we may have changed what the login still owns
                hasOwnership = DatabasesOwnedByLogin(credential, LoginName, out databasesOwned);
            }

            // The ownership list is null when the login owns no databases, since an empty result
            // gives no table, or when the ownership query failed; the login is dropped then. A
            // login that still owns databases is not dropped, and that is an error.
            if (databasesOwned == null)
            {
                // The drop runs on the server-level connection, with the name escaped for its
                // brackets.
                DB db = DB.Create(credential.DBMS.WithoutDatabase());
                string sSQL = string.Format("DROP LOGIN [{0}]", EscapeIdentifier(LoginName));
                DBRetVal dbRetVal = db.ExecuteNonQuery(sSQL);
                return dbRetVal;
            }

            // Reached when databases remain, such as when no valid fallback was given. For
            // example, a login that owns two databases with a null fallback gets this error and is
            // kept.
            return DBError.Create("Login still owns databases");
        }

        public static DBError LoginChangePassword(IConnectDb credential, string LoginName, string NewLoginPassword)
        {
            DBError dbErr = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (dbErr.ErrorOccured)
                return (dbErr);
            if (!credential.DBMS.IsDatabaseSetAndNonSystem)
                return DBError.Create("Invalid Database Passed In via Credential");
            if (!ValidationConsts.Generic.IsValidUserName(LoginName))
                return DBError.Create("Invalid LoginName Passed In");
            if (!ValidationConsts.Generic.IsValidPassword(NewLoginPassword))
                return DBError.Create("Invalid NewLoginPassword Passed In");

            // ALTER LOGIN sets the new password without the old one, so this needs a connecting
            // login allowed to alter other logins.
            string sSQL = string.Format("ALTER LOGIN [{0}] WITH PASSWORD = '{1}'", EscapeIdentifier(LoginName), EscapeLiteral(NewLoginPassword));

            DB db = DB.Create(credential.DBMS.WithoutDatabase());
            DBRetVal dbRetVal = db.ExecuteNonQuery(sSQL);
            return dbRetVal;
        }

        #endregion //SERVER_LOGIN

        #region DATABASE_OWNERSHIP

        /// <summary>
        /// Makes LoginName the owner of the credential's database, and skips the change when the
        /// login already owns it.
        /// </summary>
        public static DBError DatabaseChangeOwnership(IConnectDb credential, string LoginName)
        {
            DBError dbErr = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (dbErr.ErrorOccured)
                return (dbErr);
            if (!credential.DBMS.IsDatabaseSetAndNonSystem)
                return DBError.Create("Invalid Database Passed In via Credential");
            if (!ValidationConsts.Generic.IsValidUserName(LoginName))
                return DBError.Create("Invalid LoginName Passed In");

            //ownership is only changed if the login isn't already the owner
            bool bDBOwnerRequired = true;
            string[] others;
            // The ownership lookup reads sys.databases, which is server-wide, so it takes the
            // credential as it is; the comparison below uses the credential's database name.
            DBError err = DatabasesOwnedByLogin(credential, LoginName, out others);

            if (!err.ErrorOccured && others != null)
            {
                foreach (string other in others)
                {
                    // Names are compared in lower case, so MyDb and mydb count as the same
                    // database.
                    if (other.ToLower() == credential.DBMS.Database.ToLower())
                    {
                        bDBOwnerRequired = false;
                        break;
                    }
                }

            }

            // A failed ownership lookup also leaves this flag true, so the ALTER is still tried.
            if (bDBOwnerRequired)
            {
                DB db = DB.Create(credential.DBMS.WithoutDatabase());
                // ALTER AUTHORIZATION runs on the server-level connection, and both the database
                // name and the login name are escaped for their brackets.
                string sSQL = string.Format("ALTER Authorization On Database::[{0}] To [{1}]", EscapeIdentifier(credential.DBMS.Database), EscapeIdentifier(LoginName));
                DBRetVal dbRetVal = db.ExecuteNonQuery(sSQL);
                return dbRetVal;
            }
            else
                return err; //that they already own it
        }

        /// <summary>
        /// Reads the login name of the credential database's owner by passing owner_sid through
        /// suser_sname.
        /// </summary>
        public static DBError DatabaseOwner(IConnectDb credential, out string Owner)
        {
            // Owner is an empty string, not null, whenever the query fails or is never run.
            Owner = string.Empty;

            DBError dbErr = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (dbErr.ErrorOccured)
                return (dbErr);
            if (!credential.DBMS.IsDatabaseSetAndNonSystem)
                return DBError.Create("Invalid Database Passed In via Credential");

            DB db = DB.Create(credential);
            string sSQL = string.Format("Select suser_sname(owner_sid) from sys.databases where [name] = '{0}'", EscapeLiteral(credential.DBMS.Database));
            DBRetVal dbRetVal = db.ExecuteScalar(sSQL);

            // GetScalarRetVal is read only after IsValid confirms a result.
            if (dbRetVal.IsValid)
                Owner = dbRetVal.GetScalarRetVal();

            return dbRetVal;
        }

        public static DBError DatabasesOwnedByLogin(IConnectDb credential, string LoginName, out string[] DatabasesOwned)
        {
            // Null on failure or when the login owns no databases, which LoginDrop relies on to
            // decide whether to drop the login.
            DatabasesOwned = null;

            DBError dbErr = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (dbErr.ErrorOccured)
                return (dbErr);
            if (!credential.DBMS.IsDatabaseSetAndNonSystem)
                return DBError.Create("Invalid Database Passed In via Credential");
            if (!ValidationConsts.Generic.IsValidUserName(LoginName))
                return DBError.Create("Invalid LoginName Passed In");

            // The login name sits inside a quoted argument to SUSER_SID, so it uses EscapeLiteral,
            // and rows match when their owner_sid equals the SID returned.
            string sSQL = string.Format("Select [name] from sys.databases where [owner_sid] = SUSER_SID('{0}')", EscapeLiteral(LoginName));

            DB db = DB.Create(credential);
            DBRetVal dbRetVal = db.FillDataTable(sSQL);

            if (dbRetVal.IsValid)
            {
                List<string> dbs = new List<string>();
                foreach (System.Data.DataRow row in dbRetVal.GetDataTableRetVal().Rows)
                    dbs.Add(row["name"].ToString());

                // Only a result with rows is valid, so the array is never empty; null means no
                // databases, or that the query or validation failed.
                DatabasesOwned = dbs.ToArray();
            }

            return dbRetVal;
        }

        #endregion //DATABASE_OWNERSHIP

        #region DATABASE_USER

        /// <summary>
        /// Adds a user to a role in the credential's database with sp_addrolemember. Unlike the
        /// other public methods, it needs a SQLServerSecurity instance to call it.
        /// </summary>
        public DBError DatabaseUserRoleAdd(IConnectDb credential, string Username, SQLServerUserRole Role)
        {
            DBError dbErr = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (dbErr.ErrorOccured)
                return (dbErr);
            if (!credential.DBMS.IsDatabaseSetAndNonSystem)
                return DBError.Create("Invalid Database Passed In via Credential");
            if (!ValidationConsts.Generic.IsValidUserName(Username))
                return DBError.Create("Invalid Username Passed In");

            // The role is the SQLServerUserRole member's name as written, so those names must
            // match the database role names.
            string sSQL = string.Format("sp_addrolemember @membername = '{0}', @rolename = '{1}'", EscapeLiteral(Username), Role.ToString());
            DB db = DB.Create(credential);
            DBRetVal dbRetVal = db.ExecuteNonQuery(sSQL);
            return dbRetVal;
        }

        /// <summary>
        /// Removes a user from a role with sp_droprolemember, using the same quoting as
        /// DatabaseUserRoleAdd.
        /// </summary>
        public static DBError DatabaseUserRoleDrop(IConnectDb credential, string Username, SQLServerUserRole Role)
        {
            DBError dbErr = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (dbErr.ErrorOccured)
                return (dbErr);
            if (!credential.DBMS.IsDatabaseSetAndNonSystem)
                return DBError.Create("Invalid Database Passed In via Credential");
            if (!ValidationConsts.Generic.IsValidUserName(Username))
                return DBError.Create("Invalid Username Passed In");

            string sSQL = string.Format("sp_droprolemember @membername = '{0}', @rolename = '{1}'", EscapeLiteral(Username), Role.ToString());
            DB db = DB.Create(credential);
            DBRetVal dbRetVal = db.ExecuteNonQuery(sSQL);
            return dbRetVal;
        }

        public static DBError DatabaseUserExists(IConnectDb credential, string Username, out bool bExists)
        {
            bExists = false;

            DBError dbErr = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (dbErr.ErrorOccured)
                return (dbErr);
            if (!credential.DBMS.IsDatabaseSetAndNonSystem)
                return DBError.Create("Invalid Database Passed In via Credential");
            if (!ValidationConsts.Generic.IsValidUserName(Username))
                return DBError.Create("Invalid Username Passed In");

            // Only principals of type SQL_USER count, so a role or a Windows user with the same
            // name gives false.
            string sSQL = string.Format("SELECT [name] FROM sys.database_principals WHERE [type_desc]='SQL_USER' and [name] = '{0}'", EscapeLiteral(Username));
            DB db = DB.Create(credential);
            DBRetVal dbRetVal = db.ExecuteScalar(sSQL);
            // bExists follows IsValid, so a query that fails also reads as the user not existing.
            bExists = dbRetVal.IsValid;
            return dbRetVal;
        }

        public static DBError DatabaseUsers(IConnectDb credential, out string[] Users)
        {
            Users = null;

            DBError dbErr = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (dbErr.ErrorOccured)
                return (dbErr);
            if (!credential.DBMS.IsDatabaseSetAndNonSystem)
                return DBError.Create("Invalid Database Passed In via Credential");

            // Lists every SQL_USER principal in the credential's database. Users stays null when
            // there are none or the query fails.
            string sSQL = "SELECT [name] FROM sys.database_principals WHERE [type_desc]='SQL_USER'";

            DB db = DB.Create(credential);
            DBRetVal dbRetVal = db.FillDataTable(sSQL);

            if (dbRetVal.IsValid)
            {
                List<string> users = new List<string>();
                foreach (System.Data.DataRow row in dbRetVal.GetDataTableRetVal().Rows)
                    users.Add(row["name"].ToString());

                Users = users.ToArray();
            }

            return dbRetVal;
        }

        /// <summary>
        /// Creates a database user for a login, together with a schema of the same name that the
        /// user owns.
        /// </summary>
        public static DBError DatabaseUserAdd(IConnectDb credential, string Username, string LoginName)
        {
            DBError dbErr = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (dbErr.ErrorOccured)
                return (dbErr);
            if (!credential.DBMS.IsDatabaseSetAndNonSystem)
                return DBError.Create("Invalid Database Passed In via Credential");
            if (!ValidationConsts.Generic.IsValidUserName(Username))
                return DBError.Create("Invalid Username Passed In");
            if (!ValidationConsts.Generic.IsValidUserName(LoginName))
                return DBError.Create("Invalid LoginName Passed In");

            // {0} appears twice, so the user name also becomes the user's default schema, which
            // does not exist yet and is created next.
            string sSQL = string.Format("CREATE USER [{0}] FOR LOGIN [{1}] WITH DEFAULT_SCHEMA = [{0}]", EscapeIdentifier(Username), EscapeIdentifier(LoginName));
            DB db = DB.Create(credential);
            DBRetVal dbRetVal = db.ExecuteNonQuery(sSQL);

            // The schema is created only after the user exists, because AUTHORIZATION names that
            // user as the schema's owner.
            if (!dbRetVal.ErrorOccured)
            {
                sSQL = string.Format("CREATE SCHEMA [{0}] AUTHORIZATION [{0}]", EscapeIdentifier(Username));
                dbRetVal = db.ExecuteNonQuery(sSQL);
            }

            return dbRetVal;
        }

        public static DBError DatabaseUserDrop(IConnectDb credential, string Username)
        {
            DBError dbErr = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (dbErr.ErrorOccured)
                return (dbErr);
            if (!credential.DBMS.IsDatabaseSetAndNonSystem)
                return DBError.Create("Invalid Database Passed In via Credential");
            if (!ValidationConsts.Generic.IsValidUserName(Username))
                return DBError.Create("Invalid Username Passed In");

            // The schema is dropped first because SQL Server will not drop a user that still owns
            // a schema. DROP SCHEMA fails while the schema holds objects, and the user is then
            // left in place.
            string sSQL = string.Format("DROP SCHEMA [{0}]", EscapeIdentifier(Username));
            DB db = DB.Create(credential);
            DBRetVal dbRetVal = db.ExecuteNonQuery(sSQL);

            if (!dbRetVal.ErrorOccured)
            {
                sSQL = string.Format("DROP USER [{0}]", EscapeIdentifier(Username));
                dbRetVal = db.ExecuteNonQuery(sSQL);
            }

            return dbRetVal;
        }

        /// <summary>
        /// Applies the action to every value of SQLServerDatabasePermission through
        /// DatabaseUserPermissions, which runs these checks again.
        /// </summary>
        public static DBError DatabaseUserPermissionsAll(IConnectDb credential, string Username, SQLServerPermissionAction action)
        {
            DBError dbErr = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (dbErr.ErrorOccured)
                return (dbErr);
            if (!credential.DBMS.IsDatabaseSetAndNonSystem)
                return DBError.Create("Invalid Database Passed In via Credential");
            if (!ValidationConsts.Generic.IsValidUserName(Username))
                return DBError.Create("Invalid Username Passed In");

            DBError perErr = SQLServerSecurity.DatabaseUserPermissions(credential, Username, SQLServerDatabasePermission_ToArray(), action);
            return perErr;
        }

        public static DBError DatabaseUserPermissions(IConnectDb credential, string Username, SQLServerDatabasePermission[] permissions, SQLServerPermissionAction action)
        {
            DBError dbErr = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (dbErr.ErrorOccured)
                return (dbErr);
            if (!credential.DBMS.IsDatabaseSetAndNonSystem)
                return DBError.Create("Invalid Database Passed In via Credential");
            if (!ValidationConsts.Generic.IsValidUserName(Username))
                return DBError.Create("Invalid Username Passed In");

            // The master-database flag decides whether BACKUP DATABASE is kept; in any other
            // database it is left out of the statement.
            string sSQL = BuildSQLServerDatabasePermissionsStr(
                Username, 
                permissions, 
                action,
                SQLServerUtilities.IsSQLServerMasterDatabaseName(credential.DBMS.Database));
            
            DB db = DB.Create(credential);
            DBRetVal dbRetVal = db.ExecuteNonQuery(sSQL);
            return dbRetVal;
        }
        #endregion //DATABASE_USER
    
        ////////////////////////////////////////
        /// STATICS
        internal static string SQLServerDatabasePermission_ToString(SQLServerDatabasePermission DatabasePermission)
        {
            // Turns a member name into T-SQL permission text by replacing underscores with spaces,
            // so BACKUP_DATABASE becomes BACKUP DATABASE.
            return DatabasePermission.ToString().Replace('_', ' ');
        }

        internal static SQLServerDatabasePermission[] SQLServerDatabasePermission_ToArray()
        {
            // Enum.GetValues returns the values ordered by their underlying numbers, so the
            // statement lists the permissions in that order.
            return (SQLServerDatabasePermission[])Enum.GetValues(typeof(SQLServerDatabasePermission));
        }

        /// <summary>
        /// Builds a single statement of the form ACTION perm,perm TO [user], using FROM in place of
        /// TO when the action is REVOKE.
        /// </summary>
        internal static string BuildSQLServerDatabasePermissionsStr(
            string Username, 
            SQLServerDatabasePermission[] databasePermissions, 
            SQLServerPermissionAction Action, 
            bool bIsMasterDB)
        {
            // A null or empty user name, or a null array, gives an empty string instead of a
            // statement.
            if (string.IsNullOrEmpty(Username) || databasePermissions == null)
                return string.Empty;

            string sSQL = Action.ToString() + " ";
            for (int i = 0; i < databasePermissions.Length; i++)
            {
                // Outside master, BACKUP DATABASE is skipped and the loop moves to the next
                // permission.
                if (databasePermissions[i] == SQLServerDatabasePermission.BACKUP_DATABASE && !bIsMasterDB)
                    continue;

                // A comma goes before every permission written but the first, so a skipped
                // entry leaves no stray comma.
                if (sSQL != Action.ToString() + " ")
                    sSQL += ",";

                sSQL += SQLServerDatabasePermission_ToString(databasePermissions[i]);
            }

            // For example, REVOKE with only BACKUP_DATABASE in master gives REVOKE BACKUP DATABASE
            // FROM [app_user].
            if (Action == SQLServerPermissionAction.REVOKE)
                sSQL += " FROM ";
            else
                sSQL += " TO ";

            sSQL += string.Format(@"[{0}]", EscapeIdentifier(Username));
            return sSQL;
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside a '...' literal; null passes through
        /// as null.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Doubles each closing bracket so the name stays inside [...]; an opening bracket needs no
        /// change.
        /// </summary>
        private static string EscapeIdentifier(string value)
        {
            return value == null ? null : value.Replace("]", "]]");
        }
    }

}
