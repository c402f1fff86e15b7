/*
 * Drives the profile page as the user who owns it. MakeUser stores a user whose password is the
 * hash of "old-pass". Posted builds both the form the page would send and the ProfileViewModel the
 * action receives, so each test calls Index with the model while the request carries the form. The
 * tests check three cases: a blank password leaves the stored hash alone, a wrong old password is
 * refused, and the right one stores the new hash. Each save is logged under the owner's id, with
 * the kind of change in the table name.
 */
using Dorrabex.EvneNo.Web.Controllers;
using Dorrabex.EvneNo.Web.Domain.Helpers;
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.Tests.Harness;
using System;
using System.Linq;
using Xunit;

namespace Dorrabex.EvneNo.Web.Tests
{
    public class ProfileTests : WebTest
    {
        /// <summary>The form and model the profile page posts for the stored user, with a new full name and password fields.</summary>
        internal static ProfileViewModel Posted(int userId, string fullName, string oldPassword, string password, out System.Collections.Specialized.NameValueCollection form)
        {
            // The user is read with AsNoTracking, so changing FullName on it below alters only the
            // returned model and never the database.
            qmUser user;
            using (var db = new EvneNoEntities())
                user = db.qmUser.AsNoTracking().Single(u => u.UserID == userId);
            user.FullName = fullName;
            // The creation date is written as yyyy-MM-dd HH:mm:ss. Null passwords become empty
            // strings, and ConfirmPassword repeats Password.
            form = Site.Form("User.UserID", user.UserID.ToString(), "User.Username", user.Username, "User.Password", user.Password, "User.UserRoleID", user.UserRoleID.ToString(),
                "User.CreationDate", user.CreationDate.ToString("yyyy-MM-dd HH:mm:ss"), "User.CreatedUserID", "1", "User.FullName", fullName, "User.Gender", user.Gender,
                "OldPassword", oldPassword ?? "", "Password", password ?? "", "ConfirmPassword", password ?? "");
            return new ProfileViewModel { User = user, OldPassword = oldPassword, Password = password, ConfirmPassword = password };
        }

        /// <summary>A user whose stored password is the hash of "old-pass".</summary>
        internal static int MakeUser(string name)
        {
            using (var db = new EvneNoEntities())
            {
                // UserRoleID 1 and CreatedUserID 1 tie the new user to the first role and user
                // already present.
                var user = new qmUser { Username = name, FullName = name, Gender = "Female", UserRoleID = 1, CreationDate = DateTime.Now, CreatedUserID = 1,
                    Password = UserHelper.HashPassword("old-pass") };
                db.qmUser.Add(user);
                db.SaveChanges();
                return user.UserID;
            }
        }

        [Fact]
        public void SavingTheProfileWithoutAPasswordKeepsThePasswordAndLogs()
        {
            Run(() =>
            {
                int userId = MakeUser("profile1");
                // The page is read and the profile saved as the new user, so the "[Owner]" log
                // entries carry that user's id.
                Site.User = userId;
                var page = Site.Get<ProfileController>(c => c.Index(), "/Profile/Index");
                System.Collections.Specialized.NameValueCollection form;
                var model = Posted(userId, "Profile One Renamed", null, null, out form);
                // Admin is set only on the model, not in the form. The stored Admin stays false,
                // so the save does not take that flag from the post.
                model.User.Admin = true;
                var saved = Site.Post<ProfileController>(c => c.Index(model), "/Profile/Index", form);
                Site.User = 1;

                Assert.Contains("Username: profile1", page.Body);
                Assert.Contains("name=\"User.FullName\" value=\"profile1\"", page.Body);
                Assert.Equal("/Profile", saved.Redirect);
                using (var db = new EvneNoEntities())
                {
                    var user = db.qmUser.Find(userId);
                    Assert.Equal("Profile One Renamed", user.FullName);
                    Assert.False(user.Admin);
                    // A blank password leaves the stored hash equal to the hash of "old-pass".
                    Assert.Equal(UserHelper.HashPassword("old-pass"), user.Password);
                    Assert.Contains(db.qmLog.ToList(), log => log.TableName == "qmUser (No Password Change) [Owner]" && log.UserID == userId);
                }
            });
        }

        [Fact]
        public void AWrongOldPasswordIsRefusedAndShown()
        {
            Run(() =>
            {
                int userId = MakeUser("profile2");
                Site.User = userId;
                System.Collections.Specialized.NameValueCollection form;
                var model = Posted(userId, "Profile Two", "not-it", "new-pass", out form);
                // The posted model's password is made to match the typed wrong old password, yet
                // the change is still refused. The check therefore goes against the hash held in
                // the database.
                model.User.Password = UserHelper.HashPassword("not-it");
                var page = Site.Post<ProfileController>(c => c.Index(model), "/Profile/Index", form);
                Site.User = 1;

                Assert.Contains("Please ensure you have entered your password correctly", page.Body);
                using (var db = new EvneNoEntities())
                    Assert.Equal(UserHelper.HashPassword("old-pass"), db.qmUser.Find(userId).Password);
            });
        }

        [Fact]
        public void TheRightOldPasswordChangesThePassword()
        {
            Run(() =>
            {
                int userId = MakeUser("profile3");
                Site.User = userId;
                System.Collections.Specialized.NameValueCollection form;
                var model = Posted(userId, "Profile Three", "old-pass", "new-pass", out form);
                var page = Site.Post<ProfileController>(c => c.Index(model), "/Profile/Index", form);
                Site.User = 1;

                Assert.Equal("/Profile", page.Redirect);
                using (var db = new EvneNoEntities())
                {
                    // The new hash equals UserHelper.HashPassword of the new password, and the log
                    // names the change in its table name.
                    Assert.Equal(UserHelper.HashPassword("new-pass"), db.qmUser.Find(userId).Password);
                    Assert.Contains(db.qmLog.ToList(), log => log.TableName == "qmUser (Password Changed) [Owner]" && log.UserID == userId);
                }
            });
        }
    }
}
