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
    public class TicketDesignerTests : WebTest
    {
        [Fact]
        public void TicketDesignIsCreatedListedEditedAndDeleted()
        {
            Run(() =>
            {
                using (var db = new EvneNoEntities())
                {
                    // The designer page lists terminals as option values, hence the "=Ticket desk"
                    // match.
                    db.qmTerminal.Add(new qmTerminal { TerminalName = "Ticket desk" });
                    var service = new qmService { ServiceName = "Cards" };
                    db.qmService.Add(service);
                    db.SaveChanges();
                    db.qmSegment.Add(new qmSegment { SegmentName = "Card desk", SegmentPrefix = "C", ServiceID = service.ServiceID });
                    // This segment's ServiceID points at no service, so its service cell must come
                    // out empty rather than fail.
                    db.qmSegment.Add(new qmSegment { SegmentName = "Old desk", SegmentPrefix = "O", ServiceID = service.ServiceID + 1 });
                    db.SaveChanges();
                }
                Assert.Contains("=Ticket desk", Site.Get<TicketDesignerController>(c => c.MainDesigner(), "/TicketDesigner/MainDesigner").Body);

                var form = Site.Form("txtPageName", "Plain ticket", "txtSourceCode", "<Ticket><Number /></Ticket>");
                var page = Site.Post<TicketDesignerController>(c => c.MainDesigner(new FormCollection(form)), "/TicketDesigner/MainDesigner", form);
                Assert.Equal("/TicketDesigner/", page.Redirect);
                int id;
                using (var db = new EvneNoEntities())
                {
                    var design = db.qmScreenDesign.Single(x => x.DesignName == "Plain ticket");
                    // Designs saved here are stored as type 3, which is what makes them ticket
                    // designs.
                    Assert.Equal(3, design.DesignType);
                    Assert.Equal("<Ticket><Number /></Ticket>", design.DesignSource);
                    id = design.ScreenDesignID;
                }

                var body = Site.Get<TicketDesignerController>(c => c.Index(), "/TicketDesigner/Index").Body;
                Assert.Contains("<td>Plain ticket</td>", body);
                Assert.Contains("<td>Card desk</td><td>Cards</td>", body);
                Assert.Contains("<td>Old desk</td><td></td>", body);
                // Each row offers delete as a POST form carrying the antiforgery token.
                Assert.Contains("<form method=\"post\" action=\"/TicketDesigner/DeleteDesign\"", body);
                Assert.Contains("__RequestVerificationToken", body);

                // The edit page echoes the id and current name back into form fields.
                body = Site.Get<TicketDesignerController>(c => c.EditDesign(id), "/TicketDesigner/EditDesign", "DesignID=" + id).Body;
                Assert.Contains("name=\"DesignID\" value=\"" + id + "\"", body);
                Assert.Contains("name=\"txtPageName\" value=\"Plain ticket\"", body);

                form = Site.Form("DesignID", id.ToString(), "txtPageName", "Bold ticket", "txtSourceCode", "<Ticket><Number Bold=\"true\" /></Ticket>");
                page = Site.Post<TicketDesignerController>(c => c.EditDesign(id, new FormCollection(form)), "/TicketDesigner/EditDesign", form);
                Assert.Equal("/TicketDesigner/", page.Redirect);
                using (var db = new EvneNoEntities())
                {
                    var design = db.qmScreenDesign.Find(id);
                    Assert.Equal("Bold ticket", design.DesignName);
                    Assert.Equal("<Ticket><Number Bold=\"true\" /></Ticket>", design.DesignSource);
                }

                page = Site.Get<TicketDesignerController>(c => c.DeleteDesign(id), "/TicketDesigner/DeleteDesign", "DesignID=" + id);
                Assert.Equal("/TicketDesigner/", page.Redirect);
                using (var db = new EvneNoEntities())
                {
                    Assert.Null(db.qmScreenDesign.Find(id));
                    // Log entries for these designs use the table name with the (Ticket) tag.
                    Assert.True(db.qmLog.Any(l => l.Action == "INSERT" && l.TableName == "qmScreenDesign (Ticket)"));
                    Assert.True(db.qmLog.Any(l => l.Action == "UPDATE" && l.TableName == "qmScreenDesign (Ticket)"));
                }
            });
        }

        [Fact]
        public void ImageBrowserKeepsImagesOnlyAndListsThem()
        {
            Run(() =>
            {
                // A unique name keeps this test apart from other files in the shared upload
                // folder.
                string name = "ticket-" + Guid.NewGuid().ToString("N");
                string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Upload", "Image");
                try
                {
                    var page = Site.Post<TicketDesignerController>(c => c.ImageBrowser(new PostedFile(name + ".png", "png bytes")), "/TicketDesigner/ImageBrowser", Site.Form());
                    Assert.Equal("/TicketDesigner/ImageBrowser", page.Redirect);
                    // An .html upload is refused and nothing is written for it.
                    Site.Post<TicketDesignerController>(c => c.ImageBrowser(new PostedFile(name + ".html", "<script></script>")), "/TicketDesigner/ImageBrowser", Site.Form());
                    Assert.True(File.Exists(Path.Combine(folder, name + ".png")));
                    Assert.False(File.Exists(Path.Combine(folder, name + ".html")));
                    // .svg is refused too, so the check is not just "looks like an image".
                    Site.Post<TicketDesignerController>(c => c.ImageBrowser(new PostedFile(name + ".svg", "<svg />")), "/TicketDesigner/ImageBrowser", Site.Form());
                    Assert.False(File.Exists(Path.Combine(folder, name + ".svg")));
                    // Listed images link to their public /Upload/Image path.
                    Assert.Contains("href=\"/Upload/Image/" + name + ".png\"", Site.Get<TicketDesignerController>(c => c.ImageBrowser(), "/TicketDesigner/ImageBrowser").Body);
                }
                finally
                {
                    // All three names are removed, the refused ones too, so a wrongly accepted
                    // upload does not outlive the test.
                    File.Delete(Path.Combine(folder, name + ".png"));
                    File.Delete(Path.Combine(folder, name + ".html"));
                    File.Delete(Path.Combine(folder, name + ".svg"));
                }
            });
        }

        [Fact]
        public void VideoBrowserKeepsVideosOnlyAndListsThem()
        {
            Run(() =>
            {
                string name = "ticket-" + Guid.NewGuid().ToString("N");
                string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Upload", "Video");
                try
                {
                    // reff travels through the upload: it is put back into the redirect query.
                    var page = Site.Post<TicketDesignerController>(c => c.VideoBrowser(new PostedFile(name + ".mp4", "video bytes"), "clip"), "/TicketDesigner/VideoBrowser", Site.Form("reff", "clip"));
                    Assert.Equal("/TicketDesigner/VideoBrowser?reff=clip", page.Redirect);
                    // An image is refused in the video folder, as a video would be in the image
                    // folder.
                    Site.Post<TicketDesignerController>(c => c.VideoBrowser(new PostedFile(name + ".png", "png bytes"), "clip"), "/TicketDesigner/VideoBrowser", Site.Form("reff", "clip"));
                    Assert.True(File.Exists(Path.Combine(folder, name + ".mp4")));
                    Assert.False(File.Exists(Path.Combine(folder, name + ".png")));
                    var body = Site.Get<TicketDesignerController>(c => c.VideoBrowser(), "/TicketDesigner/VideoBrowser", "reff=clip").Body;
                    Assert.Contains("href=\"/Upload/Video/" + name + ".mp4\"", body);
                    // The listing page keeps reff in a hidden field for the next upload.
                    Assert.Contains("name=\"reff\" value=\"clip\"", body);
                }
                finally
                {
                    File.Delete(Path.Combine(folder, name + ".mp4"));
                    File.Delete(Path.Combine(folder, name + ".png"));
                }
            });
        }
    }
}
