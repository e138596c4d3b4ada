/*
 * Wraps SQL Server access around the static connStr, which must be set before any call. Each
 * public method gets a fresh connection, from GetConn or its own, runs one command, query, adapter
 * fill or bulk copy, and closes or disposes that connection before returning. The thread-static
 * fields keep the last connection, command and reader per thread, while iFlag is shared by all
 * threads. Most failures propagate to the caller; the measure and range bulk inserts instead show
 * a message box and return -1.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace DAL
{
    public class SQLHelper
    {
        /// <summary>
        /// Per-thread state: each call replaces conn and cmd of its own thread only.
        /// </summary>
        [ThreadStatic]
        private static SqlConnection conn = null;
        [ThreadStatic]
        private static SqlCommand cmd = null;
        [ThreadStatic]
        private static SqlDataReader sdr = null;
        /// <summary>
        /// Read by GetConn and RunProcedure on every call, so a change takes effect on the next
        /// connection opened.
        /// </summary>
        public static string connStr = "";

        /// <summary>
        /// Becomes nonzero once the open-failure message has been shown, so later failures stay
        /// silent on all threads. Setting it back to 0 lets the message appear again.
        /// </summary>
        public static int iFlag = 0;

        /// <summary>
        /// Always builds a new connection and stores it in this thread's conn field. If Open fails,
        /// the exception is swallowed and the closed connection is still returned, so the caller's
        /// command then fails with InvalidOperationException instead.
        /// </summary>
        private static SqlConnection GetConn()
        {
            conn = new SqlConnection(connStr);

            if (conn.State == ConnectionState.Closed)
            {
                try
                {
                    conn.Open();
                }
                catch (Exception ex)
                {
                    if (iFlag == 0)
                    {
                        iFlag++;
                        MessageBox.Show("数据库打开连接失败，请检查数据库是否正确连接！原因：" + ex.ToString(),
                            "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    return conn;
                }
            }
            return conn;
        }

        /// <summary>
        /// Returns the rows affected by INSERT, UPDATE or DELETE, and -1 for other statements.
        /// </summary>
        public static int ExecuteNonQuery(string cmdText, CommandType ct)
        {
            int result = 0;
            try
            {
                cmd = new SqlCommand(cmdText, GetConn());
                cmd.CommandType = ct;
                result = cmd.ExecuteNonQuery();
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Closes the connection GetConn has just stored in this thread's conn, which is
                // the one the command used.
                if (conn.State == ConnectionState.Open)
                {
                    conn.Close(); //关闭数据库连接
                }
            }
        }

        public static int ExecuteNonQuery(string cmdText, SqlParameter[] paras, CommandType ct)
        {
            int result = 0;
            using (SqlConnection connection = GetConn())
            using (cmd = new SqlCommand(cmdText, connection))
            {
                cmd.CommandType = ct;
                // A SqlParameter can belong to only one command's collection, and disposing the
                // command does not release it, so callers must pass new parameter objects on each
                // call.
                cmd.Parameters.AddRange(paras);
                result = cmd.ExecuteNonQuery();
            }

            return result;
        }

        public static DataTable ExecuteQuery(string cmdText, CommandType ct)
        {
            DataTable dt = new DataTable();
            cmd = new SqlCommand(cmdText, GetConn());
            cmd.CommandType = ct;
            // CloseConnection closes the connection once the reader is disposed after Load; the
            // connection is disposed too when ExecuteReader throws.
            using (cmd.Connection)
            using (sdr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
            {
                dt.Load(sdr);
            }

            return dt;
        }

        public static DataTable ExecuteQuery(string cmdText, SqlParameter[] paras, CommandType ct)
        {
            DataTable dt = new DataTable();
            cmd = new SqlCommand(cmdText, GetConn());
            cmd.CommandType = ct;
            // The same single-owner rule for parameters applies as in the ExecuteNonQuery
            // overload.
            cmd.Parameters.AddRange(paras);
            using (cmd.Connection)
            using (sdr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
            {
                dt.Load(sdr);
            }

            return dt;
        }

        /// <summary>
        /// The adapter leaves the already open connection from GetConn open; it is disposed on exit.
        /// </summary>
        public static DataSet ExecuteDs(string Sqlstr)
        {
            // Sqlstr is run as given, with no parameters.
            using (SqlConnection connection = GetConn())
            using (SqlDataAdapter sda = new SqlDataAdapter(Sqlstr, connection))
            {
                DataSet ds = new DataSet();
                // Fill adds one table per result set, named Table, Table1 and so on.
                sda.Fill(ds);
                return ds;
            }
        }

        private static SqlCommand BuildQueryCommand(SqlConnection connection, string storedProcName, SqlParameter[] parameters)
        {
            SqlCommand command = new SqlCommand(storedProcName, connection);
            command.CommandType = CommandType.StoredProcedure;
            // A null parameters array throws here; null entries inside it are skipped.
            foreach (SqlParameter parameter in parameters)
            {
                if (parameter != null)
                {
                    // 检查未分配值的输出参数,将其分配以DBNull.Value
                    if ((parameter.Direction == ParameterDirection.InputOutput ||
                         parameter.Direction == ParameterDirection.Input) &&
                        parameter.Value == null)
                    {
                        // Changes the caller's parameter objects. A null Value would leave an
                        // input parameter unsent, so a procedure parameter without a default is
                        // reported as not supplied; DBNull.Value sends SQL NULL instead.
                        parameter.Value = DBNull.Value;
                    }
                    // Output and ReturnValue parameters are added unchanged, and their results can
                    // be read from the caller's objects after Fill.
                    command.Parameters.Add(parameter);
                }
            }
            return command;
        }

        /// <summary>
        /// Uses its own connection, disposed on exit, independent of the conn field.
        /// </summary>
        public static DataSet RunProcedure(string storedProcName, SqlParameter[] parameters, string tableName)
        {
            using (SqlConnection Conn = new SqlConnection(connStr))
            {
                DataSet ds = new DataSet();
                Conn.Open();
                SqlDataAdapter adapter = new SqlDataAdapter();
                adapter.SelectCommand = BuildQueryCommand(Conn, storedProcName, parameters);
                // Conn is already open, so Fill leaves it open; the explicit Close runs before the
                // using disposes it.
                adapter.Fill(ds, tableName);
                Conn.Close();
                return ds;
            }
        }

        public static int InsertMeasureDataToDB(DataTable InsertDT)
        {
            // 1 means written and -1 means any failure. An unopened connection from GetConn makes
            // WriteToServer throw and lands in the catch.
            int Result = 1;
            using (SqlConnection connection = SQLHelper.GetConn())
            using (SqlBulkCopy sqlbulkcopy = new SqlBulkCopy(connection))
            {
                try
                {
                    sqlbulkcopy.DestinationTableName = "TMeasureData";
                    // With mappings present, only these eleven columns are copied, matched by
                    // name. A mapped name missing from InsertDT or from the table makes
                    // WriteToServer fail.
                    sqlbulkcopy.ColumnMappings.Add("CarID", "CarID");
                    sqlbulkcopy.ColumnMappings.Add("CarType", "CarType");
                    sqlbulkcopy.ColumnMappings.Add("MeasPointName", "MeasPointName");
                    sqlbulkcopy.ColumnMappings.Add("DimensionName", "DimensionName");
                    sqlbulkcopy.ColumnMappings.Add("NormalValue", "NormalValue");
                    sqlbulkcopy.ColumnMappings.Add("LowerTolVal", "LowerTolVal");
                    sqlbulkcopy.ColumnMappings.Add("UpperTolVal", "UpperTolVal");
                    sqlbulkcopy.ColumnMappings.Add("MeasureValue", "MeasureValue");
                    sqlbulkcopy.ColumnMappings.Add("MeasureItemResult", "MeasureItemResult");
                    sqlbulkcopy.ColumnMappings.Add("MeasureDate", "MeasureDate");
                    sqlbulkcopy.ColumnMappings.Add("Remark", "Remark");
                    sqlbulkcopy.WriteToServer(InsertDT);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("批量插入测量数据到数据库失败！原因：" + ex.ToString(),
                        "提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Result = -1;
                }
            }
            return Result;
        }

        public static int InsertRangeDataToDB(DataTable InsertDT)
        {
            // Same 1/-1 result and message box as InsertMeasureDataToDB, here for seven mapped
            // columns.
            int Result = 1;
            using (SqlConnection connection = SQLHelper.GetConn())
            using (SqlBulkCopy sqlbulkcopy = new SqlBulkCopy(connection))
            {
                try
                {
                    sqlbulkcopy.DestinationTableName = "TRangeData";
                    sqlbulkcopy.ColumnMappings.Add("CarID", "CarID");
                    sqlbulkcopy.ColumnMappings.Add("RangeName", "RangeName");
                    sqlbulkcopy.ColumnMappings.Add("RangeValue", "RangeValue");
                    sqlbulkcopy.ColumnMappings.Add("RangeLowUpp", "RangeLowUpp");
                    sqlbulkcopy.ColumnMappings.Add("Result", "Result");
                    sqlbulkcopy.ColumnMappings.Add("CreateTime", "CreateTime");
                    sqlbulkcopy.ColumnMappings.Add("Remark", "Remark");
                    sqlbulkcopy.WriteToServer(InsertDT);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("批量插入RangeData数据到数据库失败！原因：" + ex.ToString(),
                        "提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Result = -1;
                }
            }
            return Result;
        }

        public static void TWorkpieceListToSQLServer(DataTable InsertDT)
        {
            using (SqlConnection connection = SQLHelper.GetConn())
            using (SqlBulkCopy sqlbulkcopy = new SqlBulkCopy(connection))
            {
                try
                {
                    // Failures are written to the console and thrown on to the caller.
                    sqlbulkcopy.DestinationTableName = "TWorkpieceList";
                    // Six columns are matched by name, and any other columns in InsertDT are
                    // ignored.
                    sqlbulkcopy.ColumnMappings.Add("WorkpieceID", "WorkpieceID");
                    sqlbulkcopy.ColumnMappings.Add("DrawerID", "DrawerID");
                    sqlbulkcopy.ColumnMappings.Add("WorkpieceType", "WorkpieceType");
                    sqlbulkcopy.ColumnMappings.Add("TrayType", "TrayType");
                    sqlbulkcopy.ColumnMappings.Add("WorkpieceStatus", "WorkpieceStatus");
                    sqlbulkcopy.ColumnMappings.Add("WorkpiecePos", "WorkpiecePos");
                    sqlbulkcopy.WriteToServer(InsertDT);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    throw;
                }
            }
        }

        public static void SqlBulkCopyInsert(string strDBTableName, DataTable InsertDataTable)
        {
            try
            {
                using (SqlConnection connection = SQLHelper.GetConn())
                using (SqlBulkCopy sqlbulkcopy = new SqlBulkCopy(connection))
                {
                    // With no column mappings, source columns map to destination columns by
                    // ordinal position, so InsertDataTable's column order must match the table.
                    sqlbulkcopy.DestinationTableName = strDBTableName;
                    // An empty table sets this to 0, which turns row-copied notifications off.
                    sqlbulkcopy.NotifyAfter = InsertDataTable.Rows.Count;
                    sqlbulkcopy.WriteToServer(InsertDataTable);
                    sqlbulkcopy.Close();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("数据库处理出错，SqlBulkCopyInsert，原因：" + ex.Message);
                throw ex;
            }
        }
    }
}
