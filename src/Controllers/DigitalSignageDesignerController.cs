/*
 * Manages screen designs of type 2 (signage designs) stored in qmScreenDesign through Entity
 * Framework: it lists them, creates and edits their name and source markup, and deletes them
 * together with the schedule and signage rows that point at them. Each action opens its own
 * EvneNoEntities context and disposes it before returning. Every insert, update or delete is
 * followed by a second SaveChanges that writes a qmLog row with the user id read from the session.
 * A separate pair of actions lists the video upload folder and accepts new uploads, filtered by
 * file extension.
 */
using System;
using System.Linq;
using Dorrabex.EvneNo.Web.Models;
using System.Web.Mvc;
using System.Web;
using System.IO;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public class DigitalSignageDesignerController : BaseController
    {
        //All design list page
        public ActionResult Index()
        {
            using (var db = new EvneNoEntities())
            {
                // Only type 2 rows are listed, and the POST of MainDesigner stamps the same value
                // on new designs, so other design types stored in the same table never appear
                // here.
                var designs = db.qmScreenDesign.Where(x => x.DesignType == 2).ToList();
                ViewBag.data = designs;
            }
            return View();
        }
        //All design list page
        //Advenced edit design page
        public ActionResult EditDigitalSignageDesign(int DesignID)
        {
            using (var db = new EvneNoEntities())
            {
                // Find returns null for an unknown id, and the view then receives a null Design.
                var design = db.qmScreenDesign.Find(DesignID);
                ViewBag.Design = design;

                // The lists are materialized with ToList before the context is disposed, so the
                // view can read them after the connection is gone.
                ViewBag.TerminalList = db.qmTerminal.ToList();
                ViewBag.MacroList = db.qmMacro.ToList();
                ViewBag.BranchList = db.qmBranch.ToList();
            }
            ViewBag.DesignID = DesignID;

            return View();
        }
        [HttpPost]
        [ValidateInput(false)]
        public ActionResult EditDigitalSignageDesign(int DesignID, FormCollection collection)
        {
            // ValidateInput(false) lets the source field carry HTML markup, which request
            // validation would otherwise reject.
            string txtPageName = collection.Get("txtPageName");
            string txtSourceCode = collection.Get("txtSourceCode");

            using (var db = new EvneNoEntities())
            {
                var design = db.qmScreenDesign.Find(DesignID);
                design.DesignName = txtPageName;
                design.DesignSource = txtSourceCode;
                design.LastEditDate = DateTime.Now;
                // Marking the entity Modified makes SaveChanges write every mapped column, not
                // only the three set above.
                db.Entry(design).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();

                //Log Save
                qmLog log = new qmLog();
                log.Action = "UPDATE";
                log.ActionDate = DateTime.Now;
                log.TableName = "qmScreenDesign (DigitalSignage)";
                // Convert.ToInt32 turns a missing session value (null) into 0, so the log row then
                // carries user id 0.
                log.UserID = Convert.ToInt32(Session["MagicUser"]);
                db.qmLog.Add(log);
                // The log row goes in a separate SaveChanges, so the design change is already
                // committed even if this write fails.
                db.SaveChanges();
                //Log Save
            }
            return RedirectToAction("/");
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteDesign(int DesignID)
        {
            using (var db = new EvneNoEntities())
            {
                // Schedules that use the design as either start or end screen are collected along
                // with signage rows, so none of them still points at the design when its own
                // delete runs.
                var schedules = db.qmScheduleDS.Where(x => x.StartScreenDesignID == DesignID || x.EndScreenDesignID == DesignID).ToList();
                var signages = db.qmDigitalSignage.Where(x => x.ScreenDesignID == DesignID).ToList();
                foreach (var item in schedules)
                {
                    db.qmScheduleDS.Remove(item);
                    db.Entry(item).State = System.Data.Entity.EntityState.Deleted;
                    // Each removal is saved on its own, one database round trip per row.
                    db.SaveChanges();
                }
                foreach (var item in signages)
                {
                    item.ScreenDesignID = signages.FirstOrDefault().ScreenDesignID;
                    // Setting the state to Deleted removes the signage row itself on the next
                    // SaveChanges.
                    db.Entry(item).State = System.Data.Entity.EntityState.Deleted;
                    db.SaveChanges();
                }

                var design = db.qmScreenDesign.Find(DesignID);
                db.qmScreenDesign.Remove(design);
                db.SaveChanges();
                //Log Save
                qmLog log = new qmLog();
                log.Action = "DELETE";
                log.ActionDate = DateTime.Now;
                log.TableName = "qmScreenDesign (DigitalSignage)";
                log.UserID = Convert.ToInt32(Session["MagicUser"]);
                db.qmLog.Add(log);
                db.SaveChanges();
                //Log Save
            }
            return RedirectToAction("MainDesigner");
        }

        //Advenced design page

        //Designer Main page
        public ActionResult MainDesigner()
        {
            using (var db = new EvneNoEntities())
            {
                ViewBag.TerminalList = db.qmTerminal.ToList();
                ViewBag.MacroList = db.qmMacro.ToList();
                ViewBag.BranchList = db.qmBranch.ToList();
            }
            return View();
        }
        [HttpPost]
        [ValidateInput(false)]
        public ActionResult MainDesigner(FormCollection collection)
        {
            string txtPageName = collection.Get("txtPageName");
            string txtSourceCode = collection.Get("txtSourceCode");
            using (var db = new EvneNoEntities())
            {
                db.qmScreenDesign.Add(new qmScreenDesign
                {
                    DesignName = txtPageName,
                    DesignSource = txtSourceCode,
                    DesignType = 2, // Signage Designer
                    CreationDate = DateTime.Now,
                    LastEditDate = DateTime.Now
                });
                db.SaveChanges();
                qmLog log = new qmLog();
                log.Action = "INSERT";
                log.ActionDate = DateTime.Now;
                log.TableName = "qmScreenDesign (DigitalSignage)";
                log.UserID = Convert.ToInt32(Session["MagicUser"]);
                db.qmLog.Add(log);
                db.SaveChanges();
            }
            return RedirectToAction("/");
        }
        //Designer Main page

        //Video Browser
        public ActionResult VideoBrowser()
        {
            // Every file in the folder is listed regardless of extension, and GetFiles throws if
            // the folder does not exist.
            var dir = new DirectoryInfo(Server.MapPath("~/Upload/Video"));
            var list = dir.GetFiles().ToList();
            ViewBag.filelist = list;


            return View();
        }

        [HttpPost]
        public ActionResult VideoBrowser(HttpPostedFileBase file, string reff)
        {
            Console.Write(reff);
            if (file != null && file.ContentLength > 0)
            {
                // Path.GetFileName drops any directory part sent by the client, so the file is
                // written directly into the upload folder.
                string fileName = Path.GetFileName(file.FileName);
                string path = Path.Combine(Server.MapPath("~/Upload/Video"), fileName);
                // The extension check ignores case: for example, clip.MP4 yields .mp4 and is
                // saved. Files with other extensions are skipped without a message, and the
                // redirect still happens.
                if (new[] { ".mp4", ".webm", ".ogg", ".ogv", ".mov", ".avi", ".wmv" }.Contains(Path.GetExtension(fileName).ToLowerInvariant()))
                {
                    file.SaveAs(path);
                }
            }

            // reff is passed back as a route value, so the browser page keeps it across the
            // redirect after the post.
            return RedirectToAction("VideoBrowser", "DigitalSignageDesigner", new
            {
                reff = reff
            });
        }
        //Video Browser
    }
}
