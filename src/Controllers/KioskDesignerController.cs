/*
 * Manages kiosk screen designs stored in the database and the image and video files those designs
 * use. Designs can be listed, created, edited and deleted, and image folders and files can be
 * browsed, uploaded and removed. Each design action opens its own EvneNoEntities context and saves
 * the change. It then adds a qmLog row whose UserID comes from Session["MagicUser"] and saves
 * again. Every image path taken from a request goes through MapImagePath, which keeps it inside
 * ~/Upload/Image.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Dorrabex.EvneNo.Web.Models;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public class KioskDesignerController : Controller
    {
        /// <summary>
        /// Lists only designs with DesignType 1, the kiosk type this controller writes, along with
        /// every segment; both lists are filled with ToList before the context is disposed.
        /// </summary>
        [IsLogged]
        public ActionResult Index()
        {

            List<qmScreenDesign> designs;
            List<qmSegment> segments;
            using (EvneNoEntities db = new EvneNoEntities())
            {
                designs = db.qmScreenDesign.Where(x => x.DesignType == 1).ToList();
                segments = db.qmSegment.ToList();

            }
            qmService service;
            // SegmentPrefix is overwritten only in memory for display and never saved. A segment
            // whose service is not found gets null. Each segment costs one GetServiceName call,
            // and each call opens a new context.
            foreach (var segment in segments)
            {
                service = GetServiceName(Convert.ToInt32(segment.ServiceID));
                segment.SegmentPrefix = service?.ServiceName;

            }
            ViewBag.segments = segments;
            ViewBag.designs = designs;

            return View();
        }
        /// <summary>
        /// Removes every kiosk that points at the design, saving after each one, and only then
        /// removes the design itself.
        /// </summary>
        [IsLogged]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteDesign(int DesignID)
        {
            List<qmKiosk> kiosks;

            using (var db = new EvneNoEntities())
            {
                kiosks = db.qmKiosk.Where(x => x.ScreenDesignID == DesignID).ToList();
                foreach (var kiosk in kiosks)
                {
                    kiosk.ScreenDesignID = kiosks.FirstOrDefault().ScreenDesignID;
                    db.Entry(kiosk).State = System.Data.Entity.EntityState.Deleted;
                    db.SaveChanges();
                }
                var design = db.qmScreenDesign.Find(DesignID);
                db.qmScreenDesign.Remove(design);
                db.SaveChanges();

                //Log
                db.qmLog.Add(new qmLog { Action = "DELETE", ActionDate = DateTime.Now, TableName = "qmScreenDesign (Kiosk)", UserID = Convert.ToInt32(Session["MagicUser"]) });
                // The log row is saved in its own SaveChanges after the delete. Convert.ToInt32
                // turns a missing MagicUser session value into UserID 0.
                db.SaveChanges();

            }


            return RedirectToAction("/");
        }

        /// <summary>
        /// Returns the whole qmService entity, or null when Find has no row with that key.
        /// </summary>
        private qmService GetServiceName(int ServiceID)
        {
            qmService service;
            using (var db = new EvneNoEntities())
            {
                service = db.qmService.Find(ServiceID);
            }
            return service;
        }
        /// <summary>
        /// Feeds the designer view all terminals, services, auto-transfer rules, segments and
        /// designs of every type.
        /// </summary>
        [IsLogged]
        public ActionResult MainDesigner()
        {

            using (var db = new EvneNoEntities())
            {
                List<qmTerminal> TerminalList = db.qmTerminal.ToList();
                ViewBag.TerminalList = TerminalList;
                var services = db.qmService.ToList();
                ViewBag.services = services;
                var autoTransferRules = db.qmAutoTransferRule.ToList();
                ViewBag.AutoTransferRules = autoTransferRules;
                var segments = db.qmSegment.ToList();

                ViewBag.segments = segments;


                var designs = db.qmScreenDesign.ToList();
                ViewBag.designs = designs;


            }




            return View();
        }
        /// <summary>
        /// Request validation is off because txtSourceCode carries raw design markup.
        /// </summary>
        [IsLogged]
        [HttpPost]
        [ValidateInput(false)]
        public ActionResult MainDesigner(FormCollection collection)
        {
            var txtPageName = collection.Get("txtPageName");
            var pageSource = collection.Get("txtSourceCode");

            using (var db = new EvneNoEntities())
            {
                // Checked before the insert, so it records whether the new row will be the first
                // kiosk design.
                var hadKioskDesign = db.qmScreenDesign.Any(design => design.DesignType == 1);

                // The Replace calls drop quotes that wrap Font contents, so <Font>"Arial"</Font>
                // is stored as <Font>Arial</Font>.
                db.qmScreenDesign.Add(new qmScreenDesign
                {
                    DesignName = txtPageName,
                    DesignSource = pageSource.Replace("<Font>\"", "<Font>").Replace("\"</Font>", "</Font>"),
                    DesignType = 1,
                    CreationDate = DateTime.Now,
                    LastEditDate = DateTime.Now
                });
                db.SaveChanges();

                // Only the first kiosk design gets its PauseScreen attribute pointed at itself.
                // The ID is unknown until the insert has been saved, which is why this runs after
                // the first SaveChanges.
                if (hadKioskDesign == false)
                {

                    // At this point the row just inserted is the only kiosk design, so
                    // SingleOrDefault returns it with its saved ID.
                    var kioskDesign = db.qmScreenDesign.SingleOrDefault(design => design.DesignType == 1);
                    // If the markup has no PauseScreen=" attribute, the source is left as it is
                    // but is still saved as modified.
                    var index = kioskDesign.DesignSource.IndexOf("PauseScreen=\"");
                    if (index >= 0)
                    {
                        // The 13 skips the 13 characters of PauseScreen=" so the search finds the
                        // closing quote. For PauseScreen="0" at index 0, that quote is at 14,
                        // giving length 15, the whole attribute. The attribute is then replaced
                        // with the design's own ID.
                        var pauseScreenAttribute = kioskDesign.DesignSource.Substring(index, kioskDesign.DesignSource.IndexOf('"', index + 13) - index + 1);
                        kioskDesign.DesignSource = kioskDesign.DesignSource.Replace(pauseScreenAttribute, $"PauseScreen=\"{kioskDesign.ScreenDesignID}\"");
                    }
                    db.qmScreenDesign.Attach(kioskDesign);
                    db.Entry(kioskDesign).State = System.Data.Entity.EntityState.Modified;
                    db.SaveChanges();
                }

                //Log
                db.qmLog.Add(new qmLog { Action = "INSERT", ActionDate = DateTime.Now, TableName = "qmScreenDesign (Kisok)", UserID = Convert.ToInt32(Session["MagicUser"]) });
                db.SaveChanges();
            }



            return RedirectToAction("/");
        }
        /// <summary>
        /// Loads one design plus the same lookup lists as MainDesigner. ViewBag.Design is null when
        /// no design has that ID.
        /// </summary>
        [IsLogged]

        public ActionResult EditDesign(int DesignID)
        {
            using (var db = new EvneNoEntities())
            {
                var design = db.qmScreenDesign.Find(DesignID);

                ViewBag.Design = design;

                List<qmTerminal> TerminalList = db.qmTerminal.ToList();
                ViewBag.TerminalList = TerminalList;
                var services = db.qmService.ToList();
                ViewBag.services = services;
                var autoTransferRules = db.qmAutoTransferRule.ToList();
                ViewBag.AutoTransferRules = autoTransferRules;
                var segments = db.qmSegment.ToList();

                ViewBag.segments = segments;


                var designs = db.qmScreenDesign.ToList();
                ViewBag.designs = designs;
            }
            ViewBag.DesignID = DesignID;
            return View();
        }
        /// <summary>
        /// Overwrites the name and source and bumps LastEditDate, keeping CreationDate. It uses the
        /// same Font unquoting as the insert, but does not rewrite PauseScreen.
        /// </summary>
        [IsLogged]
        [HttpPost]
        [ValidateInput(false)]
        public ActionResult EditDesign(int DesignID, FormCollection collection)
        {
            var txtPageName = collection.Get("txtPageName");
            var pageSource = collection.Get("txtSourceCode");

            using (var db = new EvneNoEntities())
            {
                var design = db.qmScreenDesign.Find(DesignID);
                design.DesignName = txtPageName;
                design.DesignSource = pageSource.Replace("<Font>\"", "<Font>").Replace("\"</Font>", "</Font>");
                design.LastEditDate = DateTime.Now;

                db.Entry(design).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();

                //Log
                db.qmLog.Add(new qmLog { Action = "UPDATE", ActionDate = DateTime.Now, TableName = "qmScreenDesign (Kiosk)", UserID = Convert.ToInt32(Session["MagicUser"]) });
                db.SaveChanges();

            }
            return RedirectToAction("/");
        }



        /// <summary>
        /// Applies any create or delete request, then lists the files, not subfolders, directly
        /// inside SubFolder. The POST overload calls this method with SubFolder null, which
        /// MapImagePath maps to the image root.
        /// </summary>
        [IsLogged]

        public ActionResult ImageBrowser(bool? CreateDirectory, string DirectoryName, string SubFolder,
            bool? DeleteFolder, bool? DeleteFile, string FileName)
        {
            // Folders and files change only through the form post below, which checks its anti-forgery token.
            if (Request.HttpMethod != "POST" && (CreateDirectory == true || DeleteFolder == true || DeleteFile == true))
            {
                throw new HttpException(405, "Method not allowed");
            }
            // Create runs before the delete steps, so one request could create and then remove the
            // same empty folder.
            if (CreateDirectory == true)
            {
                Directory.CreateDirectory(MapImagePath(DirectoryName));
            }
            if (DeleteFolder == true)
            {
                var folderPath = MapImagePath(DirectoryName);
                // Only an empty folder is removed; a folder holding files or subfolders is left in
                // place without an error.
                if (Directory.GetFiles(folderPath).Count() <= 0 && Directory.GetDirectories(folderPath).Count() <= 0)
                {
                    Directory.Delete(folderPath);
                }

            }

            if (DeleteFile == true)
            {
                var filePath = MapImagePath(FileName);
                // A missing file is ignored rather than raising an error.
                if (System.IO.File.Exists(filePath))
                {
                    System.IO.File.Delete(filePath);
                }
            }

            var dir = new DirectoryInfo(MapImagePath(SubFolder));

            var fileList = dir.GetFiles().ToList();

            ViewBag.filelist = fileList;

            return View();
        }
        /// <summary>
        /// Deletes an empty folder only after AntiForgery.Validate passes, which throws when the
        /// token is missing or does not match. Otherwise it just returns the view.
        /// </summary>
        [IsLogged]

        public ActionResult DirectoryBrowser(string DirectoryName, bool? DeleteFolder)
        {
            if (DeleteFolder == true)
            {
                System.Web.Helpers.AntiForgery.Validate();
                var folderPath = MapImagePath(DirectoryName);
                if (Directory.GetFiles(folderPath).Count() <= 0 && Directory.GetDirectories(folderPath).Count() <= 0)
                {
                    Directory.Delete(folderPath);
                }

            }

            return View();
        }

        /// <summary>
        /// Resolves a request path under ~/Upload/Image and answers 400 for anything that lands
        /// outside it. For example, "a/b" maps to the folder below the root, while "../x" resolves
        /// above the root and is rejected. Trailing separators are trimmed so the root compares
        /// equal with or without one.
        /// </summary>
        private string MapImagePath(string relativePath)
        {
            var baseDir = Path.GetFullPath(Server.MapPath("~/Upload/Image"))
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var fullPath = Path.GetFullPath(Server.MapPath("~/Upload/Image/" + relativePath))
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // Appending the separator stops a sibling folder whose name merely starts with the
            // root's name from passing the prefix test; case is ignored in the comparison.
            if (!fullPath.Equals(baseDir, StringComparison.OrdinalIgnoreCase) &&
                !fullPath.StartsWith(baseDir + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                throw new HttpException(400, "Invalid path");
            }
            return fullPath;
        }
        /// <summary>
        /// A non-empty file is saved into the form's dir under its bare file name, since
        /// Path.GetFileName drops any client folders. Without a file, the form's flags are passed
        /// to the GET handler. Either way it redirects back to the listing, keeping reff and
        /// SubFolder.
        /// </summary>
        [IsLogged]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ImageBrowser(HttpPostedFileBase file, FormCollection form, string reff)
        {
            if (file != null && file.ContentLength > 0)
            {
                var directoryName = form.Get("dir");
                var fileName = Path.GetFileName(file.FileName);
                var path = Path.Combine(MapImagePath(directoryName), fileName);
                // Files with any other extension are silently dropped, and the request still
                // redirects as if it had succeeded.
                if (new[] { ".jpg", ".jpeg", ".png", ".gif", ".bmp" }.Contains(Path.GetExtension(fileName).ToLowerInvariant()))
                {
                    file.SaveAs(path);
                }
            }
            else
            {
                ImageBrowser(form.Get("CreateDirectory") == "true", form.Get("DirectoryName"), null, form.Get("DeleteFolder") == "true", form.Get("DeleteFile") == "true", form.Get("FileName"));
            }
            return RedirectToAction("ImageBrowser", new { reff = reff, SubFolder = form.Get("SubFolder") });


        }

        /// <summary>
        /// Lists files directly in the fixed ~/Upload/Video folder; there are no subfolders here.
        /// </summary>
        [IsLogged]

        public ActionResult VideoBrowser()
        {
            var dir = new DirectoryInfo(Server.MapPath("~/Upload/Video"));

            var fileList = dir.GetFiles().ToList();
            ViewBag.filelist = fileList;

            return View();
        }

        /// <summary>
        /// Saves into the fixed video folder only when the lowercased extension is in the list,
        /// then redirects back with reff.
        /// </summary>
        [IsLogged]

        [HttpPost]
        public ActionResult VideoBrowser(HttpPostedFileBase file, string reff)
        {
            Console.Write(reff);
            if (file != null && file.ContentLength > 0)
            {

                var fileName = Path.GetFileName(file.FileName);
                var path = Path.Combine(Server.MapPath("~/Upload/Video"), fileName);
                if (new[] { ".mp4", ".webm", ".ogg", ".ogv", ".mov", ".avi", ".wmv" }.Contains(Path.GetExtension(fileName).ToLowerInvariant()))
                {
                    file.SaveAs(path);
                }
            }
            return RedirectToAction("VideoBrowser", "KioskDesigner", new { reff = reff });


        }



    }
}
