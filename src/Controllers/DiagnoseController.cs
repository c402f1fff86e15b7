/*
 * Diagnostic MVC controller for a queue ticket system: it prints a ticket for a service, segment
 * and branch, calls the next ticket for a terminal, and closes out open work at a service reset
 * time. PrintNextTicket derives the next number from the last ticket of the same service, branch
 * and segment, restarting at reset times or at the end of the segment range, and stores the ticket
 * unless the service is outside its working window. CallNextTicket first ends the ticket the
 * terminal last handled, then walks the lines of the terminal's macro XML in order (appointment,
 * terminal transfer, service transfer, FIFO and Advance rules) until a line yields a ticket, and
 * stamps that ticket as called. The reset actions cancel unfinished tickets, mark pending
 * transfers and open history entries as done, and report a count per service. Every method opens
 * its own short-lived EvneNoEntities context, so an entity read in one context is reloaded by ID
 * or rebuilt before it is changed in another.
 */
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.XTO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Xml.Linq;

namespace Dorrabex.EvneNo.Web.Controllers
{
    /// <summary>
    /// Actions fill ViewBag and return a view; PrintNextTicket, CallNextTicket and GetTicket(int)
    /// are public and return entities directly.
    /// </summary>
    public class DiagnoseController : Controller
    {
        // GET: Diagnose
        public ActionResult Index()
        {
            // Lists are materialized with ToList inside the using block, so the view can read them
            // after the context is disposed.
            using (EvneNoEntities db=new EvneNoEntities())
            {
                ViewBag.Service = db.qmService.ToList();
                ViewBag.Segment = db.qmSegment.ToList();
                ViewBag.Terminal = db.qmTerminal.ToList();
                ViewBag.User = db.qmUser.ToList();
                ViewBag.Branches = db.qmBranch.ToList();
            }

            return View();
        }

        /// <summary>
        /// Looks up branch, service, segment, ATR and customer only for display; PrintNextTicket
        /// repeats its own lookups and does the saving.
        /// </summary>
        public ActionResult RequestGenerateTicket(int ServiceID, int SegmentID, int BranchID, int? ATRID, int? CustomerID)
        {
            qmBranch branch;
            qmATR atr;
            qmCustomer customer;
            qmService service;
            qmSegment segment;
            using (EvneNoEntities db = new EvneNoEntities())
            {
               
                    branch = db.qmBranch.Where(x => x.BranchID == BranchID).FirstOrDefault();

                    // atr starts as an empty qmATR so it is non-null when ATRID is absent; a given
                    // ID with no matching row leaves it null.
                    atr = new qmATR();
                    if (ATRID.HasValue)
                    {
                        atr = db.qmATR.Where(x => x.ATRID == ATRID).FirstOrDefault();
                    }

                    // Same pattern for the customer handed to the view: an empty entity without
                    // CustomerID, null for an unknown ID.
                    customer = new qmCustomer();
                    if (CustomerID.HasValue)
                    {
                       customer = db.qmCustomer.Where(x => x.CustomerID == CustomerID).FirstOrDefault();

                    }

                service = db.qmService.Where(x => x.ServiceID == ServiceID).FirstOrDefault();
                segment = db.qmSegment.Where(x => x.SegmentID == SegmentID).FirstOrDefault();



            }
        

            // Runs after the lookup context is disposed. When the service is paused or outside
            // working hours, the returned ticket has prefix PAUSE and number 0 and has not been
            // stored.
            var ticket = PrintNextTicket(ServiceID, SegmentID, BranchID, ATRID, CustomerID);

            
               


            ViewBag.Ticket = ticket;
            ViewBag.Service = service;
            ViewBag.Segment = segment;
            ViewBag.Branch = branch;
            ViewBag.Customer = customer;
            return View();
        }

        public ActionResult RequestCallTicket(int TerminalID, int UserID)
        {
            // Returns the called ticket, or an unsaved ticket numbered 9999 with prefix NO
            // CUSTOMER when no macro line finds one.
            var ticket=CallNextTicket(TerminalID, UserID);

            ViewBag.Ticket = ticket;
            // The view receives the raw IDs, not terminal or user entities.
            ViewBag.Terminal = TerminalID;
            ViewBag.User = UserID;
        
            return View();
        }

