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
        [IsLogged]
        public ActionResult Index()
        {

            List<qmScreenDesign> designs = new List<qmScreenDesign>();
            List<qmSegment> segment = new List<qmSegment>();
            using (EvneNoEntities db = new EvneNoEntities())
            {
                designs = db.qmScreenDesign.Where(x => x.DesignType == 1).ToList();
                segment = db.qmSegment.ToList();

            }
            qmService segname;
            foreach (var s in segment)
            {
                segname = GetServiceName(Convert.ToInt32(s.ServiceID));
                s.SegmentPrefix = segname?.ServiceName;

            }
            ViewBag.service = segment;
            ViewBag.design = designs;

            return View();
        }
        [IsLogged]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteDesign(int DesignID)
        {
            var kiosk = new List<qmKiosk>();

            using (var db = new EvneNoEntities())
            {
                kiosk = db.qmKiosk.Where(x => x.ScreenDesignID == DesignID).ToList();
                foreach (var k in kiosk)
                {
                    k.ScreenDesignID = kiosk.FirstOrDefault().ScreenDesignID;
                    db.Entry(k).State = System.Data.Entity.EntityState.Deleted;
                    db.SaveChanges();
                }
                var DeleteDesign = db.qmScreenDesign.Find(DesignID);
                db.qmScreenDesign.Remove(DeleteDesign);
                db.SaveChanges();

                //Log
                db.qmLog.Add(new qmLog { Action = "DELETE", ActionDate = DateTime.Now, TableName = "qmScreenDesign (Kiosk)", UserID = Convert.ToInt32(Session[Constants.SessionKeys.MagicUser]) });
                db.SaveChanges();

            }


            return RedirectToAction("/");
        }

        private qmService GetServiceName(int ServiceID)
        {
            var services = new qmService();
            using (var db = new EvneNoEntities())
            {
                services = db.qmService.Find(ServiceID);
            }
            return services;
        }
        [IsLogged]
        public ActionResult MainDesigner()
        {

            using (var db = new EvneNoEntities())
            {
                List<qmTerminal> TerminalList = db.qmTerminal.ToList();
                ViewBag.TerminalList = TerminalList;
                var service = db.qmService.ToList();
                ViewBag.services = service;
                var Atrs = db.qmAutoTransferRule.ToList();
                ViewBag.Atrs = Atrs;
                var segment = db.qmSegment.ToList();

                ViewBag.segments = segment;


                var designs = db.qmScreenDesign.ToList();
                ViewBag.designs = designs;


            }




            return View();
        }
        [IsLogged]
        [HttpPost]
        [ValidateInput(false)]
        public ActionResult MainDesigner(FormCollection collection)
        {
            var txtPageName = collection.Get("txtPageName");
            var PageSource = collection.Get("txtSourceCode");

            using (var db = new EvneNoEntities())
            {
                var noDesign = db.qmScreenDesign.Any(design => design.DesignType == 1);

                db.qmScreenDesign.Add(new qmScreenDesign
                {
                    DesignName = txtPageName,
                    DesignSource = PageSource.Replace("<Font>\"", "<Font>").Replace("\"</Font>", "</Font>"),
                    DesignType = 1,
                    CreationDate = DateTime.Now,
                    LastEditDate = DateTime.Now
                });
                db.SaveChanges();

                if (noDesign == false)
                {

                    var Design = db.qmScreenDesign.SingleOrDefault(design => design.DesignType == 1);
                    var index = Design.DesignSource.IndexOf("PauseScreen=\"");
                    if (index >= 0)
                    {
                        var PageNew = Design.DesignSource.Substring(index, Design.DesignSource.IndexOf('"', index + 13) - index + 1);
                        Design.DesignSource = Design.DesignSource.Replace(PageNew, $"PauseScreen=\"{Design.ScreenDesignID}\"");
                    }
                    db.qmScreenDesign.Attach(Design);
                    db.Entry(Design).State = System.Data.Entity.EntityState.Modified;
                    db.SaveChanges();
                }

                //Log
                db.qmLog.Add(new qmLog { Action = "INSERT", ActionDate = DateTime.Now, TableName = "qmScreenDesign (Kisok)", UserID = Convert.ToInt32(Session[Constants.SessionKeys.MagicUser]) });
                db.SaveChanges();
            }



            return RedirectToAction("/");
        }
        [IsLogged]

        public ActionResult EditDesign(int DesignID)
        {
            using (var db = new EvneNoEntities())
            {
                var designFind = db.qmScreenDesign.Find(DesignID);

                ViewBag.Design = designFind;

                List<qmTerminal> TerminalList = db.qmTerminal.ToList();
                ViewBag.TerminalList = TerminalList;
                var service = db.qmService.ToList();
                ViewBag.services = service;
                var Atrs = db.qmAutoTransferRule.ToList();
                ViewBag.Atrs = Atrs;
                var segment = db.qmSegment.ToList();

                ViewBag.segments = segment;


                var designs = db.qmScreenDesign.ToList();
                ViewBag.designs = designs;
            }
            ViewBag.DesignID = DesignID;
            return View();
        }
        [IsLogged]
        [HttpPost]
        [ValidateInput(false)]
        public ActionResult EditDesign(int DesignID, FormCollection collection)
        {
            var txtPageName = collection.Get("txtPageName");
            var PageSource = collection.Get("txtSourceCode");

            using (var db = new EvneNoEntities())
            {
                var Design = db.qmScreenDesign.Find(DesignID);
                Design.DesignName = txtPageName;
                Design.DesignSource = PageSource.Replace("<Font>\"", "<Font>").Replace("\"</Font>", "</Font>");
                Design.LastEditDate = DateTime.Now;

                db.Entry(Design).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();

                //Log
                db.qmLog.Add(new qmLog { Action = "UPDATE", ActionDate = DateTime.Now, TableName = "qmScreenDesign (Kiosk)", UserID = Convert.ToInt32(Session[Constants.SessionKeys.MagicUser]) });
                db.SaveChanges();

            }
            return RedirectToAction("/");
        }



        [IsLogged]

        public ActionResult ImageBrowser(bool? CreateDirectory, string DirectoryName, string SubFolder,
            bool? DeleteFolder, bool? DeleteFile, string FileName)
        {
            // Folders and files change only through the form post below, which checks its anti-forgery token.
            if (Request.HttpMethod != "POST" && (CreateDirectory == true || DeleteFolder == true || DeleteFile == true))
            {
                throw new HttpException(405, "Method not allowed");
            }
            if (CreateDirectory == true)
            {
                Directory.CreateDirectory(MapImagePath(DirectoryName));
            }
            if (DeleteFolder == true)
            {
                var folderPath = MapImagePath(DirectoryName);
                if (Directory.GetFiles(folderPath).Count() <= 0 && Directory.GetDirectories(folderPath).Count() <= 0)
                {
                    Directory.Delete(folderPath);
                }

            }

            if (DeleteFile == true)
            {
                var filePath = MapImagePath(FileName);
                if (System.IO.File.Exists(filePath))
                {
                    System.IO.File.Delete(filePath);
                }
            }

            var dir = new System.IO.DirectoryInfo(MapImagePath(SubFolder));

            var fileList = dir.GetFiles().ToList();

            ViewBag.filelist = fileList;

            return View();
        }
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

        private string MapImagePath(string relativePath)
        {
            var baseDir = System.IO.Path.GetFullPath(Server.MapPath("~/Upload/Image"))
                .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
            var fullPath = System.IO.Path.GetFullPath(Server.MapPath("~/Upload/Image/" + relativePath))
                .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
            if (!fullPath.Equals(baseDir, StringComparison.OrdinalIgnoreCase) &&
                !fullPath.StartsWith(baseDir + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                throw new HttpException(400, "Invalid path");
            }
            return fullPath;
        }
        [IsLogged]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ImageBrowser(HttpPostedFileBase file, FormCollection form, string reff)
        {
            string reffernce = reff;
            if (file != null && file.ContentLength > 0)
            {
                var DirectoryName = form.Get("dir");
                var fileName = System.IO.Path.GetFileName(file.FileName);
                var Path = System.IO.Path.Combine(MapImagePath(DirectoryName), fileName);
                if (new[] { ".jpg", ".jpeg", ".png", ".gif", ".bmp" }.Contains(System.IO.Path.GetExtension(fileName).ToLowerInvariant()))
                {
                    file.SaveAs(Path);
                }
            }
            else
            {
                ImageBrowser(form.Get("CreateDirectory") == "true", form.Get("DirectoryName"), null, form.Get("DeleteFolder") == "true", form.Get("DeleteFile") == "true", form.Get("FileName"));
            }
            return RedirectToAction("ImageBrowser", new { reff = reffernce, SubFolder = form.Get("SubFolder") });


        }

        [IsLogged]

        public ActionResult VideoBrowser()
        {
            var dir = new System.IO.DirectoryInfo(Server.MapPath("~/Upload/Video"));

            var fileList = dir.GetFiles().ToList();
            ViewBag.filelist = fileList;

            return View();
        }

        [IsLogged]

        [HttpPost]
        public ActionResult VideoBrowser(HttpPostedFileBase file, string reff)
        {
            Console.Write(reff);
            if (file != null && file.ContentLength > 0)
            {

                var fileName = System.IO.Path.GetFileName(file.FileName);
                var Path = System.IO.Path.Combine(Server.MapPath("~/Upload/Video"), fileName);
                if (new[] { ".mp4", ".webm", ".ogg", ".ogv", ".mov", ".avi", ".wmv" }.Contains(System.IO.Path.GetExtension(fileName).ToLowerInvariant()))
                {
                    file.SaveAs(Path);
                }
            }
            return RedirectToAction("VideoBrowser", "KioskDesigner", new { reff = reff });


        }



    }
}
