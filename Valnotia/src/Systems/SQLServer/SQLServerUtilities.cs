using System;

namespace Valnotia.Systems.SQLServer
{
    /// <summary>
    /// Static helpers for SQL Server names; every member is stateless and the name checks compare
    /// case-insensitively by upper-casing both sides.
    /// </summary>
    public class SQLServerUtilities
    {
        #region METHODS

        /// <summary>
        /// Given a string of the form server\instance or server, outputs server and instance (validates the variables returned with Validation class and corresponding regex)
        /// </summary>
        /// <returns>true if the string could be parsed and the server (and instance, if given) names are valid, false otherwise</returns>
        public static bool SplitServerOrServerNInstance(string ServerOrServerNInstance, out string Server, out string Instance)
        {
            // Both outputs start empty so a failed parse never leaves a partial value from an
            // earlier call.
            Server = string.Empty;
            Instance = string.Empty;

            // case 0: both server and instance
            if (!string.IsNullOrEmpty(ServerOrServerNInstance) && ServerOrServerNInstance.IndexOf('\\') >= 0)
            {
                string[] parts = ServerOrServerNInstance.Split('\\');
                // Only one backslash is accepted; "a\b\c" splits into three parts and is rejected
                // rather than guessing which part is the instance.
                if (parts.Length == 2)
                {
                    if (ValidationConsts.Generic.IsValidServerName(parts[0]) == true)
                        Server = parts[0];

                    if (ValidationConsts.Generic.IsValidInstanceName(parts[1]) == true)
                        Instance = parts[1];

                    // Either part failing validation leaves that output empty, so this returns
                    // false while the valid part may still be set.
                    return (!string.IsNullOrEmpty(Server) && !string.IsNullOrEmpty(Instance));
                }
                else
                {
                    return false;
                }
            }
            // case 1: just server
            else if (!string.IsNullOrEmpty(ServerOrServerNInstance) && ServerOrServerNInstance.IndexOf('\\') < 0)
            {
                // A bare server name yields an empty Instance, which callers read as the default
                // instance.
                if (ValidationConsts.Generic.IsValidServerName(ServerOrServerNInstance))
                    Server = ServerOrServerNInstance;

                return (!string.IsNullOrEmpty(Server));
            }
            else
                return false;
        }

        #region SYSTEM DATABASES

        public static string SQLServerMasterDatabaseName
        {
            get { return SQLServerDefaultDatabase.master.ToString(); }
        }

        public static bool IsSQLServerMasterDatabaseName(string strDatabaseName)
        {
            // A null name throws here, because ToUpper is called on the argument.
            return (SQLServerMasterDatabaseName.ToUpper() == strDatabaseName.ToUpper());
        }

        public static bool IsDefaultDatabaseName(string strDatabaseName)
        {
            // Any name of the SQLServerDefaultDatabase enum counts, including sample databases;
            // compare IsSystemDatabaseName.
            foreach (string dbName in Enum.GetNames(typeof(SQLServerDefaultDatabase)))
            {
                if (dbName.ToUpper() == strDatabaseName.ToUpper())
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Checks if a database name is a system database.
        /// </summary>
        /// <remarks>
        /// Comparison is case-insensitive.
        /// </remarks>
        /// <param name="strDatabaseName">Database name.</param>
        /// <returns>True if the string provided is a system database. False if case-insensitive comparison with system database fails.</returns>
        public static bool IsSystemDatabaseName(string strDatabaseName)
        {
            foreach (string dbName in Enum.GetNames(typeof(SQLServerDefaultDatabase)))
            {
                // NORTHWIND and PUBS are excluded so that sample databases listed in the enum are
                // not reported as system databases.
                if (dbName.ToUpper() == strDatabaseName.ToUpper() && strDatabaseName.ToUpper() != "NORTHWIND" && strDatabaseName.ToUpper() != "PUBS")
                    return true;
            }

            return false;
        }
        #endregion

        #endregion
    }
}
