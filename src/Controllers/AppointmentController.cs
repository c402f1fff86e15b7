/*
 * Runs an appointment booking screen and the upkeep of the schedules behind it, opening a fresh
 * EvneNoEntities context for each unit of work and passing results to views through ViewBag. Index
 * loads active schedules, branches, customers and one day's appointment tickets for a branch.
 * CreateAppointment turns a chosen slot into a qmTicket whose number follows the slot's position
 * in the schedule, and CancelAppointment marks a ticket with a note that both the Index queries
 * and the booking check then skip. The schedule actions create, edit and delete qmAppointment rows
 * along with their qmAppointmentDisable dates and qmScheduleBranch pairs. Each action that changes
 * data then writes a qmLog row in a second context, with the user taken from Session["MagicUser"].
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using Dorrabex.EvneNo.Web.Models;

namespace Dorrabex.EvneNo.Web.Controllers
{
    /// <summary>
    /// Every action carries [IsLogged]. The controller keeps no state between requests, so each
    /// action reloads everything its view needs.
    /// </summary>
    public class AppointmentController : Controller
    {
        /// <summary>
        /// Shows today's booked tickets for the first branch the qmBranch query returns. A ticket
        /// is listed only if it has an AppointmentID, its PrintTime falls on today's day, month and
        /// year, NoShow is not true, and it lacks the cancellation note.
        /// </summary>
        [IsLogged]
        public ActionResult Index()
        {
            var appointmentlist = new List<qmAppointment>();
            var ticketlist = new List<qmTicket>();
           
            var branchlist = new List<qmBranch>();
            var customerList = new List<qmCustomer>();
            DateTime Selected;
            qmBranch SelectedBranch = new qmBranch();
            
            using (EvneNoEntities context = new EvneNoEntities())
            {
                appointmentlist = context.qmAppointment.Where(x => x.IsActive == true).ToList();
                branchlist = context.qmBranch.ToList();
                customerList = context.qmCustomer.ToList();
                // If the qmBranch table is empty, indexing the list throws
                // ArgumentOutOfRangeException, because its count is not checked first.
                int BranchID = branchlist[0].BranchID;
             
                SelectedBranch = branchlist.Where(x => x.BranchID == BranchID).FirstOrDefault();

                // The note test is an exact text match. It drops only tickets that carry the text
                // CancelAppointment writes.
                ticketlist = context.qmTicket.Where(x => x.AppointmentID != null && x.PrintTime.Day == DateTime.Now.Day && x.PrintTime.Month == DateTime.Now.Month && x.PrintTime.Year == DateTime.Now.Year && x.BranchID == BranchID && x.NoShow != true && x.TicketNote != "CANCELLED BY APPOINTMENT SERVICE").ToList();
                Selected = DateTime.Now;
            }
            ViewBag.Schedule = appointmentlist;
            ViewBag.Tickets = ticketlist;
            ViewBag.SelectedDay = Selected;
            ViewBag.Branches = branchlist;
            ViewBag.Customers = customerList;
            ViewBag.SelectedBranch = SelectedBranch;
            return View();
        }

        /// <summary>
        /// Re-renders the same screen for a posted day, branch and appointment. If "Selected" is
        /// empty, the day falls back to now and BranchID and AppointmentID stay 0. If the
        /// "Selected" key is missing, form.Get gives null, which is not equal to "", so null
        /// reaches DateTime.Parse and it throws.
        /// </summary>
        [IsLogged]
        [HttpPost]
        public ActionResult Index(FormCollection form)
        {
            DateTime Selected;
            var appointmentlist = new List<qmAppointment>();
            var ticketlist = new List<qmTicket>();
            var branchlist = new List<qmBranch>();
            var customerList = new List<qmCustomer>();
            int BranchID = 0;
            int AppointmentID = 0;
            qmBranch SelectedBranch = new qmBranch();
            qmAppointment SelectedAppointment = new qmAppointment();
            if (form.Get("Selected") != "")
            {
                Selected = DateTime.Parse(form.Get("Selected"));
                // Convert.ToInt32 turns a null field into 0, the same value used below to mean
                // that no branch was chosen. Non-numeric text throws FormatException.
                BranchID = Convert.ToInt32(form.Get("Branch"));
                AppointmentID = Convert.ToInt32(form.Get("Appointment"));
            }
            else
            {
                Selected = DateTime.Now;
            }
            using (EvneNoEntities context = new EvneNoEntities())
            {
                appointmentlist = context.qmAppointment.Where(x => x.IsActive == true).ToList();
                branchlist = context.qmBranch.ToList();
                customerList = context.qmCustomer.ToList();
                // Both lookups run before the BranchID default below. So when no branch is posted,
                // the view gets null for SelectedBranch while the tickets are still filtered by
                // the first branch.
                SelectedBranch = branchlist.Where(x => x.BranchID == BranchID).FirstOrDefault();
                SelectedAppointment = appointmentlist.Where(x => x.AppointmentID == AppointmentID).FirstOrDefault();

                // Example: a posted Selected day with an empty Branch leaves BranchID at 0 here.
                // It becomes the first listed branch's id, and that branch's tickets for the
                // posted day are shown.
                if(BranchID == 0)
                {
                    BranchID = branchlist[0].BranchID;
                }

                ticketlist = context.qmTicket.Where(x => x.AppointmentID != null && x.PrintTime.Day == Selected.Day && x.PrintTime.Month == Selected.Month && x.PrintTime.Year == Selected.Year && x.BranchID == BranchID && x.NoShow != true && x.TicketNote != "CANCELLED BY APPOINTMENT SERVICE").ToList();

                customerList = context.qmCustomer.ToList();
            }
            ViewBag.Schedule = appointmentlist;
            ViewBag.Tickets = ticketlist;
            ViewBag.SelectedDay = Selected;
            ViewBag.Branches = branchlist;
            ViewBag.Customers = customerList;
            ViewBag.SelectedBranch = SelectedBranch;
            ViewBag.SelectedAppointment = SelectedAppointment;
            return View();
        }

        /// <summary>
        /// Prepares the booking form for one slot. Date and Time are joined with a space and parsed
        /// as one value in the server's culture, so a Time of 09:45 lands on that Date at 09:45.
        /// Find returns null for an unknown id, and the view then gets null for Branch or
        /// Appointment.
        /// </summary>
        [IsLogged]
        public ActionResult CreateAppointment(string Date, string Time, int BranchID, int AppointmentID)
        {
            using (EvneNoEntities context = new EvneNoEntities())
            {
                DateTime appDate = DateTime.Parse(Date + " " + Time);

                qmBranch Branch = context.qmBranch.Find(BranchID);
                qmAppointment Appointment = context.qmAppointment.Find(AppointmentID);

                List<qmAppointment> ListAppointment = context.qmAppointment.ToList();
                List<qmCustomer> ListCustomer = context.qmCustomer.ToList();
                List<qmBranch> Branches = context.qmBranch.ToList();
                List<qmAutoTransferRule> ATRs = context.qmAutoTransferRule.ToList();

                ViewBag.appDate = appDate;
                ViewBag.Branch = Branch;
                ViewBag.Appointment = Appointment;
                ViewBag.ListAppointment = ListAppointment;
                ViewBag.ListCustomer = ListCustomer;
                ViewBag.Branches = Branches;
                ViewBag.ATRs = ATRs;
            }

            return View();
        }

        /// <summary>
        /// Books one ticket only if the posted time falls exactly on a slot of the chosen schedule
        /// and no live ticket already holds that minute. Only the time of day is taken from
        /// StartDate, EndDate and the posted value. The calendar date of the ticket comes from the
        /// posted value alone.
        /// </summary>
        [IsLogged]
        [HttpPost]
        public ActionResult CreateAppointment(FormCollection form)
        {
            // get data
            int BranchID = Convert.ToInt32(form.Get("BranchCreate"));
            int AppointmentID = Convert.ToInt32(form.Get("AppointmentCreate"));
            DateTime DateAndTime = Convert.ToDateTime(form.Get("DateTimeCreate"));
            int CustomerID = Convert.ToInt32(form.Get("CustomerCreate"));
            int ATRID = Convert.ToInt32(form.Get("ATRCreate"));
            string TicketNote = form.Get("NoteCreate");

            qmTicket ticket = new qmTicket();

            using (EvneNoEntities context = new EvneNoEntities())
            {
                qmAppointment Appointment = context.qmAppointment.Find(AppointmentID);
                // Appointment is used without a null check, so an unknown AppointmentCreate id
                // throws NullReferenceException here.
                qmService Service = context.qmService.Find(Appointment.ServiceID);
                qmSegment Segment = context.qmSegment.Find(Appointment.SegmentID);

                TimeSpan StartTime = Appointment.StartDate.TimeOfDay;    //start time of current shfit
                TimeSpan EndTime = Appointment.EndDate.TimeOfDay;    //end time of current shift
                TimeSpan RequestedTime = DateAndTime.TimeOfDay;  //time on tkt printing
                // This is integer division. For example, 4 per hour gives 15 minutes, 7 gives 8,
                // and any value above 60 gives 0. A value of 0 throws DivideByZeroException.
                int SlotInterval = 60 / Appointment.AppointmentPerHour; //interval per appointment

                TimeSpan SlotTime = StartTime;

                // Walks up to 1440 slots from StartTime, and i, the slot index, becomes the offset
                // added to the ticket number. Example: StartTime 09:00 with 4 per hour and a
                // requested 09:45 matches at i = 3, so TicketNumber is TicketStartNumber + 3. A
                // time that never equals a slot runs every iteration, adds nothing and leaves
                // ViewBag.Booked unset.
                for (int i = 0; i < 1440; i++)
                {
                    if (SlotTime == RequestedTime)
                    {
                        //Create Ticket
                        ticket = new qmTicket()
                        {
                            AppointmentID = AppointmentID,
                            AutoTransferRuleID = ATRID,
                            BranchID = BranchID,
                            CustomerID = CustomerID,
                            PrintTime = DateAndTime,
                            SegmentID = Segment.SegmentID,
                            ServiceID = Service.ServiceID,
                            TicketNumber = (int)Segment.TicketStartNumber + i,
                            TicketPrefix = Segment.SegmentPrefix,
                            TicketNote = TicketNote,
                            IsPrinted = false
                        };


                        // && binds tighter than ||, so each of the two groups is tested as a
                        // whole, and a ticket matching either one counts as booked. Both groups
                        // need the same appointment, the same minute of the same day and a note
                        // other than the cancellation text. So a cancelled ticket frees its minute
                        // for a new booking.
                        var bookedTicket = context.qmTicket.FirstOrDefault(t =>
                            t.AppointmentID == AppointmentID &&
                            t.PrintTime.Year == DateAndTime.Year &&
                            t.PrintTime.Month == DateAndTime.Month &&
                            t.PrintTime.Day == DateAndTime.Day &&
                            t.PrintTime.Hour == DateAndTime.Hour &&
                            t.PrintTime.Minute == DateAndTime.Minute &&
                            t.TicketNote != "CANCELLED BY APPOINTMENT SERVICE" ||
                            t.PrintTime.Year == DateAndTime.Year &&
                            t.PrintTime.Month == DateAndTime.Month &&
                            t.PrintTime.Day == DateAndTime.Day &&
                            t.PrintTime.Hour == DateAndTime.Hour &&
                            t.PrintTime.Minute == DateAndTime.Minute &&
                            t.AppointmentID == AppointmentID &&
                            t.CalledTerminalID == null &&
                            t.CalledUserID == null &&
                            t.CallingTime == null &&
                            t.TicketNote != "CANCELLED BY APPOINTMENT SERVICE"
                            );

                        // Booked true tells the view a new row was saved. False means an existing
                        // ticket already holds the slot.
                        if (bookedTicket == null)
                        {
                            context.qmTicket.Add(ticket);
                            context.Entry(ticket).State = System.Data.Entity.EntityState.Added;
                            context.SaveChanges();

                            ViewBag.Booked = true;
                        }

                        else
                        {
                            ViewBag.Booked = false;
                        }

                        // The loop ends at the first matching slot, so at most one ticket is added
                        // per request.
                        break;
                    }
                    else
                    {
                        // The interval is turned into a TimeSpan string. Under 10 minutes it is
                        // padded as 00:0m:00, exactly 60 becomes one hour, and 10 to 59 go
                        // straight into the minutes field. For example, 5 gives 00:05:00 and 20
                        // gives 00:20:00. An interval of 0 gives 00:00:00, so SlotTime never
                        // moves.
                        if (SlotInterval < 10)
                        {
                            SlotTime = SlotTime + TimeSpan.Parse("00:0" + SlotInterval.ToString() + ":00");
                        }
                        else
                        {
                            if (SlotInterval == 60)
                            {
                                SlotTime = SlotTime + TimeSpan.Parse("01:00:00");
                            }
                            else
                            {
                                SlotTime = SlotTime + TimeSpan.Parse("00:" + SlotInterval.ToString() + ":00");
                            }
                        }
                    }
                }

            }

            // The log row is written in a new context even when nothing was booked or the slot was
            // already taken.
            using (EvneNoEntities context = new EvneNoEntities())
            {
                qmLog LogRecord = new qmLog()
                {
                    Action = "INSERT",
                    ActionDate = DateTime.Now,
                    TableName = "qmAppointment",
                    UserID = Convert.ToInt32(Session["MagicUser"])
                };
                context.qmLog.Add(LogRecord);
                context.SaveChanges();

            }
            return View();
        }

        /// <summary>
        /// Cancels by marking the ticket rather than deleting it. EndTime is stamped, NoShow is
        /// set, and the note is replaced with the text that Index and the booking check filter on.
        /// The ticket then drops out of the day's list, and its minute can be booked again. An
        /// unknown TicketID makes Find return null, and the next line throws.
        /// </summary>
        [IsLogged]
        public ActionResult CancelAppointment(int TicketID)
        {
            using (EvneNoEntities context = new EvneNoEntities())
            {
                qmTicket ticket = context.qmTicket.Find(TicketID);
                ticket.EndTime = DateTime.Now;
                ticket.NoShow = true;
                ticket.TicketNote = "CANCELLED BY APPOINTMENT SERVICE";
                context.Entry(ticket).State = System.Data.Entity.EntityState.Modified;
                context.SaveChanges();
            }

            using (EvneNoEntities context = new EvneNoEntities())
            {
                qmLog LogRecord = new qmLog()
                {
                    Action = "CANCEL",
                    ActionDate = DateTime.Now,
                    TableName = "qmAppointment",
                    UserID = Convert.ToInt32(Session["MagicUser"])
                };
                context.qmLog.Add(LogRecord);
                context.SaveChanges();
            }

            return View();
        }

        /// <summary>
        /// Lists every schedule, active or not, along with services, segments and branches for
        /// lookup in the view.
        /// </summary>
        [IsLogged]
        public ActionResult ListSchedule()
        {

            var listAppointment = new List<qmAppointment>();

            using (EvneNoEntities context = new EvneNoEntities())
            {
                var listService = context.qmService.ToList();
                var listSegment = context.qmSegment.ToList();
                listAppointment = context.qmAppointment.ToList();
                var listBranch = context.qmBranch.ToList();
                ViewBag.Services = listService;
                ViewBag.Segments = listSegment;
                ViewBag.Branches = listBranch;
            }
            ViewBag.Schedule = listAppointment;

            return View();
        }

        /// <summary>
        /// Loads only the lookup lists the new-schedule form needs.
        /// </summary>
        [IsLogged]
        public ActionResult CreateSchedule()
        {
            using (EvneNoEntities context = new EvneNoEntities())
            {
                var listService = context.qmService.ToList();
                var listSegment = context.qmSegment.ToList();
                var listBranch = context.qmBranch.ToList();
                ViewBag.Services = listService;
                ViewBag.Segments = listSegment;
                ViewBag.Branches = listBranch;
            }

            return View();
        }

        /// <summary>
        /// Builds a new qmAppointment from the bound bosapp. SegmentID and BranchID come from the
        /// data_ form fields, and ServiceID comes from the chosen segment. The schedule is saved
        /// first, then its disabled dates.
        /// </summary>
        [IsLogged]
        [HttpPost]
        public ActionResult CreateSchedule(qmAppointment bosapp, FormCollection collection)
        {
            string branchid = collection.Get("data_BranchID");
            string segmentid = collection.Get("data_SegmentID");
            int SegmentID = Convert.ToInt32(segmentid);
            string DisabledDates = collection["lstDate"];

            using (EvneNoEntities context = new EvneNoEntities())
            {
                // An unknown segment id gives null here, and Segment.ServiceID in the initializer
                // below then throws before anything is saved.
                qmSegment Segment = context.qmSegment.Where(x => x.SegmentID == SegmentID).FirstOrDefault();

                qmAppointment newSchedule = new qmAppointment()
                {
                    ApointmentName = bosapp.ApointmentName,
                    AppointmentPerHour = bosapp.AppointmentPerHour,
                    AppointmentID = bosapp.AppointmentID,
                    BreakEnd = bosapp.BreakEnd,
                    BreakStart = bosapp.BreakStart,
                    EndDate = bosapp.EndDate,
                    CheckInTime = bosapp.CheckInTime,
                    IsActive = bosapp.IsActive,
                    SegmentID = SegmentID,
                    ServiceID = Segment.ServiceID,
                    BranchID = Convert.ToInt32(branchid),
                    StartDate = bosapp.StartDate,

                };

                if (newSchedule != null)
                {
                    context.qmAppointment.Add(newSchedule);
                    // The schedule is saved before its disabled dates, so each
                    // qmAppointmentDisable row can use newSchedule.AppointmentID as its
                    // ScheduleID.
                    context.SaveChanges();

                    if (DisabledDates != null)
                    {
                        // lstDate is a comma-separated list, and each piece goes through
                        // Convert.ToDateTime. An empty piece or unparsable text throws after the
                        // schedule is already saved, and any dates saved before it stay, since
                        // each date is saved on its own.
                        string[] Dates = DisabledDates.Split(',');

                        for (int i = 0; i < Dates.Count(); i++)
                        {
                            qmAppointmentDisable disabledDate = new qmAppointmentDisable()
                            {
                                ScheduleID = newSchedule.AppointmentID,
                                DisabledDate = Convert.ToDateTime(Dates[i])
                            };
                            context.qmAppointmentDisable.Add(disabledDate);
                            context.Entry(disabledDate).State = System.Data.Entity.EntityState.Added;
                            context.SaveChanges();
                        }

                    }
                }
            }

            using (EvneNoEntities context = new EvneNoEntities())
            {
                qmLog LogRecord = new qmLog()
                {
                    Action = "CREATE",
                    ActionDate = DateTime.Now,
                    TableName = "qmAppointmentSchedule",
                    UserID = Convert.ToInt32(Session["MagicUser"])
                };
                context.qmLog.Add(LogRecord);
                context.SaveChanges();
            }
            return RedirectToAction("ListSchedule", "Appointment");
        }

        /// <summary>
        /// Requires an anti-forgery token. It clears AppointmentID on every ticket of the schedule,
        /// removes the schedule's branch pairs, and then removes the schedule. All of this runs in
        /// one transaction that commits only after the last save. If an exception hits before
        /// Commit, the transaction is disposed uncommitted, and none of the intermediate saves
        /// persist.
        /// </summary>
        [IsLogged]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteSchedule(int AppointmentID)
        {
            try
            {
                using (EvneNoEntities context = new EvneNoEntities())
                using (var transaction = context.Database.BeginTransaction())
                {
                    // جهت برگشت بلیط های ایجاد شده دز نوبت دهی به حالت قبلی ایجاد شده خود

                    var listTicket = context.qmTicket.Where(x => x.AppointmentID == AppointmentID).ToList();

                    var listScheduleBranch = context.qmScheduleBranch.Where(x => x.AppointmentScheduleID == AppointmentID).ToList();





                    // Tickets are kept and only unlinked. They then no longer pass the
                    // AppointmentID filter in Index.
                    foreach (qmTicket ticket in listTicket)
                    {

                        ticket.AppointmentID = null;
                        context.Entry(ticket).State = System.Data.Entity.EntityState.Modified;
                        context.SaveChanges();
                    }

                    foreach (qmScheduleBranch branchPair in listScheduleBranch)
                    {
                        context.qmScheduleBranch.Remove(branchPair);
                        context.Entry(branchPair).State = System.Data.Entity.EntityState.Deleted;
                        context.SaveChanges();
                    }

                    // Find returns null for an unknown id, and Remove then throws, which is
                    // handled by the catch below.
                    var del = context.qmAppointment.Find(AppointmentID);
                    context.qmAppointment.Remove(del);
                    context.Entry(del).State = System.Data.Entity.EntityState.Deleted;
                    context.SaveChanges();
                    transaction.Commit();
                }

                // The log is written after Commit but still inside the try. So a failure while
                // logging redirects with err = 1 even though the delete itself is committed.
                using (EvneNoEntities context = new EvneNoEntities())
                {
                    qmLog LogRecord = new qmLog()
                    {
                        Action = "DELETE",
                        ActionDate = DateTime.Now,
                        TableName = "qmAppointment",
                        UserID = Convert.ToInt32(Session["MagicUser"])
                    };
                    context.qmLog.Add(LogRecord);
                    context.SaveChanges();
                }
            }
            catch (Exception)
            {
                // Any exception, including a missing schedule, sends the user back to the list
                // with err=1 instead of an error page.
                return RedirectToAction("ListSchedule", "Appointment", new { err = 1 });
            }
            return RedirectToAction("ListSchedule", "Appointment");
        }

        /// <summary>
        /// Loads one schedule, its disabled dates and the lookup lists for the edit form. For an
        /// unknown id, data is null.
        /// </summary>
        [IsLogged]
        public ActionResult EditSchedule(int AppointmentID)
        {
            using (EvneNoEntities context = new EvneNoEntities())
            {
                var data = context.qmAppointment.Find(AppointmentID);
                ViewBag.data = data;
                var services = context.qmService.ToList();
                ViewBag.services = services;
                var segments = context.qmSegment.ToList();
                ViewBag.segments = segments;
                var disables = context.qmAppointmentDisable.Where(x => x.ScheduleID == AppointmentID).ToList();
                ViewBag.disables = disables;
                var Branches = context.qmBranch.ToList();
                ViewBag.Branches = Branches;


            }

            return View();
        }

        [IsLogged]
        [HttpPost]
        public ActionResult EditSchedule(qmAppointment appointment, int AppointmentID, FormCollection collection)
        {
            using (EvneNoEntities context = new EvneNoEntities())
            {
                string branchid = collection.Get("data_BranchID");
                string segmentid = collection.Get("data_SegmentID");
                int SegmentID = Convert.ToInt32(segmentid);
                string DisabledDates = collection["lstDate"];

                // An unknown segment id gives null here, and segment.ServiceID below throws. Find
                // likewise returns null for an unknown AppointmentID, and the first assignment
                // throws.
                var segment = context.qmSegment.Where(x => x.SegmentID == SegmentID).FirstOrDefault();


                var schedule = context.qmAppointment.Find(AppointmentID);
                schedule.ApointmentName = appointment.ApointmentName;
                schedule.AppointmentID = AppointmentID;
                schedule.AppointmentPerHour = appointment.AppointmentPerHour;
                schedule.BreakEnd = appointment.BreakEnd;
                schedule.BreakStart = appointment.BreakStart;
                schedule.EndDate = appointment.EndDate;
                schedule.CheckInTime = appointment.CheckInTime;
                schedule.IsActive = appointment.IsActive;
                schedule.SegmentID = SegmentID;
                schedule.ServiceID = segment.ServiceID;
                schedule.BranchID = Convert.ToInt32(branchid);
                schedule.StartDate = appointment.StartDate;
                context.Entry(schedule).State = System.Data.Entity.EntityState.Modified;
                context.SaveChanges();



                //پاک کردن کل تاریخ هایی که قبلا مساورد اشغالی بوده
                var oldDates = context.qmAppointmentDisable.Where(x => x.ScheduleID == AppointmentID).ToList();

                // All old dates are deleted before the posted ones are added. So a missing lstDate
                // field clears every disabled date of the schedule.
                foreach (qmAppointmentDisable oldDate in oldDates)
                {
                    context.Entry(oldDate).State = System.Data.Entity.EntityState.Deleted;
                    context.qmAppointmentDisable.Remove(oldDate);
                    context.SaveChanges();
                }




                if (DisabledDates != null)
                {

                    // Uses the same comma-separated format as CreateSchedule. Each piece must
                    // parse with Convert.ToDateTime, or the loop throws after the old dates are
                    // already gone.
                    string[] Dates = DisabledDates.Split(',');

                    for (int i = 0; i < Dates.Count(); i++)
                    {
                        var disabledDate = new qmAppointmentDisable()
                        {
                            ScheduleID = AppointmentID,
                            DisabledDate = Convert.ToDateTime(Dates[i])
                        };

                        context.qmAppointmentDisable.Add(disabledDate);
                        context.Entry(disabledDate).State = System.Data.Entity.EntityState.Added;
                        context.SaveChanges();
                    }

                }

            }


            using (EvneNoEntities context = new EvneNoEntities())
            {
                qmLog LogRecord = new qmLog()
                {
                    Action = "UPDATE",
                    ActionDate = DateTime.Now,
                    TableName = "qmAppointmentSchedule",
                    UserID = Convert.ToInt32(Session["MagicUser"])
                };
                context.qmLog.Add(LogRecord);
                context.SaveChanges();
            }
            return RedirectToAction("ListSchedule", "Appointment");
        }

        /// <summary>
        /// Loads all schedules, pairs and branches so the view can show which branches each
        /// schedule is attached to.
        /// </summary>
        [IsLogged]
        public ActionResult ListBranchPairs()
        {

            List<qmAppointment> Schedules = new List<qmAppointment>();
            List<qmScheduleBranch> Pairs = new List<qmScheduleBranch>();
            List<qmBranch> Branches = new List<qmBranch>();

            using (EvneNoEntities context = new EvneNoEntities())
            {
                Schedules = context.qmAppointment.ToList();
                Pairs = context.qmScheduleBranch.ToList();
                Branches = context.qmBranch.ToList();
            }

            ViewBag.Schedules = Schedules;
            ViewBag.Pairs = Pairs;
            ViewBag.Branches = Branches;


            return View();
        }

        /// <summary>
        /// PairID is used as a schedule id here. It selects one qmAppointment and every
        /// qmScheduleBranch row linked to it.
        /// </summary>
        [IsLogged]
        public ActionResult EditPair(int PairID)
        {
            qmAppointment Schedule = new qmAppointment();
            List<qmScheduleBranch> Pairs = new List<qmScheduleBranch>();
            List<qmBranch> Branches = new List<qmBranch>();

            using (EvneNoEntities context = new EvneNoEntities())
            {
                Schedule = context.qmAppointment.Where(x => x.AppointmentID == PairID).FirstOrDefault();
                Pairs = context.qmScheduleBranch.Where(x => x.AppointmentScheduleID == PairID).ToList();
                Branches = context.qmBranch.ToList();
            }

            ViewBag.Schedule = Schedule;
            ViewBag.Pairs = Pairs;
            ViewBag.Branches = Branches;

            return View();
        }

        /// <summary>
        /// Each call adds one new qmScheduleBranch row for the given branch and schedule, then logs
        /// the insert.
        /// </summary>
        [IsLogged]
        public ActionResult AddPair(int BranchID, int ScheduleID)
        {
            qmScheduleBranch Added = new qmScheduleBranch
            {
                BranchID = BranchID,
                AppointmentScheduleID = ScheduleID
            };
            List<qmBranch> Branches = new List<qmBranch>();

            using (EvneNoEntities context = new EvneNoEntities())
            {
                context.qmScheduleBranch.Add(Added);
                Branches = context.qmBranch.ToList();
                context.SaveChanges();
            }

            using (EvneNoEntities context = new EvneNoEntities())
            {
                qmLog LogRecord = new qmLog()
                {
                    Action = "INSERT",
                    ActionDate = DateTime.Now,
                    TableName = "qmScheduleBranch",
                    UserID = Convert.ToInt32(Session["MagicUser"])
                };
                context.qmLog.Add(LogRecord);
                context.SaveChanges();
            }
            // Added keeps the values it was built with after its context is disposed, and is
            // handed to the view along with the branch list.
            ViewBag.Added = Added;
            ViewBag.Branches = Branches;

            return View();
        }

        /// <summary>
        /// SaveChanges returns the number of entries written. A count above zero shows the
        /// confirmation view, otherwise the user goes to the schedule list. An unknown PairID gives
        /// null, and Remove throws before that check is reached.
        /// </summary>
        [IsLogged]
        public ActionResult RemovePair(int PairID)
        {
            int removed = 0;

            using (EvneNoEntities context = new EvneNoEntities())
            {
                var del = context.qmScheduleBranch.Where(x => x.ScheduleBranchID == PairID).FirstOrDefault();
                context.qmScheduleBranch.Remove(del);
                context.Entry(del).State = System.Data.Entity.EntityState.Deleted;
                removed = context.SaveChanges();
            }
            // The log row is written before the count is checked, so it is recorded whatever
            // SaveChanges returned.
            using (EvneNoEntities context = new EvneNoEntities())
            {
                qmLog LogRecord = new qmLog()
                {
                    Action = "DELETE",
                    ActionDate = DateTime.Now,
                    TableName = "qmScheduleBranch",
                    UserID = Convert.ToInt32(Session["MagicUser"])
                };
                context.qmLog.Add(LogRecord);
                context.SaveChanges();
            }
            if (removed > 0)
            {
                return View();
            }
            else
            {

                return RedirectToAction("ListSchedule", "Appointment");
            }
        }
    }
}
