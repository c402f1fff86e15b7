/*
 * Keeps macro records, each a name plus XML text, in the EvneNoEntities store. It lists them,
 * fills the create and edit forms with services, segments, terminals and active appointments,
 * saves posted form values, and deletes a macro only when no terminal points to it. Each write
 * first saves the change, then adds a qmLog row holding the action, the table name, the time and
 * the user id from Session["MagicUser"], saved in a second SaveChanges call. Each action opens and
 * disposes its own context, so query results are turned into lists before the using block ends.
 */
using Dorrabex.EvneNo.Web.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.UI.WebControls;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public class MacroController : BaseController
    {
        public ActionResult Index()
        {
            List<qmMacro> macro = new List<qmMacro>();
            using (EvneNoEntities ctx = new EvneNoEntities())
            {
                // ToList runs the query while the context is still open, so the view can read the
                // list from ViewBag after the context is disposed.
                macro = ctx.qmMacro.ToList();
            }
            ViewBag.macro = macro;
            return View();
        }

       
        public ActionResult CreateMacro()
        {
            List<qmService> service = new List<qmService>();
            List<qmSegment> segment = new List<qmSegment>();
            List<qmTerminal> terminal = new List<qmTerminal>();
            List<qmAppointment> appointments = new List<qmAppointment>();
            using (EvneNoEntities ctx = new EvneNoEntities())
            {
                service = ctx.qmService.ToList();
                segment = ctx.qmSegment.ToList();
                terminal = ctx.qmTerminal.ToList();
                // Only appointments whose IsActive is true are offered on the form; inactive ones
                // are left out of the choices.
                appointments = ctx.qmAppointment.Where(appointment => appointment.IsActive == true).ToList();
            }                                    
            ViewBag.service = service;
            ViewBag.segment = segment;
            ViewBag.terminal = terminal;
            ViewBag.appointment = appointments;
            return View();
        }

        //POST : Add new macro to database
        [HttpPost]
        [ValidateInput(false)]       
        public ActionResult CreateMacro(FormCollection form)
        {
            // Request validation is turned off for this action, so txtCode can carry markup such
            // as XML tags, which ASP.NET would otherwise reject as unsafe input.
            string macroName = form.Get("txtMacroName");
            string xmlField = form.Get("txtCode");
 
            using(EvneNoEntities ctx = new EvneNoEntities())
            {
                qmMacro macro = new qmMacro();
                macro.MacroName = macroName;
                macro.XMLField = xmlField;
                ctx.Entry(macro).State = EntityState.Added;

                ctx.qmMacro.Add(macro);
                // The macro is saved before its log row is added, so a failed insert throws before
                // any log entry exists; the log row goes out in a separate second save.
                ctx.SaveChanges();

                // Convert.ToInt32 turns a missing Session["MagicUser"] value into 0, so the log
                // row then records user 0.
                ctx.qmLog.Add(new qmLog()
                {
                    Action = "INSERT",
                    ActionDate = DateTime.Now,
                    TableName = "qmMacro",
                    UserID = Convert.ToInt32(Session["MagicUser"]),                  
                });
                ctx.SaveChanges();
            }
           
            return RedirectToAction("");
        }
        public ActionResult EditMacro(int MacroID)
        {
            List<qmService> service = new List<qmService>();
            List<qmSegment> segment = new List<qmSegment>();
            List<qmTerminal> terminal = new List<qmTerminal>();
            List<qmAppointment> appointments = new List<qmAppointment>();
            {
                using (EvneNoEntities ctx = new EvneNoEntities())
                {
                    // Find returns null when no macro has this id, and the view then receives a
                    // null ViewBag.macro.
                    qmMacro macro = ctx.qmMacro.Find(MacroID);
                    ViewBag.macro = macro;
                    service = ctx.qmService.ToList();
                    segment = ctx.qmSegment.ToList();
                    terminal = ctx.qmTerminal.ToList();
                    appointments = ctx.qmAppointment.Where(appointment => appointment.IsActive == true).ToList();
                }
                
            }
            ViewBag.service = service;
            ViewBag.segment = segment;
            ViewBag.terminal = terminal;
            ViewBag.appointment = appointments;
            return View();
        }

        // POST : Edit macro
        [HttpPost]
        [ValidateInput(false)]
        public ActionResult EditMacro(FormCollection form)
        {
            using (EvneNoEntities ctx = new EvneNoEntities())
            {
                // Convert.ToInt32 gives 0 for a missing macroId field.
                int macroId = Convert.ToInt32(form.Get("macroId"));
                string macroName = form.Get("txtMacroName");                
                string xmlField = form.Get("txtCode");
                // The update runs without loading the row first: a new object carrying only the
                // id, name and XML is attached and marked Modified, and EF then writes every
                // mapped column from this object.
                qmMacro macro = new qmMacro();
                macro.MacroID = macroId;
                macro.MacroName = macroName;
                macro.XMLField = xmlField;
                ctx.qmMacro.Attach(macro);
                ctx.Entry(macro).State = EntityState.Modified;
                ctx.SaveChanges();

                ctx.qmLog.Add(new qmLog()
                {
                    Action = "UPDATE",
                    ActionDate = DateTime.Now,
                    TableName = "qmMacro",
                    UserID = Convert.ToInt32(Session["MagicUser"]),
                });
                ctx.SaveChanges();
            }
            return RedirectToAction("Index");
        }


        // Delete macro
        [HttpPost]
        public JsonResult DeleteMacro(int id)
        {
            using(EvneNoEntities ctx = new EvneNoEntities())
            {
                // Any terminal whose MacroID matches blocks the delete, and the caller receives
                // "failed" instead.
                bool inUse = ctx.qmTerminal.Any(terminal=>terminal.MacroID == id);
                if(inUse==false)
                {
                    qmMacro macro = ctx.qmMacro.SingleOrDefault(x => x.MacroID == id);
                    ctx.qmMacro.Remove(macro);
                    ctx.Entry(macro).State = EntityState.Deleted;
                    ctx.SaveChanges();

                    ctx.qmLog.Add(new qmLog()
                    {
                        Action = "DELETE",
                        ActionDate = DateTime.Now,
                        TableName = "qmMacro",
                        UserID = Convert.ToInt32(Session["MagicUser"]),
                    });
                    ctx.SaveChanges();
                    // The calling script tells the outcomes apart by the plain JSON strings
                    // "deleted" and "failed".
                    return Json("deleted", JsonRequestBehavior.DenyGet);
                }
                else
                {
                    return Json("failed", JsonRequestBehavior.DenyGet);
                }
            }
        }
    }
}
