using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using DAL;
using Xunit;

namespace DAL.Tests
{
    /// <summary>
    /// Each test starts the SQL Server stand-in of stubs/ on a free port over a new database file,
    /// points SQLHelper at it and applies sql/SqlServer.sql, as a DBA's script would be run.
    /// </summary>
    public class MSSQLDALTests : IDisposable
    {
        private readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        private readonly TMeasureMSSQLDAL dal = new TMeasureMSSQLDAL();

        public MSSQLDALTests()
        {
            int port = SqlServerStandIn.Program.Start(0, file);
            SQLHelper.connStr = "Data Source=127.0.0.1," + port + ";Initial Catalog=Measure;User ID=sa;Password=test;";
            SQLHelper.ExecuteNonQuery(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sql", "SqlServer.sql")), CommandType.Text);
        }

        public void Dispose()
        {
            SqlConnection.ClearAllPools();
            File.Delete(file);
        }

        private int InsertResult(string vin, string date, int result = 1)
        {
            return dal.InsertTMeasureResult(new TMeasureResultModel { CarID = vin, CarType = "A1", SumMeasureItems = 2, GoodMeasureItems = 2, NoGoodMeasureItems = 0, RejectMeasureItems = 0, FPY = "100%", MeasureDate = date, Result = result, Remark = "" });
        }

        private static TToleranceModel Tolerance(string point, double lower)
        {
            return new TToleranceModel { CarType = "A1", MeasurePointName = point, DimensionName = "X", TolLower = lower, TolUpper = 1, CreateTime = "2026-01-01", Remark = "" };
        }

        private static string[] Column(DataTable dt, string name)
        {
            return dt.Rows.Cast<DataRow>().Select(r => r[name].ToString()).ToArray();
        }

        [Fact]
        public void VehicleResults_AreStoredCountedAndSelected()
        {
            for (int day = 1; day <= 7; day++)
            {
                Assert.Equal(1, InsertResult("VIN00" + day, "2026-01-0" + day, day % 2));
            }

            Assert.Equal(7, dal.SelectTMeasureResultCount());
            Assert.Equal("VIN002", dal.SelectNo6MeasureResult());
            Assert.Equal("VIN007", dal.SelectNewestTMeasureResult().Rows.Cast<DataRow>().Single()["CarID"]);
            Assert.Equal(7, dal.SelectAllTMeasureResult().Rows.Count);
            DataTable byTime = dal.SelectTMeasureResultByTime("VIN", "2026-01-02", "2026-01-03");
            Assert.Equal(new[] { "不合格", "合格" }, Column(byTime, "Result"));
            Assert.Equal("A1", dal.SelectCarTypeByVIN("VIN001"));
            Assert.Equal("unknown", dal.SelectCarTypeByVIN("VIN999"));
        }

        [Fact]
        public void CheckVINExistInDB_NeedsTwoRows_WhileCheckMRVINExistOrNotByVIN_WantsExactlyOne()
        {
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
            SqlException ex = Assert.Throws<SqlException>(() => dal.InsertTMeasureResult(new TMeasureResultModel { CarID = "VIN001" }));

            Assert.Equal(8178, ex.Number);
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
            changed.Id = Convert.ToInt32(dal.SelectAllToleranceByCondition("A", "P1", "").Rows[0]["Id"]);
            Assert.Equal(1, dal.UpdateTTolerance(changed));
            Assert.Equal(-2.0, dal.SelectOneToleranceByCondition("A1", "P1", "X").Rows[0]["TolLower"]);
            Assert.Equal(-1.0, dal.SelectOneToleranceByCondition("A1", "P2", "X").Rows[0]["TolLower"]);

            Assert.Equal(1, dal.DeleteOneTolerance(changed.Id.ToString()));
            Assert.Equal(new[] { "P2" }, Column(dal.SelectAllToleranceByCondition("", "", ""), "MeasurePointName"));
        }

        [Fact]
        public void TemporaryVINs_AreFoundBySuffix_AndDeleted()
        {
            Assert.Equal(1, dal.InsertVIN("LSVAB12345"));
            Assert.Equal("LSVAB12345", dal.SelectVINByCSVVIN("12345"));
            Assert.Equal("NoFind", dal.SelectVINByCSVVIN("LSVAB"));

            dal.InsertVIN("LSVCD12345");
            Assert.Equal("NoFind", dal.SelectVINByCSVVIN("12345"));
            Assert.Equal(1, dal.DeleteOneTTempVIN("LSVAB12345"));
            Assert.Equal("LSVCD12345", dal.SelectVINByCSVVIN("12345"));
        }

        [Fact]
        public void RepairStations_HoldAVINEach()
        {
            Assert.Equal(1, dal.updateMaintenceInfo("VIN003", 3));
            Assert.Equal(1, dal.updateMaintenceInfo("VIN007", 7));
            Assert.Equal("VIN003", dal.SelectMaintenanceStationVINbyStationNo(3));
            Assert.Equal("VIN007", dal.SelectMaintenanceStation7VIN());

            Assert.Equal(1, dal.updateMaintenceInfoEmpty());
            Assert.Equal("empty", dal.SelectMaintenanceStation7VIN());
        }

        [Fact]
        public void Stations_OutsideOneToSeven_AndNull_ReadAsEmpty_AndAnUpdateDefaultsToStation1()
        {
            dal.updateMaintenceInfo("VIN009", 9);
            Assert.Equal("VIN009", dal.SelectMaintenanceStationVINbyStationNo(1));
            Assert.Equal("empty", dal.SelectMaintenanceStationVINbyStationNo(0));
            Assert.Equal("empty", dal.SelectMaintenanceStationVINbyStationNo(8));

            SQLHelper.ExecuteNonQuery("update MaintenanceInfo set Station4PartID = NULL where Id=1", CommandType.Text);
            Assert.Equal("empty", dal.SelectMaintenanceStationVINbyStationNo(4));
        }

        [Fact]
        public void SelectTMeasureDataByCarIDAndMPN_MatchesThePointNameCaseSensitively()
        {
            SQLHelper.ExecuteNonQuery("insert into TMeasureData (CarID, MeasPointName, DimensionName, MeasureValue) values ('VIN001', 'P1', 'X', '0.1')", CommandType.Text);
            SQLHelper.ExecuteNonQuery("insert into TMeasureData (CarID, MeasPointName, DimensionName, MeasureValue) values ('VIN001', 'p1', 'X', '0.2')", CommandType.Text);

            Assert.Equal(new[] { "0.1" }, Column(dal.SelectTMeasureDataByCarIDAndMPN("vin001", "P1"), "MeasureValue"));
            Assert.Equal(new[] { "p1" }, Column(dal.SelectMeasureItems("VIN", "p"), "MeasPointName"));
        }
    }
}
