/*
 * Tests the branch pages: creation refused by the licence, editing with a central branch, and a
 * two-step delete. The delete first lists a branch's dependent records, then acts only when the
 * posted numbers match. Rows are seeded and checked through separate EvneNoEntities contexts
 * around the Site.Get and Site.Post calls. The delete runs twice, first on a leaf branch and then
 * on the central branch it leaves behind.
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
    public class BranchTests : WebTest
    {
        /// <summary>
        /// Both the create page and the create post redirect to /Branch?r=99 and store nothing;
        /// Index shows the licence message only when passed 99, not when passed null.
        /// </summary>
        [Fact]
        public void CreateBranchIsRefusedWithoutALicenceAndTheListSaysSo()
        {
            Run(() =>
            {
                Assert.Equal("/Branch?r=99", Site.Get<BranchController>(c => c.CreateBranch(), "/Branch/CreateBranch").Redirect);
                var branch = new qmBranch { BranchCode = "R-1", BranchName = "Refused branch" };
                var form = Site.Form("BranchCode", "R-1", "BranchName", "Refused branch", "SubBranchID", "null");
                var page = Site.Post<BranchController>(c => c.CreateBranch(branch, new FormCollection(form)), "/Branch/CreateBranch", form);
                Assert.Equal("/Branch?r=99", page.Redirect);
                using (var db = new EvneNoEntities())
                    Assert.DoesNotContain(db.qmBranch.ToList(), b => b.BranchName == "Refused branch");
                Assert.Contains("The licence does not allow a new branch.", Site.Get<BranchController>(c => c.Index(99), "/Branch/Index", "r=99").Body);
                Assert.DoesNotContain("The licence does not allow", Site.Get<BranchController>(c => c.Index(null), "/Branch/Index").Body);
            });
        }

        /// <summary>
        /// The edit form posts the central branch as SubBranchID, and the assertions require it to
        /// land in CentralBranchID; the update must be logged with UserID 1.
        /// </summary>
        [Fact]
        public void EditBranchSavesItsFieldsAndCentralBranch()
        {
            Run(() =>
            {
                int centralId, branchId;
                using (var db = new EvneNoEntities())
                {
                    var central = new qmBranch { BranchName = "Edit central", CreationDate = DateTime.Now };
                    var branch = new qmBranch { BranchCode = "E-1", BranchName = "Edit before", CreationDate = DateTime.Now };
                    db.qmBranch.Add(central);
                    db.qmBranch.Add(branch);
                    db.SaveChanges();
                    centralId = central.BranchID;
                    branchId = branch.BranchID;
                }
                var page = Site.Get<BranchController>(c => c.EditBranch(branchId), "/Branch/EditBranch", "BranchID=" + branchId);
                Assert.Contains("name=\"BranchName\" value=\"Edit before\"", page.Body);
                // The central branch must appear as an option with its ID as value and its name as
                // text.
                Assert.Contains("<option value=\"" + centralId + "\">Edit central</option>", page.Body);

                var edited = new qmBranch { BranchCode = "E-2", BranchName = "Edit after", IPAddress = "127.0.0.2", PortNumber = 9100 };
                var form = Site.Form("BranchID", branchId.ToString(), "BranchCode", "E-2", "BranchName", "Edit after",
                    "IPAddress", "127.0.0.2", "PortNumber", "9100", "SubBranchID", centralId.ToString());
                page = Site.Post<BranchController>(c => c.EditBranch(edited, branchId, new FormCollection(form)), "/Branch/EditBranch", form);
                Assert.Equal("/Branch/", page.Redirect);
                using (var db = new EvneNoEntities())
                {
                    var row = db.qmBranch.Find(branchId);
                    Assert.Equal("E-2", row.BranchCode);
                    Assert.Equal("Edit after", row.BranchName);
                    Assert.Equal("127.0.0.2", row.IPAddress);
                    Assert.Equal(9100, row.PortNumber);
                    Assert.Equal(centralId, row.CentralBranchID);
                    Assert.Contains(db.qmLog.ToList(), log => log.TableName == "qmBranch" && log.Action == "UPDATE" && log.UserID == 1);
                }
                Assert.Contains("<td>Edit after</td>", Site.Get<BranchController>(c => c.Index(null), "/Branch/Index").Body);
            });
        }

        /// <summary>
        /// The leaf branch gets one row in each dependent table, so PrepareDelete can be checked to
        /// count and name them, and DeleteBranch to remove the links, move tickets and signage, and
        /// keep the group and survey themselves.
        /// </summary>
        [Fact]
        public void DeleteBranchNeedsTheNumberThenRemovesItsRecordsAndMovesItsTicketsToTheCentralBranch()
        {
            Run(() =>
            {
                int centralId, branchId, groupId, surveyId, secondId;
                using (var db = new EvneNoEntities())
                {
                    var central = new qmBranch { BranchName = "Delete central", CreationDate = DateTime.Now };
                    db.qmBranch.Add(central);
                    // The central branch is saved first so its ID exists; it then points
                    // CentralBranchID at itself, and the leaves use the same ID, all written by
                    // the next SaveChanges.
                    db.SaveChanges();
                    central.CentralBranchID = central.BranchID;
                    var branch = new qmBranch { BranchName = "Delete leaf", CentralBranchID = central.BranchID, CreationDate = DateTime.Now };
                    var second = new qmBranch { BranchName = "Delete second leaf", CentralBranchID = central.BranchID, CreationDate = DateTime.Now };
                    db.qmBranch.Add(second);
                    var group = new qmBranchGroup { GroupName = "Delete group" };
                    var survey = new qmSurvey { SurveyName = "Delete survey", CreationDate = DateTime.Now };
                    db.qmBranch.Add(branch);
                    db.qmBranchGroup.Add(group);
                    db.qmSurvey.Add(survey);
                    db.SaveChanges();
                    centralId = central.BranchID;
                    branchId = branch.BranchID;
                    groupId = group.BranchGroupID;
                    surveyId = survey.SurveyID;
                    secondId = second.BranchID;
                    db.qmBranchGroupMatch.Add(new qmBranchGroupMatch { BranchGroupID = groupId, BranchID = branchId });
                    db.qmDigitalSignage.Add(new qmDigitalSignage { DigitalSignageName = "Delete signage", BranchID = branchId });
                    db.qmKiosk.Add(new qmKiosk { KioskName = "Delete kiosk", BranchID = branchId });
                    db.qmLimitRule.Add(new qmLimitRule { BranchID = branchId, ServiceID = 1 });
                    db.qmSurveyBranchMatch.Add(new qmSurveyBranchMatch { SurveyID = surveyId, BranchID = branchId });
                    db.qmTerminal.Add(new qmTerminal { TerminalName = "Delete terminal", BranchID = branchId });
                    // TicketNumber 501 identifies this ticket in later queries, after its BranchID
                    // has changed.
                    db.qmTicket.Add(new qmTicket { BranchID = branchId, TicketNumber = 501, PrintTime = DateTime.Now });
                    db.qmUserBranch.Add(new qmUserBranch { UserID = 1, BranchID = branchId, CreationDate = DateTime.Now });
                    db.SaveChanges();
                }

                // PrepareDelete renders one row per dependent kind with its count and names, with
                // no names for tickets and user 1 shown as admin, plus the branch ID in
                // txtBranchID for the delete post.
                var page = Site.Get<BranchController>(c => c.PrepareDelete(branchId), "/Branch/PrepareDelete", "BranchID=" + branchId);
                Assert.Contains("<tr><td>Branch groups</td><td>1</td><td>Delete group</td></tr>", page.Body);
                Assert.Contains("<tr><td>Kiosks</td><td>1</td><td>Delete kiosk</td></tr>", page.Body);
                Assert.Contains("<tr><td>Surveys</td><td>1</td><td>Delete survey</td></tr>", page.Body);
                Assert.Contains("<tr><td>Tickets</td><td>1</td><td></td></tr>", page.Body);
                Assert.Contains("<tr><td>Users</td><td>1</td><td>admin</td></tr>", page.Body);
                Assert.Contains("name=\"txtBranchID\" value=\"" + branchId + "\"", page.Body);

                // txtNumber differs from txtSecuru here, so the delete must be refused and the
                // branch must still exist; the next form repeats 4321 in both fields.
                var wrong = Site.Form("txtBranchID", branchId.ToString(), "txtSecuru", "4321", "txtNumber", "1234");
                Site.Post<BranchController>(c => c.DeleteBranch(new FormCollection(wrong)), "/Branch/DeleteBranch", wrong);
                using (var db = new EvneNoEntities())
                    Assert.NotNull(db.qmBranch.Find(branchId));

                var right = Site.Form("txtBranchID", branchId.ToString(), "txtSecuru", "4321", "txtNumber", "4321");
                page = Site.Post<BranchController>(c => c.DeleteBranch(new FormCollection(right)), "/Branch/DeleteBranch", right);
                Assert.Equal("/Branch/", page.Redirect);
                using (var db = new EvneNoEntities())
                {
                    Assert.Null(db.qmBranch.Find(branchId));
                    Assert.False(db.qmBranchGroupMatch.Any(x => x.BranchID == branchId));
                    Assert.False(db.qmKiosk.Any(x => x.BranchID == branchId));
                    Assert.False(db.qmLimitRule.Any(x => x.BranchID == branchId));
                    Assert.False(db.qmSurveyBranchMatch.Any(x => x.BranchID == branchId));
                    Assert.False(db.qmTerminal.Any(x => x.BranchID == branchId));
                    Assert.False(db.qmUserBranch.Any(x => x.BranchID == branchId));
                    // Tickets and signage are not deleted but moved to the central branch, and the
                    // group and survey rows survive with only their links to the branch gone.
                    Assert.Equal(centralId, db.qmTicket.Single(x => x.TicketNumber == 501).BranchID);
                    Assert.Equal(centralId, db.qmDigitalSignage.Single(x => x.DigitalSignageName == "Delete signage").BranchID);
                    Assert.NotNull(db.qmBranchGroup.Find(groupId));
                    Assert.NotNull(db.qmSurvey.Find(surveyId));
                    Assert.Contains(db.qmLog.ToList(), log => log.TableName == "qmBranch" && log.Action == "DELETE");
                }

                // Deleting the central branch hands its tickets, signage and the central role to its other sub-branch.
                page = Site.Get<BranchController>(c => c.PrepareDelete(centralId), "/Branch/PrepareDelete", "BranchID=" + centralId);
                // With the first leaf deleted, the second leaf is the only branch under the
                // central one, and PrepareDelete lists it under "Branches under it".
                Assert.Contains("<tr><td>Branches under it</td><td>1</td><td>Delete second leaf</td></tr>", page.Body);
                right = Site.Form("txtBranchID", centralId.ToString(), "txtSecuru", "4321", "txtNumber", "4321");
                Site.Post<BranchController>(c => c.DeleteBranch(new FormCollection(right)), "/Branch/DeleteBranch", right);
                using (var db = new EvneNoEntities())
                {
                    Assert.Null(db.qmBranch.Find(centralId));
                    // The second leaf now names itself as central branch, and the ticket and
                    // signage moved to the central branch earlier have passed on to it.
                    Assert.Equal(secondId, db.qmBranch.Find(secondId).CentralBranchID);
                    Assert.Equal(secondId, db.qmTicket.Single(x => x.TicketNumber == 501).BranchID);
                    Assert.Equal(secondId, db.qmDigitalSignage.Single(x => x.DigitalSignageName == "Delete signage").BranchID);
                }
            });
        }
    }
}
