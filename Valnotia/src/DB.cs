/*
 * Runs SQL against whichever engine the connection object names. Each DB call builds a fresh
 * connection through the DBMS factory from the IConnectDb kept at construction, opens it and
 * creates a command. It applies the command timeout when the connection supports one, runs the
 * command and closes everything through using blocks, so no connection lives between calls.
 * Results go into a DBRetVal, and any exception from opening to executing is turned into an error
 * DBRetVal by DBMS.CreateErrorDBRetVal rather than thrown. StartTransaction chains caller-supplied
 * steps on one connection and transaction, which stop at the first error and are rolled back.
 */
using System;
using System.Data;
using System.Data.Common;

using Valnotia.Systems.SQLServer;
using Valnotia.Systems.Postgres;
using Valnotia.Systems.MySql;
using Valnotia.Systems.Advantage;
using Valnotia.Systems.CTree;

namespace Valnotia
{
    public class DB
    {
        #region Instance Messages
        /// <summary>
        /// Calls the public constructor, so it throws on the same inputs.
        /// </summary>
        public static DB Create(IConnectDb ConnectionStrObj)
        {
            return new DB(ConnectionStrObj);
        }
        #endregion Instance Messages

        /// <summary>
        /// Set once in the public constructor; every call reads its DBType, ConnectionString and
        /// timeout settings from here.
        /// </summary>
        private IConnectDb _ConnectionStrObj = null;
        private DbConnection _DbConnection = null;
        private DbTransaction _DbTransaction = null;

        /// <summary>
        /// Constructor with connection parameter.
        /// </summary>
        /// <param name="ConnectionStrObj">valid DBMS connection object.</param>
        public DB(IConnectDb ConnectionStrObj)
        {
            // A null or invalid connection object is rejected here, so every later call can read
            // it directly.
            if ((ConnectionStrObj == null) || (ConnectionStrObj.IsValid == false))
                throw new Exception("Invalid Connection Object Passed in.");

            _ConnectionStrObj = ConnectionStrObj;
        }

        private DB(DbConnection dbConnection)
        {
            if (dbConnection == null)
                throw new Exception("Invalid Connection Passed in.");
            _DbConnection = dbConnection;
        }


        /// <summary>
        /// Executes the given command against the current connection.
        /// </summary>
        /// <remarks>SQL Command up to 4GB can be handled by this function into sql server database.</remarks>
        /// <param name="SqlCommandText">SQL command as string.</param>
        /// <returns>DBRetVal, use the function ErrorOccured to determine if the command was successful.</returns>
        public DBRetVal ExecuteNonQuery(string SqlCommandText)
        {
            // The fresh DBRetVal is kept only when the command runs; on any failure it is replaced
            // by the error result.
            DBRetVal _DBRet = new DBRetVal();
            try
            {
                // CreateDbConnection picks the provider connection class for DBType. Disposing at
                // the end of the using block closes the connection even when the command throws.
                // A step of StartTransaction instead runs on the shared open connection and its
                // transaction, which it leaves open for the next step.
                using (DbConnection _DbConnection = (this._DbConnection == null) ? DBMS.CreateDbConnection(_ConnectionStrObj.DBType, _ConnectionStrObj.ConnectionString) : null)
                {
                    if (_DbConnection != null) _DbConnection.Open();

                    using (DbCommand _DbCmd = (_DbConnection ?? this._DbConnection).CreateCommand())
                    {
                        _DbCmd.Transaction = _DbTransaction;
                        _DbCmd.CommandText = SqlCommandText;

                        if (_ConnectionStrObj.SupportsTimeouts)
                            _DbCmd.CommandTimeout = (int)_ConnectionStrObj.Timeouts.CommandTimeout;

                        int iAffectedRecords = _DbCmd.ExecuteNonQuery();
                        _DBRet.SetNonQueryRetVal(iAffectedRecords);
                    }
                }
            }
            catch (Exception Ex)
            {
                // The error result is built by DBType, so each engine's exception comes back in
                // the same DBRetVal shape.
                _DBRet = DBMS.CreateErrorDBRetVal(_ConnectionStrObj.DBType, Ex);
            }

            return _DBRet;
        }

