/*
 * Drives the signage design controller through its designer, list, edit, delete and video-upload
 * actions, and checks each outcome in the rendered page or redirect and directly in the database.
 * Rows are seeded and read back through short-lived EvneNoEntities contexts opened before and
 * after each request, so every read comes from a context separate from the one that wrote the
 * data. Keys produced by one step, such as the new design's id, are passed to the later requests
 * of the same test, so the steps inside a test depend on running in the order written.
 */
using Dorrabex.EvneNo.Web.Controllers;
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.Tests.Harness;
using System;
using System.IO;
using System.Linq;
using System.Web.Mvc;
using Xunit;

namespace Dorrabex.EvneNo.Web.Tests
{
    public class DigitalSignageDesignerTests : WebTest
    {
        [Fact]
        public void SignageDesignIsCreatedListedAndEdited()
        {
            Run(() =>
            {
                using (var db = new EvneNoEntities())
                {
                    // A macro and a branch are saved first so that the designer page has one of
                    // each to list.
                    db.qmMacro.Add(new qmMacro { MacroName = "Signage macro" });
                    db.qmBranch.Add(new qmBranch { BranchName = "Signage town", CreationDate = DateTime.Now });
                    db.SaveChanges();
                }
                var body = Site.Get<DigitalSignageDesignerController>(c => c.MainDesigner(), "/DigitalSignageDesigner/MainDesigner").Body;
                // The names are matched with a leading equals sign, so the check passes only where
                // the designer writes each name right after an '=' and not merely anywhere in the
                // page.
                Assert.Contains("=Signage macro", body);
                Assert.Contains("=Signage town", body);

                // The form carries the design name as txtPageName and the markup as txtSourceCode,
                // the same two field names the edit post reuses further down.
                var form = Site.Form("txtPageName", "Queue board", "txtSourceCode", "<Screen><Calls /></Screen>");
                var page = Site.Post<DigitalSignageDesignerController>(c => c.MainDesigner(new FormCollection(form)), "/DigitalSignageDesigner/MainDesigner", form);
                // A successful create is expected to redirect to the design list rather than
                // re-render the designer.
                Assert.Equal("/DigitalSignageDesigner/", page.Redirect);
                int id;
                using (var db = new EvneNoEntities())
                {
                    // Single throws if the post stored no design or more than one with this name,
                    // so this lookup also guards against a duplicate insert.
                    var design = db.qmScreenDesign.Single(x => x.DesignName == "Queue board");
                    // The form sends no type, so the stored DesignType of 2 must come from the
                    // action itself.
                    Assert.Equal(2, design.DesignType);
                    id = design.ScreenDesignID;
                }
                // The list is expected to show the design's name cell, an edit link keyed by its
                // id, and delete as a POST form carrying an anti-forgery token field.
                body = Site.Get<DigitalSignageDesignerController>(c => c.Index(), "/DigitalSignageDesigner/Index").Body;
                Assert.Contains("<td>Queue board</td>", body);
                Assert.Contains("/DigitalSignageDesigner/EditDigitalSignageDesign?DesignID=" + id, body);
                Assert.Contains("<form method=\"post\" action=\"/DigitalSignageDesigner/DeleteDesign\"", body);
                Assert.Contains("__RequestVerificationToken", body);

                // The edit page is requested with the id in the DesignID query string and must
                // echo it back in a field named DesignID.
                body = Site.Get<DigitalSignageDesignerController>(c => c.EditDigitalSignageDesign(id), "/DigitalSignageDesigner/EditDigitalSignageDesign", "DesignID=" + id).Body;
                Assert.Contains("name=\"DesignID\" value=\"" + id + "\"", body);
                // The stored markup is expected HTML-encoded inside the textarea, so "<Screen>"
                // appears as "&lt;Screen&gt;".
                Assert.Contains("&lt;Screen&gt;&lt;Calls /&gt;&lt;/Screen&gt;</textarea>", body);

                // The posted form repeats DesignID alongside the id argument, and both the name
                // and the markup change, so each column is checked separately afterwards.
                form = Site.Form("DesignID", id.ToString(), "txtPageName", "Queue wall", "txtSourceCode", "<Screen><Video /></Screen>");
                page = Site.Post<DigitalSignageDesignerController>(c => c.EditDigitalSignageDesign(id, new FormCollection(form)), "/DigitalSignageDesigner/EditDigitalSignageDesign", form);
                Assert.Equal("/DigitalSignageDesigner/", page.Redirect);
                using (var db = new EvneNoEntities())
                {
                    var design = db.qmScreenDesign.Find(id);
                    Assert.Equal("Queue wall", design.DesignName);
                    Assert.Equal("<Screen><Video /></Screen>", design.DesignSource);
                    // Any is used so that other log rows do not matter; each edit action must
                    // leave one row tagged with this table label and its own action word.
                    Assert.True(db.qmLog.Any(l => l.Action == "INSERT" && l.TableName == "qmScreenDesign (DigitalSignage)"));
                    Assert.True(db.qmLog.Any(l => l.Action == "UPDATE" && l.TableName == "qmScreenDesign (DigitalSignage)"));
                }
            });
        }

