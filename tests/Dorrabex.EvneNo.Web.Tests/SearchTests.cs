/*
 * Covers the two search actions. Module search lists only modules granted to the current user's
 * role and matches names ignoring case. Customer search matches a substring of name and surname
 * joined by a space, keeping case. Both actions are async, so the tests take .Result inside the
 * harness call.
 */
using Dorrabex.EvneNo.Web.Controllers;
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.Tests.Harness;
using System;
using System.Linq;
using Xunit;

namespace Dorrabex.EvneNo.Web.Tests
{
    public class SearchTests : WebTest
    {
        [Fact]
        public void ModuleSearchFindsGrantedModulesByNameIgnoringCase()
        {
            Run(() =>
            {
                // Upper-case LOG still finds SystemLog, and Survey is absent because its name does
                // not contain the key.
                var page = Site.Get<SearchController>(c => c.Search("LOG").Result, "/Search/Search", "searchKey=LOG");
                Assert.Contains("<a href=\"/SystemLog\">SystemLog</a>", page.Body);
                Assert.DoesNotContain("/Survey", page.Body);
                // A null key lists every granted module rather than none.
                Assert.Contains("/SystemLog", Site.Get<SearchController>(c => c.Search(null).Result, "/Search/Search").Body);

                int userId;
                using (var db = new EvneNoEntities())
                {
                    var role = new qmUserRole { UserRoleName = "Survey only", CreateTime = DateTime.Now };
                    db.qmUserRole.Add(role);
                    db.SaveChanges();
                    // The new role is granted only the Survey module, so a user in it should see
                    // nothing else.
                    db.qmModuleDefinition.Add(new qmModuleDefinition { UserRoleID = role.UserRoleID, ModuleID = db.qmModule.Single(m => m.ModuleName == "Survey").ModuleID, AuthorizeDate = DateTime.Now, AuthorizeUserID = 1 });
                    db.SaveChanges();
                    userId = HomeTests.MakeUser("searcher", role.UserRoleID);
                }
                Site.User = userId;
                page = Site.Get<SearchController>(c => c.Search("s").Result, "/Search/Search", "searchKey=s");
                var none = Site.Get<SearchController>(c => c.Search("log").Result, "/Search/Search", "searchKey=log");
                // The current user is reset to 1 before any assertion, so a failing assertion
                // cannot skip the reset.
                Site.User = 1;
                Assert.Contains("<a href=\"/Survey\">Survey</a>", page.Body);
                Assert.DoesNotContain("/SystemLog", page.Body);
                // log matches SystemLog by name, but that module is not granted to this role, so
                // the page shows the empty message.
                Assert.Contains("No module found.", none.Body);
            });
        }

        [Fact]
        public void CustomerSearchMatchesFullNameCaseSensitively()
        {
            Run(() =>
            {
                using (var db = new EvneNoEntities())
                {
                    db.qmCustomer.Add(new qmCustomer { Name = "Ayla", Surname = "Demirtas", Phone = "555-0101" });
                    db.qmCustomer.Add(new qmCustomer { Name = "Baran", Surname = "Kaya", Phone = "555-0102" });
                    db.SaveChanges();
                }
                // la Dem spans the end of the first name, a space and the start of the surname, so
                // only the joined full name matches; the phone is shown alongside.
                var page = Site.Get<SearchController>(c => c.CustomerSearch("la Dem").Result, "/Search/CustomerSearch", "searchKey=la+Dem");
                Assert.Contains("<td>Ayla Demirtas</td>", page.Body);
                Assert.Contains("555-0101", page.Body);
                Assert.DoesNotContain("Baran", page.Body);
                // Lower-case ayla misses the capitalised first name, which makes the match
                // case-sensitive.
                page = Site.Get<SearchController>(c => c.CustomerSearch("ayla").Result, "/Search/CustomerSearch", "searchKey=ayla");
                Assert.Contains("No customer found.", page.Body);
                // A null key lists all customers.
                Assert.Contains("Baran Kaya", Site.Get<SearchController>(c => c.CustomerSearch(null).Result, "/Search/CustomerSearch").Body);
            });
        }
    }
}
