/*
 * Administers SQL Server databases named in a credential: listing, existence checks, create,
 * attach, detach, shrink, copy, compatibility level, user mode and triggers. Each method validates
 * the credential for SQL_SERVER, and methods that work on a single database also require
 * IsDatabaseSetAndNonSystem, returning a DBError before any SQL runs. Statements are built with
 * string.Format with the database name in square brackets. Most run through a DB created from
 * credential.DBMS.WithoutDatabase(), so the connection is not opened on the database being
 * changed. DatabaseCreate can fall back to DatabaseAttach, and both copy methods run the same
 * backup, file-list and restore sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Data;
using System.Data.SqlClient;

namespace Valnotia.Systems.SQLServer
{
    public class SQLServerDatabase
    {
        /// <summary>
        /// Lists every database on the server, system databases included. DatabaseList stays null
        /// unless the query succeeds, and the query result itself is returned as the error value.
        /// </summary>
        public static DBError DatabasesListAll(IConnectDb credential, out string[] DatabaseList)
        {
            DatabaseList = null;
            DBError dbErr = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (dbErr.ErrorOccured) return dbErr;

            const string strCmd = "SELECT [name] FROM sys.databases";

            DB db = DB.Create(credential.DBMS.WithoutDatabase());
            DBRetVal dbRet = db.FillDataTable(strCmd);

            if (dbRet.IsValid)
            {
                List<string> lstDBList = new List<string>();
                foreach (DataRow row in dbRet.GetDataTableRetVal().Rows)
                    lstDBList.Add(row["name"].ToString());
                DatabaseList = lstDBList.ToArray();
            }

            return dbRet;
        }

        /// <summary>
        /// Returns the same list minus the names SQLServerUtilities.IsDefaultDatabaseName flags.
        /// The credential is checked here and again inside DatabasesListAll.
        /// </summary>
        public static DBError DatabasesListNonDefault(IConnectDb credential, out string[] DatabaseList)
        {
            DatabaseList = null;
            DBError dbErr = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (dbErr.ErrorOccured) return dbErr;

            //strip off any default
            string[] arrDBList = null;
            DBError dbRet = DatabasesListAll(credential, out arrDBList);
            if (!dbRet.ErrorOccured && arrDBList != null)
            {
                List<string> lstDBList = new List<string>();
                foreach (string dbname in arrDBList)
                    if (!SQLServerUtilities.IsDefaultDatabaseName(dbname)) lstDBList.Add(dbname);
                DatabaseList = lstDBList.ToArray();
            }

            return dbRet;
        }








        /// <summary>
        /// Sets the compatibility level to the integer value of the detected SQLServerVersion, so
        /// each enum member's number must equal the level it is used for.
        /// </summary>
        public static DBError DatabaseRaiseCompatibility(IConnectDb credential)
        {
            DBError dbErr = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (dbErr.ErrorOccured) return dbErr;
            if (!credential.DBMS.IsDatabaseSetAndNonSystem) return DBError.Create("Invalid Database Passed In via Credential");

            string strCmd = string.Empty;
            //http://msdn.microsoft.com/en-us/library/bb510680.aspx
            
            SQLServerVersion sqlVersion;
            DBError dbRet = SQLServerGeneral.GetSQLServerVersion(credential, out sqlVersion);
            if (dbRet.ErrorOccured) return dbRet;

            // Only SQL_SERVER_2008 uses ALTER DATABASE ... SET COMPATIBILITY_LEVEL; every other
            // version, newer ones included, goes through sp_dbcmptlevel.
            switch (sqlVersion)
            {
                case SQLServerVersion.SQL_SERVER_2008:
                    strCmd = string.Format("ALTER DATABASE [{0}] SET COMPATIBILITY_LEVEL = {1}", credential.DBMS.Database, (int)sqlVersion);
                    break;
                default:
                    strCmd = string.Format("EXEC sp_dbcmptlevel [{0}], {1}", credential.DBMS.Database, (int)sqlVersion);
                    break;
            }

            DB db = DB.Create(credential.DBMS.WithoutDatabase());
            DBRetVal dbrv = db.ExecuteNonQuery(strCmd);

            return dbrv;
        }



        /// <summary>
        /// SET SINGLE_USER is issued without a ROLLBACK clause, so it does not disconnect other
        /// sessions and is held up while they use the database.
        /// </summary>
        public static DBError DatabaseSetToSingleUserMode(IConnectDb credential)
        {
            DBError dbErr = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (dbErr.ErrorOccured) return dbErr;
            if (!credential.DBMS.IsDatabaseSetAndNonSystem) return DBError.Create("Invalid Database Passed In via Credential");


            //http://msdn.microsoft.com/en-us/library/bb522682.aspx http://msdn.microsoft.com/en-us/library/bb522545.aspx
            string strCmd = string.Format("ALTER DATABASE [{0}] SET SINGLE_USER", credential.DBMS.Database);

            DB db = DB.Create(credential.DBMS.WithoutDatabase());
            DBRetVal retDB = db.ExecuteNonQuery(strCmd);

            return retDB;
        }

        /// <summary>
        /// Undoes DatabaseSetToSingleUserMode with SET MULTI_USER, using the same checks and the
        /// same connection without a database.
        /// </summary>
        public static DBError DatabaseSetToMultiUserMode(IConnectDb credential)
        {
            DBError dbErr = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (dbErr.ErrorOccured) return dbErr;
            if (!credential.DBMS.IsDatabaseSetAndNonSystem) return DBError.Create("Invalid Database Passed In via Credential");


            //http://msdn.microsoft.com/en-us/library/bb522682.aspx http://msdn.microsoft.com/en-us/library/bb522545.aspx
            string strCmd = string.Format("ALTER DATABASE [{0}] SET MULTI_USER", credential.DBMS.Database);

            DB db = DB.Create(credential.DBMS.WithoutDatabase());
            DBRetVal retDB = db.ExecuteNonQuery(strCmd);

            return retDB;
        }



        /// <summary>
        /// Shrinks the database files, then runs DBCC UPDATEUSAGE to correct page and row counts.
        /// The second step runs only after a successful shrink, and the result of the last step run
        /// is returned.
        /// </summary>
        public static DBError DatabaseShrink(IConnectDb credential)
        {
            DBError dbErr = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (dbErr.ErrorOccured) return dbErr;
            if (!credential.DBMS.IsDatabaseSetAndNonSystem) return DBError.Create("Invalid Database Passed In via Credential");

            //http://msdn.microsoft.com/en-us/library/ms174499.aspx
            //http://msdn.microsoft.com/en-us/library/ms188414.aspx
            //dbccspace.shrinkdatabase and updateusage
            DB db = DB.Create(credential.DBMS.WithoutDatabase());
            string strCmd = string.Format("DBCC SHRINKDATABASE ([{0}])", credential.DBMS.Database);
            DBRetVal dbRet = db.ExecuteNonQuery(strCmd);
            if (!dbRet.ErrorOccured)
            {
                strCmd = string.Format("DBCC UPDATEUSAGE ([{0}])", credential.DBMS.Database);
                dbRet = db.ExecuteNonQuery(strCmd);
            }

            return dbRet;
        }

        /// <summary>
        /// Enables or disables all triggers one table at a time, taking the table names from
        /// SQLServerTable.Tables.
        /// </summary>
        public static DBError EnableDisableAllTriggers(IConnectDb credential, bool bEnable)
        {
            DBError dbErr = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (dbErr.ErrorOccured) return dbErr;
            if (!credential.DBMS.IsDatabaseSetAndNonSystem) return DBError.Create("Invalid Database Passed In via Credential");


            string[] strTablesList = null;
            DBError dbRet = SQLServerTable.Tables(credential, out strTablesList);
            if (dbRet.ErrorOccured) return dbRet;
            
            // Unlike the other methods, this connection keeps the database, because ALTER TABLE
            // names each table without a database prefix.
            DB db = DB.Create(credential);
            DBRetVal dbrv = new DBRetVal();
            // Stops at the first failing table and returns its error, leaving tables already
            // altered as they are. With no tables the loop is skipped and a new DBRetVal is
            // returned.
            foreach(string tableName in strTablesList ?? new string[0])
            {
                // EscapeIdentifier doubles ']', so a table named 'a]b' becomes [a]]b].
                string strCmd = string.Format("ALTER TABLE [{0}] {1} TRIGGER ALL", EscapeIdentifier(tableName), ((bEnable) ? "ENABLE" : "DISABLE") );
                dbrv = db.ExecuteNonQuery(strCmd);
                if (dbrv.ErrorOccured) break;
            }

            return dbrv;
        }





        /// <summary>
        /// sp_helpdb raises an error for an unknown database, so a successful call is the existence
        /// test. Any error, including a failed connection, reports bExists as false.
        /// </summary>
        public static DBError DatabaseExists(IConnectDb credential, out bool bExists)
        {
            bExists = false;
            DBError dbErr = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if ( dbErr.ErrorOccured ) return dbErr;
            if (!credential.DBMS.IsDatabaseSetAndNonSystem) return DBError.Create("Invalid Database Passed In via Credential");

            const string strCmd = "EXEC sp_helpdb @dbname = [{0}]";

            DB db = DB.Create(credential.DBMS.WithoutDatabase());
            DBRetVal dbRet = db.ExecuteNonQuery(string.Format(strCmd, credential.DBMS.Database));
            bExists = !dbRet.ErrorOccured;

            return dbRet;
        }


        public static DBError DatabaseCreate(IConnectDb credential, string DataPath, bool TryAttachDBOnError)
        {
            DBError dbErr = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (dbErr.ErrorOccured) return dbErr;
            if (!credential.DBMS.IsDatabaseSetAndNonSystem) return DBError.Create("Invalid Database Passed In via Credential");


            // An empty DataPath is replaced with the server's default path. If that lookup leaves
            // it empty, CREATE DATABASE runs with file locations chosen by the server.
            if (string.IsNullOrEmpty(DataPath)) SQLServerGeneral.SQLServerDefaultPath(credential.DBMS.WithoutDatabase(), out DataPath);

            string strCmd = string.Format("CREATE DATABASE [{0}] ", credential.DBMS.Database);
            // With a path, database 'Sales' and path 'D:\Data' give data file 'D:\Data\Sales.dat'
            // and log 'D:\Data\Sales_log.ldf'. Single quotes in the path are doubled for the
            // string literal.
            if(!string.IsNullOrEmpty(DataPath)) strCmd += string.Format("ON (NAME = [{0}_dat], FILENAME = '{1}\\{0}.dat') LOG ON (NAME = [{0}_log], FILENAME = '{1}\\{0}_log.ldf')", credential.DBMS.Database, EscapeLiteral(DataPath));

            DB db = DB.Create(credential.DBMS.WithoutDatabase());
            DBRetVal dbrv = db.ExecuteNonQuery(strCmd);

            bool bAttachExisting = false;
            // Attaching is considered only when error 1801 is absent and at least one of 1802,
            // 5170 or 3092 is present. For example, errors {1802, 5170} qualify, but {1801, 1802}
            // do not.
            if (dbrv.ErrorOccured && (!dbrv.GetAllErrorNumbers.Contains(1801) && (dbrv.GetAllErrorNumbers.Contains(1802) || dbrv.GetAllErrorNumbers.Contains(5170) || dbrv.GetAllErrorNumbers.Contains(3092)) ))
            {
                bAttachExisting = true;
            }

            //try to Attach
            if (dbrv.ErrorOccured && TryAttachDBOnError == true && bAttachExisting == true && !string.IsNullOrEmpty(DataPath))
            {
                string[] files = new string[] { string.Format(@"{1}\{0}.dat", credential.DBMS.Database, DataPath), string.Format(@"{1}\{0}_log.ldf", credential.DBMS.Database, DataPath) };
                DBError dbRetVal = DatabaseAttach(credential, files);

                return dbRetVal;
            }

            return dbrv;
        }

        /// <summary>
        /// Attaches existing database files through sp_attach_db; a null or empty strFileNames is
        /// rejected.
        /// </summary>
        public static DBError DatabaseAttach(IConnectDb credential, string[] strFileNames)
        {
            DBError dbErr = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (dbErr.ErrorOccured) return dbErr;
            if (!credential.DBMS.IsDatabaseSetAndNonSystem) return DBError.Create("Invalid Database Passed In via Credential");
            if( strFileNames == null || strFileNames.Length == 0) return DBError.Create("Invalid FileNames Passed In");

            //http://msdn.microsoft.com/en-us/library/aa258438.aspx
            string strCmd = string.Format("EXEC sp_attach_db @dbname = [{0}]", credential.DBMS.Database);
            for (int i = 0; i < strFileNames.Length; i++)
            {
                // Numbers parameters from 1, so two files give '@filename1 = ...' and '@filename2
                // = ...'. Quotes in the paths are doubled.
                strCmd += string.Format(", @filename{0:d1} = '{1}'", i + 1, EscapeLiteral(strFileNames[i]));
            }

            DB db = DB.Create(credential.DBMS.WithoutDatabase());
            DBRetVal dbrv = db.ExecuteNonQuery(strCmd);

            bool bAccessDenied = false;
            // Error 3092 or 5105 leads to one retry with the data file renamed.
            if (dbrv.ErrorOccured && ( dbrv.GetAllErrorNumbers.Contains(3092) || dbrv.GetAllErrorNumbers.Contains(5105) ) )
            {
                bAccessDenied = true;
            }

            //in Edge cases we are trying to open a "no log" database so we can attach
            //this is so that we can
            if (dbrv.ErrorOccured && bAccessDenied)
            {
                bool bFilesAreLDF = false;
                List<string> lstFileNames = new List<string>();
                // Every '.dat' in a path becomes '.mdf', so 'D:\Data\Sales.dat' turns into
                // 'D:\Data\Sales.mdf' while 'Sales_log.ldf' is kept. A list with no '.dat' skips
                // the retry.
                foreach (string file in strFileNames)
                {
                    string strFile = file;
                    if (strFile.Contains(".dat"))
                    {
                        strFile = strFile.Replace(".dat", ".mdf");
                        bFilesAreLDF = true;
                    }
                    lstFileNames.Add(strFile);
                }

                // The rewritten names contain no '.dat', so the recursive call cannot retry a
                // second time.
                if (bFilesAreLDF) return DatabaseAttach(credential, lstFileNames.ToArray());
            }

            return dbrv;
        }

        /// <summary>
        /// Detaches through sp_detach_db. EXEC is not needed because the procedure call is the
        /// first statement of the batch.
        /// </summary>
        public static DBError DatabaseDettach(IConnectDb credential)
        {
            DBError dbErr = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (dbErr.ErrorOccured) return dbErr;
            if (!credential.DBMS.IsDatabaseSetAndNonSystem) return DBError.Create("Invalid Database Passed In via Credential");

            //http://msdn.microsoft.com/en-us/library/aa258440.aspx
            string strCmd = string.Format("sp_detach_db @dbname = [{0}]", credential.DBMS.Database);

            DB db = DB.Create(credential.DBMS.WithoutDatabase());
            DBRetVal dbrv = db.ExecuteNonQuery(strCmd);

            return dbrv;
        }




        /// <summary>
        /// Copies a database on the same server to DatabaseNameDest by backing it up into the
        /// server's default folder and restoring that backup under the new name.
        /// </summary>
        public static DBError DatabaseCopy(IConnectDb credential, string DatabaseNameDest)
        {
            DBError dbErr = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_SERVER);
            if (dbErr.ErrorOccured) return dbErr;
            if (!credential.DBMS.IsDatabaseSetAndNonSystem) return DBError.Create("Invalid Database Passed In via Credential");


            // The destination name must pass Validation.IsValidDatabaseName; the source name only
            // has to be set and non-system.
            dbErr = Validation.IsValidDatabaseName(DatabaseNameDest);
            if (dbErr.ErrorOccured) return dbErr;


            string strPath = null;
            DBError dbRet = SQLServerGeneral.SQLServerDefaultPath(credential, out strPath);
            if (dbRet.ErrorOccured) return dbRet;

            //BUGGER: compression cannot be done on SQL 2005 Express, Express Plus, or Everywhere
            string strCmd = string.Format("BACKUP DATABASE [{0}] TO DISK = '{1}\\{0}.DB Backup' " +
                                          "WITH INIT, NAME = '{0} Backup', PASSWORD = 'BACKUP_PASSWORD_PLACEHOLDER', MEDIAPASSWORD = 'MEDIA_PASSWORD_PLACEHOLDER', " +
                                          "INIT , FORMAT", credential.DBMS.Database, strPath);

            DB db = DB.Create(credential.DBMS.WithoutDatabase());
            // Writes the backup to '<path>\<source>.DB Backup'. INIT and FORMAT overwrite any
            // earlier backup in that file, so it holds only this backup set, which is later read
            // as FILE = 1.
            DBRetVal dbrv = db.ExecuteNonQuery(strCmd);
            if (dbrv.ErrorOccured) return dbrv;


            string strDataLogical = string.Empty;
            string strLogLogical = string.Empty;
            // RESTORE FILELISTONLY lists the files in the backup. Rows of Type 'D' give the data
            // logical name and 'L' the log logical name; if there are several of one type, the
            // last one wins.
            strCmd = string.Format("RESTORE FILELISTONLY FROM DISK = '{0}\\{1}.DB Backup' WITH FILE = 1, PASSWORD = 'BACKUP_PASSWORD_PLACEHOLDER', MEDIAPASSWORD = 'MEDIA_PASSWORD_PLACEHOLDER'", strPath, credential.DBMS.Database);
            dbrv = db.FillDataTable(strCmd);
            if (!dbrv.IsValid) return dbrv;

            foreach (DataRow row in dbrv.GetDataTableRetVal().Rows)
            {
                switch (row["Type"].ToString())
                { 
                    case "D":
                        strDataLogical = row["LogicalName"].ToString();
                        continue;
                    case "L":
                        strLogLogical = row["LogicalName"].ToString();
                        continue;
                }
            }
            // Both logical names are needed for the two MOVE clauses of the restore.
            if (string.IsNullOrEmpty(strDataLogical) || string.IsNullOrEmpty(strLogLogical)) return DBError.Create("DataLogical or LogLogical could not be found");

            // MOVE puts the copy into new files named after the destination: source 'Sales' and
            // destination 'SalesCopy' in 'D:\Data' restore to 'D:\Data\SalesCopy.dat' and
            // 'D:\Data\SalesCopy_log.ldf'. REPLACE overwrites an existing database with the
            // destination name.
            strCmd = string.Format("RESTORE DATABASE [{0}] FROM DISK = '{1}\\{2}.DB Backup' WITH FILE = 1, PASSWORD = 'BACKUP_PASSWORD_PLACEHOLDER', MEDIAPASSWORD = 'MEDIA_PASSWORD_PLACEHOLDER', " +
                                   "MOVE '{3}' TO '{1}\\{0}.dat', " +
                                   "MOVE '{4}' TO '{1}\\{0}_log.ldf', " +
                                   "RECOVERY, REPLACE", DatabaseNameDest, strPath, credential.DBMS.Database, strDataLogical, strLogLogical);

            dbrv = db.ExecuteNonQuery(strCmd);
            // A failed restore runs once more, and the second attempt's result is returned whether
            // it succeeds or not.
            if (dbrv.ErrorOccured)
            {
                //retry
                dbrv = db.ExecuteNonQuery(strCmd);
                if (!dbrv.IsValid) return dbrv;
            }

            return dbrv;
        }

        /// <summary>
        /// Copies a database between two instances on the same machine. Server names must match
        /// ignoring case, instance names must differ, and the two default data folders must differ.
        /// </summary>
        public static DBError DatabaseCopySepInst(IConnectDb credentialSrc, IConnectDb credentialDst)
        {
            DBError dbErr = ValidationConsts.IsCredentialValid(credentialSrc, DBSystem.SQL_SERVER);
            if (dbErr.ErrorOccured) return dbErr;
            if (!credentialSrc.DBMS.IsDatabaseSetAndNonSystem) return DBError.Create("Invalid Database Passed In via Credential");

            dbErr = ValidationConsts.IsCredentialValid(credentialDst, DBSystem.SQL_SERVER);
            if (dbErr.ErrorOccured) return dbErr;
            if (!credentialDst.DBMS.IsDatabaseSetAndNonSystem) return DBError.Create("Invalid Database Passed In via Credential");
            if (string.Compare(credentialSrc.DBMS.Server, credentialDst.DBMS.Server, true) != 0) return DBError.Create("Must be on the Same Server");
            if (string.Compare(credentialSrc.DBMS.Instance, credentialDst.DBMS.Instance, true) == 0) return DBError.Create("Can not be the same Instance");


            string strSrcPath = null;
            DBError dbRet = SQLServerGeneral.SQLServerDefaultPath(credentialSrc, out strSrcPath);
            if (dbRet.ErrorOccured) return dbRet;

            string strDestPath = null;
            dbRet = SQLServerGeneral.SQLServerDefaultPath(credentialDst, out strDestPath);
            if (dbRet.ErrorOccured) return dbRet;

            // Paths are compared case-insensitively, so 'D:\DATA' and 'd:\data' count as
            // identical.
            if (strSrcPath.ToUpper() == strDestPath.ToUpper()) return DBError.Create(string.Format("The File Path of the Source Database {0} and the Destination Database {1} on Server {2} are identical.", credentialSrc.DBMS.Database, credentialDst.DBMS.Database, credentialDst.DBMS.Server));

            // Both connections leave out the database and request a command timeout of 0 through
            // WithCommandTimeout.
            DB dbSrc = DB.Create(credentialSrc.DBMS.WithoutDatabase().Timeouts.WithCommandTimeout(0));
            DB dbDst = DB.Create(credentialDst.DBMS.WithoutDatabase().Timeouts.WithCommandTimeout(0));


            string strCmd = string.Format("BACKUP DATABASE [{0}] TO DISK = '{1}\\{0}.DB Backup' " + 
                                          "WITH INIT, NAME = '{0} Backup', PASSWORD = 'BACKUP_PASSWORD_PLACEHOLDER', MEDIAPASSWORD = 'MEDIA_PASSWORD_PLACEHOLDER', " + 
                                          "INIT , FORMAT", credentialSrc.DBMS.Database, strSrcPath);
            // The backup file is written into the source instance's default folder.
            DBRetVal dbrv = dbSrc.ExecuteNonQuery(strCmd);
            if (dbrv.ErrorOccured) return dbrv;


            //these determined after backup
            string strDataLogical = string.Empty;
            string strLogLogical = string.Empty;
            strCmd = string.Format("RESTORE FILELISTONLY FROM DISK = '{0}\\{1}.DB Backup' WITH FILE = 1, PASSWORD = 'BACKUP_PASSWORD_PLACEHOLDER', MEDIAPASSWORD = 'MEDIA_PASSWORD_PLACEHOLDER'", strSrcPath, credentialSrc.DBMS.Database);
            dbrv = dbSrc.FillDataTable(strCmd);
            if (!dbrv.IsValid) return dbrv;

            foreach (DataRow row in dbrv.GetDataTableRetVal().Rows)
            {
                switch (row["Type"].ToString())
                { 
                    case "D":
                        strDataLogical = row["LogicalName"].ToString();
                        continue;
                    case "L":
                        strLogLogical = row["LogicalName"].ToString();
                        continue;
                }
            }
            if (string.IsNullOrEmpty(strDataLogical) || string.IsNullOrEmpty(strLogLogical)) return DBError.Create(string.Format("The retrieval of Logical Names for Database '{0}' failed for Server Instance '{1}' in Path '{2}'.", credentialSrc.DBMS.Database, credentialSrc.DataSource, strDestPath));


            //copy the database
            strCmd = string.Format("RESTORE DATABASE [{0}] FROM DISK = '{1}\\{2}.DB Backup' WITH FILE = 1, PASSWORD = 'BACKUP_PASSWORD_PLACEHOLDER', MEDIAPASSWORD = 'MEDIA_PASSWORD_PLACEHOLDER', " +
                                   "MOVE '{3}' TO '{5}\\{0}.dat', " +
                                   "MOVE '{4}' TO '{5}\\{0}_log.ldf', " +
                                   "RECOVERY, REPLACE",
                                   credentialDst.DBMS.Database, //Name of Destination Database
                                   strSrcPath,                  //Backup File Path
                                   credentialSrc.DBMS.Database, //Name of Source Database Backup
                                   strDataLogical,              //Logical Data Name
                                   strLogLogical,               //Logical Log Name
                                   strDestPath);                //Destination File Path

            // The destination instance reads the backup from the source folder, so it must be able
            // to reach that path. The restored files go to the destination's default folder. A
            // failure is retried once, as in DatabaseCopy.
            dbrv = dbDst.ExecuteNonQuery(strCmd);
            if (dbrv.ErrorOccured)
            {
                dbrv = dbDst.ExecuteNonQuery(strCmd);
                if (!dbrv.IsValid) return dbrv;
            }
            
            return dbrv;
        }

        /// <summary>
        /// Doubles ']' for use inside a bracketed identifier; null is returned unchanged.
        /// </summary>
        private static string EscapeIdentifier(string name)
        {
            return (name == null) ? name : name.Replace("]", "]]");
        }

        /// <summary>
        /// Doubles single quotes for a T-SQL string literal, so a'b becomes a''b; null is returned
        /// unchanged.
        /// </summary>
        private static string EscapeLiteral(string text)
        {
            return (text == null) ? text : text.Replace("'", "''");
        }
    }
}
