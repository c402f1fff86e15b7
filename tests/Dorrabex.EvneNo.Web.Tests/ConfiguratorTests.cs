/*
 * Checks that the Configurator page renders its heading and links to the configuration manager
 * screen.
 */
using Dorrabex.EvneNo.Web.Controllers;
using Dorrabex.EvneNo.Web.Tests.Harness;
using Xunit;

namespace Dorrabex.EvneNo.Web.Tests
{
    public class ConfiguratorTests : WebTest
    {
        [Fact]
        public void ConfiguratorPageLinksTheConfigurationScreens()
        {
            Run(() =>
            {
                var page = Site.Get<ConfiguratorController>(c => c.Index(), "/Configurator/Index");
                Assert.Contains("<h2>Configurator</h2>", page.Body);
                Assert.Contains("href=\"/ConfigurationManager\"", page.Body);
            });
        }
    }
}
