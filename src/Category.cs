/*
 * Maps rows of the category table (id, name, description, parentid) to Category objects and writes
 * them back through AccessHelper. The two static readers build new objects from query results.
 * Insert, Update and Delete send the current field values of one instance, so callers set the
 * fields or properties first and then call one of them. Each call builds its own command and
 * parameters, and calls share no state beyond the constant SQL and parameter names. The class
 * derives from ContextBoundObject and carries PermissionAttribute, and only the three writing
 * methods carry Method attributes with a key and a label.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using Ralsalin.Common.Data;

namespace Core
{
    using Core.Security;
    /// <summary>
    /// 分类
    /// </summary>
    [PermissionAttribute]
    public class Category : ContextBoundObject
    {
        #region sql语句
         
        /// <summary>
        /// The column order here fixes the reader indexes used below: 0 id, 1 name, 2 description,
        /// 3 parentid. Reordering this list means changing every GetInt32 and GetString index that
        /// reads it.
        /// </summary>
        private const string SQL_SELECT_CATEGORIES = "SELECT id,name,description,parentid FROM category";
        private const string SQL_SELECT_CATEGORY_BY_ID = "SELECT id,name,description,parentid FROM category WHERE id=@id";
        /// <summary>
        /// The id column is not in the list, so the instance's id field is not sent on insert and
        /// keeps its value after the call.
        /// </summary>
        private const string SQL_INSERT_CATEGORY = "INSERT INTO category(name,description,parentid) VALUES(@name,@description,@parentid)";
        private const string SQL_UPDATE_CATEGORY_BY_ID = "UPDATE category SET name=@name,description=@description,parentid=@parentid WHERE id=@id";
        private const string SQL_DELETE_CATEGORY_BY_ID = "DELETE FROM category WHERE [id]=@id";
        #endregion 

        #region 参数
        /// <summary>
        /// OleDb binds these placeholders by position, not by name, so each parameter array below
        /// must list them in the order they appear in its SQL text.
        /// </summary>
        private const string PARAM_CATEGORY_ID = "@id";
        private const string PARAM_CATEGORY_NAME = "@name";
        private const string PARAM_CATEGORY_DESCRIPTION = "@description";
        private const string PARAM_CATEGORY_PARENTID = "@parentid";

        #endregion

        #region 字段
        private int id;
        private string name;
        private string description;
        private int parentId;
        #endregion

        #region construct
        /// <summary>
        /// 初始化
        /// </summary>
        public Category()
        {
        }
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="id">id</param>
        /// <param name="name">名称</param>
        /// <param name="desc">简述</param>
        /// <param name="parentId">父级id</param>
        public Category(int id, string name, string desc, int parentId)
        {
            this.id = id;
            this.name = name;
            this.description = desc;
            this.parentId = parentId;
        }
        #endregion

        #region method
        /// <summary>
        /// 获得全部分类集合
        /// </summary>
        /// <param name="count">条数</param>
        /// <returns>返回分类集合</returns>
        public static IList<Category> GetCategories(int count)
        {
            // Reads every row of the table in the order the database returns, since the query has
            // no ORDER BY. An empty table gives an empty list, not null.
            IList<Category> categorys = new List<Category>();

            using (OleDbDataReader reader = AccessHelper.ExecuteReader(AccessHelper.ConnectionStringLocalTransaction, CommandType.Text, SQL_SELECT_CATEGORIES))
            {
                while (reader.Read())
                {

                    // Only description is checked for DBNull and mapped to an empty string. A NULL
                    // name or parentid makes GetString or GetInt32 throw.
                    Category category = new Category(reader.GetInt32(0)
                         , reader.GetString(1)
                         , (reader.IsDBNull(2) ? "" : reader.GetString(2))
                         , reader.GetInt32(3)
                         );
                    categorys.Add(category);
                }
            }
            return categorys;
        }
        /// <summary>
        /// 获得单个分类
        /// </summary>
        /// <param name="id">分类id</param>
        /// <returns></returns>
        public static Category GetCategory(int id)
        {
            // Starts with an empty Category, so a missing id returns an object with Id 0 and null
            // Name rather than null. For example, GetCategory(42) with no row 42 gives Id 0, which
            // callers must test to detect a miss.
            Category category = new Category();
            OleDbParameter parm = new OleDbParameter(PARAM_CATEGORY_ID, OleDbType.Integer);
            parm.Value = id;
            using (OleDbDataReader reader = AccessHelper.ExecuteReader(AccessHelper.ConnectionStringLocalTransaction, CommandType.Text, SQL_SELECT_CATEGORY_BY_ID, parm))
            {
                if (reader.Read())
                {
                    category = new Category(reader.GetInt32(0),
                    reader.GetString(1),
                    (reader.IsDBNull(2) ? "" : reader.GetString(2)),
                    reader.GetInt32(3));
                }
            }
            return category;
        }
        [Method("Category_Insert", "添加分类")]
        public void Insert()
        {
            // The order name, description, parentid matches the VALUES list. Because OleDb binds
            // by position, swapping entries would store values in the wrong columns.
            OleDbParameter[] parms =
            {
		
				new OleDbParameter(PARAM_CATEGORY_NAME,OleDbType.VarChar),
				new OleDbParameter(PARAM_CATEGORY_DESCRIPTION,OleDbType.VarChar),
				new OleDbParameter(PARAM_CATEGORY_PARENTID,OleDbType.Integer)
			};
            parms[0].Value = this.name;
            parms[1].Value = this.description;
            parms[2].Value = this.parentId;
            // The connection is handed to AccessHelper, and the using block disposes it when the
            // statement finishes or throws.
            using (OleDbConnection conn = new OleDbConnection(AccessHelper.ConnectionStringLocalTransaction))
            {
                AccessHelper.ExecuteNonQuery(conn, CommandType.Text, SQL_INSERT_CATEGORY, parms);
            }
        }
        [Method("Category_Update", "更新分类")]
        public void Update()
        {
            // The id parameter is last because @id appears last, in the WHERE clause. With
            // positional binding, moving it would update the wrong row.
            OleDbParameter[] parms =
			{
				new OleDbParameter(PARAM_CATEGORY_NAME,OleDbType.VarChar),
				new OleDbParameter(PARAM_CATEGORY_DESCRIPTION,OleDbType.VarChar),
				new OleDbParameter(PARAM_CATEGORY_PARENTID,OleDbType.Integer),
				new OleDbParameter(PARAM_CATEGORY_ID,OleDbType.Integer)
			};
            parms[0].Value = this.name;
            parms[1].Value = this.description;
            parms[2].Value = this.parentId;
            parms[3].Value = this.id;
            using (OleDbConnection conn = new OleDbConnection(AccessHelper.ConnectionStringLocalTransaction))
            {
                AccessHelper.ExecuteNonQuery(conn, CommandType.Text, SQL_UPDATE_CATEGORY_BY_ID, parms);
            }
        }
        [Method("Category_Delete", "删除分类")]
        public void Delete()
        {
            // Deletes by the instance's id field only, so Id must be set first. An object from the
            // default constructor has Id 0, so the statement targets id 0.
            OleDbParameter parm = new OleDbParameter(PARAM_CATEGORY_ID, OleDbType.Integer);
            parm.Value = id;
            using (OleDbConnection conn = new OleDbConnection(AccessHelper.ConnectionStringLocalTransaction))
            {
                AccessHelper.ExecuteNonQuery(conn, CommandType.Text, SQL_DELETE_CATEGORY_BY_ID, parm);
            }
        }
        #endregion
        /// <summary>
        /// ID
        /// </summary>
        public int Id
        {
            get { return id; }
            set { id = value; }
        }
         /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        /// <summary>
        /// 简述
        /// </summary>
        public string Description
        {
            get { return description; }
            set { description = value; }
        }
         /// <summary>
        /// 父级Id
        /// </summary>
        public int ParentId
        {
            get { return parentId; }
            set { parentId = value; }
        }
    }
}
