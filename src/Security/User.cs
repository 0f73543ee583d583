/*
 * Maps rows of the w_user table, reached through AccessHelper and OleDb, and tracks the logged-in
 * user in the ASP.NET session. Login loads the row by user name and compares Md5.Encrypt of the
 * given password with the stored value. On a match it puts the User under the session key that
 * Current, IsLogin and Logout use. Insert, Update and Delete write the object's fields back,
 * hashing the password on the way. A User read from the database therefore holds the hash in its
 * password field, and Update relies on this to avoid hashing twice.
 */
using System;
using System.Data;
using Ralsalin.Common;
using Ralsalin.Common.Data;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Web;
using Ralsalin.Common.Security;

namespace Core.Security
{
    /// <summary>
    /// 用户。
    /// </summary>
    public class User
    {
        #region Constant

        // Select all.
        private const string SQL_SELECT_USERS = "SELECT [username],[password],type,email FROM w_user";

        // Select by username.
        private const string SQL_SELECT_USER_BY_USERNAME = "SELECT [username],[password],[type],email FROM w_user WHERE [username]=@username";

        // Insert.
        private const string SQL_INSERT_USER = "INSERT INTO w_user([username],[password],type,email) VALUES(@username,@password,@type,@email)";

        // Update.
        private const string SQL_UPDATE_USER = "UPDATE w_user SET [password]=@password,type=@type,email=@email WHERE [username]=@username";

        // Delete.
        private const string SQL_DELETE_USER = "DELETE FROM w_user WHERE username=@username";

        // Params.
        private const string PARM_USER_USERNAME = "@username";
        private const string PARM_USER_PASSWORD = "@password";
        private const string PARM_USER_TYPE = "@type";
        private const string PARM_USER_EMAIL = "@email";

        #endregion

        /// <summary>
        /// 用户名。
        /// </summary>
        private string userName;
        /// <summary>
        /// 密码。
        /// </summary>
        private string password;
        /// <summary>
        /// 类型。
        /// </summary>
        private int type;
        /// <summary>
        /// Email。
        /// </summary>
        private string email;

        #region Constructor

        /// <summary>
        /// 用户。
        /// </summary>
        public User()
        {
        }

        /// <summary>
        /// 用户。
        /// </summary>
        /// <param name="userName">用户名。</param>
        /// <param name="password">密码。</param>
        /// <param name="type">类型。</param>
        /// <param name="email">Email。</param>
        public User(string userName, string password, int type, string email)
        {
            this.userName = userName;
            this.password = password;
            this.type = type;
            this.email = email;
        }

        #endregion

        /// <summary>
        /// 当前用户(登录后)。
        /// </summary>
        public static User Current
        {
            // Returns null when nobody has logged in during this session, or when the entry under
            // the key is not a User. It needs a current HttpContext with session state.
            get { return HttpContext.Current.Session["RALSALIN"] as User; }
        }

        /// <summary>
        /// 登录。
        /// </summary>
        /// <param name="userName">用户名。</param>
        /// <param name="password">密码。</param>
        public static void Login(string userName, string password)
        {
            // GetUser never returns null. For an unknown name it returns a blank User with a null
            // password instead.
            User user = User.GetUser(userName);

            // The stored password is a hash, so the plain input is hashed before the comparison. A
            // wrong password leaves the session unchanged, and nothing reports the failure.
            if (Md5.Encrypt(password) == user.password)
            {
                // An existing session user is kept, so logging in as someone else without calling
                // Logout first leaves the earlier user in place.
                if (HttpContext.Current.Session["RALSALIN"] == null)
                {
                    HttpContext.Current.Session.Add("RALSALIN", user);
                }
            }
        }

        /// <summary>
        /// 退出。
        /// </summary>
        public static void Logout()
        {
            HttpContext.Current.Session.Remove("RALSALIN");
        }

        /// <summary>
        /// 是否登录。
        /// </summary>
        public static bool IsLogin
        {
            get { return HttpContext.Current.Session["RALSALIN"] == null ? false : true; }
        }

        /// <summary>
        /// 找出所有用户。
        /// </summary>
        public static IList<User> GetUsers()
        {
            IList<User> users = new List<User>();

            using (OleDbDataReader reader = AccessHelper.ExecuteReader(AccessHelper.ConnectionStringLocalTransaction, CommandType.Text, SQL_SELECT_USERS, null))
            {
                while (reader.Read())
                {
                    // Columns are read by ordinal in the SELECT order: username, password, type,
                    // email. A NULL in any of them makes GetString or GetInt32 throw.
                    User user = new User(reader.GetString(0), reader.GetString(1), reader.GetInt32(2), reader.GetString(3));
                    users.Add(user);
                }
            }

            return users;
        }

