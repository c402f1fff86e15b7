/*
 * Runs the reports controller against a database seeded with a fixed set of tickets, and checks
 * the counts, shares and min/max/average times each report renders. Seeded.Make writes two
 * branches, two users, two customers, one service with one segment, three terminals and nine
 * tickets, and returns their IDs under a per-test tag. ReportSite posts the picker's form through
 * a model binder and follows the redirect into the named report action, carrying the picker's
 * TempData across. It also builds the exact table rows to look for in the HTML. Each test runs
 * inside Run, seeds with its own tag, then asks for one report.
 */
using Dorrabex.EvneNo.Web.Controllers;
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.Tests.Harness;
using System;
using System.Linq;
using System.Web.Mvc;
using Xunit;

namespace Dorrabex.EvneNo.Web.Tests
{
    /// <summary>
    /// The rows one report test works on: two branches of user 1; the report is asked for branch A
    /// only, from day D1 to day D2. Tickets (prefix P, print / call / end):
    /// A: 1 D1 09:00/09:10/09:25 user U, terminal TA, customer C; 2 D2 14:00/14:20/14:30 U, TA, customer C2,
    /// appointment; 3 D2 10:00/10:05/10:06 U, TA, C, no-show; 4 D2 11:00/11:02/11:10 user U2, terminal TB;
    /// 5 D1 12:00/12:01/12:02 U, TA "CANCELLED BY SYSTEM"; 6 D1 13:00/13:01/13:02 U, TA, C2, appointment,
    /// "CANCELLED BY APPOINTMENT SERVICE"; 7 D1 15:00, never called, ended 15:30; 8 D3 (after the range) U, TA.
    /// B: 9 D1 09:00/09:30/10:00 U, terminal TC. Ticket 1 was parked at 09:12-09:14 and transferred from TA at
    /// 09:15, called again at 09:18.
    /// </summary>
    public class Seeded
    {
        /// <summary>
        /// D1 and D2 are the days that Report's form asks for ("2024-03-04" to "2024-03-05"). D3 is
        /// the day after, so ticket 8, printed on it, falls outside every report range.
        /// </summary>
        public static readonly DateTime D1 = new DateTime(2024, 3, 4), D2 = new DateTime(2024, 3, 5), D3 = new DateTime(2024, 3, 6);
        /// <summary>
        /// Tag is appended to seeded names: Name("A") with tag "ub" gives "A-ub", so one test's
        /// rows can be told apart from another's by name. Customer names embed the tag directly, as
        /// "Cn" + tag.
        /// </summary>
        public string Tag;
        /// <summary>
        /// Make copies these database IDs out after the rows are saved. Tests use them to build
        /// form fields, XML report definitions and expected text.
        /// </summary>
        public int BranchA, BranchB, ServiceS, SegmentG, CustomerC, TerminalB;

        public string Name(string prefix) { return prefix + "-" + Tag; }

        public static Seeded Make(string tag)
        {
            // The tag must be set before any Name call below, because every branch, user, service
            // and terminal name is built from it.
            var s = new Seeded { Tag = tag };
            using (var db = new EvneNoEntities())
            {
                var a = db.qmBranch.Add(new qmBranch { BranchName = s.Name("A"), CreationDate = D1 });
                var b = db.qmBranch.Add(new qmBranch { BranchName = s.Name("B"), CreationDate = D1 });
                // Only U gets a CorporateNumber. U2's user-based row therefore shows an empty
                // second cell.
                var u = db.qmUser.Add(new qmUser { FullName = s.Name("U"), Username = s.Name("u"), CorporateNumber = s.Name("C"), UserRoleID = 1, CreationDate = D1 });
                var u2 = db.qmUser.Add(new qmUser { FullName = s.Name("U2"), Username = s.Name("u2"), UserRoleID = 1, CreationDate = D1 });
                var c = db.qmCustomer.Add(new qmCustomer { Name = "Cn" + tag, Surname = "Cs" + tag });
                var c2 = db.qmCustomer.Add(new qmCustomer { Name = "Dn" + tag, Surname = "Ds" + tag });
                // This save runs first so that branch IDs exist before the user-branch links, the
                // service and the terminals refer to them.
                db.SaveChanges();
                // Links user ID 1, not u or u2, to both branches. The picker lists that user's
                // branches, and the report log is checked against user 1.
                db.qmUserBranch.Add(new qmUserBranch { UserID = 1, BranchID = a.BranchID, CreationDate = D1 });
                db.qmUserBranch.Add(new qmUserBranch { UserID = 1, BranchID = b.BranchID, CreationDate = D1 });
                var service = db.qmService.Add(new qmService { ServiceName = s.Name("S"), BranchID = a.BranchID });
                // Terminal numbers 11, 12 and 13 appear in the first cell of the terminal reports,
                // and in the journey texts as "terminal 11".
                var ta = db.qmTerminal.Add(new qmTerminal { TerminalName = s.Name("TA"), TerminalNumber = 11, BranchID = a.BranchID });
                var tb = db.qmTerminal.Add(new qmTerminal { TerminalName = s.Name("TB"), TerminalNumber = 12, BranchID = a.BranchID });
                var tc = db.qmTerminal.Add(new qmTerminal { TerminalName = s.Name("TC"), TerminalNumber = 13, BranchID = b.BranchID });
                db.SaveChanges();
                // The segment needs the service's ID, so it waits for the save above and is saved
                // on its own before any ticket points at it.
                var segment = db.qmSegment.Add(new qmSegment { SegmentName = s.Name("G"), ServiceID = service.ServiceID });
                db.SaveChanges();
                s.BranchA = a.BranchID; s.BranchB = b.BranchID; s.ServiceS = service.ServiceID; s.SegmentG = segment.SegmentID; s.CustomerC = c.CustomerID; s.TerminalB = tb.TerminalID;

                // Adds one ticket with prefix P under the single service and segment. Print, call
                // and end are times of day added to day; a null call or end leaves that column
                // null, as for ticket 7. The returned entity lets callers set AppointmentID,
                // NoShow or TicketNote before the save.
                Func<int, int, DateTime, string, string, string, int?, int?, int?, qmTicket> ticket = (number, branch, day, print, call, end, user, terminal, customer) =>
                    db.qmTicket.Add(new qmTicket
                    {
                        TicketPrefix = "P", TicketNumber = number, BranchID = branch, ServiceID = service.ServiceID, SegmentID = segment.SegmentID, IsPrinted = true,
                        PrintTime = day + TimeSpan.Parse(print),
                        CallingTime = call == null ? (DateTime?)null : day + TimeSpan.Parse(call),
                        EndTime = end == null ? (DateTime?)null : day + TimeSpan.Parse(end),
                        CalledUserID = user, CalledTerminalID = terminal, CustomerID = customer
                    });
                // t1 is kept so its TicketID, assigned by the save below, can be used by the
                // history and transfer rows.
                var t1 = ticket(1, a.BranchID, D1, "09:00", "09:10", "09:25", u.UserID, ta.TerminalID, c.CustomerID);
                // Tickets 2 and 6 both carry AppointmentID 1. They are customer C2's only tickets,
                // and the customer-based report gives C2 no timed visits.
                ticket(2, a.BranchID, D2, "14:00", "14:20", "14:30", u.UserID, ta.TerminalID, c2.CustomerID).AppointmentID = 1;
                ticket(3, a.BranchID, D2, "10:00", "10:05", "10:06", u.UserID, ta.TerminalID, c.CustomerID).NoShow = true;
                ticket(4, a.BranchID, D2, "11:00", "11:02", "11:10", u2.UserID, tb.TerminalID, null);
                ticket(5, a.BranchID, D1, "12:00", "12:01", "12:02", u.UserID, ta.TerminalID, null).TicketNote = "CANCELLED BY SYSTEM";
                var t6 = ticket(6, a.BranchID, D1, "13:00", "13:01", "13:02", u.UserID, ta.TerminalID, c2.CustomerID);
                t6.AppointmentID = 1;
                t6.TicketNote = "CANCELLED BY APPOINTMENT SERVICE";
                // Ticket 7 has no call time, user, terminal or customer. It is the only
                // never-called ticket in branch A.
                ticket(7, a.BranchID, D1, "15:00", null, "15:30", null, null, null);
                ticket(8, a.BranchID, D3, "09:00", "09:01", "09:02", u.UserID, ta.TerminalID, null);
                ticket(9, b.BranchID, D1, "09:00", "09:30", "10:00", u.UserID, tc.TerminalID, null);
                // Ticket IDs are assigned here, so the history and transfer rows that reference t1
                // must come after this save.
                db.SaveChanges();
                // Parks ticket 1 on TA from 09:12 to 09:14. The journey reports render this as
                // "[Park terminal 11  09:12:00 - 09:14:00]".
                db.qmTicketHistory.Add(new qmTicketHistory { TicketID = t1.TicketID, TerminalID = ta.TerminalID, ActionTime = D1 + TimeSpan.Parse("09:12"), ActionEndTime = D1 + TimeSpan.Parse("09:14"), IsCalled = true, TakedAction = "PARK" });
                // TransferTime and TransferCallTime are TimeSpans (times of day without a date),
                // unlike the ticket's DateTimes. The journey reports print them as 09:15:00 -
                // 09:18:00, with TB's ID as the target.
                db.qmTransfer.Add(new qmTransfer { TicketID = t1.TicketID, TerminalID = ta.TerminalID, TransferTerminalID = tb.TerminalID, TransferTime = TimeSpan.Parse("09:15"), TransferCallTime = TimeSpan.Parse("09:18"), TransferCalled = true });
                db.SaveChanges();
            }
            return s;
        }
    }

