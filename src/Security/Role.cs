/*
 * Manages roles and the links between users and roles, stored in w_role, w_user and
 * w_userrolerelation. Static methods read role lists, test membership and add or remove a
 * user-role link, each opening its own connection through AccessHelper. Insert writes the role
 * held by an instance. Membership checks go through Count, which counts matching rows in the link
 * table, and the overloads without a user name take it from User.Current. Unlike Category and
 * Config, Role has no PermissionAttribute and does not derive from ContextBoundObject.
 */
namespace Core.Security
{
    using System.Collections.Generic;
    using System.Data;
    using System.Data.OleDb;
    /// <summary>
    /// 角色类
    /// </summary>
    public class Role
    {
        private const string SQL_SELECT_ROLES = "SELECT rolename,description FROM w_role";
        /// <summary>
        /// Joins the user, link and role tables on user name and role name. A user without a w_user
        /// row therefore gets no roles, even if link rows exist for that name.
        /// </summary>
        private const string SQL_SELECT_ROLES_BY_USERNAME =
            "SELECT w_role.rolename,w_role.description FROM w_user,w_userrolerelation,w_role WHERE w_user.[username]=@username AND w_user.[username]=w_userrolerelation.[username] AND w_userrolerelation.rolename=w_role.rolename";
        private const string SQL_SELECT_ROLE_BY_ROLENAME = "SELECT rolename,description FROM w_role WHERE rolename=@rolename";
        /// <summary>
        /// Counts link rows for one user-role pair. Its parameter order, rolename then username, is
        /// the order Count must add them in, because OleDb binds by position.
        /// </summary>
        private const string SQL_SELECT_ROLE_COUNT_BY_ALL = "SELECT COUNT(rolename) FROM w_userrolerelation WHERE rolename=@rolename AND [username]=@username";
        private const string SQL_INSERT_ROLE = "INSERT INTO w_role(rolename,description) VALUES(@rolename,@description)";
        /// <summary>
        /// Writes only the link row. It does not check that the user or the role exists, or that
        /// the pair is not already linked.
        /// </summary>
        private const string SQL_INSERT_USERROLERELATION = "INSERT INTO w_userrolerelation([username],rolename) VALUES(@username,@rolename)";
        /// <summary>
        /// Removes every link row for the pair, so duplicates disappear together. The role and user
        /// rows remain.
        /// </summary>
        private const string SQL_DELETE_USERROLERELATION = "DELETE FROM w_userrolerelation WHERE [username]=@username AND rolename=@rolename";

        private const string PARM_USER_USERNAME = "@username";
        private const string PARM_ROLE_ROLENAME = "@rolename";
        private const string PARM_ROLE_DESCRIPTION = "@description";
        private string roleName;
        private string description;

        /// <summary>
        /// 初始化..
        /// </summary>
        public Role()
        {
        }
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="roleName">角色名</param>
        /// <param name="description">描述</param>
        public Role(string roleName,string description)
        {
            this.roleName = roleName;
            this.description=description;            
        }
	    /// <summary>
		/// 将用户加入角色
		/// </summary>
        /// <param name="userName">用户名</param>
		/// <param name="roleName">角色名</param>
		public static void AddUserToRole(string userName,string roleName)
		{
			OleDbParameter[] parms=new OleDbParameter[]
				{
					new OleDbParameter(PARM_USER_USERNAME,OleDbType.VarChar),
					new OleDbParameter(PARM_ROLE_ROLENAME,OleDbType.VarChar)
				};
            parms[0].Value=userName;
			parms[1].Value = roleName;
			using(OleDbConnection conn = new OleDbConnection(Ralsalin.Common.Data.AccessHelper.ConnectionStringLocalTransaction))
			{
				Ralsalin.Common.Data.AccessHelper.ExecuteNonQuery(conn,CommandType.Text,SQL_INSERT_USERROLERELATION,parms);
			}
		}
        /// <summary>
        /// 将用户移除角色
        /// </summary>
        /// <param name="userName">用户名</param>
        /// <param name="roleName">角色名</param>
        public static void RemoveUserFromRole(string userName, string roleName)
        {
			OleDbParameter[] parms=new OleDbParameter[]
				{
					new OleDbParameter(PARM_USER_USERNAME,OleDbType.VarChar),
					new OleDbParameter(PARM_ROLE_ROLENAME,OleDbType.VarChar)
				};
            parms[0].Value=userName;
			parms[1].Value = roleName;	
			using(OleDbConnection conn = new OleDbConnection(Ralsalin.Common.Data.AccessHelper.ConnectionStringLocalTransaction))
			{
				Ralsalin.Common.Data.AccessHelper.ExecuteNonQuery(conn,CommandType.Text,SQL_DELETE_USERROLERELATION,parms);
			}
        }
        /// <summary>
        /// 当前用户是否在角色中
        /// </summary>
        /// <param name="roleName">角色名</param>
        /// <returns></returns>
        public static bool IsUserInRole(string roleName)
        {
            // Unlike the two-argument overload, this one skips the empty-name check and queries
            // with whatever User.Current.UserName holds.
            return Count(User.Current.UserName, roleName) > 0;
        }
        /// <summary>
        /// 用户是否在角色内
        /// </summary>
        /// <param name="userName">用户名</param>
        /// <param name="roleName">角色名</param>
        /// <returns></returns>
        public static bool IsUserInRole(string userName, string roleName)
        {
            // A null or empty name returns false without touching the database.
            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(roleName))
            {
                return false;
            }
            // Tests greater than zero rather than equal to one, so a pair linked twice still
            // counts as a member.
            return Count(userName, roleName) > 0;
        }
        /// <summary>
        /// 获取当前用户所在的角色
        /// </summary>
        /// <returns></returns>
        public static IList<Role> GetRolesForUser()
        {
            // Reads the name from User.Current on each call, so the result follows whoever is
            // current at that moment.
            return GetRoles(User.Current.UserName);
        }
        /// <summary>
        /// 统计某用户在某角色内的数量 应该只为0或1
        /// </summary>
        /// <param name="userName">用户名</param>
        /// <param name="roleName">角色名</param>
        /// <returns></returns>
        public static int Count(string userName, string roleName)
        {
            int result;
            OleDbParameter[] parms=new OleDbParameter[]
				{
                    new OleDbParameter(PARM_ROLE_ROLENAME,OleDbType.VarChar),
                    new OleDbParameter(PARM_USER_USERNAME,OleDbType.VarChar)
                   
				};
            parms[0].Value = roleName;
            parms[1].Value=userName;
            using(OleDbConnection conn=new OleDbConnection(Ralsalin.Common.Data.AccessHelper.ConnectionStringLocalTransaction))
            {
                // ExecuteScalar returns the COUNT as an object, which is turned into text and
                // parsed back to int. For example, a count of 1 becomes "1" and then 1.
                result = int.Parse(Ralsalin.Common.Data.AccessHelper.ExecuteScalar(conn, CommandType.Text, SQL_SELECT_ROLE_COUNT_BY_ALL,parms).ToString());
            }
            return result;
        }

