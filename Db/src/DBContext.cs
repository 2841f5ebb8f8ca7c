/*
 * Runs SQL Server commands over one connection and maps result rows onto model classes by
 * reflection. ExecuteToAny, ExecuteToModel and ExecuteToList all read through ExecuteToTable,
 * while Insert and Update build parameterized statements and run them through ExecuteScalar. Both
 * executors record the SQL text in commandText and share the connection and transaction fields.
 * Without a transaction, each call opens the connection and closes it afterwards. After BeginTran,
 * the connection stays open and every command joins the transaction until CommitTran or
 * RollBackTran ends it and closes the connection. Table and column names come from class and
 * property names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace Db
{
    public class DBContext : IDisposable
    {
        /// <summary>
        /// Created once in the constructor and reused by every call; Dispose releases it.
        /// </summary>
        private readonly SqlConnection conn;
        /// <summary>
        /// Null when no transaction is open; whether it is set decides if commands join it and if
        /// the connection stays open after each call.
        /// </summary>
        private SqlTransaction tran;

        /// <summary>
        /// Holds the SQL text of the latest ExecuteToTable or ExecuteScalar call, without parameter
        /// values; the statements built by Insert and Update land here too because they run through
        /// ExecuteScalar.
        /// </summary>
        public string commandText;

        /// <summary>
        /// 初始化连接字符串
        /// </summary>
        /// <param name="Connection_string"></param>
        public DBContext(string Connection_string)
        {
            // Only builds the connection object; nothing is opened until BeginTran or a command
            // needs it.
            conn = new SqlConnection(Connection_string);
        }

        /// <summary>
        /// 开启事务
        /// </summary>
        public void BeginTran()
        {
            if (conn.State != ConnectionState.Open)
                conn.Open();
            // A second BeginTran while one is open keeps the existing transaction, so nested
            // callers share it and the first commit or rollback ends it for all.
            if (tran == null)
                tran = conn.BeginTransaction();
        }

        /// <summary>
        /// 提交事务并释放资源
        /// </summary>
        public void CommitTran()
        {
            if (conn.State != ConnectionState.Open)
                conn.Open();

            // SqlTransaction.Connection becomes null once the transaction has completed, so a
            // transaction already committed or rolled back isn't committed again.
            if (tran != null && tran.Connection != null)
            {
                tran.Commit();
                tran.Dispose();
            }
            // A finished transaction is let go, so the next BeginTran starts a new one.
            tran = null;
            // This closes the connection that BeginTran kept open between calls.
            if (conn.State != ConnectionState.Closed)
            {
                conn.Close();
            }
        }

        public void CloseConn()
        {
            if (conn.State != ConnectionState.Closed)
            {
                conn.Close();
            }
        }

        /// <summary>
        /// 回滚事务并释放资源
        /// </summary>
        public void RollBackTran()
        {
            // With no open transaction it returns at once and leaves the connection as it is.
            if (tran == null)
            {
                return;
            }
            if (tran.Connection != null)
            {
                tran.Rollback();
                tran.Dispose();
            }
            tran = null;
            if (conn.State != ConnectionState.Closed)
            {
                conn.Close();
            }
        }

        /// <summary>
        /// True when the query returns at least one row; a blank sql makes ExecuteToTable return
        /// null, so reading Rows throws NullReferenceException.
        /// </summary>
        public bool ExecuteToAny(string sql)
        {
            return this.ExecuteToTable(sql).Rows.Count > 0;
        }

        /// <summary>
        /// 执行SQL 返回DataTable数据
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public DataTable ExecuteToTable(string sql, IDbDataParameter[] pars = null)
        {
            // Blank or whitespace SQL returns null before commandText or the connection is
            // touched.
            if (string.IsNullOrWhiteSpace(sql))
                return null;

            //这一步很关键，记录每次执行的完整SQL语句到commandText属性中，方便代码调试。
            commandText = sql;

            try
            {

                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                // CommandTimeout is in seconds, so 8000 lets one statement run for over two hours.
                var sqlCommand = new System.Data.SqlClient.SqlCommand
                {
                    Connection = conn,
                    CommandTimeout = 8000,
                };

                var sqlDataAdapter = new SqlDataAdapter
                {
                    SelectCommand = sqlCommand
                };

                // SqlClient refuses to run a command on a connection with a pending transaction
                // unless the command carries it, so reads made after BeginTran need this.
                if (tran != null)
                {
                    sqlCommand.Transaction = tran;
                }

                sqlCommand.CommandText = sql;

                if (pars != null)
                {
                    // The passed parameter objects become attached to this command's collection,
                    // so the same SqlParameter instances can't be passed to another call.
                    sqlCommand.Parameters.AddRange(pars);
                }

                DataTable dataTable = new DataTable();
                // The connection is already open here, so Fill leaves it open, and the finally
                // block decides whether to close it, on failure as well as success.
                sqlDataAdapter.Fill(dataTable);
                return dataTable;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                //没有开启事务 用完就关闭
                if (tran == null)
                    conn.Close();
            }
        }

        /// <summary>
        /// Returns the first column of the first row, or null when there is no row; Insert and
        /// Update use it only to run their statements.
        /// </summary>
        public object ExecuteScalar(string sql, IDbDataParameter[] pars = null)
        {
            if (string.IsNullOrWhiteSpace(sql))
                return null;

            //这一步很关键，记录每次执行的完整SQL语句到commandText属性中，方便代码调试。
            commandText = sql;

            try
            {

                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                var sqlCommand = new System.Data.SqlClient.SqlCommand
                {
                    Connection = conn,
                    CommandTimeout = 8000,
                    CommandText = sql,
                };

                if (tran != null)
                {
                    sqlCommand.Transaction = tran;
                }

                if (pars != null)
                {
                    sqlCommand.Parameters.AddRange(pars);
                }

                // A SQL NULL in the first cell comes back as DBNull.Value, not null.
                return sqlCommand.ExecuteScalar();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                //没有开启事务 用完就关闭
                if (tran == null)
                    conn.Close();
            }
        }

        /// <summary>
        /// 获取Table第一行并转成对应Model
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public T ExecuteToModel<T>(string sql, IDbDataParameter[] pars = null)
        {
            // Only the first row is mapped and any further rows are ignored.
            var dt = ExecuteToTable(sql, pars);
            if (dt.Rows.Count == 0)
            {
                // With no rows, a class type gives null and a value type gives its zero value.
                return default(T);
            }
            return DataRowToModel<T>(dt.Rows[0]);
        }

        /// <summary>
        /// DataRow转成对应Model
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="row"></param>
        /// <returns></returns>
        public static T DataRowToModel<T>(DataRow row)
        {
            if (row == null) return default(T);

            var t_type = typeof(T);
            var properties = t_type.GetProperties();

            // T needs a public parameterless constructor, or CreateInstance throws.
            T t = (T)Activator.CreateInstance(t_type);

            for (int i = 0; i < properties.Length; i++)
            {
                var p = properties[i];
                // DataColumnCollection lookups ignore case, so the upper-cased name still finds a
                // column written in lower case, such as item_no.
                string field = p.Name.ToUpper();
                // A property with no matching column keeps the value its constructor gave it.
                if (!row.Table.Columns.Contains(field))
                {
                    continue;
                }

                // A nullable property takes the case of its underlying type.
                switch ((Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType).FullName)
                {
                    case "System.String":
                        {
                            // Any non-null column is copied as its text, so an int cell 5 sets
                            // "5"; DBNull leaves the property null.
                            if (row[field] != DBNull.Value)
                                p.SetValue(t, row[field]?.ToString() ?? "", null);
                            break;
                        }
                    case "System.Int16":
                        {
                            // An empty cell also leaves the property unset; otherwise Conv parses
                            // the text, so text that doesn't parse becomes 0 instead of throwing.
                            if (row[field] != DBNull.Value && row[field] != null && !string.IsNullOrEmpty(row[field].ToString()))
                                p.SetValue(t, Conv.ToShort(row[field]), null);
                            break;
                        }
                    case "System.Int32":
                        {
                            if (row[field] != DBNull.Value && row[field] != null && !string.IsNullOrEmpty(row[field].ToString()))
                                p.SetValue(t, Conv.ToInt(row[field]), null);
                            break;
                        }
                    case "System.Int64":
                        {
                            if (row[field] != DBNull.Value && row[field] != null && !string.IsNullOrEmpty(row[field].ToString()))
                                p.SetValue(t, Conv.ToLong(row[field]), null);
                            break;
                        }
                    case "System.Decimal":
                        {
                            if (row[field] != DBNull.Value && row[field] != null && !string.IsNullOrEmpty(row[field].ToString()))
                                p.SetValue(t, Conv.ToDecimal(row[field]), null);
                            break;
                        }
                    case "System.Double":
                        {
                            if (row[field] != DBNull.Value && row[field] != null && !string.IsNullOrEmpty(row[field].ToString()))
                                p.SetValue(t, Conv.ToDouble(row[field]), null);
                            break;
                        }
                    case "System.Single":
                        {
                            if (row[field] != DBNull.Value && row[field] != null && !string.IsNullOrEmpty(row[field].ToString()))
                                p.SetValue(t, Conv.ToFloat(row[field]), null);
                            break;
                        }
                    // Text that isn't a date becomes DateTime.MinValue through Conv.ToDateTime.
                    case "System.DateTime":
                        {
                            if (row[field] != DBNull.Value && row[field] != null && !string.IsNullOrEmpty(row[field].ToString()))
                                p.SetValue(t, Conv.ToDateTime(row[field]), null);
                            break;
                        }
                    case "System.Boolean":
                        {
                            // Convert.ToBoolean, unlike the Conv helpers, throws on a value it
                            // can't convert, such as the string "abc".
                            if (row[field] != DBNull.Value && row[field] != null && !string.IsNullOrEmpty(row[field].ToString()))
                                p.SetValue(t, Convert.ToBoolean(row[field]), null);
                            break;
                        }
                    case "System.Byte":
                        {
                            // Convert.ToByte throws on values outside 0 to 255, such as 300.
                            if (row[field] != DBNull.Value && row[field] != null && !string.IsNullOrEmpty(row[field].ToString()))
                                p.SetValue(t, Convert.ToByte(row[field]), null);
                            break;
                        }
                    case "System.Char":
                        {
                            if (row[field] != DBNull.Value && row[field] != null && !string.IsNullOrEmpty(row[field].ToString()))
                                p.SetValue(t, Conv.ToChar(row[field]), null);
                            break;
                        }
                    case "System.Guid":
                        {
                            // new Guid throws FormatException on text that isn't a GUID.
                            if (row[field] != DBNull.Value && row[field] != null && !string.IsNullOrEmpty(row[field].ToString()))
                                p.SetValue(t, new Guid(row[field].ToString()), null);
                            break;
                        }
                }
            }

            // Properties whose type has no case above, such as enums or byte arrays, keep their
            // constructor values.
            return t;
        }

        public List<T> ExecuteToList<T>(string sql, IDbDataParameter[] pars = null)
        {
            // Each row is mapped on its own; an empty result gives an empty list.
            var dt = ExecuteToTable(sql, pars);
            List<T> ll = new List<T>();

            foreach (DataRow item in dt.Rows)
            {
                ll.Add(DataRowToModel<T>(item));
            }

            return ll;
        }

        /// <summary>
        /// 添加参数并返回参数名
        /// </summary>
        private static string AddParameter(List<IDbDataParameter> pars, object value)
        {
            // Names follow the list length, giving @p0, @p1, @p2 in turn and staying unique within
            // one statement; a char value is sent as its string and null as DBNull.Value, so the
            // column gets SQL NULL.
            string par_name = "@p" + pars.Count;
            // The value goes with its own type, so numbers and dates don't depend on the culture's text.
            pars.Add(new SqlParameter(par_name, value is char ? value.ToString() : value ?? DBNull.Value));
            return par_name;
        }

        /// <summary>
        /// skip_fields：不插入的字段 为空则插入全部
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="model"></param>
        public void Insert<T>(T model, string skip_fields = "")
            where T : class
        {
            // Skip names are lower-cased and later compared with lower-cased property names, so
            // case doesn't matter; spaces aren't trimmed, so "qty, price" does not skip price.
            List<string> list = new List<string>();
            if (!string.IsNullOrWhiteSpace(skip_fields))
            {
                if (!skip_fields.Contains(','))
                {
                    list.Add(skip_fields.ToLower());
                }
                else
                {
                    foreach (var item in skip_fields.Split(','))
                    {
                        list.Add(item.ToLower());
                    }
                }
            }

            StringBuilder f = new StringBuilder();
            StringBuilder v = new StringBuilder();
            List<IDbDataParameter> pars = new List<IDbDataParameter>();

            // Uses the runtime type, so a subclass instance inserts into a table named after the
            // subclass and includes its extra properties.
            var model_properties = model.GetType().GetProperties();
            for (int i = 0; i < model_properties.Length; i++)
            {
                var mp = model_properties[i];
                //自增字段不插入
                if (mp.GetCustomAttributes(typeof(AutoIncrementAttribute), true).Any())
                    continue;
                // A null property is left out, so its column takes whatever the database supplies
                // for omitted columns.
                if (mp.GetValue(model) == null)
                    continue;

                // A char equal to '\0', its default, counts as unset and is skipped.
                if (mp.PropertyType.Equals(typeof(char)))
                    if ((char)mp.GetValue(model) == '\0')
                        continue;

                // Skips DateTime.MinValue, an unset date.
                if (mp.PropertyType.Equals(typeof(DateTime)))
                    if ((DateTime)mp.GetValue(model) == DateTime.MinValue)
                        continue;

                if (list.Any(x => x == mp.Name.ToLower()))
                    continue;

                string par_name = AddParameter(pars, mp.GetValue(model));

                // Only the first column goes in without a leading comma, which keeps the column
                // list and the parameter list aligned.
                if (f.Length == 0)
                {
                    f.Append(mp.Name ?? "");
                    v.Append(par_name);
                }
                else
                {
                    f.Append("," + mp.Name);
                    v.Append("," + par_name);
                }
            }

            // For example, a co_t_temp_order with item_no set gives insert into co_t_temp_order
            // (item_no,...)values(@p0,...), and its AutoIncrement id never appears. If every
            // property is skipped, both lists are empty and SQL Server rejects the statement.
            string sql = string.Format("insert into {0} ({1})values({2});", model.GetType().Name, f, v);

            // Goes through ExecuteScalar, so it joins any open transaction, and the returned value
            // is discarded.
            ExecuteScalar(sql, pars.ToArray());
        }

        /// <summary>
        /// 根据key字段 更新update_fields字段
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="model"></param>
        /// <param name="key_fields"></param>
        /// <param name="update_fields"></param>
        public void Update<T>(T model, string key_fields, string update_fields)
            where T : class
        {
            string update = "";
            string set = "";
            List<IDbDataParameter> pars = new List<IDbDataParameter>();

            List<string> list = new List<string>();
            // update_fields must not be null, because Contains throws on null; names are
            // lower-cased for matching but not trimmed.
            if (!update_fields.Contains(','))
            {
                list.Add(update_fields.ToLower());
            }
            else
            {
                foreach (var item in update_fields.Split(','))
                {
                    list.Add(item.ToLower());
                }
            }

            var model_properties = model.GetType().GetProperties();
            for (int i = 0; i < model_properties.Length; i++)
            {
                var mp = model_properties[i];
                // Only properties named in update_fields are set, and names that match no property
                // are ignored.
                if (!list.Any(x => x == mp.Name.ToLower()))
                    continue;

                object value = "";

                // Only a non-nullable DateTime takes this branch; a DateTime? property goes
                // through the else branch unchanged.
                if (mp.PropertyType.Equals(typeof(DateTime)))
                {
                    // Dates before 1753, such as DateTime.MinValue, are written as 2000-01-01 so they
                    // stay inside the SQL datetime range.
                    if (((DateTime)mp.GetValue(model)).Year < 1753)
                    {
                        value = new DateTime(2000, 1, 1);
                    }
                    else
                    {
                        value = mp.GetValue(model);
                    }
                }
                else
                {
                    // A null property is written as NULL.
                    value = mp.GetValue(model);
                }

                // The SET parameters are numbered first, so two SET columns take @p0 and @p1 and a
                // single key then takes @p2.
                string par_name = AddParameter(pars, value);

                if (String.IsNullOrWhiteSpace(set))
                {
                    set += mp.Name + "=" + par_name;
                }
                else
                {
                    set += "," + mp.Name + "=" + par_name;
                }
            }

            string updatekey = "";

            // Key names are used exactly as given: GetProperty matches case-sensitively, so a name
            // differing in case or padded with a space returns null and GetValue then throws.
            if (key_fields.Contains(','))
            {
                foreach (var item in key_fields.Split(','))
                {
                    string par_name = AddParameter(pars, model.GetType().GetProperty(item).GetValue(model));
                    if (updatekey == "")
                    {
                        updatekey += string.Format("{0}={1}", item, par_name);
                    }
                    else
                    {
                        // Several keys are joined with AND, so every key must match for a row to
                        // be updated.
                        updatekey += string.Format(" and {0}={1}", item, par_name);
                    }
                }
            }
            else
            {
                string par_name = AddParameter(pars, model.GetType().GetProperty(key_fields).GetValue(model));
                updatekey = string.Format("{0}={1}", key_fields, par_name);
            }

            // For example, a co_t_temp_order with update_fields "state" and key_fields "id" gives
            // update co_t_temp_order set state=@p0 where id=@p1.
            update = "update " + model.GetType().Name + " set " + set + " where " + updatekey;

            // Runs through ExecuteScalar, so it joins any open transaction.
            this.ExecuteScalar(update, pars.ToArray());
        }

        /// <summary>
        /// Disposes the transaction, which rolls back one still open, and the connection.
        /// </summary>
        public void Dispose()
        {
            // After a commit or rollback tran is null, so this disposes only a transaction still
            // open.
            tran?.Dispose();
            conn.Dispose();
        }
    }
}