    /// <summary>
    /// Helpers that push a form through model binding and the report picker, then format expected
    /// table rows.
    /// </summary>
    public static class ReportSite
    {
        /// <summary>Binds TModel from the request's form the way MVC does for an action argument.</summary>
        public static TModel Bind<TModel>(Controller controller)
        {
            // The body may already have been read once, so the stream is rewound before the form
            // is read again.
            controller.Request.InputStream.Position = 0;
            // Parses the urlencoded body into a NameValueCollection, the same shape MVC's form
            // value provider reads from.
            var form = System.Web.HttpUtility.ParseQueryString(new System.IO.StreamReader(controller.Request.InputStream).ReadToEnd());
            // An empty ModelName maps top-level keys such as "ReportName" and "UserBranches[0].Id"
            // straight onto the model's properties. Binding errors go into the controller's own
            // ModelState, where the action sees them.
            var context = new ModelBindingContext
            {
                ModelMetadata = ModelMetadataProviders.Current.GetMetadataForType(null, typeof(TModel)),
                ModelName = "",
                // Both actions bound this way are [ValidateInput(false)]: MVC then reads the form unvalidated.
                ValueProvider = new NameValueCollectionValueProvider(form, System.Globalization.CultureInfo.CurrentCulture),
                ModelState = controller.ModelState
            };
            // DefaultModelBinder builds the collection entries from the indexed keys. An index
            // that is missing from the form stops the list at that point.
            return (TModel)new DefaultModelBinder().BindModel(controller.ControllerContext, context);
        }

        /// <summary>
        /// Picks a report on Reports/Index for branch A of s (branch B listed, unchecked) from D1 to D2, then
        /// follows the redirect, handing the next action the TempData the picker left.
        /// </summary>
        public static Page Report(string reportName, Seeded s, params string[] more)
        {
            // Alternating key/value pairs. Branch B is sent without a Checked key, so it binds as
            // unchecked. Callers pass more, such as "UserBranches[1].Checked", "true", to pick it
            // as well.
            var pairs = new[] {
                "ReportName", reportName, "StartDate", "2024-03-04", "FinishDate", "2024-03-05",
                "UserBranches[0].Id", s.BranchA.ToString(), "UserBranches[0].Name", s.Name("A"), "UserBranches[0].Checked", "true",
                "UserBranches[1].Id", s.BranchB.ToString(), "UserBranches[1].Name", s.Name("B") };
            // The extra pairs are appended after the fixed ones, so a caller can add fields but
            // cannot drop the ones above.
            return Follow(Site.Form(pairs.Concat(more).ToArray()));
        }

