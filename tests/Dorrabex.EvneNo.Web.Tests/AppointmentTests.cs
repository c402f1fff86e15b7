/*
 * Drives the appointment pages through the Site harness and checks both the rendered HTML and the
 * rows left in EvneNoEntities. MakeSchedule builds on HomeTests.MakeBranch to give a branch,
 * service and segment with a prefix and start number 100, a customer and a schedule of 4 slots an
 * hour, and Booking turns its id array into the posted booking form. Each test runs inside Run,
 * acts through Site.Get or Site.Post, whose pages give a Body and a Redirect, then opens a new
 * context to assert on tickets, schedules, pairs and qmLog.
 */
using Dorrabex.EvneNo.Web.Controllers;
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.Tests.Harness;
using System;
using System.Linq;
using System.Web.Mvc;
using Xunit;

namespace Dorrabex.EvneNo.Web.Tests
{
    public class AppointmentTests : WebTest
    {
        /// <summary>A branch, service, segment (prefix, numbers from 100), customer and an active
        /// schedule of 4 slots an hour from 09:00 to 17:00; returns branch, schedule, customer, segment ids.</summary>
        internal static int[] MakeSchedule(string name, string prefix)
        {
            // MakeBranch's array is read as branch id at 0, service id at 1 and segment id at 2;
            // the segment is then found by its key and given the prefix and start number that the
            // expected ticket numbers build on.
            int[] b = HomeTests.MakeBranch(name);
            using (var db = new EvneNoEntities())
            {
                var segment = db.qmSegment.Find(b[2]);
                segment.SegmentPrefix = prefix;
                segment.TicketStartNumber = 100;
                var customer = new qmCustomer { Name = name, Surname = "Customer" };
                db.qmCustomer.Add(customer);
                // With 4 slots an hour the tests expect 15-minute slots counted from 09:00; the
                // dates run from today 09:00 to 30 days on at 17:00, which covers the bookings
                // made today, 2 days and 3 days ahead.
                var schedule = new qmAppointment { ApointmentName = name + " schedule", BranchID = b[0], ServiceID = b[1], SegmentID = b[2], AppointmentPerHour = 4, IsActive = true,
                    StartDate = DateTime.Today.AddHours(9), EndDate = DateTime.Today.AddDays(30).AddHours(17), CheckInTime = DateTime.Today.AddHours(9) };
                db.qmAppointment.Add(schedule);
                // SaveChanges fills in the generated CustomerID and AppointmentID that go into the
                // returned array.
                db.SaveChanges();
                // Positions are branch, schedule, customer, segment, then the service id b[1] at
                // index 4; every caller reads the array by these positions.
                return new[] { b[0], schedule.AppointmentID, customer.CustomerID, b[2], b[1] };
            }
        }

        internal static FormCollection Booking(int[] s, DateTime when)
        {
            // Site.Form takes alternating field names and values; the slot is written as
            // yyyy-MM-dd HH:mm, and the fixed note lets the tests find it again on each ticket.
            return new FormCollection(Site.Form("BranchCreate", s[0].ToString(), "AppointmentCreate", s[1].ToString(), "DateTimeCreate", when.ToString("yyyy-MM-dd HH:mm"),
                "CustomerCreate", s[2].ToString(), "ATRCreate", "0", "NoteCreate", "booked by test"));
        }

