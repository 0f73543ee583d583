/*
 * Tests Authorization against a web.config that the constructor rewrites in the base directory
 * before each test, since xUnit builds a new instance per test. In that file the admin page allows
 * role admin and denies all users, and the default page allows reader and editor. Deriving from
 * BlogTest also gives each test a fresh database and session.
 */
using System;
using System.IO;
using Core.Security;
using Xunit;

namespace Core.Tests
{
    public class AuthorizationTests : BlogTest
    {
        private readonly string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "web.config");

        public AuthorizationTests()
        {
            File.WriteAllText(file, @"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <location path=""~/Admin/Index.aspx"">
    <system.web><authorization><allow roles=""admin"" /><deny users=""*"" /></authorization></system.web>
  </location>
  <location path=""~/Default.aspx"">
    <system.web><authorization><allow roles=""reader"" /><allow roles=""editor"" /></authorization></system.web>
  </location>
</configuration>");
        }

        [Fact]
        public void PathsAndRoles()
        {
            Authorization authorization = new Authorization(file);

            Assert.Equal(new[] { "~/Admin/Index.aspx", "~/Default.aspx" }, authorization.GetPath());
            // Only roles from allow elements are listed, in file order; the deny users="*" entry
            // adds no role.
            Assert.Equal(new[] { "reader", "editor" }, authorization.GetRoles("~/Default.aspx"));
            Assert.True(authorization.IsAuthorization("~/Admin/Index.aspx", "admin"));
            Assert.False(authorization.IsAuthorization("~/Admin/Index.aspx", "editor"));
            // A role name containing a quote is simply not found.
            Assert.False(authorization.IsAuthorization("~/Admin/Index.aspx", "O'Brien"));
        }

        [Fact]
        public void RoleAllowedAndSaved()
        {
            new Authorization(file).AuthorizationForRole("~/Admin/Index.aspx", "editor");

            // A second instance reads the file again, showing that AuthorizationForRole wrote the
            // change to disk, with editor placed after admin.
            Authorization reloaded = new Authorization(file);
            Assert.True(reloaded.IsAuthorization("~/Admin/Index.aspx", "editor"));
            Assert.Equal(new[] { "admin", "editor" }, reloaded.GetRoles("~/Admin/Index.aspx"));
        }

        [Fact]
        public void Anonymous()
        {
            Authorization authorization = new Authorization(file);

            Assert.False(authorization.IsAuthorizationForAnonymous("~/Admin/Index.aspx"));
            // This is expected because the default page has no deny rule, while the admin page
            // denies all users.
            Assert.True(authorization.IsAuthorizationForAnonymous("~/Default.aspx"));
            // Nobody is signed in, so the current-user check fails here as well.
            Assert.False(authorization.IsAuthorizationForCurrentUser("~/Admin/Index.aspx"));
        }

        [Fact]
        public void CurrentUser()
        {
            SignIn("bob");
            Role.AddUserToRole("bob", "editor");
            new Role("editor", "edits posts").Insert();
            Authorization authorization = new Authorization(file);

            // Bob holds bob_role and editor, and editor is one of the roles allowed on the default
            // page.
            Assert.True(authorization.IsAuthorizationForCurrentUser("~/Default.aspx"));
            Assert.False(authorization.IsAuthorizationForCurrentUser("~/Admin/Index.aspx"));
        }
    }
}
