/*
 * Reads and writes car measurement results, per-point measurement data, tolerance and range
 * limits, a temporary VIN list and a single maintenance row through the static SQLHelper methods.
 * Lookups build SQL text by concatenation: string inputs go through SqlText first and integers
 * through ToString. They return DataTables or single values, with sentinel strings such as
 * "NoFind", "unknown" or "empty" when the row count is not the one expected. Inserts, deletes and
 * most updates pass SqlParameter arrays instead. The class keeps no state, and each method makes
 * at most one SQLHelper call. The MaintenanceInfo row with Id 1 holds one part ID per station 1 to
 * 7; one method clears all seven to the text "empty" and another sets one station at a time.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace DAL
{
    /// <summary>
    /// Holds no fields, so any instance behaves the same and calls need no set order; all database
    /// access goes through SQLHelper.
    /// </summary>
    public class TMeasureMSSQLDAL
    {
        /// <summary>
        /// Doubles every single quote so that a value placed between quotes in the SQL text stays
        /// one literal: "AB'C" becomes "AB''C". Null returns null, and C# string concatenation
        /// turns that into nothing, so the query then compares against ''.
        /// </summary>
        private static string SqlText(string strValue)
        {
            return strValue == null ? null : strValue.Replace("'", "''");
        }

        //Select
        public int SelectTMeasureResultCount()
        {
            // COUNT(*) without GROUP BY yields exactly one row even on an empty table, so
            // Rows[0][0] is always present; the value is read through ToString and int.Parse
            // rather than a cast.
            DataTable dt = SQLHelper.ExecuteQuery("select COUNT(*) from TMeasureResult", CommandType.Text);
            int iTMeasureResultCount = int.Parse(dt.Rows[0][0].ToString());
            return iTMeasureResultCount;
        }
        public string SelectNo6MeasureResult()
        {
            // Rows[5] is the sixth newest row by MeasureDate; with fewer than six rows in
            // TMeasureResult the indexer throws. Where MeasureDate values tie, the server decides
            // which row comes sixth.
            string strNo6Result = SQLHelper.ExecuteQuery("select top 6 CarID from TMeasureResult order by MeasureDate desc", CommandType.Text).Rows[5][0].ToString();
            return strNo6Result;
        }
        public DataTable SelectNewestTMeasureResult()
        {
            // top(1) with descending MeasureDate gives at most the single latest row; an empty
            // table returns a DataTable with no rows, so callers must check Rows.Count.
            DataTable dt = SQLHelper.ExecuteQuery("select top(1) Id,CarID,MeasureDate,Remark from TMeasureResult order by MeasureDate DESC", CommandType.Text);
            return dt;
        }
        public DataTable SelectTMeasureDataByVIN( string strVIN)
        {
            // Exact CarID match returning every column, in no set order.
            DataTable dt = SQLHelper.ExecuteQuery("select * from TMeasureData where CarID ='" + SqlText(strVIN) + "'", CommandType.Text);
            return dt;
        }
        /// <summary>
        /// strDimensionName defaults to "G", so a caller that names only the car and the point
        /// reads the G dimension.
        /// </summary>
        public string SelectOneMeasureValueByCondition(string strCarID, string strMeaPointName, string strDimensionName = "G")
        {
            DataTable dt = SQLHelper.ExecuteQuery("select MeasureValue from   TMeasureData where CarID = '" + SqlText(strCarID) + "' and MeasPointName =  '" + SqlText(strMeaPointName) + "' and DimensionName = '"+ SqlText(strDimensionName) +"'", CommandType.Text);
            // Exactly one row is required: zero rows and duplicate rows both give "NoFind", so the
            // caller cannot tell a missing value from an ambiguous one. A NULL MeasureValue comes
            // back as an empty string through ToString.
            if(dt.Rows.Count == 1)
            {
                return dt.Rows[0][0].ToString();
            }
            else
            {
                return "NoFind";
            }
            
        }
        public bool CheckVINExistInDB(string strVIN)
        {
            bool bCheck = false;
            // The threshold is two rows: a VIN stored once in TMeasureResult gives false, and
            // twice or more gives true. CheckMRVINExistOrNotByVIN, by contrast, returns 1 only for
            // exactly one row.
            if(SQLHelper.ExecuteQuery("select Id from   TMeasureResult  where CarID = '" + SqlText(strVIN) + "'", CommandType.Text).Rows.Count >= 2)
            {
                bCheck = true;
            }
            return bCheck;
        }
        public string SelectCarTypeByVIN(string strVIN)
        {
            DataTable dt = SQLHelper.ExecuteQuery("select CarType from   TMeasureResult  where CarID = '" + SqlText(strVIN) + "'", CommandType.Text);
            // As with SelectOneMeasureValueByCondition, zero rows and several rows both yield
            // "unknown".
            if (dt.Rows.Count == 1)
            {
                return dt.Rows[0][0].ToString();
            }
            else
            {
                return "unknown";
            }
            
        }
        public DataTable SelectMeasureValuebyMeasureNameAndSize(string strMeasureName, string strSizeName, int topCount)
        {
            // topCount is an int, so only digits enter the text: 20 gives "select top 20". Rows
            // come newest first by MeasureDate across all cars, so the table holds the latest
            // readings for that point and dimension.
            return SQLHelper.ExecuteQuery("select top "+ topCount.ToString() +" MeasureValue,NormalValue ,LowerTolVal,UpperTolVal  from TMeasureData where MeasPointName='"+ SqlText(strMeasureName) + "' and DimensionName='"+ SqlText(strSizeName) + "' order by MeasureDate DESC ", CommandType.Text);
        }
        public DataTable SelectAllMeasPointName()
        {
            
            // Each point name appears once, whatever the number of cars measured.
            return SQLHelper.ExecuteQuery("select distinct MeasPointName from TMeasureData", CommandType.Text);
        }

        public DataTable SelectTMeasureDataByCarIDAndTime(string strCarID,string strStartTime, string strEndTime)
        {
            // CarID is matched with like '%...%', so part of an ID matches anywhere and an empty
            // string matches every non-null CarID. Both time bounds are inclusive and are placed
            // as quoted literals, so how they compare depends on the type of the MeasureDate
            // column.
            DataTable dt = SQLHelper.ExecuteQuery("select CarID, MeasPointName,DimensionName,NormalValue ,LowerTolVal,UpperTolVal,MeasureValue, MeasureDate, MeasureItemResult from   TMeasureData where CarID like '%" +
                                                  SqlText(strCarID) + "%' and MeasureDate >= '" + SqlText(strStartTime) + "' and MeasureDate <= '" + SqlText(strEndTime) + "'", CommandType.Text);
            return dt;
        }
        public DataTable SelectTMeasureDataByCarIDAndMPN(string strCarID, string strMeaPointName)
        {
            // The COLLATE clause applies only to the MeasPointName like; that collation is case
            // sensitive, accent insensitive and width sensitive, so "ab" does not match "AB". The
            // CarID filter keeps the column's own collation.
            DataTable dt = SQLHelper.ExecuteQuery("select  MeasPointName,DimensionName,LowerTolVal,UpperTolVal,MeasureValue,  MeasureItemResult,Remark from   TMeasureData where CarID like '%" +
                                                  SqlText(strCarID) + "%' and MeasPointName like  '%" + SqlText(strMeaPointName) + "%' COLLATE Chinese_PRC_CS_AI_WS ", CommandType.Text);
            return dt;
        }

        public DataTable SelectMeasureItems(string strCarID, string strMeaPointName)
        {
            // Same filters as SelectTMeasureDataByCarIDAndMPN, but each matching point name is
            // returned once instead of one row per dimension.
            DataTable dt = SQLHelper.ExecuteQuery("select  distinct MeasPointName from   TMeasureData where CarID like '%" +
                                                  SqlText(strCarID) + "%' and MeasPointName like  '%" + SqlText(strMeaPointName) + "%' COLLATE Chinese_PRC_CS_AI_WS ", CommandType.Text);
            return dt;
        }

        public DataTable SelectAllTMeasureResult()
        {
            // Every row and column of TMeasureResult, unfiltered and unordered.
            DataTable dt = SQLHelper.ExecuteQuery("select * from   TMeasureResult", CommandType.Text);
            return dt;
        }
        public DataTable SelectTMeasureResultByTime(string strCarID, string strStartTime, string strEndTime)
        {
            // The numeric Result column becomes one of two text labels: 1 gives the first, and any
            // other value, NULL included, gives the second. The CarID substring match and the
            // inclusive time bounds work as in SelectTMeasureDataByCarIDAndTime.
            DataTable dt = SQLHelper.ExecuteQuery("select CarID,SumMeasureItems,GoodMeasureItems,NoGoodMeasureItems,RejectMeasureItems,FPY,MeasureDate,case Result when 1 then '合格' else '不合格' end as Result from   " +
                                                  "TMeasureResult  where CarID like '%" + SqlText(strCarID) + "%' and MeasureDate >= '" + SqlText(strStartTime) + "' and MeasureDate <= '" + SqlText(strEndTime) + "'", CommandType.Text);
            return dt;
        }
        public string SelectMaintenanceStation7VIN()
        {
            // Reads station 7 of row Id=1. Unlike the numbered variant, a NULL here comes back as
            // an empty string through ToString, not "empty", and a missing row makes Rows[0]
            // throw.
            DataTable dt = SQLHelper.ExecuteQuery("select  Station7PartID from   MaintenanceInfo where Id=1", CommandType.Text);
            return dt.Rows[0][0].ToString();
        }
        public string SelectMaintenanceStationVINbyStationNo(int sno)
        {
            // An empty string marks that no case matched, and the check below tests for it.
            string strsql = "";
            // Only 1 to 7 pick a column; a column name cannot be a parameter, so each case holds
            // the full statement.
            switch (sno)
            {
                case 1:
                    strsql = "select  Station1PartID from   MaintenanceInfo where Id=1";
                    break;
                case 2:
                    strsql = "select  Station2PartID from   MaintenanceInfo where Id=1";
                    break;
                case 3:
                    strsql = "select  Station3PartID from   MaintenanceInfo where Id=1";
                    break;
                case 4:
                    strsql = "select  Station4PartID from   MaintenanceInfo where Id=1";
                    break;
                case 5:
                    strsql = "select  Station5PartID from   MaintenanceInfo where Id=1";
                    break;
                case 6:
                    strsql = "select  Station6PartID from   MaintenanceInfo where Id=1";
                    break;
                case 7:
                    strsql = "select  Station7PartID from   MaintenanceInfo where Id=1";
                    break;
            }
            // Numbers outside 1 to 7 return "empty" without querying. This is the same text
            // updateMaintenceInfoEmpty writes, so an unknown station, a NULL column and a cleared
            // slot all read alike.
            if(strsql == "")
            {
                return "empty";
            }
            else
            {
                DataTable dt = SQLHelper.ExecuteQuery(strsql, CommandType.Text);
                // A SQL NULL arrives in a DataTable cell as DBNull.Value, which is why that is
                // tested alongside null.
                if (dt.Rows[0][0] == null || dt.Rows[0][0] == DBNull.Value)
                {
                    return "empty";
                }
                else
                {
                    return dt.Rows[0][0].ToString();
                }
                
            }

            
        }
        public DataTable SelectAllToleranceByCondition(string strCartType, string strMeaPointName, string strDimensionName)
        {
            // Every filter is a substring like, so empty strings list every tolerance;
            // SelectOneToleranceByCondition uses exact equality on the same columns instead.
            DataTable dt = SQLHelper.ExecuteQuery("select  Id,CarType,MeasurePointName,DimensionName,TolLower,TolUpper,  " +
                                                  "Remark from   TTolerance where CarType like '%" +
                                                  SqlText(strCartType) + "%' and MeasurePointName like  '%" + SqlText(strMeaPointName) + "%' and DimensionName like '%" + SqlText(strDimensionName) + "%'", CommandType.Text);
            return dt;
        }
        public DataTable SelectAllRangeByCondition(string strCartType, string strMeaPointName)
        {
            // The strMeaPointName argument is matched against RangeName; empty strings list every
            // range.
            DataTable dt = SQLHelper.ExecuteQuery("select  Id,CarType,RangeName,RangePoint,RangeLower,RangeUpper,  " +
                                                  "Remark from   TRange  where CarType like '%" +
                                                  SqlText(strCartType) + "%' and RangeName like  '%" + SqlText(strMeaPointName) + "%' ", CommandType.Text);
            return dt;
        }
        //下限值，上限值的表格用这个
        public DataTable SelectOneToleranceByCondition(string strCartType, string strMeaPointName, string strDimensionName)
        {
            // Exact match on car type, point and dimension, returning only the two limits.
            // CheckMeaPointNameExit tests the same three-column equality, so a true result there
            // means this lookup returns rows.
            DataTable dt = SQLHelper.ExecuteQuery("select TolLower,TolUpper from   TTolerance where CarType = '" + SqlText(strCartType) + "' and MeasurePointName =  '" + SqlText(strMeaPointName) + "' and DimensionName = '"+ SqlText(strDimensionName) +"'", CommandType.Text);
            return dt;
        }
        public DataTable SelectRangeDatabyCarID(string strCarID)
        {
            // Exact CarID match; DeleteRangeData removes the same set of rows.
            DataTable dt = SQLHelper.ExecuteQuery("select * from TRangeData where CarID = '"+ SqlText(strCarID) + "'", CommandType.Text);
            return dt;
        }
        public DataTable SelectRangeByCarType(string strCarType)
        {
            // Exact CarType match giving each range's point and limits.
            DataTable dt = SQLHelper.ExecuteQuery("select RangeName,RangePoint,RangeLower,RangeUpper from TRange where CarType = '"+ SqlText(strCarType) + "'", CommandType.Text);
            return dt;
        }

        public bool CheckMeaPointNameExit(string strCartType, string strMeaPointName, string strDimensionName)
        {
            // True when one or more rows match, so duplicate tolerance rows still count as
            // existing.
            DataTable dt = SQLHelper.ExecuteQuery("select  Id,CarType,MeasurePointName,DimensionName,TolLower,TolUpper,  Remark from   TTolerance where CarType = '" + SqlText(strCartType) + 
                                                  "' and MeasurePointName =  '" + SqlText(strMeaPointName) + "' and DimensionName = '" + SqlText(strDimensionName) +"'", CommandType.Text);
            if (dt.Rows.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }

        }
        public bool CheckRangeNameExit(string strCartType, string strRangeName)
        {
            // Same test for TRange on CarType plus RangeName; any match returns true.
            DataTable dt = SQLHelper.ExecuteQuery("select  Id,CarType from   TRange where CarType = '" + SqlText(strCartType) +
                                                  "' and RangeName =  '" + SqlText(strRangeName) + "'", CommandType.Text);
            if (dt.Rows.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }

        }
        public string SelectVINByCSVVIN(string strCSVVIN)
        {
            // The pattern has a leading % only, so it matches CarVIN values ending in the given
            // text: "1234" matches "ABC1234" but not "1234X". Only a single match returns the full
            // VIN; none or several give "NoFind".
            DataTable dt = SQLHelper.ExecuteQuery("select   CarVIN  from   TTempSaveVIN where CarVIN like '%" + SqlText(strCSVVIN) + "'", CommandType.Text);
            if (dt.Rows.Count == 1)
            {
                return dt.Rows[0][0].ToString();
            }
            else
            {
                return "NoFind";
            }
        }

        public int CheckMRVINExistOrNotByVIN(string strVIN)
        {
            // Returns 1 only for exactly one row; a VIN stored twice gives 0 here but true from
            // CheckVINExistInDB.
            DataTable dt = SQLHelper.ExecuteQuery("select   CarID  from   TMeasureResult where CarID = '" + SqlText(strVIN) + "'", CommandType.Text);
            if (dt.Rows.Count == 1)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }

        //Insert
        public int InsertVIN(string strVIN)
        {
            // A null VIN is replaced by an empty string so the parameter always carries a value;
            // the delete and maintenance methods below use the same ?? "" pattern.
            SqlParameter[] parameters = {
                                        new SqlParameter("@CarVIN",strVIN ?? ""),
            };
            // Returns whatever SQLHelper.ExecuteNonQuery reports. This class inserts without
            // checking whether the VIN is already stored.
            int iIndex = SQLHelper.ExecuteNonQuery("insert into TTempSaveVIN (CarVIN) values (@CarVIN)", parameters, CommandType.Text);
            return iIndex;
        }
        //Insert
        public int InsertTTolerance(TToleranceModel ttm)
        {
            // Values travel as parameters, so they need no quote doubling; CreateTime comes from
            // the model, not the server clock.
            string strSql = "insert into  TTolerance (CarType,MeasurePointName,DimensionName,TolLower,TolUpper,CreateTime,Remark) " +
                            "values (@CarType,@MeasurePointName,@DimensionName,@TolLower,@TolUpper,@CreateTime,@Remark)";
            // Each parameter name must match a placeholder in strSql; the parameter types follow
            // the model's property values.
            SqlParameter[] parameters = {
                                        new SqlParameter("@CarType",ttm.CarType),
                                        new SqlParameter("@MeasurePointName",ttm.MeasurePointName),
                                        new SqlParameter("@DimensionName",ttm.DimensionName),
                                        new SqlParameter("@TolLower",ttm.TolLower),
                                        new SqlParameter("@TolUpper",ttm.TolUpper),
                                        new SqlParameter("@CreateTime",ttm.CreateTime),
                                        new SqlParameter("@Remark",ttm.Remark),
            };
            int iIndex = SQLHelper.ExecuteNonQuery(strSql, parameters,CommandType.Text);
            return iIndex;
        }
        public int InsertNewRange(TRangeModel ttm)
        {
            // Same pattern as InsertTTolerance, applied to TRange.
            string strSql = "insert into  TRange (CarType,RangeName,RangePoint,RangeLower,RangeUpper,CreateTime,Remark) " +
                            "values (@CarType,@RangeName,@RangePoint,@RangeLower,@RangeUpper,@CreateTime,@Remark)";
            SqlParameter[] parameters = {
                                        new SqlParameter("@CarType",ttm.CarType),
                                        new SqlParameter("@RangeName",ttm.RangeName),
                                        new SqlParameter("@RangePoint",ttm.RangePoint),
                                        new SqlParameter("@RangeLower",ttm.RangeLower),
                                        new SqlParameter("@RangeUpper",ttm.RangeUpper),
                                        new SqlParameter("@CreateTime",ttm.CreateTime),
                                        new SqlParameter("@Remark",ttm.Remark),
            };
            int iIndex = SQLHelper.ExecuteNonQuery(strSql, parameters, CommandType.Text);
            return iIndex;
        }

        public int InsertTMeasureResult(TMeasureResultModel tmrm)
        {
            // The counts and FPY are stored as supplied; nothing here checks them against
            // SumMeasureItems or against the Result flag.
            string strSql = "insert into  TMeasureResult (CarID,CarType,SumMeasureItems,GoodMeasureItems,NoGoodMeasureItems,RejectMeasureItems,FPY,MeasureDate,Result,Remark) " +
                            "values (@CarID,@CarType,@SumMeasureItems,@GoodMeasureItems,@NoGoodMeasureItems,@RejectMeasureItems,@FPY,@MeasureDate,@Result,@Remark)";
            SqlParameter[] parameters = {
                                        new SqlParameter("@CarID",tmrm.CarID),
                                        new SqlParameter("@CarType",tmrm.CarType),
                                        new SqlParameter("@SumMeasureItems",tmrm.SumMeasureItems),
                                        new SqlParameter("@GoodMeasureItems",tmrm.GoodMeasureItems),
                                        new SqlParameter("@NoGoodMeasureItems",tmrm.NoGoodMeasureItems),
                                        new SqlParameter("@RejectMeasureItems",tmrm.RejectMeasureItems),
                                        new SqlParameter("@FPY",tmrm.FPY),
                                        new SqlParameter("@MeasureDate",tmrm.MeasureDate),
                                        new SqlParameter("@Result",tmrm.Result),
                                        new SqlParameter("@Remark",tmrm.Remark),
            };
            int iIndex = SQLHelper.ExecuteNonQuery(strSql, parameters, CommandType.Text);
            return iIndex;
        }

        public int InsertTMeasureDatabyDataTable(DataTable dt)
        {
            // The bulk insert is left to SQLHelper.InsertMeasureDataToDB, which sets the column
            // layout the DataTable needs; its return value is passed straight back.
            return SQLHelper.InsertMeasureDataToDB(dt);
            
        }
        public int InsertTRangeDatabyDataTable(DataTable dt)
        {
            // Range data uses the matching SQLHelper.InsertRangeDataToDB helper.
            return SQLHelper.InsertRangeDataToDB(dt);
        }
        // update
        public int UpdateTTolerance(TToleranceModel ttm)
        {
            // The model's Id is appended to the text through ToString to choose the row, and every
            // other column, CreateTime included, is overwritten with the model's values.
            string strSql = "update TTolerance set CarType=@CarType,MeasurePointName=@MeasurePointName,DimensionName=@DimensionName,TolLower=@TolLower,TolUpper=@TolUpper,CreateTime=@CreateTime,Remark=@Remark " +
                             " where Id=" + ttm.Id.ToString();
            SqlParameter[] parameters = {
                                        new SqlParameter("@Id",ttm.Id),
                                        new SqlParameter("@CarType",ttm.CarType),
                                        new SqlParameter("@MeasurePointName",ttm.MeasurePointName),
                                        new SqlParameter("@DimensionName",ttm.DimensionName),
                                        new SqlParameter("@TolLower",ttm.TolLower),
                                        new SqlParameter("@TolUpper",ttm.TolUpper),
                                        new SqlParameter("@CreateTime",ttm.CreateTime),
                                        new SqlParameter("@Remark",ttm.Remark),
            };
            int iIndex = SQLHelper.ExecuteNonQuery(strSql, parameters, CommandType.Text);

            return iIndex;
        }
        public int UpdateTRange(TRangeModel ttm)
        {
            // Same approach as UpdateTTolerance, applied to TRange.
            string strSql = "update TRange set CarType=@CarType,RangeName=@RangeName,RangePoint=@RangePoint,RangeLower=@RangeLower,RangeUpper=@RangeUpper,CreateTime=@CreateTime,Remark=@Remark " +
                             " where Id=" + ttm.Id.ToString();
            SqlParameter[] parameters = {
                                        new SqlParameter("@Id",ttm.Id),
                                        new SqlParameter("@CarType",ttm.CarType),
                                        new SqlParameter("@RangeName",ttm.RangeName),
                                        new SqlParameter("@RangePoint",ttm.RangePoint),
                                        new SqlParameter("@RangeLower",ttm.RangeLower),
                                        new SqlParameter("@RangeUpper",ttm.RangeUpper),
                                        new SqlParameter("@CreateTime",ttm.CreateTime),
                                        new SqlParameter("@Remark",ttm.Remark),
            };
            int iIndex = SQLHelper.ExecuteNonQuery(strSql, parameters, CommandType.Text);
            
            return iIndex;
        }
        public int updateMaintenceInfoEmpty()
        {
            // "empty" is the same text SelectMaintenanceStationVINbyStationNo returns for unknown
            // stations and NULL columns, so a cleared slot reads the same as an unset one.
            string strempty = "empty";
            // A single statement resets all seven station columns of row Id=1.
            int iIndex = SQLHelper.ExecuteNonQuery("update MaintenanceInfo set Station1PartID = '" + strempty +
                                        "', Station2PartID = '" + strempty +
                                        "', Station3PartID = '" + strempty +
                                        "', Station4PartID = '" + strempty +
                                        "', Station5PartID = '" + strempty +
                                        "', Station6PartID = '" + strempty +
                                        "', Station7PartID = '" + strempty +
                                        "'  where Id=1", CommandType.Text);
            
            return iIndex;
        }
        public int updateMaintenceInfo(string strPartID, int iStationNo)
        {
            string strsql="";
            // The station number picks the column name, which cannot be a parameter; only the part
            // ID value is parameterized.
            switch (iStationNo)
            {
                case 1:
                    strsql = "update MaintenanceInfo set Station1PartID = @PartID where Id=1"; 
                    break;
                case 2:
                    strsql = "update MaintenanceInfo set Station2PartID = @PartID where Id=1";
                    break;
                case 3:
                    strsql = "update MaintenanceInfo set Station3PartID = @PartID where Id=1";
                    break;
                case 4:
                    strsql = "update MaintenanceInfo set Station4PartID = @PartID where Id=1";
                    break;
                case 5:
                    strsql = "update MaintenanceInfo set Station5PartID = @PartID where Id=1";
                    break;
                case 6:
                    strsql = "update MaintenanceInfo set Station6PartID = @PartID where Id=1";
                    break;
                case 7:
                    strsql = "update MaintenanceInfo set Station7PartID = @PartID where Id=1";
                    break;
                // Any number outside 1 to 7 writes station 1, whereas the read method returns
                // "empty" for such numbers without querying.
                default:
                    strsql = "update MaintenanceInfo set Station1PartID = @PartID where Id=1";
                    break;
            }
            // A null part ID is stored as an empty string, which the read method returns as is
            // rather than as "empty".
            SqlParameter[] parameters = {
                                        new SqlParameter("@PartID",strPartID ?? ""),
            };
           
            int iIndex = SQLHelper.ExecuteNonQuery(strsql, parameters, CommandType.Text);

            return iIndex;
        }

        //Delete
        public int DeleteOneTolerance(string strObjIDPk)
        {
            // The Id arrives as text and is passed unchanged, leaving SQL Server to compare it
            // with the Id column; null becomes an empty string.
            SqlParameter[] parameters = {
                                        new SqlParameter("@Id",strObjIDPk ?? ""),
            };
            int iIndex = SQLHelper.ExecuteNonQuery("delete from TTolerance where Id = @Id", parameters, CommandType.Text);
            return iIndex;
        }
        public int DeleteOneRange(string strObjIDPk)
        {
            // Same as DeleteOneTolerance, applied to TRange.
            SqlParameter[] parameters = {
                                        new SqlParameter("@Id",strObjIDPk ?? ""),
            };
            int iIndex = SQLHelper.ExecuteNonQuery("delete from TRange where Id = @Id", parameters, CommandType.Text);
            return iIndex;
        }
        public int DeleteRangeData(string strCarID)
        {
            // Removes every TRangeData row for that exact CarID, the set SelectRangeDatabyCarID
            // returns.
            SqlParameter[] parameters = {
                                        new SqlParameter("@CarID",strCarID ?? ""),
            };
            int iIndex = SQLHelper.ExecuteNonQuery("delete from TRangeData where CarID = @CarID", parameters, CommandType.Text);
            return iIndex;
        }
        public int DeleteOneTTempVIN(string strVIN)
        {
            SqlParameter[] parameters = {
                                        new SqlParameter("@CarVIN",strVIN ?? ""),
            };
            // Removes every row whose CarVIN equals the value exactly, so repeated InsertVIN calls
            // for one VIN are all cleared together.
            int iIndex = SQLHelper.ExecuteNonQuery("delete from TTempSaveVIN where CarVIN = @CarVIN", parameters, CommandType.Text);
            return iIndex;
        }

    }
}