        /// <summary>
        /// Posts the form to Index, then runs the action named by the redirect as a GET against
        /// that URL.
        /// </summary>
        public static Page Follow(System.Collections.Specialized.NameValueCollection form)
        {
            // The controller is captured inside the posting lambda so its TempData can still be
            // read after Index returns.
            ReportsController picker = null;
            var post = Site.Post<ReportsController>(c => { picker = c; return c.Index(Bind<ReportViewModel>(c)); }, "/Reports/Index", form);
            // When the picker rejects a form, it renders the page instead of redirecting. The
            // failure message then carries that body with its error.
            Assert.True(post.Redirect != null, "no redirect: " + post.Body);
            // The action name is the last path segment of the redirect: a redirect to "/Reports/X"
            // yields "X".
            string action = post.Redirect.Substring(post.Redirect.LastIndexOf('/') + 1);
            // TempData is read from the controller that handled the post, not from a new one.
            var tempData = picker.TempData;
            return Site.Get<ReportsController>(c =>
            {
                // Every entry the picker stored is copied into the controller serving the GET
                // before the action runs, so the report action finds the picked report's settings.
                foreach (var pair in tempData)
                    c.TempData[pair.Key] = pair.Value;
                // Only a public parameterless overload is looked up. GetMethod returns null when
                // none exists, and the Invoke call then fails the test with a
                // NullReferenceException.
                return (ActionResult)typeof(ReportsController).GetMethod(action, Type.EmptyTypes).Invoke(c, null);
            }, post.Redirect);
        }

        public static string Row(params string[] cells)
        {
            // Cells are joined with no whitespace between tags, so these strings match only views
            // that render a row on one line in exactly this way.
            return "<tr><td>" + string.Join("</td><td>", cells) + "</td></tr>";
        }
    }

    /// <summary>
    /// Each test runs its body through WebTest's Run and seeds its own data under a distinct tag.
    /// </summary>
    public class ReportsTests : WebTest
    {
        [Fact]
        public void PickerListsTheUsersBranchesWithTodaysCountsAndAsksForABranch()
        {
            Run(() =>
            {
                var s = Seeded.Make("pick");
                using (var db = new EvneNoEntities())
                {
                    // A ticket printed now, on top of the D1 to D3 seed, gives branch A exactly
                    // one of today's tickets.
                    db.qmTicket.Add(new qmTicket { BranchID = s.BranchA, ServiceID = s.ServiceS, SegmentID = s.SegmentG, PrintTime = DateTime.Now, IsPrinted = true });
                    db.SaveChanges();
                }
                var page = Site.Get<ReportsController>(c => c.Index(), "/Reports/Index");
                Assert.Contains("<option value=\"General Detailed Report\">", page.Body);
                var model = (ReportViewModel)((ViewResult)page.Result).Model;
                var index = model.UserBranches.FindIndex(b => b.Id == s.BranchA);
                // QueryNumber is today's ticket count for the branch. The seeded tickets lie on
                // past days, so only the ticket added above counts.
                Assert.Equal(1, model.UserBranches[index].QueryNumber);
                Assert.Contains("name=\"UserBranches[" + index + "].Checked\"", page.Body);
                Assert.Matches("<td>" + s.Name("A") + "</td>\\s*<td>1</td>", page.Body);
                // There are 25 slots, indexed by hour, so DateTime.Now.Hour (0 to 23) is always a
                // valid index into them.
                Assert.Equal(25, model.TicketCounts.Count);
                Assert.Equal(1, model.TicketCounts[DateTime.Now.Hour]);

                // The form has no UserBranches[0].Checked key, so the branch binds as unchecked.
                // The picker then re-renders with its error instead of redirecting.
                var form = Site.Form("ReportName", "User Based Report", "StartDate", "2024-03-04", "FinishDate", "2024-03-05",
                    "UserBranches[0].Id", s.BranchA.ToString(), "UserBranches[0].Name", s.Name("A"));
                page = Site.Post<ReportsController>(c => c.Index(ReportSite.Bind<ReportViewModel>(c)), "/Reports/Index", form);
                Assert.Null(page.Redirect);
                Assert.Contains("Please select atleast one branch for get the report", page.Body);
            });
        }

        [Fact]
        public void CustomerListFindsCustomersByPartOfTheirFullName()
        {
            Run(() =>
            {
                var s = Seeded.Make("look");
                // The search text "Nlook cs" is found inside C's full name "Cnlook Cslook" despite
                // the different case, but not inside D's "Dnlook Dslook".
                var page = Site.Get<ReportsController>(c => c.CustomerList("N" + s.Tag + " cs"), "/Reports/CustomerList");
                Assert.Contains("\"CustomerID\":" + s.CustomerC + ",", page.Body);
                Assert.DoesNotContain("Dnlook", page.Body);
            });
        }

        [Fact]
        public void UserBasedCountsCalledNoShowAndShareWithoutCancelledTicketsAndLogsTheRequest()
        {
            Run(() =>
            {
                var s = Seeded.Make("ub");
                var page = ReportSite.Report("User Based Report", s);
                // U called tickets 1, 2 and 3, one of them the no-show. Cancelled tickets 5 and 6
                // are left out, so branch A has 4 counted tickets and U holds 3 of them (75.00 %).
                Assert.Contains(ReportSite.Row(s.Name("U"), s.Name("C"), "3", "1", "3", "75.00 %"), page.Body);
                // U2 has no corporate number and served only ticket 4: 1 of 4, 25.00 %.
                Assert.Contains(ReportSite.Row(s.Name("U2"), "", "1", "0", "1", "25.00 %"), page.Body);
                using (var db = new EvneNoEntities())
                {
                    // The report's ID is looked up by its display name; the request should have
                    // written a log row for it under user 1.
                    int reportId = db.qmReport.Single(r => r.ReportName == "User Based Report").ReportID;
                    Assert.Contains(db.qmReportLog.ToList(), log => log.ReportID == reportId && log.UserID == 1);
                }
            });
        }

        [Fact]
        public void UserProcessTimeRunsFromPrintToEnd()
        {
            Run(() =>
            {
                var s = Seeded.Make("upt");
                using (var db = new EvneNoEntities())
                {
                    // U2 serves one more ticket past midnight: printed D2 22:30, ended D3 00:15
                    var t = db.qmTicket.Single(x => x.BranchID == s.BranchA && x.TicketNumber == 4);
                    // CalledUserID is copied from ticket 4 so this ticket belongs to U2. It runs
                    // from 22:30 to 00:15 the next day, 105 minutes.
                    db.qmTicket.Add(new qmTicket { TicketPrefix = "P", TicketNumber = 11, BranchID = s.BranchA, ServiceID = s.ServiceS, SegmentID = s.SegmentG, IsPrinted = true,
                        PrintTime = Seeded.D2.AddHours(22.5), CallingTime = Seeded.D2.AddHours(23), EndTime = Seeded.D3.AddMinutes(15), CalledUserID = t.CalledUserID });
                    db.SaveChanges();
                }
                var page = ReportSite.Report("User Process Time Report", s);
                // U's tickets 1, 2 and 3 take 25, 30 and 6 minutes from print to end: min 6, max
                // 30, average 61/3 = 20:20.
                Assert.Contains(ReportSite.Row(s.Name("U"), "3", "00:06:00", "00:30:00", "00:20:20"), page.Body);
                // U2's 10 and 105 minutes give max 01:45:00 and average 57:30. The span across
                // midnight is therefore measured as a full DateTime difference.
                Assert.Contains(ReportSite.Row(s.Name("U2"), "2", "00:10:00", "01:45:00", "00:57:30"), page.Body);
            });
        }

