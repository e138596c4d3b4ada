/*
 * Reads and writes a SQLite database holding per-item measurement data, per-car measurement
 * results, a tolerance table and a maintenance record that tracks the car IDs at three stations.
 * Queries are built as strings, with values escaped by SqlText, and run through
 * SQLiteHelper.ExecuteDataTable. Most inserts and updates bind SQLiteParameter arrays and go
 * through SQLiteHelper.ExecuteNonQuery. The maintenance record at Id=1 uses the text "empty" to
 * mark a vacant station. updateMaintenceInfo sets one station, updateMaintence1To2 and
 * updateMaintence2To3 shift an ID forward, and updateMaintenceInfoEmpty resets all three. Because
 * 1To2 overwrites station 2 without checking it, calling 2To3 first keeps station 2's ID from
 * being overwritten.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows.Forms;
using System.Data.SQLite;

using System.Windows;
namespace DAL
{
    /// <summary>
    /// Stateless wrapper, so each call opens its own round trip through SQLiteHelper and instances
    /// can be shared freely.
    /// </summary>
    public class TMeasureSQLiteDAL
    {
        /// <summary>
        /// 转义字符串中的单引号，用于拼接到SQL字符串常量中。
        /// </summary>
        private static string SqlText(string value)
        {
            // Doubling each quote keeps the value inside a single-quoted SQL literal, e.g. A'B
            // becomes A''B. A null input returns null, which string concatenation turns into an
            // empty literal ''.
            return value == null ? null : value.Replace("'", "''");
        }

        #region 查询数据

        /// <summary>
        /// Returns every column and row of TMeasureData unfiltered.
        /// </summary>
        public DataTable SelectAllTMeasureData()
        {
            string sql = "select * from   TMeasureData";
            return SQLiteHelper.ExecuteDataTable(sql);
        }

        /// <summary>
        /// 根据车架号检查数据库是否存在相关的数据。
        /// </summary>
        /// <param name="strVIN"></param>
        /// <returns></returns>
        public bool CheckVINExistInDB(string strVIN)
        {
            bool bCheck = false;
            // Matches CarID exactly against TMeasureResult, not the per-item TMeasureData table.
            string sql = "select Id from   TMeasureResult  where CarID = '" + SqlText(strVIN) + "'";
            DataTable dt = SQLiteHelper.ExecuteDataTable(sql);
            int iRowCount = dt.Rows.Count;
            // One matching row gives false and two or more give true, so a car with a single
            // result row counts as absent.
            if (iRowCount >= 2)//由于初始值设为一条，因此这里要大于2
            {
                bCheck = true;
            }
            return bCheck;
        }

        /// <summary>
        /// 根据尺寸和测点名称，返回对应的不同车架号的最近topCount个值。
        /// </summary>
        /// <param name="strMeasureName"></param>
        /// <param name="strSizeName"></param>
        /// <param name="topCount"></param>
        /// <returns></returns>
        public DataTable SelectMeasureValuebyMeasureNameAndSize(string strMeasureName, string strSizeName, int topCount)
        {
            // Both names must match exactly. Rows are sorted newest first by MeasureDate as text
            // and cut to topCount, e.g. topCount 5 returns at most 5 rows. A negative topCount
            // leaves SQLite with no upper bound.
            string sql = "select MeasureValue,NormalValue ,LowerTolVal,UpperTolVal  from TMeasureData where MeasPointName='" + SqlText(strMeasureName) + "' and DimensionName='" + SqlText(strSizeName) + "' order by MeasureDate DESC Limit " + topCount.ToString();
            return SQLiteHelper.ExecuteDataTable(sql);
        }

        /// <summary>
        /// 选择不重复的所有的测点名称
        /// </summary>
        /// <returns></returns>
        public DataTable SelectAllMeasPointName()
        {
            // Lists each measuring point name once, in no guaranteed order.
            string sql = "select distinct MeasPointName from TMeasureData";
            return SQLiteHelper.ExecuteDataTable(sql);
        }

        public DataTable SelectTMeasureDataByCarIDAndTime(string strCarID, string strStartTime, string strEndTime)
        {
            // CarID is a substring match, so an empty strCarID matches every non-null CarID.
            // SqlText escapes only quotes, so % and _ typed by the caller still act as wildcards.
            // The time bounds are inclusive text comparisons, so they must use the same sortable
            // year-first layout as the stored MeasureDate.
            string sql = "select CarID, MeasPointName,DimensionName,NormalValue ,LowerTolVal,UpperTolVal,MeasureValue, MeasureDate, MeasureItemResult from   TMeasureData " +
                         "where CarID like '%" + SqlText(strCarID) + "%' and MeasureDate >= '" + SqlText(strStartTime) + "' and MeasureDate <= '" + SqlText(strEndTime) + "'";
            return SQLiteHelper.ExecuteDataTable(sql);
        }

        public DataTable SelectTMeasureDataByCarIDAndMPN(string strCarID, string strMeaPointName)
        {
            // Both filters are substring matches, so empty arguments return all rows.
            string sql = "select  MeasPointName,DimensionName,LowerTolVal,UpperTolVal,MeasureValue,  MeasureItemResult from   TMeasureData " +
                         "where CarID like '%" + SqlText(strCarID) + "%' and MeasPointName like  '%" + SqlText(strMeaPointName) + "%'";
            return SQLiteHelper.ExecuteDataTable(sql);
        }
        public DataTable SelectAllTMeasureResult()
        {
            // Returns every TMeasureResult row with Result left as its raw integer.
            string sql = "select * from   TMeasureResult";
            return SQLiteHelper.ExecuteDataTable(sql);
        }
        public DataTable SelectTMeasureResultByTime(string strCarID, string strStartTime, string strEndTime)
        {
            // The CASE turns Result 1 into the pass label and any other value, NULL included, into
            // the fail label. CarID and time filtering work as in
            // SelectTMeasureDataByCarIDAndTime.
            string sql = "select CarID,SumMeasureItems,GoodMeasureItems,NoGoodMeasureItems,RejectMeasureItems,FPY,MeasureDate,case Result when 1 then '合格' else '不合格' end as Result from   TMeasureResult  " +
                         "where CarID like '%" + SqlText(strCarID) + "%' and MeasureDate >= '" + SqlText(strStartTime) + "' and MeasureDate <= '" + SqlText(strEndTime) + "'";
            return SQLiteHelper.ExecuteDataTable(sql);
        }

        public string SelectMaintenanceStation3VIN( )
        {
            string sql = "select  Station3PartID from   MaintenanceInfo where Id=1";
            // Rows[0] throws if no row has Id=1. A NULL column becomes an empty string through
            // DBNull.ToString.
            return SQLiteHelper.ExecuteDataTable(sql).Rows[0][0].ToString();
        }

        //公差信息表
        public DataTable SelectAllToleranceByCondition(string strCartType, string strMeaPointName, string strDimensionName)
        {
            // Every filter is a substring match, which suits search screens where any field may be
            // left empty.
            string sql = "select  Id,CarType,MeasurePointName,DimensionName,TolLower,TolUpper,  Remark from   TTolerance " +
                         "where CarType like '%" + SqlText(strCartType) + "%' and MeasurePointName like  '%" + SqlText(strMeaPointName) + "%' and DimensionName like '%" + SqlText(strDimensionName) + "%'";
            return SQLiteHelper.ExecuteDataTable(sql);
        }
        public DataTable SelectOneToleranceByCondition(string strCartType, string strMeaPointName, string strDimensionName)
        {
            // Exact match on all three keys; the result holds only the two tolerance bounds and
            // may be empty.
            string sql = "select TolLower,TolUpper from   TTolerance " +
                         "where CarType = '" + SqlText(strCartType) + "' and MeasurePointName =  '" + SqlText(strMeaPointName) + "' and DimensionName = '" + SqlText(strDimensionName) + "'";
            return SQLiteHelper.ExecuteDataTable(sql);
        }
        public bool CheckMeaPointNameExit(string strCartType, string strMeaPointName, string strDimensionName)
        {
            // Uses the same exact three-key match as SelectOneToleranceByCondition. It returns
            // true when at least one row exists, so duplicates still count as existing.
            string sql = "select  Id,CarType,MeasurePointName,DimensionName,TolLower,TolUpper,  Remark from   TTolerance " +
                         "where CarType = '" + SqlText(strCartType) + "' and MeasurePointName =  '" + SqlText(strMeaPointName) + "' and DimensionName = '" + SqlText(strDimensionName) + "'";
            DataTable dt = SQLiteHelper.ExecuteDataTable(sql);

            if (dt.Rows.Count > 0)//表示测点尺寸存在
                return true;
            else
                return false;

        }

        #endregion

        #region 插入数据
        public int InsertTTolerance(TToleranceModel ttm)
        {
            // The values are bound as parameters rather than concatenated, so no escaping is
            // needed. Id is left for the database to assign.
            string insertsql = @"insert into  TTolerance (CarType,MeasurePointName,DimensionName,TolLower,TolUpper,CreateTime,Remark) values (@CarType,@MeasurePointName,@DimensionName,@TolLower,@TolUpper,@CreateTime,@Remark)";

            SQLiteParameter[] parameters = new SQLiteParameter[]{//Id,CarType,MeasurePointName,DimensionName,TolLower,TolUpper,CreateTime,Remark
                new SQLiteParameter("@CarType",ttm.CarType),
                new SQLiteParameter("@MeasurePointName",ttm.MeasurePointName),
                new SQLiteParameter("@DimensionName",ttm.DimensionName),
                new SQLiteParameter("@TolLower",ttm.TolLower),
                new SQLiteParameter("@TolUpper",ttm.TolUpper),
                new SQLiteParameter("@CreateTime",ttm.CreateTime),
                new SQLiteParameter("@Remark",ttm.Remark)};
            // Returns the count reported by SQLiteHelper.ExecuteNonQuery.
            return SQLiteHelper.ExecuteNonQuery(insertsql, parameters, System.Data.CommandType.Text);

        }

       

        public int InsertTMeasureResultTest()
        {
            // Only CarID is set, so every other bound value is the model's default null.
            TMeasureResultModel tmrm = new TMeasureResultModel();
            tmrm.CarID = "tEST123";
            string insertsql = @"insert into  TMeasureResult (CarID,SumMeasureItems,GoodMeasureItems,NoGoodMeasureItems,RejectMeasureItems,FPY,MeasureDate,Result,Remark) values (@CarID,@SumMeasureItems,@GoodMeasureItems,@NoGoodMeasureItems,@RejectMeasureItems,@FPY,@MeasureDate,@Result,@Remark)";

            SQLiteParameter[] parameters = new SQLiteParameter[]{
                new SQLiteParameter("@CarID",tmrm.CarID),
                new SQLiteParameter("@SumMeasureItems",tmrm.SumMeasureItems),
                new SQLiteParameter("@GoodMeasureItems",tmrm.GoodMeasureItems),
                new SQLiteParameter("@NoGoodMeasureItems",tmrm.NoGoodMeasureItems),
                new SQLiteParameter("@RejectMeasureItems",tmrm.RejectMeasureItems),
                new SQLiteParameter("@FPY",tmrm.FPY),
                new SQLiteParameter("@MeasureDate",tmrm.MeasureDate),
                new SQLiteParameter("@Result",tmrm.Result),
                new SQLiteParameter("@Remark",tmrm.Remark)};
            return SQLiteHelper.ExecuteNonQuery(insertsql, parameters, System.Data.CommandType.Text);

        }
        public int InsertTMeasureResult(TMeasureResultModel tmrm)
        {
            // Each @ name matches a TMeasureResultModel property; CarType is not part of the
            // column list and is not stored.
            string insertsql = @"insert into  TMeasureResult (CarID,SumMeasureItems,GoodMeasureItems,NoGoodMeasureItems,RejectMeasureItems,FPY,MeasureDate,Result,Remark) values (@CarID,@SumMeasureItems,@GoodMeasureItems,@NoGoodMeasureItems,@RejectMeasureItems,@FPY,@MeasureDate,@Result,@Remark)";

            SQLiteParameter[] parameters = new SQLiteParameter[]{
                new SQLiteParameter("@CarID",tmrm.CarID),
                new SQLiteParameter("@SumMeasureItems",tmrm.SumMeasureItems),
                new SQLiteParameter("@GoodMeasureItems",tmrm.GoodMeasureItems),
                new SQLiteParameter("@NoGoodMeasureItems",tmrm.NoGoodMeasureItems),
                new SQLiteParameter("@RejectMeasureItems",tmrm.RejectMeasureItems),
                new SQLiteParameter("@FPY",tmrm.FPY),
                new SQLiteParameter("@MeasureDate",tmrm.MeasureDate),
                new SQLiteParameter("@Result",tmrm.Result),
                new SQLiteParameter("@Remark",tmrm.Remark)};
            return SQLiteHelper.ExecuteNonQuery(insertsql, parameters, System.Data.CommandType.Text);

        }

        public int InsertTMeasureDatabyDataTable(DataTable dt)
        {
            // The ten parameter names follow the TMeasureData columns. How the rows of dt are
            // matched to them is left to SQLiteHelper.ExecuteMutliQuery, whose result is returned.
            string sqlstring = @"INSERT INTO TMeasureData (CarID,MeasPointName,DimensionName,NormalValue,LowerTolVal,UpperTolVal,MeasureValue,MeasureDate,MeasureItemResult,Remark) VALUES (@CarID,@MeasPointName,@DimensionName,@NormalValue,@LowerTolVal,@UpperTolVal,@MeasureValue,@MeasureDate,@MeasureItemResult,@Remark)";
            return SQLiteHelper.ExecuteMutliQuery(sqlstring, dt);
        }
        #endregion

        #region 数据更新
        public int UpdateTTolerance(TToleranceModel ttm)
        {
            // The row is chosen by ttm.Id written into the statement text. Every other column,
            // CreateTime included, is overwritten with the model's values.
            string updatesql = @"update TTolerance set CarType=@CarType,MeasurePointName=@MeasurePointName,DimensionName=@DimensionName,TolLower=@TolLower,TolUpper=@TolUpper,CreateTime=@CreateTime,Remark=@Remark  where Id=" + ttm.Id.ToString();

            SQLiteParameter[] parameters = new SQLiteParameter[]{//Id,CarType,MeasurePointName,DimensionName,TolLower,TolUpper,CreateTime,Remark
                new SQLiteParameter("@Id",ttm.Id),
                new SQLiteParameter("@CarType",ttm.CarType),
                new SQLiteParameter("@MeasurePointName",ttm.MeasurePointName),
                new SQLiteParameter("@DimensionName",ttm.DimensionName),
                new SQLiteParameter("@TolLower",ttm.TolLower),
                new SQLiteParameter("@TolUpper",ttm.TolUpper),
                new SQLiteParameter("@CreateTime",ttm.CreateTime),
                new SQLiteParameter("@Remark",ttm.Remark)};
            return SQLiteHelper.ExecuteNonQuery(updatesql, parameters, System.Data.CommandType.Text);

        }
        #endregion

        #region 维修站信息更新（增三站测量）
        /// <summary>
        ///  将工位1、工位2、工位3的车架号全部置为empty
        /// </summary>
        /// <returns></returns>
        public int updateMaintenceInfoEmpty()
        {
            string strPartID = "empty";
            // The literal "empty" is the marker that updateMaintence1To2 and updateMaintence2To3
            // test for, so this reset makes both shifts return -1 until a station is filled again.
            string sql = @"update MaintenanceInfo set Station1PartID = '" + strPartID + "', Station2PartID = '" + strPartID + "', Station3PartID = '" + strPartID + "'  where Id=1";

            int iEffectedRow = SQLiteHelper.ExecuteNonQuery(sql);

            return iEffectedRow;


        }
        #endregion

        #region 维修站信息更新（增三站测量）
        /// <summary>
        ///  更新工位(iStationNo)中的车架号为(strPartID)，工位号无效时更新工位1
        /// </summary>
        /// <param name="strPartID"></param>
        /// <param name="iStationNo"></param>
        /// <returns></returns>
        public int updateMaintenceInfo(string strPartID, int iStationNo)
        {
            string sql ="";
            // Any station number outside 1 to 3, e.g. 0 or 4, falls to the default and writes
            // station 1.
            switch (iStationNo)
            {
                case 1:
                    sql = @"update MaintenanceInfo set Station1PartID = '" + SqlText(strPartID) + "' where Id=1";
                    break;
                case 2:
                    sql = @"update MaintenanceInfo set Station2PartID = '" + SqlText(strPartID) + "' where Id=1";
                    break;
                case 3:
                    sql = @"update MaintenanceInfo set Station3PartID = '" + SqlText(strPartID) + "' where Id=1";
                    break;
                default:
                     sql = @"update MaintenanceInfo set Station1PartID = '" + SqlText(strPartID) + "' where Id=1";
                    break;
           
            }
          
            int iEffectedRow = SQLiteHelper.ExecuteNonQuery(sql);

            return iEffectedRow;


        }



        public int updateMaintence1To2(out string strCarID)
        {
     
            // Takes the first row returned, with no Id filter, so it relies on MaintenanceInfo
            // holding one row.
            string sqlstr = "Select Station1PartID from MaintenanceInfo";
            string st = SQLiteHelper.ExecuteDataTable(sqlstr).Rows[0][0].ToString();
            // The out value is set before the vacancy check, so the caller sees the station 1 text
            // even when -1 comes back.
            strCarID = st;
            // The test is a case-insensitive substring check, so any ID containing "empty" in any
            // case is treated as vacant.
            if (st.ToLower().Contains("empty"))
            {
                return -1;
            }

            // Copying to station 2 comes before clearing station 1. These are separate statements,
            // so if the second one is not reached the ID sits in both stations rather than being
            // lost.
            int iEffectedRow = SQLiteHelper.ExecuteNonQuery( @"update MaintenanceInfo set Station2PartID = '" + SqlText(st) + "' where Id=1");
            // Pauses the calling thread for 100 ms between the two writes.
            System.Threading.Thread.Sleep(100);
            st = "empty";
            iEffectedRow += SQLiteHelper.ExecuteNonQuery(@"update MaintenanceInfo set Station1PartID = '" + st + "' where Id=1");

            // The sum of both updates, normally 2 when each touches the single row. It is -1 only
            // for a vacant station.
            return iEffectedRow;


        }

        public int updateMaintence2To3(out string strCarID)
        {
            string sqlstr = "Select Station2PartID from MaintenanceInfo";
            // Reads station 2 the same way updateMaintence1To2 reads station 1, taking the first
            // row with no Id filter.
            string st = SQLiteHelper.ExecuteDataTable(sqlstr).Rows[0][0].ToString();
            strCarID = st;
            if (st.ToLower().Contains("empty"))
            {
                return -1;
            }

            // Station 3 is overwritten unconditionally, so any ID already there is replaced.
            int iEffectedRow = SQLiteHelper.ExecuteNonQuery(@"update MaintenanceInfo set Station3PartID = '" + SqlText(st) + "' where Id=1");
            System.Threading.Thread.Sleep(100);
            st = "empty";
            iEffectedRow += SQLiteHelper.ExecuteNonQuery(@"update MaintenanceInfo set Station2PartID = '" + st + "' where Id=1");

            return iEffectedRow;
        }

        #endregion

        #region 数据删除
        public int DeleteOneTolerance(string strObjIDPk)
        {
            // The Id arrives as a string and is bound as a parameter. An Id with no matching row
            // deletes nothing.
            string sql = "delete from TTolerance where Id = @Id";
            SQLiteParameter[] parameters = new SQLiteParameter[]{
                new SQLiteParameter("@Id",strObjIDPk)};
            int iEffectedRow = SQLiteHelper.ExecuteNonQuery(sql, parameters, System.Data.CommandType.Text);
            return iEffectedRow;
        }
        #endregion
    }
}
