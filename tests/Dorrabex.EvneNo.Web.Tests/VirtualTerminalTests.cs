/*
 * Drives VirtualTerminalController through the Site harness against the database. Each test seeds
 * a desk with Desk.Make, whose pages echo names such as "X branch", "X service" and "X segment",
 * adds terminals and tickets, and edits rows directly through EvneNoEntities. It then requests
 * pages and asserts on their HTML and on the rows they changed. The tests cover opening a terminal
 * (which closes tickets left before a service's reset as no-show), the queue, called, history,
 * parked and online panels, transfers to a terminal or a segment, and ticket notes. Bare
 * Site.Request calls made without a session come before the real calls, to show they change
 * nothing.
 */
using Dorrabex.EvneNo.Web.Controllers;
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.Tests.Harness;
using System;
using System.Linq;
using Xunit;

namespace Dorrabex.EvneNo.Web.Tests
{
    public class VirtualTerminalTests : WebTest
    {
        [Fact]
        public void OpenFindsThisComputersTerminalAndClosesTicketsLeftBeforeTheReset()
        {
            Run(() =>
            {
                var desk = Desk.Make("Virtual", "VI");
                int other = desk.Terminal("Virtual other");
                // The 9301 passed here matches the TransferRuleGroupID of the two rules added
                // below; their targets appear as options once this terminal is opened. The
                // loopback address is what Index reports as "This computer".
                int terminal = desk.Terminal("Virtual counter", 9301, "127.0.0.1");
                // Printed at 00:00:00 today, one second before the 00:00:01 reset set below, so it
                // counts as left before the reset and must be closed.
                int stale = desk.Ticket(100, DateTime.Today);
                // One served by the other counter; one left from last year's 31 December in a service still in use.
                int served = desk.Ticket(101, DateTime.Today);
                var past = Desk.Make("Past", "PS");
                int old = past.Ticket(100, new DateTime(DateTime.Today.Year - 1, 12, 31));
                past.Ticket(101);
                using (var db = new EvneNoEntities())
                {
                    // Being called by the other terminal is what keeps this ticket open; the
                    // assertions below require its NoShow to stay false.
                    db.qmTicket.Find(served).CalledTerminalID = other;
                    // The service resets at 00:00:01; its last ticket was printed at 00:00.
                    db.qmService.Find(desk.ServiceID).ResetTime = new TimeSpan(0, 0, 1);
                    // Group 9301 gets one segment target (IsTerminal false) and one terminal
                    // target (IsTerminal true); both become options on the opened terminal page.
                    db.qmTransferRule.Add(new qmTransferRule { TransferRuleGroupID = 9301, IsTerminal = false, TransferID = desk.SegmentID });
                    db.qmTransferRule.Add(new qmTransferRule { TransferRuleGroupID = 9301, IsTerminal = true, TransferID = other });
                    db.SaveChanges();
                }
                // Index picks the terminal whose address matches this machine and lists the
                // branches; GetTerminals then lists the terminals of the chosen branch.
                var page = Site.Get<VirtualTerminalController>(c => c.Index(), "/VirtualTerminal/Index");
                Assert.Contains("This computer: Virtual counter", page.Body);
                Assert.Contains("<option value=\"" + desk.BranchID + "\">Virtual branch</option>", page.Body);
                page = Site.Get<VirtualTerminalController>(c => c.GetTerminals(desk.BranchID), "/VirtualTerminal/GetTerminals");
                Assert.Contains("<option value=\"" + terminal + "\">Virtual counter (7)</option>", page.Body);

                // Terminal reads the chosen terminal id from the lstTerminal field of the posted
                // FormCollection.
                var form = Site.Form("lstTerminal", terminal.ToString());
                page = Site.Post<VirtualTerminalController>(c => c.Terminal(new System.Web.Mvc.FormCollection(form)), "/VirtualTerminal/Terminal", form);
                Assert.Contains("Virtual terminal " + terminal, page.Body);
                Assert.Contains("closed as no-show", page.Body);
                Assert.Contains("<option value=\"" + other + "\">Virtual other</option>", page.Body);
                Assert.Contains("<option value=\"" + desk.SegmentID + "\">Virtual segment</option>", page.Body);
                // The stale ticket is not only flagged no-show but also stamped as called by the
                // opening terminal with a calling time. The ticket from a previous year is closed
                // too, while the one served elsewhere is left alone.
                var row = Desk.Row(stale);
                Assert.True(row.NoShow && row.CalledTerminalID == terminal && row.CallingTime != null);
                Assert.True(Desk.Row(old).NoShow);
                Assert.False(Desk.Row(served).NoShow);

                // Next day: a service whose last ticket was printed yesterday after its reset time is reset too.
                desk.Ticket(102);
                // DateTime.Today.AddSeconds(-1) is 23:59:59 yesterday, later than that day's
                // 00:00:01 reset.
                var late = Desk.Make("Late", "LA");
                late.Ticket(100, DateTime.Today.AddSeconds(-1));
                using (var db = new EvneNoEntities())
                {
                    db.qmService.Find(late.ServiceID).ResetTime = new TimeSpan(0, 0, 1);
                    db.SaveChanges();
                }
                // The same form is posted again after the first pass already closed the stale
                // tickets, so the no-show message must come from tickets added since then.
                page = Site.Post<VirtualTerminalController>(c => c.Terminal(new System.Web.Mvc.FormCollection(form)), "/VirtualTerminal/Terminal", form);
                Assert.Contains("closed as no-show", page.Body);
            });
        }

