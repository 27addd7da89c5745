/*
 * Runs DBInstallOrUpdate over the .sql scripts embedded in this test assembly against a fresh SQL
 * CE file, then inspects the tables and view that result. Each test gets its own temp folder and
 * database from the constructor, and Dispose removes the folder. The remaining tests cover the
 * refusal of unregistered and duplicate resource names, and how SQLParser reads identifiers,
 * command markers, comments and GO separators.
 */
using System;
using System.Reflection;

using Valnotia.Internal;
using Valnotia.Systems.SQLCE;
using Xunit;

namespace Valnotia.Tests
{
    /// <summary>
    /// Installs the scripts under tests/Scripts into new SQL CE files.
    /// </summary>
    public class DBInstallOrUpdateTests : IDisposable
    {
        /// <summary>
        /// Prefix of the embedded resource names; a set name such as Tables. or Bad. is appended to
        /// choose which scripts run.
        /// </summary>
        private const string Scripts = "Valnotia.Tests.Scripts.";
        private readonly TempFolder _Folder = new TempFolder();
        private readonly SQLCECredential _Credential;

        public DBInstallOrUpdateTests()
        {
            _Credential = new SQLCECredential(_Folder.File("app.sdf"));
            Assert.False(SQLCEDatabase.DatabaseCreate(_Credential).ErrorOccured);
        }

        public void Dispose()
        {
            _Folder.Dispose();
        }

        private DBInstallOrUpdate Installer(string TablesLocation)
        {
            DBResource resource = new DBResource(Assembly.GetExecutingAssembly(), Scripts + TablesLocation, Scripts + "Views.", Scripts + "Sprocs.", ".sql");
            // A new Guid on each call gives every installer its own name.
            return new DBInstallOrUpdate(_Credential, resource, Guid.NewGuid().ToString(), 1, 0, 0);
        }

        private string[] Tables()
        {
            string[] tables;
            // Names come back sorted by name, which the array comparisons in these tests rely on.
            SQLCETable.Tables(_Credential, out tables);
            return tables;
        }

        [Fact]
        public void InstallOrUpdate_All_MakesTheTablesViewsAndProcedures_InNameOrder()
        {
            Assert.False(Installer("Tables.").InstallOrUpdate(InstallOrUpdateType.ALL_IF_EXISTS).ErrorOccured);

            // OrderAudit comes from the Sprocs scripts, as the next test shows, so ALL_IF_EXISTS
            // ran that set as well.
            Assert.Equal(new[] { "Customers", "OrderAudit", "Orders" }, Tables());
            // Orders copies the rows of Customers, so it ran second.
            DBRetVal view = DB.Create(_Credential).FillDataTable("SELECT Name FROM CustomerOrders ORDER BY OrderId");
            Assert.Equal(2, view.GetDataTableRetVal().Rows.Count);
            Assert.Equal("Beta", view.GetDataTableRetVal().Rows[1]["Name"]);
        }

        [Fact]
        public void InstallOrUpdate_TablesThenSprocs_RunsOnlyThoseScripts()
        {
            DBInstallOrUpdate installer = Installer("Tables.");

            // TABLES runs only the table scripts: OrderAudit is not there yet.
            Assert.False(installer.InstallOrUpdate(InstallOrUpdateType.TABLES).ErrorOccured);
            Assert.Equal(new[] { "Customers", "Orders" }, Tables());

            Assert.False(installer.InstallOrUpdate(InstallOrUpdateType.SPROCS).ErrorOccured);
            Assert.Equal(new[] { "Customers", "OrderAudit", "Orders" }, Tables());
            // No view script has run, so selecting from CustomerOrders comes back as an error.
            Assert.True(DB.Create(_Credential).ExecuteScalar("SELECT COUNT(*) FROM CustomerOrders").ErrorOccured);

            DB.Create(_Credential).ExecuteNonQuery("INSERT INTO Orders (CustomerId) VALUES (1)");
            // The insert into Orders is what puts a row in OrderAudit; its OrderId of 3 follows
            // the rows the table scripts already placed in Orders.
            Assert.Equal("3", DB.Create(_Credential).ExecuteScalar("SELECT OrderId FROM OrderAudit").GetScalarRetVal());
        }

        [Fact]
        public void InstallOrUpdate_ScriptWithBadSQL_ReturnsTheError()
        {
            // Scripts that ran before the failing one stay applied, so Good remains, and the
            // engine's message naming the unparsed word comes back in ErrorMsg.
            DBError error = Installer("Bad.").InstallOrUpdate(InstallOrUpdateType.ALL_IF_EXISTS);

            Assert.True(error.ErrorOccured);
            Assert.Contains("TABEL", error.ErrorMsg);
            Assert.Equal(new[] { "Good" }, Tables());
        }

        [Fact]
        public void Registration_UnknownNameThrows_AndANameIsTakenOnce()
        {
            // This constructor looks the name up among registered resources and throws when it is
            // absent.
            Assert.Throws<Exception>(() => new DBInstallOrUpdate(_Credential, "never registered", 1, 0, 0));

            string name = Guid.NewGuid().ToString();
            DBResource resource = new DBResource(Assembly.GetExecutingAssembly(), Scripts + "Tables.");
            // AddDBResource reports the outcome by its return value: true the first time, false
            // for a name already present.
            Assert.True(DBResources.AddDBResource(name, resource));
            Assert.False(DBResources.AddDBResource(name, resource));
        }

        [Fact]
        public void SQLParser_SkipsCommentsAndSplitsAtGO()
        {
            // Trace: the $ line yields the SCRIPTID identifier and the # line opens a CREATE
            // command; block and line comments are dropped; each kept line gains a trailing space;
            // go closes SELECT 1, the next GO adds no empty block, and the GO with a leading space
            // is no separator, so it joins SELECT 2; the bare --# closes the command.
            string[] script = {
                "--$[SCRIPTID][Sample]",
                "--#[CREATE][1.0]",
                "/* block",
                "comment */",
                "-- line comment",
                "SELECT 1",
                "go",
                "GO",
                "SELECT 2",
                " GO",
                "--#"
            };
            MySQLCommand[] commands;
            MySQLIdentifier[] identifiers;

            SQLParser.ParseSQLScriptForMySQLCommandsAndIdentifiers(script, out commands, out identifiers);

            Assert.Equal("Sample", SQLParser.GetValueForFirstFoundMySQLIdentifierType(MySQLIdentifierType.SCRIPTID, identifiers));
            Assert.Equal(MySQLCommandType.CREATE, commands[0].Command);
            Assert.Equal(new[] { "SELECT 1 ", "SELECT 2  GO " }, commands[0].SQLScriptBlock);
        }
    }
}
