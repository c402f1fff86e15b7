/*
 * Covers a votebook screen design from creation to deletion through VotebookDesignerController.
 * The designer page lists customers and macros, and a posted name and source create a
 * qmScreenDesign of DesignType 4. The index lists it with edit and delete entries, an edit post
 * replaces its name and source, and a delete also removes the votebooks that use it. Changes are
 * checked in the tables and in qmLog under the table name "qmScreenDesign (Votebook)", and
 * sessionless Site.Request calls must leave rows untouched.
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
    public class VotebookDesignerTests : WebTest
    {
        [Fact]
        public void VotebookDesignIsCreatedListedAndEdited()
        {
            Run(() =>
            {
                using (var db = new EvneNoEntities())
                {
                    db.qmCustomer.Add(new qmCustomer { Name = "Ada", Surname = "Voter" });
                    db.qmMacro.Add(new qmMacro { MacroName = "Vote macro" });
                    db.SaveChanges();
                }
                // Customers appear in the designer as "=Name Surname" entries; macros appear the
                // same way on the edit page.
                Assert.Contains("=Ada Voter", Site.Get<VotebookDesignerController>(c => c.MainDesigner(), "/VotebookDesigner/MainDesigner").Body);

                var form = Site.Form("txtPageName", "Smiley faces", "txtSourceCode", "<Vote><Face /></Vote>");
                var page = Site.Post<VotebookDesignerController>(c => c.MainDesigner(new FormCollection(form)), "/VotebookDesigner/MainDesigner", form);
                Assert.Equal("/VotebookDesigner/", page.Redirect);
                int id;
                using (var db = new EvneNoEntities())
                {
                    var design = db.qmScreenDesign.Single(x => x.DesignName == "Smiley faces");
                    // A design created through the form is stored as type 4, the same type the
                    // delete test seeds directly.
                    Assert.Equal(4, design.DesignType);
                    id = design.ScreenDesignID;
                }
                // A visitor with no session neither creates nor edits a design.
                var stranger = Site.Form("DesignID", id.ToString(), "txtPageName", "Stranger", "txtSourceCode", "<Vote />");
                Site.Request("/VotebookDesigner/MainDesigner", "", stranger);
                Site.Request("/VotebookDesigner/EditVotebookDesign", "", stranger);
                // Looking for the name "Stranger" covers both requests: neither a new row nor a
                // rename of the existing design may carry it.
                using (var db = new EvneNoEntities())
                    Assert.False(db.qmScreenDesign.Any(x => x.DesignName == "Stranger"));
                var body = Site.Get<VotebookDesignerController>(c => c.Index(), "/VotebookDesigner/Index").Body;
                Assert.Contains("<td>Smiley faces</td>", body);
                Assert.Contains("/VotebookDesigner/EditVotebookDesign?DesignID=" + id, body);
                // Delete is offered as a POST form with an antiforgery token field in the index
                // markup.
                Assert.Contains("<form method=\"post\" action=\"/VotebookDesigner/DeleteDesign\"", body);
                Assert.Contains("__RequestVerificationToken", body);

                body = Site.Get<VotebookDesignerController>(c => c.EditVotebookDesign(id), "/VotebookDesigner/EditVotebookDesign", "DesignID=" + id).Body;
                Assert.Contains("name=\"DesignID\" value=\"" + id + "\"", body);
                Assert.Contains("=Vote macro", body);

                form = Site.Form("DesignID", id.ToString(), "txtPageName", "Stars", "txtSourceCode", "<Vote><Star /></Vote>");
                // The design id is passed both as the action argument and as the DesignID form
                // field.
                page = Site.Post<VotebookDesignerController>(c => c.EditVotebookDesign(id, new FormCollection(form)), "/VotebookDesigner/EditVotebookDesign", form);
                Assert.Equal("/VotebookDesigner/", page.Redirect);
                using (var db = new EvneNoEntities())
                {
                    var design = db.qmScreenDesign.Find(id);
                    Assert.Equal("Stars", design.DesignName);
                    Assert.Equal("<Vote><Star /></Vote>", design.DesignSource);
                    // Only an INSERT log entry is looked for; the edit is checked through the
                    // saved fields.
                    Assert.True(db.qmLog.Any(l => l.Action == "INSERT" && l.TableName == "qmScreenDesign (Votebook)"));
                }
            });
        }

        [Fact]
        public void DeleteVotebookDesignRemovesItsVotebooks()
        {
            Run(() =>
            {
                int id;
                using (var db = new EvneNoEntities())
                {
                    var design = new qmScreenDesign { DesignName = "Doomed faces", DesignType = 4, CreationDate = DateTime.Now, LastEditDate = DateTime.Now };
                    db.qmScreenDesign.Add(design);
                    db.SaveChanges();
                    id = design.ScreenDesignID;
                    db.qmVotebook.Add(new qmVotebook { VotebookName = "Doomed tablet", ScreenDesignID = id });
                    db.SaveChanges();
                }
                // A visitor with no session deletes nothing.
                Site.Request("/VotebookDesigner/DeleteDesign", "DesignID=" + id);
                using (var db = new EvneNoEntities())
                    Assert.NotNull(db.qmScreenDesign.Find(id));
                // A delete with a session redirects to MainDesigner, while create and edit return
                // to the controller root.
                var page = Site.Get<VotebookDesignerController>(c => c.DeleteDesign(id), "/VotebookDesigner/DeleteDesign", "DesignID=" + id);
                Assert.Equal("/VotebookDesigner/MainDesigner", page.Redirect);
                using (var db = new EvneNoEntities())
                {
                    Assert.Null(db.qmScreenDesign.Find(id));
                    // The votebook that pointed at the design is removed together with it.
                    Assert.False(db.qmVotebook.Any(x => x.ScreenDesignID == id));
                    Assert.True(db.qmLog.Any(l => l.Action == "DELETE" && l.TableName == "qmScreenDesign (Votebook)"));
                }
            });
        }
    }
}