        [Fact]
        public void UserOperationTimeRunsFromCallToEnd()
        {
            Run(() =>
            {
                var s = Seeded.Make("uot");
                var page = ReportSite.Report("User Operation Time Report", s);
                // Call to end for U's tickets is 15, 10 and 1 minutes: min 1, max 15, average 26/3
                // = 8:40.
                Assert.Contains(ReportSite.Row(s.Name("U"), "3", "00:01:00", "00:15:00", "00:08:40"), page.Body);
            });
        }

        [Fact]
        public void UserWaitingTimeRunsFromPrintToCall()
        {
            Run(() =>
            {
                var s = Seeded.Make("uwt");
                var page = ReportSite.Report("User Waiting Time Report", s);
                // Print to call for U's tickets is 10, 20 and 5 minutes: min 5, max 20, average
                // 35/3 = 11:40.
                Assert.Contains(ReportSite.Row(s.Name("U"), "3", "00:05:00", "00:20:00", "00:11:40"), page.Body);
            });
        }

        [Fact]
        public void DetailedUserGivesCountsShareAndTimes()
        {
            Run(() =>
            {
                var s = Seeded.Make("du");
                var page = ReportSite.Report("Detailed User Report", s);
                // The row combines the user-based counts and share, then operation times and then
                // process times, with the same figures as the separate user reports.
                Assert.Contains(ReportSite.Row(s.Name("U"), "3", "1", "3", "75.00", "00:01:00", "00:15:00", "00:08:40", "00:06:00", "00:30:00", "00:20:20"), page.Body);
            });
        }

        [Fact]
        public void ServiceBasedCountsPerSegment()
        {
            Run(() =>
            {
                var s = Seeded.Make("sb");
                var page = ReportSite.Report("Service Based Report", s);
                // Tickets 1 to 4 are called, 7 was never called and 3 is the no-show, giving 5 in
                // all. The cancelled tickets 5 and 6 are not counted.
                Assert.Contains(ReportSite.Row(s.Name("S"), s.Name("G"), "4", "1", "1", "5"), page.Body);
            });
        }

        [Fact]
        public void ServiceProcessTimeRunsFromPrintToEndOverTheServicesTickets()
        {
            Run(() =>
            {
                var s = Seeded.Make("spt");
                var page = ReportSite.Report("Service Process Time Report", s);
                // Print to end over tickets 1 to 4 is 25, 30, 6 and 10 minutes: average 71/4 =
                // 17:45.
                Assert.Contains(ReportSite.Row(s.Name("S"), "4", "00:06:00", "00:30:00", "00:17:45"), page.Body);
            });
        }

        [Fact]
        public void ServiceOperationTimeRunsFromCallToEndOverTheServicesTickets()
        {
            Run(() =>
            {
                var s = Seeded.Make("sot");
                var page = ReportSite.Report("Service Operation Time Report", s);
                // Call to end over tickets 1 to 4 is 15, 10, 1 and 8 minutes: average 34/4 = 8:30.
                Assert.Contains(ReportSite.Row(s.Name("S"), "4", "00:01:00", "00:15:00", "00:08:30"), page.Body);
            });
        }

        [Fact]
        public void ServiceWaitingTimeRunsFromPrintToCallOverTheServicesTickets()
        {
            Run(() =>
            {
                var s = Seeded.Make("swt");
                var page = ReportSite.Report("Service Waiting Time Report", s);
                // Print to call over tickets 1 to 4 is 10, 20, 5 and 2 minutes: average 37/4 =
                // 9:15. The minimum is ticket 4's 2 minutes.
                Assert.Contains(ReportSite.Row(s.Name("S"), "4", "00:02:00", "00:20:00", "00:09:15"), page.Body);
            });
        }

        [Fact]
        public void DetailedServiceGivesWaitingOperationAndProcessTimes()
        {
            Run(() =>
            {
                var s = Seeded.Make("ds");
                using (var db = new EvneNoEntities())
                {
                    // A second segment with no tickets, to show that an empty segment still gets a
                    // row with a count of 0.
                    db.qmSegment.Add(new qmSegment { SegmentName = "G2ds", ServiceID = s.ServiceS });
                    db.SaveChanges();
                }
                var page = ReportSite.Report("Detailed Service Report", s);
                // The empty segment's row stops after the count, so its times are not asserted.
                Assert.Contains("<td>G2ds</td><td>0</td>", page.Body);
                Assert.Contains(ReportSite.Row(s.Name("S"), s.Name("G"), "4", "00:02:00", "00:20:00", "00:09:15", "00:01:00", "00:15:00", "00:08:30", "00:06:00", "00:30:00", "00:17:45"), page.Body);
            });
        }

        [Fact]
        public void BranchBasedCountsOnlyThePickedBranch()
        {
            Run(() =>
            {
                var s = Seeded.Make("bb");
                var page = ReportSite.Report("Branch Based Report", s);
                // With only A picked, A's share is 100 % and B's name must not appear anywhere on
                // the page.
                Assert.Contains(ReportSite.Row(s.Name("A"), "4", "1", "1", "5", "100 %"), page.Body);
                Assert.DoesNotContain(s.Name("B"), page.Body);
                // With both picked, each branch's share is of all the report's tickets: 5 and 1 of 6.
                page = ReportSite.Report("Branch Based Report", s, "UserBranches[1].Checked", "true");
                // B's 1 of 6 is expected as 16.66, not 16.67, so the share is truncated to two
                // places rather than rounded.
                Assert.Contains(ReportSite.Row(s.Name("A"), "4", "1", "1", "5", "83.33"), page.Body);
                Assert.Contains(ReportSite.Row(s.Name("B"), "1", "0", "0", "1", "16.66"), page.Body);
            });
        }

