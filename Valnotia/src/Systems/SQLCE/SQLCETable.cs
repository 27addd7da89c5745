/*
 * Lists, checks and renames tables of a SQL CE database. Each public method first validates the
 * credential for SQL_CE and then any table names given, and returns the first error found. It then
 * builds a query text, runs it through a DB created from the credential, and returns the resulting
 * DBRetVal as the DBError. Names placed into the SQL text go through EscapeSqlLiteral.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using Valnotia.Systems.SQLServer;

namespace Valnotia.Systems.SQLCE
{
    public class SQLCETable
    {
        #region METHODS

        /// <summary>
        /// Tables stays null on any error and also when the query returns no rows, because an empty
        /// table makes IsValid false; otherwise it holds the names in TABLE_NAME order.
        /// </summary>
        public static DBError Tables(IConnectDb credential, out string[] Tables)
        {
            Tables = null;

            DBError error = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_CE);
            if (error.ErrorOccured == true)
                return error;

            string queryTables = @"Select [TABLE_NAME] From INFORMATION_SCHEMA.TABLES Order By [TABLE_NAME]";

            DB db = DB.Create(credential);
            DBRetVal dbRet = db.FillDataTable(queryTables);
            if (dbRet.IsValid == true)
            {
                List<string> tables = new List<string>();
                foreach (DataRow row in dbRet.GetDataTableRetVal().Rows)
                    tables.Add(row["TABLE_NAME"].ToString());

                Tables = tables.ToArray();
            }
            return dbRet;
        }

        public static DBError TableExists(IConnectDb credential, string TableName, out bool bExists)
        {
            bExists = false;

            DBError error = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_CE);
            if (error.ErrorOccured == true)
                return error;

            // Validate
            error = Validation.IsValidTableName(TableName);
            if (error.ErrorOccured == true)
                return error;

            string queryTableExists = string.Format(@"Select [TABLE_NAME] From INFORMATION_SCHEMA.TABLES Where [TABLE_NAME] = '{0}' Order By [TABLE_NAME]", EscapeSqlLiteral(TableName));

            DB db = DB.Create(credential);
            DBRetVal dbRet = db.ExecuteScalar(queryTableExists);
            // IsValid is true only when the scalar query returned a non-empty value without error,
            // so a missing table and a failed query both give false.
            bExists = dbRet.IsValid;

            return dbRet;
        }

        public static DBError TableRename(IConnectDb credential, string TableName, string TableNameNew)
        {
            DBError error = ValidationConsts.IsCredentialValid(credential, DBSystem.SQL_CE);
            if (error.ErrorOccured == true)
                return error;

            // Validate
            error = Validation.IsValidTableName(TableName);
            if (error.ErrorOccured == true)
                return error;
            
            error = Validation.IsValidTableName(TableNameNew);
            if (error.ErrorOccured == true)
                return error;

            string queryTableRename = string.Format(@"sp_rename @objname = '{0}', @newname = '{1}', @objtype = 'OBJECT'", EscapeSqlLiteral(TableName), EscapeSqlLiteral(TableNameNew));
            ///SP REQUIRED PARAMETERS
            //[ @objname= ] 'objname' -- object to rename.
            //[ @newname= ] 'newname' -- new name for object

            DB db = DB.Create(credential);
            // The row-count result is returned as is; callers read IsValid or GetNonQueryRetVal
            // from it.
            DBRetVal dbRet = db.ExecuteNonQuery(queryTableRename);

            return dbRet;
        }

        private static string EscapeSqlLiteral(string value)
        {
            // Doubles each single quote so the value fits inside a quoted SQL literal, so O'Brien
            // becomes O''Brien; null is returned unchanged.
            return (value == null) ? value : value.Replace("'", "''");
        }

        #endregion
    }
}
