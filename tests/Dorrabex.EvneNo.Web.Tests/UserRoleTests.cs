using Dorrabex.EvneNo.Web.Controllers;
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.Tests.Harness;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Dorrabex.EvneNo.Web.Tests
{
    public class UserRoleTests : WebTest
    {
        /// <summary>A top module (its own UpModuleID) and a sub-module under it.</summary>
        private static int[] ModuleWithSubModule(string name)
        {
            using (var db = new EvneNoEntities())
            {
                var top = new qmModule { ModuleName = name, ModulePath = "/" + name };
                db.qmModule.Add(top);
                db.SaveChanges();
                top.UpModuleID = top.ModuleID;
                var sub = new qmModule { ModuleName = name + " reports", ModulePath = "/" + name + "/Reports", UpModuleID = top.ModuleID };
                db.qmModule.Add(sub);
                db.SaveChanges();
                return new[] { top.ModuleID, sub.ModuleID };
            }
        }

        private static List<int> ModulesOf(int roleId)
        {
            using (var db = new EvneNoEntities())
                return db.qmModuleDefinition.Where(d => d.UserRoleID == roleId).Select(d => d.ModuleID).OrderBy(m => m).ToList();
        }

        [Fact]
        public void SaveCreatesARoleWithTheTickedModulesThenEditChangesThem()
        {
            Run(() =>
            {
                int[] modules = ModuleWithSubModule("Roletop");
                var page = Site.Get<UserRoleController>(c => c.CreateUserRole(), "/UserRole/CreateUserRole");
                Assert.Contains("name=\"Modules[0].Id\" value=\"" + modules[0] + "\"", page.Body);
                Assert.Contains("/> Roletop / Roletop reports</label>", page.Body);

                var model = new UserRoleViewModel
                {
                    UserRole = new qmUserRole { UserRoleName = "Tellers", CreateTime = DateTime.Now },
                    Modules = new List<CheckBoxViewModel> { new CheckBoxViewModel { Id = modules[0], Checked = true } },
                    AltModules = new List<CheckBoxViewModel>
                    {
                        new CheckBoxViewModel { Id = modules[1], Checked = true },
                        new CheckBoxViewModel { Id = 4, Checked = false }
                    }
                };
                var form = Site.Form("UserRole.UserRoleID", "0", "UserRole.UserRoleName", "Tellers",
                    "Modules[0].Id", modules[0].ToString(), "Modules[0].Checked", "true",
                    "AltModules[0].Id", modules[1].ToString(), "AltModules[0].Checked", "true", "AltModules[1].Id", "4", "AltModules[1].Checked", "false");
                Assert.Equal("/UserRole", Site.Post<UserRoleController>(c => c.Save(model), "/UserRole/Save", form).Redirect);
                int roleId;
                using (var db = new EvneNoEntities())
                {
                    roleId = db.qmUserRole.Single(r => r.UserRoleName == "Tellers").UserRoleID;
                    Assert.Contains(db.qmLog.ToList(), log => log.TableName == "qmUserRole" && log.Action == "INSERT");
                }
                Assert.Equal(new List<int> { modules[0], modules[1] }, ModulesOf(roleId));
                Assert.Contains("<td>Tellers</td>", Site.Get<UserRoleController>(c => c.Index(), "/UserRole/Index").Body);

                page = Site.Get<UserRoleController>(c => c.EditUserRole(roleId), "/UserRole/EditUserRole", "id=" + roleId);
                Assert.Contains("name=\"OldUserRoleName\" value=\"Tellers\"", page.Body);
                Assert.Contains("checked=\"checked\" /> Roletop / Roletop reports</label>", page.Body);

                var edited = new UserRoleViewModel
                {
                    OldUserRoleName = "Tellers",
                    UserRole = new qmUserRole { UserRoleID = roleId, UserRoleName = "Senior tellers", CreateTime = DateTime.Now },
                    Modules = new List<CheckBoxViewModel> { new CheckBoxViewModel { Id = modules[0], Checked = true } },
                    AltModules = new List<CheckBoxViewModel>
                    {
                        new CheckBoxViewModel { Id = modules[1], Checked = false },
                        new CheckBoxViewModel { Id = 4, Checked = true }
                    }
                };
                form = Site.Form("UserRole.UserRoleID", roleId.ToString(), "OldUserRoleName", "Tellers", "UserRole.UserRoleName", "Senior tellers");
                Assert.Equal("/UserRole", Site.Post<UserRoleController>(c => c.Save(edited), "/UserRole/Save", form).Redirect);
                using (var db = new EvneNoEntities())
                {
                    Assert.Equal("Senior tellers", db.qmUserRole.Find(roleId).UserRoleName);
                    Assert.Contains(db.qmLog.ToList(), log => log.TableName == "qmModuleDefinition" && log.Action == "DELETE");
                }
                Assert.Equal(new List<int> { 4, modules[0] }, ModulesOf(roleId));
            });
        }

        [Fact]
        public void SaveOfAKnownRoleNameShowsTheFormWithALinkToTheRole()
        {
            Run(() =>
            {
                var model = new UserRoleViewModel { UserRole = new qmUserRole { UserRoleName = "Hard Terminal" } };
                var form = Site.Form("UserRole.UserRoleID", "0", "UserRole.UserRoleName", "Hard Terminal");
                var page = Site.Post<UserRoleController>(c => c.Save(model), "/UserRole/Save", form);
                Assert.Null(page.Redirect);
                Assert.Contains("This user role has added system before.", page.Body);
                Assert.Contains("href=\"/UserRole/EditUserRole/2\">Hard Terminal</a>", page.Body);
                using (var db = new EvneNoEntities())
                    Assert.Equal(1, db.qmUserRole.Count(r => r.UserRoleName == "Hard Terminal"));
            });
        }

        [Fact]
        public void DeleteUserRoleMovesItsUsersToAnotherRoleAndDropsItsModules()
        {
            Run(() =>
            {
                int roleId, userId;
                using (var db = new EvneNoEntities())
                {
                    var role = new qmUserRole { UserRoleName = "Leaving role", CreateTime = DateTime.Now };
                    db.qmUserRole.Add(role);
                    db.SaveChanges();
                    roleId = role.UserRoleID;
                    var user = new qmUser { Username = "role.leaver", FullName = "Leaver", Password = "x", UserRoleID = roleId, CreationDate = DateTime.Now };
                    db.qmUser.Add(user);
                    db.qmModuleDefinition.Add(new qmModuleDefinition { UserRoleID = roleId, ModuleID = 4, AuthorizeDate = DateTime.Now });
                    db.qmModuleDefinition.Add(new qmModuleDefinition { UserRoleID = roleId, ModuleID = 5, AuthorizeDate = DateTime.Now });
                    db.SaveChanges();
                    userId = user.UserID;
                }
                Assert.Matches("method=\"post\" action=\"/UserRole/DeleteUserRole\"[^>]*>\\s*<input name=\"__RequestVerificationToken\"",
                    Site.Get<UserRoleController>(c => c.Index(), "/UserRole/Index").Body);
                var page = Site.Post<UserRoleController>(c => c.DeleteUserRole(roleId), "/UserRole/DeleteUserRole", Site.Form("id", roleId.ToString()));
                Assert.Contains("<h2>Role deleted</h2>", page.Body);
                using (var db = new EvneNoEntities())
                {
                    Assert.Null(db.qmUserRole.Find(roleId));
                    Assert.Equal(1, db.qmUser.Find(userId).UserRoleID);
                    Assert.False(db.qmModuleDefinition.Any(d => d.UserRoleID == roleId));
                    Assert.Contains(db.qmLog.ToList(), log => log.TableName == "qmUserRole" && log.Action == "DELETE");
                }
            });
        }
    }
}
