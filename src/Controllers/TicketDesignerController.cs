/*
 * Lets logged-in users list, create, edit and delete ticket screen designs, which are
 * qmScreenDesign rows with DesignType 3, and manage the image and video files those designs use.
 * Each action opens its own short-lived EvneNoEntities context. Create and edit first save the
 * design, then add a qmLog row carrying the session's user id and save a second time. The list
 * page pairs the designs with segments, filling each segment's SegmentPrefix with its service name
 * for display. The image and video browsers list the files in the ~/Upload folders and store
 * posted files there after an extension or MIME check.
 */
using Dorrabex.EvneNo.Web.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public class TicketDesignerController : Controller
    {
        [IsLogged]
        public ActionResult Index()
        {
            List<qmScreenDesign> designs;
            List<qmSegment> segments;
            using (EvneNoEntities dc = new EvneNoEntities())
            {
                // Only DesignType 3 rows are listed, which is the value the create action stores,
                // so designs made here show up here.
                designs = dc.qmScreenDesign.Where(x => x.DesignType == 3).ToList();
                segments = dc.qmSegment.ToList();
            }

            // This loop runs after the context above is disposed, and GetServiceName opens a new
            // context for each segment, so ten segments mean ten extra lookups. SegmentPrefix is
            // changed only on the in-memory entity for the view and is never saved. When no
            // service matches, it becomes null.
            foreach (qmSegment segment in segments)
            {
                // A null ServiceID converts to 0, and Find looks up 0 like any other key.
                qmService service = GetServiceName(Convert.ToInt32(segment.ServiceID));
                segment.SegmentPrefix = service?.ServiceName;
            }

            ViewBag.segments = segments;
            ViewBag.designs = designs;

            return View();
        }

        [IsLogged]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteDesign(int DesignID)
        {
            using (EvneNoEntities dc = new EvneNoEntities())
            {
                qmScreenDesign design = dc.qmScreenDesign.Find(DesignID);

                dc.qmScreenDesign.Remove(design);
                dc.SaveChanges();
            }
            return RedirectToAction("/");
        }

        /// <summary>
        /// Returns null when no service has the id.
        /// </summary>
        private qmService GetServiceName(int ServiceID)
        {
            qmService service;
            using (EvneNoEntities dc = new EvneNoEntities())
            {
                service = dc.qmService.Find(ServiceID);
            }
            return service;
        }


        [IsLogged]
        public ActionResult MainDesigner()
        {
            using (EvneNoEntities dc = new EvneNoEntities())
            {
                var terminals = dc.qmTerminal.ToList();
                ViewBag.TerminalList = terminals;
            }


            return View();
        }

        [IsLogged]
        [HttpPost]
        [ValidateInput(false)]
        public ActionResult MainDesigner(FormCollection collection)
        {
            string txtPageName = collection.Get("txtPageName");
            string pageSource = collection.Get("txtSourceCode");
            using (EvneNoEntities dc = new EvneNoEntities())
            {
                dc.qmScreenDesign.Add(new qmScreenDesign()
                {
                    DesignName = txtPageName,
                    DesignSource = pageSource,
                    DesignType = 3,
                    CreationDate = DateTime.Now,
                    LastEditDate = DateTime.Now

                });

                // The design is committed before the log row is added, so the audit entry goes in
                // a second save. If that second save fails, the design is still stored. A missing
                // Session["MagicUser"] converts to UserID 0.
                dc.SaveChanges();
                dc.qmLog.Add(new qmLog()
                {
                    Action = "INSERT",
                    ActionDate = DateTime.Now,
                    TableName = "qmScreenDesign (Ticket)",
                    UserID = Convert.ToInt32(Session["MagicUser"])
                });
                dc.SaveChanges();

            }
            return RedirectToAction("/");
        }

        [IsLogged]
        public ActionResult EditDesign(int DesignID)
        {
            using (EvneNoEntities dc = new EvneNoEntities())
            {
                var design = dc.qmScreenDesign.Find(DesignID);
                ViewBag.Design = design;
                var terminals = dc.qmTerminal.ToList();
                ViewBag.TerminalList = terminals;
            }
            ViewBag.DesignID = DesignID;

            return View();
        }

        [IsLogged]
        [HttpPost]
        [ValidateInput(false)]
        public ActionResult EditDesign(int DesignID, FormCollection collection)
        {
            string txtPageName = collection.Get("txtPageName");
            string pageSource = collection.Get("txtSourceCode");

            using (EvneNoEntities dc = new EvneNoEntities())
            {
                var design = dc.qmScreenDesign.Find(DesignID);
                design.DesignName = txtPageName;
                design.DesignSource = pageSource;
                design.LastEditDate = DateTime.Now;
                // Marking the entry Modified makes the update write every mapped column, not only
                // the three changed here.
                dc.Entry(design).State = System.Data.Entity.EntityState.Modified;
                dc.SaveChanges();
                dc.qmLog.Add(new qmLog()
                {
                    Action = "UPDATE",
                    ActionDate = DateTime.Now,
                    TableName = "qmScreenDesign (Ticket)",
                    UserID = Convert.ToInt32(Session["MagicUser"])
                });
                dc.SaveChanges();

            }
            return RedirectToAction("/");
        }

        [IsLogged]
        public ActionResult ImageBrowser()
        {
            var dir = new DirectoryInfo(Server.MapPath("~/Upload/Image"));
            var filelist = dir.GetFiles().ToList();
            ViewBag.filelist = filelist;
            return View();
        }
        [IsLogged]
        [HttpPost]
        public ActionResult ImageBrowser(HttpPostedFileBase file)
        {
            if (file != null && file.ContentLength > 0)
            {
                // GetFileName drops any directory part the browser sent, so the file is written
                // straight into the Image folder. A file with the same name is replaced.
                string fileName = Path.GetFileName(file.FileName);
                // The extension check ignores case, so "Logo.PNG" passes. A file such as
                // "logo.webp" is silently skipped, and the redirect happens either way.
                if (new[] { ".jpg", ".jpeg", ".png", ".gif", ".bmp" }.Contains(Path.GetExtension(fileName).ToLowerInvariant()))
                {
                    string path = Path.Combine(Server.MapPath("~/Upload/Image"), fileName);

                    file.SaveAs(path);
                }
            }

            return RedirectToAction("ImageBrowser", "TicketDesigner");
        }

        [IsLogged]
        public ActionResult VideoBrowser()
        {
            var dir = new DirectoryInfo(Server.MapPath("~/Upload/Video"));
            var filelist = dir.GetFiles().ToList();
            ViewBag.filelist = filelist;
            return View();
        }

        [IsLogged]
        [HttpPost]
        public ActionResult VideoBrowser(HttpPostedFileBase file,string reff)
        {
            Console.Write(reff);

            if (file != null && file.ContentLength > 0)
            {
                string filename = Path.GetFileName(file.FileName);
                // The decision comes from the file name alone: "clip.mp4" maps to "video/mp4",
                // which starts with "video/", so it is saved.
                if (IsMediaFile(filename, "video/"))
                {
                    string path = Path.Combine(Server.MapPath("~/Upload/Video"), filename);

                    file.SaveAs(path);
                }
            }

            // reff is passed back as a route value so the browser page keeps it across the
            // post-redirect.
            return RedirectToAction("VideoBrowser", "TicketDesigner", new { reff });
        }

        /// <summary>
        /// Checks only the MIME type registered for the name's extension; the file's bytes are
        /// never inspected. A null or empty name returns false.
        /// </summary>
        private static bool IsMediaFile(string fileName, string mediaPrefix)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }
            string mimeType = MimeMapping.GetMimeMapping(fileName);
            return mimeType != null && mimeType.StartsWith(mediaPrefix, StringComparison.OrdinalIgnoreCase);
        }

    }
}
