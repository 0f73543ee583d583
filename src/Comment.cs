/*
 * Reads, adds and removes rows of the comment table through AccessHelper, one row per Comment
 * object. The static methods build lists straight from a data reader, mapping columns 0 to 6 onto
 * the seven-argument constructor, while Insert and Delete act on the fields of a single instance.
 * The ordered GetComments splices a column and a direction into the SQL text, but only after
 * SafeOrderParam and SafeOrderType have reduced them to a plain name and to ASC, DESC or nothing.
 * Insert raises Inserted once the row is written.
 */
using System.Collections.Generic;
using System.Web;
using System.Data.OleDb;
using Core.Security;
using Core.Events;
using System;
using Ralsalin.Common.Data;

namespace Core
{
    [Permission]
    public class Comment : System.ContextBoundObject
    {
        #region SQL

        /// <summary>
        /// Format slots: {0} is the row count, {1} the sort column and {2} the direction, which may
        /// be empty.
        /// </summary>
        private const string SQL_SELECT_COMMENTS_ORDER = "SELECT TOP {0} * FROM (SELECT * FROM comment ORDER BY {1} {2}) AS T";
        private const string SQL_SELECT_COMMENTS_BY_PID = "SELECT * FROM comment WHERE pid=@pid";
        private const string SQL_SELECT_COMMENT_COUNT_BY_PID = "SELECT COUNT(id) FROM comment WHERE pid=@pid";
        private const string SQL_INSERT_COMMENT = "INSERT INTO comment(pid,name,email,website,content,[date]) VALUES(@pid,@name,@email,@website,@content,@date)";
        private const string SQL_DELETE_COMMENT_BY_ID = "DELETE FROM comment WHERE id=@id";

        #endregion

        #region Parameter

        private const string PARM_COMMENT_ID = "@id";
        private const string PARM_COMMENT_PID = "@pid";
        private const string PARM_COMMENT_NAME = "@name";
        private const string PARM_COMMENT_EMAIL = "@email";
        private const string PARM_COMMENT_WEBSITE = "@website";
        private const string PARM_COMMENT_CONTENT = "@content";
        private const string PARM_COMMENT_DATE = "@date";

        #endregion

        #region Members

        /// <summary>
        /// id is the row key that Delete uses; pid is the value the per-pid queries filter on.
        /// </summary>
        private int id, pid;
        private string name, email, website, content;
        private DateTime date;

        #endregion

        public Comment() { }
        public Comment(int id, int pid, string name, string email, string website, string content, DateTime date)
        {
            this.id = id;
            this.pid = pid;

            this.name = name;
            this.email = email;
            this.website = website;
            this.content = content;

            this.date = date;
        }

        public delegate void InsertEventHandler(object sender, EventArgs<Comment> e);

        //Member Event
        public event InsertEventHandler Inserted;
        /// <summary>
        /// Handlers receive this object as sender; with no subscribers the call does nothing.
        /// </summary>
        public virtual void OnInserted(EventArgs<Comment> e)
        {
            if (Inserted != null)
                this.Inserted(this, e);
        }
    
        #region Static

        /// <summary>
        /// count goes into TOP as an int without any check; only the order column and the direction
        /// are filtered. Example: (5, "date", "desc") gives SELECT TOP 5 * FROM (SELECT * FROM
        /// comment ORDER BY date DESC) AS T.
        /// </summary>
        public static IList<Comment> GetComments(int count, string orderParam, string orderType)
        {
            List<Comment> list = new List<Comment>();
            string sql = string.Format(SQL_SELECT_COMMENTS_ORDER, count, SafeOrderParam(orderParam), SafeOrderType(orderType));
            using (OleDbDataReader reader = AccessHelper.ExecuteReader(AccessHelper.ConnectionStringLocalTransaction, System.Data.CommandType.Text, sql, null))
            {
                while (reader.Read())
                {
                    // The ordinals assume the table's column order is id, pid, name, email,
                    // website, content, date; the typed getters throw if a column holds NULL.
                    Comment comment = new Comment(reader.GetInt32(0), reader.GetInt32(1), reader.GetString(2), reader.GetString(3), reader.GetString(4), reader.GetString(5), reader.GetDateTime(6));
                    list.Add(comment);
                }
            }            

            return list;

        }

        /// <summary>
        /// Falls back to id for null, for empty text, or for text with any character other than a
        /// letter, digit or underscore. "date" passes, while "date desc" or "id;x" becomes "id".
        /// char.IsLetterOrDigit also accepts non-ASCII letters.
        /// </summary>
        private static string SafeOrderParam(string orderParam)
        {
            if (string.IsNullOrEmpty(orderParam))
                return "id";
            foreach (char c in orderParam)
            {
                if (!char.IsLetterOrDigit(c) && c != '_')
                    return "id";
            }
            return orderParam;
        }

