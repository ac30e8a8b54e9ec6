using System;
using System.Data.SQLite;
using System.IO;

namespace USqlist
{
    /// <summary>
    /// 本地SQLite数据库：新建时执行程序目录下的Schema.sql.
    /// </summary>
    public class SQLiteDBHelper
    {
        private readonly string connectionString;

        public SQLiteDBHelper(string dbPath)
        {
            bool isNew = !File.Exists(dbPath);
            this.connectionString = "Data Source=" + dbPath;
            if (isNew)
            {
                this.ExecuteNonQuery(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema.sql")), null);
            }
        }

        public int ExecuteNonQuery(string sql, SQLiteParameter[] parameters)
        {
            using (SQLiteConnection connection = new SQLiteConnection(this.connectionString))
            using (SQLiteCommand command = new SQLiteCommand(sql, connection))
            {
                if (parameters != null)
                {
                    command.Parameters.AddRange(parameters);
                }
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 读取器关闭时连接随之关闭.
        /// </summary>
        public SQLiteDataReader ExecuteReader(string sql, SQLiteParameter[] parameters)
        {
            SQLiteConnection connection = new SQLiteConnection(this.connectionString);
            SQLiteCommand command = new SQLiteCommand(sql, connection);
            if (parameters != null)
            {
                command.Parameters.AddRange(parameters);
            }
            connection.Open();
            return command.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
        }
    }
}
