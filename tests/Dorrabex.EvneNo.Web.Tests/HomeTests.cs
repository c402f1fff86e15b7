/*
 * Tests the home pages against a fresh database: helpers insert a branch with one service, segment
 * and terminal, and a user, then each test adds its own rows, calls a HomeController action
 * through Site inside the hosted domain, and checks the rendered HTML or redirect. The dashboard
 * and history tests trace known tickets to exact counts and an exact ordered journey. Tests that
 * sign in as another user through Site.User put it back to 1 before asserting.
 */
using Dorrabex.EvneNo.Web.Controllers;
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.Tests.Harness;
using System;
using System.Linq;
using Xunit;

namespace Dorrabex.EvneNo.Web.Tests
{
    public class HomeTests : WebTest
    {
        /// <summary>A branch with one service, one segment and one terminal; returns their ids.</summary>
        internal static int[] MakeBranch(string name)
        {
            // Each SaveChanges fills in the generated id that the next rows point to, so the
            // branch is saved before its service, and the service before its segment.
            using (var db = new EvneNoEntities())
            {
                var branch = new qmBranch { BranchName = name, CreationDate = DateTime.Now };
                db.qmBranch.Add(branch);
                db.SaveChanges();
                var service = new qmService { BranchID = branch.BranchID, ServiceName = name + " service", ServicePrefix = "S" };
                db.qmService.Add(service);
                db.SaveChanges();
                var segment = new qmSegment { ServiceID = service.ServiceID, SegmentName = name + " segment", SegmentPrefix = "A", TicketStartNumber = 1, TicketFinishNumber = 999 };
                var terminal = new qmTerminal { BranchID = branch.BranchID, TerminalName = name + " T1" };
                db.qmSegment.Add(segment);
                db.qmTerminal.Add(terminal);
                db.SaveChanges();
                // Ids come back in a fixed order: 0 branch, 1 service, 2 segment, 3 terminal; the
                // tests index into this array.
                return new[] { branch.BranchID, service.ServiceID, segment.SegmentID, terminal.TerminalID };
            }
        }

        internal static int MakeUser(string name, int roleId)
        {
            using (var db = new EvneNoEntities())
            {
                // CreatedUserID 1 is the user the harness signs in by default.
                var user = new qmUser { Username = name, FullName = name, Gender = "Male", UserRoleID = roleId, CreationDate = DateTime.Now, CreatedUserID = 1 };
                db.qmUser.Add(user);
                db.SaveChanges();
                return user.UserID;
            }
        }

        [Fact]
        public void HomePageShowsTheMenuOfTheSignedInUsersRole()
        {
            Run(() =>
            {
                // Signed in as user 1; the page must show the module menu with links and the
                // txtPrefix field.
                var page = Site.Get<HomeController>(c => c.Index(), "/Home/Index");
                Assert.Contains("<ul class=\"modules\">", page.Body);
                Assert.Contains("<a href=\"/SystemLog\">SystemLog</a>", page.Body);
                Assert.Contains("<a href=\"/Appointment\">Appointment</a>", page.Body);
                Assert.Contains("name=\"txtPrefix\"", page.Body);
            });
        }

