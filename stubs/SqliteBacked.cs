/*
 * Stand-in support, not a real provider: the connection, command, parameter and data adapter that
 * the SQL Server Compact and Advantage stand-ins share. Mono.Data.Sqlite's classes are sealed, so
 * these wrap them: the database is the SQLite file named by the connection string's Data Source,
 * each provider rewrites the SQL it is given for SQLite, and every SQLite failure comes out as the
 * provider's own exception with SQLite's message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;

using Mono.Data.Sqlite;

namespace Stubs.SqliteBacked
{
    public abstract class SqliteBackedConnection : DbConnection
    {
        private SqliteConnection _Inner;

        protected SqliteBackedConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString { get; set; }
        public override string Database { get { return string.Empty; } }
        public override string DataSource { get { return DatabaseFile(ConnectionString); } }
        public override string ServerVersion { get { return _Inner.ServerVersion; } }
        public override ConnectionState State { get { return (_Inner == null) ? ConnectionState.Closed : _Inner.State; } }

        internal SqliteConnection Inner { get { return _Inner; } }

        /// <summary>
        /// The file that the provider's Data Source names on this machine.
        /// </summary>
        protected virtual string DatabaseFile(string connectionString)
        {
            return DataSourceOf(connectionString);
        }

        /// <summary>
        /// The provider's exception carrying the given message.
        /// </summary>
        protected internal abstract Exception Fail(string message);

        /// <summary>
        /// Turns the provider's SQL into SQLite's; text it does not know passes unchanged.
        /// </summary>
        protected internal abstract string Rewrite(string sql);

        public static string DataSourceOf(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            return builder.ContainsKey("Data Source") ? (string)builder["Data Source"] : string.Empty;
        }

        /// <summary>
        /// Opens the SQLite file; a missing one fails unless bCreate asks for it to be made.
        /// </summary>
        public static SqliteConnection OpenFile(string file, bool bCreate)
        {
            SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder();
            builder.DataSource = file;
            builder.FailIfMissing = !bCreate;
            SqliteConnection connection = new SqliteConnection(builder.ConnectionString);
            connection.Open();
            return connection;
        }

        public override void Open()
        {
            string file = DataSource;
            if (!File.Exists(file))
                throw Fail(string.Format("The database file cannot be found. Check the path to the database. [ Data Source = {0} ]", file));
            try
            {
                _Inner = OpenFile(file, false);
            }
            catch (SqliteException ex)
            {
                throw Fail(ex.Message);
            }
        }

        public override void Close()
        {
            if (_Inner != null)
                _Inner.Dispose();
            _Inner = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Close();
            base.Dispose(disposing);
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            if (_Inner == null)
                throw new InvalidOperationException("The connection is not open.");
            return new SqliteBackedTransaction(this, _Inner.BeginTransaction());
        }
    }

    /// <summary>
    /// SQLite's own transaction on the open file, which every command of the connection runs in;
    /// disposed uncommitted, it rolls back.
    /// </summary>
    public class SqliteBackedTransaction : DbTransaction
    {
        private readonly DbConnection _Connection;
        private readonly SqliteTransaction _Inner;

        internal SqliteBackedTransaction(DbConnection connection, SqliteTransaction inner)
        {
            _Connection = connection;
            _Inner = inner;
        }

        protected override DbConnection DbConnection { get { return _Connection; } }
        public override IsolationLevel IsolationLevel { get { return _Inner.IsolationLevel; } }

        public override void Commit()
        {
            _Inner.Commit();
        }

        public override void Rollback()
        {
            _Inner.Rollback();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public abstract class SqliteBackedCommand : DbCommand
    {
        private readonly SqliteBackedParameterCollection _Parameters = new SqliteBackedParameterCollection();

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; }
        /// <summary>
        /// CommandType starts as 0 in this stub, not as Text like the public command classes, and
        /// Run never reads it, so setting StoredProcedure changes nothing here.
        /// </summary>
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbTransaction DbTransaction { get; set; }
        protected override DbParameterCollection DbParameterCollection { get { return _Parameters; } }

        public override void Cancel()
        {
        }

        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            return new SqliteBackedParameter();
        }

        public override int ExecuteNonQuery()
        {
            return Run(command => command.ExecuteNonQuery());
        }

        public override object ExecuteScalar()
        {
            return Run(command => command.ExecuteScalar());
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return Run(command => command.ExecuteReader(behavior));
        }

        private T Run<T>(Func<SqliteCommand, T> execute)
        {
            SqliteBackedConnection connection = (SqliteBackedConnection)DbConnection;
            if (connection == null || connection.Inner == null)
                throw new InvalidOperationException("The connection is not open.");
            try
            {
                SqliteCommand command = connection.Inner.CreateCommand();
                // Only CommandText and the parameters reach SQLite. CommandTimeout, CommandType
                // and the Transaction property are never read, so every command runs on the open
                // file as plain SQL with no time limit.
                command.CommandText = connection.Rewrite(CommandText);
                foreach (DbParameter parameter in _Parameters)
                    command.Parameters.Add(new SqliteParameter(parameter.ParameterName, parameter.Value));
                return execute(command);
            }
            catch (SqliteException ex)
            {
                throw connection.Fail(ex.Message);
            }
        }
    }

    public abstract class SqliteBackedDataAdapter : DbDataAdapter
    {
        protected SqliteBackedDataAdapter(DbCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }
    }

    public class SqliteBackedParameter : DbParameter
    {
        public override DbType DbType { get; set; }
        /// <summary>
        /// Direction starts as 0 in this stub, unlike the public parameter classes, where it starts
        /// as Input.
        /// </summary>
        public override ParameterDirection Direction { get; set; }
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; }
        public override object Value { get; set; }

        public override void ResetDbType()
        {
            DbType = DbType.Object;
        }
    }

    public class SqliteBackedParameterCollection : DbParameterCollection
    {
        private readonly List<DbParameter> _Items = new List<DbParameter>();

        public override int Count { get { return _Items.Count; } }
        public override object SyncRoot { get { return ((ICollection)_Items).SyncRoot; } }

        public override int Add(object value)
        {
            _Items.Add((DbParameter)value);
            return _Items.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (object value in values)
                Add(value);
        }

        public override void Clear() { _Items.Clear(); }
        public override bool Contains(object value) { return _Items.Contains((DbParameter)value); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)_Items).CopyTo(array, index); }
        public override IEnumerator GetEnumerator() { return _Items.GetEnumerator(); }
        public override int IndexOf(object value) { return _Items.IndexOf((DbParameter)value); }
        public override int IndexOf(string parameterName) { return _Items.FindIndex(p => p.ParameterName == parameterName); }
        public override void Insert(int index, object value) { _Items.Insert(index, (DbParameter)value); }
        public override void Remove(object value) { _Items.Remove((DbParameter)value); }
        public override void RemoveAt(int index) { _Items.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { _Items.RemoveAt(IndexOf(parameterName)); }
        protected override DbParameter GetParameter(int index) { return _Items[index]; }
        protected override DbParameter GetParameter(string parameterName) { return _Items[IndexOf(parameterName)]; }
        protected override void SetParameter(int index, DbParameter value) { _Items[index] = value; }
        protected override void SetParameter(string parameterName, DbParameter value) { _Items[IndexOf(parameterName)] = value; }
    }
}
