/*
 * The connection object for an Advantage dictionary (.add file) or data folder, reached through
 * the Advantage .NET provider. Advantage commands take no timeout from this layer.
 */
using System.Data.Common;

namespace Valnotia.Systems.Advantage
{
    public class AdvantageCredential : IConnectDb
    {
        /// <summary>
        /// How the provider reaches the data; written into the connection string upper-cased.
        /// </summary>
        public enum ServerType
        {
            Remote
        }

        public AdvantageCredential(string DataSource, string User, string Password, ServerType serverType)
        {
            this.DataSource = DataSource;
            this.User = User;

            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.Add("Data Source", DataSource);
            builder.Add("User ID", User);
            builder.Add("Password", Password);
            builder.Add("ServerType", serverType.ToString().ToUpper());
            ConnectionString = builder.ConnectionString;
        }

        public bool IsValid { get { return !string.IsNullOrEmpty(DataSource); } }
        public DBSystem DBType { get { return DBSystem.ADVANTAGE; } }
        public string ConnectionString { get; private set; }
        public string DataSource { get; private set; }
        public string User { get; private set; }
        public bool SupportsTimeouts { get { return false; } }
        public IConnectDbTimeouts Timeouts { get { return null; } }
        public IConnectDbDBMS DBMS { get { return null; } }
    }
}
