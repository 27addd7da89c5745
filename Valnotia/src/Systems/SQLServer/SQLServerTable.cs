/*
 * Static helpers that run table-level commands against a SQL Server database: granting or revoking
 * permissions, rebuilding and defragmenting indexes, listing tables, checking that a table exists
 * and renaming one. Each public method first checks the credential for SQL Server, then that it
 * names a non-system database, then the table and user names. The first failing DBError is
 * returned before any SQL runs. Only after that is the statement built, with names escaped for
 * their quoting style, and run through a fresh DB from DB.Create, whose DBRetVal is handed back as
 * the DBError result.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;

namespace Valnotia.Systems.SQLServer
{
    public class SQLServerTable
    {
        /// <summary>
        /// Turns an enum name into SQL words by replacing each underscore with a space, so a member
        /// named A_B becomes "A B".
        /// </summary>
        internal static string SQLTablePermission_ToString(SQLServerTablePermission TablePermission)
        {
            return TablePermission.ToString().Replace('_', ' ');
        }

        internal static SQLServerTablePermission[] SQLServerTablePermission_ToArray()
        {
            return (SQLServerTablePermission[])Enum.GetValues(typeof(SQLServerTablePermission));
        }

        /// <summary>
        /// Builds "ACTION p1,p2 ON [table] TO [user]", using FROM instead of TO only for REVOKE.
        /// Bracketed names double any ']', so table "a]b" becomes [a]]b]. A null or empty table or
        /// user name, or a null array, gives an empty string, and an empty array leaves nothing
        /// between the action and ON.
        /// </summary>
        internal static string BuildSQLServerTablePermissionsStr(string TableName, string Username, SQLServerPermissionAction Action, SQLServerTablePermission[] tablePermissions)
        {
            if (string.IsNullOrEmpty(TableName) || string.IsNullOrEmpty(Username) || tablePermissions == null)
                return string.Empty;
            string sql = Action.ToString() + " ";
            for (int i = 0; i < tablePermissions.Length; i++)
            {
                sql += SQLTablePermission_ToString(tablePermissions[i]);
                bool isLastIndex = i == tablePermissions.Length - 1;
                if (!isLastIndex)
                    sql += ",";
            }
            sql += string.Format(" ON [{0}]", TableName.Replace("]", "]]"));

            if (Action == SQLServerPermissionAction.REVOKE)
                sql += " FROM ";
            else
                sql += " TO ";

            sql += string.Format("[{0}]", Username.Replace("]", "]]"));
            return sql;
        }

        /// <summary>
        /// Grants the specified user permisson to interact with the specified table in the supplied
        /// database    
        /// </summary>
        /// <param name="credential">The Credential that includes the database that the specified table resides in and the user that should have access to the TableName</param>
        /// <param name="Username">The Username on the database in credential that should have permission</param>
        /// <param name="TableName">The targer TableName that has record(s) that the Username should be allowed to interact</param>
        /// <param name="action">Should table users be granted permission or had permission revoked</param>
        /// <returns></returns>
        public static DBError TableUserPermissionsAll(IConnectDb credential, string Username, string TableName, SQLServerPermissionAction action)
        {
            // Applies the action to every value of SQLServerTablePermission; TableUserPermissions
            // repeats these checks before it builds and runs the statement.
            DBError e = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (e.ErrorOccured)
                return e;

            // IsDatabaseSetAndNonSystem keeps these commands off an unset database or a system
            // database.
            if (!credential.DBMS.IsDatabaseSetAndNonSystem)
                return DBError.Create("Invalid Database Passed In via Credential");

            if (!ValidationConsts.Generic.IsValidUserName(Username))
                return DBError.Create("Invalid Username Passed In");
            else
            {
                e = Validation.IsValidTableName(TableName);
                if (e.ErrorOccured)
                    return e;
                else
                {
                    SQLServerTablePermission[] tablePermissions = SQLServerTable.SQLServerTablePermission_ToArray();
                    return TableUserPermissions(credential, Username, TableName, tablePermissions, action);
                }
            }
        }

        /// <summary>
        /// Runs the statement from BuildSQLServerTablePermissionsStr for exactly the permissions
        /// passed in, after the same checks that TableUserPermissionsAll makes.
        /// </summary>
        public static DBError TableUserPermissions(IConnectDb credential, string Username, string TableName, SQLServerTablePermission[] permissions, SQLServerPermissionAction action)
        {
            DBError e = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (e.ErrorOccured)
                return e;

            if (!credential.DBMS.IsDatabaseSetAndNonSystem)
                return DBError.Create("Invalid Database Passed In via Credential");

            if (!ValidationConsts.Generic.IsValidUserName(Username))
                return DBError.Create("Invalid Username Passed In");
            else
            {
                e = Validation.IsValidTableName(TableName);
                if (e.ErrorOccured)
                    return e;
                else
                {
                    string query = BuildSQLServerTablePermissionsStr(TableName, Username, action, permissions);
                    DB db = DB.Create(credential);
                    DBRetVal dbr = db.ExecuteNonQuery(query);
                    return dbr;
                }
            }
        }



        /// <summary>
        /// Rebuilds the table's indexes with DBCC DBREINDEX; the name goes in double quotes with
        /// any '"' doubled, the blank index name asks for all indexes, and 90 is the fill factor.
        /// </summary>
        public static DBError TableReindex(IConnectDb credential, string TableName)
        {
            DBError e = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (e.ErrorOccured)
                return e;

            if (!credential.DBMS.IsDatabaseSetAndNonSystem)
                return DBError.Create("Invalid Database Passed In via Credential");

            else
            {
                e = Validation.IsValidTableName(TableName);
                if (e.ErrorOccured)
                    return e;
                else
                {
                    string query = string.Format("DBCC DBREINDEX(\"{0}\", \" \", 90);", TableName.Replace("\"", "\"\""));
                    DB db = DB.Create(credential);
                    DBRetVal dbr = db.ExecuteNonQuery(query);
                    return dbr;
                }
            }
        }

        /// <summary>
        /// Defragments one index of the table in the credential's own database; all three names are
        /// bracketed with ']' doubled, NO_INFOMSGS suppresses informational messages, and the index
        /// name is only checked for being non-empty.
        /// </summary>
        public static DBError TableIndexDefrag(IConnectDb credential, string TableName, string IndexName)
        {
            DBError e = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (e.ErrorOccured)
                return e;

            if (!credential.DBMS.IsDatabaseSetAndNonSystem)
                return DBError.Create("Invalid Database Passed In via Credential");

            else
            {
                e = Validation.IsValidTableName(TableName);
                if (e.ErrorOccured)
                    return e;
                else
                {
                    if (string.IsNullOrEmpty(IndexName))
                        return DBError.Create("Invalid IndexName Passed In");

                    string query = string.Format("DBCC INDEXDEFRAG ([{0}], [{1}], [{2}]) WITH NO_INFOMSGS", credential.DBMS.Database.Replace("]", "]]"), TableName.Replace("]", "]]"), IndexName.Replace("]", "]]"));
                    DB db = DB.Create(credential);
                    DBRetVal dbr = db.ExecuteNonQuery(query);
                    return dbr;
                }
            }
        }

        /// <summary>
        /// Returns the SQLServer Table Names
        /// </summary>
        public static DBError Tables(IConnectDb credential, out string[] Tables)
        {
            // Tables stays null unless the query succeeds; a database with no user tables then
            // gives an empty array, ordered by name.
            Tables = null;
            DBError e = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (e.ErrorOccured)
                return e;

            if (!credential.DBMS.IsDatabaseSetAndNonSystem)
                return DBError.Create("Invalid Database Passed In via Credential");

            else
            {
                string sql = "SELECT [name] FROM sys.Tables ORDER BY [name]";
                DB db = DB.Create(credential);
                // FillDataTable loads the single name column, and each row's value is read by that
                // column name.
                DBRetVal dbr = db.FillDataTable(sql);
                if (dbr.IsValid)
                {
                    List<string> lTables = new List<string>();
                    foreach (DataRow dr in dbr.GetDataTableRetVal().Rows)
                        lTables.Add(dr["name"].ToString());
                    Tables = lTables.ToArray();
                }
                return dbr;
            }
        }

        public static DBError TableExists(IConnectDb credential, string TableName, out bool bExists)
        {
            // Existence defaults to false, so every early return reports the table as missing.
            bExists = false;
            DBError e = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (e.ErrorOccured)
                return e;

            if (!credential.DBMS.IsDatabaseSetAndNonSystem)
                return DBError.Create("Invalid Database Passed In via Credential");
            else
            {
                e = Validation.IsValidTableName(TableName);
                if (e.ErrorOccured)
                    return e;
                else
                {
                    // The name is a string literal here, so single quotes are doubled instead of
                    // using brackets: a'b becomes 'a''b'.
                    string sql = string.Format("SELECT [name] FROM sys.Tables WHERE [name]='{0}' ORDER BY [name]", TableName.Replace("'", "''"));
                    DB db = DB.Create(credential);
                    DBRetVal dbr = db.ExecuteScalar(sql);
                    // Existence is taken from IsValid, so no matching row or a query error gives
                    // false.
                    bExists = dbr.IsValid;
                    return dbr;
                }
            }
        }

        /// <summary>
        /// Both the current name and the new name must pass IsValidTableName before sp_rename runs;
        /// each is bracketed with ']' doubled, and the object type is fixed to 'OBJECT'.
        /// </summary>
        public static DBError TableRename(IConnectDb credential, string TableName, string TableNameNew)
        {
            DBError e = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (e.ErrorOccured)
                return e;

            if (!credential.DBMS.IsDatabaseSetAndNonSystem)
                return DBError.Create("Invalid Database Passed In via Credential");
            else
            {
                e = Validation.IsValidTableName(TableName);
                if (e.ErrorOccured)
                    return e;
                else
                {
                    e = Validation.IsValidTableName(TableNameNew);
                    if (e.ErrorOccured)
                        return e;

                    string query = string.Format("EXEC sp_rename @objname = [{0}], @newname = [{1}], @objtype = 'OBJECT'", TableName.Replace("]", "]]"), TableNameNew.Replace("]", "]]"));
                    DB db = DB.Create(credential);
                    DBRetVal dbr = db.ExecuteNonQuery(query);
                    return dbr;
                }
            }
        }
    }
}
