/*
 * Tests the SQL Server jobs without a running server: the argument and credential checks that fail
 * before any connection, the GRANT, DENY and REVOKE strings the permission builders produce, and
 * the error a job returns when nothing listens on 127.0.0.1. Other tests cover reading installed
 * instances and binary values from the registry, splitting server\instance names, and classifying
 * database names. The registry tests write real keys and remove them in finally blocks.
 */
using System;
using System.Diagnostics;
using System.Net;

using Microsoft.Win32;
using Valnotia.Systems.SQLCE;
using Valnotia.Systems.SQLServer;
using Xunit;

namespace Valnotia.Tests
{
    /// <summary>
    /// The SQL Server jobs up to the server: their checks, the SQL they build, and a server on
    /// this machine where nothing listens.
    /// </summary>
    public class SQLServerTests
    {
        /// <summary>
        /// The server and instance are fixed; only the database name varies between checks.
        /// </summary>
        private static SQLServerCredential Credential(string Database)
        {
            return new SQLServerCredential("127.0.0.1", "", Database, "sa", "Secret_1");
        }

        [Fact]
        public void Checks_ComeBackAsErrors_BeforeAnyConnection()
        {
            string[] list;
            bool bExists;
            // The credential type is checked first, so a SQL CE credential is refused before
            // anything else.
            Assert.Equal("Credential is not a SQL_SERVER Credential", SQLServerDatabase.DatabasesListAll(new SQLCECredential("app.sdf"), out list).ErrorMsg);
            // This credential, with server srv and an empty password, is reported invalid.
            Assert.Equal("Credential is invalid", SQLServerGeneral.SQLServerFixedDisks(new SQLServerCredential("srv", "", "Sales", "sa", ""), out list).ErrorMsg);

            // master is refused for shrinking, an empty database name for Tables, and a credential
            // without a database for Logins.
            Assert.Equal("Invalid Database Passed In via Credential", SQLServerDatabase.DatabaseShrink(Credential("master")).ErrorMsg);
            Assert.Equal("Invalid Database Passed In via Credential", SQLServerTable.Tables(Credential(""), out list).ErrorMsg);
            Assert.Equal("Invalid Database Passed In via Credential", SQLServerSecurity.Logins(Credential("Sales").WithoutDatabase(), out list).ErrorMsg);

            // A quote and double dash make the login name invalid; an empty user name is refused
            // the same way.
            Assert.Equal("Invalid LoginName Passed In", SQLServerSecurity.LoginAdd(Credential("Sales"), "bob'--", "Secret_2").ErrorMsg);
            Assert.Equal("Invalid Username Passed In", SQLServerSecurity.DatabaseUserExists(Credential("Sales"), "", out bExists).ErrorMsg);
            Assert.Equal("TableName contains illegal characters", SQLServerTable.TableExists(Credential("Sales"), "dbo.Orders", out bExists).ErrorMsg);
            // One equals sign is enough to refuse a database name, as a dot is for a table name.
            Assert.Equal("DatabaseName contains illegal characters", SQLServerDatabase.DatabaseCopy(Credential("Sales"), "Sales=").ErrorMsg);
        }

        [Fact]
        public void TablePermissions_NameTheTableAndUser_BracketEscaped()
        {
            // Names go in brackets with each ] doubled, so Ord]ers becomes [Ord]]ers]; REVOKE
            // takes FROM where GRANT takes TO.
            Assert.Equal("REVOKE SELECT,INSERT ON [Ord]]ers] FROM [bo]]b]",
                SQLServerTable.BuildSQLServerTablePermissionsStr("Ord]ers", "bo]b", SQLServerPermissionAction.REVOKE, new[] { SQLServerTablePermission.SELECT, SQLServerTablePermission.INSERT }));
            // The full permission array comes in the order SELECT, UPDATE, INSERT, DELETE,
            // REFERENCES.
            Assert.Equal("GRANT SELECT,UPDATE,INSERT,DELETE,REFERENCES ON [Orders] TO [bob]",
                SQLServerTable.BuildSQLServerTablePermissionsStr("Orders", "bob", SQLServerPermissionAction.GRANT, SQLServerTable.SQLServerTablePermission_ToArray()));
        }

