/*
 * Tests the Diagnose console. It seeds rows with Desk: a branch, a service working 00:00 to
 * 23:59:59, and a segment numbered 100 to 199. Terminals get a TT, ST, FIFO macro. The tests drive
 * ticket printing, calling and resetting through the controller, then read the ticket, transfer
 * and history rows back to check what each action changed.
 */
using Dorrabex.EvneNo.Web.Controllers;
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.Tests.Harness;
using System;
using System.Linq;
using Xunit;

namespace Dorrabex.EvneNo.Web.Tests
{
    public class DiagnoseTests : WebTest
    {
        /// <summary>
        /// Checks that the console's select lists offer the seeded branch, service, segment,
        /// terminal and user 1, and that the reset form posts to ResetPostTickets.
        /// </summary>
        [Fact]
        public void ConsoleListsWhatItsFormsPickFrom()
        {
            Run(() =>
            {
                var desk = Desk.Make("Console", "CO");
                int terminal = desk.Terminal("Console counter");
                var page = Site.Get<DiagnoseController>(c => c.Index(), "/Diagnose/Index");
                Assert.Contains("<option value=\"" + desk.BranchID + "\">Console branch</option>", page.Body);
                Assert.Contains("<option value=\"" + desk.ServiceID + "\">Console service</option>", page.Body);
                // A segment option names its service id in brackets.
                Assert.Contains("<option value=\"" + desk.SegmentID + "\">Console segment (service " + desk.ServiceID + ")</option>", page.Body);
                // A terminal option shows its name and its TerminalNumber, which Desk sets to 7.
                Assert.Contains("<option value=\"" + terminal + "\">Console counter (7)</option>", page.Body);
                Assert.Contains("<option value=\"1\">Administrator</option>", page.Body);
                Assert.Contains("action=\"/Diagnose/ResetPostTickets\"", page.Body);
            });
        }

        /// <summary>
        /// Checks that printed tickets number on within the segment's range and wrap to its start
        /// number.
        /// </summary>
        [Fact]
        public void PrintNumbersTicketsOnWithinTheSegmentAndStartsAgainAtItsEnd()
        {
            Run(() =>
            {
                var desk = Desk.Make("Print", "PR");
                using (var db = new EvneNoEntities())
                {
                    // The range becomes 100 to 101: the first ticket is 100, the second 101, and
                    // the third wraps to 100.
                    db.qmSegment.Find(desk.SegmentID).TicketFinishNumber = 101;
                    db.SaveChanges();
                }
                var page = Site.Get<DiagnoseController>(c => c.RequestGenerateTicket(desk.ServiceID, desk.SegmentID, desk.BranchID, null, null), "/Diagnose/RequestGenerateTicket");
                Assert.Contains("Ticket PR100", page.Body);
                Assert.Contains("<td>Print segment</td>", page.Body);
                Site.Get<DiagnoseController>(c => c.RequestGenerateTicket(desk.ServiceID, desk.SegmentID, desk.BranchID, null, null), "/Diagnose/RequestGenerateTicket");
                // The third ticket is printed while the service runs 24 hours.
                using (var db = new EvneNoEntities())
                {
                    // Is24Hours is set only before the third print; numbering still wraps to 100.
                    db.qmService.Find(desk.ServiceID).Is24Hours = true;
                    db.SaveChanges();
                }
                page = Site.Get<DiagnoseController>(c => c.RequestGenerateTicket(desk.ServiceID, desk.SegmentID, desk.BranchID, null, null), "/Diagnose/RequestGenerateTicket");
                Assert.Contains("Ticket PR100", page.Body);
                using (var db = new EvneNoEntities())
                {
                    var printed = db.qmTicket.Where(x => x.ServiceID == desk.ServiceID).OrderBy(x => x.TicketID).ToList();
                    // Tickets are ordered by TicketID, which is the print order here.
                    Assert.Equal(new int?[] { 100, 101, 100 }, printed.Select(x => x.TicketNumber).ToArray());
                    Assert.All(printed, x => Assert.True(x.TicketPrefix == "PR" && x.SegmentID == desk.SegmentID && x.BranchID == desk.BranchID && x.IsPrinted));
                }
            });
        }