        [Fact]
        public void BookingTwoSlotsCreatesUnprintedTicketsNumberedBySlotAndTheCalendarListsThem()
        {
            Run(() =>
            {
                int[] s = MakeSchedule("Book", "R");
                DateTime day = DateTime.Today.AddDays(2);
                string date = day.ToString("yyyy-MM-dd");

                // The GET form is expected to come back with the requested date and time joined
                // into one value and the schedule preselected under its name.
                var form = Site.Get<AppointmentController>(c => c.CreateAppointment(date, "09:30", s[0], s[1]), "/Appointment/CreateAppointment");
                Assert.Contains("name=\"DateTimeCreate\" value=\"" + date + " 09:30\"", form.Body);
                Assert.Contains("<option value=\"" + s[1] + "\" selected=\"selected\">Book schedule</option>", form.Body);

                // 09:00 and 09:30 are slot indexes 0 and 2 from 09:00 at 15 minutes a slot, so
                // with start number 100 the expected tickets are 100 and 102.
                var first = Booking(s, day.AddHours(9));
                var second = Booking(s, day.AddHours(9).AddMinutes(30));
                var page1 = Site.Post<AppointmentController>(c => c.CreateAppointment(first), "/Appointment/CreateAppointment", first);
                var page2 = Site.Post<AppointmentController>(c => c.CreateAppointment(second), "/Appointment/CreateAppointment", second);
                Assert.Contains("The appointment is booked.", page1.Body);
                Assert.Contains("The appointment is booked.", page2.Body);

                using (var db = new EvneNoEntities())
                {
                    // The id is copied into a local because LINQ to Entities cannot translate an
                    // array index such as s[1] inside the query.
                    int scheduleId = s[1];
                    var tickets = db.qmTicket.Where(t => t.AppointmentID == scheduleId).OrderBy(t => t.TicketNumber).ToList();
                    Assert.Equal(2, tickets.Count);
                    Assert.Equal(new int?[] { 100, 102 }, tickets.Select(t => t.TicketNumber).ToArray());
                    // Each ticket's PrintTime is expected to hold the booked slot time, in the
                    // same order as the ticket numbers.
                    Assert.Equal(new[] { day.AddHours(9), day.AddHours(9).AddMinutes(30) }, tickets.Select(t => t.PrintTime).ToArray());
                    // Booked tickets are expected to be unprinted and to carry the prefix, branch,
                    // segment, service, customer and note from the schedule and the form.
                    Assert.All(tickets, t =>
                    {
                        Assert.False(t.IsPrinted);
                        Assert.Equal("R", t.TicketPrefix);
                        Assert.Equal(s[0], t.BranchID);
                        Assert.Equal(s[3], t.SegmentID);
                        Assert.Equal(s[4], t.ServiceID);
                        Assert.Equal(s[2], t.CustomerID);
                        Assert.Equal("booked by test", t.TicketNote);
                    });
                    // The booking is logged as an INSERT under the table name qmAppointment, not
                    // qmTicket.
                    Assert.Contains(db.qmLog.ToList(), log => log.Action == "INSERT" && log.TableName == "qmAppointment");
                }

                // The calendar is chosen by date, branch and schedule; each ticket shows as prefix
                // plus number and its customer as name then surname.
                var calendarForm = new FormCollection(Site.Form("Selected", date, "Branch", s[0].ToString(), "Appointment", s[1].ToString()));
                var calendar = Site.Post<AppointmentController>(c => c.Index(calendarForm), "/Appointment/Index", calendarForm);
                Assert.Contains("<td>R100</td>", calendar.Body);
                Assert.Contains("<td>R102</td>", calendar.Body);
                Assert.Contains("<td>Book Customer</td>", calendar.Body);
                Assert.Contains("Appointments of " + date + " at Book", calendar.Body);
                // Without a posted form the calendar is expected to show today's date.
                Assert.Contains("Appointments of " + DateTime.Today.ToString("yyyy-MM-dd"), Site.Get<AppointmentController>(c => c.Index(), "/Appointment/Index").Body);
            });
        }