        [Fact]
        public void LiveDashboardCountsTodaysTicketsOfTheUsersBranches()
        {
            Run(() =>
            {
                // Two branches; only the first is linked to the user below, so the second's rows
                // must stay off the dashboard.
                int[] mine = MakeBranch("Dash North");
                int[] other = MakeBranch("Dash South");
                int userId = MakeUser("dashuser", 1);
                DateTime now = DateTime.Now;
                using (var db = new EvneNoEntities())
                {
                    // Only the first branch is given to the user.
                    db.qmUserBranch.Add(new qmUserBranch { UserID = userId, BranchID = mine[0], CreationDate = now, CreatedUserID = 1 });
                    // Ended, called and waiting today; one of yesterday; one of a branch the user does not see.
                    var ended = new qmTicket { BranchID = mine[0], ServiceID = mine[1], SegmentID = mine[2], TicketPrefix = "A", TicketNumber = 1, IsPrinted = true,
                        PrintTime = now.AddMinutes(-30), CalledTerminalID = mine[3], CallingTime = now.AddMinutes(-20), EndTime = now.AddMinutes(-10) };
                    // Tickets 1 to 3 are today's, 4 is yesterday's, 5 is in the other branch:
                    // today 3; called 2 (numbers 1 and 2); ended 1 (number 1).
                    db.qmTicket.Add(ended);
                    db.qmTicket.Add(new qmTicket { BranchID = mine[0], ServiceID = mine[1], SegmentID = mine[2], TicketPrefix = "A", TicketNumber = 2, IsPrinted = true,
                        PrintTime = now.AddMinutes(-25), CalledTerminalID = mine[3], CallingTime = now.AddMinutes(-5) });
                    db.qmTicket.Add(new qmTicket { BranchID = mine[0], ServiceID = mine[1], SegmentID = mine[2], TicketPrefix = "A", TicketNumber = 3, IsPrinted = true, PrintTime = now });
                    db.qmTicket.Add(new qmTicket { BranchID = mine[0], ServiceID = mine[1], SegmentID = mine[2], TicketPrefix = "A", TicketNumber = 4, IsPrinted = true,
                        PrintTime = now.AddDays(-1), CalledTerminalID = mine[3], CallingTime = now.AddDays(-1), EndTime = now.AddDays(-1) });
                    db.qmTicket.Add(new qmTicket { BranchID = other[0], ServiceID = other[1], SegmentID = other[2], TicketPrefix = "A", TicketNumber = 5, IsPrinted = true, PrintTime = now });
                    // Saving here gives ended its TicketID, which the transfer row needs.
                    db.SaveChanges();
                    // TransferTime holds only a time of day, so it is taken from now with
                    // TimeOfDay.
                    db.qmTransferService.Add(new qmTransferService { TicketID = ended.TicketID, TerminalID = mine[3], TransferSegmentID = mine[2], TransferTime = now.AddMinutes(-15).TimeOfDay });
                    // This connection makes the terminal online and ties it to dashuser, as the
                    // branch and terminal rows expect.
                    db.qmTerminalConnection.Add(new qmTerminalConnection { TerminalID = mine[3], UserID = userId, ConnectionID = "c1" });
                    db.SaveChanges();
                }

                Site.User = userId;
                // The content action gives the figures alone; the full dashboard page below must
                // also show them and refer to LiveDashboardContent.
                var content = Site.Get<HomeController>(c => c.LiveDashboardContent(), "/Home/LiveDashboardContent");
                var page = Site.Get<HomeController>(c => c.LiveDashboard(), "/Home/LiveDashboard");
                // Reset before any assert can throw, so later tests run as user 1 again.
                Site.User = 1;

                Assert.Contains("<span id=\"todayTickets\">3</span>", content.Body);
                Assert.Contains("<span id=\"calledTickets\">2</span>", content.Body);
                Assert.Contains("<span id=\"endedTickets\">1</span>", content.Body);
                Assert.Contains("<span id=\"transferCount\">1</span>", content.Body);
                // The service row counts today's three tickets of the branch.
                Assert.Contains("<tr><td>Dash North service</td><td>3</td></tr>", content.Body);
                // Branch row: one online terminal, all four tickets the branch ever had.
                Assert.Contains("<tr><td>Dash North</td><td>1</td><td>4</td></tr>", content.Body);
                // Terminal row: T1 shows 2, matching today's tickets called there (1 and 2), and
                // its connected user.
                Assert.Contains("<tr><td>Dash North</td><td>Dash North T1</td><td>2</td><td>dashuser</td></tr>", content.Body);
                Assert.DoesNotContain("Dash South", content.Body);
                Assert.Contains("<span id=\"todayTickets\">3</span>", page.Body);
                Assert.Contains("LiveDashboardContent", page.Body);
            });
        }

        [Fact]
        public void LiveDashboardSendsAHardTerminalUserToTheWebTerminal()
        {
            Run(() =>
            {
                // A user with role 2 must be sent to /WebTerminal instead of seeing the dashboard.
                Site.User = MakeUser("hardterminal", 2);
                var page = Site.Get<HomeController>(c => c.LiveDashboard(), "/Home/LiveDashboard");
                Site.User = 1;
                Assert.Equal("/WebTerminal", page.Redirect);
            });
        }