        [Fact]
        public void PanelsShowTheQueueTheCalledTicketAndTheParked()
        {
            Run(() =>
            {
                var desk = Desk.Make("Legacy", "LE");
                int terminal = desk.Terminal("Legacy counter");
                // The first ticket is marked below as called by the terminal and given a Park
                // history row. It must leave the queue but show in the called, history and parked
                // panels, while the second stays waiting.
                int called = desk.Ticket(100);
                int waiting = desk.Ticket(101);
                using (var db = new EvneNoEntities())
                {
                    var row = db.qmTicket.Find(called);
                    row.CallingTime = DateTime.Now;
                    row.CalledTerminalID = terminal;
                    db.qmTicketHistory.Add(new qmTicketHistory { TicketID = called, TerminalID = terminal, TakedAction = "Park", ActionTime = DateTime.Now });
                    // This connection row for the terminal with user 1 is what the online view is
                    // checked against; that view must show the terminal and "Administrator".
                    db.qmTerminalConnection.Add(new qmTerminalConnection { ConnectionID = "legacy", TerminalID = terminal, UserID = 1 });
                    db.SaveChanges();
                }
                var page = Site.Get<VirtualTerminalController>(c => c.GetWaitingCustomers(terminal), "/VirtualTerminal/GetWaitingCustomers");
                Assert.Contains("<td>LE101</td>", page.Body);
                Assert.Contains("<td>Legacy segment</td>", page.Body);
                Assert.DoesNotContain("LE100", page.Body);
                page = Site.Get<VirtualTerminalController>(c => c.NextCallView(called.ToString(), terminal.ToString()), "/VirtualTerminal/NextCallView");
                Assert.Contains("<td>LE100</td>", page.Body);
                Assert.Contains("<td>Legacy service</td>", page.Body);
                Assert.Contains("<td>Legacy segment</td>", page.Body);
                Assert.Contains("<td>Legacy counter macro</td>", page.Body);
                // The waiting count is 1: only the uncalled ticket is counted, not the one already
                // called.
                Assert.Contains("<tr><th>Waiting</th><td>1</td></tr>", page.Body);
                page = Site.Get<VirtualTerminalController>(c => c.TicketHistoryView(terminal), "/VirtualTerminal/TicketHistoryView");
                Assert.Contains("<td>LE100</td>", page.Body);
                page = Site.Get<VirtualTerminalController>(c => c.ParkedCustomerView(terminal), "/VirtualTerminal/ParkedCustomerView");
                Assert.Contains("<td>LE100</td>", page.Body);
                page = Site.Get<VirtualTerminalController>(c => c.OnlineTerminalView(), "/VirtualTerminal/OnlineTerminalView");
                Assert.Contains("Legacy counter (7)", page.Body);
                Assert.Contains("Administrator", page.Body);
            });
        }