        /// <summary>
        /// Checks that no ticket is made while the service is paused or before its work start.
        /// </summary>
        [Fact]
        public void PrintDuringTheServicesPauseGivesNoTicket()
        {
            Run(() =>
            {
                var desk = Desk.Make("Pause", "PS");
                using (var db = new EvneNoEntities())
                {
                    var service = db.qmService.Find(desk.ServiceID);
                    // The pause runs from 00:00 to 23:59:59, so almost any run time falls inside
                    // it.
                    service.PauseStart = TimeSpan.Zero;
                    service.PauseEnd = new TimeSpan(23, 59, 59);
                    db.SaveChanges();
                }
                var page = Site.Get<DiagnoseController>(c => c.RequestGenerateTicket(desk.ServiceID, desk.SegmentID, desk.BranchID, null, null), "/Diagnose/RequestGenerateTicket");
                // Instead of a number, the page shows "PAUSE0".
                Assert.Contains("Ticket PAUSE0", page.Body);
                // Nor before the work start (23:59:59) with the pause over.
                using (var db = new EvneNoEntities())
                {
                    var service = db.qmService.Find(desk.ServiceID);
                    service.PauseEnd = TimeSpan.Zero;
                    // WorkTimeStart becomes Desk's WorkTimeFinish, 23:59:59, so the clock is
                    // before work start.
                    service.WorkTimeStart = service.WorkTimeFinish;
                    db.SaveChanges();
                }
                page = Site.Get<DiagnoseController>(c => c.RequestGenerateTicket(desk.ServiceID, desk.SegmentID, desk.BranchID, null, null), "/Diagnose/RequestGenerateTicket");
                Assert.Contains("Ticket PAUSE0", page.Body);
                // Neither refused print may have stored a ticket.
                using (var db = new EvneNoEntities())
                    Assert.False(db.qmTicket.Any(x => x.ServiceID == desk.ServiceID));
            });
        }

        /// <summary>
        /// Checks that each call ends the terminal's previous ticket and picks the next one through
        /// the terminal's macro, and that an Advance line skips its count past an unrelated last
        /// call.
        /// </summary>
        [Fact]
        public void CallEndsThePreviousTicketAndCallsTheNextByTheMacro()
        {
            Run(() =>
            {
                var desk = Desk.Make("Caller", "CA");
                int terminal = desk.Terminal("Caller counter");
                int first = desk.Ticket(100);
                int second = desk.Ticket(101);
                // The macro finds no transfers on its TT and ST lines, so its FIFO line takes the
                // oldest waiting ticket, CA100.
                var page = Site.Get<DiagnoseController>(c => c.RequestCallTicket(terminal, 1), "/Diagnose/RequestCallTicket");
                Assert.Contains("Called: CA100", page.Body);
                Assert.Contains("Ticket ID " + first + " at terminal " + terminal + " by user 1", page.Body);
                page = Site.Get<DiagnoseController>(c => c.RequestCallTicket(terminal, 1), "/Diagnose/RequestCallTicket");
                Assert.Contains("Called: CA101", page.Body);
                // The second call filled EndTime on the first ticket.
                var row = Desk.Row(first);
                Assert.True(row.CalledTerminalID == terminal && row.CalledUserID == 1 && row.EndTime != null);
                row = Desk.Row(second);
                Assert.True(row.CallingTime != null && row.CalledTerminalID == terminal && row.EndTime == null);
                page = Site.Get<DiagnoseController>(c => c.RequestCallTicket(terminal, 1), "/Diagnose/RequestCallTicket");
                // With nothing waiting, the page shows "NO CUSTOMER9999", and that call ends
                // CA101.
                Assert.Contains("Called: NO CUSTOMER9999", page.Body);
                Assert.NotNull(Desk.Row(second).EndTime);

                // By an Advance line of count 1: the last call, a ticket of no segment, is passed over; once
                // the count is used up the waiting ticket is still called.
                desk.Ticket(102);
                desk.Ticket(103);
                using (var db = new EvneNoEntities())
                {
                    var t = db.qmTerminal.Find(terminal);
                    // The terminal's macro is replaced by a single Advance line for the desk's
                    // segment with count 1.
                    db.qmMacro.Find(t.MacroID).XMLField = "<macro><line type=\"Advance\"><ad><service>" + desk.ServiceID + "</service><segment>" + desk.SegmentID + "</segment><count>1</count></ad></line></macro>";
                    // This ticket has no segment and is marked as the terminal's latest call.
                    db.qmTicket.Add(new qmTicket { ServiceID = desk.ServiceID, TicketPrefix = "X", TicketNumber = 500, PrintTime = DateTime.Now, CallingTime = DateTime.Now, CalledTerminalID = terminal });
                    db.SaveChanges();
                }
                page = Site.Get<DiagnoseController>(c => c.RequestCallTicket(terminal, 1), "/Diagnose/RequestCallTicket");
                Assert.Contains("Called: CA102", page.Body);
                page = Site.Get<DiagnoseController>(c => c.RequestCallTicket(terminal, 1), "/Diagnose/RequestCallTicket");
                Assert.Contains("Called: CA103", page.Body);
            });
        }

