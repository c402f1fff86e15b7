/*
 * Drives StatusController through the test site and then checks the database in a fresh
 * EvneNoEntities context. The tests cover creating and renaming a status, refusing a duplicate
 * name, deleting a status together with its terminal assignments, linking a status to a terminal
 * once, and the messages shown for an empty assignment. Each Site.Post passes a typed model to the
 * action lambda and also sends the same values as form fields, so the two must be kept in step by
 * hand. Every write is expected to leave a qmLog row naming the table and the action, so those
 * checks follow each change.
 */
using Dorrabex.EvneNo.Web.Controllers;
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.Tests.Harness;
using System.Linq;
using Xunit;

namespace Dorrabex.EvneNo.Web.Tests
{
    /// <summary>
    /// Every test wraps its body in Run and reaches the controller through Site, both inherited
    /// from WebTest.
    /// </summary>
    public class StatusTests : WebTest
    {
        [Fact]
        public void SaveCreatesAStatusThenRenamesIt()
        {
            Run(() =>
            {
                // The create page must render an input named Status.StatusName, which is the
                // prefixed name that binds to the nested Status property of StatusViewModel.
                Assert.Contains("name=\"Status.StatusName\"", Site.Get<StatusController>(c => c.CreateStatus(), "/Status/CreateStatus").Body);
                var model = new StatusViewModel { Status = new qmStatus { StatusName = "Lunch" } };
                // StatusID 0 marks a new row. On success the save redirects to /Status instead of
                // showing the form again.
                Assert.Equal("/Status", Site.Post<StatusController>(c => c.Save(model), "/Status/Save", Site.Form("Status.StatusID", "0", "Status.StatusName", "Lunch")).Redirect);
                int id;
                using (var db = new EvneNoEntities())
                {
                    // Single both fetches the generated id and checks that exactly one status has
                    // the name, so a doubled insert would fail here.
                    id = db.qmStatus.Single(s => s.StatusName == "Lunch").StatusID;
                    // ToList loads the log rows into memory first, so the predicate runs as plain
                    // LINQ to Objects.
                    Assert.Contains(db.qmLog.ToList(), log => log.TableName == "qmStatus" && log.Action == "INSERT");
                }
                Assert.Contains("<td>Lunch</td>", Site.Get<StatusController>(c => c.Index(), "/Status/Index").Body);
                // The edit form sends the current name back in StatusNameHashed, and the save
                // below returns that value next to the new name.
                Assert.Contains("name=\"StatusNameHashed\" value=\"Lunch\"", Site.Get<StatusController>(c => c.EditStatus(id), "/Status/EditStatus", "id=" + id).Body);

                // The model sends the existing id, the old name in StatusNameHashed and the new
                // name, which is the update path for the same row.
                var edited = new StatusViewModel { StatusNameHashed = "Lunch", Status = new qmStatus { StatusID = id, StatusName = "Lunch break" } };
                var form = Site.Form("Status.StatusID", id.ToString(), "StatusNameHashed", "Lunch", "Status.StatusName", "Lunch break");
                Assert.Equal("/Status", Site.Post<StatusController>(c => c.Save(edited), "/Status/Save", form).Redirect);
                using (var db = new EvneNoEntities())
                {
                    // Find uses the id captured before the edit, which proves that the existing
                    // row was renamed and no new row was added.
                    Assert.Equal("Lunch break", db.qmStatus.Find(id).StatusName);
                    Assert.Contains(db.qmLog.ToList(), log => log.TableName == "qmStatus" && log.Action == "UPDATE");
                }
            });
        }

        [Fact]
        public void SaveOfAKnownStatusNameShowsTheFormWithALinkToTheStatus()
        {
            Run(() =>
            {
                int id;
                using (var db = new EvneNoEntities())
                {
                    // The status is stored directly, so the posted name below collides with an
                    // existing row.
                    var status = new qmStatus { StatusName = "Meeting" };
                    db.qmStatus.Add(status);
                    db.SaveChanges();
                    id = status.StatusID;
                }
                var model = new StatusViewModel { Status = new qmStatus { StatusName = "Meeting" } };
                var page = Site.Post<StatusController>(c => c.Save(model), "/Status/Save", Site.Form("Status.StatusID", "0", "Status.StatusName", "Meeting"));
                // A null Redirect means the action showed the form again instead of redirecting.
                Assert.Null(page.Redirect);
                Assert.Contains("This status has added to system before.", page.Body);
                // The duplicate message links to the edit page of the stored row, built from the
                // id captured at seeding.
                Assert.Contains("href=\"/Status/EditStatus/" + id + "\">Meeting</a>", page.Body);
                // A count of one proves that the refused post added no second row.
                using (var db = new EvneNoEntities())
                    Assert.Equal(1, db.qmStatus.Count(s => s.StatusName == "Meeting"));
            });
        }

        [Fact]
        public void DeleteStatusRemovesItAndItsAssignments()
        {
            Run(() =>
            {
                int id;
                using (var db = new EvneNoEntities())
                {
                    var status = new qmStatus { StatusName = "Retired status" };
                    db.qmStatus.Add(status);
                    db.SaveChanges();
                    id = status.StatusID;
                    // The assignment refers to the status, so the delete has to clear
                    // qmStatusTerminal as well as qmStatus.
                    db.qmStatusTerminal.Add(new qmStatusTerminal { StatusID = id, TerminalID = 1 });
                    db.SaveChanges();
                }
                // DeleteStatus answers a successful delete with the plain body "0".
                Assert.Equal("0", Site.Post<StatusController>(c => c.DeleteStatus(id), "/Status/DeleteStatus", Site.Form("id", id.ToString())).Body);
                using (var db = new EvneNoEntities())
                {
                    Assert.Null(db.qmStatus.Find(id));
                    // No assignment may still point at the deleted id.
                    Assert.False(db.qmStatusTerminal.Any(a => a.StatusID == id));
                    Assert.Contains(db.qmLog.ToList(), log => log.TableName == "qmStatus" && log.Action == "DELETE");
                }
            });
        }

