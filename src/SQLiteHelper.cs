using System.Data;
using System.Data.SQLite;

namespace DAL
{
    /// <summary>
    /// SQLite counterpart of SQLHelper for TMeasureSQLiteDAL. Each call opens and closes its own
    /// connection; errors reach the caller as exceptions.
    /// </summary>
    public static class SQLiteHelper
    {
        /// <summary>
        /// Set by the host program, e.g. "Data Source=measure.db".
        /// </summary>
        public static string connStr = "";

        public static DataTable ExecuteDataTable(string cmdText)
        {
            using (SQLiteConnection conn = new SQLiteConnection(connStr))
            using (SQLiteCommand cmd = new SQLiteCommand(cmdText, conn))
            {
                conn.Open();
                DataTable dt = new DataTable();
                using (SQLiteDataReader sdr = cmd.ExecuteReader())
                {
                    dt.Load(sdr);
                }
                return dt;
            }
        }

        public static int ExecuteNonQuery(string cmdText)
        {
            return ExecuteNonQuery(cmdText, new SQLiteParameter[0], CommandType.Text);
        }

        public static int ExecuteNonQuery(string cmdText, SQLiteParameter[] paras, CommandType ct)
        {
            using (SQLiteConnection conn = new SQLiteConnection(connStr))
            using (SQLiteCommand cmd = new SQLiteCommand(cmdText, conn))
            {
                conn.Open();
                cmd.CommandType = ct;
                cmd.Parameters.AddRange(paras);
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs cmdText once for each row of dt, in one transaction; each @Name parameter takes
        /// the value of the row's column Name. Returns the rows inserted.
        /// </summary>
        public static int ExecuteMutliQuery(string cmdText, DataTable dt)
        {
            int result = 0;
            using (SQLiteConnection conn = new SQLiteConnection(connStr))
            {
                conn.Open();
                using (SQLiteTransaction tran = conn.BeginTransaction())
                using (SQLiteCommand cmd = new SQLiteCommand(cmdText, conn, tran))
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        cmd.Parameters.Clear();
                        foreach (DataColumn col in dt.Columns)
                        {
                            cmd.Parameters.AddWithValue("@" + col.ColumnName, row[col]);
                        }
                        result += cmd.ExecuteNonQuery();
                    }
                    tran.Commit();
                }
            }
            return result;
        }
    }
}