        [Fact]
        public void DatabasePermissions_BackupDatabaseOnlyOnMaster()
        {
            SQLServerDatabasePermission[] all = SQLServerSecurity.SQLServerDatabasePermission_ToArray();

            // With the last argument true BACKUP DATABASE stays in the list; with false it is
            // dropped and the rest kept, as in the REVOKE string. DENY takes TO, like GRANT.
            Assert.Equal("DENY CREATE DATABASE,CONNECT,CREATE TABLE,CREATE DEFAULT,CREATE FUNCTION,CREATE PROCEDURE,CREATE RULE,CREATE VIEW,BACKUP DATABASE,BACKUP LOG TO [bob]",
                SQLServerSecurity.BuildSQLServerDatabasePermissionsStr("bob", all, SQLServerPermissionAction.DENY, true));
            Assert.Equal("REVOKE CREATE DATABASE,CONNECT,CREATE TABLE,CREATE DEFAULT,CREATE FUNCTION,CREATE PROCEDURE,CREATE RULE,CREATE VIEW,BACKUP LOG FROM [bob]",
                SQLServerSecurity.BuildSQLServerDatabasePermissionsStr("bob", all, SQLServerPermissionAction.REVOKE, false));
            // BACKUP DATABASE is dropped here too, even as one of only two permissions passed.
            Assert.Equal("GRANT CONNECT TO [bo]]b]",
                SQLServerSecurity.BuildSQLServerDatabasePermissionsStr("bo]b", new[] { SQLServerDatabasePermission.CONNECT, SQLServerDatabasePermission.BACKUP_DATABASE }, SQLServerPermissionAction.GRANT, false));
        }

        [Fact]
        public void Jobs_AgainstAServerThatDoesNotListen_ReturnTheSqlError()
        {
            // A two-second connection timeout keeps each failed attempt short; the whole test must
            // end within 30 seconds.
            SQLServerCredential credential = (SQLServerCredential)Credential("Sales").WithConnectionTimeout(2);
            Stopwatch watch = Stopwatch.StartNew();

            bool CanConnect;
            DBError error = SQLServerGeneral.SQLServerCheckConnection(credential, 2, out CanConnect);
            Assert.True(error.ErrorOccured);
            Assert.False(CanConnect);

            bool bExists;
            DBError tableError = SQLServerTable.TableExists(credential, "Orders", out bExists);
            Assert.True(tableError.ErrorOccured);
            Assert.False(bExists);
            // TableExists returns the same message as the connection check and leaves bExists
            // false.
            Assert.Equal(error.ErrorMsg, tableError.ErrorMsg);
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30));
        }

        [Fact]
        public void SQLServerNamesAndInstaces_FallsBackToTheInstalledInstances()
        {
            const string key = @"SOFTWARE\Microsoft\Microsoft SQL Server";
            // InstalledInstances is one space-separated string; each instance comes back joined to
            // the local host name, e.g. HOST\SQLEXPRESS and HOST\REPORTS.
            using (RegistryKey written = Registry.LocalMachine.CreateSubKey(key))
                written.SetValue("InstalledInstances", "SQLEXPRESS REPORTS");
            try
            {
                string host = Dns.GetHostName();
                Assert.Equal(new[] { host + "\\SQLEXPRESS", host + "\\REPORTS" }, SQLServerGeneral.SQLServerNamesAndInstaces());
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(key);
            }
        }

        [Fact]
        public void RegKey_BinaryValue_ReadsBackAsWritten()
        {
            const string key = "ValnotiaTests";
            try
            {
                // SetKey writes under HKEY_CURRENT_USER\Software\ValnotiaTests, the key the
                // finally block removes; the bytes 1, 2, 250 must read back unchanged.
                Assert.True(RegKey.SetKey(key, "Bytes", new byte[] { 1, 2, 250 }));
                Assert.Equal(new byte[] { 1, 2, 250 }, RegKey.GetKey(key, "Bytes"));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\" + key);
            }
        }

        [Fact]
        public void SplitServerOrServerNInstance_TakesServerAndOptionalInstance()
        {
            string Server, Instance;
            // One backslash splits into server and instance and none leaves the instance empty;
            // two backslashes, or an instance of 19 characters, return false.
            Assert.True(SQLServerUtilities.SplitServerOrServerNInstance(@"HOST\SQLEXPRESS", out Server, out Instance));
            Assert.Equal(new[] { "HOST", "SQLEXPRESS" }, new[] { Server, Instance });

            Assert.True(SQLServerUtilities.SplitServerOrServerNInstance("HOST", out Server, out Instance));
            Assert.Equal(new[] { "HOST", "" }, new[] { Server, Instance });

            Assert.False(SQLServerUtilities.SplitServerOrServerNInstance(@"A\B\C", out Server, out Instance));
            Assert.False(SQLServerUtilities.SplitServerOrServerNInstance(@"HOST\" + new string('i', 19), out Server, out Instance));
        }

        [Fact]
        public void SystemDatabases_AreTheDefaultOnesButTheSamples()
        {
            // Uppercase MASTER is matched by both checks; pubs counts as a default database but
            // not a system one, and Sales is neither.
            Assert.True(SQLServerUtilities.IsSystemDatabaseName("MASTER") && SQLServerUtilities.IsDefaultDatabaseName("MASTER"));
            Assert.False(SQLServerUtilities.IsSystemDatabaseName("pubs"));
            Assert.True(SQLServerUtilities.IsDefaultDatabaseName("pubs"));
            Assert.False(SQLServerUtilities.IsSystemDatabaseName("Sales") || SQLServerUtilities.IsDefaultDatabaseName("Sales"));
        }
    }
}
