/*
 * Thin SQLite helpers. Each Execute call opens a fresh connection for a DBKey, builds a
 * parameterized command and disposes both when done, so no connection is shared between calls.
 */
using System;
using System.IO;
using Microsoft.Data.Sqlite;

namespace HouseClient
{
    /// <summary>
    /// SQLite 访问的公共方法
    /// </summary>
    public static class DbHelper
    {
        /// <summary>
        /// 建立数据目录与图片目录，库文件在第一次打开时建立
        /// </summary>
        public static void Initial()
        {
            DBKey key = DBKey.Default;
            // GetDirectoryName of the database file gives the data folder. CreateDirectory does
            // nothing if the folder already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(key.DbFile));
            Directory.CreateDirectory(key.ImagePath);
        }

        public static SqliteConnection Open(DBKey key)
        {
            SqliteConnection conn = new SqliteConnection(key.ConnectionString);
            conn.Open();
            return conn;
        }

        /// <summary>
        /// 建立命令，args 依次为参数名、参数值
        /// </summary>
        public static SqliteCommand Command(SqliteConnection conn, string sql, params object[] args)
        {
            SqliteCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            // Arguments pair up as name then value. With an odd count, the last name has no value
            // and is skipped; for example, 3 arguments add one parameter.
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                // A null value is bound as DBNull.Value, so SQL NULL is stored.
                cmd.Parameters.AddWithValue((string)args[i], args[i + 1] ?? DBNull.Value);
            }
            return cmd;
        }

        public static int ExecuteNonQuery(DBKey key, string sql, params object[] args)
        {
            using (SqliteConnection conn = Open(key))
            using (SqliteCommand cmd = Command(conn, sql, args))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        public static object ExecuteScalar(DBKey key, string sql, params object[] args)
        {
            using (SqliteConnection conn = Open(key))
            using (SqliteCommand cmd = Command(conn, sql, args))
            {
                return cmd.ExecuteScalar();
            }
        }
    }
}
