/*
 * Stores and checks role-to-operation grants in the w_roleoperationrelation table, where each row
 * pairs a role name with an operation name. IsPermission and CheckException run Count once for
 * each role returned by Role.GetRolesForUser and stop at the first role that has a matching row.
 * Instances hold one pair and write or remove it through Insert and Delete, while the static
 * lookups build new instances from reader rows. Every statement goes through AccessHelper with
 * OleDb parameters on ConnectionStringLocalTransaction.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using Ralsalin.Common.Data;

namespace Core.Security
{
	public class Permission
	{
		#region SqlString

		/// <summary>
		/// The readers below depend on the column order rolename,name: index 0 becomes the role and
		/// index 1 the operation.
		/// </summary>
		private const string SQL_SELECT_PERMISSIONS_BY_ROLENAME		= "SELECT rolename,name FROM w_roleoperationrelation WHERE rolename=@rolename";
		private const string SQL_SELECT_PERMISSIONS_BY_NAME		    = "SELECT rolename,name FROM w_roleoperationrelation WHERE name=@name";
		/// <summary>
		/// OleDb binds parameters by position rather than by name, so every parameter array below
		/// lists the role before the operation to match the placeholder order in these statements.
		/// </summary>
		private const string SQL_SELECT_PERMISSION_COUNT_BY_ALL	    = "SELECT COUNT(rolename) FROM w_roleoperationrelation WHERE rolename=@rolename AND name=@name";
		private const string SQL_DELETE_PERMISSION_BY_ALL			= "DELETE FROM w_roleoperationrelation WHERE rolename=@rolename AND name=@name";
		private const string SQL_INSERT_PERMISSION					= "INSERT INTO w_roleoperationrelation(rolename,name) VALUES(@rolename,@name)";
		private const string SQL_DELETE_PERMISSIONS_BY_ROLENAME	= "DELETE FROM w_roleoperationrelation WHERE rolename=@rolename";

		private const string PARM_PERMISSION_ROLENAME  = "@rolename";
		private const string PARM_PERMISSION_NAME	   = "@name";

		
		#endregion
		
		private string roleName;
		private string operationName;
		
        #region Constructors

        public Permission()
		{
		}

        public Permission(string roleName, string operationName)
        {
            this.roleName        = roleName;
            this.operationName   = operationName;

        }

        #endregion

        #region Static

        /// <summary>
        /// Returns true as soon as any of the current user's roles has at least one row for the
        /// operation. With no roles the loop never runs and the result is false. Each role checked
        /// costs one COUNT query.
        /// </summary>
        public static bool IsPermission(string operationName)
        {
            foreach(Role role in Role.GetRolesForUser())
            {
                if (Permission.Count(role.RoleName,operationName)>0)
                {
                    return true;
                }
            }
            return  false;
        }

        /// <summary>
        /// Checks only the given role and ignores the current user's roles.
        /// </summary>
        public static bool IsPermission(string roleName,string operationName)
        {
            return (Permission.Count(roleName,operationName)>0);
        }

        /// <summary>
        /// Runs the same per-role search as IsPermission but throws instead of returning false. The
        /// message includes the operation name, so callers can use this as a guard before doing the
        /// operation.
        /// </summary>
        public static void CheckException(string operationName)
        {
            bool isRight = false;
            foreach(Role role in Role.GetRolesForUser())
            {
                if (Permission.Count(role.RoleName,operationName)>0)
                {
                    isRight = true;
                    break;
                }
            }
            if (!isRight)
            {
                throw new Exception("没有权限执行"+operationName+"操作!");
            }
        }

        /// <summary>
        /// Writes a new row for the pair without counting existing rows first.
        /// </summary>
        public static void PermissionOperationForRole(string roleName, string operationName)
        {
            Permission permission = new Permission(roleName,operationName);
            permission.Insert();
        }

        /// <summary>
        /// The delete matches both columns, so it removes every row for the pair in one statement,
        /// duplicates included.
        /// </summary>
        public static void RemoveOperationFromRole(string roleName, string operationName)
        {
            Permission permission = new Permission(roleName,operationName);
            permission.Delete();
        }


        /// <summary>
        /// Reads each matching row into a new Permission. When the role has no rows it returns an
        /// empty list, not null.
        /// </summary>
        public static IList<Permission> GetPermissionsByRoleName(string roleName)
        {
            IList<Permission> permissions = new List<Permission>();
            OleDbParameter[] param = new OleDbParameter[] {
                                                              new OleDbParameter(PARM_PERMISSION_ROLENAME,OleDbType.VarChar) };
            param[0].Value = roleName;

            using(System.Data.OleDb.OleDbDataReader dr = AccessHelper.ExecuteReader(AccessHelper.ConnectionStringLocalTransaction,System.Data.CommandType.Text,SQL_SELECT_PERMISSIONS_BY_ROLENAME,param))
            {
                while (dr.Read())
                {
                    // GetString throws on a DBNull value, so a row with a null column ends the
                    // read with an exception.
                    Permission permission = new Permission(dr.GetString(0),dr.GetString(1));
                    permissions.Add(permission);
                }
            }
            return permissions;
        }

        /// <summary>
        /// Works like GetPermissionsByRoleName but filters on the operation column, so it lists
        /// every role granted that operation.
        /// </summary>
        public static IList<Permission> GetPermissionsByOperationName(string operationName)
        {
            IList<Permission> permissions = new List<Permission>();
            OleDbParameter[] param = new OleDbParameter[] {
                                                              new OleDbParameter(PARM_PERMISSION_NAME,OleDbType.VarChar) };
            param[0].Value = operationName;

            using(System.Data.OleDb.OleDbDataReader dr = AccessHelper.ExecuteReader(AccessHelper.ConnectionStringLocalTransaction,System.Data.CommandType.Text,SQL_SELECT_PERMISSIONS_BY_NAME,param))
            {
                while (dr.Read())
                {
                    Permission permission = new Permission(dr.GetString(0),dr.GetString(1));
                    permissions.Add(permission);
                }
            }
            return permissions;
        }

        /// <summary>
        /// Returns the number of rows that hold exactly this role and operation; the checks above
        /// only test whether it is greater than zero. The scalar is converted through its string
        /// form, so a COUNT result of 3 becomes "3" and then 3.
        /// </summary>
        public static int Count(string roleName,string operationName)
        {
            int num;
            OleDbParameter[] param = new OleDbParameter[] { 
                                                              new OleDbParameter(PARM_PERMISSION_ROLENAME,OleDbType.VarChar),
                                                              new OleDbParameter(PARM_PERMISSION_NAME,OleDbType.VarChar) };
            param[0].Value = roleName;
            param[1].Value = operationName;
            // The connection belongs to this call alone and is disposed when the using block ends.
            using(OleDbConnection conn = new OleDbConnection(AccessHelper.ConnectionStringLocalTransaction))
            {
                num = Int32.Parse(AccessHelper.ExecuteScalar(conn,System.Data.CommandType.Text,SQL_SELECT_PERMISSION_COUNT_BY_ALL,param).ToString());
            }
            return num;

        }


        #endregion

        #region Members

        /// <summary>
        /// Writes the instance's current RoleName and OperationName, so set both before calling;
        /// the parameterless constructor leaves them null.
        /// </summary>
        public void Insert()
        {
            OleDbParameter[] param = new OleDbParameter[] {
                                                              new OleDbParameter(PARM_PERMISSION_ROLENAME,OleDbType.VarChar),
                                                              new OleDbParameter(PARM_PERMISSION_NAME,OleDbType.VarChar) };
            param[0].Value = roleName;
            param[1].Value = operationName;

            using(OleDbConnection conn = new OleDbConnection(AccessHelper.ConnectionStringLocalTransaction))
            {
                 AccessHelper.ExecuteNonQuery(conn,System.Data.CommandType.Text,SQL_INSERT_PERMISSION,param);
            }
        }

        /// <summary>
        /// Removes the rows matching both fields of this instance. Deleting a pair that has no row
        /// does nothing.
        /// </summary>
        public void Delete()
        {
            OleDbParameter[] param = new OleDbParameter[] {
                                                              new OleDbParameter(PARM_PERMISSION_ROLENAME,OleDbType.VarChar),
                                                              new OleDbParameter(PARM_PERMISSION_NAME,OleDbType.VarChar) };
            param[0].Value = roleName;
            param[1].Value = operationName;

            using(OleDbConnection conn = new OleDbConnection(AccessHelper.ConnectionStringLocalTransaction))
            {
                AccessHelper.ExecuteNonQuery(conn,System.Data.CommandType.Text,SQL_DELETE_PERMISSION_BY_ALL,param);
            }
        }


        /// <summary>
        /// 删除该角色的全部授权。
        /// </summary>
        public void DeleteAll(string roleName)
        {
            // Filters on the argument rather than on this instance's roleName field, so the
            // instance's own fields have no effect here.
            OleDbParameter param = new OleDbParameter(PARM_PERMISSION_ROLENAME,OleDbType.VarChar);
            param.Value = roleName;

            using(OleDbConnection conn = new OleDbConnection(AccessHelper.ConnectionStringLocalTransaction))
            {
                AccessHelper.ExecuteNonQuery(conn,System.Data.CommandType.Text,SQL_DELETE_PERMISSIONS_BY_ROLENAME,param);
            }
        }
		#endregion
		
		#region Properties

        public string RoleName
        {
            get { return roleName; }
            set { roleName = value; }
        }

        public string OperationName
        {
            get { return operationName; }
            set { operationName = value; }
        }

        #endregion
	}
}
