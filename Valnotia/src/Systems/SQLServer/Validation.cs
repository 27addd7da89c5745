/*
 * Checks database, table and data-source names before they are used. The name checks return a
 * DBError built with a message for the first rule that fails, and a default DBError when all rules
 * pass. The data-source checks return a bool: they split server\instance text on the backslash and
 * hand each part to ValidationConsts.Generic.
 */
using System;
using System.Data.SqlClient; //Specific sql server uses microsoft.data.common - devart uses devart.data.common.
using System.Data.SqlServerCe; //Specific sql server uses microsoft.data.common - devart uses devart.data.common.
using System.Data.Common; 

namespace Valnotia.Systems.SQLServer
{
    class Validation
    {
        /// <summary>
        /// Rules run in order, so only the first failure is reported. A name must be 1 to 52
        /// characters, all drawn from the given set.
        /// </summary>
        internal static DBError IsValidDatabaseName(string strDatabaseName) //Currently Dynamic as is.
        {
            if (string.IsNullOrEmpty(strDatabaseName))
                return DBError.Create("DatabaseName is null");
            else if (strDatabaseName.Length < 1 || strDatabaseName.Length > 52)
                return DBError.Create("DatabaseName length is invalid");
            else if (ValidationConsts.ContainsOnlyLegalChars(strDatabaseName, "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789 -_!@#$%^&*()_{}\\|:\":/?.,<>~`*-+[]'") == false)
                return DBError.Create("DatabaseName contains illegal characters");

            return new DBError();
        }

        /// <summary>
        /// Same order of checks as IsValidDatabaseName, with its own set of legal characters.
        /// </summary>
        public static DBError IsValidTableName(string strTableName) //Currently Dynamic as is.
        {
            if (string.IsNullOrEmpty(strTableName))
                return DBError.Create("TableName is null");
            else if (strTableName.Length < 1 || strTableName.Length > 52)
                return DBError.Create("TableName length is invalid");
            else if (ValidationConsts.ContainsOnlyLegalChars(strTableName, "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789 -_") == false)
                return DBError.Create("TableName contains illegal characters");

            return new DBError();
        }

        /// <summary>
        /// Text with a backslash must split into exactly two parts, server and instance; a\b\c
        /// gives three parts and is rejected. Text without a backslash is checked as a server name
        /// alone, and null or empty text gives false.
        /// </summary>
        internal static bool IsValidDataSource(string strDataSource)
        {
            if ((!string.IsNullOrEmpty(strDataSource)) && (strDataSource.IndexOf('\\') >= 0))
            {
                string[] strarry = strDataSource.Split(new char[] { '\\' }, StringSplitOptions.None);
                if (strarry.Length == 2)
                    return ((ValidationConsts.Generic.IsValidServerName(strarry[0])) && (ValidationConsts.Generic.IsValidInstanceName(strarry[1]))) ? true : false;
            }
            else if ((!string.IsNullOrEmpty(strDataSource)) && (strDataSource.IndexOf('\\') < 0))
            {
                return (ValidationConsts.Generic.IsValidServerName(strDataSource)) ? true : false;
            }

            return false;
        }

        /// <summary>
        /// Unlike IsValidDataSource, this rejects a plain server name that has no backslash.
        /// </summary>
        internal static bool IsValidServerNameAndInstanceName(string strServerNameNInstance)
        {
            if ((!string.IsNullOrEmpty(strServerNameNInstance)) && (strServerNameNInstance.IndexOf('\\') >= 0))
            {
                string[] strarry = strServerNameNInstance.Split(new char[] { '\\' }, StringSplitOptions.None);
                if (strarry.Length == 2)
                    return ((ValidationConsts.Generic.IsValidServerName(strarry[0])) && (ValidationConsts.Generic.IsValidInstanceName(strarry[1]))) ? true : false;
            }
            return false;
        }
    }
}
