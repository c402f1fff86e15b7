/*
 * Tests the kiosk designer actions against a fresh database and the program's Upload folders:
 * screen designs are created, listed, edited and deleted, and image and video files and folders
 * are made, listed and removed. Each call goes through Site, so actions get a real context and
 * their views render; posts pass the same form to the action and to the request body. File tests
 * use unique names and remove what they made in finally blocks.
 */
using Dorrabex.EvneNo.Web.Controllers;
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.Tests.Harness;
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Xunit;

namespace Dorrabex.EvneNo.Web.Tests
{
    public class KioskDesignerTests : WebTest
    {
        /// <summary>
        /// Sends a management command to ImageBrowser with no file, for example ("DeleteFile",
        /// "true", "FileName", "x/logo.png").
        /// </summary>
        private static Page Post(params string[] pairs)
        {
            var form = Site.Form(pairs);
            return Site.Post<KioskDesignerController>(c => c.ImageBrowser(null, new FormCollection(form), null), "/KioskDesigner/ImageBrowser", form);
        }

        [Fact]
        public void KioskDesignIsCreatedListedEditedAndDeletedWithItsKiosks()
        {
            Run(() =>
            {
                // The first kiosk design points its PauseScreen at itself; later ones are kept as sent.
                var form = Site.Form("txtPageName", "Welcome", "txtSourceCode", "<Page PauseScreen=\"10\"><Font>\"Big\"</Font></Page>");
                // A saved design redirects to the designer list.
                var page = Site.Post<KioskDesignerController>(c => c.MainDesigner(new FormCollection(form)), "/KioskDesigner/MainDesigner", form);
                Assert.Equal("/KioskDesigner/", page.Redirect);
                form = Site.Form("txtPageName", "Evening", "txtSourceCode", "<Page PauseScreen=\"0\" />");
                Site.Post<KioskDesignerController>(c => c.MainDesigner(new FormCollection(form)), "/KioskDesigner/MainDesigner", form);
                int id;
                using (var db = new EvneNoEntities())
                {
                    // Single fails if the name matches none or more than one row.
                    var first = db.qmScreenDesign.Single(x => x.DesignName == "Welcome");
                    Assert.Equal(1, first.DesignType);
                    // Quotes around the font text are removed, and the first design's PauseScreen
                    // becomes its own id: with id 5 it reads PauseScreen="5".
                    Assert.Equal("<Page PauseScreen=\"" + first.ScreenDesignID + "\"><Font>Big</Font></Page>", first.DesignSource);
                    // The second design keeps PauseScreen="0" unchanged.
                    Assert.Equal("<Page PauseScreen=\"0\" />", db.qmScreenDesign.Single(x => x.DesignName == "Evening").DesignSource);
                    id = first.ScreenDesignID;
                    // A kiosk using the design, so deletion can be checked to remove it.
                    db.qmKiosk.Add(new qmKiosk { KioskName = "Welcome kiosk", ScreenDesignID = id });
                    var service = new qmService { ServiceName = "Loans" };
                    db.qmService.Add(service);
                    db.SaveChanges();
                    db.qmSegment.Add(new qmSegment { SegmentName = "Loan desk", SegmentPrefix = "L", ServiceID = service.ServiceID });
                    // This segment points to a service id with no row, so its service cell on the
                    // list must be empty.
                    db.qmSegment.Add(new qmSegment { SegmentName = "Old desk", SegmentPrefix = "O", ServiceID = service.ServiceID + 1 });
                    db.SaveChanges();
                    // Two inserts, one per design, must be logged under this exact TableName.
                    Assert.Equal(2, db.qmLog.Count(l => l.Action == "INSERT" && l.TableName == "qmScreenDesign (Kisok)"));
                }

                var body = Site.Get<KioskDesignerController>(c => c.Index(), "/KioskDesigner/Index").Body;
                Assert.Contains("<td>Welcome</td>", body);
                Assert.Contains("<td>Loan desk</td><td>Loans</td>", body);
                Assert.Contains("<td>Old desk</td><td></td>", body);
                // Deletion is offered as a POST form with an antiforgery token, not a plain link.
                Assert.Contains("<form method=\"post\" action=\"/KioskDesigner/DeleteDesign\"", body);
                Assert.Contains("__RequestVerificationToken", body);
                Assert.Contains("/KioskDesigner/EditDesign?DesignID=" + id, body);
                // The designer page must list the saved service, Loans.
                Assert.Contains("=Loans", Site.Get<KioskDesignerController>(c => c.MainDesigner(), "/KioskDesigner/MainDesigner").Body);

                body = Site.Get<KioskDesignerController>(c => c.EditDesign(id), "/KioskDesigner/EditDesign", "DesignID=" + id).Body;
                Assert.Contains("name=\"DesignID\" value=\"" + id + "\"", body);
                Assert.Contains("name=\"txtPageName\" value=\"Welcome\"", body);
                // The stored source is HTML-encoded inside the textarea.
                Assert.Contains("&lt;Font&gt;Big&lt;/Font&gt;&lt;/Page&gt;</textarea>", body);

                form = Site.Form("DesignID", id.ToString(), "txtPageName", "Welcome 2", "txtSourceCode", "<Page><Font>\"Small\"</Font></Page>");
                page = Site.Post<KioskDesignerController>(c => c.EditDesign(id, new FormCollection(form)), "/KioskDesigner/EditDesign", form);
                Assert.Equal("/KioskDesigner/", page.Redirect);
                using (var db = new EvneNoEntities())
                {
                    var design = db.qmScreenDesign.Find(id);
                    Assert.Equal("Welcome 2", design.DesignName);
                    // Editing also strips the quotes, and with no PauseScreen attribute nothing is
                    // rewritten.
                    Assert.Equal("<Page><Font>Small</Font></Page>", design.DesignSource);
                }

                page = Site.Get<KioskDesignerController>(c => c.DeleteDesign(id), "/KioskDesigner/DeleteDesign", "DesignID=" + id);
                Assert.Equal("/KioskDesigner/", page.Redirect);
                using (var db = new EvneNoEntities())
                {
                    Assert.Null(db.qmScreenDesign.Find(id));
                    // Deleting a design also removes the kiosks that used it.
                    Assert.False(db.qmKiosk.Any(x => x.ScreenDesignID == id));
                    Assert.True(db.qmLog.Any(l => l.Action == "DELETE" && l.TableName == "qmScreenDesign (Kiosk)"));
                }
            });
        }

