/*
 * The connection object for a SQL Server Compact database, which is the single file at Path. SQL
 * CE commands take no timeout, and the file has no server, instance or user.
 */
namespace Valnotia.Systems.SQLCE
{
    public class SQLCECredential : IConnectDb
    {
        public SQLCECredential(string Path)
        {
            DataSource = Path;
        }

        public bool IsValid { get { return !string.IsNullOrEmpty(DataSource); } }
        public DBSystem DBType { get { return DBSystem.SQL_CE; } }
        public string ConnectionString { get { return "Data Source=" + DataSource; } }
        public string DataSource { get; private set; }
        public string User { get { return string.Empty; } }
        public bool SupportsTimeouts { get { return false; } }
        public IConnectDbTimeouts Timeouts { get { return null; } }
        public IConnectDbDBMS DBMS { get { return null; } }
    }
}