        public ActionResult ResetTickets(DateTime ResetTime)
        {
            string ret = "";

            using (EvneNoEntities db=new EvneNoEntities())
            {

                // Matches services whose first or second reset time equals the hour, minute and
                // second of ResetTime; the date part is ignored and 24-hour services are skipped.
                // E.g. a ResetTime of 18:30:00 matches a service reset at 18:30:00 but not one at
                // 18:30:05.
                var services = db.qmService.Where(x => ((x.ResetTime.Hours == ResetTime.Hour && x.ResetTime.Minutes == ResetTime.Minute && x.ResetTime.Seconds == ResetTime.Second)
                ||
                (x.Reset2Time.Hours == ResetTime.Hour && x.Reset2Time.Minutes == ResetTime.Minute && x.Reset2Time.Seconds == ResetTime.Second))
                && x.Is24Hours==false).ToList();

                foreach (var item in services)
                {
                    // A ticket counts as open when it lacks EndTime or CallingTime. Each one gets
                    // a CallingTime if missing, so every ticket closed here carries both stamps,
                    // then it is ended and noted as cancelled.
                    var tickets = db.qmTicket.Where(x => x.ServiceID == item.ServiceID && (x.EndTime == null || x.CallingTime == null)).ToList();
                    // count totals the tickets, transfers and history rows changed for this
                    // service and is reported in the message.
                    int count = 0;
                    foreach (var t in tickets)
                    {
                        if (t.CallingTime == null)
                        {
                            t.CallingTime = DateTime.Now;
                        }
                        t.EndTime = DateTime.Now;
                        t.TicketNote = "CANCELLED BY SYSTEM";
                        db.Entry(t).State = System.Data.Entity.EntityState.Modified;
                        // SaveChanges runs once per entity, so rows saved before a failure stay
                        // committed.
                        db.SaveChanges();
                        count++;
                    }

                    // timenow is the current time of day parsed from the short time string, which
                    // keeps hours and minutes; if the string does not parse as a TimeSpan, timenow
                    // stays TimeSpan.Zero.
                    TimeSpan.TryParse(DateTime.Now.ToShortTimeString(), out TimeSpan timenow);
                    var segments = db.qmSegment.Where(x => x.ServiceID == item.ServiceID).ToList();
                    foreach (var segment in segments)
                    {
                        // Service transfers are reached through each segment of the service by
                        // TransferSegmentID, and only those not yet called are closed.
                        var serviceTransfers = db.qmTransferService.Where(x => x.TransferSegmentID == segment.SegmentID && x.TransferCalled== null).ToList();
                        foreach (var serviceTransfer in serviceTransfers)
                        {
                            serviceTransfer.TransferCallTime = timenow;
                            serviceTransfer.TransferCalled = true;
                            db.Entry(serviceTransfer).State = System.Data.Entity.EntityState.Modified;
                            db.SaveChanges();
                            count++;
                        }
                    }

                    // All uncalled transfers are loaded on every pass of the service loop and
                    // filtered in memory by the ServiceID of the ticket each one points to.
                    var transfers = db.qmTransfer.Where(x => x.TransferCalled == null && x.TransferCallTime == null).ToList();
                    foreach (var transfer in transfers)
                    {
                       var transferTicket= db.qmTicket.Where(x => x.TicketID == transfer.TicketID).FirstOrDefault();
                        if (transferTicket.ServiceID == item.ServiceID)
                        {
                            transfer.TransferCallTime = timenow;
                            transfer.TransferCalled = true;
                            db.Entry(transfer).State = System.Data.Entity.EntityState.Modified;
                            db.SaveChanges();
                            count++;
                        }
                    }


                    // History entries not yet called (false or null) whose ticket belongs to this
                    // service are given an end time and marked called.
                    var actions = db.qmTicketHistory.Where(x => (x.IsCalled == false || x.IsCalled == null) && db.qmTicket.Any(t => t.TicketID == x.TicketID && t.ServiceID == item.ServiceID)).ToList();
                    foreach (var action in actions)
                    {
                        action.ActionEndTime = DateTime.Now;
                        action.TakedAction = "CANCELLED BY SYSTEM";
                        action.IsCalled = true;
                        db.Entry(action).State = System.Data.Entity.EntityState.Modified;
                        db.SaveChanges();
                        count++;
                    }

                    // One line per service, e.g. "Service X action (5) recovered. [time]" when
                    // five rows were changed for service X.
                    ret += "Service " + item.ServiceName + " action (" + count.ToString() + ") recovered. [" + DateTime.Now.ToString() + "]\n";

                }
            }



            // The accumulated text is empty when no service matched the reset time.
            ViewBag.BagMessage = ret;
            return View();
        }

