/*
 * Runs the SQLCEDatabase, SQLCETable and SQLCEGeneral jobs on database files in a temp folder that
 * each test gets and Dispose removes. Created makes and checks a new database and Run executes a
 * statement that must succeed, so most tests build their state with these before calling the job
 * under test. Each job returns a DBError, and several tests check its exact message for a missing
 * file, an existing destination, a corrupt file, a wrong credential type or a bad table name.
 */
using System;
using System.IO;

using Valnotia.Systems.Advantage;
using Valnotia.Systems.SQLCE;
using Xunit;

namespace Valnotia.Tests
{
    /// <summary>
    /// The SQL Server Compact jobs on files in a temp folder, through the SQL CE stand-in.
    /// </summary>
    public class SQLCETests : IDisposable
    {
        private readonly TempFolder _Folder = new TempFolder();

        public void Dispose()
        {
            _Folder.Dispose();
        }

        private SQLCECredential Created(string name)
        {
            SQLCECredential credential = new SQLCECredential(_Folder.File(name));
            Assert.False(SQLCEDatabase.DatabaseCreate(credential).ErrorOccured);
            return credential;
        }

        /// <summary>
        /// Takes any IConnectDb; a statement that fails ends the test at this assertion.
        /// </summary>
        private static void Run(IConnectDb credential, string sql)
        {
            Assert.False(DB.Create(credential).ExecuteNonQuery(sql).ErrorOccured);
        }

        [Fact]
        public void DatabaseCreate_MakesTheFolderAndFile_AndLeavesAnExistingOneAlone()
        {
            // Neither sub nor dir exists yet; DatabaseCreate makes both folders along with the
            // file.
            SQLCECredential credential = Created("sub/dir/app.sdf");
            Run(credential, "CREATE TABLE Orders (Id INTEGER)");

            // Creating over an existing file succeeds and keeps its content, since Orders is still
            // found afterwards.
            Assert.False(SQLCEDatabase.DatabaseCreate(credential).ErrorOccured);

            bool bExists;
            Assert.False(SQLCETable.TableExists(credential, "Orders", out bExists).ErrorOccured);
            Assert.True(bExists);

            // A bare name is created relative to the current directory, outside the temp folder,
            // so the finally block deletes it.
            string bare = "valnotia-" + Guid.NewGuid().ToString("N") + ".sdf";
            try
            {
                Assert.False(SQLCEDatabase.DatabaseCreate(new SQLCECredential(bare)).ErrorOccured);
                Assert.True(File.Exists(bare));
            }
            finally
            {
                File.Delete(bare);
            }
        }

        [Fact]
        public void DatabaseExists_TellsWhetherTheFileIsThere()
        {
            bool bExists;
            // A missing file gives bExists false and also an error, so callers must read both.
            DBError missing = SQLCEDatabase.DatabaseExists(new SQLCECredential(_Folder.File("none.sdf")), out bExists);
            Assert.False(bExists);
            Assert.True(missing.ErrorOccured);

            Assert.False(SQLCEDatabase.DatabaseExists(Created("app.sdf"), out bExists).ErrorOccured);
            Assert.True(bExists);
        }

        [Fact]
        public void DatabaseCopy_CopiesTheFile_AndRefusesAnExistingDestination()
        {
            SQLCECredential source = Created("a.sdf");
            Run(source, "CREATE TABLE Orders (Id INTEGER)");
            SQLCECredential destination = new SQLCECredential(_Folder.File("b.sdf"));

            Assert.False(SQLCEDatabase.DatabaseCopy(source, destination).ErrorOccured);
            string[] tables;
            SQLCETable.Tables(destination, out tables);
            Assert.Equal(new[] { "Orders" }, tables);

            // A second copy onto the now existing b.sdf is refused with this message instead of
            // overwriting it.
            Assert.Equal("Destination Credential Database already exists", SQLCEDatabase.DatabaseCopy(source, destination).ErrorMsg);
        }

        [Fact]
        public void DatabaseDelete_RemovesTheFile()
        {
            SQLCECredential credential = Created("app.sdf");

            Assert.False(SQLCEDatabase.DatabaseDelete(credential).ErrorOccured);
            Assert.False(File.Exists(credential.DataSource));
            // Deleting a file that is already gone reports an error.
            Assert.True(SQLCEDatabase.DatabaseDelete(credential).ErrorOccured);
        }

        [Fact]
        public void DatabaseShrink_ReclaimsFreedSpace()
        {
            SQLCECredential credential = Created("app.sdf");
            Run(credential, "CREATE TABLE Blobs (Data BLOB)");
            // zeroblob(500000) stores a 500000-byte blob; after the delete, shrinking must leave
            // the file under a tenth of its earlier length, e.g. under 50000 bytes for a
            // 500000-byte file.
            Run(credential, "INSERT INTO Blobs VALUES (zeroblob(500000))");
            Run(credential, "DELETE FROM Blobs");
            long before = new FileInfo(credential.DataSource).Length;

            Assert.False(SQLCEDatabase.DatabaseShrink(credential).ErrorOccured);
            Assert.True(new FileInfo(credential.DataSource).Length < before / 10);
        }

