/*
 * Checks a SQL CE connection by validating the credential for SQL_CE and then asking SQLCEDatabase
 * whether the database exists.
 */
using System.Data.SqlServerCe;
using System.Data.Common;
using System.Security.AccessControl;

namespace Valnotia.Systems.SQLCE
{
    public class SQLCEGeneral
    {
        #region METHODS

        public static DBError SQLCECheckConnection(IConnectDb credential, out bool CanConnect)
        {
            CanConnect = false;

            DBError error = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_CE);
            if (error.ErrorOccured == true)
                return error;

            bool Exists = false;
            error = SQLCEDatabase.DatabaseExists(credential, out Exists);
            // CanConnect is simply the existence result; a credential error returns early with
            // CanConnect false.
            CanConnect = Exists;
            return error;
        }

        #endregion
    }
}