        public ActionResult ResetPostTickets(FormCollection form)
        {
            // Same reset as ResetTickets, but the time comes from a posted form field;
            // DateTime.Parse throws if the field is missing or not a date.
            string resetTimeText = form.Get("ResetTime");

            DateTime ResetTime = DateTime.Parse(resetTimeText);


            string ret = "";

            using (EvneNoEntities db = new EvneNoEntities())
            {

                // Unlike ResetTickets, this query does not exclude 24-hour services.
                var services = db.qmService.Where(x => (x.ResetTime.Hours == ResetTime.Hour && x.ResetTime.Minutes == ResetTime.Minute && x.ResetTime.Seconds == ResetTime.Second)
                ||
                (x.Reset2Time.Hours == ResetTime.Hour && x.Reset2Time.Minutes == ResetTime.Minute && x.Reset2Time.Seconds == ResetTime.Second)).ToList();

                foreach (var item in services)
                {
                    var tickets = db.qmTicket.Where(x => x.ServiceID == item.ServiceID && (x.EndTime == null || x.CallingTime == null)).ToList();
                    int count = 0;
                    foreach (var t in tickets)
                    {
                        if (t.CallingTime == null)
                        {
                            t.CallingTime = DateTime.Now;
                        }
                        t.EndTime = DateTime.Now;
                        t.TicketNote = "CANCELLED BY SYSTEM";
                        db.Entry(t).State = System.Data.Entity.EntityState.Modified;
                        db.SaveChanges();
                        count++;
                    }


                    // Service transfers are matched through a subquery on the service's segments
                    // and must have neither TransferCalled nor TransferCallTime set.
                    var serviceTransfers = db.qmTransferService.Where(x => db.qmSegment.Any(s => s.SegmentID == x.TransferSegmentID && s.ServiceID == item.ServiceID) && x.TransferCalled == null && x.TransferCallTime==null).ToList();
                    foreach (var serviceTransfer in serviceTransfers)
                    {
                        // TimeSpan.Parse throws if the short time string is not a valid TimeSpan,
                        // whereas ResetTickets uses TryParse.
                        serviceTransfer.TransferCallTime = TimeSpan.Parse(DateTime.Now.ToShortTimeString()); ;
                        serviceTransfer.TransferCalled = true;
                        db.Entry(serviceTransfer).State = System.Data.Entity.EntityState.Modified;
                        db.SaveChanges();
                        count++;
                    }

                    // As in ResetTickets, uncalled transfers are filtered in memory by the service
                    // of their ticket.
                    var transfers = db.qmTransfer.Where(x => x.TransferCalled == null && x.TransferCallTime == null).ToList();
                    foreach (var transfer in transfers)
                    {
                        var transferTicket = db.qmTicket.Where(x => x.TicketID == transfer.TicketID).FirstOrDefault();
                        if (transferTicket.ServiceID == item.ServiceID)
                        {
                            transfer.TransferCallTime = TimeSpan.Parse(DateTime.Now.ToShortTimeString());
                            transfer.TransferCalled = true;
                            db.Entry(transfer).State = System.Data.Entity.EntityState.Modified;
                            db.SaveChanges();
                            count++;
                        }
                    }


                    var actions = db.qmTicketHistory.Where(x => (x.IsCalled == false || x.IsCalled == null) && db.qmTicket.Any(t => t.TicketID == x.TicketID && t.ServiceID == item.ServiceID)).ToList();
                    foreach (var action in actions)
                    {
                        action.ActionEndTime = DateTime.Now;
                        action.TakedAction = "CANCELLED BY SYSTEM";
                        action.IsCalled = true;
                        db.Entry(action).State = System.Data.Entity.EntityState.Modified;
                        db.SaveChanges();
                        count++;
                    }

                    ret += "Service " + item.ServiceName + " action (" + count.ToString() + ") recovered. [" + DateTime.Now.ToString() + "]\n";

                }
            }

            ViewBag.BagMessage = ret;
            return View();
        }
      
