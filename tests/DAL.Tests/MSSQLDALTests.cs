/*
 * Runs TMeasureMSSQLDAL and SQLHelper against a SqlServerStandIn server over a fresh database file
 * per test, checking what each call returns and what it stores: vehicle results, tolerances,
 * temporary VINs, repair stations, measured values, ranges, plain and stored-procedure SQL, bulk
 * copies and a connection that cannot open. The constructor sets the static SQLHelper.connStr and
 * applies the schema before any DAL call. The last test changes static fields and puts them back
 * in finally, so the tests that follow still see this class's settings.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DAL;
using Xunit;

namespace DAL.Tests
{
    /// <summary>
    /// Each test starts the SQL Server stand-in of stubs/ on a free port over a new database file,
    /// points SQLHelper at it and applies sql/SqlServer.sql, as a DBA's script would be run.
    /// A pool of one connection makes a call that keeps its connection open fail the next call.
    /// </summary>
    public class MSSQLDALTests : IDisposable
    {
        /// <summary>
        /// A new file name per test instance, and xUnit creates one instance per test, so every
        /// test's server starts on an empty database.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        private readonly TMeasureMSSQLDAL dal = new TMeasureMSSQLDAL();

        public MSSQLDALTests()
        {
            // Port 0 is passed in, and the port that comes back is the one written into the
            // connection string.
            int port = SqlServerStandIn.Program.Start(0, file);
            // Max Pool Size=1 allows one connection at a time, and in SqlClient Connect Timeout=3
            // bounds both the open and the wait for a pooled connection, so a connection left open
            // makes a later call fail within seconds instead of hanging.
            SQLHelper.connStr = "Data Source=127.0.0.1," + port + ";Initial Catalog=Measure;User ID=sa;Password=test;Max Pool Size=1;Connect Timeout=3;";
            // The schema script goes through the same SQLHelper text path the tests then exercise,
            // and it leaves the repair stations reading empty.
            SQLHelper.ExecuteNonQuery(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sql", "SqlServer.sql")), CommandType.Text);
        }

        public void Dispose()
        {
            // Closes the pooled connections to this test's server before its database file is
            // deleted; the next test connects on another port.
            SqlConnection.ClearAllPools();
            File.Delete(file);
        }

        private int InsertResult(string vin, string date, int result = 1)
        {
            // Sets each property shown here, because leaving the string ones null makes the insert
            // throw, as AValueLeftNull_IsRefusedAsNotSupplied shows; result defaults to 1.
            return dal.InsertTMeasureResult(new TMeasureResultModel { CarID = vin, CarType = "A1", SumMeasureItems = 2, GoodMeasureItems = 2, NoGoodMeasureItems = 0, RejectMeasureItems = 0, FPY = "100%", MeasureDate = date, Result = result, Remark = "" });
        }

        private static TToleranceModel Tolerance(string point, double lower)
        {
            // Only the point name and lower limit vary, so two tolerances differ by point, and an
            // update can be seen in TolLower.
            return new TToleranceModel { CarType = "A1", MeasurePointName = point, DimensionName = "X", TolLower = lower, TolUpper = 1, CreateTime = "2026-01-01", Remark = "" };
        }

        private static DataTable Table(params string[] columns)
        {
            DataTable dt = new DataTable();
            foreach (string column in columns)
            {
                dt.Columns.Add(column);
            }
            return dt;
        }

        private static string[] Column(DataTable dt, string name)
        {
            // Reads one column of every row as strings in row order, so an assertion can compare a
            // whole column at once.
            return dt.Rows.Cast<DataRow>().Select(r => r[name].ToString()).ToArray();
        }

        [Fact]
        public void VehicleResults_AreStoredCountedAndSelected()
        {
            for (int day = 1; day <= 7; day++)
            {
                // day % 2 gives results 1, 0, 1, 0, 1, 0, 1 for VIN001 to VIN007, each on its own
                // day, and each insert reports one row.
                Assert.Equal(1, InsertResult("VIN00" + day, "2026-01-0" + day, day % 2));
            }

            Assert.Equal(7, dal.SelectTMeasureResultCount());
            Assert.Equal("VIN002", dal.SelectNo6MeasureResult());
            // Only the newest row comes back: VIN007, which was inserted last and carries the
            // latest day.
            Assert.Equal("VIN007", dal.SelectNewestTMeasureResult().Rows.Cast<DataRow>().Single()["CarID"]);
            Assert.Equal(7, dal.SelectAllTMeasureResult().Rows.Count);
            // Both bounds are inclusive, so the second and third days give VIN002 with result 0
            // and VIN003 with result 1, and Result comes back as a text label, the first one here
            // for 0 and the second for 1.
            DataTable byTime = dal.SelectTMeasureResultByTime("VIN", "2026-01-02", "2026-01-03");
            Assert.Equal(new[] { "不合格", "合格" }, Column(byTime, "Result"));
            Assert.Equal("A1", dal.SelectCarTypeByVIN("VIN001"));
            // A VIN with no row yields the text unknown rather than null or an exception.
            Assert.Equal("unknown", dal.SelectCarTypeByVIN("VIN999"));
        }

        [Fact]
        public void CheckVINExistInDB_NeedsTwoRows_WhileCheckMRVINExistOrNotByVIN_WantsExactlyOne()
        {
            // The two checks disagree on a single row: CheckVINExistInDB needs two rows, while
            // CheckMRVINExistOrNotByVIN wants exactly one and gives 0 both for two rows and for
            // none.
            InsertResult("VIN001", "2026-01-01");
            Assert.False(dal.CheckVINExistInDB("VIN001"));
            Assert.Equal(1, dal.CheckMRVINExistOrNotByVIN("VIN001"));

            InsertResult("VIN001", "2026-01-02");
            Assert.True(dal.CheckVINExistInDB("VIN001"));
            Assert.Equal(0, dal.CheckMRVINExistOrNotByVIN("VIN001"));
            Assert.Equal(0, dal.CheckMRVINExistOrNotByVIN("VIN999"));
        }

        [Fact]
        public void AValueLeftNull_IsRefusedAsNotSupplied()
        {
            // Only CarID is set, so the string properties stay null. SqlClient does not send a
            // parameter whose Value is null, and SQL Server answers with error 8178: a parameter
            // was expected but not supplied.
            SqlException ex = Assert.Throws<SqlException>(() => dal.InsertTMeasureResult(new TMeasureResultModel { CarID = "VIN001" }));

            Assert.Equal(8178, ex.Number);
            // The refused insert leaves the table empty.
            Assert.Equal(0, dal.SelectTMeasureResultCount());
        }

        [Fact]
        public void Tolerances_AreInsertedSelectedUpdatedAndDeleted()
        {
            Assert.False(dal.CheckMeaPointNameExit("A1", "P1", "X"));
            Assert.Equal(1, dal.InsertTTolerance(Tolerance("P1", -1)));
            Assert.Equal(1, dal.InsertTTolerance(Tolerance("P2", -1)));
            Assert.True(dal.CheckMeaPointNameExit("A1", "P1", "X"));

            TToleranceModel changed = Tolerance("P1", -2);
            // A car type of just A still finds the A1 row, and the empty dimension matches any, so
            // these filters match on part of a value. The Id read back is what UpdateTTolerance
            // keys on.
            changed.Id = Convert.ToInt32(dal.SelectAllToleranceByCondition("A", "P1", "").Rows[0]["Id"]);
            Assert.Equal(1, dal.UpdateTTolerance(changed));
            Assert.Equal(-2.0, dal.SelectOneToleranceByCondition("A1", "P1", "X").Rows[0]["TolLower"]);
            // P2 keeps -1.0, so the update touched only the row with changed.Id, and TolLower
            // comes back as a double.
            Assert.Equal(-1.0, dal.SelectOneToleranceByCondition("A1", "P2", "X").Rows[0]["TolLower"]);

            // The Id goes in as a string, and afterwards the empty filters list only P2.
            Assert.Equal(1, dal.DeleteOneTolerance(changed.Id.ToString()));
            Assert.Equal(new[] { "P2" }, Column(dal.SelectAllToleranceByCondition("", "", ""), "MeasurePointName"));
        }

        [Fact]
        public void TemporaryVINs_AreFoundBySuffix_AndDeleted()
        {
            Assert.Equal(1, dal.InsertVIN("LSVAB12345"));
            // The lookup matches the end of a stored VIN: 12345 finds LSVAB12345, while the
            // leading LSVAB finds nothing.
            Assert.Equal("LSVAB12345", dal.SelectVINByCSVVIN("12345"));
            Assert.Equal("NoFind", dal.SelectVINByCSVVIN("LSVAB"));

            dal.InsertVIN("LSVCD12345");
            // Once two VINs end in 12345 the lookup gives NoFind, so it wants exactly one match;
            // deleting one makes the other findable again.
            Assert.Equal("NoFind", dal.SelectVINByCSVVIN("12345"));
            Assert.Equal(1, dal.DeleteOneTTempVIN("LSVAB12345"));
            Assert.Equal("LSVCD12345", dal.SelectVINByCSVVIN("12345"));
        }

        [Fact]
        public void RepairStations_HoldAVINEach()
        {
            // Each station write reports one row, and station 3 and station 7 are read back by
            // number and by the station-7 method.
            Assert.Equal(1, dal.updateMaintenceInfo("VIN003", 3));
            Assert.Equal(1, dal.updateMaintenceInfo("VIN007", 7));
            Assert.Equal("VIN003", dal.SelectMaintenanceStationVINbyStationNo(3));
            Assert.Equal("VIN007", dal.SelectMaintenanceStation7VIN());

            // Clearing reports one row, after which station 7 reads empty again.
            Assert.Equal(1, dal.updateMaintenceInfoEmpty());
            Assert.Equal("empty", dal.SelectMaintenanceStation7VIN());
        }

        [Fact]
        public void Stations_OutsideOneToSeven_AndNull_ReadAsEmpty_AndAnUpdateDefaultsToStation1()
        {
            // Station 9 lies outside one to seven, so the write lands in station 1.
            dal.updateMaintenceInfo("VIN009", 9);
            Assert.Equal("VIN009", dal.SelectMaintenanceStationVINbyStationNo(1));
            // Reads of stations 0 and 8 give empty rather than failing.
            Assert.Equal("empty", dal.SelectMaintenanceStationVINbyStationNo(0));
            Assert.Equal("empty", dal.SelectMaintenanceStationVINbyStationNo(8));

            // A column set to NULL directly through SQL also reads as empty.
            SQLHelper.ExecuteNonQuery("update MaintenanceInfo set Station4PartID = NULL where Id=1", CommandType.Text);
            Assert.Equal("empty", dal.SelectMaintenanceStationVINbyStationNo(4));
        }

        [Fact]
        public void SelectTMeasureDataByCarIDAndMPN_MatchesThePointNameCaseSensitively()
        {
            // The two rows differ only in the case of the point name, P1 against p1.
            SQLHelper.ExecuteNonQuery("insert into TMeasureData (CarID, MeasPointName, DimensionName, MeasureValue) values ('VIN001', 'P1', 'X', '0.1')", CommandType.Text);
            SQLHelper.ExecuteNonQuery("insert into TMeasureData (CarID, MeasPointName, DimensionName, MeasureValue) values ('VIN001', 'p1', 'X', '0.2')", CommandType.Text);

            // The car id vin001 still matches VIN001, while P1 picks only the upper-case row, so
            // point names compare with case and car ids without.
            Assert.Equal(new[] { "0.1" }, Column(dal.SelectTMeasureDataByCarIDAndMPN("vin001", "P1"), "MeasureValue"));
            // p returns only p1 and VIN matches by part, so both filters match on part of a value,
            // and the point name keeps its case.
            Assert.Equal(new[] { "p1" }, Column(dal.SelectMeasureItems("VIN", "p"), "MeasPointName"));
        }

        [Fact]
        public void MeasuredValues_AreBulkInserted_ByColumnName_AndSelected()
        {
            // Another column order than the table's, and a column that is not mapped.
            DataTable dt = Table("MeasureValue", "CarID", "Extra", "CarType", "MeasPointName", "DimensionName", "NormalValue", "LowerTolVal", "UpperTolVal", "MeasureItemResult", "MeasureDate", "Remark");
            dt.Rows.Add("0.1", "VIN001", "x", "A1", "P1", "G", "0", "-1", "1", "OK", "2026-01-01", "");
            dt.Rows.Add("0.2", "VIN001", "x", "A1", "P2", "G", "0", "-1", "1", "OK", "2026-01-01", "");
            dt.Rows.Add("0.3", "VIN002", "x", "A1", "P1", "G", "0", "-1", "1", "NG", "2026-01-02", "");

            // The bulk insert maps columns by name in any order and skips Extra. It reports 1 for
            // the whole batch, not the three rows written.
            Assert.Equal(1, dal.InsertTMeasureDatabyDataTable(dt));

            DataTable byVIN = dal.SelectTMeasureDataByVIN("VIN001");
            Assert.Equal(new[] { "A1", "A1" }, Column(byVIN, "CarType"));
            Assert.Equal(new[] { "P1", "P2" }, Column(byVIN, "MeasPointName"));
            Assert.Equal("0.2", dal.SelectOneMeasureValueByCondition("VIN001", "P2"));
            // Without a dimension the P2 value is found; with dimension X it is NoFind, because
            // the rows carry G.
            Assert.Equal("NoFind", dal.SelectOneMeasureValueByCondition("VIN001", "P2", "X"));
            // topCount 1 returns VIN002's 0.3, the later of the two P1 rows.
            Assert.Equal(new[] { "0.3" }, Column(dal.SelectMeasureValuebyMeasureNameAndSize("P1", "G", 1), "MeasureValue"));
            // Three rows hold two point names, and each name comes back once.
            Assert.Equal(2, dal.SelectAllMeasPointName().Rows.Count);
            // Equal bounds on the same day still include that day.
            Assert.Equal(new[] { "VIN002" }, Column(dal.SelectTMeasureDataByCarIDAndTime("VIN", "2026-01-02", "2026-01-02"), "CarID"));
        }

        [Fact]
        public void Ranges_AndRangeData_AreStoredSelectedAndDeleted()
        {
            Assert.Equal(1, dal.InsertNewRange(new TRangeModel { CarType = "A1", RangeName = "R1", RangePoint = "P1", RangeLower = -1, RangeUpper = 1, CreateTime = "2026-01-01", Remark = "" }));
            Assert.True(dal.CheckRangeNameExit("A1", "R1"));
            TRangeModel changed = new TRangeModel { CarType = "A1", RangeName = "R2", RangePoint = "P1", RangeLower = -2, RangeUpper = 2, CreateTime = "2026-01-02", Remark = "" };
            // A and R find the range by part of its car type and name, which gives the Id the
            // update needs.
            changed.Id = Convert.ToInt32(dal.SelectAllRangeByCondition("A", "R").Rows[0]["Id"]);
            Assert.Equal(1, dal.UpdateTRange(changed));
            // The update renamed R1 to R2, so the old name no longer exists.
            Assert.False(dal.CheckRangeNameExit("A1", "R1"));
            Assert.Equal(-2.0, dal.SelectRangeByCarType("A1").Rows[0]["RangeLower"]);
            Assert.Equal(1, dal.DeleteOneRange(changed.Id.ToString()));
            // Empty filters match every range, and none remain after the delete.
            Assert.Equal(0, dal.SelectAllRangeByCondition("", "").Rows.Count);

            DataTable dt = Table("CarID", "RangeName", "RangeValue", "RangeLowUpp", "Result", "CreateTime", "Remark");
            dt.Rows.Add("VIN001", "R1", "0.5", "-1/1", "OK", "2026-01-01", "");
            dt.Rows.Add("VIN001", "R2", "1.5", "-1/1", "NG", "2026-01-01", "");
            // As with measured values, the bulk range insert reports 1 for two rows, while
            // DeleteRangeData reports both rows it removes.
            Assert.Equal(1, dal.InsertTRangeDatabyDataTable(dt));
            Assert.Equal(new[] { "0.5", "1.5" }, Column(dal.SelectRangeDatabyCarID("VIN001"), "RangeValue"));
            Assert.Equal(2, dal.DeleteRangeData("VIN001"));
            Assert.Equal(0, dal.SelectRangeDatabyCarID("VIN001").Rows.Count);
        }

        [Fact]
        public void PlainSQL_RunsWithAndWithoutParameters_AndADataSetHoldsATablePerSelect()
        {
            Assert.Equal(1, SQLHelper.ExecuteNonQuery("insert into TTempSaveVIN (CarVIN) values ('VIN001')", CommandType.Text));
            // The same insert goes through the overload without parameters and through the one
            // binding @v, and each reports one row.
            Assert.Equal(1, SQLHelper.ExecuteNonQuery("insert into TTempSaveVIN (CarVIN) values (@v)", new[] { new SqlParameter("@v", "VIN002") }, CommandType.Text));
            Assert.Equal(2, SQLHelper.ExecuteQuery("select CarVIN from TTempSaveVIN", CommandType.Text).Rows.Count);
            // Parameter Id 2 finds VIN002, the second row inserted.
            Assert.Equal("VIN002", SQLHelper.ExecuteQuery("select CarVIN from TTempSaveVIN where Id = @id", new[] { new SqlParameter("@id", 2) }, CommandType.Text).Rows[0][0]);

            // Two statements in one batch fill two tables in order; the second table reads the
            // station the schema script left empty.
            DataSet ds = SQLHelper.ExecuteDs("select CarVIN from TTempSaveVIN; select Station1PartID from MaintenanceInfo");
            Assert.Equal(2, ds.Tables.Count);
            Assert.Equal(2, ds.Tables[0].Rows.Count);
            Assert.Equal("empty", ds.Tables[1].Rows[0][0]);

            // Calls on two threads at once keep to their own connection and command.
            Parallel.For(0, 2, thread =>
            {
                // Both threads share the one pooled connection, so each call must give it back
                // before the other thread's wait runs past Connect Timeout.
                for (int i = 0; i < 20; i++)
                {
                    SQLHelper.ExecuteNonQuery("insert into TTempSaveVIN (CarVIN) values ('VIN003')", CommandType.Text);
                    SQLHelper.ExecuteQuery("select CarVIN from TTempSaveVIN", CommandType.Text);
                }
            });
            // The two earlier rows plus 2 threads times 20 inserts make 42.
            Assert.Equal(42, SQLHelper.ExecuteQuery("select CarVIN from TTempSaveVIN", CommandType.Text).Rows.Count);
        }

        [Fact]
        public void StoredProcedures_RunWithTheirParameters()
        {
            // The procedures are created through the text path and then called by name.
            SQLHelper.ExecuteNonQuery("create procedure AddVIN @CarVIN nvarchar(50) as insert into TTempSaveVIN (CarVIN) values (@CarVIN)", CommandType.Text);
            SQLHelper.ExecuteNonQuery("create procedure FindVIN @CarVIN nvarchar(50) as select Id, CarVIN from TTempSaveVIN where CarVIN = @CarVIN", CommandType.Text);
            SQLHelper.ExecuteNonQuery("create procedure AllVINs as select CarVIN from TTempSaveVIN", CommandType.Text);

            // With CommandType.StoredProcedure the name alone is the command text, and the
            // parameters bind to @CarVIN.
            Assert.Equal(1, SQLHelper.ExecuteNonQuery("AddVIN", new[] { new SqlParameter("@CarVIN", "VIN001") }, CommandType.StoredProcedure));
            SQLHelper.ExecuteNonQuery("AddVIN", new[] { new SqlParameter("@CarVIN", "VIN002") }, CommandType.StoredProcedure);
            // RunProcedure names its result table, so the test looks it up as Found.
            DataSet ds = SQLHelper.RunProcedure("FindVIN", new[] { new SqlParameter("@CarVIN", "VIN002") }, "Found");
            Assert.Equal("VIN002", ds.Tables["Found"].Rows.Cast<DataRow>().Single()["CarVIN"]);
            Assert.Equal(2, SQLHelper.ExecuteQuery("AllVINs", CommandType.StoredProcedure).Rows.Count);

            SqlException ex = Assert.Throws<SqlException>(() => SQLHelper.ExecuteQuery("NoSuchProcedure", CommandType.StoredProcedure));
            // 2812 is SQL Server's error for a stored procedure it cannot find, and it reaches the
            // caller as a SqlException.
            Assert.Equal(2812, ex.Number);
        }

        [Fact]
        public void BulkInserts_MapByName_OrByOrdinalWithTheIdentityGenerated()
        {
            DataTable workpieces = Table("WorkpieceID", "DrawerID", "WorkpieceType", "TrayType", "WorkpieceStatus", "WorkpiecePos");
            workpieces.Rows.Add("W1", "D1", "T1", "Tray1", "new", "1");
            // The six columns are mapped by name. With TrayType removed, one mapping finds no
            // source column, and SqlBulkCopy throws InvalidOperationException.
            SQLHelper.TWorkpieceListToSQLServer(workpieces);
            workpieces.Columns.Remove("TrayType");
            Assert.Throws<InvalidOperationException>(() => SQLHelper.TWorkpieceListToSQLServer(workpieces));

            // By ordinal the first column meets Id, whose value the server generates.
            DataTable byOrdinal = Table("Id", "WorkpieceID", "DrawerID", "WorkpieceType", "TrayType", "WorkpieceStatus", "WorkpiecePos");
            byOrdinal.Rows.Add("99", "W2", "D2", "T2", "Tray2", "done", "2");
            SQLHelper.SqlBulkCopyInsert("TWorkpieceList", byOrdinal);

            DataTable stored = SQLHelper.ExecuteQuery("select Id, WorkpieceID, WorkpiecePos from TWorkpieceList order by Id", CommandType.Text);
            // Ids 1 and 2 show that the 99 was dropped, and W2's remaining values kept their
            // positions after it.
            Assert.Equal(new[] { "1 W1 1", "2 W2 2" }, stored.Rows.Cast<DataRow>().Select(r => string.Join(" ", r.ItemArray)));
        }

        [Fact]
        public void AConnectionThatCannotOpen_ShowsItsDialogOnlyOnce_AndTheCommandFails()
        {
            int before = SQLHelper.iFlag;
            // The current flag and connection string are saved, so finally can restore them for
            // the tests that run afterwards.
            string connStr = SQLHelper.connStr;
            // The dialog has been shown once already; no test waits on one.
            SQLHelper.iFlag = 1;
            // Port 1 with Connect Timeout=2 gives a connection that fails to open within two
            // seconds.
            SQLHelper.connStr = "Data Source=127.0.0.1,1;User ID=sa;Password=test;Connect Timeout=2";
            try
            {
                // The failed open reaches the caller as InvalidOperationException, not
                // SqlException, and iFlag staying 1 shows the dialog was not shown again.
                Assert.Throws<InvalidOperationException>(() => dal.SelectTMeasureResultCount());
                Assert.Equal(1, SQLHelper.iFlag);
            }
            finally
            {
                SQLHelper.iFlag = before;
                SQLHelper.connStr = connStr;
            }
        }
    }
}
