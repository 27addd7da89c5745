/*
 * Stand-in for the Advantage Database Server and its .NET provider (Advantage.Data.Provider),
 * which no registry serves and which does not run here. It checks no user, password or server
 * type. The dictionary named by Data Source is a SQLite file (through Mono.Data.Sqlite); a UNC
 * path \\host\share\rest is served from the folder that the environment variable ADS_SHARE_ROOT
 * names (the current folder when unset) as host/share/rest below it. Advantage SQL's
 * "SELECT TOP n ..." becomes SQLite's "SELECT ... LIMIT n"; other text passes unchanged.
 */
using System;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;

using Stubs.SqliteBacked;

namespace Advantage.Data.Provider
{
    public class AdsConnection : SqliteBackedConnection
    {
        private static readonly Regex SelectTop = new Regex(@"^\s*SELECT\s+TOP\s+(\d+)\s+(.*?)\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        public AdsConnection(string connectionString)
            : base(connectionString)
        {
        }

        protected override string DatabaseFile(string connectionString)
        {
            string dataSource = DataSourceOf(connectionString);
            if (!dataSource.StartsWith(@"\\"))
                return dataSource;

            string root = Environment.GetEnvironmentVariable("ADS_SHARE_ROOT");
            if (string.IsNullOrEmpty(root))
                root = Directory.GetCurrentDirectory();
            return Path.Combine(Path.GetFullPath(root), dataSource.Substring(2).Replace('\\', '/'));
        }

        protected override DbCommand CreateDbCommand()
        {
            return new AdsCommand { Connection = this };
        }

        protected internal override Exception Fail(string message)
        {
            return new AdsException(message);
        }

        protected internal override string Rewrite(string sql)
        {
            Match top = SelectTop.Match(sql);
            return top.Success ? string.Format("SELECT {0} LIMIT {1}", top.Groups[2].Value, top.Groups[1].Value) : sql;
        }
    }

    public class AdsCommand : SqliteBackedCommand
    {
    }

    public class AdsDataAdapter : SqliteBackedDataAdapter
    {
        public AdsDataAdapter(AdsCommand selectCommand)
            : base(selectCommand)
        {
        }
    }

    public class AdsParameter : SqliteBackedParameter
    {
        public AdsParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }
    }

    public class AdsException : DbException
    {
        public AdsException(string message)
            : base(message)
        {
        }
    }
}
