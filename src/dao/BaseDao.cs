/*
 * Locates the SQLite database file and creates its tables from a script next to the program.
 */
using System;
using System.Configuration;
using System.IO;
using Milalin.util;

namespace Milalin.dao
{
    /// <summary>
    /// 数据库位置，由 App.config 的 dbpath 设定，默认在程序旁边
    /// </summary>
    public class BaseDao
    {
        /// <summary>
        /// Path.Combine returns the setting unchanged when it is absolute; otherwise it resolves
        /// under the program folder.
        /// </summary>
        public static string dbpath = "Data Source=" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["dbpath"] ?? "print.db") + ";";

        /// <summary>
        /// 建表（已有的表不动）
        /// </summary>
        public static void createSchema()
        {
            SQLiteHelper.ConnectionString = dbpath;
            SQLiteHelper.ExecuteNonQuery(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dao", "schema.sql")), null);
        }
    }
}
