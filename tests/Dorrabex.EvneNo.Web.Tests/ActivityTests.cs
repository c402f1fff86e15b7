/*
 * Saves an HQ IP into the first qmConfig row, then checks that the Activity Index page, fetched
 * through Site inside Run, shows that stored value in its hqip span.
 */
using Dorrabex.EvneNo.Web.Controllers;
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.Tests.Harness;
using System.Linq;
using Xunit;

namespace Dorrabex.EvneNo.Web.Tests
{
    public class ActivityTests : WebTest
    {
        [Fact]
        public void StatusPageShowsTheStoredHqIp()
        {
            Run(() =>
            {
                using (var db = new EvneNoEntities())
                {
                    db.qmConfig.First().HQIP = "10.20.30.40";
                    db.SaveChanges();
                }
                var page = Site.Get<ActivityController>(c => c.Index(), "/Activity/Index");
                Assert.Contains("<span id=\"hqip\">10.20.30.40</span>", page.Body);
            });
        }
    }
}
