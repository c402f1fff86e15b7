using System;
using System.IO;
using System.Web.Hosting;

namespace Dorrabex.EvneNo.Web.Tests.Harness
{
    /// <summary>
    /// Lives in the ASP.NET application domain that hosts src/. A test's body (a lambda that
    /// captures nothing, so it can cross domains) runs there, behind the licence check.
    /// </summary>
    public class AppHost : MarshalByRefObject
    {
        private static AppHost host;

        public static string WebRoot
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (dir != null && !File.Exists(Path.Combine(dir, "src", "Web.config")))
                    dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
                return Path.Combine(dir, "src");
            }
        }

        public static AppHost Instance
        {
            get
            {
                if (host == null)
                {
                    host = (AppHost)ApplicationHost.CreateApplicationHost(typeof(AppHost), "/", WebRoot);
                    host.Start();
                }
                return host;
            }
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        public void Start()
        {
            string answer = Site.Request("/Session/CheckSession");
            if (!answer.Contains("ERR--"))
                throw new InvalidOperationException("The program did not start: " + answer);
        }

        /// <summary>Points the program at a fresh database made from App_Data/schema.sql.</summary>
        public void UseFreshDatabase()
        {
            string dir = Path.Combine(Path.GetTempPath(), "evneno-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            SqlServerStandIn.SQLiteConfiguration.CreateDatabase(Path.Combine(dir, "EvneNo.db"), Path.Combine(WebRoot, "App_Data", "schema.sql"));
            AppDomain.CurrentDomain.SetData("DataDirectory", dir);
        }

        public void Run(Action body)
        {
            try
            {
                body();
            }
            catch (Exception error)
            {
                // xunit's assertion exceptions can't cross the domain boundary: carry their text.
                throw new Exception(error.GetType().Name + ": " + error.Message + Environment.NewLine + error.StackTrace);
            }
        }
    }
}
