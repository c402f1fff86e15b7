/*
 * Manages queue segments through list, create, edit and delete pages. Each action opens its own
 * EvneNoEntities context and passes query results to its view through ViewBag. Each write is
 * followed by a qmLog row with the action, table name and the user ID from Session["MagicUser"],
 * saved in a second SaveChanges. Deletion takes two requests: PrepareDelete shows the
 * appointments, ATRs and tickets tied to a segment, and DeleteSegment removes them and the segment
 * only when the number typed by the user equals the posted security number.
 */
using Dorrabex.EvneNo.Web.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Dorrabex.EvneNo.Web.Controllers
{
    [IsLogged]
    public class SegmentController : Controller
    {
        // GET: Segment
        public ActionResult Index()
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                List<qmSegment> Segments = new List<qmSegment>();
                List<qmService> services = new List<qmService>();
                Segments = db.qmSegment.ToList();
                // Builds services in step with Segments, so services[i] is the service of
                // Segments[i]; Find runs one lookup per segment, and a missing service adds a null
                // entry, which keeps later positions aligned.
                foreach (var Segment in Segments)
                {
                    services.Add(db.qmService.Find(Segment.ServiceID));
                }
                ViewBag.services = services;
                ViewBag.data = Segments;
            }
            return View();
        }
        [IsLogged]
        public ActionResult CreateSegment()
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                List<qmService> services = new List<qmService>();
                // The GET EditSegment loads the same two full lists, so the create and edit views
                // receive the same choices.
                services = db.qmService.ToList();
                ViewBag.services = services;
                List<qmAutoTransferRule> atrs = new List<qmAutoTransferRule>();
                atrs = db.qmAutoTransferRule.ToList();
                ViewBag.atrs = atrs;
            }
            return View();
        }
        [HttpPost, IsLogged]
        public ActionResult CreateSegment([Bind(Include = "SegmentName,TicketStartNumber,TicketFinishNumber,SegmentPriority,SegmentPrefix")] qmSegment segmentinfo, FormCollection collection)
        {
            // Bind limits model binding to the five listed fields, so ServiceID and ATRID are read
            // from the raw form instead; Convert.ToInt32 turns a missing ServiceID into 0 and
            // throws FormatException on non-numeric text.
            string ServiceID = collection.Get("ServiceID");
            string ATRID = collection.Get("ATRID");
            int result = 0;
            using (EvneNoEntities db = new EvneNoEntities())
            {
                qmSegment Segment = new qmSegment();
                Segment.ServiceID = Convert.ToInt32(ServiceID);
                Segment.SegmentName = segmentinfo.SegmentName;
                Segment.SegmentPrefix = segmentinfo.SegmentPrefix;
                Segment.SegmentPriority = segmentinfo.SegmentPriority;
                Segment.TicketFinishNumber = segmentinfo.TicketFinishNumber;
                Segment.TicketStartNumber = segmentinfo.TicketStartNumber;
                // A missing or empty ATRID leaves the segment with no auto-transfer rule (null)
                // rather than 0.
                if (!string.IsNullOrEmpty(ATRID))
                    Segment.ATRID = Convert.ToInt32(ATRID);
                else
                    Segment.ATRID = null;
                db.qmSegment.Add(Segment);
                // The segment is saved before the log row is added, so an exception here stops the
                // log row from being written.
                result = db.SaveChanges();
                // Convert.ToInt32 on a null session value yields 0, so a request without MagicUser
                // in the session is logged as user 0.
                db.qmLog.Add(new qmLog { Action = "INSERT", ActionDate = DateTime.Now, TableName = "qmSegment", UserID = Convert.ToInt32(Session["MagicUser"]) });
                db.SaveChanges();
            }
            return RedirectToAction("/");
        }
        [IsLogged]
        public ActionResult EditSegment(int SegmentID)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // Find returns null for an unknown SegmentID, and the view then receives null as
                // ViewBag.data.
                qmSegment Segment = db.qmSegment.Find(SegmentID);
                List<qmService> services = new List<qmService>();
                services = db.qmService.ToList();
                ViewBag.services = services;
                List<qmAutoTransferRule> atrs = new List<qmAutoTransferRule>();
                atrs = db.qmAutoTransferRule.ToList();
                ViewBag.atrs = atrs;
                // The service list is also exposed under the singular key "service", and atrs is
                // set twice with the same list.
                ViewBag.service = services;
                ViewBag.atrs = atrs;
                ViewBag.data = Segment;
            }
            return View();
        }
        [HttpPost, IsLogged]
        public ActionResult EditSegment(FormCollection collection)
        {
            // Segment fields are read from keys carrying the "data." prefix, while ServiceID and
            // ATRID are read unprefixed; a missing numeric field converts to 0.
            string SegmentID = collection.Get("data.SegmentID");
            string ServiceID = collection.Get("ServiceID");
            string SegmentName = collection.Get("data.SegmentName");
            string SegmentPrefix = collection.Get("data.SegmentPrefix");
            string TicketStartNumber = collection.Get("data.TicketStartNumber");
            string TicketFinishNumber = collection.Get("data.TicketFinishNumber");
            string SegmentPriority = collection.Get("data.SegmentPriority");
            string ATRID = collection.Get("ATRID");

            using (EvneNoEntities db = new EvneNoEntities())
            {
                // For an unknown SegmentID, Find returns null and the next assignment throws
                // NullReferenceException before anything is saved.
                qmSegment Segment = db.qmSegment.Find(Convert.ToInt32(SegmentID));
                Segment.ServiceID = Convert.ToInt32(ServiceID);
                Segment.SegmentName = SegmentName;
                Segment.SegmentPrefix = SegmentPrefix;
                Segment.TicketStartNumber = Convert.ToInt32(TicketStartNumber);
                Segment.TicketFinishNumber = Convert.ToInt32(TicketFinishNumber);
                Segment.SegmentPriority = Convert.ToInt32(SegmentPriority);
                if (!string.IsNullOrEmpty(ATRID))
                    Segment.ATRID = Convert.ToInt32(ATRID);
                else
                    Segment.ATRID = null;
                // The entity is already tracked from Find; marking it Modified makes the update
                // write every column, not only those whose values changed.
                db.Entry(Segment).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
                db.qmLog.Add(new qmLog { Action = "UPDATE", ActionDate = DateTime.Now, TableName = "qmSegment", UserID = Convert.ToInt32(Session["MagicUser"]) });
                db.SaveChanges();
            }
            return RedirectToAction("", "Segment");
        }
        [IsLogged]
        public ActionResult PrepareDelete(int SegmentID)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                List<qmAppointment> Appointments = db.qmAppointment.Where(x => x.SegmentID == SegmentID).ToList();
                // ATRs are matched where the segment is either the source or the transfer target,
                // the same sets DeleteSegment will remove.
                List<qmATR> ATRs = db.qmATR.Where(x => x.SegmentID == SegmentID || x.TransferSegmentID == SegmentID).ToList();
                List<qmTicket> Tickets = new List<qmTicket>();
                Tickets.AddRange(db.qmTicket.Where(x => x.SegmentID == SegmentID).ToList());
                qmSegment Segment = new qmSegment();
                Segment = db.qmSegment.Find(SegmentID);
                ViewBag.Appointments = Appointments;
                ViewBag.ATRs = ATRs;
                ViewBag.Tickets = Tickets;
                ViewBag.Segment = Segment;
            }
            return View();
        }
        [IsLogged]
        public ActionResult DeleteSegment(FormCollection form)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                int SegmentID = Convert.ToInt32(form["txtSegmentID"]);
                // txtSecuru carries the number the user must retype into txtNumber; an empty or
                // missing entry counts as 0.
                int securityNumber = Convert.ToInt32(form["txtSecuru"]);
                int enteredNumber = 0;
                if (form["txtNumber"] != "" && form["txtNumber"] != null)
                {
                    enteredNumber = Convert.ToInt32(form["txtNumber"]);
                }
                // On a mismatch nothing is removed and the request still redirects as if it had
                // succeeded.
                if (securityNumber == enteredNumber)
                {
                    List<qmAppointment> Appointments = db.qmAppointment.Where(x => x.SegmentID == SegmentID).ToList();
                    List<qmATR> ATRs = db.qmATR.Where(x => x.SegmentID == SegmentID || x.TransferSegmentID == SegmentID).ToList();
                    List<qmTicket> Tickets = new List<qmTicket>();
                    Tickets.AddRange(db.qmTicket.Where(x => x.SegmentID == SegmentID).ToList());
                    // Rows pointing at the segment or at one of its tickets are removed before the
                    // segment or ticket itself; every SaveChanges commits on its own, so a failure
                    // partway leaves earlier deletions in place.
                    foreach (var appointment in Appointments)
                    {
                        db.qmAppointment.Remove(appointment);
                        // Remove has already marked the entity Deleted, so setting the state again
                        // changes nothing.
                        db.Entry(appointment).State = System.Data.Entity.EntityState.Deleted;
                        db.SaveChanges();
                    }
                    foreach (var atr in ATRs)
                    {
                        db.qmATR.Remove(atr);
                        db.Entry(atr).State = System.Data.Entity.EntityState.Deleted;
                        db.SaveChanges();
                    }
                    #region Delete Tickets
                    foreach (qmTicket Ticket in Tickets)
                    {
                        // Each ticket costs three queries plus four saves; its display flashes,
                        // transfers and transfer services go before the ticket row.
                        var qmMainDisplayFlashes = db.qmMainDisplayFlash.Where(x => x.TicketID == Ticket.TicketID).ToList();
                        db.qmMainDisplayFlash.RemoveRange(qmMainDisplayFlashes);
                        db.SaveChanges();
                        var qmTransfers = db.qmTransfer.Where(x => x.TicketID == Ticket.TicketID).ToList();
                        db.qmTransfer.RemoveRange(qmTransfers);
                        db.SaveChanges();
                        var qmTransferServices = db.qmTransferService.Where(x => x.TicketID == Ticket.TicketID).ToList();
                        db.qmTransferService.RemoveRange(qmTransferServices);
                        db.SaveChanges();
                        db.qmTicket.Remove(Ticket);
                        db.Entry(Ticket).State = System.Data.Entity.EntityState.Deleted;
                        db.SaveChanges();
                    }
                    #endregion
                    qmSegment Segment = new qmSegment();
                    // Find reloads the segment; if it no longer exists, Remove receives null and
                    // throws ArgumentNullException after all child rows are already gone.
                    Segment = db.qmSegment.Find(SegmentID);
                    db.qmSegment.Remove(Segment);
                    db.Entry(Segment).State = System.Data.Entity.EntityState.Deleted;
                    db.SaveChanges();
                    // Like create and edit, the log row records only the action and table, not
                    // which segment was removed.
                    db.qmLog.Add(new qmLog { Action = "DELETE", ActionDate = DateTime.Now, TableName = "qmSegment", UserID = Convert.ToInt32(Session["MagicUser"]) });
                    db.SaveChanges();
                }
            }
            return RedirectToAction("/");
        }
    }
}
