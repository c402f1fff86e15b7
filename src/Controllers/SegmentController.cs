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
            using (EvneNoEntities enti = new EvneNoEntities())
            {
                List<qmSegment> Segments = new List<qmSegment>();
                List<qmService> services = new List<qmService>();
                Segments = enti.qmSegment.ToList();
                foreach (var Segment in Segments)
                {
                    services.Add(enti.qmService.Find(Segment.ServiceID));
                }
                ViewBag.services = services;
                ViewBag.data = Segments;
            }
            return View();
        }
        [IsLogged]
        public ActionResult CreateSegment()
        {
            using (EvneNoEntities enti = new EvneNoEntities())
            {
                List<qmService> services = new List<qmService>();
                services = enti.qmService.ToList();
                ViewBag.services = services;
                List<qmAutoTransferRule> atrs = new List<qmAutoTransferRule>();
                atrs = enti.qmAutoTransferRule.ToList();
                ViewBag.atrs = atrs;
            }
            return View();
        }
        [HttpPost, IsLogged]
        public ActionResult CreateSegment([Bind(Include = "SegmentName,TicketStartNumber,TicketFinishNumber,SegmentPriority,SegmentPrefix")] qmSegment segmentinfo, FormCollection collection)
        {
            string ServiceID = collection.Get("ServiceID");
            string ATRID = collection.Get("ATRID");
            int result = 0;
            using (EvneNoEntities ent = new EvneNoEntities())
            {
                qmSegment Segment = new qmSegment();
                Segment.ServiceID = Convert.ToInt32(ServiceID);
                Segment.SegmentName = segmentinfo.SegmentName;
                Segment.SegmentPrefix = segmentinfo.SegmentPrefix;
                Segment.SegmentPriority = segmentinfo.SegmentPriority;
                Segment.TicketFinishNumber = segmentinfo.TicketFinishNumber;
                Segment.TicketStartNumber = segmentinfo.TicketStartNumber;
                if (!string.IsNullOrEmpty(ATRID))
                    Segment.ATRID = Convert.ToInt32(ATRID);
                else
                    Segment.ATRID = null;
                ent.qmSegment.Add(Segment);
                result = ent.SaveChanges();
                ent.qmLog.Add(new qmLog { Action = "INSERT", ActionDate = DateTime.Now, TableName = "qmSegment", UserID = Convert.ToInt32(Session["MagicUser"]) });
                ent.SaveChanges();
            }
            return RedirectToAction("/");
        }
        [IsLogged]
        public ActionResult EditSegment(int SegmentID)
        {
            using (EvneNoEntities ent = new EvneNoEntities())
            {
                qmSegment Segment = ent.qmSegment.Find(SegmentID);
                List<qmService> services = new List<qmService>();
                services = ent.qmService.ToList();
                ViewBag.services = services;
                List<qmAutoTransferRule> atrs = new List<qmAutoTransferRule>();
                atrs = ent.qmAutoTransferRule.ToList();
                ViewBag.atrs = atrs;
                ViewBag.service = services;
                ViewBag.atrs = atrs;
                ViewBag.data = Segment;
            }
            return View();
        }
        [HttpPost, IsLogged]
        public ActionResult EditSegment(FormCollection collection)
        {
            string SegmentID = collection.Get("data.SegmentID");
            string ServiceID = collection.Get("ServiceID");
            string SegmentName = collection.Get("data.SegmentName");
            string SegmentPrefix = collection.Get("data.SegmentPrefix");
            string TicketStartNumber = collection.Get("data.TicketStartNumber");
            string TicketFinishNumber = collection.Get("data.TicketFinishNumber");
            string SegmentPriority = collection.Get("data.SegmentPriority");
            string ATRID = collection.Get("ATRID");

            using (EvneNoEntities ent = new EvneNoEntities())
            {
                qmSegment Segment = ent.qmSegment.Find(Convert.ToInt32(SegmentID));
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
                ent.Entry(Segment).State = System.Data.Entity.EntityState.Modified;
                ent.SaveChanges();
                ent.qmLog.Add(new qmLog { Action = "UPDATE", ActionDate = DateTime.Now, TableName = "qmSegment", UserID = Convert.ToInt32(Session["MagicUser"]) });
                ent.SaveChanges();
            }
            return RedirectToAction("", "Segment");
        }
        [IsLogged]
        public ActionResult PrepareDelete(int SegmentID)
        {
            using (EvneNoEntities ent = new EvneNoEntities())
            {
                List<qmAppointment> Appointments = ent.qmAppointment.Where(x => x.SegmentID == SegmentID).ToList();
                List<qmATR> ATRs = ent.qmATR.Where(x => x.SegmentID == SegmentID || x.TransferSegmentID == SegmentID).ToList();
                List<qmTicket> Tickets = new List<qmTicket>();
                Tickets.AddRange(ent.qmTicket.Where(x => x.SegmentID == SegmentID).ToList());
                qmSegment Segment = new qmSegment();
                Segment = ent.qmSegment.Find(SegmentID);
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
            using (EvneNoEntities ent = new EvneNoEntities())
            {
                int SegmentID = Convert.ToInt32(form["txtSegmentID"]);
                int securityNumber = Convert.ToInt32(form["txtSecuru"]);
                int enteredNumber = 0;
                if (form["txtNumber"] != "" && form["txtNumber"] != null)
                {
                    enteredNumber = Convert.ToInt32(form["txtNumber"]);
                }
                if (securityNumber == enteredNumber)
                {
                    List<qmAppointment> Appointments = ent.qmAppointment.Where(x => x.SegmentID == SegmentID).ToList();
                    List<qmATR> ATRs = ent.qmATR.Where(x => x.SegmentID == SegmentID || x.TransferSegmentID == SegmentID).ToList();
                    List<qmTicket> Tickets = new List<qmTicket>();
                    Tickets.AddRange(ent.qmTicket.Where(x => x.SegmentID == SegmentID).ToList());
                    foreach (var appointment in Appointments)
                    {
                        ent.qmAppointment.Remove(appointment);
                        ent.Entry(appointment).State = System.Data.Entity.EntityState.Deleted;
                        ent.SaveChanges();
                    }
                    foreach (var atr in ATRs)
                    {
                        ent.qmATR.Remove(atr);
                        ent.Entry(atr).State = System.Data.Entity.EntityState.Deleted;
                        ent.SaveChanges();
                    }
                    #region Delete Tickets
                    foreach (qmTicket Ticket in Tickets)
                    {
                        var qmMainDisplayFlashes = ent.qmMainDisplayFlash.Where(x => x.TicketID == Ticket.TicketID).ToList();
                        ent.qmMainDisplayFlash.RemoveRange(qmMainDisplayFlashes);
                        ent.SaveChanges();
                        var qmTransfers = ent.qmTransfer.Where(x => x.TicketID == Ticket.TicketID).ToList();
                        ent.qmTransfer.RemoveRange(qmTransfers);
                        ent.SaveChanges();
                        var qmTransferServices = ent.qmTransferService.Where(x => x.TicketID == Ticket.TicketID).ToList();
                        ent.qmTransferService.RemoveRange(qmTransferServices);
                        ent.SaveChanges();
                        ent.qmTicket.Remove(Ticket);
                        ent.Entry(Ticket).State = System.Data.Entity.EntityState.Deleted;
                        ent.SaveChanges();
                    }
                    #endregion
                    qmSegment Segment = new qmSegment();
                    Segment = ent.qmSegment.Find(SegmentID);
                    ent.qmSegment.Remove(Segment);
                    ent.Entry(Segment).State = System.Data.Entity.EntityState.Deleted;
                    ent.SaveChanges();
                    ent.qmLog.Add(new qmLog { Action = "DELETE", ActionDate = DateTime.Now, TableName = "qmSegment", UserID = Convert.ToInt32(Session["MagicUser"]) });
                    ent.SaveChanges();
                }
            }
            return RedirectToAction("/");
        }
    }
}
