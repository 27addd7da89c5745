/*
 * The connection object that DB and the Systems classes take. It names the engine, carries the
 * provider's connection string, and for SQL Server the timeouts and the server, instance and
 * database parts, each of which can hand back a changed copy of the connection object.
 */
namespace Valnotia
{
    public interface IConnectDb
    {
        bool IsValid { get; }
        DBSystem DBType { get; }
        string ConnectionString { get; }
        string DataSource { get; }
        string User { get; }
        /// <summary>
        /// Timeouts is only read when this is true.
        /// </summary>
        bool SupportsTimeouts { get; }
        IConnectDbTimeouts Timeouts { get; }
        /// <summary>
        /// Only asked of SQL Server connection objects.
        /// </summary>
        IConnectDbDBMS DBMS { get; }
    }

    public interface IConnectDbTimeouts
    {
        uint CommandTimeout { get; }
        IConnectDb WithConnectionTimeout(uint nConnectionTimeout);
        IConnectDb WithCommandTimeout(uint nCommandTimeout);
    }

    public interface IConnectDbDBMS
    {
        string Server { get; }
        string Instance { get; }
        string Database { get; }
        bool IsDatabaseSetAndNonSystem { get; }
        IConnectDb WithoutDatabase();
        IConnectDb WithDatabase(string Database);
    }
}
