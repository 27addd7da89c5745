/*
 * Exercises DB's execute, fill and transaction calls through an AdvantageCredential whose
 * dictionary is a SQLite file, made fresh for each test with three MWPAT rows. Every call returns
 * a DBRetVal, and the tests pin down how its Result, IsValid, ErrorOccured, ErrorMsg and typed
 * getters combine: IsValid means a usable result, a failure sets ErrorOccured, and an empty result
 * is neither. StartTransaction runs TransactionStep delegates in order, giving each the previous
 * DBRetVal and the DB. OtherEngineCredential supplies a credential that passes validity checks
 * with no connection behind it.
 */
using System;
using System.Data;

using Valnotia.Systems.Advantage;
using Xunit;

namespace Valnotia.Tests
{
    /// <summary>
    /// DB's calls through an AdvantageCredential, on a SQLite dictionary served by the stand-in.
    /// </summary>
    public class DBTests : IDisposable
    {
        private readonly TempFolder _Folder = new TempFolder();
        private readonly DB _DB;

        public DBTests()
        {
            string file = _Folder.File("data.add");
            TempFolder.SqliteFile(file,
                "CREATE TABLE MWPAT (Chart TEXT, Name TEXT)",
                "INSERT INTO MWPAT VALUES ('A1', 'Alpha'), ('B2', 'Beta'), ('C3', 'Gamma')");
            // One DB serves every call within a test, so a change made by one call is seen by the
            // next.
            _DB = DB.Create(new AdvantageCredential(file, "user", "password", AdvantageCredential.ServerType.Remote));
        }

        public void Dispose()
        {
            _Folder.Dispose();
        }

        private static DBMSIndParameter[] Chart(string value)
        {
            return new[] { new DBMSIndParameter("@chart", value) };
        }

        [Fact]
        public void ExecuteNonQuery_ReturnsTheAffectedRowCount()
        {
            // Rows B2 and C3 match, so the count is 2 and Result is NQ_MULTIPLE_ROWS_AFFECTED; a
            // single row gives NQ_ONE_ROW_AFFECTED, as the next test shows.
            DBRetVal ret = _DB.ExecuteNonQuery("UPDATE MWPAT SET Name = 'x' WHERE Chart <> 'A1'");

            Assert.True(ret.IsValid);
            Assert.Equal(2, ret.GetNonQueryRetVal());
            Assert.Equal(DBRetValEnum.NQ_MULTIPLE_ROWS_AFFECTED, ret.Result);
        }

        [Fact]
        public void ExecuteNonQuery_WithParameters_BindsThem()
        {
            DBRetVal ret = _DB.ExecuteNonQuery("DELETE FROM MWPAT WHERE Chart = @chart", Chart("B2"));

            Assert.Equal(DBRetValEnum.NQ_ONE_ROW_AFFECTED, ret.Result);
            // Scalars come back as strings: three rows less the deleted one reads as "2".
            Assert.Equal("2", _DB.ExecuteScalar("SELECT COUNT(*) FROM MWPAT").GetScalarRetVal());
        }

        [Fact]
        public void ExecuteScalar_ReturnsTheFirstColumnOfTheFirstRow()
        {
            // Descending by Chart puts C3 first, so the first column of the first row is Gamma.
            DBRetVal ret = _DB.ExecuteScalar("SELECT Name FROM MWPAT ORDER BY Chart DESC");

            Assert.True(ret.IsValid);
            Assert.Equal("Gamma", ret.GetScalarRetVal());
        }

        [Fact]
        public void ExecuteScalar_WithParameters_BindsThem()
        {
            Assert.Equal("Beta", _DB.ExecuteScalar("SELECT Name FROM MWPAT WHERE Chart = @chart", Chart("B2")).GetScalarRetVal());
        }

        [Fact]
        public void FillDataTable_ReturnsTheRows_AndTopBecomesALimit()
        {
            // SQLite has no TOP, yet two rows come back, so TOP 2 is turned into a row limit
            // before the query runs.
            DBRetVal ret = _DB.FillDataTable("Select Top 2 * FROM MWPAT ORDER BY Chart");

            Assert.True(ret.IsValid);
            DataTable dt = ret.GetDataTableRetVal();
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal("Alpha", dt.Rows[0]["Name"]);
        }

        [Fact]
        public void FillDataTable_WithParameters_BindsThem()
        {
            DataTable dt = _DB.FillDataTable("SELECT * FROM MWPAT WHERE Chart = @chart", Chart("C3")).GetDataTableRetVal();

            Assert.Single(dt.Rows);
            Assert.Equal("Gamma", dt.Rows[0]["Name"]);
        }

        [Fact]
        public void EmptyResults_AreNotValid_ButNoError()
        {
            DBRetVal table = _DB.FillDataTable("SELECT * FROM MWPAT WHERE Chart = 'none'");
            DBRetVal scalar = _DB.ExecuteScalar("SELECT Name FROM MWPAT WHERE Chart = 'none'");

            // An empty result is not a failure: IsValid is false with no error, and the table
            // getter returns null rather than an empty table.
            Assert.False(table.IsValid);
            Assert.Null(table.GetDataTableRetVal());
            Assert.False(scalar.IsValid);
            Assert.False(table.ErrorOccured || scalar.ErrorOccured);
        }

