/*
 * Checks that the module menu is filtered by role. A new role is granted only the Survey module
 * through qmModuleDefinition, and a user of that role requests the menu. The page must link
 * Survey, leave out SystemLog and come back as a fragment with no html element.
 */
using Dorrabex.EvneNo.Web.Controllers;
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.Tests.Harness;
using System;
using System.Linq;
using Xunit;

namespace Dorrabex.EvneNo.Web.Tests
{
    public class ModuleListTests : WebTest
    {
        [Fact]
        public void MenuListsOnlyTheModulesGrantedToTheUsersRole()
        {
            Run(() =>
            {
                int userId;
                using (var db = new EvneNoEntities())
                {
                    var role = new qmUserRole { UserRoleName = "Survey keepers", CreateTime = DateTime.Now };
                    db.qmUserRole.Add(role);
                    db.SaveChanges();
                    // The Survey module is looked up by name, so it must already exist in the
                    // database the tests start from.
                    int surveyModule = db.qmModule.Single(m => m.ModuleName == "Survey").ModuleID;
                    db.qmModuleDefinition.Add(new qmModuleDefinition { UserRoleID = role.UserRoleID, ModuleID = surveyModule, AuthorizeDate = DateTime.Now, AuthorizeUserID = 1 });
                    db.SaveChanges();
                    userId = HomeTests.MakeUser("surveykeeper", role.UserRoleID);
                }
                // The request runs as the new user. Site.User goes back to 1 straight after, so
                // the asserts and any later lines act as user 1 again.
                Site.User = userId;
                var page = Site.Get<ModuleListController>(c => c.Index(), "/ModuleList/Index");
                Site.User = 1;
                Assert.Contains("<a href=\"/Survey\">Survey</a>", page.Body);
                Assert.DoesNotContain("SystemLog", page.Body);
                Assert.DoesNotContain("<html", page.Body);
            });
        }
    }
}