        [Fact]
        public void BranchProcessTimeLeavesCancelledTicketsOut()
        {
            Run(() =>
            {
                var s = Seeded.Make("bpt");
                var page = ReportSite.Report("Branch Process Time Report", s);
                // Branch A's tickets all share one service, so the figures match the service
                // report: average 17:45 over tickets 1 to 4.
                Assert.Contains(ReportSite.Row(s.Name("A"), "4", "00:06:00", "00:30:00", "00:17:45"), page.Body);
            });
        }

        [Fact]
        public void BranchOperationTimeLeavesCancelledTicketsOut()
        {
            Run(() =>
            {
                var s = Seeded.Make("bot");
                var page = ReportSite.Report("Branch Operation Time Report", s);
                // Call to end over tickets 1 to 4 in branch A: 15, 10, 1 and 8 minutes, average
                // 8:30.
                Assert.Contains(ReportSite.Row(s.Name("A"), "4", "00:01:00", "00:15:00", "00:08:30"), page.Body);
            });
        }

        [Fact]
        public void BranchWaitingTimeGivesMinMaxAverageOfCalledTickets()
        {
            Run(() =>
            {
                var s = Seeded.Make("bwt");
                var page = ReportSite.Report("Branch Waiting Time Report", s);
                // Print to call over tickets 1 to 4 in branch A: 10, 20, 5 and 2 minutes, average
                // 9:15.
                Assert.Contains(ReportSite.Row(s.Name("A"), "4", "00:02:00", "00:20:00", "00:09:15"), page.Body);
            });
        }

        [Fact]
        public void DetailedBranchGivesProcessOperationAndWaitingTimes()
        {
            Run(() =>
            {
                var s = Seeded.Make("db");
                using (var db = new EvneNoEntities())
                {
                    // The ticket is added without prefix, IsPrinted or a caller, yet the expected
                    // row counts it as B's second ticket.
                    db.qmTicket.Add(new qmTicket { BranchID = s.BranchB, ServiceID = s.ServiceS, SegmentID = s.SegmentG, PrintTime = Seeded.D1.AddMinutes(1430), CallingTime = Seeded.D1.AddMinutes(1435), EndTime = Seeded.D2.AddMinutes(10) });
                    db.SaveChanges();
                }
                // B is picked too, and its ticket 9 takes 60, 30 and 30 minutes for process,
                // operation and waiting. The added ticket takes 20, 15 and 5, giving averages of
                // 40:00, 22:30 and 17:30.
                var page = ReportSite.Report("Detailed Branch Report", s, "UserBranches[1].Checked", "true");
                // B's second ticket: printed 23:50, called 23:55, ended 00:10 the next day
                Assert.Contains(ReportSite.Row(s.Name("B"), "2", "00:20:00", "01:00:00", "00:40:00", "00:15:00", "00:30:00", "00:22:30", "00:05:00", "00:30:00", "00:17:30"), page.Body);
                // Branch A's row keeps the order process, operation, waiting, with the same
                // figures as the separate branch reports.
                Assert.Contains(ReportSite.Row(s.Name("A"), "4", "00:06:00", "00:30:00", "00:17:45", "00:01:00", "00:15:00", "00:08:30", "00:02:00", "00:20:00", "00:09:15"), page.Body);
            });
        }

        [Fact]
        public void TerminalBasedCountsPerTerminalWithoutCancelledTickets()
        {
            Run(() =>
            {
                var s = Seeded.Make("tb");
                // TA served tickets 1, 2 and 3 (3 of the 4 counted, 75.00 %), with ticket 3 as its
                // no-show.
                var page = ReportSite.Report("Terminal Based Report", s);
                // ticket 7, never called, is the branch's one not-called ticket
                Assert.Contains(ReportSite.Row("11", s.Name("TA"), "3", "1", "1", "3", "75.00 %"), page.Body);
                // TB served only ticket 4. Its not-called count of 1 repeats the branch's one
                // uncalled ticket even though ticket 7 has no terminal.
                Assert.Contains(ReportSite.Row("12", s.Name("TB"), "1", "1", "0", "1", "25.00 %"), page.Body);
                // TC belongs to branch B, which is not picked, so its row is all zeros and "0 %".
                Assert.Contains(ReportSite.Row("13", s.Name("TC"), "0", "0", "0", "0", "0 %"), page.Body);
            });
        }

        [Fact]
        public void TerminalProcessTimeRunsFromPrintToEndPerTerminal()
        {
            Run(() =>
            {
                var s = Seeded.Make("tpt");
                var page = ReportSite.Report("Terminal Process Time Report", s);
                // TA served exactly U's tickets, so its figures equal U's: 25, 30 and 6 minutes,
                // average 20:20.
                Assert.Contains(ReportSite.Row("11", s.Name("TA"), "3", "00:06:00", "00:30:00", "00:20:20"), page.Body);
            });
        }

        [Fact]
        public void TerminalOperationTimeRunsFromCallToEndPerTerminal()
        {
            Run(() =>
            {
                var s = Seeded.Make("tot");
                var page = ReportSite.Report("Terminal Operation Time Report", s);
                // TA's call-to-end times are 15, 10 and 1 minutes, average 8:40.
                Assert.Contains(ReportSite.Row("11", s.Name("TA"), "3", "00:01:00", "00:15:00", "00:08:40"), page.Body);
            });
        }

        [Fact]
        public void TerminalWaitingTimeRunsFromPrintToCallPerTerminal()
        {
            Run(() =>
            {
                var s = Seeded.Make("twt");
                var page = ReportSite.Report("Terminal Waiting Time Report", s);
                // TA's print-to-call times are 10, 20 and 5 minutes, average 11:40.
                Assert.Contains(ReportSite.Row("11", s.Name("TA"), "3", "00:05:00", "00:20:00", "00:11:40"), page.Body);
            });
        }

        [Fact]
        public void DetailedTerminalGivesWaitingOperationAndProcessTimes()
        {
            Run(() =>
            {
                var s = Seeded.Make("dt");
                var page = ReportSite.Report("Detailed Terminal Report", s);
                // The detailed terminal row runs waiting, operation, process, which is the reverse
                // of the detailed branch row.
                Assert.Contains(ReportSite.Row("11", s.Name("TA"), "3", "00:05:00", "00:20:00", "00:11:40", "00:01:00", "00:15:00", "00:08:40", "00:06:00", "00:30:00", "00:20:20"), page.Body);
            });
        }

