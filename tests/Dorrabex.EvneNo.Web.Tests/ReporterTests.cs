/*
 * Checks each report the Reporter produces by reading the exported CSV back. MakePlace builds one
 * branch with its clerk, service, segment and desk, and Ticket makes tickets printed at Day with
 * call and end offsets in seconds. Report posts the generate form for a report name and branch
 * list. Rows turns the body into rows keyed by the header line, and Row picks the single row a
 * test asserts on. Most times come out as hours:minutes:seconds without padding: a ticket called
 * after 150 seconds and ended after 600 gives waiting 0:2:30, process 0:7:30 and operation 0:10:0.
 */
using Dorrabex.EvneNo.Web.Controllers;
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.Tests.Harness;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Mvc;
using Xunit;

namespace Dorrabex.EvneNo.Web.Tests
{
    /// <summary>
    /// Reporter: the report form and the ReportViewer exports. The renderer is the stand-in of
    /// stubs/ReportViewer, which writes the report's data table as CSV, so each test reads the
    /// rows of that file. BranchBased lists every branch; one with no user shows "n/a".
    /// </summary>
    public class ReporterTests : WebTest
    {
        /// <summary>The rows one test makes: a branch with its clerk, service, segment and desk.</summary>
        private class Place
        {
            /// <summary>
            /// Ids of the rows MakePlace saved, used to build tickets and to pick branches and rows
            /// in a report.
            /// </summary>
            public int Branch, User, Service, Segment, Terminal;
        }

        /// <summary>
        /// Every ticket's print time; the call and end offsets given to Ticket are counted from it,
        /// and the report period is taken from the same day.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2024, 3, 5, 9, 0, 0);

        /// <summary>
        /// Saves in three steps because the user and service need the branch's generated id and the
        /// segment needs the service's. A null terminalNumber makes a desk with no number.
        /// </summary>
        private static Place MakePlace(string tag, int? terminalNumber)
        {
            using (var db = new EvneNoEntities())
            {
                var branch = db.qmBranch.Add(new qmBranch { BranchName = tag + " Branch", BranchCode = tag, CreationDate = DateTime.Now });
                db.SaveChanges();
                var user = db.qmUser.Add(new qmUser { FullName = tag + " Clerk", Username = tag.ToLower(), BranchID = branch.BranchID, CorporateNumber = tag + "-7", UserRoleID = 1, CreationDate = DateTime.Now });
                var service = db.qmService.Add(new qmService { ServiceName = tag + " Service", ServicePrefix = "A", BranchID = branch.BranchID });
                db.SaveChanges();
                var segment = db.qmSegment.Add(new qmSegment { SegmentName = tag + " Segment", SegmentPrefix = "A", ServiceID = service.ServiceID });
                var terminal = db.qmTerminal.Add(new qmTerminal { TerminalName = tag + " Desk", TerminalNumber = terminalNumber, BranchID = branch.BranchID });
                db.SaveChanges();
                return new Place { Branch = branch.BranchID, User = user.UserID, Service = service.ServiceID, Segment = segment.SegmentID, Terminal = terminal.TerminalID };
            }
        }

        /// <summary>A ticket of the place printed at Day, called after callSec and ended after endSec (null: not).</summary>
        private static qmTicket Ticket(Place p, int number, int? callSec, int? endSec)
        {
            // A null call offset also leaves the desk and clerk unset, so an uncalled ticket has
            // no CalledTerminalID or CalledUserID. ReservedUserID 1 appears as "Administrator" in
            // the reports.
            return new qmTicket
            {
                BranchID = p.Branch, ServiceID = p.Service, SegmentID = p.Segment, TicketPrefix = "A", TicketNumber = number,
                PrintTime = Day,
                CallingTime = callSec == null ? (DateTime?)null : Day.AddSeconds(callSec.Value),
                EndTime = endSec == null ? (DateTime?)null : Day.AddSeconds(endSec.Value),
                CalledTerminalID = callSec == null ? (int?)null : p.Terminal,
                CalledUserID = callSec == null ? (int?)null : p.User,
                ReservedUserID = 1
            };
        }

