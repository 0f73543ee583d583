// 替身(stand-in):代替 Microsoft Access(Jet)数据库引擎及其 OLE DB 提供程序 System.Data.OleDb。
// Mono 的 System.Data.OleDb 各成员只抛出 NotImplementedException,而 Jet 只在 Windows 上有,
// 所以不在 Windows 上编译时,本文件的同名类型编入库中(源代码中的类型优先,警告 CS0436 已关闭)。
// 只有本项目代码调用的成员;实际工作交给 SQLite(Mono.Data.Sqlite),连接字符串中的 Data Source
// 指定数据库文件。给定的 SQL 原样接收,按 Jet 的方式处理:参数按位置绑定(多余的参数忽略),
// SELECT TOP n,计数等整数标量返回 Int32。
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    /// <summary>
    /// 本项目用到的参数类型。
    /// </summary>
    public enum OleDbType
    {
        Integer,
        VarChar,
        Date,
        TinyInt
    }

    /// <summary>
    /// 参数:只按位置绑定,名称与类型不影响绑定。
    /// </summary>
    public class OleDbParameter
    {
        private object value;

        /// <summary>
        /// This stub drops the name and data type, unlike System.Data.OleDb, where the parameter
        /// keeps them as ParameterName and OleDbType.
        /// </summary>
        public OleDbParameter(string name, OleDbType dataType)
        {
        }

        public object Value
        {
            get { return value; }
            set { this.value = value; }
        }
    }

    /// <summary>
    /// 连接:打开 Data Source 指定的 SQLite 数据库文件。
    /// </summary>
    public class OleDbConnection : IDisposable
    {
        internal SqliteConnection connection;

        public OleDbConnection(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            // Only Data Source is used here, and Provider and all other keys are ignored, whereas
            // the real OleDbConnection hands the whole string to the named provider.
            connection = new SqliteConnection("Data Source=" + builder["Data Source"]);
        }

        public void Open()
        {
            connection.Open();
        }

        public void Close()
        {
            connection.Close();
        }

        public void Dispose()
        {
            connection.Dispose();
        }
    }

    /// <summary>
    /// 命令:把 Jet 的 SQL 译成 SQLite 的 SQL 后执行。
    /// </summary>
    public class OleDbCommand
    {
        private string commandText;
        private OleDbConnection connection;
        private CommandType commandType = CommandType.Text;
        private List<OleDbParameter> parameters = new List<OleDbParameter>();

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            this.commandText = cmdText;
            this.connection = connection;
        }

        /// <summary>
        /// The command type is stored but never read, so StoredProcedure or TableDirect run as
        /// plain text, unlike the real OleDbCommand.
        /// </summary>
        public CommandType CommandType
        {
            get { return commandType; }
            set { commandType = value; }
        }

        public List<OleDbParameter> Parameters
        {
            get { return parameters; }
        }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand cmd = Translate())
            {
                return cmd.ExecuteNonQuery();
            }
        }

        public object ExecuteScalar()
        {
            using (SqliteCommand cmd = Translate())
            {
                // Jet 的 COUNT 等整数标量为 Long(Int32)
                object value = cmd.ExecuteScalar();
                return value is long ? (object)Convert.ToInt32(value) : value;
            }
        }

        public OleDbDataReader ExecuteReader(CommandBehavior behavior)
        {
            return new OleDbDataReader(Translate().ExecuteReader(behavior));
        }

        private SqliteCommand Translate()
        {
            RegexOptions options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
            string sql = commandText;
            // SELECT TOP n ... 即 SELECT ... LIMIT n
            Match top = Regex.Match(sql, @"^\s*SELECT\s+TOP\s+(\d+)\s+(.*)$", options);
            if (top.Success)
            {
                sql = "SELECT " + top.Groups[2].Value + " LIMIT " + top.Groups[1].Value;
            }
            // 参数按位置绑定:第 i 个占位符取第 i 个参数,多余的参数忽略
            SqliteCommand cmd = new SqliteCommand(connection.connection);
            int index = 0;
            cmd.CommandText = Regex.Replace(sql, @"@\w+", delegate(Match m)
            {
                string name = "@p" + index;
                if (index < parameters.Count)
                {
                    cmd.Parameters.AddWithValue(name, parameters[index].Value);
                }
                index++;
                return name;
            });
            return cmd;
        }
    }

    /// <summary>
    /// 读取器:关闭时按 CommandBehavior.CloseConnection 一并关闭连接。
    /// </summary>
    public class OleDbDataReader : IDisposable
    {
        private SqliteDataReader reader;

        internal OleDbDataReader(SqliteDataReader reader)
        {
            this.reader = reader;
        }

        public bool Read()
        {
            return reader.Read();
        }

        public bool IsDBNull(int i)
        {
            return reader.IsDBNull(i);
        }

        public int GetInt32(int i)
        {
            return reader.GetInt32(i);
        }

        public byte GetByte(int i)
        {
            return reader.GetByte(i);
        }

        public string GetString(int i)
        {
            return reader.GetString(i);
        }

        public DateTime GetDateTime(int i)
        {
            return reader.GetDateTime(i);
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}