        [Fact]
        public void GetterOfTheWrongKind_Throws()
        {
            // A scalar result refuses the table and non-query getters, and a DBRetVal that never
            // held a result refuses even the scalar getter.
            DBRetVal ret = _DB.ExecuteScalar("SELECT Name FROM MWPAT");

            Assert.Throws<Exception>(() => ret.GetDataTableRetVal());
            Assert.Throws<Exception>(() => ret.GetNonQueryRetVal());
            Assert.Throws<Exception>(() => new DBRetVal().GetScalarRetVal());
        }

        [Fact]
        public void BadStatement_ComesBackAsAnError()
        {
            // A failing statement sets ErrorOccured, leaves IsValid false and keeps the engine's
            // message, which names the missing table.
            DBRetVal ret = _DB.FillDataTable("SELECT * FROM NoSuchTable");

            Assert.True(ret.ErrorOccured);
            Assert.False(ret.IsValid);
            Assert.Contains("NoSuchTable", ret.ErrorMsg);
        }

        [Fact]
        public void MissingDictionary_ComesBackAsAnError()
        {
            // Opening an absent dictionary must fail rather than create an empty SQLite file at
            // that path, which the last assertion checks.
            DB db = DB.Create(new AdvantageCredential(_Folder.File("missing.add"), "user", "password", AdvantageCredential.ServerType.Remote));

            DBRetVal ret = db.ExecuteNonQuery("CREATE TABLE T (A INTEGER)");

            Assert.True(ret.ErrorOccured);
            Assert.Contains("cannot be found", ret.ErrorMsg);
            Assert.False(System.IO.File.Exists(_Folder.File("missing.add")));
        }

        [Fact]
        public void StartTransaction_HandsEachStepThePreviousResult()
        {
            // Step one returns B2 as a scalar; step two reads it from prev and deletes that row.
            // The transaction returns the last step's result, so Result describes the delete.
            DBRetVal ret = _DB.StartTransaction(new TransactionStep[] {
                (prev, db) => db.ExecuteScalar("SELECT Chart FROM MWPAT WHERE Name = 'Beta'"),
                (prev, db) => db.ExecuteNonQuery("DELETE FROM MWPAT WHERE Chart = @chart", Chart(prev.GetScalarRetVal()))
            });

            Assert.Equal(DBRetValEnum.NQ_ONE_ROW_AFFECTED, ret.Result);
            Assert.False(_DB.ExecuteScalar("SELECT Chart FROM MWPAT WHERE Chart = 'B2'").IsValid);
        }

        [Fact]
        public void StartTransaction_StopsAtTheFirstError_AndRollsBackEarlierSteps()
        {
            bool bLaterStepRan = false;
            // Step two fails on a missing table, so step three never runs, and a count of 3 shows
            // that step one's delete of A1 was undone.
            DBRetVal ret = _DB.StartTransaction(new TransactionStep[] {
                (prev, db) => db.ExecuteNonQuery("DELETE FROM MWPAT WHERE Chart = @chart", Chart("A1")),
                (prev, db) => db.ExecuteNonQuery("DELETE FROM NoSuchTable"),
                (prev, db) => { bLaterStepRan = true; return prev; }
            });

            Assert.True(ret.ErrorOccured);
            Assert.False(bLaterStepRan);
            Assert.Equal("3", _DB.ExecuteScalar("SELECT COUNT(*) FROM MWPAT").GetScalarRetVal());
        }

        [Fact]
        public void StartTransaction_StepThatThrows_ComesBackAsAnError()
        {
            // An exception thrown inside a step comes back as an error whose ErrorMsg is the
            // exception's message unchanged.
            DBRetVal ret = _DB.StartTransaction(new TransactionStep[] { (prev, db) => { throw new InvalidOperationException("step failed"); } });

            Assert.True(ret.ErrorOccured);
            Assert.Equal("step failed", ret.ErrorMsg);
        }

        [Fact]
        public void EngineWithoutAConnectionObject_ComesBackAsAnError()
        {
            // The credential is valid but no connection object exists for MYSQL, so the engine's
            // name appears in a returned error rather than in an exception.
            DBRetVal ret = DB.Create(new OtherEngineCredential(DBSystem.MYSQL)).ExecuteScalar("SELECT 1");

            Assert.True(ret.ErrorOccured);
            Assert.Contains("MYSQL", ret.ErrorMsg);
        }

        [Fact]
        public void InvalidConnectionObject_IsRefused()
        {
            // Unlike failed calls, a null credential or one with an empty data source throws.
            Assert.Throws<Exception>(() => DB.Create(null));
            Assert.Throws<Exception>(() => DB.Create(new AdvantageCredential("", "user", "password", AdvantageCredential.ServerType.Remote)));
        }
    }

    /// <summary>
    /// A valid connection object of any engine, with no connection behind it.
    /// </summary>
    public class OtherEngineCredential : IConnectDb
    {
        /// <summary>
        /// Reports itself valid with fixed strings, no timeout support and null Timeouts and DBMS,
        /// so only DBType differs between uses.
        /// </summary>
        public OtherEngineCredential(DBSystem dbType) { DBType = dbType; }
        public bool IsValid { get { return true; } }
        public DBSystem DBType { get; private set; }
        public string ConnectionString { get { return "Data Source=x"; } }
        public string DataSource { get { return "x"; } }
        public string User { get { return "user"; } }
        public bool SupportsTimeouts { get { return false; } }
        public IConnectDbTimeouts Timeouts { get { return null; } }
        public IConnectDbDBMS DBMS { get { return null; } }
    }
}