        /// <summary>
        /// Customer "0" is the value for reports that pick no customer. branches is the lstBranch
        /// field, here one branch id.
        /// </summary>
        private static Page Report(string report, string branches, string customer = "0")
        {
            // One day, as the form's date-and-time fields give it: Day's tickets are printed at 09:00.
            var form = Site.Form("lstBranch", branches, "lstReport", report, "lstFormat", "PDF", "startDate", "2024-03-05T00:00",
                "endDate", "2024-03-05T23:59", "signUser", "Signer", "signDescription", "Checked", "lstCustomer", customer);
            return Site.Post<ReporterController>(c => c.GenerateReport(new FormCollection(form)), "/Reporter/GenerateReport", form);
        }

        /// <summary>The CSV lines of the file as rows of column name → value (quotes undone).</summary>
        private static List<Dictionary<string, string>> Rows(string csv)
        {
            // lines gathers each finished line as its list of fields, line and field collect the
            // current ones, and quoted tracks being inside double quotes.
            var lines = new List<List<string>>();
            var line = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < csv.Length; i++)
            {
                char ch = csv[i];
                if (quoted)
                {
                    // Inside quotes, a doubled quote is one literal quote and a single quote ends
                    // the quoting; commas and line breaks inside quotes stay in the field.
                    if (ch == '"' && i + 1 < csv.Length && csv[i + 1] == '"') { field.Append('"'); i++; }
                    else if (ch == '"') quoted = false;
                    else field.Append(ch);
                }
                else if (ch == '"') quoted = true;
                else if (ch == ',') { line.Add(field.ToString()); field.Clear(); }
                else if (ch == '\r' && i + 1 < csv.Length && csv[i + 1] == '\n')
                {
                    // A line ends only at CRLF, and a bare LF is kept in the field, which is how
                    // Comments can hold "good\nfast\n". Text after the last CRLF is never added,
                    // so the body must end with CRLF.
                    line.Add(field.ToString()); field.Clear(); i++;
                    lines.Add(line); line = new List<string>();
                }
                else field.Append(ch);
            }
            var rows = new List<Dictionary<string, string>>();
            for (int r = 1; r < lines.Count; r++)
            {
                var row = new Dictionary<string, string>();
                for (int c = 0; c < lines[0].Count; c++)
                    row[lines[0][c]] = lines[r][c];
                rows.Add(row);
            }
            return rows;
        }

        private static Dictionary<string, string> Row(Page page, string column, string value)
        {
            // Also checks the export came back as CSV. It fails with the whole body shown when the
            // column has no match or more than one.
            Assert.Equal("text/csv", page.Context.Response.ContentType);
            var rows = Rows(page.Body).Where(r => r[column] == value).ToList();
            Assert.True(rows.Count == 1, "expected one row with " + column + " = " + value + " in:\n" + page.Body);
            return rows[0];
        }

        [Fact]
        public void FormOffersTheUsersBranchesAndTheCustomers()
        {
            Run(() =>
            {
                var mine = MakePlace("Form", 1);
                MakePlace("Other", 1);
                using (var db = new EvneNoEntities())
                {
                    // Only the first branch is linked to user 1 through qmUserBranch, so the form
                    // must offer it and hide Other Branch.
                    db.qmUserBranch.Add(new qmUserBranch { UserID = 1, BranchID = mine.Branch, CreatedUserID = 1, CreationDate = DateTime.Now });
                    db.qmCustomer.Add(new qmCustomer { Name = "Formcustomer", Surname = "Lee" });
                    db.SaveChanges();
                }
                var page = Site.Get<ReporterController>(c => c.Index(), "/Reporter/Index");
                Assert.Contains("action=\"/Reporter/GenerateReport\"", page.Body);
                Assert.Contains("<option value=\"" + mine.Branch + "\">Form Branch</option>", page.Body);
                Assert.DoesNotContain("Other Branch", page.Body);
                Assert.Contains("Formcustomer Lee", page.Body);
                foreach (var name in new[] { "lstBranch", "lstReport", "lstFormat", "startDate", "endDate", "signUser", "signDescription", "lstCustomer" })
                    Assert.Contains("name=\"" + name + "\"", page.Body);
                // The end field is a datetime-local input, matching the date-and-time form of the
                // values Report posts.
                Assert.Contains("type=\"datetime-local\" name=\"endDate\"", page.Body);
            });
        }

