/*
 * Stand-in for SQL Server Compact (System.Data.SqlServerCe), which no registry serves and which
 * does not run here. The database is the SQLite file named by Data Source (through
 * Mono.Data.Sqlite); only the members that Valnotia calls are here. The library's SQL CE statements
 * are rewritten for SQLite: INFORMATION_SCHEMA.TABLES lists the file's tables (column
 * TABLE_NAME), and sp_rename of an OBJECT renames a table.
 */
using System;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;

using Mono.Data.Sqlite;
using Stubs.SqliteBacked;

namespace System.Data.SqlServerCe
{
    public class SqlCeConnection : SqliteBackedConnection
    {
        private static readonly Regex InformationSchemaTables = new Regex(@"\bINFORMATION_SCHEMA\.TABLES\b", RegexOptions.IgnoreCase);
        private static readonly Regex SpRename = new Regex(@"^\s*(EXEC\s+)?sp_rename\s+@objname\s*=\s*'((?:[^']|'')*)'\s*,\s*@newname\s*=\s*'((?:[^']|'')*)'\s*,\s*@objtype\s*=\s*'OBJECT'\s*;?\s*$", RegexOptions.IgnoreCase);

        public SqlCeConnection(string connectionString)
            : base(connectionString)
        {
        }

        protected override DbCommand CreateDbCommand()
        {
            return new SqlCeCommand { Connection = this };
        }

        protected internal override Exception Fail(string message)
        {
            return new SqlCeException(message);
        }

        protected internal override string Rewrite(string sql)
        {
            Match rename = SpRename.Match(sql);
            if (rename.Success)
                return string.Format("ALTER TABLE {0} RENAME TO {1}", QuoteName(rename.Groups[2].Value), QuoteName(rename.Groups[3].Value));

            return InformationSchemaTables.Replace(sql, "(SELECT [name] AS [TABLE_NAME] FROM sqlite_master WHERE [type] = 'table' AND [name] NOT LIKE 'sqlite%')");
        }

        private static string QuoteName(string literal)
        {
            return "\"" + literal.Replace("''", "'").Replace("\"", "\"\"") + "\"";
        }
    }

    public class SqlCeCommand : SqliteBackedCommand
    {
    }

    public class SqlCeDataAdapter : SqliteBackedDataAdapter
    {
        public SqlCeDataAdapter(SqlCeCommand selectCommand)
            : base(selectCommand)
        {
        }
    }

    public class SqlCeParameter : SqliteBackedParameter
    {
        public SqlCeParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }
    }

    public class SqlCeException : DbException
    {
        public SqlCeException(string message)
            : base(message)
        {
        }
    }

    public enum RepairOption
    {
        RecoverAllPossibleRows
    }

    /// <summary>
    /// Makes, compacts, checks and rebuilds the database file itself.
    /// </summary>
    public class SqlCeEngine : IDisposable
    {
        private readonly string _File;

        public SqlCeEngine(string connectionString)
        {
            _File = SqliteBackedConnection.DataSourceOf(connectionString);
        }

        /// <summary>
        /// Makes the file; one that is already there is refused.
        /// </summary>
        public void CreateDatabase()
        {
            if (File.Exists(_File))
                throw new SqlCeException(string.Format("The database file already exists. [ Data Source = {0} ]", _File));
            Run("VACUUM", true);
        }

        public void Shrink()
        {
            Run("VACUUM", false);
        }

        /// <summary>
        /// True when SQLite's integrity check finds the file sound.
        /// </summary>
        public bool Verify()
        {
            return "ok".Equals(Run("PRAGMA integrity_check", false));
        }

        /// <summary>
        /// Rebuilds the file in place; Valnotia passes no destination connection string.
        /// </summary>
        public void Repair(string connectionString, RepairOption options)
        {
            Run("VACUUM", false);
        }

        public void Dispose()
        {
        }

        private object Run(string sql, bool bCreate)
        {
            try
            {
                using (SqliteConnection connection = SqliteBackedConnection.OpenFile(_File, bCreate))
                using (SqliteCommand command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    return command.ExecuteScalar();
                }
            }
            catch (SqliteException ex)
            {
                throw new SqlCeException(ex.Message);
            }
        }
    }
}