        /// <summary>
        /// Builds and stores the next ticket. It compares the current time of day with the
        /// service's pause and working windows, finds the last ticket of the same service, branch
        /// and segment (today's only unless the service is 24-hour), and derives the number and
        /// prefix from that ticket or from the segment's starting values. Saving happens in a
        /// second context, and only for non-PAUSE tickets.
        /// </summary>
        public qmTicket PrintNextTicket(int ServiceID, int SegmentID, int BranchID, int? ATRID, int? CustomerID)
        {
            qmTicket ticket = new qmTicket();

            // Every ticket created here is marked printed; CustomerID may be null.
            ticket.IsPrinted = true;
            ticket.CustomerID = CustomerID;

            TimeSpan lastPrintTime;
            TimeSpan timeNow;
            qmTicket LastTicket;
            using (EvneNoEntities db = new EvneNoEntities())
            {
                qmService service = db.qmService.Find(ServiceID);
                qmSegment segment = db.qmSegment.Find(SegmentID);
                qmBranch branch = db.qmBranch.Find(BranchID);


                // Current time of day built as H:M:S, so seconds are kept here, unlike the
                // short-time strings used in the reset and call code.
                TimeSpan.TryParse(DateTime.Now.Hour.ToString() + ":" + DateTime.Now.Minute.ToString() + ":" + DateTime.Now.Second.ToString(), out timeNow);

                // && binds tighter than ||, so the test reads: inside the pause window, or before
                // start, or after finish, and only for non-24-hour services. E.g. with a pause of
                // 12:00–13:00 and hours of 09:00–18:00, both 12:30 and 18:10 give PAUSE, while
                // exactly 13:00 does not.
                if ((timeNow > service.PauseStart && timeNow < service.PauseEnd || timeNow < service.WorkTimeStart || timeNow > service.WorkTimeFinish) && service.Is24Hours == false)
                {
         
                    // The PAUSE ticket gets branch 1 and number 0; the prefix check before saving
                    // keeps it out of the database.
                    ticket.BranchID = 1;
                    ticket.ServiceID = service.ServiceID;
                    ticket.TicketNumber = 0;
                    ticket.TicketPrefix = "PAUSE";
                    ticket.PrintTime = DateTime.Now;
                 
                }
                else
                {
                    if (service.Is24Hours == false)
                    {
                        // Today's last ticket is the highest TicketID printed on the current
                        // calendar date, so numbering for non-24-hour services starts afresh each
                        // day.
                        LastTicket = db.qmTicket.Where(x => x.ServiceID == service.ServiceID
                        && x.BranchID == branch.BranchID
                    && x.SegmentID == segment.SegmentID
                        && x.PrintTime.Year == DateTime.Now.Year
                        && x.PrintTime.Month == DateTime.Now.Month
                        && x.PrintTime.Day == DateTime.Now.Day)
                       .OrderByDescending(y => y.TicketID).FirstOrDefault();
                    }
                    else
                    {
                        // 24-hour services continue from the last ticket ever printed in this
                        // service, branch and segment.
                        LastTicket = db.qmTicket.Where(x => x.ServiceID == service.ServiceID
                        && x.BranchID == branch.BranchID
                    && x.SegmentID == segment.SegmentID)
                        .OrderByDescending(y => y.TicketID).FirstOrDefault();
                    }

                  

                    if (LastTicket != null)
                    {
                        // The query filtered on BranchID, so the branch taken from the last ticket
                        // equals the requested one.
                        ticket.BranchID = LastTicket.BranchID;
                        ticket.ServiceID = service.ServiceID;
                        if (service.Is24Hours == false)
                        {
                            // lastPrintTime is the last ticket's time of day, compared with the
                            // reset times below.
                            TimeSpan.TryParse(LastTicket.PrintTime.Hour.ToString() + ":" + LastTicket.PrintTime.Minute.ToString() + ":" + LastTicket.PrintTime.Second.ToString(), out lastPrintTime);

                            // The number restarts at the segment's start number when a reset time
                            // falls between the last print and now. E.g. with ResetTime 14:00, a
                            // last print at 13:50 and now 14:05, the number restarts; with the
                            // last print at 14:01, numbering continues unless Reset2Time also lies
                            // in between.
                            if ((timeNow > service.ResetTime && lastPrintTime < service.ResetTime)
                                || ((timeNow > service.Reset2Time && lastPrintTime < service.Reset2Time)))
                            {
                                ticket.TicketNumber = segment.TicketStartNumber;

                            }
                            else
                            {
                                // Numbers rise by one and wrap to the start number once the
                                // segment's finish number is reached. E.g. with a range of
                                // 100–199, 150 is followed by 151 and 199 by 100.
                                if (LastTicket.TicketNumber < segment.TicketFinishNumber)
                                {
                                    ticket.TicketNumber = LastTicket.TicketNumber + 1;
                                }
                                else
                                {
                                    ticket.TicketNumber = segment.TicketStartNumber;
                                }
                            }
                        }
                        else
                        {
                            // 24-hour services skip the reset-time check and only wrap at the end
                            // of the range.
                            if (LastTicket.TicketNumber < segment.TicketFinishNumber)
                            {
                                ticket.TicketNumber = LastTicket.TicketNumber + 1;
                            }
                            else
                            {
                                ticket.TicketNumber = segment.TicketStartNumber;
                            }
                        }

                        // The prefix carries over from the last ticket when it has one, otherwise
                        // the service prefix is used; the segment prefix is used only for a
                        // segment's first ticket.
                        if (LastTicket.TicketPrefix != null)
                        {
                            ticket.TicketPrefix = LastTicket.TicketPrefix;
                        }
                        else
                        {
                            ticket.TicketPrefix = service.ServicePrefix;
                        }

                        ticket.PrintTime = DateTime.Now;
                    }
                    else
                    {
                        // No earlier ticket: the first ticket takes the segment's start number and
                        // prefix, falling back to the service's values when the segment's are
                        // null.
                        ticket.BranchID = BranchID;
                        ticket.ServiceID = service.ServiceID;
                        ticket.SegmentID = segment.SegmentID;

                        if (segment != null)
                        {
                            ticket.SegmentID = segment.SegmentID;
                        }

                        if (segment.TicketStartNumber != null)
                        {
                            ticket.TicketNumber = segment.TicketStartNumber;
                        }
                        else
                        {
                            ticket.TicketNumber = service.TicketStartNumber;
                        }

                        if (segment.SegmentPrefix!=null)
                        {
                            ticket.TicketPrefix = segment.SegmentPrefix;
                        }
                        else
                        {
                            ticket.TicketPrefix = service.ServicePrefix;
                        }

                        ticket.PrintTime = DateTime.Now;
                    }
                }
            }

            // A fresh context stores the ticket. SegmentID and AutoTransferRuleID are assigned
            // only here, which is how the last-ticket path gets its segment.
            using (EvneNoEntities db = new EvneNoEntities())
            {
                if (ticket.TicketPrefix != "PAUSE")
                {
                    ticket.SegmentID = SegmentID;
                    ticket.AutoTransferRuleID = ATRID;
                  

                    db.qmTicket.Add(ticket);

                   
                    db.SaveChanges();
                   

                }

                

            }



            return ticket;
        }
        
        private qmMacro GetMacroByTerminal(int TerminalID)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // The terminal's MacroID selects the macro whose XMLField drives CallNextTicket.
                var terminal = db.qmTerminal.Find(TerminalID);
                var macro=db.qmMacro.Find(terminal.MacroID);