        [Fact]
        public void DetailedTicketListsEachTicketOfTheChosenBranches()
        {
            Run(() =>
            {
                var p = MakePlace("Detail", 7);
                var elsewhere = MakePlace("Elsewhere", 8);
                using (var db = new EvneNoEntities())
                {
                    var served = db.qmTicket.Add(Ticket(p, 1, 150, 600));
                    db.qmTicket.Add(Ticket(p, 2, null, null));
                    db.qmTicket.Add(Ticket(elsewhere, 3, 150, 600));
                    db.SaveChanges();
                    // The served ticket gets one qmTransfer row and one qmTransferService row,
                    // which together make TransferCount 2.
                    db.qmTransfer.Add(new qmTransfer { TicketID = served.TicketID, TerminalID = p.Terminal, TransferTime = new TimeSpan(9, 5, 0) });
                    db.qmTransferService.Add(new qmTransferService { TicketID = served.TicketID, TerminalID = p.Terminal, TransferTime = new TimeSpan(9, 6, 0) });
                    db.SaveChanges();
                }
                var page = Report("DetailedTicket", p.Branch.ToString());
                // Two rows: tickets 1 and 2 of the chosen branch. Elsewhere's ticket 3 is left
                // out.
                Assert.Equal(2, Rows(page.Body).Count);
                var row = Row(page, "TicketNumber", "A 1");
                Assert.Equal("Detail Branch", row["BranchName"]);
                Assert.Equal("Detail Service", row["ServiceName"]);
                Assert.Equal("Detail Segment", row["SegmentName"]);
                Assert.Equal("7", row["TerminalNumber"]);
                Assert.Equal("Detail Clerk", row["CalledUser"]);
                // 150 s to the call is 0:2:30, 450 s from call to end is 0:7:30, and 600 s from
                // print to end is 0:10:0.
                Assert.Equal("0:2:30", row["WaitingTime"]);
                Assert.Equal("0:7:30", row["ProcessTime"]);
                Assert.Equal("0:10:0", row["OperationTime"]);
                Assert.Equal("2", row["TransferCount"]);
                Assert.Equal("Administrator", row["ReportOperator"]);
                Assert.Equal("Signer", row["SignUser"]);
                Assert.Equal("Checked", row["SignDescription"]);
                Assert.Equal("EvneNo", row["PlaceName"]);
                // The period is Day's short date at both ends because the form's start and end
                // fall on the same day.
                Assert.Equal(Day.ToShortDateString() + " - " + Day.ToShortDateString(), row["Period"]);
                row = Row(page, "TicketNumber", "A 2");
                // The uncalled ticket shows 0 for the desk number, n/a for the clerk and calling
                // time, and 0:0:0 waiting.
                Assert.Equal("0", row["TerminalNumber"]);
                Assert.Equal("n/a", row["CalledUser"]);
                Assert.Equal("n/a", row["CallingTime"]);
                Assert.Equal("0:0:0", row["WaitingTime"]);
                using (var db = new EvneNoEntities())
                    Assert.Contains(db.qmLog.ToList(), l => l.Action == "TOUCH" && l.TableName == "qmReport (DetailedTicket)" && l.UserID == 1);
            });
        }

        [Fact]
        public void DetailedTicketLeavesTheNumberEmptyForADeskWithoutOne()
        {
            Run(() =>
            {
                var p = MakePlace("Nonumber", null);
                using (var db = new EvneNoEntities())
                {
                    db.qmTicket.Add(Ticket(p, 1, 150, 600));
                    db.SaveChanges();
                }
                var row = Row(Report("DetailedTicket", p.Branch.ToString()), "BranchName", "Nonumber Branch");
                // A called ticket at a desk whose TerminalNumber is null gets an empty cell,
                // unlike the 0 shown for an uncalled ticket.
                Assert.Equal("", row["TerminalNumber"]);
                Assert.Equal("Nonumber Clerk", row["CalledUser"]);
            });
        }