        [Fact]
        public void ImageFolderIsMadeFilledListedAndEmptied()
        {
            Run(() =>
            {
                // A unique folder name per run, so runs never collide and cleanup touches only
                // this folder.
                string folder = "test-" + Guid.NewGuid().ToString("N");
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Upload", "Image", folder);
                try
                {
                    // CreateDirectory makes the folder under Upload/Image of the application
                    // directory.
                    Post("CreateDirectory", "true", "DirectoryName", folder);
                    Assert.True(Directory.Exists(path));
                    Assert.Contains("SubFolder=" + folder, Site.Get<KioskDesignerController>(c => c.DirectoryBrowser(null, null), "/KioskDesigner/DirectoryBrowser").Body);

                    var form = Site.Form("dir", folder, "reff", "logo");
                    // An upload redirects back to the browser, keeping reff.
                    var page = Site.Post<KioskDesignerController>(c => c.ImageBrowser(new PostedFile("logo.png", "png bytes"), new FormCollection(form), "logo"), "/KioskDesigner/ImageBrowser", form);
                    Assert.Equal("/KioskDesigner/ImageBrowser?reff=logo", page.Redirect);
                    Assert.Equal("png bytes", File.ReadAllText(Path.Combine(path, "logo.png")));
                    // A .txt upload must leave no file behind.
                    Site.Post<KioskDesignerController>(c => c.ImageBrowser(new PostedFile("logo.txt", "text"), new FormCollection(form), "logo"), "/KioskDesigner/ImageBrowser", form);
                    Assert.False(File.Exists(Path.Combine(path, "logo.txt")));

                    var body = Site.Get<KioskDesignerController>(c => c.ImageBrowser(null, null, folder, null, null, null), "/KioskDesigner/ImageBrowser", "SubFolder=" + folder).Body;
                    Assert.Contains("href=\"/Upload/Image/" + folder + "/logo.png\"", body);
                    Assert.Contains("name=\"dir\" value=\"" + folder + "\"", body);
                    Assert.Contains("<form method=\"post\" action=\"/KioskDesigner/ImageBrowser\">", body);
                    Assert.Contains("__RequestVerificationToken", body);

                    // Nothing is deleted by a plain link; a folder that still holds a file is kept; once the file is gone it is removed.
                    Assert.ThrowsAny<Exception>(() => Site.Get<KioskDesignerController>(c => c.ImageBrowser(null, null, folder, null, true, folder + "/logo.png"), "/KioskDesigner/ImageBrowser"));
                    Assert.ThrowsAny<Exception>(() => Site.Get<KioskDesignerController>(c => c.DirectoryBrowser(folder, true), "/KioskDesigner/DirectoryBrowser"));
                    // The folder still holds logo.png, so DeleteFolder must leave it in place.
                    Post("DeleteFolder", "true", "DirectoryName", folder);
                    Assert.True(Directory.Exists(path));
                    Post("DeleteFile", "true", "FileName", folder + "/logo.png");
                    Assert.False(File.Exists(Path.Combine(path, "logo.png")));
                    // Now empty, the folder is removed.
                    Post("DeleteFolder", "true", "DirectoryName", folder);
                    Assert.False(Directory.Exists(path));
                }
                finally
                {
                    // Removes the folder with its contents if an assert failed midway.
                    if (Directory.Exists(path))
                        Directory.Delete(path, true);
                }
            });
        }