        /// <summary>
        /// Executes the given command against the current connection.
        /// </summary>
        /// <remarks>SQL Command up to 4GB can be handled by this function into sql server database.</remarks>
        /// <param name="SqlCommandText">SQL command as string.</param>
        /// <returns>DBRetVal, use the function ErrorOccured to determine if the command was successful.</returns>
        public DBRetVal ExecuteNonQuery(string SqlCommandText, DBMSIndParameter[] parameters)
        {
            // Same steps as the overload above, but the engine-neutral parameters are added before
            // the command runs.
            DBRetVal _DBRet = new DBRetVal();

            try
            {
                using (DbConnection _DbConnection = (this._DbConnection == null) ? DBMS.CreateDbConnection(_ConnectionStrObj.DBType, _ConnectionStrObj.ConnectionString) : null)
                {
                    if (_DbConnection != null) _DbConnection.Open();

                    using (DbCommand _DbCmd = (_DbConnection ?? this._DbConnection).CreateCommand())
                    {
                        _DbCmd.Transaction = _DbTransaction;
                        _DbCmd.CommandText = SqlCommandText;

                        if (_ConnectionStrObj.SupportsTimeouts)
                            _DbCmd.CommandTimeout = (int)_ConnectionStrObj.Timeouts.CommandTimeout;

                        // CreateDbParameter turns the DBMSIndParameter array into parameters of
                        // the provider type for this DBType.
                        foreach (DbParameter myDbParameter in DBMS.CreateDbParameter(_ConnectionStrObj.DBType, parameters))
                            _DbCmd.Parameters.Add(myDbParameter);

                        int iAffectedRecords = _DbCmd.ExecuteNonQuery();
                        _DBRet.SetNonQueryRetVal(iAffectedRecords);
                    }
                }
            }
            catch (Exception Ex)
            {
                _DBRet = DBMS.CreateErrorDBRetVal(_ConnectionStrObj.DBType, Ex);
            }

            return _DBRet;
        }

        /// <summary>
        /// Returns the First column of the resulting set as an Object you must cast yourself.
        /// </summary>
        /// <param name="SqlText">SQL NObject as string.</param>
        /// <returns>DBRetVal, use the function ErrorOccured to determine if the command was successful.</returns>
        public DBRetVal ExecuteScalar(string SqlText)
        {
            // ExecuteScalar yields the first column of the first row, or null when there are no
            // rows; SetScalarRetVal stores that object without casting it.
            DBRetVal _DBRet = new DBRetVal();
            try
            {
                using (DbConnection _DbConnection = (this._DbConnection == null) ? DBMS.CreateDbConnection(_ConnectionStrObj.DBType, _ConnectionStrObj.ConnectionString) : null)
                {
                    if (_DbConnection != null) _DbConnection.Open();

                    using (DbCommand _DbCmd = (_DbConnection ?? this._DbConnection).CreateCommand())
                    {
                        _DbCmd.Transaction = _DbTransaction;
                        _DbCmd.CommandText = SqlText;

                        if (_ConnectionStrObj.SupportsTimeouts)
                            _DbCmd.CommandTimeout = (int)_ConnectionStrObj.Timeouts.CommandTimeout;

                        Object Ret = _DbCmd.ExecuteScalar();
                        _DBRet.SetScalarRetVal(Ret);
                    }
                }
            }
            catch (Exception Ex)
            {
                _DBRet = DBMS.CreateErrorDBRetVal(_ConnectionStrObj.DBType, Ex);
            }

            return _DBRet;
        }

        /// <summary>
        /// Returns the First column of the resulting set as an Object you must cast yourself.
        /// </summary>
        /// <param name="SqlText">SQL NObject as string.</param>
        /// <returns>DBRetVal, use the function ErrorOccured to determine if the command was successful.</returns>
        public DBRetVal ExecuteScalar(string SqlText, DBMSIndParameter[] parameters)
        {
            // As above, with the parameters added before the scalar is read.
            DBRetVal _DBRet = new DBRetVal();
            try
            {
                using (DbConnection _DbConnection = (this._DbConnection == null) ? DBMS.CreateDbConnection(_ConnectionStrObj.DBType, _ConnectionStrObj.ConnectionString) : null)
                {
                    if (_DbConnection != null) _DbConnection.Open();

                    using (DbCommand _DbCmd = (_DbConnection ?? this._DbConnection).CreateCommand())
                    {
                        _DbCmd.Transaction = _DbTransaction;
                        _DbCmd.CommandText = SqlText;
                        if (_ConnectionStrObj.SupportsTimeouts)
                            _DbCmd.CommandTimeout = (int)_ConnectionStrObj.Timeouts.CommandTimeout;

                        foreach (DbParameter myDbParameter in DBMS.CreateDbParameter(_ConnectionStrObj.DBType, parameters))
                            _DbCmd.Parameters.Add(myDbParameter);

                        Object Ret = _DbCmd.ExecuteScalar();
                        _DBRet.SetScalarRetVal(Ret);
                    }
                }
            }
            catch (Exception Ex)
            {
                _DBRet = DBMS.CreateErrorDBRetVal(_ConnectionStrObj.DBType, Ex);
            }

            return _DBRet;
        }

