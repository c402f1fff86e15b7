/*
 * Gives each test class deriving from WebTest a fresh database through an xunit class fixture, and
 * runs each test body inside the application domain that AppHost hosts.
 */
using System;

namespace Dorrabex.EvneNo.Web.Tests.Harness
{
    /// <summary>A fresh database for each test class.</summary>
    public class DatabaseFixture
    {
        public DatabaseFixture()
        {
            AppHost.Instance.UseFreshDatabase();
        }
    }

    [Xunit.CollectionDefinition("web")]
    public class WebCollection
    {
    }

    public abstract class WebTest : Xunit.IClassFixture<DatabaseFixture>
    {
        protected static void Run(Action body)
        {
            AppHost.Instance.Run(body);
        }
    }
}
