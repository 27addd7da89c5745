using Valnotia.Internal;
using System;

using System.Data.SqlServerCe;

using Valnotia.Systems.MySql;
using Valnotia.Systems.MySql.Internal;


using Valnotia.Systems.Postgres;
using Valnotia.Systems.Postgres.Internal;



using Valnotia.Systems.Advantage;
using Valnotia.Systems.Advantage.Internal;

using Valnotia.Systems.SQLServer;

namespace Valnotia
{
    /// <summary>
    /// Installs or updates the database identified by a resource name by running the versioned
    /// command blocks found in its bundled table, view and procedure scripts.
    /// </summary>
    public class DBInstallOrUpdate
    {
        /// <summary>
        /// The Current Database Version's Major Number. Software maintenance & updates are the responsibility and managed by the currently installed version of the application
        /// </summary>
        public uint CurMajorVersion { get; private set; }
        /// <summary>
        /// The Current Database Version's Minor Number. Software maintenance & updates are the responsibility and managed by the currently installed version of the application
        /// </summary>
        public uint CurMinorVersion { get; private set; }

        /// <summary>
        /// The Current Database Version's Revision Number. Software maintenance & updates are the responsibility and managed by the currently installed version of the application
        /// </summary>
        public uint CurRevisionNumber { get; private set; }

        private IConnectDb _DBCredential { get; set; }
        private string _uniqueName { get; set; }
        private DBResource _DBResouce { get; set; }
        private string _VersioningTableName { get; set; }

        private string[] _TableScripts = null;
        private string[] _ViewScripts = null;
        private string[] _SprocScripts = null;


        /// <summary>
        /// Looks up an already registered resource by name; the credential must be valid and the
        /// name non-empty or construction throws.
        /// </summary>
        public DBInstallOrUpdate(IConnectDb DBCredential, string uniqueName, uint CurMajorVersion, uint CurMinorVersion, uint CurRevisionNumber, string VersioningTableName = "Versioning")
        {
            if (!DBCredential.IsValid ||
                string.IsNullOrEmpty(uniqueName))
                throw new ArgumentException("DBCredential or uniqueName is Invalid");
            DBResources.GetDBResource(uniqueName);
            ConstructorSetsPrivateMembers(DBCredential, uniqueName, CurMajorVersion, CurMinorVersion, CurRevisionNumber, VersioningTableName);
        }

        /// <summary>
        /// Registers the given resource under the name, in place of one already registered there,
        /// before the script lists are read from it.
        /// </summary>
        public DBInstallOrUpdate(IConnectDb DBCredential, DBResource dbResource, string uniqueName, uint CurMajorVersion, uint CurMinorVersion, uint CurRevisionNumber, string VersioningTableName = "Versioning")
        {
            if (!DBCredential.IsValid ||
                string.IsNullOrEmpty(uniqueName))
                throw new ArgumentException("DBCredential or uniqueName is Invalid");
            DBResources.DeleteDBResource(uniqueName);
            DBResources.AddDBResource(uniqueName, dbResource);
            ConstructorSetsPrivateMembers(DBCredential, uniqueName, CurMajorVersion, CurMinorVersion, CurRevisionNumber, VersioningTableName);
        }

        /// <summary>
        /// The script lists are read once here, so a resource changed after construction is not
        /// seen by this instance.
        /// </summary>
        private void ConstructorSetsPrivateMembers(IConnectDb DBCredential, string uniqueName, uint CurMajorVersion, uint CurMinorVersion, uint CurRevisionNumber, string VersioningTableName)
        {
            _DBCredential = DBCredential;
            _uniqueName = uniqueName;
            this.CurMajorVersion = CurMajorVersion;
            this.CurMinorVersion = CurMinorVersion;
            this.CurRevisionNumber = CurRevisionNumber;
            _VersioningTableName = VersioningTableName;
            _TableScripts = DBResources.GetTableDBResourceScripts(_uniqueName);
            _ViewScripts = DBResources.GetViewsDBResourceScripts(_uniqueName);
            _SprocScripts = DBResources.GetSprocsDBResourceScripts(_uniqueName);
        }

        /// <summary>
        /// Determines whether and how the database should be installed or updated
        /// </summary>
        /// <param name="type">Which parts of the database should be installed or updated</param>
        public DBError InstallOrUpdate(InstallOrUpdateType type)
        {
            DBError e;
            // HasVersioningTable currently always returns true, so this always takes the update
            // path.
            if (!HasVersioningTable)
                e = InstallDatabase(type);
            else
                e = UpdateDatabase(type);
            return e;
        }