        [Fact]
        public void DatabaseVerify_PassesASoundFile_AndFailsACorruptOneOrOneThatIsNoDatabase()
        {
            SQLCECredential credential = Created("app.sdf");
            Run(credential, "CREATE TABLE Orders (Id INTEGER)");
            Run(credential, "INSERT INTO Orders VALUES (7)");
            // A freshly written file passes verification.
            Assert.False(SQLCEDatabase.DatabaseVerify(credential).ErrorOccured);

            // The table's page, after the schema's, is overwritten.
            using (FileStream stream = new FileStream(credential.DataSource, FileMode.Open))
            {
                stream.Seek(4096, SeekOrigin.Begin);
                stream.Write(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF }, 0, 8);
            }
            // Damaged page content gives this exact message, while a file that is no database at
            // all gives the engine's own not-a-database text.
            Assert.Equal("Database File is corrupt", SQLCEDatabase.DatabaseVerify(credential).ErrorMsg);

            File.WriteAllText(_Folder.File("text.sdf"), new string('x', 4096));
            DBError error = SQLCEDatabase.DatabaseVerify(new SQLCECredential(_Folder.File("text.sdf")));
            Assert.True(error.ErrorOccured);
            Assert.Contains("not a database", error.ErrorMsg);
        }

        [Fact]
        public void DatabaseRepair_RebuildsTheFileAndKeepsItsRows()
        {
            SQLCECredential credential = Created("app.sdf");
            Run(credential, "CREATE TABLE Orders (Id INTEGER)");
            Run(credential, "INSERT INTO Orders VALUES (7)");

            // Repair rewrites the file, and reading 7 back shows the rows survive it.
            Assert.False(SQLCEDatabase.DatabaseRepair(credential).ErrorOccured);
            Assert.Equal("7", DB.Create(credential).ExecuteScalar("SELECT Id FROM Orders").GetScalarRetVal());
        }

        [Fact]
        public void SQLCECheckConnection_CanConnectOnlyToAnExistingFile()
        {
            bool CanConnect;
            // Only an existing file can be connected to; a missing one gives CanConnect false
            // along with an error.
            Assert.False(SQLCEGeneral.SQLCECheckConnection(Created("app.sdf"), out CanConnect).ErrorOccured);
            Assert.True(CanConnect);

            DBError error = SQLCEGeneral.SQLCECheckConnection(new SQLCECredential(_Folder.File("none.sdf")), out CanConnect);
            Assert.False(CanConnect);
            Assert.Equal("Database File does not exist", error.ErrorMsg);
        }

        [Fact]
        public void Tables_TableExists_TableRename()
        {
            SQLCECredential credential = Created("app.sdf");
            Run(credential, "CREATE TABLE Orders (Id INTEGER)");
            Run(credential, "CREATE TABLE Customers (Id INTEGER)");

            string[] tables;
            Assert.False(SQLCETable.Tables(credential, out tables).ErrorOccured);
            // Orders was created first, yet Customers leads, since names come back sorted.
            Assert.Equal(new[] { "Customers", "Orders" }, tables);

            bool bExists;
            SQLCETable.TableExists(credential, "Orders", out bExists);
            Assert.True(bExists);
            SQLCETable.TableExists(credential, "Invoices", out bExists);
            Assert.False(bExists);

            // A new name containing a space is accepted.
            Assert.False(SQLCETable.TableRename(credential, "Orders", "Order Items").ErrorOccured);
            SQLCETable.Tables(credential, out tables);
            Assert.Equal(new[] { "Customers", "Order Items" }, tables);
        }

        [Fact]
        public void WrongCredentialOrTableName_IsAnErrorBeforeAnyFileIsTouched()
        {
            string file = _Folder.File("sub/app.sdf");
            AdvantageCredential other = new AdvantageCredential(file, "user", "password", AdvantageCredential.ServerType.Remote);

            // The credential type is checked before the folder is made, so sub is still absent
            // afterwards.
            Assert.Equal("Credential is not a SQL_CE Credential", SQLCEDatabase.DatabaseCreate(other).ErrorMsg);
            Assert.False(Directory.Exists(Path.GetDirectoryName(file)));

            bool bExists;
            SQLCECredential credential = new SQLCECredential(file);
            // A dot or a semicolon makes a table name illegal, both for a name looked up and for
            // the new name in a rename.
            Assert.Equal("TableName contains illegal characters", SQLCETable.TableExists(credential, "dbo.Orders", out bExists).ErrorMsg);
            Assert.Equal("TableName contains illegal characters", SQLCETable.TableRename(credential, "Orders", "Orders;").ErrorMsg);
            // A null credential comes back as an error rather than being thrown.
            Assert.Equal("Credential is null", SQLCETable.Tables(null, out string[] tables).ErrorMsg);
        }
    }
}