        [Fact]
        public void ServiceBasedCountsAndTimesTheTicketsOfEachService()
        {
            Run(() =>
            {
                var p = MakePlace("Svc", 1);
                using (var db = new EvneNoEntities())
                {
                    var recalled = Ticket(p, 1, 150, 600);
                    // RecallCount 2 still adds only one to RecalledCount, which counts tickets.
                    // Ticket 3, never called, is the one unserved ticket.
                    recalled.RecallCount = 2;
                    db.qmTicket.Add(recalled);
                    var moved = Ticket(p, 2, 90, 300);
                    moved.ReterminateCount = 1;
                    db.qmTicket.Add(moved);
                    db.qmTicket.Add(Ticket(p, 3, null, null));
                    db.SaveChanges();
                }
                // Running as the clerk makes ReportOperator the clerk's full name.
                Site.User = p.User;
                var page = Report("ServiceBased", p.Branch.ToString());
                Site.User = 1;
                var row = Row(page, "ServiceName", "Svc Service");
                Assert.Equal("1", row["RecalledCount"]);
                Assert.Equal("1", row["UnservedCount"]);
                Assert.Equal("1", row["ReterminatedCount"]);
                Assert.Equal("0", row["ReterminatedToBranchCount"]);
                // Waits of 90 and 150 s give min 0:1:30, max 0:2:30 and an average of 120 s,
                // 0:2:0. Process times of 210 and 450 s average 330 s, 0:5:30, and operation times
                // of 300 and 600 s average 450 s, 0:7:30.
                Assert.Equal("0:1:30", row["MinWaitingTime"]);
                Assert.Equal("0:2:30", row["MaxWaitingTime"]);
                Assert.Equal("0:2:0", row["AvgWaitingTime"]);
                Assert.Equal("0:3:30", row["MinProcessTime"]);
                Assert.Equal("0:7:30", row["MaxProcessTime"]);
                Assert.Equal("0:5:30", row["AvgProcessTime"]);
                Assert.Equal("0:5:0", row["MinOperationTime"]);
                Assert.Equal("0:10:0", row["MaxOperationTime"]);
                Assert.Equal("0:7:30", row["AvgOperationTime"]);
                Assert.Equal("Svc Clerk", row["ReportOperator"]);
                Assert.Equal("EvneNo", row["PlaceName"]);
            });
        }

        [Fact]
        public void UserBasedCountsTheServedAndNoShowTicketsOfEachUser()
        {
            Run(() =>
            {
                var p = MakePlace("Usr", 1);
                using (var db = new EvneNoEntities())
                {
                    db.qmTicket.Add(Ticket(p, 1, 150, 600));
                    // The no-show was called after 60 s and ended at 120 s, and it still counts
                    // among the user's two tickets.
                    var noShow = Ticket(p, 2, 60, 120);
                    noShow.NoShow = true;
                    db.qmTicket.Add(noShow);
                    db.SaveChanges();
                }
                Site.User = p.User;
                var page = Report("UserBased", p.Branch.ToString());
                Site.User = 1;
                var row = Row(page, "FullName", "Usr Clerk");
                Assert.Equal("Usr-7", row["CorporateNumber"]);
                Assert.Equal("1", row["ServedCount"]);
                Assert.Equal("1", row["NoShowCount"]);
                Assert.Equal("2", row["TicketCount"]);
                // Waits of 150 and 60 s give min 0:1:0, max 0:2:30 and an average of 105 s,
                // 0:1:45.
                Assert.Equal("0:1:0", row["MinWaitingTime"]);
                Assert.Equal("0:2:30", row["MaxWaitingTime"]);
                Assert.Equal("0:1:45", row["AvgWaitingTime"]);
                Assert.Equal("0:10:0", row["MaxOperationTime"]);
                Assert.Equal("Usr Clerk", row["ReportOperator"]);
            });
        }