        [Fact]
        public void TicketHistoryShowsTheJourneyOfOneTicketInTimeOrder()
        {
            Run(() =>
            {
                // One branch with a second service, segment and terminal, so a ticket can be moved
                // between them.
                int[] b = MakeBranch("Track");
                DateTime day = DateTime.Today;
                int ticketId;
                using (var db = new EvneNoEntities())
                {
                    var service2 = new qmService { BranchID = b[0], ServiceName = "Track cashier", ServicePrefix = "C" };
                    db.qmService.Add(service2);
                    var terminal2 = new qmTerminal { BranchID = b[0], TerminalName = "Track T2" };
                    db.qmTerminal.Add(terminal2);
                    // Saved first so service2.ServiceID exists for segment2.
                    db.SaveChanges();
                    var segment2 = new qmSegment { ServiceID = service2.ServiceID, SegmentName = "Track cashier segment", SegmentPrefix = "C", TicketStartNumber = 1, TicketFinishNumber = 99 };
                    db.qmSegment.Add(segment2);
                    // Ticket H7: printed 09:00, called at T1 09:05, ended 09:30 today.
                    var ticket = new qmTicket { BranchID = b[0], ServiceID = b[1], SegmentID = b[2], TicketPrefix = "H", TicketNumber = 7, IsPrinted = true,
                        PrintTime = day.AddHours(9), CalledTerminalID = b[3], CallingTime = day.AddHours(9).AddMinutes(5), EndTime = day.AddHours(9).AddMinutes(30) };
                    db.qmTicket.Add(ticket);
                    db.SaveChanges();
                    ticketId = ticket.TicketID;
                    // Moved to the cashier service at 09:10 and called there by T2 at 09:20; times
                    // of day join the print date on the page.
                    db.qmTransferService.Add(new qmTransferService { TicketID = ticketId, TerminalID = b[3], TransferSegmentID = segment2.SegmentID, CalledTerminalID = terminal2.TerminalID,
                        TransferTime = new TimeSpan(9, 10, 0), TransferCallTime = new TimeSpan(9, 20, 0) });
                    // Sent back from T2 to T1 at 09:22 and called at 09:25.
                    db.qmTransfer.Add(new qmTransfer { TicketID = ticketId, TerminalID = terminal2.TerminalID, TransferTerminalID = b[3],
                        TransferTime = new TimeSpan(9, 22, 0), TransferCallTime = new TimeSpan(9, 25, 0) });
                    // A history entry at 09:26 appears as "Parked" at T1.
                    db.qmTicketHistory.Add(new qmTicketHistory { TicketID = ticketId, TerminalID = b[3], ActionTime = day.AddHours(9).AddMinutes(26) });
                    db.SaveChanges();
                }

                int branchId = b[0];
                var page = Site.Get<HomeController>(c => c.TicketHistory(DateTime.Today, "H", 7, branchId), "/Home/TicketHistory");

                // Pairs each table cell with the cell after it, giving "time action" steps such as
                // "… 09:00:00 Print".
                var steps = System.Text.RegularExpressions.Regex.Matches(page.Body, @"<td>([^<]*)</td>\s*<td>([^<]*)</td>")
                    .Cast<System.Text.RegularExpressions.Match>().Select(m => m.Groups[1].Value + " " + m.Groups[2].Value).ToList();
                string d = day.ToString("yyyy-MM-dd ");
                // Rows from the ticket, both transfer tables and the history must merge into one
                // list in time order, print first and end last.
                Assert.Equal(new[] { d + "09:00:00 Print", d + "09:05:00 Call (Track T1)", d + "09:10:00 Transfer Service (Track cashier)",
                    d + "09:20:00 Call (Track T2)", d + "09:22:00 Transfer Terminal (Track T1)", d + "09:25:00 Call (Track T1)", d + "09:26:00 Parked (Track T1)", d + "09:30:00 End" }, steps);
            });
        }

        [Fact]
        public void TicketHistorySaysNotFoundForAnUnknownTicket()
        {
            Run(() =>
            {
                // No ticket Q404 exists, so the page shows a single Not Found cell.
                var page = Site.Get<HomeController>(c => c.TicketHistory(DateTime.Today, "Q", 404, 1), "/Home/TicketHistory");
                Assert.Contains("<td>Not Found</td>", page.Body);
            });
        }

        [Fact]
        public void OfflineDevicesListsKiosksAndSignagesWithoutAConnection()
        {
            Run(() =>
            {
                // One kiosk and one signage get a connection row; the other of each has none and
                // must be listed as Offline.
                int[] b = MakeBranch("Offline");
                using (var db = new EvneNoEntities())
                {
                    var online = new qmKiosk { BranchID = b[0], KioskName = "Kiosk online" };
                    db.qmKiosk.Add(online);
                    db.qmKiosk.Add(new qmKiosk { BranchID = b[0], KioskName = "Kiosk offline" });
                    var onlineDs = new qmDigitalSignage { BranchID = b[0], DigitalSignageName = "DS online" };
                    db.qmDigitalSignage.Add(onlineDs);
                    db.qmDigitalSignage.Add(new qmDigitalSignage { BranchID = b[0], DigitalSignageName = "DS offline" });
                    // Saved first so the devices' ids exist for their connection rows.
                    db.SaveChanges();
                    db.qmConnection.Add(new qmConnection { DeviceID = online.KioskID, DeviceType = "Kiosk", Token = "k" });
                    db.qmConnection.Add(new qmConnection { DeviceID = onlineDs.DigitalSignageID, DeviceType = "Digital Signage", Token = "d" });
                    db.SaveChanges();
                }
                var page = Site.Get<HomeController>(c => c.OfflineDevices(), "/Home/OfflineDevices");
                Assert.Contains("<td>Kiosk offline</td>", page.Body);
                Assert.Contains("<td>DS offline</td>", page.Body);
                Assert.Contains("<td>Offline</td>", page.Body);
                Assert.DoesNotContain("Kiosk online", page.Body);
                Assert.DoesNotContain("DS online", page.Body);
                // A request through the whole pipeline carries no signed-in session, so the list
                // must not appear in it.
                Assert.DoesNotContain("Kiosk offline", Site.Request("/Home/OfflineDevices"));
            });
        }
    }
}
