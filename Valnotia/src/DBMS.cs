/*
 * Picks the provider classes for a DBSystem: SQL Server through System.Data.SqlClient, SQL Server
 * Compact through System.Data.SqlServerCe and Advantage through Advantage.Data.Provider. MySQL,
 * Postgres and CTree have no connection object, so asking for their connection throws, which DB
 * turns into an error DBRetVal.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Linq;

using Advantage.Data.Provider;

namespace Valnotia
{
    internal static class DBMS
    {
        internal static DbConnection CreateDbConnection(DBSystem dbType, string ConnectionString)
        {
            switch (dbType)
            {
                case DBSystem.SQL_SERVER:
                    return new SqlConnection(ConnectionString);
                case DBSystem.SQL_CE:
                    return new SqlCeConnection(ConnectionString);
                case DBSystem.ADVANTAGE:
                    return new AdsConnection(ConnectionString);
                default:
                    throw new NotSupportedException(string.Format("No connection is available for {0}", dbType));
            }
        }

        internal static DbDataAdapter CreateDbDataAdapter(DBSystem dbType, DbCommand command)
        {
            switch (dbType)
            {
                case DBSystem.SQL_SERVER:
                    return new SqlDataAdapter((SqlCommand)command);
                case DBSystem.SQL_CE:
                    return new SqlCeDataAdapter((SqlCeCommand)command);
                case DBSystem.ADVANTAGE:
                    return new AdsDataAdapter((AdsCommand)command);
                default:
                    throw new NotSupportedException(string.Format("No data adapter is available for {0}", dbType));
            }
        }

        internal static DbParameter[] CreateDbParameter(DBSystem dbType, DBMSIndParameter[] parameters)
        {
            return parameters.Select(p => CreateDbParameter(dbType, p.Name, p.Value ?? DBNull.Value)).ToArray();
        }

        private static DbParameter CreateDbParameter(DBSystem dbType, string Name, object Value)
        {
            switch (dbType)
            {
                case DBSystem.SQL_SERVER:
                    return new SqlParameter(Name, Value);
                case DBSystem.SQL_CE:
                    return new SqlCeParameter(Name, Value);
                case DBSystem.ADVANTAGE:
                    return new AdsParameter(Name, Value);
                default:
                    throw new NotSupportedException(string.Format("No parameter is available for {0}", dbType));
            }
        }

        /// <summary>
        /// A SqlException keeps its Number and Errors, so DBError.GetAllErrorNumbers can read them;
        /// any other exception gets the database layer's error number.
        /// </summary>
        internal static DBRetVal CreateErrorDBRetVal(DBSystem dbType, Exception Ex)
        {
            SqlException sqlEx = Ex as SqlException;
            if (sqlEx != null)
                return new DBRetVal(sqlEx.Number, sqlEx.Message, sqlEx.Errors);

            return new DBRetVal(DBError.Create(Ex.Message).nError, Ex.Message, null);
        }
    }
}
