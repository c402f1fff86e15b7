/*
 * Checks that the system log page points at /SystemLog/LogList, and that the list shows the newest
 * entries first with each entry's user name while leaving the oldest seeded entry out.
 */
using Dorrabex.EvneNo.Web.Controllers;
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.Tests.Harness;
using System;
using Xunit;

namespace Dorrabex.EvneNo.Web.Tests
{
    public class SystemLogTests : WebTest
    {
        [Fact]
        public void LogListShowsTheNewestEntriesWithTheirUser()
        {
            Run(() =>
            {
                using (var db = new EvneNoEntities())
                {
                    // All 201 rows share one fixed timestamp and differ only in their numbered
                    // Action, which rises with the insert order.
                    for (int i = 1; i <= 201; i++)
                        db.qmLog.Add(new qmLog { Action = "TOUCH" + i, ActionDate = new DateTime(2026, 1, 2, 3, 4, 5), TableName = "qmLogTest", UserID = 1 });
                    db.SaveChanges();
                }
                var index = Site.Get<SystemLogController>(c => c.Index(), "/SystemLog/Index");
                // The index page only references the list URL, so the rows are checked on LogList
                // itself.
                Assert.Contains("/SystemLog/LogList", index.Body);

                var page = Site.Get<SystemLogController>(c => c.LogList(), "/SystemLog/LogList");
                // The timestamp is expected in year-month-day, 24-hour form.
                Assert.Contains("<td>2026-01-02 03:04:05</td>", page.Body);
                // The newest row shows its action, its table and the login name of user 1 in
                // adjacent cells. Replace makes the expected line breaks follow
                // Environment.NewLine.
                Assert.Contains("<td>TOUCH201</td>\r\n            <td>qmLogTest</td>\r\n            <td>admin</td>".Replace("\r\n", Environment.NewLine), page.Body);
                Assert.Contains("<td>TOUCH2</td>", page.Body);
                // TOUCH2 is shown while TOUCH1 is not, so the list stops just before the oldest of
                // the seeded rows.
                Assert.DoesNotContain("<td>TOUCH1</td>", page.Body);
                // The trailing "<" anchors on the end of a cell's text, and the order of the two
                // positions shows that the newer entry comes first.
                Assert.True(page.Body.IndexOf("TOUCH201") < page.Body.IndexOf("TOUCH200<"));
            });
        }
    }
}