        [Fact]
        public void ImageBrowserRefusesAFolderOutsideTheImageFolder()
        {
            Run(() =>
            {
                // A name climbing out of the image folder must be refused with 400.
                var error = Assert.Throws<HttpException>(() => Post("CreateDirectory", "true", "DirectoryName", "../../Escaped"));
                Assert.Equal(400, error.GetHttpCode());
                // Nothing may be created two levels up.
                Assert.False(Directory.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Escaped")));
            });
        }

        [Fact]
        public void VideoIsUploadedAndListed()
        {
            Run(() =>
            {
                // A unique file name so parallel or repeated runs do not clash.
                string name = "kiosk-" + Guid.NewGuid().ToString("N") + ".mp4";
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Upload", "Video", name);
                try
                {
                    var form = Site.Form("reff", "intro");
                    // The upload is saved under Upload/Video and redirects back with reff.
                    var page = Site.Post<KioskDesignerController>(c => c.VideoBrowser(new PostedFile(name, "video bytes"), "intro"), "/KioskDesigner/VideoBrowser", form);
                    Assert.Equal("/KioskDesigner/VideoBrowser?reff=intro", page.Redirect);
                    Assert.True(File.Exists(path));
                    // A .txt upload must not be saved.
                    Site.Post<KioskDesignerController>(c => c.VideoBrowser(new PostedFile(name + ".txt", "text"), "intro"), "/KioskDesigner/VideoBrowser", form);
                    Assert.False(File.Exists(path + ".txt"));
                    var body = Site.Get<KioskDesignerController>(c => c.VideoBrowser(), "/KioskDesigner/VideoBrowser", "reff=intro").Body;
                    Assert.Contains("href=\"/Upload/Video/" + name + "\"", body);
                    Assert.Contains("name=\"reff\" value=\"intro\"", body);
                }
                finally
                {
                    // File.Delete does not throw for a missing file, so both deletes are harmless
                    // when a step failed.
                    File.Delete(path);
                    File.Delete(path + ".txt");
                }
            });
        }
    }
}
