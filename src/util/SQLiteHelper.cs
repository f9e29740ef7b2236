/*
 * Runs SQL on a new SQLite connection per call, built from the static ConnectionString. That
 * string must be set first, as BaseDao.createSchema does.
 */
using System;
using System.Data;
using System.Data.SQLite;
using Newtonsoft.Json.Linq;

namespace Milalin.util
{
    /// <summary>
    /// SQLite 数据库操作
    /// </summary>
    public static class SQLiteHelper
    {
        public static string ConnectionString;

        public static SQLiteDataReader ExecuteReader(string sql)
        {
            return ExecuteReader(sql, null);
        }

        /// <summary>
        /// Closing the reader also closes its connection.
        /// </summary>
        public static SQLiteDataReader ExecuteReader(string sql, SQLiteParameter[] parameters)
        {
            SQLiteConnection conn = new SQLiteConnection(ConnectionString);
            try
            {
                conn.Open();
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                if (parameters != null)
                {
                    cmd.Parameters.AddRange(parameters);
                }
                // CloseConnection ties the connection to the reader, so the caller must close the
                // reader or the database file stays open.
                return cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                // If anything fails before the reader exists, nothing else holds the connection,
                // so it is closed here before rethrowing.
                conn.Close();
                throw;
            }
        }

        /// <summary>
        /// Binds each ? by position; a JToken value is bound as the value it holds.
        /// </summary>
        public static int ExecuteNonQuery(string sql, object[] parameters)
        {
            using (SQLiteConnection conn = new SQLiteConnection(ConnectionString))
            {
                conn.Open();
                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    if (parameters != null)
                    {
                        foreach (object p in parameters)
                        {
                            JValue jv = p as JValue;
                            // A C# null, or a JValue holding null, is bound as DBNull. The
                            // parameters have no names, so they fill the statement's ? marks in
                            // array order.
                            cmd.Parameters.Add(new SQLiteParameter { Value = (jv != null ? jv.Value : p) ?? DBNull.Value });
                        }
                    }
                    return cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