        [Fact]
        public void TerminalBasedTimesTheTicketsOfEachDeskOfTheChosenBranches()
        {
            Run(() =>
            {
                var p = MakePlace("Term", 5);
                using (var db = new EvneNoEntities())
                {
                    db.qmTicket.Add(Ticket(p, 1, 150, 600));
                    db.qmTicket.Add(Ticket(p, 2, 30, null));
                    db.SaveChanges();
                }
                var page = Report("TerminalBased", p.Branch.ToString());
                // One row, for the branch's one desk.
                Assert.Single(Rows(page.Body));
                var row = Row(page, "TerminalName", "Term Desk");
                Assert.Equal("5", row["TerminalNumber"]);
                Assert.Equal("Term Branch", row["BranchName"]);
                Assert.Equal("2", row["TicketCount"]);
                // Waits of 150 and 30 s average 90 s, 0:1:30.
                Assert.Equal("0:0:30", row["MinWaitingTime"]);
                Assert.Equal("0:2:30", row["MaxWaitingTime"]);
                Assert.Equal("0:1:30", row["AvgWaitingTime"]);
                // Ticket 2 is still in service: it is counted but not timed.
                Assert.Equal("0:7:30", row["MinProcessTime"]);
                Assert.Equal("0:7:30", row["AvgProcessTime"]);
                Assert.Equal("Administrator", row["ReportOperator"]);
                Assert.Equal("EvneNo", row["PlaceName"]);
            });
        }

        [Fact]
        public void TerminalBasedLeavesTheNumberEmptyForADeskWithoutOne()
        {
            Run(() =>
            {
                var p = MakePlace("Blank", null);
                // A desk with no tickets still gets a row, with an empty number and a count of 0.
                var row = Row(Report("TerminalBased", p.Branch.ToString()), "TerminalName", "Blank Desk");
                Assert.Equal("", row["TerminalNumber"]);
                Assert.Equal("0", row["TicketCount"]);
            });
        }

        [Fact]
        public void BranchBasedCountsTheTicketsOfEveryBranch()
        {
            Run(() =>
            {
                var p = MakePlace("Brn", 1);
                using (var db = new EvneNoEntities())
                {
                    db.qmTicket.Add(Ticket(p, 1, 150, 600));
                    db.qmTicket.Add(Ticket(p, 2, null, null));
                    var noShow = Ticket(p, 3, 60, null);
                    noShow.NoShow = true;
                    db.qmTicket.Add(noShow);
                    // Lone Branch has no clerk and is not among the chosen branches, yet it gets a
                    // row.
                    db.qmBranch.Add(new qmBranch { BranchName = "Lone Branch", CreationDate = DateTime.Now });
                    db.SaveChanges();
                }
                var page = Report("BranchBased", p.Branch.ToString());
                Assert.Equal("n/a", Row(page, "BranchName", "Lone Branch")["BranchUser"]);
                var row = Row(page, "BranchName", "Brn Branch");
                Assert.Equal("1", row["ServedCount"]);
                Assert.Equal("1", row["UnservedCount"]);
                Assert.Equal("1", row["NoShowCount"]);
                Assert.Equal("3", row["TotalCount"]);
                // The no-show called at 60 s without an end does not lower the minimum below
                // 0:2:30, so only ticket 1's times are measured here.
                Assert.Equal("0:2:30", row["MinWaitingTime"]);
                Assert.Equal("0:7:30", row["AvgProcessTime"]);
                Assert.Equal("0:10:0", row["MaxOperationTime"]);
                Assert.Equal("Brn Clerk", row["BranchUser"]);
                Assert.Equal("EvneNo", row["PlaceName"]);
            });
        }