        [Fact]
        public void BookingATakenSlotIsRefused()
        {
            Run(() =>
            {
                int[] s = MakeSchedule("Taken", "T");
                DateTime when = DateTime.Today.AddDays(3).AddHours(10).AddMinutes(15);
                var booking = Booking(s, when);
                Site.Post<AppointmentController>(c => c.CreateAppointment(booking), "/Appointment/CreateAppointment", booking);
                // The same form is posted a second time for the slot the first post already took.
                var again = Site.Post<AppointmentController>(c => c.CreateAppointment(booking), "/Appointment/CreateAppointment", booking);
                Assert.Contains("This slot is already booked.", again.Body);
                using (var db = new EvneNoEntities())
                {
                    int scheduleId = s[1];
                    // Single also fails if the refused post had added a second ticket; 10:15 is 75
                    // minutes after 09:00, slot index 5, so the kept ticket is 105.
                    Assert.Equal(105, db.qmTicket.Single(t => t.AppointmentID == scheduleId).TicketNumber);
                }
            });
        }

        [Fact]
        public void CancellingABookingMarksItAndTheCalendarDropsIt()
        {
            Run(() =>
            {
                int[] s = MakeSchedule("Cancel", "C");
                DateTime today = DateTime.Today;
                // 11:00 is 120 minutes after 09:00, slot index 8, so the ticket shows as C108.
                var booking = Booking(s, today.AddHours(11));
                Site.Post<AppointmentController>(c => c.CreateAppointment(booking), "/Appointment/CreateAppointment", booking);
                int ticketId;
                using (var db = new EvneNoEntities())
                {
                    int scheduleId = s[1];
                    ticketId = db.qmTicket.Single(t => t.AppointmentID == scheduleId).TicketID;
                }

                var calendarForm = new FormCollection(Site.Form("Selected", today.ToString("yyyy-MM-dd"), "Branch", s[0].ToString(), "Appointment", s[1].ToString()));
                var calendar = Site.Post<AppointmentController>(c => c.Index(calendarForm), "/Appointment/Index", calendarForm);
                Assert.Contains("<td>C108</td>", calendar.Body);

                // Cancelling is a GET by ticket id and is expected to keep the row, marking it
                // NoShow, setting EndTime and replacing its note.
                var page = Site.Get<AppointmentController>(c => c.CancelAppointment(ticketId), "/Appointment/CancelAppointment");
                Assert.Contains("The appointment ticket is cancelled.", page.Body);
                using (var db = new EvneNoEntities())
                {
                    var ticket = db.qmTicket.Find(ticketId);
                    Assert.True(ticket.NoShow);
                    Assert.NotNull(ticket.EndTime);
                    Assert.Equal("CANCELLED BY APPOINTMENT SERVICE", ticket.TicketNote);
                    Assert.Contains(db.qmLog.ToList(), log => log.Action == "CANCEL" && log.TableName == "qmAppointment");
                }
                // After cancelling, the ticket leaves the calendar while the schedule's slot table
                // is still rendered.
                calendar = Site.Post<AppointmentController>(c => c.Index(calendarForm), "/Appointment/Index", calendarForm);
                Assert.DoesNotContain("<td>C108</td>", calendar.Body);
                Assert.Contains("<h3>Slots of Cancel schedule</h3>", calendar.Body);
            });
        }