        [Fact]
        public void AssignLinksAStatusToATerminalOnceAndListsIt()
        {
            Run(() =>
            {
                int statusId, terminalId;
                using (var db = new EvneNoEntities())
                {
                    var status = new qmStatus { StatusName = "Assign ready" };
                    // A fresh status and terminal are stored, so both dropdowns below have a known
                    // id and label to look for.
                    var terminal = new qmTerminal { TerminalName = "Assign desk 1" };
                    db.qmStatus.Add(status);
                    db.qmTerminal.Add(terminal);
                    db.SaveChanges();
                    statusId = status.StatusID;
                    terminalId = terminal.TerminalID;
                }
                var page = Site.Get<StatusController>(c => c.Assign(), "/Status/Assign");
                Assert.Contains("<option value=\"" + statusId + "\">Assign ready</option>", page.Body);
                Assert.Contains("<option value=\"" + terminalId + "\">Assign desk 1</option>", page.Body);

                var model = new StatusTerminalViewModel { StatusTerminal = new qmStatusTerminal { StatusID = statusId, TerminalID = terminalId } };
                var form = Site.Form("StatusTerminal.StatusID", statusId.ToString(), "StatusTerminal.TerminalID", terminalId.ToString());
                // A successful assignment redirects back to the same assign page.
                Assert.Equal("/Status/Assign", Site.Post<StatusController>(c => c.Assign(model), "/Status/Assign", form).Redirect);
                int assignmentId;
                using (var db = new EvneNoEntities())
                {
                    // Single fails if the post stored the pair twice, and it captures the
                    // assignment id for the later checks.
                    assignmentId = db.qmStatusTerminal.Single(a => a.StatusID == statusId && a.TerminalID == terminalId).StatusTerminalID;
                    Assert.Contains(db.qmLog.ToList(), log => log.TableName == "qmStatusTerminal" && log.Action == "INSERT");
                }
                // The \s* between cells lets the pattern ignore whatever whitespace and line
                // breaks the view puts between them. The row is expected to show the assignment
                // id, the status name and the terminal name in that order.
                Assert.Matches("<td>" + assignmentId + @"</td>\s*<td>Assign ready</td>\s*<td>Assign desk 1</td>", Site.Get<StatusController>(c => c.Assign(), "/Status/Assign").Body);

                var again = new StatusTerminalViewModel { StatusTerminal = new qmStatusTerminal { StatusID = statusId, TerminalID = terminalId } };
                // The same form is posted again to check that a duplicate pair is refused.
                page = Site.Post<StatusController>(c => c.Assign(again), "/Status/Assign", form);
                Assert.Null(page.Redirect);
                Assert.Contains("This assignment already done before.", page.Body);
                // The form shown again keeps the posted status selected in its dropdown.
                Assert.Contains("<option value=\"" + statusId + "\" selected=\"selected\">Assign ready</option>", page.Body);
                // A count of one proves that the repeat post stored nothing.
                using (var db = new EvneNoEntities())
                    Assert.Equal(1, db.qmStatusTerminal.Count(a => a.StatusID == statusId && a.TerminalID == terminalId));

                // The JSON for a terminal's assignments is expected to include the related
                // qmStatus as a nested object, along with the terminal name.
                string json = Site.Post<StatusController>(c => c.GetTerminalAssign(terminalId), "/Status/GetTerminalAssign", Site.Form("id", terminalId.ToString())).Body;
                Assert.Contains("\"StatusTerminalID\":" + assignmentId, json);
                Assert.Contains("\"qmStatus\":{", json);
                Assert.Contains("\"StatusName\":\"Assign ready\"", json);
                Assert.Contains("\"TerminalName\":\"Assign desk 1\"", json);

                // DeleteAssignment also answers success with the plain body "0".
                Assert.Equal("0", Site.Post<StatusController>(c => c.DeleteAssignment(assignmentId), "/Status/DeleteAssignment", Site.Form("id", assignmentId.ToString())).Body);
                using (var db = new EvneNoEntities())
                {
                    Assert.Null(db.qmStatusTerminal.Find(assignmentId));
                    Assert.Contains(db.qmLog.ToList(), log => log.TableName == "qmStatusTerminal" && log.Action == "DELETE");
                }
            });
        }

        [Fact]
        public void AssignWithoutAStatusOrTerminalShowsTheMessages()
        {
            Run(() =>
            {
                // Zero in both ids means that nothing was chosen in either dropdown.
                var model = new StatusTerminalViewModel { StatusTerminal = new qmStatusTerminal { StatusID = 0, TerminalID = 0 } };
                var page = Site.Post<StatusController>(c => c.Assign(model), "/Status/Assign", Site.Form("StatusTerminal.StatusID", "0", "StatusTerminal.TerminalID", "0"));
                // With no redirect, the form is shown again with one message for each missing
                // choice.
                Assert.Null(page.Redirect);
                Assert.Contains("Please select a status", page.Body);
                Assert.Contains("Please select a terminal", page.Body);
                // No assignment row with status 0 may have been stored.
                using (var db = new EvneNoEntities())
                    Assert.False(db.qmStatusTerminal.Any(a => a.StatusID == 0));
            });
        }
    }
}