        [Fact]
        public void SegmentBasedCountsAndTimesTheTicketsOfEachSegment()
        {
            Run(() =>
            {
                var p = MakePlace("Seg", 1);
                int other = MakePlace("Seg2", 2).Branch;
                using (var db = new EvneNoEntities())
                {
                    db.qmTicket.Add(Ticket(p, 1, 150, 600));
                    db.qmTicket.Add(Ticket(p, 2, null, null));
                    // the same segment's ticket at a branch not asked for counts nowhere
                    db.qmTicket.Add(Ticket(p, 3, 60, 120)).BranchID = other;
                    db.SaveChanges();
                }
                var row = Row(Report("SegmentBased", p.Branch.ToString()), "SegmentName", "Seg Segment");
                Assert.Equal("1", row["ServedCount"]);
                Assert.Equal("1", row["UnservedCount"]);
                Assert.Equal("0", row["NoShowCount"]);
                Assert.Equal("2", row["TotalCount"]);
                // Only ticket 1 is timed, so its 150, 450 and 600 s are also the averages and
                // minimums.
                Assert.Equal("0:2:30", row["AvgWaitingTime"]);
                Assert.Equal("0:7:30", row["MinProcessTime"]);
                Assert.Equal("0:10:0", row["AvgOperationTime"]);
                Assert.Equal("Administrator", row["ReportOperator"]);
                Assert.Equal("Seg Service", row["ServiceName"]);
            });
        }

        [Fact]
        public void CustomerBasedListsTheFinishedVisitsOfTheCustomer()
        {
            Run(() =>
            {
                var p = MakePlace("Cst", 1);
                int customer;
                using (var db = new EvneNoEntities())
                {
                    var c = db.qmCustomer.Add(new qmCustomer { Name = "Ada", Surname = "Byron", DeviceToken = "phone", EMail = "ada@example.org", Phone = "555", Country = "UK" });
                    db.SaveChanges();
                    customer = c.CustomerID;
                    var visit = Ticket(p, 1, 150, 600);
                    visit.CustomerID = customer;
                    visit.TicketNote = "first visit";
                    db.qmTicket.Add(visit);
                    var waiting = Ticket(p, 2, 60, null);
                    waiting.CustomerID = customer;
                    db.qmTicket.Add(waiting);
                    // cancelled at day's end: call and end times, but no desk, clerk or reserving user
                    db.qmTicket.Add(new qmTicket { BranchID = p.Branch, ServiceID = p.Service, SegmentID = p.Segment, TicketPrefix = "A", TicketNumber = 3, PrintTime = Day, CallingTime = Day, EndTime = Day, CustomerID = customer });
                    db.SaveChanges();
                }
                var page = Report("CustomerBased", p.Branch.ToString(), customer.ToString());
                // Two rows: tickets 1 and 3, which have end times.
                Assert.Equal(2, Rows(page.Body).Count);
                var row = Row(page, "TicketNumber", "A 3");
                // Ticket 3 has no desk, clerk or reserving user, and each of them shows as n/a.
                Assert.Equal("n/a", row["TerminalName"]);
                Assert.Equal("n/a", row["CalledUser"]);
                Assert.Equal("n/a", row["ReservedUser"]);
                row = Row(page, "TicketNumber", "A 1");
                Assert.Equal("Ada Byron", row["CustomerName"]);
                Assert.Equal("Phone Verified.", row["PhoneStatus"]);
                Assert.Equal("No Tablet.", row["TabletStatus"]);
                Assert.Equal("ada@example.org", row["EMail"]);
                // TicketCount 2 matches the customer's two finished tickets.
                Assert.Equal("2", row["TicketCount"]);
                Assert.Equal("Cst Service", row["ServiceName"]);
                Assert.Equal("Cst Segment", row["SegmentName"]);
                Assert.Equal("Cst Desk", row["TerminalName"]);
                Assert.Equal("Cst Clerk", row["CalledUser"]);
                Assert.Equal("No", row["NoShow"]);
                Assert.Equal("first visit", row["TicketNote"]);
                Assert.Equal("No", row["Appointment"]);
                Assert.Equal("Administrator", row["ReservedUser"]);
                Assert.Equal("EvneNo", row["PlaceName"]);
            });
        }