        [Fact]
        public void CustomerBasedTimesComeFromTheCustomersOwnTickets()
        {
            Run(() =>
            {
                var s = Seeded.Make("cb");
                var page = ReportSite.Report("Customer Based Report", s);
                // C2's tickets are both booked: no visit, so nothing to time
                Assert.Contains(ReportSite.Row("Dncb", "Dscb", "0", "", "", "00:00:00", "", "", "00:00:00", "", "", "00:00:00"), page.Body);
                // C's tickets are 1 and 3: waiting 10 and 5, operation 15 and 1, process 25 and 6,
                // so the averages are 7:30, 8:00 and 15:30. The no-show ticket 3 is still timed.
                Assert.Contains(ReportSite.Row("Cncb", "Cscb", "2", "00:05:00", "00:10:00", "00:07:30", "00:01:00", "00:15:00", "00:08:00", "00:06:00", "00:25:00", "00:15:30"), page.Body);
            });
        }

        [Fact]
        public void CustomerVisitListsTheTicketsOfTheSearchedCustomer()
        {
            Run(() =>
            {
                var s = Seeded.Make("cv");
                // A SearchKey in capitals still finds "Cncv", so the match ignores case.
                var page = ReportSite.Report("Customer Visit Report", s, "SearchKey", "CNCV");
                Assert.Contains(ReportSite.Row("Cncv", "Cscv", s.Name("A"), s.Name("S"), s.Name("G"), "P 1", Seeded.D1.ToShortDateString()), page.Body);
                Assert.Contains(ReportSite.Row("Cncv", "Cscv", s.Name("A"), s.Name("S"), s.Name("G"), "P 3", Seeded.D2.ToShortDateString()), page.Body);
                Assert.DoesNotContain("Dncv", page.Body);
            });
        }

        [Fact]
        public void CustomerJourneyShowsEachVisitWithItsTransferAndPark()
        {
            Run(() =>
            {
                var s = Seeded.Make("cj");
                using (var db = new EvneNoEntities())
                {
                    // A third ticket for C on D2. The page is expected to show its print and end
                    // times as 13:00 and 14:30.
                    db.qmTicket.Add(new qmTicket { TicketPrefix = "P", TicketNumber = 20, BranchID = s.BranchA, ServiceID = s.ServiceS, SegmentID = s.SegmentG, IsPrinted = true, CustomerID = s.CustomerC,
                        PrintTime = Seeded.D2.AddHours(13), CallingTime = Seeded.D2.AddHours(14), EndTime = Seeded.D2.AddHours(14.5) });
                    db.SaveChanges();
                }
                // CustomerID is sent along with the search key and chooses whose journey is shown.
                var page = ReportSite.Report("Customer Journey Report", s, "SearchKey", "Cncj", "CustomerID", s.CustomerC.ToString());
                // Ticket 1's print time is shown in the current culture's long time format, so the
                // expected text is built the same way.
                Assert.Contains("<td>P 1</td><td>" + (Seeded.D1 + TimeSpan.Parse("09:00")).ToLongTimeString() + "</td>", page.Body);
                Assert.Contains("<td>P 3</td>", page.Body);
                Assert.Contains("<td>13:00</td><td>14:30</td>", page.Body);
                // Ticket 2 belongs to C2, so it must not appear in C's journey.
                Assert.DoesNotContain("<td>P 2</td>", page.Body);
                Assert.Contains("[Transfer terminal 11 to terminal " + s.TerminalB + " 09:15:00 - 09:18:00]", page.Body);
                // The park entry has no target terminal, which leaves two spaces between "11" and
                // the times.
                Assert.Contains("[Park terminal 11  09:12:00 - 09:14:00]", page.Body);
            });
        }

        [Fact]
        public void DetailedTicketListsEveryTicketOfTheRange()
        {
            Run(() =>
            {
                var s = Seeded.Make("dtk");
                var page = ReportSite.Report("General Detailed Report", s);
                // Ticket 1's row ends with its waiting, operation and process times of 10, 15 and
                // 25 minutes.
                Assert.Contains(ReportSite.Row("P 1", s.Name("A"), s.Name("S"), s.Name("G"), s.Name("TA"), "11", s.Name("U"), Seeded.D1.ToLongDateString(),
                    (Seeded.D1 + TimeSpan.Parse("09:00")).ToLongTimeString(), (Seeded.D1 + TimeSpan.Parse("09:10")).ToLongTimeString(), (Seeded.D1 + TimeSpan.Parse("09:25")).ToLongTimeString(),
                    "00:10:00", "00:15:00", "00:25:00"), page.Body);
                // Ticket 7 was never called, so its call cell reads "Not Called - ".
                Assert.Contains("<td>Not Called - </td>", page.Body);
                // Seven rows: tickets 1 to 7 of branch A, including cancelled 5 and 6 and uncalled
                // 7. Ticket 8 is after D2 and ticket 9 is in branch B.
                Assert.Equal(7, ((ReportViewModel)((ViewResult)page.Result).Model).ReportProperties.Count);
            });
        }

        [Fact]
        public void DetailedTicketJourneyAddsTransfersAndParks()
        {
            Run(() =>
            {
                var s = Seeded.Make("dtj");
                var page = ReportSite.Report("Detailed Ticket Journey", s);
                Assert.Contains("<td>P 1</td><td>" + s.Name("A") + "</td>", page.Body);
                Assert.Contains("[Transfer terminal 11 to terminal " + s.TerminalB + " 09:15:00 - 09:18:00]", page.Body);
                Assert.Contains("[Park terminal 11  09:12:00 - 09:14:00]", page.Body);
                // The same seven tickets as the detailed ticket report, with journey text added to
                // ticket 1.
                Assert.Equal(7, ((ReportViewModel)((ViewResult)page.Result).Model).ReportProperties.Count);
            });
        }

        [Fact]
        public void AppointmentReportListsCalledAppointmentTickets()
        {
            Run(() =>
            {
                var s = Seeded.Make("ap");
                var page = ReportSite.Report("Appointment Report", s);
                var t2 = Seeded.D2 + TimeSpan.Parse("14:00");
                // Ticket 2 is C2's appointment ticket and its last cell is empty.
                Assert.Contains(ReportSite.Row("Dnap", "Dsap", s.Name("S"), s.Name("G"), "P 2", t2.ToLongDateString(), t2.ToLongTimeString(), ""), page.Body);
                // Ticket 6, cancelled by the appointment service, is still listed. Ticket 1 has no
                // appointment.
                Assert.Contains("<td>P 6</td>", page.Body);
                Assert.DoesNotContain("<td>P 1</td>", page.Body);
            });
        }

