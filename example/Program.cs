/*
 * Plays the host site's part and then calls the library the way its pages would. It first builds
 * the SQLite database from schema.sql when the file named by the Data Source of the configured
 * connection string is missing. It then attaches an InProc session to a new HttpContext and makes
 * that context current before any library call. On a first run it seeds accounts, an admin role
 * and every library operation granted to that role; it then signs in as owner, adds and lists
 * categories, posts a comment, and signs in as guest to show a refused call.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Web;
using System.Web.SessionState;
using Core;
using Core.Security;
using Mono.Data.Sqlite;
using Ralsalin.Common.Data;

namespace Example
{
    /// <summary>
    /// 示例:做宿主(网站)的那一部分,然后像网站的页面那样调用本库。
    /// </summary>
    class Program
    {
        static void Main()
        {
            // 数据库文件不存在时,由随库发布的 schema.sql 新建
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = AccessHelper.ConnectionStringLocalTransaction;
            // The configured connection string must contain a Data Source key, because the
            // builder's indexer throws when that key is absent.
            string file = (string)builder["Data Source"];
            if (!File.Exists(file))
            {
                using (SqliteConnection conn = new SqliteConnection("Data Source=" + file))
                {
                    // Opening the connection creates the empty database file, which the schema
                    // script then fills.
                    conn.Open();
                    new SqliteCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql")), conn).ExecuteNonQuery();
                }
            }

            // 宿主的部分:一个带 InProc 会话的请求
            HttpContext context = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(Console.Out));
            // The arguments are the session id, empty items, a 20-minute timeout, a new session,
            // cookie mode, InProc and a writable session.
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("example", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            HttpContext.Current = context;

            // 第一次运行:注册站长与访客,建角色 admin,存入本库中的操作并全部授予 admin
            if (Core.Security.User.GetUser("owner").UserName == null)
            {
                // This is reached only when GetUser("owner") came back with a null UserName, which
                // is how a missing account shows here, so the seeding runs once per database.
                Core.Security.User owner = new Core.Security.User("owner", "secret", 0, "owner@example.com");
                owner.Insert();
                Core.Security.User guest = new Core.Security.User("guest", "guest", 0, "guest@example.com");
                guest.Insert();
                Role admin = new Role("admin", "Administrators");
                admin.Insert();
                Role.AddUserToRole("owner", "admin");
                foreach (Operation operation in Operation.GetOperationsFromDll(typeof(Category).Assembly.Location))
                {
                    operation.Insert();
                    Permission.PermissionOperationForRole("admin", operation.Name);
                }
            }

            Core.Security.User.Login("owner", "secret");
            Console.WriteLine("Signed in: " + Core.Security.User.Current.UserName);
            // Nothing checks for existing rows, so every run adds another News and Notes category.
            Category news = new Category(0, "News", "What is new", 0);
            news.Insert();
            Category notes = new Category(0, "Notes", "Short notes", 0);
            notes.Insert();
            Console.WriteLine("Categories:");
            IList<Category> categories = Category.GetCategories(0);
            foreach (Category category in categories)
            {
                Console.WriteLine("  " + category.Id + " " + category.Name + " - " + category.Description);
            }

            // The list is not empty here, because the two categories just inserted are listed.
            Category first = categories[0];
            Comment comment = new Comment(0, first.Id, "Reader", "reader@example.com", "http://example.com", "Nice post!", DateTime.Now);
            comment.Insert();
            Console.WriteLine("Comments on post " + first.Id + ": " + Comment.Count(first.Id));

            // 访客的角色没有 Category_Delete:调用被拒绝
            Core.Security.User.Logout();
            Core.Security.User.Login("guest", "guest");
            try
            {
                // The guest holds no role at all, so the Category_Delete check throws; the message
                // is printed and the program then ends normally.
                first.Delete();
            }
            catch (Exception e)
            {
                Console.WriteLine("guest deleting category " + first.Id + ": " + e.Message);
            }
        }
    }
}