        /// <summary>
        /// Executes the command as stated as SQLText, and returns the result in DataTable.
        /// </summary>
        /// <param name="SqlText">The sql statement.</param>
        /// <returns>DBRetVal, use the function ErrorOccured to determine if the command was successful.</returns>
        public DBRetVal FillDataTable(string SqlText)
        {
            // Returns the whole result set as a DataTable, where ExecuteScalar returns a single
            // value.
            DBRetVal _DBRet = new DBRetVal();
            try
            {
                using (DbConnection _DbConnection = (this._DbConnection == null) ? DBMS.CreateDbConnection(_ConnectionStrObj.DBType, _ConnectionStrObj.ConnectionString) : null)
                {
                    if (_DbConnection != null) _DbConnection.Open();

                    using (DbCommand _DbCmd = (_DbConnection ?? this._DbConnection).CreateCommand())
                    {
                        _DbCmd.Transaction = _DbTransaction;
                        _DbCmd.CommandText = SqlText;

                        if (_ConnectionStrObj.SupportsTimeouts)
                            _DbCmd.CommandTimeout = (int)_ConnectionStrObj.Timeouts.CommandTimeout;

                        // The adapter wraps the command already set up, so it uses that command's
                        // text, timeout and connection. Fill leaves an already open connection
                        // open and adds one row per record to the new DataTable.
                        using (DbDataAdapter _DbAdap = DBMS.CreateDbDataAdapter(_ConnectionStrObj.DBType, _DbCmd))
                        {
                            DataTable dt = new DataTable();
                            _DbAdap.Fill(dt);
                            _DBRet.SetDataTableRetVal(dt);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                _DBRet = DBMS.CreateErrorDBRetVal(_ConnectionStrObj.DBType, Ex);
            }

            return _DBRet;
        }

        /// <summary>
        /// Executes the command as stated as SQLText, and returns the result in DataTable.
        /// </summary>
        /// <param name="SqlText">The sql statement.</param>
        /// <returns>DBRetVal, use the function ErrorOccured to determine if the command was successful.</returns>
        public DBRetVal FillDataTable(string SqlText, DBMSIndParameter[] parameters)
        {
            // As above, with the parameters added to the command before the adapter is built
            // around it.
            DBRetVal _DBRet = new DBRetVal();
            try
            {
                using (DbConnection _DbConnection = (this._DbConnection == null) ? DBMS.CreateDbConnection(_ConnectionStrObj.DBType, _ConnectionStrObj.ConnectionString) : null)
                {
                    if (_DbConnection != null) _DbConnection.Open();

                    using (DbCommand _DbCmd = (_DbConnection ?? this._DbConnection).CreateCommand())
                    {
                        _DbCmd.Transaction = _DbTransaction;
                        _DbCmd.CommandText = SqlText;

                        if (_ConnectionStrObj.SupportsTimeouts)
                            _DbCmd.CommandTimeout = (int)_ConnectionStrObj.Timeouts.CommandTimeout;

                        foreach (DbParameter myDbParameter in DBMS.CreateDbParameter(_ConnectionStrObj.DBType, parameters))
                            _DbCmd.Parameters.Add(myDbParameter);

                        using (DbDataAdapter _DbAdap = DBMS.CreateDbDataAdapter(_ConnectionStrObj.DBType, _DbCmd))
                        {
                            DataTable dt = new DataTable();
                            _DbAdap.Fill(dt);
                            _DBRet.SetDataTableRetVal(dt);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                _DBRet = DBMS.CreateErrorDBRetVal(_ConnectionStrObj.DBType, Ex);
            }

            return _DBRet;
        }


        /// <summary>
        /// Run a series of changes to a database...responsible for rollin back the changes it is asked to make.
        /// </summary>
        /// <remarks>if your passing queries to change commit functionally do not pass them below in a TransactionStep.</remarks>
        public DBRetVal StartTransaction(TransactionStep[] transactionSteps)
        {
            // Each step receives the previous step's DBRetVal and a DB built on one open
            // connection; the first step gets a fresh DBRetVal. The loop stops at the first
            // result that reports ErrorOccured and returns it, otherwise it returns the last
            // step's result. An empty array returns the fresh DBRetVal, while a null array or a
            // step that throws yields an error DBRetVal.
            DBRetVal _DBRet = new DBRetVal();
            try
            {
                // Every call a step makes on subDB runs in the one transaction, which is committed
                // only when no step reports an error; disposed uncommitted, it rolls them all back.
                using (DbConnection _DbConnection = DBMS.CreateDbConnection(_ConnectionStrObj.DBType, _ConnectionStrObj.ConnectionString))
                {
                    _DbConnection.Open();
                    using (DbTransaction _DbTransaction = _DbConnection.BeginTransaction())
                    {
                        DB subDB = new DB(_DbConnection) { _ConnectionStrObj = _ConnectionStrObj, _DbTransaction = _DbTransaction };

                        foreach (TransactionStep transactionStep in transactionSteps)
                        {
                            _DBRet = transactionStep(_DBRet, subDB);
                            if (_DBRet.ErrorOccured)
                                break;
                        }

                        if (!_DBRet.ErrorOccured)
                            _DbTransaction.Commit();
                    }
                }
            }
            catch (Exception Ex)
            {
                _DBRet = DBMS.CreateErrorDBRetVal(_ConnectionStrObj.DBType, Ex);
            }

            return _DBRet;
        }
    }
}
