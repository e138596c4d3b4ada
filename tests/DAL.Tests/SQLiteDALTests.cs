/*
 * Runs TMeasureSQLiteDAL against a fresh SQLite file per test, checking measured values, vehicle
 * results, tolerances and moves between repair stations. The constructor points the static
 * SQLiteHelper.connStr at the new file and applies the schema before any DAL call, and Dispose
 * deletes the file. Unlike the SQL Server DAL, the bulk insert here returns the number of rows
 * written, and an insert with properties left unset still succeeds.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using DAL;
using Xunit;

namespace DAL.Tests
{
    /// <summary>
    /// Each test gets a new SQLite file with sql/SQLite.sql applied, as the host program does.
    /// </summary>
    public class SQLiteDALTests : IDisposable
    {
        /// <summary>
        /// A new file name per test instance keeps each test's data apart.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        private readonly TMeasureSQLiteDAL dal = new TMeasureSQLiteDAL();

        public SQLiteDALTests()
        {
            SQLiteHelper.connStr = "Data Source=" + file;
            // The schema script leaves the repair stations reading empty, which the free-station
            // test relies on without clearing first.
            SQLiteHelper.ExecuteNonQuery(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sql", "SQLite.sql")));
        }

        public void Dispose()
        {
            File.Delete(file);
        }

        private static DataTable Values(string vin, string date, params string[] pointValue)
        {
            DataTable dt = new DataTable();
            foreach (string col in new[] { "CarID", "MeasPointName", "DimensionName", "NormalValue", "LowerTolVal", "UpperTolVal", "MeasureValue", "MeasureDate", "MeasureItemResult", "Remark" })
            {
                dt.Columns.Add(col);
            }
            // pointValue holds point and value pairs, so its length must be even. Each pair
            // becomes one row with dimension X, limits -1 and 1 and result OK.
            for (int i = 0; i < pointValue.Length; i += 2)
            {
                dt.Rows.Add(vin, pointValue[i], "X", "0", "-1", "1", pointValue[i + 1], date, "OK", "");
            }
            return dt;
        }

        private static TToleranceModel Tolerance(string point, double lower)
        {
            return new TToleranceModel { CarType = "A1", MeasurePointName = point, DimensionName = "X", TolLower = lower, TolUpper = 1, CreateTime = "2026-01-01" };
        }

        private int InsertResult(string vin, string date, int? result)
        {
            // Result is nullable here so a test can store a null result. CarType and Remark stay
            // unset, and the insert still reports one row.
            return dal.InsertTMeasureResult(new TMeasureResultModel { CarID = vin, SumMeasureItems = 2, GoodMeasureItems = 2, NoGoodMeasureItems = 0, RejectMeasureItems = 0, FPY = "100%", MeasureDate = date, Result = result });
        }

        [Fact]
        public void MeasuredValues_AreStoredFromADataTable_AndReadBack()
        {
            // The insert returns the rows it wrote: 2, then 1.
            Assert.Equal(2, dal.InsertTMeasureDatabyDataTable(Values("VIN001", "2026-01-01 08:00:00", "P1", "0.1", "P2", "0.2")));
            Assert.Equal(1, dal.InsertTMeasureDatabyDataTable(Values("VIN002", "2026-01-02 08:00:00", "P1", "0.3")));

            Assert.Equal(3, dal.SelectAllTMeasureData().Rows.Count);
            Assert.Equal(new[] { "P1", "P2" }, dal.SelectAllMeasPointName().Rows.Cast<DataRow>().Select(r => r[0].ToString()).OrderBy(s => s));
            // Equal bounds at the exact timestamp keep both VIN001 rows. VIN00 matches both VINs
            // by part, but only VIN001 carries that time.
            Assert.Equal(2, dal.SelectTMeasureDataByCarIDAndTime("VIN00", "2026-01-01 08:00:00", "2026-01-01 08:00:00").Rows.Count);
            // 001, taken from the end of VIN001, still finds it, so the car id matches anywhere in
            // the value.
            DataTable byPoint = dal.SelectTMeasureDataByCarIDAndMPN("001", "P2");
            Assert.Equal("0.2", byPoint.Rows.Cast<DataRow>().Single()["MeasureValue"].ToString());
            // Newest first, at most topCount rows.
            DataTable newest = dal.SelectMeasureValuebyMeasureNameAndSize("P1", "X", 1);
            Assert.Equal("0.3", newest.Rows.Cast<DataRow>().Single()["MeasureValue"].ToString());
        }

        [Fact]
        public void VehicleResults_AreStoredAndSelected()
        {
            Assert.Equal(1, InsertResult("VIN001", "2026-01-01 08:00:00", 1));
            // The test row goes in with CarID tEST123 and no result, so its Result reads as
            // DBNull.
            Assert.Equal(1, dal.InsertTMeasureResultTest());

            DataTable all = dal.SelectAllTMeasureResult();
            Assert.Equal(new[] { "VIN001", "tEST123" }, all.Rows.Cast<DataRow>().Select(r => r["CarID"].ToString()));
            Assert.Equal(DBNull.Value, all.Rows[1]["Result"]);
        }

        [Fact]
        public void SelectTMeasureResultByTime_LabelsResults_WithInclusiveBounds()
        {
            InsertResult("VIN001", "2026-01-01", 1);
            InsertResult("VIN002", "2026-01-02", 0);
            InsertResult("VIN003", "2026-01-03", null);
            InsertResult("VIN004", "2026-01-04", 1);

            // Both bounds are inclusive, so the first and third days are in and VIN004 on the
            // fourth is out. Result 1 gets the first label, while 0 and null share the other.
            DataTable dt = dal.SelectTMeasureResultByTime("VIN", "2026-01-01", "2026-01-03");

            Assert.Equal(new[] { "VIN001 合格", "VIN002 不合格", "VIN003 不合格" }, dt.Rows.Cast<DataRow>().Select(r => r["CarID"] + " " + r["Result"]));
        }

        [Fact]
        public void CheckVINExistInDB_NeedsTwoResultRows()
        {
            InsertResult("VIN001", "2026-01-01", 1);
            // One row reads as not existing; only a second row for the same VIN makes it true.
            Assert.False(dal.CheckVINExistInDB("VIN001"));
            InsertResult("VIN001", "2026-01-02", 1);
            Assert.True(dal.CheckVINExistInDB("VIN001"));
        }

        [Fact]
        public void Tolerances_AreInsertedSelectedUpdatedAndDeleted_TouchingOnlyTheirRow()
        {
            Assert.False(dal.CheckMeaPointNameExit("A1", "P1", "X"));
            Assert.Equal(1, dal.InsertTTolerance(Tolerance("P1", -1)));
            Assert.Equal(1, dal.InsertTTolerance(Tolerance("P2", -1)));
            Assert.True(dal.CheckMeaPointNameExit("A1", "P1", "X"));

            TToleranceModel changed = Tolerance("P1", -2);
            // Single() checks that A and P1 narrow the search to one row.
            changed.Id = Convert.ToInt32(dal.SelectAllToleranceByCondition("A", "P1", "").Rows.Cast<DataRow>().Single()["Id"]);
            Assert.Equal(1, dal.UpdateTTolerance(changed));
            Assert.Equal(new[] { -2.0, -1.0 }, dal.SelectAllToleranceByCondition("", "", "").Rows.Cast<DataRow>().Select(r => Convert.ToDouble(r["TolLower"])));
            Assert.Equal(-2.0, Convert.ToDouble(dal.SelectOneToleranceByCondition("A1", "P1", "X").Rows[0]["TolLower"]));

            Assert.Equal(1, dal.DeleteOneTolerance(changed.Id.ToString()));
            Assert.Equal(new[] { "P2" }, dal.SelectAllToleranceByCondition("", "", "").Rows.Cast<DataRow>().Select(r => r["MeasurePointName"].ToString()));
        }

        [Fact]
        public void RepairStations_MoveAVehicleFrom1To2To3()
        {
            // Clearing reports one row, and the vehicle then enters station 1.
            Assert.Equal(1, dal.updateMaintenceInfoEmpty());
            Assert.Equal(1, dal.updateMaintenceInfo("VIN001", 1));
            string vin;

            // A successful move returns 2 and hands back the moved VIN through the out parameter.
            Assert.Equal(2, dal.updateMaintence1To2(out vin));
            Assert.Equal("VIN001", vin);
            Assert.Equal(2, dal.updateMaintence2To3(out vin));
            Assert.Equal("VIN001", dal.SelectMaintenanceStation3VIN());
        }

        [Fact]
        public void MovingFromAFreeStation_ReturnsMinusOne_AndInvalidStationWritesStation1()
        {
            string vin;
            // From a free station a move returns -1 and sets vin to empty, and the same holds for
            // moving from 2 to 3.
            Assert.Equal(-1, dal.updateMaintence1To2(out vin));
            Assert.Equal("empty", vin);
            Assert.Equal(-1, dal.updateMaintence2To3(out vin));

            // Station 9 falls back to station 1, so the next move from 1 to 2 carries VIN009,
            // while station 3 stays empty.
            dal.updateMaintenceInfo("VIN009", 9);
            Assert.Equal(2, dal.updateMaintence1To2(out vin));
            Assert.Equal("VIN009", vin);
            Assert.Equal("empty", dal.SelectMaintenanceStation3VIN());
        }
    }
}
