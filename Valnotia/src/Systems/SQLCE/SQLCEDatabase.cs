/*
 * Manages SQL Server Compact databases, each of which is a single file named by the credential's
 * DataSource. Every method first checks the credential with ValidationConsts.IsCredentialValid for
 * SQL_CE and returns that error unchanged when the check fails. It then asks DatabaseExists
 * whether the file is there before doing anything else. Create, shrink, verify and repair go
 * through a SqlCeEngine built from the credential's connection string, and a SqlCeException
 * becomes a DBError through DBMS.CreateErrorDBRetVal. Copy and delete are plain file operations,
 * and any exception they throw becomes a DBError that carries the exception message.
 */
using System;

using System.Data.Sql;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.IO;


//http://www.codeproject.com/KB/database/SQLCE_Migration_Sp.aspx

namespace Valnotia.Systems.SQLCE
{
    public class SQLCEDatabase
    {
        /// <summary>
        /// Existence comes only from File.Exists on DataSource. When the file is missing this
        /// returns a new 'does not exist' error as well as setting bExists to false, so callers
        /// that only need the answer read bExists rather than the error.
        /// </summary>
        public static DBError DatabaseExists(IConnectDb credential, out bool bExists)
        {
            bExists = false;
            DBError dbErr = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_CE);
            if ( dbErr.ErrorOccured ) return dbErr;

            if (File.Exists(credential.DataSource)) bExists = true;

            return (bExists) ? dbErr : DBError.Create("Database File does not exist");
        }

        public static DBError DatabaseCreate(IConnectDb credential)
        {
            DBError dbErr = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_CE);
            if (dbErr.ErrorOccured) return dbErr;


            // Creates the folder before the engine call; for example 'C:\Data\app.sdf' gives
            // 'C:\Data'. Directory.CreateDirectory also builds any missing parent folders. A bare
            // file name has no folder part and goes to the current folder.
            string strPth = Path.GetDirectoryName(credential.DataSource);
            if (!string.IsNullOrEmpty(strPth) && !Directory.Exists(strPth)) Directory.CreateDirectory(strPth);

            bool bExist = false;
            DatabaseExists(credential, out bExist);
            // Creation runs only when no file is found, so an existing file is left untouched and
            // never recreated.
            if (!bExist)
            {
                try
                {
                    SqlCeEngine eng = new SqlCeEngine(credential.ConnectionString);
                    // The using block disposes the engine even when CreateDatabase throws.
                    using (eng)
                    {
                        eng.CreateDatabase();
                    }
                }
                catch (SqlCeException ex)
                {
                    // Only SqlCeException is caught here; any other exception from the engine
                    // reaches the caller.
                    dbErr = DBMS.CreateErrorDBRetVal(DBSystem.SQL_CE, ex);
                }
            }

            return dbErr;
        }

        /// <summary>
        /// Copies the database file as-is. Both credentials must pass SQL_CE validation, the source
        /// file must exist and the destination file must not.
        /// </summary>
        public static DBError DatabaseCopy(IConnectDb SourceCredential, IConnectDb DestinationCredential)
        {
            DBError dbErr = ValidationConsts.IsCredentialValid(SourceCredential, DBSystem.SQL_CE);
            if (dbErr.ErrorOccured) return dbErr;
            dbErr = ValidationConsts.IsCredentialValid(DestinationCredential, DBSystem.SQL_CE);
            if (dbErr.ErrorOccured) return dbErr;


            bool bExistSource = false;
            dbErr = DatabaseExists(SourceCredential, out bExistSource);
            // A missing source returns the 'does not exist' error produced by DatabaseExists.
            if (!bExistSource) return dbErr;


            bool bExistDest = false;
            DatabaseExists(DestinationCredential, out bExistDest);
            // File.Copy is called without the overwrite flag, so an existing destination would
            // make it throw; this check turns that case into a named error instead.
            if (bExistDest) return DBError.Create("Destination Credential Database already exists");


            try
            {
                File.Copy(SourceCredential.DataSource, DestinationCredential.DataSource);
            }
            catch (Exception ex)
            {
                // Any exception, such as a missing destination folder or denied access, is reduced
                // to its message.
                dbErr = DBError.Create(ex.Message);
            }

            return dbErr;
        }


        public static DBError DatabaseDelete(IConnectDb credential)
        {
            DBError dbErr = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_CE);
            if (dbErr.ErrorOccured) return dbErr;

            bool bExist = false;
            dbErr = DatabaseExists(credential, out bExist);
            // When there is nothing to delete, the 'does not exist' error is returned.
            if (!bExist) return dbErr;

            try
            {
                File.Delete(credential.DataSource);
            }
            catch (Exception ex)
            {
                dbErr = DBError.Create(ex.Message);
            }

            return dbErr;
        }







        /// <summary>
        /// Compacts the file with SqlCeEngine.Shrink, which reclaims unused space. When the file is
        /// absent the engine is never created and the 'does not exist' error comes back.
        /// </summary>
        public static DBError DatabaseShrink(IConnectDb credential)
        {
            DBError dbErr = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_CE);
            if (dbErr.ErrorOccured) return dbErr;

            bool bExist = false;
            dbErr = DatabaseExists(credential, out bExist);
            if (bExist)
            {
                try
                {
                    SqlCeEngine eng = new SqlCeEngine(credential.ConnectionString);
                    using (eng)
                    {
                        eng.Shrink();
                    }
                }
                catch (SqlCeException ex)
                {
                    dbErr = DBMS.CreateErrorDBRetVal(DBSystem.SQL_CE, ex);
                }
            }

            return dbErr;
        }
        /// <summary>
        /// Runs SqlCeEngine.Verify against an existing file. A file the engine finds corrupt gives
        /// an error, and a thrown SqlCeException is mapped the same way as in the other engine methods.
        /// </summary>
        public static DBError DatabaseVerify(IConnectDb credential)
        {
            DBError dbErr = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_CE);
            if (dbErr.ErrorOccured) return dbErr;

            bool bExist = false;
            dbErr = DatabaseExists(credential, out bExist);
            if (bExist)
            {
                try
                {
                    SqlCeEngine eng = new SqlCeEngine(credential.ConnectionString);
                    using (eng)
                    {
                        if (!eng.Verify()) dbErr = DBError.Create("Database File is corrupt");
                    }
                }
                catch (SqlCeException ex)
                {
                    dbErr = DBMS.CreateErrorDBRetVal(DBSystem.SQL_CE, ex);
                }
            }

            return dbErr;
        }
        public static DBError DatabaseRepair(IConnectDb credential)
        {
            DBError dbErr = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_CE);
            if (dbErr.ErrorOccured) return dbErr;

            bool bExist = false;
            dbErr = DatabaseExists(credential, out bExist);
            if (bExist)
            {
                try
                {
                    SqlCeEngine eng = new SqlCeEngine(credential.ConnectionString);
                    using (eng)
                    {
                        // RepairOption.RecoverAllPossibleRows asks the engine to recover as many
                        // rows as it can from the damaged file.
                        eng.Repair(null, RepairOption.RecoverAllPossibleRows);
                    }
                }
                catch (SqlCeException ex)
                {
                    dbErr = DBMS.CreateErrorDBRetVal(DBSystem.SQL_CE, ex);
                }
            }

            return dbErr;
        }
    }

}