        [Fact]
        public void CancelledAppointmentTicketsListsOnlyThoseCancelledByTheService()
        {
            Run(() =>
            {
                var s = Seeded.Make("cat");
                var page = ReportSite.Report("Cancelled Appointment Tickets Report", s);
                // Only ticket 6 carries this note; ticket 5's "CANCELLED BY SYSTEM" is not listed.
                // The third cell is the end time in default ToString format.
                Assert.Contains(ReportSite.Row("P 6", "CANCELLED BY APPOINTMENT SERVICE", (Seeded.D1 + TimeSpan.Parse("13:02")).ToString()), page.Body);
                Assert.Single(((ReportViewModel)((ViewResult)page.Result).Model).ReportProperties);
            });
        }

        [Fact]
        public void CustomReportIsCreatedListedAndEdited()
        {
            Run(() =>
            {
                var s = Seeded.Make("crud");
                var page = Site.Get<ReportsController>(c => c.CreateGeneric(), "/Reports/CreateGeneric");
                // The create page lists branch A as "ID: name" and the service/segment pair as "ID
                // / ID: name / name".
                Assert.Contains("<div>" + s.BranchA + ": " + s.Name("A") + "</div>", page.Body);
                Assert.Contains("<div>" + s.ServiceS + " / " + s.SegmentG + ": " + s.Name("S") + " / " + s.Name("G") + "</div>", page.Body);

                // ReportID 0 makes SaveGeneric create a new report. The same call with an existing
                // ID, further down, renames it instead.
                var form = Site.Form("Report.ReportID", "0", "Report.ReportName", "Mine-crud", "Report.ReportXaml", "<Report Type=\"Quick\"></Report>");
                page = Site.Post<ReportsController>(c => c.SaveGeneric(ReportSite.Bind<GenericReportViewModel>(c)), "/Reports/SaveGeneric", form);
                Assert.Equal("/Reports/CustomReports", page.Redirect);
                int id;
                using (var db = new EvneNoEntities())
                    id = db.qmReport.Single(r => r.ReportName == "Mine-crud").ReportID;

                page = Site.Get<ReportsController>(c => c.CustomReports(), "/Reports/CustomReports");
                // The custom report list links each report to its edit page by ID.
                Assert.Contains("/Reports/EditGeneric/" + id + "\"", page.Body);
                // The list posts the report's name through a hidden field, which is what the
                // picker receives as ReportName.
                Assert.Contains("<input type=\"hidden\" name=\"ReportName\" value=\"Mine-crud\" />", page.Body);

                // The ID is passed both to the action and in the query string.
                page = Site.Get<ReportsController>(c => c.EditGeneric(id), "/Reports/EditGeneric", "ID=" + id);
                Assert.Contains("name=\"Report.ReportName\" value=\"Mine-crud\"", page.Body);

                form = Site.Form("Report.ReportID", id.ToString(), "Report.ReportName", "Mine-crud2", "Report.ReportXaml", "<Report Type=\"Quick\"/>");
                page = Site.Post<ReportsController>(c => c.SaveGeneric(ReportSite.Bind<GenericReportViewModel>(c)), "/Reports/SaveGeneric", form);
                Assert.Equal("/Reports/CustomReports", page.Redirect);
                using (var db = new EvneNoEntities())
                    Assert.Equal("Mine-crud2", db.qmReport.Single(r => r.ReportID == id).ReportName);

                // The key "dncrud" matches customer "Dncrud Dscrud" despite the case. The JSON
                // joins name and surname into one Name field.
                page = Site.Post<ReportsController>(c => c.CustomerAndUser("dncrud", "customer"), "/Reports/CustomerAndUser", Site.Form("key", "dncrud", "type", "customer"));
                Assert.Contains("\"Name\":\"Dncrud Dscrud\"", page.Body);
            });
        }

        [Fact]
        public void QuickCustomReportListsTheChosenColumnsOfTheRange()
        {
            Run(() =>
            {
                var s = Seeded.Make("quick");
                // A quick report definition: one branch, one service/segment pair, and two columns
                // to show, Branch Name and Waiting Time.
                string xml = "<Report Type=\"Quick\"><Branches><Branch>" + s.BranchA + "</Branch></Branches>"
                    + "<ServicesNSegments><ServiceNSegment><Service>" + s.ServiceS + "</Service><Segment>" + s.SegmentG + "</Segment></ServiceNSegment></ServicesNSegments>"
                    + "<Items><Item>Branch Name</Item><Item>Waiting Time</Item></Items></Report>";
                using (var db = new EvneNoEntities())
                {
                    db.qmReport.Add(new qmReport { ReportName = "Quick-quick", ReportXaml = xml });
                    db.SaveChanges();
                }
                // ReportType Generic routes the picker to the stored custom report by name; the
                // form carries no branch fields.
                var page = ReportSite.Follow(Site.Form("ReportName", "Quick-quick", "ReportType", "Generic", "StartDate", "2024-03-04", "FinishDate", "2024-03-05"));
                // Ticket 1's row fills only the chosen columns, the branch name and its 10-minute
                // wait; the cells in between stay empty.
                Assert.Contains("<tr><td>P 1</td><td>" + s.Name("A") + "</td><td></td><td></td><td></td><td></td><td></td><td></td><td></td><td></td><td>00:10:00</td>", page.Body);
                // called tickets printed from D1 to D2 of the branch, cancelled ones included: 1 to 6
                Assert.Equal(6, ((GenericReportViewModel)((ViewResult)page.Result).Model).ReportDtos.Count);
            });
        }