        [Fact]
        public void AppointmentReportListsTheCalledAppointmentTickets()
        {
            Run(() =>
            {
                var p = MakePlace("Apt", 1);
                using (var db = new EvneNoEntities())
                {
                    var c = db.qmCustomer.Add(new qmCustomer { Name = "Grace", Surname = "Hopper" });
                    var a = db.qmAppointment.Add(new qmAppointment { ApointmentName = "Morning slot", BranchID = p.Branch, ServiceID = p.Service, SegmentID = p.Segment, StartDate = Day, EndDate = Day, CheckInTime = Day });
                    db.SaveChanges();
                    // Only a called appointment ticket is listed; ticket 2 has an appointment but
                    // no call.
                    var called = Ticket(p, 1, 150, null);
                    called.AppointmentID = a.AppointmentID;
                    called.CustomerID = c.CustomerID;
                    called.TicketNote = "booked";
                    db.qmTicket.Add(called);
                    var notCalled = Ticket(p, 2, null, null);
                    notCalled.AppointmentID = a.AppointmentID;
                    notCalled.CustomerID = c.CustomerID;
                    db.qmTicket.Add(notCalled);
                    db.SaveChanges();
                }
                var page = Report("AppointmentReport", p.Branch.ToString());
                Assert.Single(Rows(page.Body));
                var row = Row(page, "AppointmentName", "Morning slot");
                Assert.Equal("A 1", row["TicketNumber"]);
                Assert.Equal("Apt Branch", row["BranchName"]);
                Assert.Equal("Grace Hopper", row["CustomerName"]);
                Assert.Equal("Apt Desk", row["TerminalName"]);
                Assert.Equal("Apt Clerk", row["CalledUser"]);
                Assert.Equal("booked", row["TicketNote"]);
                Assert.Equal("Administrator", row["ReportOperator"]);
            });
        }

        [Fact]
        public void DetailedTicketJourneyWritesTheStepsInTimeOrder()
        {
            Run(() =>
            {
                var p = MakePlace("Jrn", 1);
                using (var db = new EvneNoEntities())
                {
                    var t = db.qmTicket.Add(Ticket(p, 1, 150, 600));
                    db.SaveChanges();
                    // Parked at 300 s, 9:5:0, and taken back at 360 s, 9:6:0. These times show as
                    // the Parked and CallFromPark steps.
                    db.qmTicketHistory.Add(new qmTicketHistory { TicketID = t.TicketID, TerminalID = p.Terminal, ActionTime = Day.AddSeconds(300), IsCalled = true, ActionEndTime = Day.AddSeconds(360), TakedAction = "PARK" });
                    // A desk transfer at 9:3:0 that was called at 9:4:0; each time becomes a step.
                    db.qmTransfer.Add(new qmTransfer { TicketID = t.TicketID, TerminalID = p.Terminal, TransferTerminalID = p.Terminal, TransferTime = new TimeSpan(9, 3, 0), TransferCalled = true, TransferCallTime = new TimeSpan(9, 4, 0) });
                    db.qmTransferService.Add(new qmTransferService { TicketID = t.TicketID, TerminalID = p.Terminal, TransferSegmentID = p.Segment, CalledTerminalID = p.Terminal, TransferTime = new TimeSpan(9, 7, 0), TransferCalled = true, TransferCallTime = new TimeSpan(9, 8, 0) });
                    // A second service transfer without a call, which the journey shows as Not
                    // Called at its own time.
                    db.qmTransferService.Add(new qmTransferService { TicketID = t.TicketID, TerminalID = p.Terminal, TransferSegmentID = p.Segment, TransferTime = new TimeSpan(9, 9, 0) });
                    db.SaveChanges();
                }
                var row = Row(Report("DetailedTicketJourney", p.Branch.ToString()), "TicketNumber", "A 1");
                // Steps from the ticket, its history and both transfer tables are merged in time
                // order. The print is at 9:0:0, the call at 150 s is 9:2:30, and the end at 600 s
                // is 9:10:0.
                Assert.Equal("[Print - 9:0:0] --> [Call(Jrn Desk) - 9:2:30] --> [TerminalTransfer(Jrn Desk) - 9:3:0] --> [Call(Jrn Desk) - 9:4:0] --> [Parked(Jrn Desk) - 9:5:0] --> [CallFromPark(Jrn Desk) - 9:6:0]"
                    + " --> [ServiceTransfer(Jrn Service / Jrn Segment) - 9:7:0] --> [Call(Jrn Desk) - 9:8:0]"
                    + " --> [ServiceTransfer(Jrn Service / Jrn Segment) - 9:9:0] --> [Not Called - 9:9:0] --> [End - 9:10:0]", row["JourneyDetail"]);
                Assert.Equal("Jrn Branch", row["BranchName"]);
                Assert.Equal("Jrn Desk", row["TerminalName"]);
                Assert.Equal("Jrn Clerk", row["CalledUser"]);
                Assert.Equal("0:2:30", row["WaitingTime"]);
                Assert.Equal("0:7:30", row["ProcessTime"]);
                Assert.Equal("0:10:0", row["OperationTime"]);
                Assert.Equal("Administrator", row["ReportOperator"]);
            });
        }