        /// <summary>
        /// Checks that ResetTickets cancels the open tickets only of services whose reset time
        /// matches the given hour and minute, and leaves other services' tickets and history alone.
        /// </summary>
        [Fact]
        public void ResetCancelsTheOpenTicketsOfTheServicesWhoseResetTimeMatches()
        {
            Run(() =>
            {
                var reset = Desk.Make("Reset", "RS");
                var kept = Desk.Make("Kept", "KE");
                using (var db = new EvneNoEntities())
                {
                    // The reset desk's service resets at 21:30.
                    db.qmService.Find(reset.ServiceID).ResetTime = new TimeSpan(21, 30, 0);
                    // Its hour is one reset time's and its minute the other's: no match.
                    db.qmService.Find(kept.ServiceID).ResetTime = new TimeSpan(8, 30, 0);
                    db.qmService.Find(kept.ServiceID).Reset2Time = new TimeSpan(21, 0, 0);
                    db.SaveChanges();
                }
                // One ticket waits and the other is being served, so both are open.
                int waiting = reset.Ticket(100);
                int serving = reset.Ticket(101);
                int other = kept.Ticket(100);
                using (var db = new EvneNoEntities())
                {
                    // A parked ticket of the other service stays parked.
                    db.qmTicketHistory.Add(new qmTicketHistory { TicketID = other, TakedAction = "Park", ActionTime = DateTime.Now });
                    db.qmTicket.Find(serving).CallingTime = DateTime.Now;
                    db.SaveChanges();
                }
                // Today at 21:30, matching only the reset desk's ResetTime.
                var at = DateTime.Today.AddHours(21.5);
                var page = Site.Get<DiagnoseController>(c => c.ResetTickets(at), "/Diagnose/ResetTickets", "ResetTime=" + at.ToString("yyyy-MM-dd HH:mm:ss"));
                // The "(2)" count matches the two open tickets of the reset service.
                Assert.Contains("Service Reset service action (2) recovered.", page.Body);
                Assert.DoesNotContain("Kept service", page.Body);
                foreach (int id in new[] { waiting, serving })
                {
                    var row = Desk.Row(id);
                    // Both tickets get the note and an EndTime, and even the waiting one is given
                    // a CallingTime.
                    Assert.True(row.TicketNote == "CANCELLED BY SYSTEM" && row.EndTime != null && row.CallingTime != null);
                }
                var untouched = Desk.Row(other);
                Assert.True(untouched.EndTime == null && untouched.TicketNote == null);
                using (var db = new EvneNoEntities())
                    Assert.Equal("Park", db.qmTicketHistory.Single(x => x.TicketID == other).TakedAction);
            });
        }

        /// <summary>
        /// Checks that the posted reset, given only a time of day, cancels the matching service's
        /// tickets and marks their transfers as called.
        /// </summary>
        [Fact]
        public void PostedResetAlsoClosesTheTransfersIntoTheService()
        {
            Run(() =>
            {
                // A second desk exists, yet the message must name only the Post service.
                Desk.Make("Post other", "PO");
                var desk = Desk.Make("Post", "PT");
                int terminal = desk.Terminal("Post counter");
                int ticket = desk.Ticket(100);
                using (var db = new EvneNoEntities())
                {
                    db.qmService.Find(desk.ServiceID).ResetTime = new TimeSpan(22, 45, 0);
                    var row = db.qmTicket.Find(ticket);
                    row.CallingTime = DateTime.Now;
                    row.CalledTerminalID = terminal;
                    // A transfer of the open ticket into the desk's own segment, not yet called.
                    db.qmTransferService.Add(new qmTransferService { TicketID = ticket, TerminalID = terminal, TransferSegmentID = desk.SegmentID, TransferTime = DateTime.Now.TimeOfDay });
                    db.SaveChanges();
                }
                var form = Site.Form("ResetTime", "22:45:00");
                // The same form data is both posted and wrapped in the FormCollection that the
                // action receives.
                var page = Site.Post<DiagnoseController>(c => c.ResetPostTickets(new System.Web.Mvc.FormCollection(form)), "/Diagnose/ResetPostTickets", form);
                Assert.Contains("Service Post service action (2) recovered.", page.Body);
                Assert.Equal("CANCELLED BY SYSTEM", Desk.Row(ticket).TicketNote);
                using (var db = new EvneNoEntities())
                {
                    var transfer = db.qmTransferService.Single(x => x.TicketID == ticket);
                    // The reset marks the transfer called and gives it a call time.
                    Assert.True(transfer.TransferCalled == true && transfer.TransferCallTime != null);
                }
            });
        }
    }
}
