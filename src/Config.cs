/*
 * Holds the site settings stored in the config table and moves them between that table and a
 * Config object. GetConfig, also reached through the static Load property, reads the first row
 * into a new instance. The properties expose the fields, and Update writes all ten of them back in
 * one statement. The flag byte packs several on/off settings: Flag converts it to and from
 * ConfigFlag, and the Boolean properties at the end test single bits of it.
 */
using System;
using System.Data;
using System.Data.OleDb;
using Ralsalin.Common.Data;
using System.Text;

namespace Core
{
    using Core.Security;
    /// <summary>
    /// 博客配置
    /// </summary>
    [PermissionAttribute]
    public class Config : ContextBoundObject
    {
        /// <summary>
        /// The key column is bracketed, as in the UPDATE below. The select order sets the reader
        /// indexes 0 to 9 used in GetConfig.
        /// </summary>
        private const string SQL_SELECT_CONFIG = "SELECT [key],name,description,url,email,title,metakeyword,metadescription,custom,flag FROM config";
        /// <summary>
        /// The statement has no WHERE clause, so if the table held more than one row, every row
        /// would receive the instance's values.
        /// </summary>
        private const string SQL_UPDATE_CONFIG = "UPDATE config SET [key]=@key,name=@name,description=@description,url=@url,email=@email,title=@title,metakeyword=@metakeyword,metadescription=@metadescription,custom=@custom,flag=@flag";

        private const string PARM_CONFIG_KEY = "@key";
        private const string PARM_CONFIG_NAME = "@name";
        private const string PARM_CONFIG_DESCRIPTION = "@description";
        private const string PARM_CONFIG_URL = "@url";
        private const string PARM_CONFIG_EMAIL = "@email";
        private const string PARM_CONFIG_TITLE = "@title";
        private const string PARM_CONFIG_METAKEYWORD = "@metakeyword";
        private const string PARM_CONFIG_METADESCRIPTION = "@metadescription";
        private const string PARM_CONFIG_CUSTOM = "@custom";
        private const string PARM_CONFIG_FLAG = "@flag";