        /// <summary>
        /// Trims and upper-cases the input, so " desc " becomes "DESC". Anything else, including
        /// null, yields an empty string, which leaves the ORDER BY with no direction, and SQL
        /// treats that as ascending.
        /// </summary>
        private static string SafeOrderType(string orderType)
        {
            if (orderType != null)
            {
                string type = orderType.Trim().ToUpperInvariant();
                if (type == "ASC" || type == "DESC")
                    return type;
            }
            return string.Empty;
        }

        /// <summary>
        /// Unlike the ordered overload, pid is bound as a parameter, so no filtering is needed.
        /// Rows come back in whatever order the database returns them, and an unknown pid yields an
        /// empty list.
        /// </summary>
        public static List<Comment> GetComments(int pId)
        {
            List<Comment> list = new List<Comment>();
            OleDbParameter parm = new OleDbParameter(PARM_COMMENT_PID, OleDbType.Integer);
            parm.Value = pId;
            using (OleDbDataReader reader = AccessHelper.ExecuteReader(AccessHelper.ConnectionStringLocalTransaction, System.Data.CommandType.Text,SQL_SELECT_COMMENTS_BY_PID, parm))
            {
                while (reader.Read())
                {
                    Comment comment = new Comment(reader.GetInt32(0), reader.GetInt32(1), reader.GetString(2), reader.GetString(3), reader.GetString(4), reader.GetString(5), reader.GetDateTime(6));
                    list.Add(comment);
                }
            }

            return list;

        }
        /// <summary>
        /// COUNT(id) always returns one row, 0 when nothing matches. The using block disposes the
        /// connection after the helper runs.
        /// </summary>
        public static int Count(int pId)
        {
            int count = 0;
            OleDbParameter parm = new OleDbParameter(PARM_COMMENT_PID, OleDbType.Integer);
            parm.Value = pId;
            using (OleDbConnection cn = new OleDbConnection(AccessHelper.ConnectionStringLocalTransaction))
            {
                count = (int)AccessHelper.ExecuteScalar(cn, System.Data.CommandType.Text, SQL_SELECT_COMMENT_COUNT_BY_PID, parm);            
            }
            return count;
        }

        #endregion
        #region Member

        /// <summary>
        /// 插入一条留言信息
        /// </summary>
        public void Insert()
        {
            // OLE DB binds these parameters by position, not by name, so the array order must
            // match the column order in SQL_INSERT_COMMENT.
            OleDbParameter[] parms = {
			                              new OleDbParameter(PARM_COMMENT_PID, OleDbType.Integer),
                                          new OleDbParameter(PARM_COMMENT_NAME, OleDbType.VarChar),
                                          new OleDbParameter(PARM_COMMENT_EMAIL, OleDbType.VarChar),
                                          new OleDbParameter(PARM_COMMENT_WEBSITE, OleDbType.VarChar),
                                          new OleDbParameter(PARM_COMMENT_CONTENT, OleDbType.VarChar),
									      new OleDbParameter(PARM_COMMENT_DATE, OleDbType.Date)									
                                      };

            parms[0].Value = this.pid;
            parms[1].Value = this.name;
            parms[2].Value = this.email;
            parms[3].Value = this.website;
            parms[4].Value = this.content;
            parms[5].Value = this.date;
           
            // The new row's id is not read back, so Id keeps whatever value the object already
            // had.
            using (OleDbConnection cn = new OleDbConnection(AccessHelper.ConnectionStringLocalTransaction))
            {
                AccessHelper.ExecuteNonQuery(cn, System.Data.CommandType.Text, 
                    SQL_INSERT_COMMENT, parms);
            }

            // Reached only after ExecuteNonQuery returns; if it throws, Inserted is not raised.
            EventArgs<Comment> e = new EventArgs<Comment>(this);
            this.OnInserted(e);
        }
        /// <summary>
        /// 删除某一条评论
        /// </summary>
        [Method("Comment_Delete","删除评论")]
        public void Delete()
        {
            // Only id decides which row is removed; the other fields play no part. The Method
            // attribute on Delete is what Operation.GetOperationsFromDll collects as the operation
            // Comment_Delete.
            OleDbParameter parm = new OleDbParameter(PARM_COMMENT_ID, OleDbType.Integer);
            parm.Value = this.id;
            using (OleDbConnection cn = new OleDbConnection(AccessHelper.ConnectionStringLocalTransaction))
            {
                AccessHelper.ExecuteNonQuery(cn, System.Data.CommandType.Text,SQL_DELETE_COMMENT_BY_ID, parm);            
            }
        }

        #endregion

        #region Properties

        public int Id
        {
            set { id = value; }
            get { return id; }
        }

        public int Pid
        {
            set { pid = value; }
            get { return pid; }
        }

        public string Name
        {
            set { name = value; }
            get { return name; }
        }
        public string Email
        {
            set { email = value; }
            get { return email; }
        }
        public string Website
        {
            set { website = value; }
            get { return website; }
        }
        public string Content
        {
            set { content = value; }
            get { return content; }
        }

        public DateTime Date
        {
            set { date = value; }
            get { return date; }
        }
        #endregion
    }
}
