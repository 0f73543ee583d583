/*
 * Runs OLE DB commands for the library, using the AccessConnString entry of the host's config
 * file. That entry is read in the type initializer, so a missing entry makes the first use of the
 * class throw. Every public method passes through PrepareCommand, which opens the connection and
 * attaches the parameters. ExecuteNonQuery and ExecuteScalar work on a connection that the caller
 * owns and must close, while ExecuteReader opens its own connection and hands it to the reader.
 */
using System.Configuration;
using System.Data;
using System.Data.OleDb;

namespace Ralsalin.Common.Data
{
    /// <summary>
    /// Access 数据库访问助手(OLE DB)。
    /// </summary>
    public static class AccessHelper
    {
        /// <summary>
        /// 连接字符串,取自使用本库的程序的配置文件(web.config / App.config)中名为 AccessConnString 的连接字符串。
        /// </summary>
        public static readonly string ConnectionStringLocalTransaction = ConfigurationManager.ConnectionStrings["AccessConnString"].ConnectionString;

        /// <summary>
        /// 在给定连接上执行语句,返回受影响的行数。
        /// </summary>
        public static int ExecuteNonQuery(OleDbConnection connection, CommandType cmdType, string cmdText, params OleDbParameter[] commandParameters)
        {
            return PrepareCommand(connection, cmdType, cmdText, commandParameters).ExecuteNonQuery();
        }

        /// <summary>
        /// 执行查询,返回的读取器在关闭(Dispose)时一并关闭其连接。
        /// </summary>
        public static OleDbDataReader ExecuteReader(string connectionString, CommandType cmdType, string cmdText, params OleDbParameter[] commandParameters)
        {
            OleDbConnection conn = new OleDbConnection(connectionString);
            try
            {
                // On success the reader owns the connection; the catch closes it only when
                // preparing or executing fails, since nothing else would close it.
                return PrepareCommand(conn, cmdType, cmdText, commandParameters).ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                conn.Close();
                throw;
            }
        }

        /// <summary>
        /// 在给定连接上执行查询,返回第一行第一列。
        /// </summary>
        public static object ExecuteScalar(OleDbConnection connection, CommandType cmdType, string cmdText, params OleDbParameter[] commandParameters)
        {
            // Yields null when the query returns no rows.
            return PrepareCommand(connection, cmdType, cmdText, commandParameters).ExecuteScalar();
        }

        /// <summary>
        /// 打开连接并准备命令;参数为 null 时不加参数。
        /// </summary>
        private static OleDbCommand PrepareCommand(OleDbConnection conn, CommandType cmdType, string cmdText, OleDbParameter[] cmdParms)
        {
            // The connection must arrive closed, since opening a connection that is already open
            // throws.
            conn.Open();
            OleDbCommand cmd = new OleDbCommand(cmdText, conn);
            cmd.CommandType = cmdType;
            if (cmdParms != null)
            {
                foreach (OleDbParameter parm in cmdParms)
                {
                    cmd.Parameters.Add(parm);
                }
            }
            return cmd;
        }
    }
}
