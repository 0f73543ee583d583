/*
 * Tests categories, comments, site settings and the owner's profile against a fresh database per
 * test. Calls guarded by an operation are preceded by SignIn with the needed grants, while reading
 * and posting comments and reading settings run without signing in. Post inserts a comment whose
 * name, email and content derive from one string, and Names reduces a comment list to its names so
 * that orderings can be compared.
 */
using System;
using System.Collections.Generic;
using Core.Events;
using Xunit;

namespace Core.Tests
{
    public class ContentTests : BlogTest
    {
        private static void Post(int pid, string name)
        {
            // The call order of Post is the order the tests expect back from GetComments(pid) and
            // from ordering by id.
            Comment comment = new Comment(0, pid, name, name + "@example.com", "http://example.com", "hi " + name, DateTime.MinValue);
            comment.Insert();
        }

        private static List<string> Names(IList<Comment> comments)
        {
            List<string> names = new List<string>();
            foreach (Comment comment in comments) names.Add(comment.Name);
            return names;
        }

        [Fact]
        public void BrowseCategories()
        {
            SignIn("admin", "Category_Insert");
            AddCategory("news", "latest");
            AddCategory("notes", null);

            IList<Category> categories = Category.GetCategories(0);
            Assert.Equal(2, categories.Count);
            Category notes = Category.GetCategory(categories[1].Id);
            Assert.Equal("notes", notes.Name);
            // A null description is expected back as an empty string.
            Assert.Equal("", notes.Description);
            Category unknown = Category.GetCategory(999);
            // An unknown id yields a Category with Id 0 and a null Name rather than null.
            Assert.Equal(0, unknown.Id);
            Assert.Null(unknown.Name);
        }

        [Fact]
        public void ManageCategories()
        {
            SignIn("admin", "Category_Insert", "Category_Update", "Category_Delete");
            AddCategory("news", "latest");
            Category category = Category.GetCategories(0)[0];

            category.Name = "events";
            // Parent 3 does not exist as a category, yet the update is expected to succeed.
            category.ParentId = 3;
            category.Update();
            Assert.Equal("events", Category.GetCategory(category.Id).Name);
            Assert.Equal(3, Category.GetCategory(category.Id).ParentId);

            category.Delete();
            Assert.Empty(Category.GetCategories(0));
        }

        [Fact]
        public void ReadComments()
        {
            Post(1, "b");
            Post(1, "c");
            Post(1, "a");
            Post(2, "d");

            // With three arguments the first is how many rows to return, taken across all posts:
            // ordered by id descending, the two newest are d and a.
            Assert.Equal(new[] { "d", "a" }, Names(Comment.GetComments(2, "id", "desc")));
            Assert.Equal(new[] { "b", "c", "a" }, Names(Comment.GetComments(1)));
            Assert.Equal(3, Comment.Count(1));
            // A pid without comments counts 0 rather than failing.
            Assert.Equal(0, Comment.Count(99));
        }

        [Fact]
        public void UnsafeOrderFallsBack()
        {
            Post(1, "b");
            Post(1, "c");
            Post(1, "a");

            // 列名不安全时按 id;方向去掉空白、不分大小写
            Assert.Equal(new[] { "a" }, Names(Comment.GetComments(1, "name desc", " DeSc ")));
            // A bracketed name is refused too, and a null direction gives ascending id, so the
            // first row is b.
            Assert.Equal(new[] { "b" }, Names(Comment.GetComments(1, "[name]", null)));
            // 方向不认识时升序
            Assert.Equal(new[] { "a", "b", "c" }, Names(Comment.GetComments(3, "name", "sideways")));
        }

        [Fact]
        public void PostComment()
        {
            Comment raised = null;
            DateTime date = new DateTime(2026, 12, 14, 9, 30, 0);
            Comment comment = new Comment(0, 7, "ann", "ann@example.com", "http://ann.example.com", "hello", date);
            // The handler must be attached before Insert; the event carries the inserted comment
            // in e.Obj.
            comment.Inserted += delegate(object sender, EventArgs<Comment> e) { raised = e.Obj; };
            comment.Insert();

            Assert.Equal("hello", raised.Content);
            Comment stored = Comment.GetComments(7)[0];
            Assert.Equal(new object[] { 7, "ann", "ann@example.com", "http://ann.example.com", "hello" },
                new object[] { stored.Pid, stored.Name, stored.Email, stored.Website, stored.Content });
            // The date has no fractional seconds and round-trips unchanged.
            Assert.Equal(date, stored.Date);
        }

        [Fact]
        public void DeleteComment()
        {
            SignIn("admin", "Comment_Delete");
            Post(1, "a");
            Post(1, "b");

            Comment.GetComments(1)[0].Delete();
            Assert.Equal(new[] { "b" }, Names(Comment.GetComments(1)));
        }

        [Fact]
        public void ReadSettings()
        {
            // Seeds every config row directly; the asserts expect flag 17 to turn Close and
            // Comment on and to leave Deny and CommentEmailNotify off.
            Sql("UPDATE config SET title='My blog', flag=17");

            Config config = Config.Load;
            Assert.Equal("My blog", config.Title);
            Assert.True(config.Close);
            Assert.True(config.Comment);
            Assert.False(config.Deny);
            Assert.False(config.CommentEmailNotify);
        }

        [Fact]
        public void ChangeSettings()
        {
            // The grant name must match the operation name exactly as the library spells it,
            // Confing_Update.
            SignIn("admin", "Confing_Update");
            Config config = Config.GetConfig();
            config.Title = "Notes";
            config.Flag = ConfigFlag.Deny | ConfigFlag.CommentEmailNotify;
            config.Update();

            Config stored = Config.GetConfig();
            Assert.Equal("Notes", stored.Title);
            Assert.Equal(ConfigFlag.Deny | ConfigFlag.CommentEmailNotify, stored.Flag);
            Assert.True(stored.Deny);
            Assert.True(stored.CommentEmailNotify);
            Assert.False(stored.Close);
        }

        [Fact]
        public void OwnersProfile()
        {
            SignIn("admin", "User_Update");
            // User resolves to Core.User here, not Core.Security.User, because Core.Security is
            // not imported in this file; on a fresh database its Info reads as empty.
            User owner = new User();
            Assert.Equal("", owner.GetUserInfo().Info);

            owner.Info = "about me";
            owner.Update();
            Assert.Equal("about me", owner.GetUserInfo().Info);
        }
    }
}