        /// <summary>
        /// 根据用户名查找用户。
        /// </summary>
        /// <param name="username">用户名。</param>
        public static User GetUser(string username)
        {
            // Starts as a blank User so that callers always get an object, even when no row
            // matches. A miss shows up as a null UserName.
            User user = new User();

            OleDbParameter parmUsername = new OleDbParameter(PARM_USER_USERNAME, OleDbType.VarChar);
            parmUsername.Value = username;

            using (OleDbDataReader reader = AccessHelper.ExecuteReader(AccessHelper.ConnectionStringLocalTransaction, CommandType.Text, SQL_SELECT_USER_BY_USERNAME, parmUsername))
            {
                if (reader.Read())
                {
                    // Only the first matching row is read.
                    user = new User(reader.GetString(0), reader.GetString(1), reader.GetInt32(2), reader.GetString(3));
                }
            }

            return user;
        }

        /// <summary>
        /// Insert.
        /// </summary>
        public void Insert()
        {
            OleDbParameter[] parms = new OleDbParameter[] { 
                new OleDbParameter(PARM_USER_USERNAME, OleDbType.VarChar), 
                new OleDbParameter(PARM_USER_PASSWORD, OleDbType.VarChar), 
                new OleDbParameter(PARM_USER_TYPE, OleDbType.Integer), 
                new OleDbParameter(PARM_USER_EMAIL, OleDbType.VarChar) };
            parms[0].Value = this.userName;
            // Only the hash is stored, and the object keeps the plain value in its field after the
            // insert.
            parms[1].Value = Md5.Encrypt(this.password);
            parms[2].Value = this.type;
            parms[3].Value = this.email;

            // The using block disposes the connection after AccessHelper runs the command on it.
            using(OleDbConnection conn=new OleDbConnection(AccessHelper.ConnectionStringLocalTransaction))
            {
                AccessHelper.ExecuteNonQuery(conn, CommandType.Text, SQL_INSERT_USER, parms); 
            }
        }

        /// <summary>
        /// Update.
        /// </summary>
        public void Update()
        {
            // The array order is password, type, email, username, which matches the placeholders
            // in SQL_UPDATE_USER, because OleDb binds parameters by position rather than by name.
            // The hash check below costs an extra read. For a name not in the table, GetUser gives
            // a null password, so any set password gets hashed.
            OleDbParameter[] parms = new OleDbParameter[] { 
                new OleDbParameter(PARM_USER_PASSWORD, OleDbType.VarChar), 
                new OleDbParameter(PARM_USER_TYPE, OleDbType.Integer), 
                new OleDbParameter(PARM_USER_EMAIL, OleDbType.VarChar), 
                new OleDbParameter(PARM_USER_USERNAME, OleDbType.VarChar) };
            // 由 GetUser 读出的用户，password 已是散列值，未改时原样保存。
            parms[0].Value = this.password == User.GetUser(this.userName).password ? this.password : Md5.Encrypt(this.password);
            parms[1].Value = this.type;
            parms[2].Value = this.email;
            parms[3].Value = this.userName;

            using (OleDbConnection conn = new OleDbConnection(AccessHelper.ConnectionStringLocalTransaction))
            {
                AccessHelper.ExecuteNonQuery(conn, CommandType.Text, SQL_UPDATE_USER, parms);
            }
        }

        /// <summary>
        /// Delete.
        /// </summary>
        public void Delete()
        {
            OleDbParameter parmUsername = new OleDbParameter(PARM_USER_USERNAME, OleDbType.VarChar);
            parmUsername.Value = this.userName;

            using (OleDbConnection conn = new OleDbConnection(AccessHelper.ConnectionStringLocalTransaction))
            {
                // Removes every row with this user name. The affected-row count is ignored, so
                // nothing reports whether a row existed.
                AccessHelper.ExecuteNonQuery(conn, CommandType.Text, SQL_DELETE_USER, parmUsername);
            }
        }

        #region Properties

        /// <summary>
        /// 用户名。
        /// </summary>
        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }

        /// <summary>
        /// 密码。
        /// </summary>
        public string Password
        {
            get { return password; }
            // Stored as given: Insert and Update hash it, and a User loaded from the database
            // already holds the hash here.
            set { password = value; }
        }

        /// <summary>
        /// 类型。
        /// </summary>
        public int Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// Email。
        /// </summary>
        public string Email
        {
            get { return email; }
            set { email = value; }
        }

        #endregion
    }
}
