/*
 * Keeps named operations, each a name with a description, in the w_operation table and can rebuild
 * that list from an assembly. GetOperationsFromDll finds operations by reflection over methods
 * tagged with MethodAttribute. GetOperations reads them back from the table, and its role overload
 * matches them against the role's permissions one query at a time. Insert adds one row from an
 * instance's fields, and DeleteAll empties the whole table.
 */
using System.Collections.Generic;
using System;
using System.Reflection;
using System.Data.OleDb;
using Ralsalin.Common.Data;

namespace Core.Security
{
    //操作
    public class Operation
    {
        #region SQL
        private const string SQL_SELECT_OPERATIONS = "SELECT name,description FROM w_operation";
        private const string SQL_SELECT_OPERATION_BY_NAME = "SELECT name,description FROM w_operation WHERE name=@name";
        private const string SQL_INSERT_OPERATION = "INSERT INTO w_operation(name,description) VALUES(@name,@description)";
        private const string SQL_DELETE_OPERATIONS = "DELETE FROM w_operation";
        #endregion

        #region Parameter

        private const string PARM_OPERATION_NAME = "@name";
        private const string PARM_OPERATION_DESCRIPTION = "@description";
       

        #endregion

        #region Members

        private string name, description;

        #endregion

        public Operation(){ }
        public Operation(string name, string description)
        {
            this.name = name;
            this.description = description;

        }

        #region Static

        /// <summary>
        /// Loads the assembly at path and checks every public method that Type.GetMethods returns
        /// for each of its types. The false argument counts only attributes applied directly to the
        /// method. Each attribute gives one Operation. Names are compared with case-sensitive ==,
        /// and an attribute whose name was already seen is dropped, so the first description wins.
        /// Example: two methods both tagged Comment_Delete yield one entry.
        /// </summary>
        public static IList<Operation> GetOperationsFromDll(string path)
        {
            IList<Operation> list = new List<Operation>();
            bool bIsDuplicate;
            Assembly assembly = Assembly.LoadFrom(path);
            foreach (Type type in assembly.GetTypes())
            {
                foreach (MethodInfo method in type.GetMethods())
                {
                    object[] attrs = method.GetCustomAttributes(typeof(MethodAttribute), false);
                    if (attrs.Length > 0)
                    {
                        foreach (MethodAttribute attr in attrs)
                        {
                            Operation operation = new Operation(attr.Name, attr.Description);

                            // This is a linear scan of the list built so far, so the cost grows
                            // with the square of the attribute count.
                            bIsDuplicate = false;
                            //运算符已存在，以故不予添加
                            foreach (Operation op in list)
                            {
                                if (op.Name == operation.Name)
                                {
                                    bIsDuplicate = true;
                                    break;
                                }
                            }

                            if (!bIsDuplicate)
                                list.Add(operation);
                        }
                    }
                  
                }
            }

            return list;
        }

        /// <summary>
        /// Returns every row in the order the reader yields them; an empty table gives an empty
        /// list.
        /// </summary>
        public static IList<Operation> GetOperations()
        {
            IList<Operation> list = new List<Operation>();
            
            using (OleDbDataReader reader = AccessHelper.ExecuteReader(AccessHelper.ConnectionStringLocalTransaction,
                                                                                  System.Data.CommandType.Text,
                                                                                  SQL_SELECT_OPERATIONS, null))               
            {
                while (reader.Read())
                {
                    Operation operation = new Operation(reader.GetString(0), reader.GetString(1));
                    list.Add(operation);                    
                }
            }

            return list;
        
        }

        /// <summary>
        /// 授予该角色的操作,各带其描述;未存入 w_operation 的操作不列出。
        /// </summary>
        public  IList<Operation> GetOperations(string roleName)
        {
            IList<Operation> list = new List<Operation>();

            // Runs one query per permission. A permission whose operation name has no row is
            // skipped, and if several rows match, only the first is used. The method reads no
            // instance field, so any Operation object can call it.
            foreach (Permission permission in Permission.GetPermissionsByRoleName(roleName))
            {
                OleDbParameter parm = new OleDbParameter(PARM_OPERATION_NAME, OleDbType.VarChar);
                parm.Value = permission.OperationName;
                using (OleDbDataReader reader = AccessHelper.ExecuteReader(AccessHelper.ConnectionStringLocalTransaction,
                                                                                      System.Data.CommandType.Text,
                                                                                      SQL_SELECT_OPERATION_BY_NAME, parm))
                {
                    if (reader.Read())
                    {
                        list.Add(new Operation(reader.GetString(0), reader.GetString(1)));
                    }
                }
            }

            return list;
        }
        #endregion

        #region Member

        /// <summary>
        /// Writes name and description as they stand. OLE DB binds the two parameters by position,
        /// so their order must match the column list. Nothing here checks for an existing row with
        /// the same name.
        /// </summary>
        public void Insert()
        {
            OleDbParameter[] parms = {
			                              new OleDbParameter(PARM_OPERATION_NAME, OleDbType.VarChar),
                                          new OleDbParameter(PARM_OPERATION_DESCRIPTION, OleDbType.VarChar),									
                                      };

            parms[0].Value = this.name;
            parms[1].Value = this.description;

            using (OleDbConnection cn = new OleDbConnection(AccessHelper.ConnectionStringLocalTransaction))
            {
                AccessHelper.ExecuteNonQuery(cn, System.Data.CommandType.Text, SQL_INSERT_OPERATION, parms);   
            }
        }

        /// <summary>
        /// Removes every row, since the statement has no filter.
        /// </summary>
        public static void DeleteAll()
        {
            using (OleDbConnection cn = new OleDbConnection(AccessHelper.ConnectionStringLocalTransaction))
            {
                AccessHelper.ExecuteNonQuery(cn, System.Data.CommandType.Text, SQL_DELETE_OPERATIONS, null);
            }
        }
       
        #endregion

        #region Properties

        public string Name
        {
            set { name = value; }
            get { return name; }
        }

        public string Description
        {
            set { description = value; }
            get { return description; }
        }

        #endregion
    }
}
