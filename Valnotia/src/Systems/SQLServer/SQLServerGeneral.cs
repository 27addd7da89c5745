/*
 * Gathers SQL Server information and control tasks: the version, the data file directory, fixed
 * drives, directory listings on the server, connection and sysadmin checks, instance discovery,
 * and starting or stopping the service. Most query methods share one pattern. They validate the
 * credential for SQL_SERVER and return that error early, then run a query through a DB made from
 * the DBMS settings after WithoutDatabase. They fill the out value only when the DBRetVal is valid
 * and return that DBRetVal as the DBError. The service methods instead return a bool and turn
 * exceptions inside their try block into false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.ServiceProcess;

namespace Valnotia.Systems.SQLServer
{
    public class SQLServerGeneral
    {
        #region METHODS

        /// <summary>
        /// Retrieves the SQL Server version as a SQLServerVersion value
        /// </summary>
        public static DBError GetSQLServerVersion(IConnectDb credential, out SQLServerVersion version)
        {
            // SQL_SERVER_2000 is the value left in place when any step below fails.
            version = SQLServerVersion.SQL_SERVER_2000;

            DBError error = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (error.ErrorOccured == true)
                return error;

            int nVersion;
            DBError versionError = GetSQLServerVersion(credential, out nVersion);
            if (versionError.ErrorOccured == true)
                return versionError;

            // Multiplies the major number by ten before parsing, so major 10 becomes the string
            // "100". Enum.Parse accepts a numeric string and yields the enum value with that
            // underlying number.
            nVersion = nVersion * 10;
            try
            {
                version = (SQLServerVersion)Enum.Parse(typeof(SQLServerVersion), nVersion.ToString());
            }
            catch (Exception e)
            {
                // A parse failure becomes a DBError with number 1978 and the exception message,
                // and version keeps its initial value.
                versionError = DBError.Create(e.Message);
            }

            return versionError;
        }

        /// <summary>
        /// Retrieves the SQL Server version string as reported by sp_server_info
        /// </summary>
        public static DBError GetSQLServerVersion(IConnectDb credential, out string strVersion)
        {
            strVersion = string.Empty;

            DBError error = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (error.ErrorOccured == true)
                return error;

            string queryVersion = "EXEC sp_server_info @attribute_id = 2";

            DB db = DB.Create(credential.DBMS.WithoutDatabase());
            DBRetVal dbRet = db.FillDataTable(queryVersion);
            if (dbRet.IsValid == true)
            {
                // IsValid guarantees at least one row, because an empty table is marked not
                // fetched, so Rows[0] is reachable; tab characters are then removed from
                // attribute_value.
                strVersion = dbRet.GetDataTableRetVal().Rows[0]["attribute_value"].ToString();
                strVersion = strVersion.Replace("\t", "");
            }

            return dbRet;
        }

        /// <summary>
        /// Retrieves the SQL Server major version number
        /// </summary>
        public static DBError GetSQLServerVersion(IConnectDb credential, out int nVersion)
        {
            nVersion = 0;

            DBError error = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (error.ErrorOccured == true)
                return error;

            // CONVERT to char(20) pads the product version with trailing spaces, which the split
            // below leaves only in the last part.
            string queryVersion = "SELECT CONVERT(char(20), SERVERPROPERTY('ProductVersion'))";

            DB db = DB.Create(credential.DBMS.WithoutDatabase());
            DBRetVal dbRet = db.ExecuteScalar(queryVersion);
            if (dbRet.IsValid == true)
            {
                string productVersion = dbRet.GetScalarRetVal();
                string[] parts = productVersion.Split('.');
                // Only the part before the first dot is parsed, so "10.50.1600.1" gives 10. If
                // that part is not a number, TryParse leaves nVersion at 0 while the returned
                // DBRetVal still reports success.
                int.TryParse(parts[0], out nVersion);
            }

            return dbRet;
        }

        /// <summary>
        /// Retrieves the directory that holds the database files (of the set database, or of master)
        /// </summary>
        public static DBError SQLServerDefaultPath(IConnectDb credential, out string DefaultPath)
        {
            DefaultPath = string.Empty;

            DBError error = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (error.ErrorOccured == true)
                return error;

            string queryPath = string.Empty;
            // With a database set that is not a system one, the query reads that database's
            // sysfiles, with any ] doubled inside the brackets; otherwise it reads the master file
            // entry of master.
            if (credential.DBMS.IsDatabaseSetAndNonSystem)
                queryPath = string.Format("SELECT filename FROM [{0}]..sysfiles", credential.DBMS.Database.Replace("]", "]]"));
            else
                queryPath = "SELECT filename FROM master..sysfiles where [name]='master'";

            DB db = DB.Create(credential.DBMS.WithoutDatabase());
            DBRetVal dbRet = db.ExecuteScalar(queryPath);
            if (dbRet.IsValid == true && !string.IsNullOrEmpty(dbRet.GetScalarRetVal()))
            {
                string path = dbRet.GetScalarRetVal();
                // Cuts the path at the last backslash to keep the directory, so C:\Data\Sales.mdf
                // becomes C:\Data; a path with no backslash is kept whole.
                int nIndex = path.LastIndexOf('\\');
                if (nIndex >= 0)
                    path = path.Remove(nIndex);

                DefaultPath = path;
            }

            return dbRet;
        }

        /// <summary>
        /// Retrieves the fixed drives of the server
        /// </summary>
        public static DBError SQLServerFixedDisks(IConnectDb credential, out string[] fixedDisks)
        {
            fixedDisks = null;

            DBError error = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (error.ErrorOccured == true)
                return error;

            string queryDrives = "EXEC master..xp_fixeddrives";

            DB db = DB.Create(credential.DBMS.WithoutDatabase());
            DBRetVal dbRet = db.FillDataTable(queryDrives);
            // The list is built before the validity check, so once the credential passes,
            // fixedDisks is an empty array rather than null when the query fails or returns
            // nothing.
            List<string> disks = new List<string>();
            if (dbRet.IsValid == true)
            {
                foreach (DataRow row in dbRet.GetDataTableRetVal().Rows)
                    disks.Add(row["drive"].ToString());
            }

            fixedDisks = disks.ToArray();
            return dbRet;
        }

        /// <summary>
        /// Retrieves the directories directly below a path on the server
        /// </summary>
        public static DBError SQLServerGetDirectoriesInPath(IConnectDb credential, string Path, out string[] Directories)
        {
            Directories = null;

            DBError error = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (error.ErrorOccured == true)
                return error;

            // Path is escaped with EscapeSqlLiteral before it is placed inside the quoted
            // argument.
            string queryDirTree = string.Format("EXEC master..xp_dirtree '{0}', 1, 1", EscapeSqlLiteral(Path));

            DB db = DB.Create(credential.DBMS.WithoutDatabase());
            DBRetVal dbRet = db.FillDataTable(queryDirTree);
            List<string> directories = new List<string>();
            if (dbRet.IsValid == true)
            {
                foreach (DataRow row in dbRet.GetDataTableRetVal().Rows)
                {
                    // Rows whose file column is "0" are kept as directories;
                    // SQLServerGetFilesInPath runs the same query and keeps the "1" rows instead.
                    bool bIsDirectory = (row["file"].ToString() == "0");
                    if (bIsDirectory)
                        directories.Add(row["subdirectory"].ToString());
                }
            }

            // As with fixed disks, Directories ends as an empty array, not null, once the
            // credential passes.
            Directories = directories.ToArray();
            return dbRet;
        }

        /// <summary>
        /// Retrieves the files directly below a path on the server
        /// </summary>
        public static DBError SQLServerGetFilesInPath(IConnectDb credential, string Path, out string[] Files)
        {
            Files = null;

            DBError error = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (error.ErrorOccured == true)
                return error;

            string queryDirTree = string.Format("EXEC master..xp_dirtree '{0}', 1, 1", EscapeSqlLiteral(Path));

            DB db = DB.Create(credential.DBMS.WithoutDatabase());
            DBRetVal dbRet = db.FillDataTable(queryDirTree);
            List<string> files = new List<string>();
            if (dbRet.IsValid == true)
            {
                foreach (DataRow row in dbRet.GetDataTableRetVal().Rows)
                {
                    // Only rows whose file column is "1" are kept, and their names come from the
                    // subdirectory column.
                    bool bIsFile = (row["file"].ToString() == "1");
                    if (bIsFile)
                        files.Add(row["subdirectory"].ToString());
                }
            }

            Files = files.ToArray();
            return dbRet;
        }

        /// <summary>
        /// Checks whether the server can be reached and, if a valid database is set, whether that database exists
        /// </summary>
        public static DBError SQLServerCheckConnection(IConnectDb credential, uint nConnectionTimeout, out bool CanConnect)
        {
            CanConnect = false;

            DBError error = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (error.ErrorOccured == true)
                return error;

            string[] Databases = null;
            // Lists all databases using the DBMS settings after WithoutDatabase and
            // WithConnectionTimeout(nConnectionTimeout). Any error or an empty list means the
            // server is not reachable.
            DBError dbError = SQLServerDatabase.DatabasesListAll(credential.DBMS.WithoutDatabase().Timeouts.WithConnectionTimeout(nConnectionTimeout), out Databases);
            if (dbError.ErrorOccured || Databases == null || Databases.Length == 0)
                CanConnect = false;
            else
                CanConnect = true;

            if (CanConnect)
            {
                // When the credential names a database that passes IsValidDatabaseName, reaching
                // the server is not enough: the name must match a listed database ignoring case,
                // so Sales matches SALES.
                error = Validation.IsValidDatabaseName(credential.DBMS.Database);
                if (!error.ErrorOccured)
                {
                    bool bFound = false;
                    foreach (string database in Databases)
                    {
                        if (database.ToUpper() == credential.DBMS.Database.ToUpper())
                        {
                            bFound = true;
                            break;
                        }
                    }
                    CanConnect = bFound;
                }
            }

            // Returns the listing error, not the name-validation result, so an invalid database
            // name only means the database match is skipped.
            return dbError;
        }

        /// <summary>
        /// Checks the connection and whether the user of the credential is a sysadmin
        /// </summary>
        public static DBError SQLServerCheckConnectionNCredential(IConnectDb credential, uint nConnectionTimeout, out bool IsValid)
        {
            IsValid = false;

            DBError error = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (error.ErrorOccured == true)
                return error;

            DBError dbError = SQLServerCheckConnection(credential, nConnectionTimeout, out IsValid);
            // The sysadmin check runs only after the server and database check passes; IsValid
            // then becomes the sysadmin result for credential.User.
            if (dbError.ErrorOccured || !IsValid)
                return dbError;

            dbError = SQLServerSecurity.LoginIsSysAdmin(credential, credential.User, out IsValid);
            return dbError;
        }

        /// <summary>
        /// Lists the SQL Server instances found on the network, or the ones installed locally if none are found
        /// </summary>
        public static string[] SQLServerNamesAndInstaces()
        {
            List<string> servers = new List<string>();

            string[] enumerated = SQLInfoEnumerator.EnumerateSQLServers();
            foreach (string server in enumerated)
            {
                if (Validation.IsValidServerNameAndInstanceName(server))
                    servers.Add(server);
            }

            // Only when no valid instance was enumerated does it fall back to the local
            // InstalledInstances registry value. That value is split on spaces and each part is
            // prefixed with this host's name, so SQLEXPRESS on host PC1 gives PC1\SQLEXPRESS.
            if (servers.Count == 0)
            {
                string installedInstances = RegKey.GetKey<string>(HKEYRoot.LocalMachine, "SOFTWARE\\Microsoft\\Microsoft SQL Server", "InstalledInstances", string.Empty);
                if (!string.IsNullOrEmpty(installedInstances))
                {
                    string hostName = Dns.GetHostName();
                    string[] instances = installedInstances.Split(' ');
                    foreach (string instance in instances)
                        servers.Add(hostName + "\\" + instance);
                }
            }

            return servers.ToArray();
        }

        /// <summary>
        /// Starts the SQL Server service of the given server or server\instance
        /// </summary>
        public static bool SQLServerServiceStart(string ServerOrServerNInstance, int WaitTimeoutInSeconds)
        {
            string Server = string.Empty;
            string Instance = string.Empty;

            if (string.IsNullOrEmpty(ServerOrServerNInstance))
                return false;

            // Returns false when the text does not split into a valid server and, if a backslash
            // is present, a valid instance.
            if (!SQLServerUtilities.SplitServerOrServerNInstance(ServerOrServerNInstance, out Server, out Instance))
                return false;

            string serviceName = string.Empty;
            // A named instance maps to the service name MSSQL$ followed by the instance, so
            // SQLEXPRESS gives MSSQL$SQLEXPRESS; without an instance, MSSQLSERVER is used.
            if (!string.IsNullOrEmpty(Instance))
                serviceName = string.Format("MSSQL${0}", Instance);
            else
                serviceName = "MSSQLSERVER";

            string hostName = Dns.GetHostName();
            // The server is treated as local only when it equals this machine's DNS host name
            // ignoring case. Any other name, for example localhost or an IP address, goes through
            // the constructor that takes a machine name.
            bool bIsLocal = (hostName.ToLower() == Server.ToLower());

            try
            {
                ServiceController service = null;
                if (bIsLocal)
                    service = new ServiceController(serviceName);
                else
                    service = new ServiceController(serviceName, Server);

                // The using block disposes the controller on every return path.
                using (service)
                if (service.Status != ServiceControllerStatus.Running)
                {
                    service.Start();
                    // With a positive timeout it waits for Running and reports the final status,
                    // and a wait timeout throws into the catch, giving false. With zero or less it
                    // returns true right after Start without confirming.
                    if (WaitTimeoutInSeconds > 0)
                    {
                        TimeSpan timeout = TimeSpan.FromSeconds(WaitTimeoutInSeconds);
                        service.WaitForStatus(ServiceControllerStatus.Running, timeout);
                        return (service.Status == ServiceControllerStatus.Running);
                    }
                }
                // Also reached when the service was already running, in which case no start is
                // attempted.
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Stops the SQL Server service of the given server or server\instance
        /// </summary>
        public static bool SQLServerServiceStop(string ServerOrServerNInstance, int WaitTimeoutInSeconds)
        {
            string Server = string.Empty;
            string Instance = string.Empty;

            if (string.IsNullOrEmpty(ServerOrServerNInstance))
                return false;

            if (!SQLServerUtilities.SplitServerOrServerNInstance(ServerOrServerNInstance, out Server, out Instance))
                return false;

            string serviceName = string.Empty;
            if (!string.IsNullOrEmpty(Instance))
                serviceName = string.Format("MSSQL${0}", Instance);
            else
                serviceName = "MSSQLSERVER";

            string hostName = Dns.GetHostName();
            bool bIsLocal = (hostName.ToLower() == Server.ToLower());

            try
            {
                ServiceController service = null;
                if (bIsLocal)
                    service = new ServiceController(serviceName);
                else
                    service = new ServiceController(serviceName, Server);

                using (service)
                if (service.Status != ServiceControllerStatus.Stopped)
                {
                    // Mirrors the start logic: with a positive timeout the result is whether
                    // Stopped was reached, and with zero or less it returns true as soon as Stop
                    // is requested.
                    service.Stop();
                    if (WaitTimeoutInSeconds > 0)
                    {
                        TimeSpan timeout = TimeSpan.FromSeconds(WaitTimeoutInSeconds);
                        service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                        return (service.Status == ServiceControllerStatus.Stopped);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                // Exceptions from opening the controller, from Stop or from a wait timeout all end
                // as false.
                return false;
            }
        }

        /// <summary>
        /// Stops and then starts the SQL Server service of the given server or server\instance
        /// </summary>
        public static bool SQLServerServiceRestart(string ServerOrServerNInstance, int WaitTimeoutInSeconds)
        {
            // Start is attempted only if the stop succeeded. The stop is always awaited, even with
            // a timeout of zero or less, since Start throws on a service that is still stopping.
            return SQLServerServiceStop(ServerOrServerNInstance, (WaitTimeoutInSeconds > 0) ? WaitTimeoutInSeconds : int.MaxValue) && SQLServerServiceStart(ServerOrServerNInstance, WaitTimeoutInSeconds);
        }

        private static string EscapeSqlLiteral(string value)
        {
            // Doubles single quotes for use inside a quoted SQL literal, so a'b becomes a''b; null
            // passes through.
            return (value == null) ? value : value.Replace("'", "''");
        }

        #endregion
    }
}
