/*
 * Tests the configuration screen. It checks that the screen shows the stored settings, and that a
 * valid post saves them and writes an UPDATE log row for user 1. It also checks that a malformed
 * IP address or e-mail is refused with messages and the stored row is left unchanged. Each test
 * body is passed to Run and reaches the controller through Site.Get and Site.Post with the route
 * path.
 */
using Dorrabex.EvneNo.Web.Controllers;
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.Tests.Harness;
using System.Linq;
using Xunit;

namespace Dorrabex.EvneNo.Web.Tests
{
    public class ConfigurationManagerTests : WebTest
    {
        [Fact]
        public void SavingAValidConfigStoresItAndLogsIt()
        {
            Run(() =>
            {
                // Before any save, the form shows the stored PlaceName "EvneNo".
                var page = Site.Get<ConfigurationManagerController>(c => c.Index(), "/ConfigurationManager/Index");
                Assert.Contains("name=\"Config.PlaceName\" value=\"EvneNo\"", page.Body);

                // The same values are given twice, as posted form fields and as the model the
                // action is invoked with, so a changed field must be changed in both.
                var form = Site.Form("Config.ConfigID", "1", "Config.PlaceName", "Harbour HQ", "Config.HQIP", "192.168.10.20",
                    "Config.MailServer", "smtp.example.org", "Config.MailPort", "25", "Config.MailAddress", "queue@example.org", "Config.MailPassword", "secret");
                var model = new ConfigurationManagerViewModel { Config = new qmConfig { ConfigID = 1, PlaceName = "Harbour HQ", HQIP = "192.168.10.20",
                    MailServer = "smtp.example.org", MailPort = 25, MailAddress = "queue@example.org", MailPassword = "secret" } };
                page = Site.Post<ConfigurationManagerController>(c => c.Index(model), "/ConfigurationManager/Index", form);

                Assert.Contains("Configurations successfully saved.", page.Body);
                using (var db = new EvneNoEntities())
                {
                    // Single throws unless exactly one qmConfig row exists, so the save must
                    // update that row and not add another.
                    var config = db.qmConfig.Single();
                    Assert.Equal("Harbour HQ", config.PlaceName);
                    Assert.Equal("192.168.10.20", config.HQIP);
                    Assert.Equal("queue@example.org", config.MailAddress);
                    Assert.Contains(db.qmLog.ToList(), log => log.Action == "UPDATE" && log.TableName == "qmConfig" && log.UserID == 1);
                }
            });
        }

        [Fact]
        public void AMalformedHqIpIsRefusedAndShown()
        {
            Run(() =>
            {
                // "300.1.2" has three parts, not four, and its first part is above 255. The
                // model's MailAddress "not-a-mail" is not in the form, yet the e-mail format
                // message is expected below.
                var form = Site.Form("Config.ConfigID", "1", "Config.PlaceName", "Broken", "Config.HQIP", "300.1.2");
                var model = new ConfigurationManagerViewModel { Config = new qmConfig { ConfigID = 1, PlaceName = "Broken", HQIP = "300.1.2", MailAddress = "not-a-mail" } };
                var page = Site.Post<ConfigurationManagerController>(c => c.Index(model), "/ConfigurationManager/Index", form);

                Assert.Contains("Please ensure to enter a correct Ip Address Format", page.Body);
                Assert.Contains("correct e-mail address format", page.Body);
                Assert.DoesNotContain("successfully saved", page.Body);
                using (var db = new EvneNoEntities())
                    Assert.NotEqual("Broken", db.qmConfig.Single().PlaceName);
            });
        }
    }
}
