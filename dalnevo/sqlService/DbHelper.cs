/*
 * Maps between C# objects and SQLite rows by reflection. Each public call runs through Run, which
 * opens a new connection from the "dalnevo" connection string, binds positional arguments as @p0,
 * @p1 and so on, and passes the command to a callback. Query fills new T objects by matching
 * column names to property names, and First is built on it. Insert and Update build their SQL from
 * Props, which leaves out the Id property so the database assigns it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using Mono.Data.Sqlite;

namespace sqlService
{
    /// <summary>SQLite access with reflection row mapping; one connection per call.</summary>
    internal static class DbHelper
    {
        /// <summary>
        /// The callback runs while the connection is open, and Run disposes the connection when it
        /// returns. Whatever the callback returns must therefore be fully read inside it, which is
        /// why Query builds its whole list there.
        /// </summary>
        static T Run<T>(string sql, object[] args, Func<SqliteCommand, T> f)
        {
            using (SqliteConnection cn = new SqliteConnection(ConfigurationManager.ConnectionStrings["dalnevo"].ConnectionString))
            using (SqliteCommand cmd = new SqliteCommand(sql, cn))
            {
                // Argument i binds to @p{i}, so the SQL must number its placeholders in argument
                // order. A null argument is bound as "" and not NULL.
                for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("@p" + i, args[i] ?? "");
                cn.Open();
                return f(cmd);
            }
        }

        public static IList<T> Query<T>(string sql, params object[] args) where T : new()
        {
            return Run(sql, args, cmd =>
            {
                List<T> list = new List<T>();
                using (SqliteDataReader r = cmd.ExecuteReader())
                    while (r.Read())
                    {
                        T o = new T();
                        for (int i = 0; i < r.FieldCount; i++)
                        {
                            // GetProperty matches names case-sensitively. A column with no
                            // matching property is skipped, and a property with no column keeps
                            // its default.
                            PropertyInfo p = typeof(T).GetProperty(r.GetName(i));
                            if (p == null) continue;
                            object v = r.GetValue(i);
                            // DBNull becomes the type's default (0, false) for value types and
                            // null for reference types. Other values go through
                            // Convert.ChangeType, which turns, for example, SQLite's long into an
                            // int property.
                            p.SetValue(o, v is DBNull ? (p.PropertyType.IsValueType ? Activator.CreateInstance(p.PropertyType) : null) : Convert.ChangeType(v, p.PropertyType), null);
                        }
                        list.Add(o);
                    }
                return (IList<T>)list;
            });
        }

        public static T First<T>(string sql, params object[] args) where T : new()
        {
            IList<T> list = Query<T>(sql, args);
            // An empty result gives a new T with default values, never null, so callers detect a
            // missing row by values such as an Id of 0.
            return list.Count > 0 ? list[0] : new T();
        }

        public static int Execute(string sql, params object[] args)
        {
            return Run(sql, args, cmd => cmd.ExecuteNonQuery());
        }

        public static object Scalar(string sql, params object[] args)
        {
            return Run(sql, args, cmd => cmd.ExecuteScalar());
        }

        static PropertyInfo[] Props<T>()
        {
            // Excluding Id keeps it out of both the INSERT column list and the UPDATE SET list.
            return typeof(T).GetProperties().Where(p => p.Name != "Id").ToArray();
        }

        public static int Insert<T>(string table, T o)
        {
            PropertyInfo[] ps = Props<T>();
            // For a type with properties Id, Name and Url this builds "INSERT INTO t(Name,Url)
            // VALUES(@p0,@p1)".
            string sql = "INSERT INTO " + table + "(" + string.Join(",", ps.Select(p => p.Name)) + ") VALUES(" + string.Join(",", ps.Select((p, i) => "@p" + i)) + ")";
            return Run(sql, ps.Select(p => p.GetValue(o, null)).ToArray(), cmd =>
            {
                cmd.ExecuteNonQuery();
                // last_insert_rowid() is tracked per connection, so it has to run on this same
                // connection before Run closes it.
                cmd.CommandText = "SELECT last_insert_rowid()";
                cmd.Parameters.Clear();
                return Convert.ToInt32(cmd.ExecuteScalar());
            });
        }

        public static int Update<T>(string table, T o)
        {
            PropertyInfo[] ps = Props<T>();
            // Id gets the next placeholder after the others. With two other properties this gives
            // "SET Name=@p0,Url=@p1 WHERE Id=@p2", and the next line appends the Id value last to
            // match.
            string sql = "UPDATE " + table + " SET " + string.Join(",", ps.Select((p, i) => p.Name + "=@p" + i)) + " WHERE Id=@p" + ps.Length;
            object[] args = ps.Select(p => p.GetValue(o, null)).Concat(new object[] { typeof(T).GetProperty("Id").GetValue(o, null) }).ToArray();
            return Execute(sql, args);
        }

        public static string Ids(string ids)
        {
            int n;
            // Keeps only the pieces that parse as integers and rewrites them, so " 3,x, 07"
            // becomes "3,7". When no piece is valid it returns "0", so "IN (0)" is still valid
            // SQL.
            string s = string.Join(",", (ids ?? "").Split(',').Where(x => int.TryParse(x.Trim(), out n)).Select(x => int.Parse(x.Trim()).ToString()));
            return s == "" ? "0" : s;
        }
    }
}
