/*
 * Serves as the base for the database tests. Its constructor runs before every test, because xUnit
 * makes a new instance per test. The constructor deletes the database file named in the configured
 * connection string, rebuilds it from schema.sql, and installs an HttpContext with an InProc
 * session as HttpContext.Current. The helpers let tests seed rows directly with SQL, insert
 * categories, and create a signed-in user holding chosen operations. Parallel runs are turned off
 * for the whole assembly because every test deletes and rebuilds the same database file.
 */
using System;
using System.Data.Common;
using System.IO;
using System.Web;
using System.Web.SessionState;
using Core.Security;
using Mono.Data.Sqlite;
using Ralsalin.Common.Data;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Core.Tests
{
    /// <summary>
    /// 每个测试前:由 schema.sql 新建数据库,并像宿主那样给出带 InProc 会话的 HttpContext。
    /// </summary>
    public abstract class BlogTest
    {
        protected BlogTest()
        {
            // File.Delete does nothing when the file is absent, so the very first test also starts
            // cleanly.
            File.Delete(DatabaseFile());
            Sql(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql")));

            HttpContext context = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("test", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            HttpContext.Current = context;
        }

        private static string DatabaseFile()
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = AccessHelper.ConnectionStringLocalTransaction;
            // The cast assumes the configured string has a Data Source key; the indexer throws
            // otherwise.
            return (string)builder["Data Source"];
        }

        /// <summary>
        /// 直接在数据库上执行 SQL(准备数据)。
        /// </summary>
        protected static void Sql(string sql)
        {
            using (SqliteConnection conn = new SqliteConnection("Data Source=" + DatabaseFile()))
            {
                conn.Open();
                new SqliteCommand(sql, conn).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 添加分类。经变量调用:Mono 对 new Category(...).Insert() 这样的直接调用不经过权限检查。
        /// </summary>
        protected static void AddCategory(string name, string description)
        {
            Category category = new Category(0, name, description, 0);
            // Throws unless the signed-in user's roles hold Category_Insert, as
            // MarkedCallNeedsGrant shows.
            category.Insert();
        }

        /// <summary>
        /// 注册账户 userName(密码 pw),建角色 userName_role 并授予给定操作,然后登录。
        /// </summary>
        protected static void SignIn(string userName, params string[] operations)
        {
            // For example, SignIn("bob", "Comment_Delete") creates bob with password pw, creates
            // role bob_role, puts bob in that role and grants Comment_Delete to it.
            new Security.User(userName, "pw", 0, userName + "@example.com").Insert();
            new Role(userName + "_role", "role").Insert();
            Role.AddUserToRole(userName, userName + "_role");
            foreach (string operation in operations)
            {
                Permission.PermissionOperationForRole(userName + "_role", operation);
            }
            Security.User.Login(userName, "pw");
        }
    }
}
