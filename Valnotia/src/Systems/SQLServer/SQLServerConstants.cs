using System.Data.SqlClient;
using System.Data.SqlServerCe;

namespace Valnotia.Systems.SQLServer
{
    /// <summary>
    /// SQLServerVersion enumerated type; this is used with DB initialization to set the version for a SQL Server Express or Enterprise system.
    /// </summary>
    public enum SQLServerVersion
    {
        /// <summary>
        /// The values are SQL Server's version numbers times ten: 8.0 gives 80, 9.0 gives 90, and
        /// 10.0 gives 100.
        /// </summary>
        SQL_SERVER_2000 = 80,
        SQL_SERVER_2005 = 90, 
        SQL_SERVER_2008 = 100
    };
    /// <summary>
    /// These are different roles that a SQL Server user can be given
    /// </summary>
    public enum SQLServerRole
    {
        /// <summary>
        /// Names are spelled exactly as the fixed server role names in T-SQL, so renaming a member
        /// changes the text it maps to.
        /// </summary>
        sysadmin,
        securityadmin,
        serveradmin,
        setupadmin,
        processadmin,
        diskadmin,
        dbcreator,
        bulkadmin
    }
    /// <summary>
    /// These are different roles that a SQL Server user can have with respect to a database
    /// </summary>
    public enum SQLServerUserRole
    {
        /// <summary>
        /// Names match the fixed database role names in T-SQL exactly.
        /// </summary>
        db_accessadmin,
        db_backupoperator,
        db_datareader,
        db_datawriter,
        db_ddladmin,
        db_denydatareader,
        db_denydatawriter,
        db_owner,
        db_securityadmin
    }
    /// <summary>
    /// These are different permissions that a used can be given on a database
    /// </summary>
    public enum SQLServerDatabasePermission
    {
        /// <summary>
        /// Underscores stand where the T-SQL permission name has a space, for example CREATE_TABLE
        /// for CREATE TABLE.
        /// </summary>
        CREATE_DATABASE,
        CONNECT,
        CREATE_TABLE,
        CREATE_DEFAULT,
        CREATE_FUNCTION,
        CREATE_PROCEDURE,
        CREATE_RULE,
        CREATE_VIEW,
        BACKUP_DATABASE,
        BACKUP_LOG
    }
    /// <summary>
    /// These are different permissions that can be given for table on a SQL Server database
    /// </summary>
    public enum SQLServerTablePermission
    {
        SELECT,
        UPDATE,
        INSERT,
        DELETE,
        REFERENCES
    }
    public enum SQLServerPermissionAction
    {
        /// <summary>
        /// These mirror the three T-SQL permission statements. DENY takes precedence over any
        /// GRANT.
        /// </summary>
        GRANT,
        REVOKE,
        DENY
    }
    /// <summary>
    /// SQL Server default databases
    /// </summary>
    enum SQLServerDefaultDatabase
    {
        /// <summary>
        /// Northwind and pubs are sample databases, not system databases, so they may be absent on
        /// a given server.
        /// </summary>
        master,
        model,
        msdb,
        tempdb,
        Northwind,
        pubs
    }
}