        [Fact]
        public void DeleteSignageDesignRemovesItsSchedulesAndSignage()
        {
            Run(() =>
            {
                // The keys of the doomed design, the kept design, the schedule and the doomed
                // signage are collected here for the lookups after the delete.
                int id, other, schedule, ds;
                using (var db = new EvneNoEntities())
                {
                    var design = new qmScreenDesign { DesignName = "Doomed board", DesignType = 2, CreationDate = DateTime.Now, LastEditDate = DateTime.Now };
                    // A second design is saved so the test can show the delete removes only rows
                    // that point at the doomed design.
                    var keep = new qmScreenDesign { DesignName = "Kept board", DesignType = 2, CreationDate = DateTime.Now, LastEditDate = DateTime.Now };
                    db.qmScreenDesign.Add(design);
                    db.qmScreenDesign.Add(keep);
                    db.SaveChanges();
                    id = design.ScreenDesignID;
                    other = keep.ScreenDesignID;
                    // The schedule starts on the kept design and only ends on the doomed one, so
                    // the test expects a schedule to go when either end references the deleted
                    // design.
                    var s = new qmScheduleDS { ScheduleName = "Ends on doomed", StartDate = DateTime.Now, EndDate = DateTime.Now, StartScreenDesignID = other, EndScreenDesignID = id };
                    var signage = new qmDigitalSignage { DigitalSignageName = "Doomed signage", ScreenDesignID = id };
                    db.qmScheduleDS.Add(s);
                    db.qmDigitalSignage.Add(signage);
                    // This signage points at the kept design and must survive the delete.
                    db.qmDigitalSignage.Add(new qmDigitalSignage { DigitalSignageName = "Kept signage", ScreenDesignID = other });
                    db.SaveChanges();
                    schedule = s.ScheduleDS;
                    ds = signage.DigitalSignageID;
                }
                // Deletion is issued as a GET with DesignID in the query, and the expected
                // redirect goes to MainDesigner rather than to the list.
                var page = Site.Get<DigitalSignageDesignerController>(c => c.DeleteDesign(id), "/DigitalSignageDesigner/DeleteDesign", "DesignID=" + id);
                Assert.Equal("/DigitalSignageDesigner/MainDesigner", page.Redirect);
                using (var db = new EvneNoEntities())
                {
                    Assert.Null(db.qmScreenDesign.Find(id));
                    Assert.Null(db.qmScheduleDS.Find(schedule));
                    Assert.Null(db.qmDigitalSignage.Find(ds));
                    Assert.True(db.qmDigitalSignage.Any(x => x.DigitalSignageName == "Kept signage"));
                    Assert.True(db.qmLog.Any(l => l.Action == "DELETE" && l.TableName == "qmScreenDesign (DigitalSignage)"));
                }
            });
        }

        [Fact]
        public void VideoIsUploadedAndListed()
        {
            Run(() =>
            {
                // A GUID in the file name keeps each run from colliding with a file already in the
                // upload folder.
                string name = "signage-" + Guid.NewGuid().ToString("N") + ".mp4";
                // The expected location is Upload/Video under the application's base directory.
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Upload", "Video", name);
                try
                {
                    // The reff value passed to the upload is expected back in the redirect's query
                    // string.
                    var page = Site.Post<DigitalSignageDesignerController>(c => c.VideoBrowser(new PostedFile(name, "video bytes"), "loop"), "/DigitalSignageDesigner/VideoBrowser", Site.Form("reff", "loop"));
                    Assert.Equal("/DigitalSignageDesigner/VideoBrowser?reff=loop", page.Redirect);
                    Assert.True(File.Exists(path));
                    // A second upload with a .txt name is expected to be refused, so no such file
                    // appears next to the video.
                    Site.Post<DigitalSignageDesignerController>(c => c.VideoBrowser(new PostedFile(name + ".txt", "text"), "loop"), "/DigitalSignageDesigner/VideoBrowser", Site.Form());
                    Assert.False(File.Exists(path + ".txt"));
                    // The browser page must link the uploaded file under /Upload/Video/ and keep
                    // reff in a hidden field for the next post.
                    var body = Site.Get<DigitalSignageDesignerController>(c => c.VideoBrowser(), "/DigitalSignageDesigner/VideoBrowser", "reff=loop").Body;
                    Assert.Contains("href=\"/Upload/Video/" + name + "\"", body);
                    Assert.Contains("name=\"reff\" value=\"loop\"", body);
                }
                finally
                {
                    // File.Delete does not throw when the file is missing, so both calls are safe
                    // to make even when an assertion failed before the files were written.
                    File.Delete(path);
                    File.Delete(path + ".txt");
                }
            });
        }
    }
}