        [Fact]
        public void AdvancedCustomReportCountsThroughTheGivenSqlOverTheWholeRange()
        {
            Run(() =>
            {
                var s = Seeded.Make("adv");
                // Builds one Field element that counts TotalTicket for service S in branch A.
                Func<string, string> field = property => "<Element Type=\"Field\" Left=\"0\" Top=\"0\" Width=\"100\" Height=\"20\">"
                    + "<Branches><Branch>" + s.BranchA + "</Branch></Branches><ReportType>Service</ReportType>"
                    + "<Properties><Property>" + property + "</Property><PropertyType>Count</PropertyType></Properties>"
                    + "<Details><Detail><Id>" + s.ServiceS + "</Id></Detail></Details></Element>";
                using (var db = new EvneNoEntities())
                {
                    db.qmReport.Add(new qmReport { ReportName = "Advanced-adv", ReportXaml = "<Report Type=\"Advanced\">" + field("TotalTicket") + "</Report>" });
                    // Ticket 10 is printed exactly at D2's midnight and never called, which probes
                    // the start of D2 in the range.
                    db.qmTicket.Add(new qmTicket { TicketPrefix = "P", TicketNumber = 10, BranchID = s.BranchA, ServiceID = s.ServiceS, SegmentID = s.SegmentG, PrintTime = Seeded.D2, IsPrinted = true });
                    db.SaveChanges();
                }
                var page = ReportSite.Follow(Site.Form("ReportName", "Advanced-adv", "ReportType", "Generic", "StartDate", "2024-03-04", "FinishDate", "2024-03-05"));
                // PrintTime >= '2024/03/04' And PrintTime <= '2024/03/05 23:00:00': tickets 1, 5, 6 and 7 of D1, 2, 3 and 4 of D2
                // and 10, printed at D2's midnight.
                Assert.Contains("<td class=\"value\">8</td>", page.Body);
                using (var db = new EvneNoEntities())
                {
                    int reportId = db.qmReport.Single(r => r.ReportName == "Advanced-adv").ReportID;
                    // The advanced report logs its request under user 1, like the fixed reports.
                    Assert.Contains(db.qmReportLog.ToList(), log => log.ReportID == reportId && log.UserID == 1);
                    // A second transfer of ticket 1 (09:20, called 09:22): its 2 minutes from the first transfer's call are a step.
                    var t1 = db.qmTicket.Single(x => x.BranchID == s.BranchA && x.TicketNumber == 1).TicketID;
                    // This transfer starts from TB, where the first transfer ended. It is saved
                    // further down, before GetFigure reads it.
                    db.qmTransfer.Add(new qmTransfer { TicketID = t1, TerminalID = s.TerminalB, TransferTime = TimeSpan.Parse("09:20"), TransferCallTime = TimeSpan.Parse("09:22"), TransferCalled = true });
                    // Percentages and names over both branches, from one called appointment ticket alone in its day.
                    var ap = db.qmAppointment.Add(new qmAppointment { ApointmentName = "Ap-adv", BranchID = s.BranchA, ServiceID = s.ServiceS, SegmentID = s.SegmentG, StartDate = Seeded.D1, EndDate = Seeded.D1, CheckInTime = Seeded.D1 });
                    db.SaveChanges();
                    // Ticket 12 is the only ticket on 2030-01-01 in either branch, called but
                    // never ended, so each share computed over that day is 100.
                    db.qmTicket.Add(new qmTicket { TicketPrefix = "P", TicketNumber = 12, BranchID = s.BranchA, ServiceID = s.ServiceS, SegmentID = s.SegmentG, IsPrinted = true,
                        PrintTime = new DateTime(2030, 1, 1, 10, 0, 0), CallingTime = new DateTime(2030, 1, 1, 10, 5, 0), CalledUserID = 1, AppointmentID = ap.AppointmentID });
                    // Like field, but over both branches and with the report type, property,
                    // property type and detail ID chosen by the caller.
                    Func<string, string, string, int, string> el = (type, property, kind, id) => "<Element Type=\"Field\" Left=\"0\" Top=\"0\" Width=\"1\" Height=\"1\">"
                        + "<Branches><Branch>" + s.BranchA + "</Branch><Branch>" + s.BranchB + "</Branch></Branches><ReportType>" + type + "</ReportType>"
                        + "<Properties><Property>" + property + "</Property><PropertyType>" + kind + "</PropertyType></Properties>"
                        + "<Details><Detail><Id>" + id + "</Id></Detail></Details></Element>";
                    int a = ap.AppointmentID;
                    // Four percentage elements and one name element.
                    db.qmReport.Add(new qmReport { ReportName = "Shares-adv", ReportXaml = "<Report Type=\"Advanced\">" + el("Appointment", "TotalTicket", "Percentage", a)
                        + el("Appointment", "CalledTicket", "Percentage", a) + el("Appointment", "PerformancePerc", "Percentage", a)
                        + el("Service", "TotalTicket", "Percentage", s.ServiceS) + el("Appointment", "Name", "Normal", a) + "</Report>" });
                    db.SaveChanges();
                    // GetFigure is called directly on a new controller rather than through a
                    // request. The transfer added above is already saved at this point.
                    Assert.Equal(TimeSpan.FromMinutes(2), new ReportsController().GetFigure<qmTicket>("TicketID", t1, "MinimumProcessTime", "Classic", s.BranchA, Seeded.D1, Seeded.D2));
                }
                // The range covers only 2030-01-01, so ticket 12 is the sole ticket counted.
                page = ReportSite.Follow(Site.Form("ReportName", "Shares-adv", "ReportType", "Generic", "StartDate", "2030-01-01", "FinishDate", "2030-01-01"));
                // Split yields one more piece than there are matches, so 5 pieces mean exactly
                // four cells of 100, one per percentage element.
                Assert.Equal(5, page.Body.Split(new[] { "<td class=\"value\">100</td>" }, StringSplitOptions.None).Length);
                // The appointment name appears with a trailing space and is expected only once.
                Assert.Contains("<td class=\"value\">Ap-adv </td>", page.Body);
                Assert.DoesNotContain("Ap-adv,Ap-adv", page.Body);
            });
        }

        [Fact]
        public void ExportExcelQuotesTheDatedFileName()
        {
            Run(() =>
            {
                // ExportExcel writes to the response itself; the lambda returns null because there
                // is no ActionResult to hand back.
                var page = Site.Get<ReportsController>(c => { c.ExportExcel(new System.Collections.Generic.List<Array> { new[] { "Name" }, new[] { "A" } }); return null; }, "/Reports/ExportExcel");
                // The long date may contain spaces, so the file name in the header is expected
                // inside quotes.
                Assert.Equal("attachment; filename=\"Report-" + DateTime.Now.ToLongDateString() + ".xlsx\"", page.Context.Response.Headers["content-disposition"]);
            });
        }
    }
}
