/*
 * Runs statements through the SQL console page against the program's own database and checks the
 * rendered results. A SELECT becomes a table of column headers and rows, an UPDATE reports the
 * affected count and changes the row, and a bad statement shows the database's error text. Saved
 * scripts are stored in qmSQL, reopened in the editor by their SQLID and deleted with a GET.
 */
using Dorrabex.EvneNo.Web.Controllers;
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.Tests.Harness;
using System;
using System.Linq;
using System.Web.Mvc;
using Xunit;

namespace Dorrabex.EvneNo.Web.Tests
{
    public class QMSQLTests : WebTest
    {
        [Fact]
        public void ConsoleRunsASelectAndAnUpdateOnTheProgramsDatabase()
        {
            Run(() =>
            {
                using (var db = new EvneNoEntities())
                {
                    // The branch is inserted directly so the console's SELECT and UPDATE have a
                    // known row to find.
                    db.qmBranch.Add(new qmBranch { BranchName = "Sql-North", BranchCode = "N1", CreationDate = DateTime.Now });
                    db.SaveChanges();
                }
                var form = Site.Form("scripttext", "SELECT BranchName, BranchCode FROM qmBranch WHERE BranchName = 'Sql-North'");
                var page = Site.Post<QMSQLController>(c => c.Index(new FormCollection(form)), "/QMSQL/Index", form);
                // Line breaks are taken out so that the header and row cells can be matched as one
                // string.
                string result = page.Body.Replace("\r", "").Replace("\n", "");
                Assert.Contains("<th>BranchName</th><th>BranchCode</th>", result);
                Assert.Contains("<tr><td>Sql-North</td><td>N1</td></tr>", result);
                // The submitted text is echoed HTML-encoded into the textarea, with quotes shown
                // as &#39;.
                Assert.Contains("WHERE BranchName = &#39;Sql-North&#39;</textarea>", page.Body);

                form = Site.Form("scripttext", "UPDATE qmBranch SET BranchCode = 'N2' WHERE BranchName = 'Sql-North'");
                page = Site.Post<QMSQLController>(c => c.Index(new FormCollection(form)), "/QMSQL/Index", form);
                // Only one branch matches the WHERE clause, so one record is reported.
                Assert.Contains("1 records affected", page.Body);
                using (var db = new EvneNoEntities())
                    Assert.Equal("N2", db.qmBranch.Single(x => x.BranchName == "Sql-North").BranchCode);
            });
        }

        [Fact]
        public void ConsoleShowsTheMessageOfAStatementWithASyntaxError()
        {
            Run(() =>
            {
                var form = Site.Form("scripttext", "SELEC BranchName FROM qmBranch");
                var page = Site.Post<QMSQLController>(c => c.Index(new FormCollection(form)), "/QMSQL/Index", form);
                // The database's error text is shown HTML-encoded in the page.
                Assert.Contains("near &quot;SELEC&quot;: syntax error", page.Body);
            });
        }

        [Fact]
        public void SavedScriptOpensInTheEditorAndIsDeleted()
        {
            Run(() =>
            {
                var form = Site.Form("scripttext", "SELECT COUNT(*) FROM qmTicket", "NameScript", "Sql-Count");
                Assert.Equal("/QMSQL", Site.Post<QMSQLController>(c => c.SaveScript(new FormCollection(form)), "/QMSQL/SaveScript", form).Redirect);
                int sqlId;
                using (var db = new EvneNoEntities())
                    sqlId = db.qmSQL.Single(x => x.SQLName == "Sql-Count").SQLID;
                // The cast to int? selects the Index overload that opens a saved script by id.
                var page = Site.Get<QMSQLController>(c => c.Index((int?)sqlId), "/QMSQL/Index", "SQLID=" + sqlId);
                Assert.Contains(">SELECT COUNT(*) FROM qmTicket</textarea>", page.Body);
                Assert.Contains("name=\"NameScript\" value=\"Sql-Count\"", page.Body);
                Assert.Contains("/QMSQL/DeleteSQL?SQLID=" + sqlId, page.Body);
                // Deleting is a GET with the id, and it redirects back to /QMSQL.
                Assert.Equal("/QMSQL", Site.Get<QMSQLController>(c => c.DeleteSQL(sqlId), "/QMSQL/DeleteSQL").Redirect);
                using (var db = new EvneNoEntities())
                    Assert.False(db.qmSQL.Any(x => x.SQLID == sqlId));
            });
        }
    }
}