        /// <summary>
        /// 查询获取全部角色
        /// </summary>
        /// <returns></returns>
		public static IList<Role> GetRoles()
		{
			IList<Role> roles=new List<Role>();
			// Passes null as the parameter argument, since SQL_SELECT_ROLES has no placeholders.
			using(OleDbDataReader reader=
                Ralsalin.Common.Data.AccessHelper.ExecuteReader(Ralsalin.Common.Data.AccessHelper.ConnectionStringLocalTransaction, CommandType.Text, SQL_SELECT_ROLES, null))
			{
				while(reader.Read())
				{
                    // Both columns are read with GetString, so a role with a NULL description
                    // throws here instead of being returned. The same holds in the per-user
                    // overload below.
                    Role role=new Role(reader.GetString(0),reader.GetString(1));
					roles.Add(role);
				}
			}
			return roles;
		}

        /// <summary>
        /// 获取用户所在角色集合
        /// </summary>
        /// <returns></returns>
        public static IList<Role> GetRoles(string userName)
        {
            // Returns an empty list, not null, when the user has no roles or no matching w_user
            // row.
            IList<Role> roles = new List<Role>();

            OleDbParameter parm = new OleDbParameter(PARM_USER_USERNAME, OleDbType.VarChar);
            parm.Value = userName;
            using (OleDbDataReader reader = Ralsalin.Common.Data.AccessHelper.ExecuteReader(Ralsalin.Common.Data.AccessHelper.ConnectionStringLocalTransaction, CommandType.Text, SQL_SELECT_ROLES_BY_USERNAME, parm))
            {
                while (reader.Read())
                {

                    Role role = new Role(reader.GetString(0), reader.GetString(1));
                    roles.Add(role);
                }
            }
            return roles;
        }
		
        /// <summary>
        /// 添加角色
        /// </summary>
        public void Insert()
        {
            OleDbParameter[] parms = new OleDbParameter[]
				{
					new OleDbParameter(PARM_ROLE_ROLENAME,OleDbType.VarChar),
					new OleDbParameter(PARM_ROLE_DESCRIPTION,OleDbType.VarChar)
				};
            // Uses the instance's fields as set by the constructor or properties. Nothing here
            // checks for an existing role of the same name.
            parms[0].Value = this.roleName;
            parms[1].Value = this.description;
            using (OleDbConnection conn = new OleDbConnection(Ralsalin.Common.Data.AccessHelper.ConnectionStringLocalTransaction))
            {
                Ralsalin.Common.Data.AccessHelper.ExecuteNonQuery(conn, CommandType.Text, SQL_INSERT_ROLE, parms);
            }
        }

        /// <summary>
        /// 角色名
        /// </summary>
        public string RoleName
        {
            get { return roleName; }
            set { roleName = value; }
        }
        /// <summary>
        /// 描述
        /// </summary>
        public string Description
        {
            get { return description; }
            set { description = value; }
        }        
    }
}
