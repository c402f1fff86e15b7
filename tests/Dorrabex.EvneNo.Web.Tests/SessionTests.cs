/*
 * Tests sign-in and session handling: login page messages and cookie sign-in, login without a
 * licence, logout, the session check and language choice. Two further classes cover the licence
 * status page and serial activation. Tests that need a signed-out visitor set Site.User to null
 * and restore it to 1 before asserting. Results are read from the page body, the redirect, or the
 * session and cookies of the request context.
 */
using Dorrabex.EvneNo.Web.Controllers;
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.Tests.Harness;
using System.Linq;
using Xunit;

namespace Dorrabex.EvneNo.Web.Tests
{
    public class SessionTests : WebTest
    {
        [Fact]
        public void LoginPageShowsTheMessageOfResultAndErr()
        {
            Run(() =>
            {
                Site.User = null;
                // The result and err query values each select a message on the login page.
                var page = Site.Get<SessionController>(c => c.Index(), "/Session/Index", "result=6");
                Assert.Contains("name=\"Username\"", page.Body);
                Assert.Contains("No licence is installed.", page.Body);
                page = Site.Get<SessionController>(c => c.Index(), "/Session/Index", "err=4");
                Assert.Contains("The licence could not be verified", page.Body);
                Site.User = 1;
            });
        }

        [Fact]
        public void LoginPageSignsInAgainFromTheRememberedCookie()
        {
            Run(() =>
            {
                Site.User = null;
                // With no signed-in user, a MagicUserCookie whose UserID is 1 signs that user in
                // again: the session gets MagicUser 1 and the page redirects to the root.
                var page = Site.Get<SessionController>(c => c.Index(), "/Session/Index", "", "MagicUserCookie=UserID=1");
                Site.User = 1;
                Assert.Equal("/", page.Redirect);
                Assert.Equal(1, page.Context.Session["MagicUser"]);
            });
        }

        [Fact]
        public void LoginWithoutALicenceAnswersResult6()
        {
            Run(() =>
            {
                var form = Site.Form("Username", "admin", "Password", "admin");
                // Correct and wrong passwords give the same redirect, so without a licence the
                // outcome does not depend on the credentials.
                Assert.Equal("/Session?result=6", Site.Post<SessionController>(c => c.Login(null), "/Session/Login", form).Redirect);
                form = Site.Form("Username", "admin", "Password", "wrong");
                Assert.Equal("/Session?result=6", Site.Post<SessionController>(c => c.Login(null), "/Session/Login", form).Redirect);
            });
        }

        [Fact]
        public void LogoutLogsAndExpiresTheCookie()
        {
            Run(() =>
            {
                var page = Site.Get<SessionController>(c => c.Logout(), "/Session/Logout");
                Assert.Equal("/Session", page.Redirect);
                Assert.Null(page.Context.Session["MagicUser"]);
                // The cookie is expired by setting Expires in the past, and a LOGOUT row is logged
                // for user 1.
                Assert.True(page.Context.Response.Cookies["MagicUserCookie"].Expires < System.DateTime.Now);
                using (var db = new EvneNoEntities())
                    Assert.Contains(db.qmLoginLog.ToList(), log => log.Process == "LOGOUT" && log.UserID == 1);
            });
        }

        [Fact]
        public void CheckSessionAnswersWhetherTheUserIsSignedIn()
        {
            Run(() =>
            {
                // CheckSession answers with a plain body: OK++ when signed in and ERR-- when not.
                Assert.Equal("OK++", Site.Get<SessionController>(c => c.CheckSession(), "/Session/CheckSession").Body.Trim());
                Site.User = null;
                Assert.Equal("ERR--", Site.Get<SessionController>(c => c.CheckSession(), "/Session/CheckSession").Body.Trim());
                Site.User = 1;
            });
        }

        [Fact]
        public void LanguageIsKeptInTheSession()
        {
            Run(() =>
            {
                var page = Site.Get<ChangeLanguageController>(c => c.Index("en-US"), "/ChangeLanguage/Index");
                Assert.Equal("/", page.Redirect);
                // The chosen culture name is stored under the MagicLanguage session key.
                Assert.Equal("en-US", page.Context.Session["MagicLanguage"]);
            });
        }
    }

    public class LicenseTests : WebTest
    {
        [Fact]
        public void StatusListsTheDevicesAndStaysUnsetWithoutALicence()
        {
            Run(() =>
            {
                using (var db = new EvneNoEntities())
                {
                    db.qmBranch.Add(new qmBranch { BranchName = "North", CreationDate = System.DateTime.Now });
                    db.SaveChanges();
                }
                var page = Site.Get<LicenseController>(c => c.Index(), "/License/Index");
                // Without a licence, ViewBag.Status stays null; a result that is not a view yields
                // a non-null string and fails the check.
                Assert.Null(page.Result is System.Web.Mvc.ViewResult view ? view.ViewBag.Status : "not a view");
                // The status page lists counts in rows; the one seeded branch shows as 1.
                Assert.Contains("<tr><td>Branches</td><td>1</td></tr>", page.Body);
                Assert.Contains("No licence", page.Body);
            });
        }

    }

    public class LicenseActivationTests : WebTest
    {
        [Fact]
        public void ActivationStoresTheSerialAndLogsIt()
        {
            Run(() =>
            {
                // The same single-field form is built twice, once for the action argument and once
                // for the request.
                var page = Site.Post<LicenseController>(c => c.ActiveEvneNo(new System.Web.Mvc.FormCollection(Site.Form("txtSerial", "ABC-123"))), "/License/ActiveEvneNo", Site.Form("txtSerial", "ABC-123"));
                Assert.Equal("/License", page.Redirect);
                using (var db = new EvneNoEntities())
                {
                    Assert.Equal("ABC-123", db.qmLicense.Single().LicenseCode);
                    // The activation is logged under the qmLicense (with Studio) table name
                    // against user 1, the harness's signed-in user.
                    Assert.Contains(db.qmLog.ToList(), log => log.TableName == "qmLicense (with Studio)" && log.UserID == 1);
                }
            });
        }
    }
}