        private bool HasVersioningTable
        {
            get
            {
                return true;
            }
        }


        /// <summary>
        /// Runs tables, then views, then procedures, stopping at the first block that reports an
        /// error.
        /// </summary>
        private DBError InstallDatabase(InstallOrUpdateType type)
        {
            DBError sdError = new DBError();
            if ((type == InstallOrUpdateType.TABLES || type == InstallOrUpdateType.ALL_IF_EXISTS) &&
                _TableScripts != null)
                sdError = ExecuteSpecificMySQLCommandsTypesInSQLScripts(null, _TableScripts);

            if (sdError.ErrorOccured)
                return sdError;
            else
            {
                if ((type == InstallOrUpdateType.VIEWS || type == InstallOrUpdateType.ALL_IF_EXISTS) &&
                    _ViewScripts != null)
                    sdError = ExecuteSpecificMySQLCommandsTypesInSQLScripts(null, _ViewScripts);
                if (sdError.ErrorOccured)
                    return sdError;
                else
                {
                    // Procedure scripts run for SPROCS or ALL_IF_EXISTS; TABLES alone runs only the
                    // table scripts.
                    if ((type == InstallOrUpdateType.SPROCS || type == InstallOrUpdateType.ALL_IF_EXISTS) &&
                        _SprocScripts != null)
                        sdError = ExecuteSpecificMySQLCommandsTypesInSQLScripts(null, _SprocScripts);
                    if (sdError.ErrorOccured)
                        return sdError;
                    else
                        return new DBError();
                }
            }
        }

        private DBError UpdateDatabase(InstallOrUpdateType type)
        {
            DBError sdError = new DBError();
            if ((type == InstallOrUpdateType.TABLES || type == InstallOrUpdateType.ALL_IF_EXISTS) &&
                _TableScripts != null)
                sdError = ExecuteSpecificMySQLCommandsTypesInSQLScripts(null, _TableScripts);

            if (sdError.ErrorOccured)
                return sdError;
            else
            {
                if ((type == InstallOrUpdateType.VIEWS || type == InstallOrUpdateType.ALL_IF_EXISTS) &&
                    _ViewScripts != null)
                    sdError = ExecuteSpecificMySQLCommandsTypesInSQLScripts(null, _ViewScripts);
                if (sdError.ErrorOccured)
                    return sdError;
                else
                {
                    // Procedure scripts run for SPROCS or ALL_IF_EXISTS, as in the install path.
                    if ((type == InstallOrUpdateType.SPROCS || type == InstallOrUpdateType.ALL_IF_EXISTS) &&
                        _SprocScripts != null)
                        sdError = ExecuteSpecificMySQLCommandsTypesInSQLScripts(null, _SprocScripts);
                    if (sdError.ErrorOccured)
                        return sdError;
                    else
                        return new DBError();
                }
            }
        }

        /// <summary>
        /// The types filter is not consulted; every script that parses to at least one command has
        /// its first command's block run.
        /// </summary>
        private DBError ExecuteSpecificMySQLCommandsTypesInSQLScripts(MySQLCommandType[] types, string[] VALNOTRA_ScriptFiles)
        {
            foreach (string VALNOTRA_Script in VALNOTRA_ScriptFiles)
            {
                MySQLCommand[] commands = null;
                MySQLIdentifier[] identifiers = null;
                // Scripts with no commands or no identifiers are skipped rather than treated as
                // errors.
                if (!this.GetCommandsAndIdentifiersFromSqlScript(VALNOTRA_Script, out commands, out identifiers))
                    continue;

                // Execute an block commands found in a particular resource VALNOTRA_File;
                // Note a block of commands can have more than 1 commands inside it
                DBError e = commands[0].ExecuteScriptBlock(this._DBCredential);
                if (e.ErrorOccured)
                    return e;
            }
            // Every block ran without an error.
            return new DBError();
        }



        private bool GetCommandsAndIdentifiersFromSqlScript(string VALNOTRA_Script, out MySQLCommand[] commands, out MySQLIdentifier[] identifiers)
        {
            string[] resource = DBResources.Read_FRLCS_Script(this._uniqueName, VALNOTRA_Script);
            SQLParser.ParseSQLScriptForMySQLCommandsAndIdentifiers(resource, out commands, out identifiers);
            // Both arrays must be non-null and non-empty for the script to count as usable.
            return commands != null && identifiers != null && commands.Length > 0 && identifiers.Length > 0;
        }
    }
}