        [Fact]
        public void TransfersReachTheTargetTerminalAndSegment()
        {
            Run(() =>
            {
                var desk = Desk.Make("Relay", "RE");
                int mine = desk.Terminal("Relay mine");
                int target = desk.Terminal("Relay target");
                int ticket = desk.Ticket(100);
                using (var db = new EvneNoEntities())
                {
                    var row = db.qmTicket.Find(ticket);
                    row.CallingTime = DateTime.Now;
                    row.CalledTerminalID = mine;
                    // Only the target terminal gets a connection row; TransferList is then
                    // asserted to include it with its name.
                    db.qmTerminalConnection.Add(new qmTerminalConnection { ConnectionID = "relay", TerminalID = target, UserID = 1 });
                    db.SaveChanges();
                }
                // Without a session nothing is transferred.
                string ids = "TicketID=" + ticket + "&MyTerminalID=" + mine + "&TerminalID=" + target + "&SegmentID=" + desk.SegmentID;
                // These sessionless requests carry all four ids. The Single queries at the end
                // prove they added nothing, since each transfer table must hold exactly one row
                // for the ticket.
                Site.Request("/VirtualTerminal/TransferToTerminal", ids);
                Site.Request("/VirtualTerminal/TransferToService", ids);
                var page = Site.Get<VirtualTerminalController>(c => c.TransferList(), "/VirtualTerminal/TransferList");
                Assert.Contains("<td>" + target + "</td><td>Relay target</td>", page.Body);
                var form = Site.Form("MyTerminalID", mine.ToString(), "TicketID", ticket.ToString(), "TerminalID", target.ToString());
                // The action gets the target, the ticket and the sender's own terminal; the posted
                // form carries the same ids for the request.
                page = Site.Post<VirtualTerminalController>(c => c.TransferToTerminal(target, ticket, mine), "/VirtualTerminal/TransferToTerminal", form);
                Assert.Contains("transferred to the terminal", page.Body);
                // After the transfer the ticket appears in the target terminal's queue even though
                // it was called at the sender's terminal.
                page = Site.Get<VirtualTerminalController>(c => c.GetWaitingCustomers(target), "/VirtualTerminal/GetWaitingCustomers");
                Assert.Contains("<td>RE100</td>", page.Body);

                page = Site.Get<VirtualTerminalController>(c => c.TransferServiceList(), "/VirtualTerminal/TransferServiceList");
                Assert.Contains("<td>" + desk.SegmentID + "</td><td>Relay segment</td><td>Relay service</td>", page.Body);
                form = Site.Form("TerminalID", mine.ToString(), "TicketID", ticket.ToString(), "SegmentID", desk.SegmentID.ToString());
                page = Site.Post<VirtualTerminalController>(c => c.TransferToService(desk.SegmentID, ticket, mine), "/VirtualTerminal/TransferToService", form);
                Assert.Contains("transferred to the segment", page.Body);
                using (var db = new EvneNoEntities())
                {
                    var transfer = db.qmTransfer.Single(x => x.TicketID == ticket);
                    // Each record keeps the sending terminal and its target, and both transfer
                    // actions leave TransferCalled null.
                    Assert.True(transfer.TerminalID == mine && transfer.TransferTerminalID == target && transfer.TransferCalled == null);
                    var toService = db.qmTransferService.Single(x => x.TicketID == ticket);
                    Assert.True(toService.TerminalID == mine && toService.TransferSegmentID == desk.SegmentID && toService.TransferCalled == null);
                }
            });
        }

        [Fact]
        public void NoteGoesOnTheTerminalsLastCalledTicket()
        {
            Run(() =>
            {
                var desk = Desk.Make("Jot", "JO");
                int terminal = desk.Terminal("Jot counter");
                int earlier = desk.Ticket(100);
                int last = desk.Ticket(101);
                using (var db = new EvneNoEntities())
                {
                    // The earlier ticket is called five minutes before the last one, so calling
                    // time decides which ticket is the terminal's last called.
                    db.qmTicket.Find(earlier).CallingTime = DateTime.Now.AddMinutes(-5);
                    db.qmTicket.Find(earlier).CalledTerminalID = terminal;
                    db.qmTicket.Find(last).CallingTime = DateTime.Now;
                    db.qmTicket.Find(last).CalledTerminalID = terminal;
                    db.SaveChanges();
                }
                // Sent without a session, the note is not stored.
                Site.Request("/VirtualTerminal/SendTicketNote", "TerminalID=" + terminal + "&TicketNote=x");
                Assert.Null(Desk.Row(last).TicketNote);
                var form = Site.Form("TerminalID", terminal.ToString(), "TicketNote", "left a bag");
                var page = Site.Post<VirtualTerminalController>(c => c.SendTicketNote(terminal, "left a bag"), "/VirtualTerminal/SendTicketNote", form);
                Assert.Contains("Note saved.", page.Body);
                // The note lands only on the latest call; the earlier ticket keeps a null note.
                Assert.Equal("left a bag", Desk.Row(last).TicketNote);
                Assert.Null(Desk.Row(earlier).TicketNote);
            });
        }
    }
}
