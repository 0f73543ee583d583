/*
 * Tests accounts, roles, operations and grants from Core.Security against a fresh database per
 * test. Passwords are checked as stored digests, and operation names are checked as found by
 * scanning the library assembly. Grant checks are made both for an explicit role and for the
 * signed-in user. The last test shows a call to a guarded method being refused until the caller's
 * role is granted the operation, with the refusal's message naming that operation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Security;
using Ralsalin.Common.Security;
using Xunit;

namespace Core.Tests
{
    public class SecurityTests : BlogTest
    {
        [Fact]
        public void OperationsFoundInLibrary()
        {
            IList<Operation> operations = Operation.GetOperationsFromDll(typeof(Category).Assembly.Location);

            // The names are sorted ordinally so the check does not depend on the order in which
            // the scan finds methods; exactly six operations are expected.
            Assert.Equal(new[] { "Category_Delete", "Category_Insert", "Category_Update", "Comment_Delete", "Confing_Update", "User_Update" },
                operations.Select(o => o.Name).OrderBy(n => n, StringComparer.Ordinal));
        }

        [Fact]
        public void Accounts()
        {
            new Security.User("bob", "secret", 1, "bob@example.com").Insert();
            Security.User bob = Security.User.GetUser("bob");
            // Insert stores a 32-character hex digest, not the plain password.
            Assert.Equal("5eb65d433a752f20d1da4eb86c784c8a", bob.Password);
            Assert.Equal("bob@example.com", Security.User.GetUsers().Single().Email);

            bob.Email = "robert@example.com";
            bob.Update();
            // Updating with Password untouched keeps the same digest instead of hashing it again,
            // while setting a new plain password makes Update store its Md5.
            Assert.Equal("5eb65d433a752f20d1da4eb86c784c8a", Security.User.GetUser("bob").Password);
            Assert.Equal("robert@example.com", Security.User.GetUser("bob").Email);

            bob.Password = "changed";
            bob.Update();
            Assert.Equal(Md5.Encrypt("changed"), Security.User.GetUser("bob").Password);

            bob.Delete();
            Assert.Empty(Security.User.GetUsers());
        }

        [Fact]
        public void SignInAndOut()
        {
            new Security.User("bob", "secret", 0, "bob@example.com").Insert();

            Security.User.Login("bob", "wrong");
            // A wrong password leaves nobody signed in and Current null, without throwing.
            Assert.False(Security.User.IsLogin);
            Assert.Null(Security.User.Current);

            Security.User.Login("bob", "secret");
            Assert.True(Security.User.IsLogin);
            Assert.Equal("bob", Security.User.Current.UserName);

            Security.User.Logout();
            Assert.False(Security.User.IsLogin);
        }

        [Fact]
        public void Roles()
        {
            new Security.User("bob", "secret", 0, "bob@example.com").Insert();
            new Role("editor", "edits posts").Insert();
            new Role("reader", "reads").Insert();
            Assert.Equal(new[] { "editor", "reader" }, Role.GetRoles().Select(r => r.RoleName));

            Role.AddUserToRole("bob", "editor");
            Assert.True(Role.IsUserInRole("bob", "editor"));
            Assert.False(Role.IsUserInRole("bob", "reader"));
            Assert.Equal("edits posts", Role.GetRoles("bob").Single().Description);
            Security.User.Login("bob", "secret");
            // The one-argument overload checks the signed-in user, here bob.
            Assert.True(Role.IsUserInRole("editor"));
            Assert.Equal("editor", Role.GetRolesForUser().Single().RoleName);

            Role.RemoveUserFromRole("bob", "editor");
            // After removal both the current-user and the per-user lookups come back empty.
            Assert.False(Role.IsUserInRole("editor"));
            Assert.Empty(Role.GetRoles("bob"));
        }

        [Fact]
        public void Operations()
        {
            foreach (Operation operation in Operation.GetOperationsFromDll(typeof(Category).Assembly.Location))
            {
                operation.Insert();
            }
            Assert.Equal(6, Operation.GetOperations().Count);

            // The editor role was never inserted, yet the grant is still stored by name.
            Permission.PermissionOperationForRole("editor", "Category_Insert");
            // The per-role lookup is an instance method, unlike the static GetOperations(), and it
            // returns the description the library declares.
            Operation granted = new Operation().GetOperations("editor").Single();
            Assert.Equal("Category_Insert", granted.Name);
            Assert.Equal("添加分类", granted.Description);
            Assert.Empty(new Operation().GetOperations("reader"));

            Operation.DeleteAll();
            Assert.Empty(Operation.GetOperations());
        }

        [Fact]
        public void Grants()
        {
            Permission.PermissionOperationForRole("editor", "Category_Insert");
            Permission.PermissionOperationForRole("editor", "Category_Update");
            Permission.PermissionOperationForRole("admin", "Category_Update");
            Assert.True(Permission.IsPermission("editor", "Category_Insert"));
            Assert.False(Permission.IsPermission("admin", "Category_Insert"));
            // Count gives the number of grant rows for the role and operation pair, which is 1
            // here.
            Assert.Equal(1, Permission.Count("admin", "Category_Update"));
            Assert.Equal(2, Permission.GetPermissionsByRoleName("editor").Count);
            // Roles come back in grant order, editor before admin.
            Assert.Equal(new[] { "editor", "admin" }, Permission.GetPermissionsByOperationName("Category_Update").Select(p => p.RoleName));

            Permission.RemoveOperationFromRole("editor", "Category_Insert");
            Assert.False(Permission.IsPermission("editor", "Category_Insert"));

            // Removes only editor's grants; admin's grant survives, as the next assert checks.
            new Permission().DeleteAll("editor");
            Assert.Empty(Permission.GetPermissionsByRoleName("editor"));
            Assert.True(Permission.IsPermission("admin", "Category_Update"));
        }

        [Fact]
        public void GrantsForCurrentUser()
        {
            SignIn("bob", "Comment_Delete");

            Assert.True(Permission.IsPermission("Comment_Delete"));
            Assert.False(Permission.IsPermission("Category_Delete"));
            // Returns quietly when the operation is granted; otherwise it throws a plain Exception
            // whose message names the operation.
            Permission.CheckException("Comment_Delete");
            Exception refused = Assert.Throws<Exception>(() => Permission.CheckException("Category_Delete"));
            Assert.Contains("Category_Delete", refused.Message);
        }

        [Fact]
        public void MarkedCallNeedsGrant()
        {
            SignIn("bob");
            Exception refused = Assert.Throws<Exception>(() => AddCategory("news", "latest"));
            Assert.Contains("Category_Insert", refused.Message);
            // The refused call stored nothing.
            Assert.Empty(Category.GetCategories(0));

            // Granting to bob_role after sign-in takes effect on the next call without signing in
            // again.
            Permission.PermissionOperationForRole("bob_role", "Category_Insert");
            AddCategory("news", "latest");
            Assert.Equal("news", Category.GetCategories(0).Single().Name);
        }
    }
}
