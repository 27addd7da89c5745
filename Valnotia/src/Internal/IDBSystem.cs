using System;
using System.Data;

/// <summary>
/// This is the namespace that holds the interface(s) for all database engines.
/// </summary>
namespace Valnotia.Internal
{
    /// <summary>
    /// This is the interface that all Database Engine classes must define; i.e. they must create instances that are properly formed per a Valnotia DB instance. See DB.cs for documentation on the members.
    /// </summary>
    public interface IDBSystem
    {
        void Initialize(DB db);
        /// <summary>
        /// ForceInstall is an InstallOrUpdateType rather than a flag. It chooses which object kinds
        /// are installed.
        /// </summary>
        void Install(DB db, DatabaseVersion Version, InstallOrUpdateType ForceInstall);
        int GetDatabaseVersion(DB db);
        int UpdateDatabaseVersion(DB db);
        bool CheckDatabaseExists(DB db);
        /// <summary>
        /// When TestTableOnly is true, only tables are considered in the name lookup.
        /// </summary>
        bool CheckObjectExists(DB db, string name, Boolean TestTableOnly);
        /// <summary>
        /// Parameters is typed as object so each engine can accept its own parameter shape.
        /// </summary>
        DBRetVal ExecuteNonQuery(DB db, string sql, object Parameters);
        object ExecuteScalar(DB db, string sql, object Parameters);
        /// <summary>
        /// The rows come back as the DataTable. Status and failure details are reported through the
        /// caller-supplied arrayRetVal.
        /// </summary>
        DataTable ExecuteArrayable(DB db, string sql, DBRetVal arrayRetVal, object Parameters);
        DBRetVal AlterColumn(DB db, string tableName, string columnName, string newDataType, Boolean DefaultToNull);
        DBRetVal AddColumn(DB db, string tableName, string columnName, string dataType, Boolean DefaultToNull);
        DBRetVal AddTable(DB db, string tableName);
        /// <summary>
        /// BeginTransaction, CommitTransaction and RollbackTransaction act on transaction state
        /// held for the given DB.
        /// </summary>
        void BeginTransaction(DB db);
        void CommitTransaction(DB db);
        DBRetVal ExecuteQuery(DB db, string SQL);
        DBRetVal InsertRecord(DB db, Table record);
        DBRetVal DeleteRecords(DB db, Table record);
        DBRetVal UpdateRecord(DB db, Table record, string[] updateFields);
        void RollbackTransaction(DB db);
        DBRetVal SelectIdentity(DB db, QueryType type);
        DBRetVal CreateProcedure(DB db, string SQL);
        DBRetVal ExecuteProcedure(DB db, string SQL, object[] InParams, object[] OutParams);
        void Close(DB db);
    }
}
