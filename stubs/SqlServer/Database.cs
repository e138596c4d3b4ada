// Part of the SQL Server stand-in (see Program.cs): runs T-SQL statements on SQLite.
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    internal enum ColumnType { Int, Float, NVarChar }

    /// <summary>
    /// What one statement gave: a result set (Names is set), a row count (Count >= 0), or an error.
    /// </summary>
    internal class Result
    {
        public List<string> Names;
        public List<ColumnType> Types;
        public List<bool> Identity;
        public List<object[]> Rows = new List<object[]>();
        public int Count = -1;
        public string Error;
        public int ErrorNumber;
    }

    internal class Parameter
    {
        public string Name;
        public object Value;
    }

    internal class Database
    {
        private static readonly Regex Top = new Regex(@"^(select\s+(?:distinct\s+)?)top\s*(?:\(\s*(\d+)\s*\)|(\d+))", RegexOptions.IgnoreCase);
        private static readonly Regex Identity = new Regex(@"\bint\s+identity\s*\(\s*\d+\s*,\s*\d+\s*\)(\s+primary\s+key)?", RegexOptions.IgnoreCase);
        private static readonly Regex CaseSensitiveLike = new Regex(@"\blike\s+'((?:[^']|'')*)'\s+collate\s+\w+_CS_\w*", RegexOptions.IgnoreCase);
        private static readonly Regex Dml = new Regex(@"^(insert|update|delete)\b", RegexOptions.IgnoreCase);
        private static readonly Regex CreateProcedure = new Regex(@"^\s*create\s+proc(?:edure)?\s+(\S+).*?\bas\s+(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private readonly SQLiteConnection conn;
        // Stored procedures by name, kept while the stand-in runs.
        private readonly Dictionary<string, string> procedures = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public Database(string file)
        {
            conn = new SQLiteConnection("Data Source=" + file);
            conn.Open();
        }

        /// <summary>
        /// Runs each statement of a batch in turn; the first that fails ends the batch with its error.
        /// </summary>
        public List<Result> Execute(string batch, List<Parameter> parameters)
        {
            List<Result> results = new List<Result>();
            lock (conn)
            {
                Match procedure = CreateProcedure.Match(batch);
                if (procedure.Success)
                {
                    procedures[Unquote(procedure.Groups[1].Value)] = procedure.Groups[2].Value;
                    return results;
                }
                foreach (string statement in Split(batch))
                {
                    try
                    {
                        results.Add(Run(statement, parameters));
                    }
                    catch (Exception ex)
                    {
                        results.Add(new Result { Error = ex.Message, ErrorNumber = 50000 });
                        break;
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Runs a stored procedure's statements with the call's parameters; null if there is none of that name.
        /// </summary>
        public List<Result> ExecuteProcedure(string name, List<Parameter> parameters)
        {
            string body;
            lock (conn)
            {
                if (!procedures.TryGetValue(Unquote(name), out body))
                {
                    return null;
                }
            }
            return Execute(body, parameters);
        }

        /// <summary>
        /// SqlBulkCopy's question: @@trancount, the table's columns (identity marked) with no rows,
        /// and a row per column of (colid, name, tds_collation, collation_name).
        /// </summary>
        public List<Result> DescribeForBulkCopy(string table)
        {
            List<Result> results = Execute("select 0", new List<Parameter>());
            results.AddRange(Execute("select * from " + table + " where 1 = 0", new List<Parameter>()));
            Result metadata = results[1];
            if (metadata.Error != null)
            {
                return results;
            }
            Result collations = new Result
            {
                Names = new List<string> { "colid", "name", "tds_collation", "collation_name" },
                Types = new List<ColumnType> { ColumnType.Int, ColumnType.NVarChar, ColumnType.NVarChar, ColumnType.NVarChar }
            };
            metadata.Identity = new List<bool>();
            foreach (object[] column in Execute("PRAGMA table_info(" + Unquote(table) + ")", new List<Parameter>())[0].Rows)
            {
                // cid, name, type, notnull, dflt_value, pk: an integer key is the identity.
                collations.Rows.Add(new object[] { Convert.ToInt32(column[0]) + 1, column[1], DBNull.Value, DBNull.Value });
                metadata.Identity.Add(Convert.ToInt32(column[5]) == 1 && string.Equals((string)column[2], "integer", StringComparison.OrdinalIgnoreCase));
            }
            results.Add(collations);
            return results;
        }

        /// <summary>
        /// Inserts the rows of an insert bulk, in one transaction; the count, or the error.
        /// </summary>
        public Result BulkInsert(string table, List<string> names, List<object[]> rows)
        {
            List<string> values = new List<string>();
            for (int i = 0; i < names.Count; i++)
            {
                values.Add("@p" + i);
            }
            string sql = "insert into " + table + " ([" + string.Join("], [", names) + "]) values (" + string.Join(", ", values) + ")";
            lock (conn)
            {
                try
                {
                    using (SQLiteTransaction tran = conn.BeginTransaction())
                    using (SQLiteCommand cmd = new SQLiteCommand(sql, conn, tran))
                    {
                        foreach (object[] row in rows)
                        {
                            cmd.Parameters.Clear();
                            for (int i = 0; i < row.Length; i++)
                            {
                                cmd.Parameters.AddWithValue("@p" + i, row[i] ?? DBNull.Value);
                            }
                            cmd.ExecuteNonQuery();
                        }
                        tran.Commit();
                    }
                    return new Result { Count = rows.Count };
                }
                catch (Exception ex)
                {
                    return new Result { Error = ex.Message, ErrorNumber = 50000 };
                }
            }
        }

        /// <summary>
        /// [dbo].[Name] or dbo.Name as Name.
        /// </summary>
        private static string Unquote(string name)
        {
            string last = name.Substring(name.LastIndexOf('.') + 1);
            return last.Trim('[', ']');
        }

        /// <summary>
        /// Splits at semicolons outside string literals and -- comments, and drops the comments.
        /// </summary>
        private static List<string> Split(string batch)
        {
            List<string> statements = new List<string>();
            StringBuilder current = new StringBuilder();
            for (int i = 0; i < batch.Length; i++)
            {
                char c = batch[i];
                if (c == '\'')
                {
                    int end = batch.IndexOf(c, i + 1);
                    end = end < 0 ? batch.Length - 1 : end;
                    current.Append(batch, i, end - i + 1);
                    i = end;
                }
                else if (c == '-' && i + 1 < batch.Length && batch[i + 1] == '-')
                {
                    int end = batch.IndexOf('\n', i);
                    i = end < 0 ? batch.Length : end;
                    current.Append('\n');
                }
                else if (c == ';')
                {
                    statements.Add(current.ToString());
                    current.Clear();
                }
                else
                {
                    current.Append(c);
                }
            }
            statements.Add(current.ToString());
            return statements.ConvertAll(s => s.Trim()).FindAll(s => s.Length > 0);
        }

        private Result Run(string statement, List<Parameter> parameters)
        {
            // T-SQL that SQLite says otherwise.
            Match top = Top.Match(statement);
            if (top.Success)
            {
                statement = top.Groups[1].Value + statement.Substring(top.Length) + " LIMIT " + top.Groups[2].Value + top.Groups[3].Value;
            }
            statement = Identity.Replace(statement, "integer primary key autoincrement");
            // LIKE under a case-sensitive collation: GLOB, whose * and ? stand for % and _.
            statement = CaseSensitiveLike.Replace(statement, m => "GLOB '" + m.Groups[1].Value.Replace("*", "[*]").Replace("?", "[?]").Replace('%', '*').Replace('_', '?') + "'");
            using (SQLiteCommand cmd = new SQLiteCommand(statement, conn))
            {
                foreach (Parameter p in parameters)
                {
                    cmd.Parameters.AddWithValue(p.Name, p.Value ?? DBNull.Value);
                }
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.FieldCount == 0)
                    {
                        return new Result { Count = Dml.IsMatch(statement) ? reader.RecordsAffected : -1 };
                    }
                    Result result = new Result { Names = new List<string>() };
                    List<string> declared = new List<string>();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        result.Names.Add(reader.GetName(i));
                        declared.Add(reader.GetDataTypeName(i));
                    }
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        result.Rows.Add(row);
                    }
                    result.Types = new List<ColumnType>();
                    for (int i = 0; i < declared.Count; i++)
                    {
                        result.Types.Add(TypeOf(declared[i], result.Rows, i));
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// The column's declared type where SQLite knows it, unless its values say otherwise.
        /// </summary>
        private static ColumnType TypeOf(string declared, List<object[]> rows, int column)
        {
            string d = (declared ?? "").ToLowerInvariant();
            bool any = false, text = false, real = false;
            foreach (object[] row in rows)
            {
                object v = row[column];
                any |= !(v is DBNull);
                text |= v is string;
                real |= v is double;
            }
            if (text || d.Contains("char") || d.Contains("text") || (!any && d == ""))
            {
                return ColumnType.NVarChar;
            }
            if (real || d == "float" || d == "real")
            {
                return ColumnType.Float;
            }
            return ColumnType.Int;
        }
    }
}