        private string key;
        private string name;
        private string description;
        private string url;
        private string email;
        private string title;
        private string metaKeyword;
        private string metaDesccription;
        private string custom;
        /// <summary>
        /// Kept as a raw byte so it matches the TinyInt parameter in Update and the GetByte read in
        /// GetConfig. The Flag property is the typed view of it.
        /// </summary>
        private byte flag;
        /// <summary>
        /// 初始化
        /// </summary>
        public Config()
        {
        }
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="key">关键字</param>
        /// <param name="name">名称</param>
        /// <param name="desc">描述</param>
        /// <param name="url">网址</param>
        /// <param name="email">邮件</param>
        /// <param name="title">标题</param>
        /// <param name="metaKey">metakeyword</param>
        /// <param name="metaDesc">metadescription</param>
        /// <param name="custom">自定义输出</param>
        /// <param name="flag">标志位</param>
        public Config(string key, string name, string desc,
            string url, string email, string title, string metaKey,
            string metaDesc, string custom, byte flag)
        {
            this.key = key;
            this.name = name;
            this.description = desc;
            this.url = url;
            this.email = email;
            this.title = title;
            this.metaKeyword = metaKey;
            this.metaDesccription = metaDesc;
            this.custom = custom;
            this.flag = flag;
        }
        /// <summary>
        /// 加载配置
        /// </summary>
        public static Config Load
        {
            // Each get runs GetConfig again, so two reads of Load query the database twice and
            // return separate objects. A change made to one object is not seen through the other
            // until Update is called and Load is read again.
            get
            {
               return GetConfig();
            }
        }
        /// <summary>
        /// 获得配置,返回配置..
        /// </summary>
        /// <returns></returns>
        public static Config GetConfig()
        {
            // Starts from an empty Config, so an empty table returns an instance with null strings
            // and flag 0 instead of null.
            Config config = new Config();
            using (OleDbDataReader reader = AccessHelper.ExecuteReader(AccessHelper.ConnectionStringLocalTransaction, CommandType.Text, SQL_SELECT_CONFIG))
            {
                if (reader.Read())
                {
                    // Every text column is read with GetString, so a NULL in any of them throws
                    // instead of giving an empty value. The flag column must come back as a byte
                    // for GetByte to succeed.
                    config = new Config(reader.GetString(0)            //获得key
                        , reader.GetString(1)                           //获得name
                        , reader.GetString(2)                           //获得描述..
                        , reader.GetString(3)                           //获得URL
                        , reader.GetString(4)                           //获得E-Mail
                        , reader.GetString(5)                           //获得title
                        , reader.GetString(6)                           //获得metakey
                        , reader.GetString(7)                           //获得metadesc
                        , reader.GetString(8)                           //获得自定义输出
                        , reader.GetByte(9));                           //获得flag                       
                     
                }
            }
            return config;
        }
        [Method("Confing_Update", "更新配置信息")]
        public void Update()
        {
            // The parameters follow the column order of SQL_UPDATE_CONFIG. Because OleDb binds by
            // position, adding a setting means inserting it at the same place in the SQL, in this
            // array and in the value assignments below.
            OleDbParameter[] parms = 
            {
                new OleDbParameter(PARM_CONFIG_KEY,OleDbType.VarChar),
                new OleDbParameter(PARM_CONFIG_NAME,OleDbType.VarChar),
                new OleDbParameter(PARM_CONFIG_DESCRIPTION,OleDbType.VarChar),
                new OleDbParameter(PARM_CONFIG_URL,OleDbType.VarChar),
                new OleDbParameter(PARM_CONFIG_EMAIL,OleDbType.VarChar),
                new OleDbParameter(PARM_CONFIG_TITLE,OleDbType.VarChar),
                new OleDbParameter(PARM_CONFIG_METAKEYWORD,OleDbType.VarChar),
                new OleDbParameter(PARM_CONFIG_METADESCRIPTION,OleDbType.VarChar),
                new OleDbParameter(PARM_CONFIG_CUSTOM,OleDbType.VarChar),		
                new OleDbParameter(PARM_CONFIG_FLAG,OleDbType.TinyInt)
            };
            parms[0].Value = this.key;
            parms[1].Value = this.name;
            parms[2].Value = this.description;
            parms[3].Value = this.url;
            parms[4].Value = this.email;
            parms[5].Value = this.title;
            parms[6].Value = this.metaKeyword;
            parms[7].Value = this.metaDesccription;
            parms[8].Value = this.custom;
            parms[9].Value = this.flag;
            // The using block disposes the connection after AccessHelper runs the statement,
            // including when it throws.
            using (OleDbConnection conn = new OleDbConnection(AccessHelper.ConnectionStringLocalTransaction))
            {
                AccessHelper.ExecuteNonQuery(conn, CommandType.Text, SQL_UPDATE_CONFIG, parms);
            }
        }
        /// <summary>
        /// 关键字
        /// </summary>
        public string Key
        {
            get { return this.key; }
            set { key = value; }
        }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            get { return this.name; }
            set { name = value; }
        }
        /// <summary>
        /// 描述
        /// </summary>
        public string Description
        {
            get { return this.description; }
            set { description = value; }
        }
        /// <summary>
        /// 网址
        /// </summary>
        public string Url
        {
            get { return this.url; }
            set { this.url = value; }
        }
        /// <summary>
        /// 邮件
        /// </summary>
        public string Email
        {
            get { return this.email; }
            set { this.email = value; }
        }
        /// <summary>
        /// 标题
        /// </summary>
        public string Title
        {
            get { return this.title; }
            set { this.title = value; }
        }
        /// <summary>
        /// 元关键字
        /// </summary>
        public string Metakeyword
        {
            get { return this.metaKeyword; }
            set { this.metaKeyword = value; }
        }
        /// <summary>
        /// 元描述
        /// </summary>
        public string MetaDesccription
        {
            get { return this.metaDesccription; }
            set { this.metaDesccription = value; }
        }
        /// <summary>
        /// 自定义输出
        /// </summary>
        public string Custom
        {
            get { return custom; }
            set { custom = value; }
        }
        /// <summary>
        /// 标记位
        /// </summary>
        public ConfigFlag Flag
        {
            // Casts between the stored byte and ConfigFlag. A value set here reaches the database
            // only when Update is called.
            get { return (ConfigFlag)this.flag; }
            set { this.flag = (byte)value; }
        }
        /// <summary>
        /// 是否关闭博客
        /// </summary>
        public bool Close
        {
            get
            {
                // Masks the flag with one member and compares the result to that member, so the
                // test is true only when every bit of the member is set. For a member worth 4, a
                // stored flag of 6 gives 6 & 4 = 4, which is true, and a flag of 2 gives 0, which
                // is false. The properties below follow the same pattern.
                return ConfigFlag.Close == (this.Flag & ConfigFlag.Close);
            }
        }
        /// <summary>
        /// 拒绝访问
        /// </summary>
        public bool Deny
        {
            get
            {
                // Reads through Flag, so it reflects the in-memory byte, including unsaved
                // changes, not what the database holds.
                return ConfigFlag.Deny == (this.Flag & ConfigFlag.Deny);
            }
        }
        /// <summary>
        /// 记录日志
        /// </summary>
        public bool ErrorLog
        {
            get
            {
                return ConfigFlag.ErrorLog == (this.Flag & ConfigFlag.ErrorLog);
            }
        }
        /// <summary>
        /// 错误通知
        /// </summary>
        public bool ErrorEmail
        {
            get
            {
                return ConfigFlag.ErrorEmail == (this.Flag & ConfigFlag.ErrorEmail);
            }
        }
        /// <summary>
        /// 接受评论
        /// </summary>
        public bool Comment
        {
            get
            {
                return ConfigFlag.Comment == (this.Flag & ConfigFlag.Comment);
            }
        }
        /// <summary>
        /// 对管理员发信
        /// </summary>
        public bool EmailAdmin
        {
            get
            {
                return ConfigFlag.EmailAdmin == (this.Flag & ConfigFlag.EmailAdmin);
            }
        }

        /// <summary>
        /// 评论发送邮件通知
        /// </summary>
        public bool CommentEmailNotify
        {
            get
            {
                return ConfigFlag.CommentEmailNotify == (this.Flag & ConfigFlag.CommentEmailNotify);
            }
        }
    }
}