        [Fact]
        public void ScheduleIsCreatedEditedWithItsDisabledDatesAndDeleted()
        {
            Run(() =>
            {
                // A second branch lets the edit below move the schedule from one branch to
                // another.
                int[] b = HomeTests.MakeBranch("Sched");
                int[] b2 = HomeTests.MakeBranch("Sched Two");
                var create = Site.Get<AppointmentController>(c => c.CreateSchedule(), "/Appointment/CreateSchedule");
                Assert.Contains("name=\"data_SegmentID\"", create.Body);

                // lstDate is given twice, so both dates reach the action under one key; the branch
                // and segment travel as data_ fields and no service id is posted.
                var form = Site.Form("ApointmentName", "Morning desk", "data_BranchID", b[0].ToString(), "data_SegmentID", b[2].ToString(),
                    "StartDate", "2026-03-01 08:00", "EndDate", "2026-04-01 12:00", "CheckInTime", "2026-03-01 08:00", "AppointmentPerHour", "6", "IsActive", "true",
                    "lstDate", "2026-03-08", "lstDate", "2026-03-15");
                // The action is called directly with a model, so this object mirrors the posted
                // fields; branch and segment are present only in the form.
                var posted = new qmAppointment { ApointmentName = "Morning desk", StartDate = new DateTime(2026, 3, 1, 8, 0, 0), EndDate = new DateTime(2026, 4, 1, 12, 0, 0),
                    CheckInTime = new DateTime(2026, 3, 1, 8, 0, 0), AppointmentPerHour = 6, IsActive = true };
                var page = Site.Post<AppointmentController>(c => c.CreateSchedule(posted, new FormCollection(form)), "/Appointment/CreateSchedule", form);
                Assert.Equal("/Appointment/ListSchedule", page.Redirect);

                int id;
                using (var db = new EvneNoEntities())
                {
                    var schedule = db.qmAppointment.Single(a => a.ApointmentName == "Morning desk");
                    id = schedule.AppointmentID;
                    Assert.Equal(b[0], schedule.BranchID);
                    // The stored ServiceID is expected to be MakeBranch's service b[1], though
                    // only the segment was posted.
                    Assert.Equal(b[1], schedule.ServiceID);
                    Assert.Equal(new[] { new DateTime(2026, 3, 8), new DateTime(2026, 3, 15) },
                        db.qmAppointmentDisable.Where(d => d.ScheduleID == id).OrderBy(d => d.DisabledDate).Select(d => d.DisabledDate).ToArray());
                }
                var list = Site.Get<AppointmentController>(c => c.ListSchedule(), "/Appointment/ListSchedule");
                Assert.Contains("<td>Morning desk</td>", list.Body);
                // Deleting is offered as a POST form carrying the anti-forgery token, not as a
                // link.
                Assert.Contains("<form method=\"post\" action=\"/Appointment/DeleteSchedule\"", list.Body);
                Assert.Contains("__RequestVerificationToken", list.Body);
                var edit = Site.Get<AppointmentController>(c => c.EditSchedule(id), "/Appointment/EditSchedule");
                // The edit page lists the stored disabled dates as selected options.
                Assert.Contains("<option value=\"2026-03-15\" selected=\"selected\">", edit.Body);

                // The edit moves the schedule to the second branch and posts a single disabled
                // date, which is expected to replace both earlier ones.
                form = Site.Form("AppointmentID", id.ToString(), "ApointmentName", "Afternoon desk", "data_BranchID", b2[0].ToString(), "data_SegmentID", b2[2].ToString(),
                    "StartDate", "2026-03-01 13:00", "EndDate", "2026-04-01 17:00", "CheckInTime", "2026-03-01 13:00", "AppointmentPerHour", "3", "IsActive", "true", "lstDate", "2026-03-22");
                posted = new qmAppointment { ApointmentName = "Afternoon desk", StartDate = new DateTime(2026, 3, 1, 13, 0, 0), EndDate = new DateTime(2026, 4, 1, 17, 0, 0),
                    CheckInTime = new DateTime(2026, 3, 1, 13, 0, 0), AppointmentPerHour = 3, IsActive = true };
                page = Site.Post<AppointmentController>(c => c.EditSchedule(posted, id, new FormCollection(form)), "/Appointment/EditSchedule", form);
                Assert.Equal("/Appointment/ListSchedule", page.Redirect);

                int ticketId;
                using (var db = new EvneNoEntities())
                {
                    var schedule = db.qmAppointment.Find(id);
                    Assert.Equal("Afternoon desk", schedule.ApointmentName);
                    Assert.Equal(b2[0], schedule.BranchID);
                    Assert.Equal(b2[1], schedule.ServiceID);
                    Assert.Equal(3, schedule.AppointmentPerHour);
                    Assert.Equal(new[] { new DateTime(2026, 3, 22) }, db.qmAppointmentDisable.Where(d => d.ScheduleID == id).Select(d => d.DisabledDate).ToArray());
                    // A ticket and a branch pair that point at the schedule are added, so the
                    // delete has to handle rows that refer to it.
                    var ticket = new qmTicket { BranchID = b2[0], ServiceID = b2[1], SegmentID = b2[2], AppointmentID = id, PrintTime = new DateTime(2026, 3, 2, 13, 0, 0) };
                    db.qmTicket.Add(ticket);
                    db.qmScheduleBranch.Add(new qmScheduleBranch { AppointmentScheduleID = id, BranchID = b[0] });
                    db.SaveChanges();
                    ticketId = ticket.TicketID;
                }

                form = Site.Form("AppointmentID", id.ToString());
                page = Site.Post<AppointmentController>(c => c.DeleteSchedule(id), "/Appointment/DeleteSchedule", form);
                Assert.Equal("/Appointment/ListSchedule", page.Redirect);
                // Deleting the same id again, now that it no longer exists, is expected to
                // redirect with err=1.
                page = Site.Post<AppointmentController>(c => c.DeleteSchedule(id), "/Appointment/DeleteSchedule", form);
                Assert.Equal("/Appointment/ListSchedule?err=1", page.Redirect);
                using (var db = new EvneNoEntities())
                {
                    Assert.Null(db.qmAppointment.Find(id));
                    // The schedule's ticket is expected to survive with its AppointmentID cleared,
                    // while its branch pairs are removed.
                    Assert.Null(db.qmTicket.Find(ticketId).AppointmentID);
                    Assert.False(db.qmScheduleBranch.Any(p => p.AppointmentScheduleID == id));
                    Assert.Contains(db.qmLog.ToList(), log => log.Action == "DELETE" && log.TableName == "qmAppointment");
                }
            });
        }

