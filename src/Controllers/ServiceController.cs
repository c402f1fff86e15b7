/*
 * Lists, creates, edits and deletes qmService rows through an Entity Framework context and writes
 * a qmLog row for each insert, update and delete. Create and edit share the "Form" view, which
 * receives a ServiceViewModel holding the service and a filtered list of screen designs; that view
 * posts back to Save. Deletion takes two steps. PrepareDelete gathers every appointment, limit
 * rule, segment, ATR and ticket tied to the service for a confirmation page. DeleteService then
 * removes those rows, dependents first, if the posted confirmation number matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.Domain.Validators;
using Dorrabex.EvneNo.Web.Domain.Viewmodels;

namespace Dorrabex.EvneNo.Web.Controllers
{
    /// <summary>
    /// Each action opens its own EvneNoEntities context in a using block, so nothing loaded in one
    /// request stays tracked into the next.
    /// </summary>
    public class ServiceController : BaseController
    {
        //
        // GET: /Service/

        public ActionResult Index()
        {
            // Index puts every service, unfiltered and unpaged, into ViewBag.model rather than
            // passing a model to the view.
            using (var db = new EvneNoEntities())
            {
                List<qmService> Services = new List<qmService>();
                Services = db.qmService.ToList();
                ViewBag.model = Services;
            }
            return View();
        }

        public ActionResult CreateService()
        {
            using (var db = new EvneNoEntities())
            {
                ServiceViewModel viewModel = new ServiceViewModel();
                // Only designs whose DesignType equals 3 are offered, and EditService applies the
                // same filter.
                viewModel.Designs = db.qmScreenDesign.Where(design => design.DesignType == 3).ToList();
                return View("Form", viewModel);
            }
        }

        public ActionResult EditService(int id)
        {
            using (var db = new EvneNoEntities())
            {
                ServiceViewModel viewModel = new ServiceViewModel();
                // SingleOrDefault yields null when no row has this id, and that case redirects to
                // Index instead of showing an empty form.
                viewModel.Service = db.qmService.SingleOrDefault(service => service.ServiceID == id);
                if (viewModel.Service == null)
                {
                    return RedirectToAction("Index");
                }
                viewModel.Designs = db.qmScreenDesign.Where(design => design.DesignType == 3).ToList();
                // The name as loaded travels through the form so that Save can compare it with the
                // posted name.
                viewModel.OldServiceName = viewModel.Service.ServiceName;
                return View("Form", viewModel);
            }
        }
        /// <summary>
        /// NonAction keeps this public helper from being reachable as a routed action.
        /// </summary>
        [NonActionAttribute()]
        public SelectList ToSelectList(List<string> texts)
        {
            List<SelectListItem> items = new List<SelectListItem>();


                foreach (var text in texts)
                {
                    // Each item carries only text, so a selected option posts no value of its own.
                    items.Add(new SelectListItem { Text = text, Value = null });
                }
            return new SelectList(items, "Value", "Text");
        }

        public ActionResult Save(ServiceViewModel viewModel)
        {
            using (var db = new EvneNoEntities())
            {
                // Validate comes from BaseController and takes ModelState. On failure the posted
                // model is shown again in the form and nothing is written.
                bool bValidate = this.Validate(viewModel, new ServiceValidator(), ModelState);
                if (!bValidate)
                {
                    return View("Form", viewModel);
                }

                // A ServiceID of 0 means a new row and a positive id means an update. A negative
                // id matches neither branch and just redirects.
                if (viewModel.Service.ServiceID == 0)
                {
                    db.qmService.Add(viewModel.Service);
                    db.Entry(viewModel.Service).State = System.Data.Entity.EntityState.Added;
                    db.SaveChanges();
                    // The log row is added only after the insert has been saved. Convert.ToInt32
                    // turns a missing MagicUser session value into UserID 0.
                    db.qmLog.Add(new qmLog { Action = "INSERT", ActionDate = DateTime.Now, TableName = "qmService", UserID = Convert.ToInt32(Session["MagicUser"]) });
                    db.SaveChanges();
                }
                else if (viewModel.Service.ServiceID > 0)
                {
                    if (viewModel.OldServiceName != viewModel.Service.ServiceName)
                    {
                        qmService service = db.qmService.SingleOrDefault(service1 => service1.ServiceName == viewModel.Service.ServiceName);
                    }
                    // Attaching the posted entity and marking it Modified makes SaveChanges write
                    // all of its columns over the stored row, without reading that row first.
                    db.qmService.Attach(viewModel.Service);
                    db.Entry(viewModel.Service).State = System.Data.Entity.EntityState.Modified;
                    db.SaveChanges();
                    db.qmLog.Add(new qmLog { Action = "UPDATE", ActionDate = DateTime.Now, TableName = "qmService", UserID = Convert.ToInt32(Session["MagicUser"]) });
                    db.SaveChanges();
                }

                return RedirectToAction("Index");
            }
        }

        public ActionResult PrepareDelete(int ServiceID)
        {
            using (var db = new EvneNoEntities())
            {
                // Collects the same related rows that DeleteService removes, so the confirmation
                // page can show what will go.
                List<qmAppointment> Appointments = db.qmAppointment.Where(x => x.ServiceID == ServiceID).ToList();
                List<qmLimitRule> LimitRules = db.qmLimitRule.Where(x => x.ServiceID == ServiceID).ToList();
                List<qmSegment> Segments = db.qmSegment.Where(x => x.ServiceID == ServiceID).ToList();

                //Get ATRs and Tickets that their ServiceID is equal to id of Service will be deleted or Their SegmentID is equal to the id of segments will be deleted               
                List<qmATR> ATRs = new List<qmATR>();
                // An ATR matches when the service is its own or its transfer target. The
                // per-segment queries below can return the same ATR again.
                ATRs.AddRange(db.qmATR.Where(x => x.ServiceID == ServiceID || x.TransferServiceID == ServiceID).ToList());

                foreach (var item in Segments)
                {
                    ATRs.AddRange(db.qmATR.Where(x => x.SegmentID == item.SegmentID || x.TransferSegmentID == item.SegmentID).ToList());
                }

                List<qmTicket> Tickets = new List<qmTicket>();
                Tickets.AddRange(db.qmTicket.Where(x => x.ServiceID == ServiceID).ToList());
                foreach (var item in Segments)
                {
                    Tickets.AddRange(db.qmTicket.Where(x => x.SegmentID == item.SegmentID).ToList());
                }
                //End of Get

                ViewBag.Appointments = Appointments;
                ViewBag.LimitRules = LimitRules;
                ViewBag.Segments = Segments;
                // Within one tracking context Entity Framework hands back the same instance for a
                // row it already loaded, so Distinct drops repeats by reference. For example, an
                // ATR with ServiceID 5 and a SegmentID belonging to service 5 is fetched twice but
                // listed once.
                ViewBag.ATRs = ATRs.Distinct().ToList();
                ViewBag.Tickets = Tickets.Distinct().ToList();

                qmService Service = new qmService();
                // Find gives null for an unknown id, and the view then gets a null Service.
                Service = db.qmService.Find(ServiceID);
                ViewBag.Service = Service;

                return View();
            }
        }

        [HttpPost]
        public ActionResult DeleteService(FormCollection form)
        {
            using (var db = new EvneNoEntities())
            {
                // Convert.ToInt32 turns an absent field into 0, so a missing txtServiceID or
                // txtSecuru reads as 0.
                int ServiceID = Convert.ToInt32(form.Get("txtServiceID"));
                int SecuNumber = Convert.ToInt32(form.Get("txtSecuru"));
                int InputNumber = 0;

                // An empty or absent txtNumber leaves InputNumber at 0.
                if (form["txtNumber"] != "" && form["txtNumber"] != null)
                {
                    InputNumber = Convert.ToInt32(form.Get("txtNumber"));
                }
                
                // Rows are removed only when the typed number equals the posted txtSecuru value.
                // Otherwise nothing changes and the action just redirects.
                if (SecuNumber == InputNumber)
                {
                    //----  Service >> Appointment
                    //----  Service >> LimitRule
                    //----  Service >> ATR

                    //Get datas

                    List<qmAppointment> Appointments = db.qmAppointment.Where(x => x.ServiceID == ServiceID).ToList();//Related to ServiceID
                    List<qmLimitRule> LimitRules = db.qmLimitRule.Where(x => x.ServiceID == ServiceID).ToList();//Related to ServiceID
                    List<qmSegment> Segments = db.qmSegment.Where(x => x.ServiceID == ServiceID).ToList();//Related to ServiceID

                    //Get ATRs and Tickets that their ServiceID is equal to id of Service will be deleted or Their SegmentID is equal to the id of segments will be deleted               
                    List<qmATR> ATRs = new List<qmATR>();
                    ATRs.AddRange(db.qmATR.Where(x => x.ServiceID == ServiceID || x.TransferServiceID == ServiceID).ToList());//Related to ServiceID

                    foreach (var item in Segments)
                    {
                        ATRs.AddRange(db.qmATR.Where(x => x.SegmentID == item.SegmentID || x.TransferSegmentID == item.SegmentID).ToList());
                        //Related to Segments that related to ServiceID
                    }

                    List<qmTicket> Tickets = new List<qmTicket>();
                    Tickets.AddRange(db.qmTicket.Where(x => x.ServiceID == ServiceID).ToList());//Related to ServiceID

                    foreach (var item in Segments)
                    {
                        Tickets.AddRange(db.qmTicket.Where(x => x.SegmentID == item.SegmentID).ToList());//Related to Segments that related to ServiceID
                    }
                    //End of Get datas

                    foreach (var item in Appointments)  //Remove related appointments
                    {
                        // Every removal is saved at once, so a failure partway through leaves the
                        // earlier deletions committed.
                        db.qmAppointment.Remove(item);
                        db.Entry(item).State = System.Data.Entity.EntityState.Deleted;
                        db.SaveChanges();
                    }

                    foreach (var item in LimitRules)  //Remove related LimitRules
                    {
                        db.qmLimitRule.Remove(item);
                        db.Entry(item).State = System.Data.Entity.EntityState.Deleted;
                        db.SaveChanges();
                    }

                    // Distinct again stops an ATR reached through both the service and a segment
                    // from being removed twice.
                    foreach (var item in ATRs.Distinct())  //Remove related ATRs
                    {
                        db.qmATR.Remove(item);
                        db.Entry(item).State = System.Data.Entity.EntityState.Deleted;
                        db.SaveChanges();
                    }

                    // For each ticket, its flash, transfer and transfer-service rows are removed
                    // and saved before the ticket itself.
                    foreach (var item in Tickets.Distinct())
                    {

                        List<qmMainDisplayFlash> mainDisplayFlashes = db.qmMainDisplayFlash.Where(x => x.TicketID == item.TicketID).ToList();
                        db.qmMainDisplayFlash.RemoveRange(mainDisplayFlashes);
                        db.SaveChanges();

                        List<qmTransfer> Transfers = db.qmTransfer.Where(x => x.TicketID == item.TicketID).ToList();
                        db.qmTransfer.RemoveRange(Transfers);
                        db.SaveChanges();

                        List<qmTransferService> TransferServices = db.qmTransferService.Where(x => x.TicketID == item.TicketID).ToList();
                        db.qmTransferService.RemoveRange(TransferServices);
                        db.SaveChanges();

                        db.qmTicket.Remove(item);
                        db.Entry(item).State = System.Data.Entity.EntityState.Deleted;
                        db.SaveChanges();
                    }

                    // Segments go only after the ATRs and tickets that carry their SegmentID have
                    // been removed.
                    foreach (var item in Segments)  //Remove related Segments
                    {
                        db.qmSegment.Remove(item);
                        db.Entry(item).State = System.Data.Entity.EntityState.Deleted;
                        db.SaveChanges();
                    }

                    //Finally: Delete Service
                    qmService Service = new qmService();
                    // The service row is removed last, after every row gathered above that names
                    // its ServiceID.
                    Service = db.qmService.Find(ServiceID);
                    db.qmService.Remove(Service);
                    db.Entry(Service).State = System.Data.Entity.EntityState.Deleted;
                    db.SaveChanges();
                    // The delete is logged in the same way as insert and update, with the session
                    // user converted to an int.
                    db.qmLog.Add(new qmLog { Action = "DELETE", ActionDate = DateTime.Now, TableName = "qmService", UserID = Convert.ToInt32(Session["MagicUser"]) });
                    db.SaveChanges();
                }
            }
            // Both the confirmed and the mismatched paths end with this same redirect.
            return RedirectToAction("/");
        }

    }
}
