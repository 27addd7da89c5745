/*
 * The connection object for SQL Server: a server, an instance (empty for the default instance), a
 * database (empty for none) and a SQL login. It carries its own connection and command timeouts,
 * and hands back copies of itself with a timeout or the database changed.
 */
using System.Data.SqlClient;

namespace Valnotia.Systems.SQLServer
{
    /// <summary>
    /// Implements all three connection interfaces itself, so Timeouts and DBMS return this same
    /// object. Each With method changes only a shallow MemberwiseClone and leaves the original as
    /// it was.
    /// </summary>
    public class SQLServerCredential : IConnectDb, IConnectDbTimeouts, IConnectDbDBMS
    {
        private string _Password;
        /// <summary>
        /// Connection timeout in seconds, written into ConnectTimeout of every built connection
        /// string. It can only be changed on a copy made by WithConnectionTimeout.
        /// </summary>
        private uint _ConnectionTimeout = 15;

        public SQLServerCredential(string Server, string Instance, string Database, string User, string Password)
        {
            this.Server = Server;
            this.Instance = Instance;
            this.Database = Database;
            this.User = User;
            _Password = Password;
            // The command timeout defaults to 30 seconds. Unlike the connection timeout, it is not
            // written into ConnectionString.
            CommandTimeout = 30;
        }

        #region IConnectDb

        public bool IsValid
        {
            get
            {
                // Every check must pass: the data source built from server and instance, the user
                // name and the password. Database is not checked here.
                return Validation.IsValidDataSource(DataSource) && ValidationConsts.Generic.IsValidUserName(User) && ValidationConsts.Generic.IsValidPassword(_Password);
            }
        }

        public DBSystem DBType { get { return DBSystem.SQL_SERVER; } }

        public string ConnectionString
        {
            get
            {
                // The string is rebuilt on each read, so copies from the With methods carry their
                // own database and timeout.
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
                builder.DataSource = DataSource;
                // An empty or null Database, as WithoutDatabase produces, leaves InitialCatalog
                // unset, so the connection is made at server level.
                if (!string.IsNullOrEmpty(Database))
                    builder.InitialCatalog = Database;
                builder.UserID = User;
                builder.Password = _Password;
                builder.ConnectTimeout = (int)_ConnectionTimeout;
                return builder.ConnectionString;
            }
        }

        /// <summary>
        /// "server", or "server\instance" for a named instance.
        /// </summary>
        public string DataSource
        {
            get { return string.IsNullOrEmpty(Instance) ? Server : Server + "\\" + Instance; }
        }

        public string User { get; private set; }
        public bool SupportsTimeouts { get { return true; } }
        public IConnectDbTimeouts Timeouts { get { return this; } }
        public IConnectDbDBMS DBMS { get { return this; } }

        #endregion

        #region IConnectDbTimeouts

        public uint CommandTimeout { get; private set; }

        public IConnectDb WithConnectionTimeout(uint nConnectionTimeout)
        {
            SQLServerCredential credential = (SQLServerCredential)MemberwiseClone();
            // The clone keeps the password, database and command timeout, and only its connection
            // timeout changes.
            credential._ConnectionTimeout = nConnectionTimeout;
            return credential;
        }

        public IConnectDb WithCommandTimeout(uint nCommandTimeout)
        {
            SQLServerCredential credential = (SQLServerCredential)MemberwiseClone();
            credential.CommandTimeout = nCommandTimeout;
            return credential;
        }

        #endregion

        #region IConnectDbDBMS

        public string Server { get; private set; }
        public string Instance { get; private set; }
        public string Database { get; private set; }

        public bool IsDatabaseSetAndNonSystem
        {
            // True only for a non-empty name that SQLServerUtilities does not treat as a system
            // database.
            get { return !string.IsNullOrEmpty(Database) && !SQLServerUtilities.IsSystemDatabaseName(Database); }
        }

        public IConnectDb WithoutDatabase()
        {
            // Same as WithDatabase with an empty string, which ConnectionString treats as no
            // database.
            return WithDatabase(string.Empty);
        }

        public IConnectDb WithDatabase(string Database)
        {
            SQLServerCredential credential = (SQLServerCredential)MemberwiseClone();
            // The name is stored as given, with no validation.
            credential.Database = Database;
            return credential;
        }

        #endregion
    }
}