        [Fact]
        public void BranchPairsAreAddedListedAndRemoved()
        {
            Run(() =>
            {
                int[] s = MakeSchedule("Pair", "P");
                int[] other = HomeTests.MakeBranch("Pair Other");
                // Plain int locals keep array indexing out of the query below.
                int scheduleId = s[1];
                int branchId = other[0];
                // AddPair is a GET by branch and schedule ids and confirms with the branch name
                // and the schedule number.
                var added = Site.Get<AppointmentController>(c => c.AddPair(branchId, scheduleId), "/Appointment/AddPair");
                Assert.Contains("Branch Pair Other is paired with schedule #" + scheduleId, added.Body);

                int pairId;
                using (var db = new EvneNoEntities())
                    pairId = db.qmScheduleBranch.Single(p => p.AppointmentScheduleID == scheduleId && p.BranchID == branchId).ScheduleBranchID;
                var list = Site.Get<AppointmentController>(c => c.ListBranchPairs(), "/Appointment/ListBranchPairs");
                // The list links removal by the pair's own ScheduleBranchID, and EditPair titles
                // the page with the schedule name MakeSchedule gave it.
                Assert.Contains("RemovePair?PairID=" + pairId, list.Body);
                var edit = Site.Get<AppointmentController>(c => c.EditPair(scheduleId), "/Appointment/EditPair");
                Assert.Contains("<h2>Branches of Pair schedule</h2>", edit.Body);
                Assert.Contains("<td>Pair Other</td>", edit.Body);

                // Removal deletes the qmScheduleBranch row and logs the delete under that table
                // name.
                var removed = Site.Get<AppointmentController>(c => c.RemovePair(pairId), "/Appointment/RemovePair");
                Assert.Contains("The schedule / branch pair is removed.", removed.Body);
                using (var db = new EvneNoEntities())
                {
                    Assert.Null(db.qmScheduleBranch.Find(pairId));
                    Assert.Contains(db.qmLog.ToList(), log => log.Action == "DELETE" && log.TableName == "qmScheduleBranch");
                }
            });
        }
    }
}
