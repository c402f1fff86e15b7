/*
 * Drives TerminalController through the test site: refusing a new terminal when the licence allows
 * none, the choices offered by the create form, filtering the index by branch, editing with status
 * links, and a delete guarded by a confirmation number that keeps tickets and transfers but
 * detaches them. MakeTerminal seeds one of each row a terminal refers to, uses a single status for
 * all nine status columns, and returns the terminal id with the branch id as an out value. Foreign
 * key fields in the forms carry a data_ prefix. Each check of a write opens a new EvneNoEntities
 * context.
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
    /// <summary>
    /// The tests inherit Run and Site from WebTest, and most of them start from MakeTerminal.
    /// </summary>
    public class TerminalTests : WebTest
    {
        /// <summary>A branch, a macro, a transfer rule group and two statuses, then a terminal using them; returns its id.</summary>
        private static int MakeTerminal(string name, out int branchId)
        {
            // A single SaveChanges stores the four parent rows, so their generated ids are ready
            // before the terminal is built.
            using (var db = new EvneNoEntities())
            {
                var branch = new qmBranch { BranchName = name + " branch", CreationDate = DateTime.Now };
                var macro = new qmMacro { MacroName = name + " macro", XMLField = "FIFO" };
                var group = new qmTransferRuleGroup { RuleName = name + " rules" };
                var status = new qmStatus { StatusName = name + " status" };
                db.qmBranch.Add(branch);
                db.qmMacro.Add(macro);
                db.qmTransferRuleGroup.Add(group);
                db.qmStatus.Add(status);
                db.SaveChanges();
                // TerminalNumber and IPAddress are fixed, so every terminal seeded here shares
                // them. The delete test expects this address in the ticket note.
                var terminal = new qmTerminal
                {
                    TerminalName = name, TerminalNumber = 7, IPAddress = "10.0.0.7", BranchID = branch.BranchID, MacroID = macro.MacroID,
                    TransferRuleGroupID = group.RuleGroup, NextCallStatusID = status.StatusID, RecallStatusID = status.StatusID,
                    ParkStatusID = status.StatusID, TransferStatusID = status.StatusID, NoShowStatusID = status.StatusID,
                    CloseStatusID = status.StatusID, ReadyStatusID = status.StatusID, BreakStatusID = status.StatusID, ExitStatusID = status.StatusID
                };
                db.qmTerminal.Add(terminal);
                db.SaveChanges();
                // The out value is the branch id, which callers need for tickets and for
                // filtering.
                branchId = branch.BranchID;
                return terminal.TerminalID;
            }
        }

        [Fact]
        public void CreateTerminalIsRefusedWithoutALicenceAndTheListSaysWhy()
        {
            Run(() =>
            {
                // The GET of the create page is refused here and redirects to the index with r=99.
                Assert.Equal("/Terminal?r=99", Site.Get<TerminalController>(c => c.CreateTerminal(), "/Terminal/CreateTerminal").Redirect);
                var form = Site.Form("TerminalName", "Refused", "data_BranchID", "1", "data_MacroID", "1", "data_TransferRuleGroupID", "1");
                // The POST is refused the same way, even with a full form, and stores nothing.
                var page = Site.Post<TerminalController>(c => c.CreateTerminal(new qmTerminal { TerminalName = "Refused" }, new FormCollection(form)), "/Terminal/CreateTerminal", form);
                Assert.Equal("/Terminal?r=99", page.Redirect);
                using (var db = new EvneNoEntities())
                    Assert.False(db.qmTerminal.Any(t => t.TerminalName == "Refused"));
                // The index turns r=99 into a message that gives the licence limit as the reason.
                page = Site.Get<TerminalController>(c => c.Index(99), "/Terminal/Index", "r=99");
                Assert.Contains("Licence limit reached", page.Body);
            });
        }

        [Fact]
        public void CreateTerminalPageOffersTheChoicesTheActionReads()
        {
            Run(() =>
            {
                // The licence refuses the action here, so the page is rendered with the ViewBag it sets when allowed.
                int branchId;
                // A seeded terminal guarantees one known branch, macro, rule group and status for
                // the dropdowns.
                MakeTerminal("Form desk", out branchId);
                // The lambda builds the response by hand: it fills the ViewBag keys the view binds
                // to and returns the CreateTerminal view with the controller's ViewData.
                var page = Site.Get<TerminalController>(c =>
                {
                    using (var db = new EvneNoEntities())
                    {
                        c.ViewBag.branch = db.qmBranch.ToList();
                        c.ViewBag.macro = db.qmMacro.ToList();
                        c.ViewBag.rules = db.qmTransferRuleGroup.ToList();
                        c.ViewBag.status = db.qmStatus.ToList();
                    }
                    return new ViewResult { ViewName = "CreateTerminal", ViewData = c.ViewData };
                }, "/Terminal/CreateTerminal");
                // Branches are listed by id and name, while the macro and rule names are matched
                // on their label alone.
                Assert.Contains("<option value=\"" + branchId + "\">Form desk branch</option>", page.Body);
                Assert.Contains(">Form desk macro</option>", page.Body);
                Assert.Contains(">Form desk rules</option>", page.Body);
                // The form must name the fields that the create action reads, including the
                // data_-prefixed status choices.
                Assert.Contains("name=\"data_ExitStatusID\"", page.Body);
                Assert.Contains("name=\"TerminalNumber\"", page.Body);
            });
        }

        [Fact]
        public void IndexFiltersTerminalsByBranch()
        {
            Run(() =>
            {
                int north, south;
                // The out value is a branch id, so north and south name the two branches, not
                // terminals.
                MakeTerminal("North desk", out north);
                MakeTerminal("South desk", out south);
                // The (int?)null cast selects the nullable int overload of Index, so the lambda is
                // not ambiguous with the FormCollection overload.
                var page = Site.Get<TerminalController>(c => c.Index((int?)null), "/Terminal/Index");
                Assert.Contains("North desk macro", page.Body);
                Assert.Contains("South desk macro", page.Body);
                Assert.DoesNotContain("Licence limit reached", page.Body);
                // Posting a branch id in Branches is expected to limit the list to that branch's
                // terminals.
                var form = Site.Form("Branches", north.ToString());
                page = Site.Post<TerminalController>(c => c.Index(new FormCollection(form)), "/Terminal/Index", form);
                Assert.Contains("North desk macro", page.Body);
                Assert.DoesNotContain("South desk macro", page.Body);
            });
        }

        [Fact]
        public void EditTerminalSavesTheFormAndLinksNewStatuses()
        {
            Run(() =>
            {
                int branchId;
                int id = MakeTerminal("Edit desk", out branchId);
                int ready, macroId, groupId;
                using (var db = new EvneNoEntities())
                {
                    // The new status is not yet used by the terminal, so setting it as
                    // ReadyStatusID is a real change.
                    var status = new qmStatus { StatusName = "Edit ready" };
                    db.qmStatus.Add(status);
                    db.SaveChanges();
                    ready = status.StatusID;
                    var t = db.qmTerminal.Find(id);
                    // MacroID is nullable, and MakeTerminal always sets it, so .Value is used
                    // here.
                    macroId = t.MacroID.Value;
                    groupId = t.TransferRuleGroupID;
                }
                var page = Site.Get<TerminalController>(c => c.EditTerminal(id), "/Terminal/EditTerminal", "TerminalID=" + id);
                Assert.Contains("name=\"TerminalName\" value=\"Edit desk\"", page.Body);
                Assert.Contains("name=\"data_ReadyStatusID\"", page.Body);

                string old;
                // The seeded status id, which all nine columns share, is read back as text for the
                // form.
                using (var db = new EvneNoEntities())
                    old = db.qmTerminal.Find(id).NextCallStatusID.ToString();
                // Every status field except data_ReadyStatusID sends the old status, so the
                // terminal ends up using two distinct statuses.
                var form = Site.Form("TerminalID", id.ToString(), "TerminalName", "Edited desk", "TerminalNumber", "8", "IPAddress", "10.0.0.8",
                    "Floor", "2", "TerminalLocation", "Left", "data_BranchID", branchId.ToString(), "data_MacroID", macroId.ToString(),
                    "data_TransferRuleGroupID", groupId.ToString(), "data_NextCallStatusID", old, "data_RecallStatusID", old,
                    "data_ParkStatusID", old, "data_TransferStatusID", old, "data_NoShowStatusID", old, "data_CloseStatusID", old,
                    "data_ReadyStatusID", ready.ToString(), "data_BreakStatusID", old, "data_ExitStatusID", old);
                // The bound object carries only the plain columns, while the ids arrive through
                // the data_ fields of the FormCollection.
                var posted = new qmTerminal { TerminalName = "Edited desk", TerminalNumber = 8, IPAddress = "10.0.0.8", Floor = "2", TerminalLocation = "Left" };
                page = Site.Post<TerminalController>(c => c.EditTerminal(posted, id, new FormCollection(form)), "/Terminal/EditTerminal", form);
                // A successful edit redirects to the terminal list.
                Assert.Equal("/Terminal", page.Redirect);
                using (var db = new EvneNoEntities())
                {
                    var t = db.qmTerminal.Find(id);
                    Assert.Equal("Edited desk", t.TerminalName);
                    Assert.Equal("10.0.0.8", t.IPAddress);
                    Assert.Equal(ready, t.ReadyStatusID);
                    var links = db.qmStatusTerminal.Where(x => x.TerminalID == id).Select(x => x.StatusID).ToList();
                    // MakeTerminal stores no links, so both come from the edit: one link for each
                    // distinct status the form names, not one for each column.
                    Assert.Equal(2, links.Count);
                    Assert.Contains(ready, links);
                    // The update is logged against qmTerminal as user 1.
                    Assert.Contains(db.qmLog.ToList(), l => l.Action == "UPDATE" && l.TableName == "qmTerminal" && l.UserID == 1);
                }
            });
        }

        [Fact]
        public void DeleteTerminalRemovesItsLinksAndDetachesItsHistory()
        {
            Run(() =>
            {
                int branchId;
                int id = MakeTerminal("Gone desk", out branchId);
                int ticketId, transferId;
                using (var db = new EvneNoEntities())
                {
                    var t = db.qmTerminal.Find(id);
                    // The link uses the terminal's ReadyStatusID, so the delete has at least one
                    // link to remove.
                    db.qmStatusTerminal.Add(new qmStatusTerminal { StatusID = t.ReadyStatusID, TerminalID = id });
                    var ticket = new qmTicket { BranchID = branchId, CalledTerminalID = id, PrintTime = DateTime.Now, TicketNote = "Note." };
                    db.qmTicket.Add(ticket);
                    db.qmTicketHistory.Add(new qmTicketHistory { TerminalID = id, ActionTime = DateTime.Now, TakedAction = "CALL" });
                    // The transfer points at the terminal from both ends, so both of its
                    // references must be detached.
                    var transfer = new qmTransfer { TerminalID = id, TransferTerminalID = id, TransferTime = TimeSpan.FromHours(9) };
                    db.qmTransfer.Add(transfer);
                    db.SaveChanges();
                    ticketId = ticket.TicketID;
                    transferId = transfer.TransferID;
                }
                // The preparation page names the terminal and counts the rows that depend on it in
                // a table.
                var page = Site.Get<TerminalController>(c => c.PrepareDelete(id), "/Terminal/PrepareDelete", "TerminalID=" + id);
                Assert.Contains("Gone desk", page.Body);
                // Only the single ticket that called from this terminal is counted.
                Assert.Contains("<tr><td>Ticket</td><td>1</td></tr>", page.Body);
                Assert.Contains("name=\"txtTerminalID\" value=\"" + id + "\"", page.Body);

                // Matching txtNumber and txtSecuru let the delete go ahead.
                var form = Site.Form("txtTerminalID", id.ToString(), "txtSecuru", "4321", "txtNumber", "4321");
                page = Site.Post<TerminalController>(c => c.DeleteTerminal(new FormCollection(form)), "/Terminal/DeleteTerminal", form);
                Assert.Equal("/Terminal", page.Redirect);
                using (var db = new EvneNoEntities())
                {
                    Assert.Null(db.qmTerminal.Find(id));
                    Assert.False(db.qmStatusTerminal.Any(x => x.TerminalID == id));
                    // History rows are removed with the terminal, while the ticket and the
                    // transfer stay with their references cleared.
                    Assert.False(db.qmTicketHistory.Any(x => x.TerminalID == id));
                    var ticket = db.qmTicket.Find(ticketId);
                    Assert.Null(ticket.CalledTerminalID);
                    // The ticket note keeps its old text and gains, after a space, a sentence
                    // naming the deleted terminal and its IP address.
                    Assert.Equal("Note. This ticket was called from Gone desk. IP : 10.0.0.7", ticket.TicketNote);
                    var transfer = db.qmTransfer.Find(transferId);
                    // Transfer ids are set to 0 rather than null.
                    Assert.Equal(0, transfer.TerminalID);
                    Assert.Equal(0, transfer.TransferTerminalID);
                    Assert.Contains(db.qmLog.ToList(), l => l.Action == "DELETE" && l.TableName == "qmTerminal");
                    // A link is stored again for the id that now has no terminal, so the next
                    // delete has something to undo.
                    db.qmStatusTerminal.Add(new qmStatusTerminal { StatusID = 1, TerminalID = id });
                    db.SaveChanges();
                }
                // Sent again, the delete fails on the missing terminal: it says so and undoes what it began.
                page = Site.Post<TerminalController>(c => c.DeleteTerminal(new FormCollection(form)), "/Terminal/DeleteTerminal", form);
                // The repeated delete fails with status 500 instead of redirecting.
                Assert.Equal(500, page.Status);
                // The link added above must still be there after the failure.
                using (var db = new EvneNoEntities())
                    Assert.True(db.qmStatusTerminal.Any(x => x.TerminalID == id));
            });
        }

        [Fact]
        public void DeleteTerminalWithAWrongNumberKeepsIt()
        {
            Run(() =>
            {
                int branchId;
                int id = MakeTerminal("Kept desk", out branchId);
                // txtNumber differs from txtSecuru, so the terminal must stay.
                var form = Site.Form("txtTerminalID", id.ToString(), "txtSecuru", "4321", "txtNumber", "1234");
                var page = Site.Post<TerminalController>(c => c.DeleteTerminal(new FormCollection(form)), "/Terminal/DeleteTerminal", form);
                // A refused delete still redirects to the list, so only the stored row tells the
                // two outcomes apart.
                Assert.Equal("/Terminal", page.Redirect);
                using (var db = new EvneNoEntities())
                    Assert.NotNull(db.qmTerminal.Find(id));
            });
        }
    }
}