                return macro;
            }
        }

        /// <summary>
        /// Maps a called ticket back to its segment: first by a segment with the same prefix in the
        /// service, otherwise by the segment whose start–finish range contains the number; returns
        /// 0 when neither matches. E.g. number 42 with no prefix match falls into a 1–99 segment.
        /// </summary>
        private int ReturnTicketSegment(int ServiceID, int TicketNumber, string TicketPrefix)
        {
            qmSegment result=new qmSegment();
            using (EvneNoEntities db=new EvneNoEntities())
            {
               result= db.qmSegment.Where(x => x.SegmentPrefix == TicketPrefix).Where(y => y.ServiceID == ServiceID).FirstOrDefault();

                if (result==null)
                {
                    result = db.qmSegment.Where(x => x.TicketStartNumber <= TicketNumber).Where(t => t.TicketFinishNumber >= TicketNumber).Where(y => y.ServiceID == ServiceID).FirstOrDefault();
                }
            }
            return result == null ? 0 : result.SegmentID;
        }

        /// <summary>
        /// Returns a copy of the stored ticket holding scalar fields only, so no entity or related
        /// data leaves the context; a TicketID of 0 returns null without querying.
        /// </summary>
        public qmTicket GetTicket(int TicketID)
        {
            if (TicketID != 0)
            {
                qmTicket result = new qmTicket();
                using (EvneNoEntities db = new EvneNoEntities())
                {
                    var stored = db.qmTicket.Find(TicketID);

                    result.BranchID = stored.BranchID;
                    result.CalledTerminalID = stored.CalledTerminalID;
                    result.CallingTime = stored.CallingTime;
                    result.NoShow = stored.NoShow;
                    result.PrintTime = stored.PrintTime;
                    result.ServiceID = stored.ServiceID;
                    result.TicketID = stored.TicketID;
                    result.TicketNumber = stored.TicketNumber;
                    result.TicketPrefix = stored.TicketPrefix;
                    result.AppointmentID = stored.AppointmentID;
                    result.CustomerID = stored.CustomerID;
                    result.AutoTransferRuleID = stored.AutoTransferRuleID;
                    result.CalledUserID = stored.CalledUserID;
                    result.EndTime = stored.EndTime;
                    result.IsPrinted = stored.IsPrinted;
                    result.NoShow = stored.NoShow;
                    result.SegmentID = stored.SegmentID;
                    result.TicketNote = stored.TicketNote;

                }
                return result;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Finds the oldest waiting ticket of a segment: not yet called, no terminal assigned,
        /// ordered by PrintTime. Segments with a prefix match tickets by prefix; the others match
        /// by number range. The result is a copy, and when nothing is waiting it is an empty
        /// qmTicket with TicketID 0, which callers test for.
        /// </summary>
        private qmTicket GetTicket(int ServiceID, int SegmentID)
        {

            qmTicket result = new qmTicket();

            qmService lservice;
            qmTicket lastTicket;
            using (EvneNoEntities db = new EvneNoEntities())
            {
                lservice = db.qmService.Find(ServiceID);

                var segment = db.qmSegment.Find(SegmentID);
                lastTicket = new qmTicket();
                if (segment.SegmentPrefix != null)
                {

                    lastTicket = db.qmTicket.Where(x => x.ServiceID == ServiceID)
                    .Where(y => y.TicketPrefix == segment.SegmentPrefix)
                    .Where(t => t.CallingTime == null)
                    .Where(k => k.CalledTerminalID == null)
                    .OrderBy(l => l.PrintTime)
                    .FirstOrDefault();

                }
                else
                {
                    lastTicket = db.qmTicket.Where(x => x.ServiceID == ServiceID)
                   .Where(y => y.TicketNumber >= segment.TicketStartNumber)
                   .Where(z => z.TicketNumber <= segment.TicketFinishNumber)
                   .Where(t => t.CallingTime == null)
                   .Where(k => k.CalledTerminalID == null)
                   .OrderBy(l => l.PrintTime)
                   .FirstOrDefault();

                }




                if (lastTicket != null)
                {
                    result.BranchID = lastTicket.BranchID;
                    result.CalledTerminalID = lastTicket.CalledTerminalID;
                    result.CallingTime = lastTicket.CallingTime;
                    result.NoShow = lastTicket.NoShow;
                    result.PrintTime = lastTicket.PrintTime;
                    result.ServiceID = lastTicket.ServiceID;
                    result.TicketID = lastTicket.TicketID;
                    result.TicketNumber = lastTicket.TicketNumber;
                    result.TicketPrefix = lastTicket.TicketPrefix;
                    result.AppointmentID = lastTicket.AppointmentID;
                    result.AutoTransferRuleID = lastTicket.AutoTransferRuleID;
                    result.CalledUserID = lastTicket.CalledUserID;
                    result.CustomerID = lastTicket.CustomerID;
                    result.EndTime = lastTicket.EndTime;
                    result.SegmentID = lastTicket.SegmentID;
                    result.TicketNote=lastTicket.TicketNote;
                    result.AppointmentID=lastTicket.AppointmentID;
                    result.AutoTransferRuleID=lastTicket.AutoTransferRuleID;
                    result.BranchID=lastTicket.BranchID;



                }
            }



            return result;
        }
     
        /// <summary>
        /// Ends the terminal's current ticket, then evaluates the macro lines in document order; a
        /// line that finds a ticket leaves the loop with break, otherwise the next line is tried.
        /// The chosen ticket is reloaded by ID and stamped with calling time, terminal and user.
        /// </summary>
        public qmTicket CallNextTicket(int TerminalID, int LoginUserID)
        {
            qmMacro macro = GetMacroByTerminal(TerminalID);

            qmTicket result = new qmTicket();


            //SON ÇAĞRILAN BİLETİ TAMAMLA
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // The terminal's latest call is the highest TicketID whose CalledTerminalID is
                // this terminal; it gets an EndTime if it is still open.
                var lastCallTicket = db.qmTicket.Where(x => x.CalledTerminalID == TerminalID).OrderByDescending(x => x.TicketID).FirstOrDefault();

                if (lastCallTicket != null)
                {
                    if (lastCallTicket.EndTime==null)
                    {
                        lastCallTicket.EndTime = DateTime.Now;
                        db.Entry(lastCallTicket).State = System.Data.Entity.EntityState.Modified;
                        db.SaveChanges();
                    }
                    

                }
                else
                {
                    // Only when no ticket has ever been called directly at this terminal are its
                    // latest called transfer and service transfer used, and their tickets ended if
                    // still open.
                    var LastTransfer = db.qmTransfer.Where(x => x.TerminalID == TerminalID).Where(x=> x.TransferCalled==true).OrderByDescending(x => x.TransferID).FirstOrDefault();
                    if (LastTransfer != null)
                    {
                        var transferredTicket= db.qmTicket.Find(LastTransfer.TicketID);
                        if (transferredTicket!=null)
                        {
                            if (transferredTicket.EndTime==null)
                            {
                                transferredTicket.EndTime = DateTime.Now;
                                db.Entry(transferredTicket).State = System.Data.Entity.EntityState.Modified;
                                db.SaveChanges();
                            }
                          
                        }
                    }

                    var LastTransferService = db.qmTransferService.Where(x => x.TerminalID == TerminalID).Where(x => x.TransferCalled == true).OrderByDescending(x => x.TransferServiceID).FirstOrDefault();
                    if (LastTransferService != null)
                    {
                        var transferredTicket = db.qmTicket.Find(LastTransferService.TicketID);
                        if (transferredTicket != null)
                        {
                            if (transferredTicket.EndTime == null)
                            {
                                transferredTicket.EndTime = DateTime.Now;
                                db.Entry(transferredTicket).State = System.Data.Entity.EntityState.Modified;
                                db.SaveChanges();
                            }
                               
                        }

                    }

                }
            }
            
  
            //SON İŞLEM BITTI

            qmTicket ticket = new qmTicket();


            // Each line element has a type attribute and type-specific children; reading Value
            // from a missing attribute or element throws.
            foreach (var item in XElement.Parse(macro.XMLField).Elements("line"))
            {

                //APPOINTMENT WORKSHEET START
                if (item.Attribute("type").Value == "APPOINTMENT")
                {
                    // APPOINTMENT lines name an appointment ID in their argument element.
                    int appointmentId = Convert.ToInt32(item.Element("argument").Value);
                    using (EvneNoEntities db = new EvneNoEntities())
                    {
                        var appointment = db.qmAppointment.Find(appointmentId);
                        DateTime now = DateTime.Now;

                        TimeSpan tolerance = TimeSpan.Parse("00:00:59");

                        // Candidates are today's printed tickets for that appointment that no
                        // terminal or user has taken, that are not marked no-show, and that were
                        // not cancelled by the appointment service.
                        var appoints = db.qmTicket.Where(x => x.AppointmentID == appointment.AppointmentID)
                        .Where(x => x.PrintTime.Day == now.Day).Where(x => x.PrintTime.Month == now.Month).Where(x => x.PrintTime.Year == now.Year).Where(x => x.IsPrinted == true)

                        .Where(x => x.CalledTerminalID == null).Where(x => x.CalledUserID == null).Where(x => x.NoShow != true).Where(x => x.TicketNote != "CANCELLED BY APPOINTMENT SERVICE").ToList();



                        qmTicket appointmentTicket = new qmTicket();
                        foreach (var appointed in appoints)
                        {
                            // Each ticket's print time is taken as an offset from now and compared
                            // with the best so far. A ticket qualifies when its offset is under 59
                            // seconds, and the largest offset wins, i.e. the most recently
                            // printed. E.g. tickets printed 10 and 2 minutes ago give offsets of
                            // -10 and -2 minutes, and the second is kept.
                            var p = Convert.ToDateTime(appointmentTicket.PrintTime) - now;
                            var z = Convert.ToDateTime(appointed.PrintTime) - now;
                            if (z < tolerance)
                            {
                                if (z > p)
                                {
                                    appointmentTicket = appointed;
                                }

                            }


                        }

                        // The chosen fields are copied into ticket. This block has no break, so
                        // the later lines are still evaluated and can replace them.
                        if (appointmentTicket != null)
                        {
                            ticket.BranchID = appointmentTicket.BranchID;
                            ticket.CalledTerminalID = appointmentTicket.CalledTerminalID;
                            ticket.CalledUserID = LoginUserID;
                            if (ticket.CallingTime != null)
                            {
                                ticket.CallingTime = appointmentTicket.CallingTime;
                            }
                            ticket.EndTime = DateTime.Now;
                            ticket.NoShow = appointmentTicket.NoShow;
                            ticket.PrintTime = appointmentTicket.PrintTime;
                            ticket.ServiceID = appointmentTicket.ServiceID;
                            ticket.TicketID = appointmentTicket.TicketID;
                            ticket.TicketNumber = appointmentTicket.TicketNumber;
                            ticket.TicketPrefix = appointmentTicket.TicketPrefix;

                        }

                    }



                }
                //APPOINTMENT WORKSHEET END


                //TRANSFER WORKSHEET START
                if (item.Attribute("type").Value == "TT")
                {
                    // TT lines hold a terminal ID: 0 reads transfers addressed to this terminal,
                    // and any other value reads transfers addressed to that terminal.
                    int TTID = Convert.ToInt32(item.Element("argument").Value);



                    if (TTID == 0)
                    {
                        using (EvneNoEntities db = new EvneNoEntities())
                        {
                            // The first uncalled transfer is marked called with the current short
                            // time and saved before its ticket is copied into ticket.
                            var transfer = db.qmTransfer.Where(x => x.TransferTerminalID == TerminalID).Where(y => y.TransferCalled == null).FirstOrDefault();
                            if (transfer != null)
                            {
                                transfer.TransferCalled = true;
                                transfer.TransferCallTime = TimeSpan.Parse(DateTime.Now.ToShortTimeString());
                                db.Entry(transfer).State = System.Data.Entity.EntityState.Modified;
                                db.SaveChanges();
                                var t = db.qmTicket.Find(transfer.TicketID);
                                if (t != null)
                                {
                                    ticket.BranchID = t.BranchID;
                                    ticket.CalledTerminalID = t.CalledTerminalID;
                                    ticket.CalledUserID = LoginUserID;
                                    if (ticket.CallingTime != null)
                                    {
                                        ticket.CallingTime = t.CallingTime;
                                    }
                                    ticket.EndTime = DateTime.Now;
                                    ticket.NoShow = t.NoShow;
                                    ticket.PrintTime = t.PrintTime;
                                    ticket.ServiceID = t.ServiceID;
                                    ticket.TicketID = t.TicketID;
                                    ticket.TicketNumber = t.TicketNumber;
                                    ticket.TicketPrefix = t.TicketPrefix;



                                }
                            }
                        }
                    }
                    else
                    {
                        using (EvneNoEntities db = new EvneNoEntities())
                        {
                            var transfer = db.qmTransfer.Where(x => x.TransferTerminalID == TTID).Where(y => y.TransferCalled == null).FirstOrDefault();


                            if (transfer != null)
                            {
                                transfer.TransferCalled = true;
                                transfer.TransferCallTime = TimeSpan.Parse(DateTime.Now.ToShortTimeString());
                                // Here the transfer update is saved by the SaveChanges after the
                                // copy; the copy itself is not tracked.
                                db.Entry(transfer).State = System.Data.Entity.EntityState.Modified;

                                var t = db.qmTicket.Find(transfer.TicketID);

                                ticket.BranchID = t.BranchID;
                                ticket.CalledTerminalID = t.CalledTerminalID;
                                ticket.CalledUserID = LoginUserID;
                                if (ticket.CallingTime != null)
                                {
                                    ticket.CallingTime = t.CallingTime;
                                }
                                ticket.EndTime = DateTime.Now;
                                ticket.NoShow = t.NoShow;
                                ticket.PrintTime = t.PrintTime;
                                ticket.ServiceID = t.ServiceID;
                                ticket.TicketID = t.TicketID;
                                ticket.TicketNumber = t.TicketNumber;
                                ticket.TicketPrefix = t.TicketPrefix;
                                db.SaveChanges();
                            }


                        }

                    }
                    // A nonzero TicketID means a transfer was found and ends the macro walk.
                    if (ticket != null)
                    {
                        if (ticket.TicketID != 0)
                        {
                            break;

                        }
                    }




                }

                //TRANSFER WORKSHEET END


                //SERVICE TRANSFER WORKSHEET START
                if (item.Attribute("type").Value == "ST")
                {
                    // ST lines list st entries with a service and a segment; only the segment is
                    // used in the query. The first uncalled service transfer found in list order
                    // is taken, and this terminal is recorded on it.
                    foreach (var stItem in item.Elements("st"))
                    {
                        int ServiceID = Convert.ToInt32(stItem.Element("service").Value);
                        int SegmentID = Convert.ToInt32(stItem.Element("segment").Value);

                        using (EvneNoEntities db = new EvneNoEntities())
                        {
                            var transfer = db.qmTransferService.Where(x => x.TransferSegmentID == SegmentID).Where(y => y.TransferCalled == null).FirstOrDefault();

                            if (transfer != null)
                            {
                                transfer.TransferCalled = true;
                                transfer.TransferCallTime = TimeSpan.Parse(DateTime.Now.ToShortTimeString());
                                transfer.CalledTerminalID = TerminalID;
                                db.Entry(transfer).State = System.Data.Entity.EntityState.Modified;

                                var t = db.qmTicket.Find(transfer.TicketID);


                                ticket.BranchID = t.BranchID;
                                ticket.CalledTerminalID = t.CalledTerminalID;
                                ticket.CalledUserID = LoginUserID;
                                if (ticket.CallingTime != null)
                                {
                                    ticket.CallingTime = t.CallingTime;
                                }
                                ticket.EndTime = DateTime.Now;
                                ticket.NoShow = t.NoShow;
                                ticket.PrintTime = t.PrintTime;
                                ticket.ServiceID = t.ServiceID;
                                ticket.TicketID = t.TicketID;
                                ticket.TicketNumber = t.TicketNumber;
                                ticket.TicketPrefix = t.TicketPrefix;

                                db.SaveChanges();
                                // This break leaves only the st loop; the TicketID check below
                                // then ends the line loop.
                                break;





                            }


                        }
                    }



                    if (ticket != null)
                    {
                        if (ticket.TicketID != 0)
                        {
                            break;

                        }
                    }
                }

                //SERIVCE TRANSFER WORKSHEET END


                //FIFO WORKSHEET START

                if (item.Attribute("type").Value == "FIFO")
                {
                    // FIFO takes the oldest waiting ticket of each listed service and segment and
                    // serves the one printed earliest across them.
                    List<qmTicket> fifoTickets = new List<qmTicket>();
                    foreach (var fItem in item.Elements("fifo"))
                    {
                        int ServiceID = Convert.ToInt32(fItem.Element("service").Value);
                        int SegmentID = Convert.ToInt32(fItem.Element("segment").Value);

                        qmTicket fifoTicket = GetTicket(ServiceID, SegmentID);
                        if (fifoTicket.TicketID != 0)
                        {
                            fifoTickets.Add(fifoTicket);
                        }

                    }


                    ticket = fifoTickets.Distinct().OrderBy(x => x.PrintTime).Take(1).FirstOrDefault();

                    // When no listed segment has a waiting ticket, ticket becomes null and the
                    // next line is tried.
                    if (ticket != null)
                    {
                        break;
                    }
                }

                //FIFO WORKSHEET END


                // ADVANCE WORKSHEET START

                if (item.Attribute("type").Value == "Advance")
                {
                    // Advance lines give each service and segment a quota; totalticketcount, their
                    // sum, is the number of recent calls inspected. E.g. counts of 3 and 1 give a
                    // window of 4 calls.
                    List<AdvanceItem> advanceItems = new List<AdvanceItem>();

                    int totalticketcount = 0;
                    foreach (var adItem in item.Elements("ad"))
                    {
                        int ServiceID = Convert.ToInt32(adItem.Element("service").Value);
                        int SegmentID = Convert.ToInt32(adItem.Element("segment").Value);
                        int callCount = Convert.ToInt32(adItem.Element("count").Value);
                        totalticketcount = totalticketcount + callCount;
                        AdvanceItem advanceItem = new AdvanceItem() { ServiceID = ServiceID, SegmentID = SegmentID, CallCount = callCount };
                        advanceItems.Add(advanceItem);
                    }


                    // ÖNCEKİ BİLETLERDEN GELENLERİ SAY
                    using (EvneNoEntities db = new EvneNoEntities())
                    {
                        // The most recent totalticketcount calls, across all terminals, are mapped
                        // to their segments, and each match lowers that item's remaining quota.
                        // E.g. quotas A=3 and B=1 with recent calls A, A, B, B leave A=1 and B=-1,
                        // so A is served next.
                        var recentlyCalled = db.qmTicket.Where(x => x.CallingTime != null).Where(y => y.CalledTerminalID != null).OrderByDescending(z => z.CallingTime).Take(totalticketcount).ToList();
                        foreach (var calledTicket in recentlyCalled)
                        {
                            var targetsegmentid = ReturnTicketSegment(calledTicket.ServiceID, Convert.ToInt32(calledTicket.TicketNumber), calledTicket.TicketPrefix);

                            var targetitem = advanceItems.Where(x => x.ServiceID == calledTicket.ServiceID).Where(y => y.SegmentID == targetsegmentid).FirstOrDefault();
                            if (targetitem != null)
                            {
                                targetitem.CallCount = targetitem.CallCount - 1;
                            }


                        }
                    }



                    // ÖNCELIKLI SIRAYI ÇEK
                    foreach (var advanceItem in advanceItems)
                    {
                        // Items are checked in XML order; the first with quota left and a waiting
                        // ticket wins and ends the macro walk.
                        if (advanceItem.CallCount > 0)
                        {
                            qmTicket adTicket = GetTicket(advanceItem.ServiceID, advanceItem.SegmentID);
                            if (adTicket.TicketID != 0)
                            {
                                ticket = adTicket;
                                break;
                            }

                        }
                    }
                    // If no item with remaining quota has a waiting ticket, the fallback stops at
                    // the first item in XML order that has one. This path has no outer break, so
                    // later lines are still evaluated.
                    if (ticket == null || ticket.TicketID == 0)
                    {
                        List<qmTicket> adTickets = new List<qmTicket>();


                        foreach (var advanceItem in advanceItems)
                        {

                            qmTicket adTicket = GetTicket(advanceItem.ServiceID, advanceItem.SegmentID);
                            if (adTicket.TicketID != 0)
                            {

                                adTickets.Add(adTicket);
                            }
                            ticket = adTickets.OrderBy(x => x.PrintTime).Take(1).FirstOrDefault();
                            if (ticket != null)
                            {
                                break;
                            }
                        }


                    }

                    else
                    {
                        break;
                    }



                }

                //ADVANCED WORKSHEET END



            }

            // The chosen ticket is reloaded by ID in a fresh context. An existing CallingTime and
            // CalledTerminalID are kept, while CalledUserID is always set to the current user.
            qmTicket resultTicket;
            using (EvneNoEntities db = new EvneNoEntities())
            {
                if (ticket != null)
                {
                    resultTicket = new qmTicket();
                    resultTicket = db.qmTicket.Find(ticket.TicketID);
                    if (resultTicket != null)
                    {
                        if (resultTicket.CallingTime == null)
                        {
                            resultTicket.CallingTime = DateTime.Now;
                        }
                        if (resultTicket.CalledTerminalID==null)
                        {
                            resultTicket.CalledTerminalID = TerminalID;
                        }
                        resultTicket.CalledUserID = LoginUserID;

                        db.Entry(resultTicket).State = System.Data.Entity.EntityState.Modified;
                        db.SaveChanges();
                    }
                  

                }
                else
                {
                    // With no ticket, an unsaved ticket numbered 9999 with prefix NO CUSTOMER is
                    // returned.
                    ticket = new qmTicket();


                    ticket.TicketNumber = 9999;
                    ticket.TicketPrefix = "NO CUSTOMER";






                }

            }
            // Navigation properties are cleared so the returned object carries no related
            // entities.
            ticket.qmBranch = null;
            ticket.qmService = null;
            ticket.qmSurveyFill = null;
            ticket.qmTerminal = null;
            ticket.qmTicketHistory = null;
            ticket.qmTransferService = null;

            return ticket;
        }
    }


}
