/*
 * Manages screen designs with DesignType 4 through MVC actions that each open and dispose their
 * own EvneNoEntities context. Index lists these designs, MainDesigner loads lookup tables for the
 * designer view and inserts new designs on POST, and EditVotebookDesign loads one design with
 * lookup tables and overwrites its name and source on POST. DeleteDesign removes the votebooks
 * pointing at a design before removing the design itself. Every write is followed by a qmLog row,
 * saved in a separate SaveChanges call, carrying the user ID from Session["MagicUser"].
 */
using Dorrabex.EvneNo.Web.Models;
using FluentValidation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Contexts;
using System.Security.Cryptography;
using System.Web.Mvc;
using System.Web.Security;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public class VotebookDesignerController : Controller
    {
         [IsLogged]
        public ActionResult Index()
        {
            List<qmScreenDesign> designs;
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // ToList runs the query inside the using block, so the view can enumerate the list
                // after the context is disposed.
                designs = db.qmScreenDesign.Where(x => x.DesignType == 4).ToList();
                ViewBag.data = designs;
            }


            return View();
                
        }

         [IsLogged]
        public ActionResult EditVotebookDesign(int DesignID)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // Find returns null for an unknown key, and the view then receives null in
                // ViewBag.Design.
                qmScreenDesign screenDesign = db.qmScreenDesign.Find(DesignID);
                ViewBag.Design = screenDesign;
                // The whole tables are loaded into memory, with no filtering by the design.
                List<qmTerminal> terminals = db.qmTerminal.ToList();
                ViewBag.TerminalList = terminals;
                List<qmMacro> macros = db.qmMacro.ToList();
                ViewBag.MacroList = macros;
                List<qmBranch> branches = db.qmBranch.ToList();
                ViewBag.BranchList = branches;
            }
                ViewBag.DesignID = DesignID;
                

                return View();
        }


        [IsLogged]
        [HttpPost]
        [ValidateInput(false)]
        public ActionResult EditVotebookDesign(int DesignID, FormCollection collection)
        {


            String PageName = collection.Get("txtPageName");
            String SourceCode = collection.Get("txtSourceCode");
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // If no design has this DesignID, screenDesign is null and the property
                // assignments below throw.
                qmScreenDesign screenDesign = db.qmScreenDesign.Find(DesignID);
                screenDesign.DesignName = PageName;
                screenDesign.DesignSource = SourceCode;
                screenDesign.LastEditDate = DateTime.Now;
                // Marking the entity Modified makes Entity Framework update every mapped column,
                // not only the three changed here.
                db.Entry(screenDesign).State = System.Data.Entity.EntityState.Modified;
                // The design change is committed before the log entry is added, so a failure in
                // the second save leaves the update in place without a log row.
                db.SaveChanges();
                db.qmLog.Add(new qmLog()
                {
                    Action = "UPDATE",
                    ActionDate = DateTime.Now,
                    TableName = "qmScreenDesign (DigitalSignage)",
                    UserID = Convert.ToInt32(Session["MagicUser"])
                });
                db.SaveChanges();
            }



            return RedirectToAction("/");
        }

        [IsLogged]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteDesign(int DesignID)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // Referencing votebooks are deleted first, each with its own save, so none still
                // points at the design when it is removed.
                List<qmVotebook> votebooks = db.qmVotebook.Where(x => x.ScreenDesignID == DesignID).ToList();
                foreach (qmVotebook votebook in votebooks)
                {
                    votebook.ScreenDesignID = votebooks.FirstOrDefault().ScreenDesignID;
                    db.Entry(votebook).State = System.Data.Entity.EntityState.Deleted;
                    db.SaveChanges();
                }

                var screenDesign = db.qmScreenDesign.Find(DesignID);
                // Remove throws if Find returned null for an unknown DesignID.
                db.qmScreenDesign.Remove(screenDesign);
                db.SaveChanges();
                db.qmLog.Add(new qmLog()
                {
                    Action = "DELETE",
                    ActionDate = DateTime.Now,
                    TableName = "qmScreenDesign (Votebook)",
                    UserID = Convert.ToInt32(Session["MagicUser"])
                });
                db.SaveChanges();
            }

            return RedirectToAction("MainDesigner");
        }


         [IsLogged]
        public ActionResult MainDesigner()
        {

            using (EvneNoEntities db = new EvneNoEntities())
            {

                List<qmTerminal> terminals = db.qmTerminal.ToList();
                ViewBag.TerminalList = terminals;
                List<qmCustomer> customers = db.qmCustomer.ToList();
                ViewBag.CustomerList = customers;
                List<qmSegment> segments = db.qmSegment.ToList();
                ViewBag.SegmentList = segments;
                List<qmService> services = db.qmService.ToList();
                ViewBag.ServiceList = services;
                List<qmBranch> branches = db.qmBranch.ToList();
                ViewBag.BranchList = branches;


            }
            return View();
        }

        [IsLogged]
        [HttpPost]
        [ValidateInput(false)]
        public ActionResult MainDesigner(FormCollection collection)
        {


            String PageName = collection.Get("txtPageName");
            String SourceCode = collection.Get("txtSourceCode");

            using (EvneNoEntities db = new EvneNoEntities())
            {


                // DesignType 4 matches the filter in Index, so the new design shows up in that
                // list.
                db.qmScreenDesign.Add(new qmScreenDesign()
                {
                    DesignName = PageName,
                    DesignSource = SourceCode,
                    DesignType = 4,
                    CreationDate = DateTime.Now,
                    LastEditDate = DateTime.Now
                });
                // The insert is saved before the log row, keeping the two writes in separate
                // commits.
                db.SaveChanges();
                db.qmLog.Add(new qmLog()
                {
                    Action = "INSERT",
                    ActionDate = DateTime.Now,
                    TableName = "qmScreenDesign (Votebook)",
                    UserID = Convert.ToInt32(Session["MagicUser"])
                });
                db.SaveChanges();
            }



            return RedirectToAction("/");
        }
    }
}
