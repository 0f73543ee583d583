/*
 * Keeps one user info string and saves it in the [user] table through AccessHelper over OleDb.
 * GetUserInfo reads the info column into a new User, and Update writes this instance's info back;
 * Update also carries a Method attribute alongside the class's Permission attribute.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Web;
using Ralsalin.Common.Data;
using Core.Security;


namespace Core
{
	/// <summary>
	/// 用户对象
	/// </summary>
	[Permission]
	public class User : ContextBoundObject
	{


		#region SQL

		private const string SQL_SELECT_USER = "SELECT info FROM [user]";

		private const string SQL_INSERT_USER = "INSERT INTO [user](info) VALUES(@info)";

		private const string SQL_UPDATE_USER = "UPDATE [user] SET info=@info";

		#endregion

		#region Parameters

		private const string PARM_USER_INFO = "@info";

		#endregion



        #region 变量


        private string info;
        #endregion


        public User() {
        }


        public User(string info)
        {
            this.info = info;
        }


        /// <summary>
		/// 获取用户对象的相关信息
		/// </summary>
		public User GetUserInfo() {
			
			// Starts as an empty User, so the caller gets a null Info when the table has no rows.
			User user = new User();
			using(OleDbDataReader reader = AccessHelper.ExecuteReader(AccessHelper.ConnectionStringLocalTransaction,CommandType.Text,SQL_SELECT_USER))
			{
				// Only the first returned row is used; any others are ignored.
				if( reader.Read() )
				{
					user = new User(reader.GetString(0));
				}
			}
			return user;
		}



		#region 更新用户信息

		
		/// <summary>
		/// 更新用户信息
		/// </summary>
		[Method("User_Update","更新用户信息")]
		public void Update()
		{
			// The parameter name must match @info in SQL_UPDATE_USER.
			OleDbParameter prm = new OleDbParameter(PARM_USER_INFO,OleDbType.VarChar);
			prm.Value = this.info;
		
			using(OleDbConnection conn = new OleDbConnection(AccessHelper.ConnectionStringLocalTransaction))
			{
				// With no WHERE clause, every row in [user] receives this info value.
				AccessHelper.ExecuteNonQuery(conn,CommandType.Text,SQL_UPDATE_USER,prm);
			}
		}
        #endregion






        #region 公共属性




        #region info


        /// <summary>
        /// 用户信息
        /// </summary>
	public string Info {
			get {return this.info;}
			set {this.info = value;}
		}

        #endregion






        #endregion
    }
}
