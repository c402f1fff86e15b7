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
                var page = Site.Get<SessionController>(c => c.Index(), "/Session/Index", "result=6");
                Assert.Contains("name=\"Username\"", page.Body);
                Assert.Contains("No licence is installed.", page.Body);
                page = Site.Get<SessionController>(c => c.Index(), "/Session/Index", "err=4");
                Assert.Contains("The licence could not be verified", page.Body);
                Site.User = 1;
            });
        }
    }
}
