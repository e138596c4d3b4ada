using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Data.SqlClient;
using System.Linq;
using DAL;

namespace Example
{
    /// <summary>
    /// Does the host program's part: points the DAL at a database, stores a vehicle's measurement
    /// and reads it back. Usage: Example.exe SQLITE_FILE [SQLSERVER_CONNECTION_STRING]
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: Example.exe SQLITE_FILE [SQLSERVER_CONNECTION_STRING]");
                return 2;
            }
            RunSQLite(args[0]);
            if (args.Length > 1)
            {
                RunSqlServer(args[1]);
            }
            return 0;
        }

        private static string Schema(string name)
        {
            return File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sql", name));
        }

        /// <summary>
        /// Ten measured values of point P1, dimension X, for one vehicle.
        /// </summary>
        private static DataTable MeasuredValues(string vin, string date)
        {
            DataTable dt = new DataTable();
            foreach (string col in new[] { "CarID", "CarType", "MeasPointName", "DimensionName", "NormalValue", "LowerTolVal",
                                           "UpperTolVal", "MeasureValue", "MeasureItemResult", "MeasureDate", "Remark" })
            {
                dt.Columns.Add(col);
            }
            Random rnd = new Random();
            for (int i = 0; i < 10; i++)
            {
                double value = Math.Round(rnd.NextDouble() * 0.8 - 0.4, 3);
                dt.Rows.Add(vin, "A1", "P1", "X", "0", "-0.5", "0.5", value.ToString(), "OK", date, "");
            }
            return dt;
        }

        private static void Print(string title, DataTable dt)
        {
            Console.WriteLine(title + ": " + dt.Rows.Count + " row(s)");
            foreach (DataRow row in dt.Rows)
            {
                Console.WriteLine("  " + string.Join(" | ", row.ItemArray));
            }
        }

        private static void RunSQLite(string file)
        {
            bool isNew = !File.Exists(file);
            SQLiteHelper.connStr = "Data Source=" + file;
            if (isNew)
            {
                SQLiteHelper.ExecuteNonQuery(Schema("SQLite.sql"));
            }
            TMeasureSQLiteDAL dal = new TMeasureSQLiteDAL();
            string vin = "LSV" + DateTime.Now.ToString("yyyyMMddHHmmss");
            string date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            if (!dal.CheckMeaPointNameExit("A1", "P1", "X"))
            {
                dal.InsertTTolerance(new TToleranceModel { CarType = "A1", MeasurePointName = "P1", DimensionName = "X", TolLower = -0.5, TolUpper = 0.5, CreateTime = date });
            }
            Console.WriteLine("measured values stored: " + dal.InsertTMeasureDatabyDataTable(MeasuredValues(vin, date)));
            dal.InsertTMeasureResult(new TMeasureResultModel { CarID = vin, SumMeasureItems = 10, GoodMeasureItems = 10, NoGoodMeasureItems = 0, RejectMeasureItems = 0, FPY = "100%", MeasureDate = date, Result = 1 });

            dal.updateMaintenceInfoEmpty();
            dal.updateMaintenceInfo(vin, 1);
            string moved;
            dal.updateMaintence1To2(out moved);
            dal.updateMaintence2To3(out moved);
            Console.WriteLine("station 3 holds: " + dal.SelectMaintenanceStation3VIN());

            Print("tolerance A1/P1/X", dal.SelectOneToleranceByCondition("A1", "P1", "X"));
            Print("result of " + vin, dal.SelectTMeasureResultByTime(vin, "0000", "9999"));
            Print("measured values of " + vin, dal.SelectTMeasureDataByCarIDAndMPN(vin, "P1"));
            PrintStatistics(dal.SelectMeasureValuebyMeasureNameAndSize("P1", "X", 100), 0.5, -0.5);
        }

        private static void RunSqlServer(string connStr)
        {
            SQLHelper.connStr = connStr;
            try
            {
                SQLHelper.ExecuteQuery("select COUNT(*) from MaintenanceInfo", CommandType.Text);
            }
            catch (SqlException)
            {
                // A new database has no tables yet.
                SQLHelper.ExecuteNonQuery(Schema("SqlServer.sql"), CommandType.Text);
            }
            TMeasureMSSQLDAL dal = new TMeasureMSSQLDAL();
            string vin = "LSV" + DateTime.Now.ToString("yyyyMMddHHmmss");
            string date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            Console.WriteLine("SQL Server:");

            dal.InsertTMeasureResult(new TMeasureResultModel { CarID = vin, CarType = "A1", SumMeasureItems = 10, GoodMeasureItems = 10, NoGoodMeasureItems = 0, RejectMeasureItems = 0, FPY = "100%", MeasureDate = date, Result = 1, Remark = "" });
            Print("newest result", dal.SelectNewestTMeasureResult());
            // 1 when the bulk copy succeeded, -1 after its error dialog.
            Console.WriteLine("bulk insert of measured values: " + dal.InsertTMeasureDatabyDataTable(MeasuredValues(vin, date)) +
                              ", read back: " + dal.SelectTMeasureDataByVIN(vin).Rows.Count + " row(s)");
            Console.WriteLine("results stored: " + dal.SelectTMeasureResultCount() + ", car type of " + vin + ": " + dal.SelectCarTypeByVIN(vin));

            if (!dal.CheckMeaPointNameExit("A1", "P1", "X"))
            {
                dal.InsertTTolerance(new TToleranceModel { CarType = "A1", MeasurePointName = "P1", DimensionName = "X", TolLower = -0.5, TolUpper = 0.5, CreateTime = date, Remark = "" });
            }
            Print("tolerance A1/P1/X", dal.SelectOneToleranceByCondition("A1", "P1", "X"));
            if (!dal.CheckRangeNameExit("A1", "R1"))
            {
                dal.InsertNewRange(new TRangeModel { CarType = "A1", RangeName = "R1", RangePoint = "P1", RangeLower = -1, RangeUpper = 1, CreateTime = date, Remark = "" });
            }
            Print("ranges of A1", dal.SelectRangeByCarType("A1"));

            dal.updateMaintenceInfoEmpty();
            for (int station = 1; station <= 7; station++)
            {
                if (station > 1)
                {
                    dal.updateMaintenceInfo("empty", station - 1);
                }
                dal.updateMaintenceInfo(vin, station);
                Console.WriteLine("station " + station + " holds: " + dal.SelectMaintenanceStationVINbyStationNo(station) +
                                  (station > 1 ? ", station " + (station - 1) + ": " + dal.SelectMaintenanceStationVINbyStationNo(station - 1) : ""));
            }
        }

        private static void PrintStatistics(DataTable values, double usl, double lsl)
        {
            List<string> data = values.Rows.Cast<DataRow>().Select(r => r["MeasureValue"].ToString()).ToList();
            Console.WriteLine("P1/X over the " + data.Count + " newest values:");
            // GetCpList and GetPpList trim the list they are given, so each gets its own copy.
            Console.WriteLine("  Cp, CpkUpp, CpkLow, Cpk: " + string.Join(", ", CpCpkHelper.GetCpList(data.ToList(), usl, lsl).Select(v => v.ToString("0.###"))));
            Console.WriteLine("  Pp, PpkLow, PpkUpp, Ppk: " + string.Join(", ", CpCpkHelper.GetPpList(data.ToList(), usl, lsl).Select(v => v.ToString("0.###"))));
            foreach (KeyValuePair<string, string> bin in CpCpkHelper.GetHistogramData(data.Select(double.Parse).ToList()))
            {
                Console.WriteLine("  histogram " + bin.Key + ": " + bin.Value);
            }
        }
    }
}