        [Fact]
        public void VotebookReportListsEachSurveyFillWithItsTicketAndComments()
        {
            Run(() =>
            {
                var p = MakePlace("Vote", 1);
                using (var db = new EvneNoEntities())
                {
                    var c = db.qmCustomer.Add(new qmCustomer { Name = "Alan", Surname = "Turing" });
                    db.SaveChanges();
                    var t = Ticket(p, 4, 150, 600);
                    t.CustomerID = c.CustomerID;
                    db.qmTicket.Add(t);
                    db.SaveChanges();
                    // A start at 700 s and a finish at 850 s give a Duration of 150 s, written
                    // padded as 00:02:30, unlike the other times.
                    var fill = db.qmSurveyFill.Add(new qmSurveyFill { TicketID = t.TicketID, CustomerID = c.CustomerID, SurveyDate = "2024-03-05", StartTime = Day.AddSeconds(700), FinishTime = Day.AddSeconds(850), TotalPoint = 4 });
                    db.SaveChanges();
                    db.qmSurveyFillAnswer.Add(new qmSurveyFillAnswer { SurveyFillID = fill.SurveyFillID, CommentText = "good", FillDateTime = Day });
                    db.qmSurveyFillAnswer.Add(new qmSurveyFillAnswer { SurveyFillID = fill.SurveyFillID, CommentText = "fast", FillDateTime = Day });
                    var far = db.qmTicket.Add(Ticket(MakePlace("Far", 2), 5, 150, 600));
                    db.SaveChanges();
                    // A survey for a ticket at a branch that is not chosen, which must stay out of
                    // the report.
                    db.qmSurveyFill.Add(new qmSurveyFill { TicketID = far.TicketID, StartTime = Day.AddSeconds(700), TotalPoint = 1 });
                    db.SaveChanges();
                }
                var page = Report("VotebookReport", p.Branch.ToString());
                Assert.DoesNotContain("A 5", page.Body);
                var row = Row(page, "TicketNumber", "A 4");
                Assert.Equal("n/a", row["VotebookName"]);
                // The stored date string comes back with a midnight time added, and VotebookName
                // is n/a because the fill has no votebook.
                Assert.Equal("2024-03-05 00:00:00", row["SurveyDate"]);
                Assert.Equal("4", row["TotalPoint"]);
                Assert.Equal("Vote Branch", row["BranchName"]);
                Assert.Equal("Alan Turing", row["CustomerName"]);
                Assert.Equal("Vote Clerk", row["CalledUser"]);
                Assert.Equal("Vote Desk", row["TerminalName"]);
                // Each answer's comment is followed by a newline.
                Assert.Equal("good\nfast\n", row["Comments"]);
                Assert.Equal("00:02:30", row["Duration"]);
                Assert.Equal("Administrator", row["ReportOperator"]);
            });
        }

        [Fact]
        public void TestReportGivesAFileWithoutRowsAndIsLogged()
        {
            Run(() =>
            {
                // With report "Test" and branch "0", the body is a bare CRLF, an empty header line
                // that Rows turns into no rows.
                var page = Report("Test", "0");
                Assert.Equal("\r\n", page.Body);
                Assert.Equal("text/csv", page.Context.Response.ContentType);
                using (var db = new EvneNoEntities())
                    Assert.Contains(db.qmLog.ToList(), l => l.Action == "TOUCH" && l.TableName == "qmReport (Test)" && l.UserID == 1);
            });
        }
    }
}
