/*
 * Drives the web terminal controller end to end against the test database and checks the HTML,
 * redirects and rows it leaves behind. Each test builds its own branch, service, segment,
 * terminals and tickets through the Desk helper, adds extra rows directly through EvneNoEntities,
 * then calls actions through Site.Get or Site.Post and inspects the returned Page. Inside a test
 * the steps depend on each other: a ticket parked or transferred in one step is the one the next
 * step expects to call. The database is shared across steps, and the push test switches the mobile
 * feedback flag back off in a finally block.
 */
using Dorrabex.EvneNo.Web.Controllers;
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.Tests.Harness;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Dorrabex.EvneNo.Web.Tests
{
    /// <summary>
    /// Each test wraps its body in Run and uses fresh names and ticket prefixes, so rows from other
    /// tests do not match its queries or assertions.
    /// </summary>
    public class WebTerminalTests : WebTest
    {
        /// <summary>
        /// Follows one ticket, t1, through print, call, park, call back from park, transfer to a
        /// terminal, transfer to a segment and end, while t2 waits in the same segment; t2 staying
        /// uncalled until the last step shows that each transfer is served ahead of the plain
        /// queue.
        /// </summary>
        [Fact]
        public void QueueFlowPrintsCallsParksTransfersAndEndsATicket()
        {
            Run(() =>
            {
                var desk = Desk.Make("Flow", "FL");
                // The number 9101 is reused below as the TransferRuleGroupID of A's rule, which is
                // how B becomes one of A's transfer targets.
                int a = desk.Terminal("Flow A", 9101);
                int b = desk.Terminal("Flow B", 9102);
                int vb;
                using (var db = new EvneNoEntities())
                {
                    // TransferID names terminal B, so the rule is marked IsTerminal;
                    // TransferDynamicList(a) lists B because of this row.
                    db.qmTransferRule.Add(new qmTransferRule { TransferRuleGroupID = 9101, IsTerminal = true, TransferID = b });
                    // The connection row is what makes B count as online for OnlineTerminalList,
                    // with user 1 shown as Administrator.
                    db.qmTerminalConnection.Add(new qmTerminalConnection { ConnectionID = "flow-b", TerminalID = b, UserID = 1 });
                    // Calling at A, the trigger terminal, emits WakeUpVotebook for this votebook,
                    // but only while VotebookOn is set on the config row.
                    var votebook = new qmVotebook { VotebookName = "Flow votebook", TriggerTerminalID = a };
                    db.qmVotebook.Add(votebook);
                    db.qmConfig.First().VotebookOn = true;
                    db.SaveChanges();
                    // VotebookID is read only after SaveChanges, because the database assigns it.
                    vb = votebook.VotebookID;
                }

                // Printed by the dispenser engine: numbers follow on within the segment.
                var page = Site.Get<DiagnoseController>(c => c.RequestGenerateTicket(desk.ServiceID, desk.SegmentID, desk.BranchID, null, null), "/Diagnose/RequestGenerateTicket");
                // Two dispenser requests in a row give FL100 and then FL101, so the second number
                // follows the first within the segment.
                Assert.Contains("Ticket FL100", page.Body);
                page = Site.Get<DiagnoseController>(c => c.RequestGenerateTicket(desk.ServiceID, desk.SegmentID, desk.BranchID, null, null), "/Diagnose/RequestGenerateTicket");
                Assert.Contains("Ticket FL101", page.Body);
                int t1, t2;
                using (var db = new EvneNoEntities())
                {
                    // Sorting by TicketID puts the first printed ticket at index 0, which t1 and
                    // t2 rely on.
                    var printed = db.qmTicket.Where(x => x.ServiceID == desk.ServiceID).OrderBy(x => x.TicketID).ToList();
                    Assert.Equal(new int?[] { 100, 101 }, printed.Select(x => x.TicketNumber).ToArray());
                    // A printed ticket belongs to the requested segment and branch and has no
                    // CallingTime until a terminal calls it.
                    Assert.All(printed, x => Assert.True(x.IsPrinted && x.SegmentID == desk.SegmentID && x.BranchID == desk.BranchID && x.CallingTime == null));
                    t1 = printed[0].TicketID;
                    t2 = printed[1].TicketID;
                }

                // Called by the macro (FIFO): the page carries the messages the view relays to the hub.
                page = Site.Get<WebTerminalController>(c => c.SelfNextCall(a, 1), "/WebTerminal/SelfNextCall");
                Assert.Contains("TicketCalled(" + t1 + "," + a + ")", page.Body);
                Assert.Contains("FlashNumber(" + t1 + "," + a + ")", page.Body);
                Assert.Contains("WakeUpVotebook(" + vb + "," + t1 + ")", page.Body);
                var row = Desk.Row(t1);
                Assert.True(row.CallingTime != null && row.CalledTerminalID == a && row.CalledUserID == 1 && row.EndTime == null);
                // t2 still has no CallingTime, which shows that a next call takes only one ticket.
                Assert.Null(Desk.Row(t2).CallingTime);

                // Parked, listed, called back from the park (the list links the history row).
                Site.Get<WebTerminalController>(c => c.SelfParkTicket(t1, a), "/WebTerminal/SelfParkTicket");
                int history;
                using (var db = new EvneNoEntities())
                    history = db.qmTicketHistory.Single(x => x.TicketID == t1 && x.TakedAction == "Park" && x.TerminalID == a).TicketHistoryID;
                // The third argument carries the query string; in the list's link the & is
                // HTML-encoded as &amp;.
                page = Site.Get<WebTerminalController>(c => c.ParkedList(a), "/WebTerminal/ParkedList", "TerminalID=" + a);
                Assert.Contains("FL100", page.Body);
                Assert.Contains("SelfCallFromPark?TicketID=" + history + "&amp;TerminalID=" + a, page.Body);
                page = Site.Get<WebTerminalController>(c => c.SelfCallFromPark(history, a), "/WebTerminal/SelfCallFromPark");
                Assert.Contains("Ticket " + t1 + " called back from park", page.Body);
                // IsCalled on the park history row marks that park entry as used once the ticket
                // is called back.
                using (var db = new EvneNoEntities())
                    Assert.True(db.qmTicketHistory.Find(history).IsCalled == true);

                // Transferred to terminal B (listed as A's target, and online) and called there through the TT line.
                page = Site.Get<WebTerminalController>(c => c.TransferDynamicList(a), "/WebTerminal/TransferDynamicList");
                Assert.Contains("<td>Flow B</td>", page.Body);
                // The bare Site.Request, like the session-less requests in the manual-call test,
                // must not receive the terminal list.
                Assert.DoesNotContain("Flow B", Site.Request("/WebTerminal/TransferDynamicList", "TerminalID=" + a));
                page = Site.Get<WebTerminalController>(c => c.OnlineTerminalList(a), "/WebTerminal/OnlineTerminalList");
                Assert.Contains("<td>Flow B</td>", page.Body);
                Assert.Contains("<td>Administrator</td>", page.Body);
                // Transferring ends t1's service at A (EndTime is set) and writes a qmTransfer row
                // that B's next call picks up.
                Site.Get<WebTerminalController>(c => c.TransferToTerminal(a, b, t1), "/WebTerminal/TransferToTerminal");
                Assert.NotNull(Desk.Row(t1).EndTime);
                // B's next call returns t1 rather than the still waiting t2, because the pending
                // terminal transfer is taken first.
                page = Site.Get<WebTerminalController>(c => c.SelfNextCall(b, 1), "/WebTerminal/SelfNextCall");
                Assert.Contains("TicketCalled(" + t1 + "," + b + ")", page.Body);
                using (var db = new EvneNoEntities())
                {
                    var transfer = db.qmTransfer.Single(x => x.TicketID == t1);
                    // TransferCalled is set once B calls the ticket, which keeps the same transfer
                    // from being called again.
                    Assert.True(transfer.TerminalID == a && transfer.TransferTerminalID == b && transfer.TransferCalled == true);
                }

                // Transferred by B into the segment and called back by A through the ST line, before t2.
                Site.Get<WebTerminalController>(c => c.TransferToService(b, desk.SegmentID, t1), "/WebTerminal/TransferToService");
                page = Site.Get<WebTerminalController>(c => c.SelfNextCall(a, 1), "/WebTerminal/SelfNextCall");
                Assert.Contains("TicketCalled(" + t1 + "," + a + ")", page.Body);
                using (var db = new EvneNoEntities())
                {
                    var transfer = db.qmTransferService.Single(x => x.TicketID == t1);
                    Assert.True(transfer.TerminalID == b && transfer.TransferSegmentID == desk.SegmentID && transfer.TransferCalled == true && transfer.CalledTerminalID == a);
                }
                // t2 is still uncalled after three calls, so both transfer kinds were served
                // before the plain queue.
                Assert.Null(Desk.Row(t2).CallingTime);

                // Ended.
                page = Site.Get<WebTerminalController>(c => c.SelfEndTicket(t1), "/WebTerminal/SelfEndTicket");
                Assert.Contains("TicketEnded(" + t1 + ")", page.Body);
                Assert.NotNull(Desk.Row(t1).EndTime);

                // The diagnostic engine calls the next one, t2.
                page = Site.Get<DiagnoseController>(c => c.RequestCallTicket(a, 1), "/Diagnose/RequestCallTicket");
                Assert.Contains("Called: FL101", page.Body);
                row = Desk.Row(t2);
                Assert.True(row.CallingTime != null && row.CalledTerminalID == a && row.CalledUserID == 1);
            });
        }

        /// <summary>
        /// First the computer has no terminal, so Index redirects to error 1; then a terminal is
        /// registered under the computer's name and Index renders it, picks a transferred ticket as
        /// the open one, and finally fails cleanly when the terminal's macro is removed.
        /// </summary>
        [Fact]
        public void OpenSendsAnUnknownComputerToTheErrorPageAndOpensItsTerminal()
        {
            Run(() =>
            {
                // The name is computed from the loopback address, the same way Index identifies
                // the requesting computer, so the test knows which name to register and expect.
                string name = WebTerminalController.DetermineCompName("127.0.0.1");
                var page = Site.Get<WebTerminalController>(c => c.Index(), "/WebTerminal/Index");
                // The name travels in the redirect's message parameter, escaped with
                // Uri.EscapeDataString.
                Assert.Equal("/WebTerminal/ThrowError?ErrorCode=1&message=" + Uri.EscapeDataString(name), page.Redirect);
                page = Site.Get<WebTerminalController>(c => c.ThrowError(1), "/WebTerminal/ThrowError", "ErrorCode=1&message=" + name);
                Assert.Contains("(error 1)", page.Body);
                Assert.Contains("Computer: " + name, page.Body);

                var desk = Desk.Make("Open", "OP");
                // The third argument registers the terminal under this computer's name, and 0
                // gives it no transfer rule group.
                int terminal = desk.Terminal("Open counter", 0, name);
                desk.Ticket(100);
                page = Site.Get<WebTerminalController>(c => c.Index(), "/WebTerminal/Index");
                Assert.Contains("Web terminal: Open counter", page.Body);
                Assert.Contains("OP100", page.Body);
                // The hidden field carries the terminal id for the page's forms.
                Assert.Contains("<input type=\"hidden\" name=\"TerminalID\" value=\"" + terminal + "\" />", page.Body);
                Assert.Contains("Segments: " + desk.SegmentID + "," + desk.SegmentID, page.Body);
                // No licence: the licence check inside Index leaves Maintenance off.
                Assert.DoesNotContain("Maintenance", page.Body);

                // A ticket sent here by a called terminal transfer only (no service transfer) is the open one.
                int sent = desk.Ticket(101);
                using (var db = new EvneNoEntities())
                {
                    var row = db.qmTicket.Find(sent);
                    row.CallingTime = DateTime.Now;
                    row.CalledTerminalID = terminal;
                    // TransferTime takes only the time of day, not a full DateTime.
                    db.qmTransfer.Add(new qmTransfer { TicketID = sent, TerminalID = terminal, TransferTerminalID = terminal, TransferTime = DateTime.Now.TimeOfDay, TransferCalled = true });
                    db.SaveChanges();
                }
                page = Site.Get<WebTerminalController>(c => c.Index(), "/WebTerminal/Index");
                Assert.Contains("Current ticket: <strong>OP101</strong>", page.Body);

                // A page that fails to build (its macro is gone) puts no exception text in the address.
                using (var db = new EvneNoEntities())
                {
                    // Clearing MacroID leaves the terminal without a macro, so building the page
                    // fails and Index redirects to the error page.
                    db.qmTerminal.Find(terminal).MacroID = null;
                    db.SaveChanges();
                }
                page = Site.Get<WebTerminalController>(c => c.Index(), "/WebTerminal/Index");
                Assert.StartsWith("/WebTerminal/ThrowError?ErrorCode=1&message=", page.Redirect);
                // The check only rejects the literal word "exception" in the address; it does not
                // check what the message does say.
                Assert.DoesNotContain("exception", page.Redirect);
            });
        }

        [Fact]
        public void NextCallErrorReachesTheErrorPage()
        {
            Run(() =>
            {
                // Terminal 987654 does not exist, so the next call fails and the action redirects
                // to error code 2 without a message.
                var page = Site.Get<WebTerminalController>(c => c.SelfNextCall(987654, 1), "/WebTerminal/SelfNextCall");
                Assert.Equal("/WebTerminal/ThrowError?ErrorCode=2", page.Redirect);
                page = Site.Get<WebTerminalController>(c => c.ThrowError(2), "/WebTerminal/ThrowError", "ErrorCode=2");
                Assert.Contains("The next ticket could not be called.", page.Body);
            });
        }

        /// <summary>
        /// A manual call takes the chosen ticket, here the newer one, while the older ticket stays
        /// in the queue.
        /// </summary>
        [Fact]
        public void ManualCallCallsTheChosenTicket()
        {
            Run(() =>
            {
                var desk = Desk.Make("Manual", "MA");
                int terminal = desk.Terminal("Manual counter");
                int first = desk.Ticket(100);
                int second = desk.Ticket(101);
                // Without a session nothing is called or ended, not even through the helpers.
                string ids = "TicketID=" + second + "&TerminalID=" + terminal + "&UserID=1&LoginUserID=1";
                // The three actions are sent as bare requests with a full parameter set; none of
                // them may call or end the ticket without a session.
                foreach (string action in new[] { "SelfManualCall", "ManualCallMethod", "EndTicketMethod" })
                    Site.Request("/WebTerminal/" + action, ids + "&MobileTicketingEnabled=false&DeviceToken=");
                Assert.True(Desk.Row(second).CallingTime == null && Desk.Row(second).EndTime == null);
                // Through Site.Get the same call succeeds and picks second even though first is
                // older.
                var page = Site.Get<WebTerminalController>(c => c.SelfManualCall(second, terminal, 1), "/WebTerminal/SelfManualCall");
                Assert.Contains("TicketCalled(" + second + "," + terminal + ")", page.Body);
                Assert.Contains("FlashNumber(" + second + "," + terminal + ")", page.Body);
                var row = Desk.Row(second);
                Assert.True(row.CallingTime != null && row.CalledTerminalID == terminal && row.CalledUserID == 1);
                Assert.Null(Desk.Row(first).CallingTime);
            });
        }

        /// <summary>
        /// Sets an appSettings value as the running request sees it (its path's Web.config section),
        /// and gives back the value it replaced.
        /// </summary>
        private static string SetAppSetting(string key, string value)
        {
            var settings = ConfigurationManager.AppSettings;
            // NameObjectCollectionBase keeps its read-only flag in a private field; Type.GetField
            // returns null if no field has that name, and the SetValue calls below would then
            // throw.
            var readOnly = typeof(System.Collections.Specialized.NameObjectCollectionBase).GetField("_readOnly", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            string old = settings[key];
            // The flag is cleared only long enough to write the value and is set again at once, so
            // later readers still see a read-only collection.
            readOnly.SetValue(settings, false);
            settings[key] = value;
            readOnly.SetValue(settings, true);
            return old;
        }

        /// <summary>
        /// Ending a ticket whose customer has a device token, with mobile feedback on, must POST a
        /// notification to the push service; a local HttpListener plays that service and records
        /// the body and the Authorization header.
        /// </summary>
        [Fact]
        public void EndPushesTheFeedbackRequestToTheCustomersDevice()
        {
            Run(() =>
            {
                var desk = Desk.Make("End", "EN");
                int terminal = desk.Terminal("End counter");
                int ticket = desk.Ticket(100);
                using (var db = new EvneNoEntities())
                {
                    // The customer's DeviceToken becomes the notification's "to" field, and the
                    // ticket is attached to this customer and called at the terminal so that it
                    // can be ended.
                    var customer = new qmCustomer { Name = "Pushed", DeviceToken = "device-token-1" };
                    db.qmCustomer.Add(customer);
                    db.SaveChanges();
                    var row = db.qmTicket.Find(ticket);
                    row.CustomerID = customer.CustomerID;
                    row.CallingTime = DateTime.Now;
                    row.CalledTerminalID = terminal;
                    // MobileServerKey shows up in the Authorization header and MobileTitle in the
                    // notification body.
                    var config = db.qmConfig.First();
                    config.MobileFeedbackOn = true;
                    config.MobileServerKey = "server-key-1";
                    config.MobileTitle = "Rate us";
                    config.MobileDescription = "How was it?";
                    db.SaveChanges();
                }

                // Binding to port 0 lets the OS choose a free port; the probe is stopped before
                // HttpListener claims that port.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/push/";
                probe.Stop();
                var listener = new HttpListener();
                // The prefix ends in a slash, as HttpListener requires.
                listener.Prefixes.Add(url);
                listener.Start();
                string received = null, key = null;
                // The thread serves one request only: it reads the body and the Authorization
                // header, then replies with a small success JSON.
                var thread = new Thread(() =>
                {
                    try
                    {
                        var context = listener.GetContext();
                        using (var reader = new StreamReader(context.Request.InputStream))
                            received = reader.ReadToEnd();
                        key = context.Request.Headers["Authorization"];
                        context.Response.Close(System.Text.Encoding.UTF8.GetBytes("{\"success\":1}"), false);
                    }
                    catch (HttpListenerException)
                    {
                        // closed before a push arrived
                    }
                });
                // The listener is started before the action runs, so the push cannot arrive before
                // anyone is waiting for it.
                thread.Start();
                Page page;
                try
                {
                    // PushServiceUrl is swapped only while the action runs and is restored in the
                    // finally block even if the action throws, so later requests see the old
                    // value.
                    page = Site.Get<WebTerminalController>(c =>
                    {
                        string saved = SetAppSetting("PushServiceUrl", url);
                        try { return c.SelfEndTicket(ticket); }
                        finally { SetAppSetting("PushServiceUrl", saved); }
                    }, "/WebTerminal/SelfEndTicket");
                    // Join waits up to 10000 ms; a false result means no request reached the
                    // listener.
                    Assert.True(thread.Join(10000), "no push arrived");
                }
                finally
                {
                    // Closing the listener makes a GetContext that is still waiting throw
                    // HttpListenerException, which the thread catches, and feedback is switched
                    // off again because the config row is shared.
                    listener.Close();
                    using (var db = new EvneNoEntities())
                    {
                        db.qmConfig.First().MobileFeedbackOn = false;
                        db.SaveChanges();
                    }
                }
                Assert.Contains("TicketEnded(" + ticket + ")", page.Body);
                Assert.NotNull(Desk.Row(ticket).EndTime);
                // The header value is "key=" followed by MobileServerKey.
                Assert.Equal("key=server-key-1", key);
                Assert.Contains("\"to\":\"device-token-1\"", received);
                Assert.Contains("\"title\":\"Rate us\"", received);
            });
        }

        /// <summary>
        /// Two candidate targets come from different segments: the busy counter's segment holds the
        /// waiting tickets 100 and 101, and the quiet one holds none, so automatic selection must
        /// pick the quiet counter.
        /// </summary>
        [Fact]
        public void AutoSelectTransfersToTheLeastLoadedTerminal()
        {
            Run(() =>
            {
                var busy = Desk.Make("Busy", "BU");
                var quiet = Desk.Make("Quiet", "QU");
                int busyTerminal = busy.Terminal("Busy counter");
                int quietTerminal = quiet.Terminal("Quiet counter");
                busy.Ticket(100);
                busy.Ticket(101);
                // The source terminal joins the busy desk only after the two waiting tickets
                // exist; 9201 is the rule group that both target rules below use.
                int source = busy.Terminal("Source counter", 9201);
                int ticket = busy.Ticket(102);
                using (var db = new EvneNoEntities())
                {
                    db.qmTransferRule.Add(new qmTransferRule { TransferRuleGroupID = 9201, IsTerminal = true, TransferID = busyTerminal });
                    db.qmTransferRule.Add(new qmTransferRule { TransferRuleGroupID = 9201, IsTerminal = true, TransferID = quietTerminal });
                    // The ticket to move is marked as called at the source terminal, so it is not
                    // counted among the busy segment's waiting tickets.
                    var row = db.qmTicket.Find(ticket);
                    row.CallingTime = DateTime.Now;
                    row.CalledTerminalID = source;
                    db.SaveChanges();
                }
                var page = Site.Get<WebTerminalController>(c => c.AutoSelectTransferAgent(ticket, source, true), "/WebTerminal/AutoSelectTransferAgent");
                // The reply starts with "OK++" and gives the chosen terminal's name and id.
                Assert.Contains("OK++ Transferred to Quiet counter (" + quietTerminal + ")", page.Body);
                using (var db = new EvneNoEntities())
                {
                    var transfer = db.qmTransfer.Single(x => x.TicketID == ticket);
                    Assert.True(transfer.TerminalID == source && transfer.TransferTerminalID == quietTerminal);
                }
            });
        }

        /// <summary>
        /// An auto-transfer rule with a single step moves the ticket from its segment to the next
        /// desk's segment; asking a second time for the same ticket finds no step left and answers
        /// NONE.
        /// </summary>
        [Fact]
        public void AutoTransferFollowsTheRuleStepsUntilNoneIsLeft()
        {
            Run(() =>
            {
                var desk = Desk.Make("Route", "RO");
                var next = Desk.Make("Route next", "RN");
                int terminal = desk.Terminal("Route counter");
                int ticket = desk.Ticket(100);
                int atr;
                using (var db = new EvneNoEntities())
                {
                    var rule = new qmAutoTransferRule { AutoTransferName = "Route rule" };
                    db.qmAutoTransferRule.Add(rule);
                    db.SaveChanges();
                    // Priority 1 is the only step; it matches the ticket's current service and
                    // segment and sends it to the other desk.
                    var step = new qmATR { AutoTransferRuleID = rule.AutoTransferRuleID, Priority = 1, ServiceID = desk.ServiceID, SegmentID = desk.SegmentID, TransferServiceID = next.ServiceID, TransferSegmentID = next.SegmentID };
                    db.qmATR.Add(step);
                    var row = db.qmTicket.Find(ticket);
                    // The ticket carries the rule id, and the agent reads the rule from the ticket
                    // itself.
                    row.AutoTransferRuleID = rule.AutoTransferRuleID;
                    row.CallingTime = DateTime.Now;
                    row.CalledTerminalID = terminal;
                    db.SaveChanges();
                    // ATRID is read after SaveChanges, because the database assigns it; the
                    // history row must point to this step.
                    atr = step.ATRID;
                }
                var page = Site.Get<WebTerminalController>(c => c.AutoTransferAgent(ticket, terminal), "/WebTerminal/AutoTransferAgent");
                Assert.Contains("Transferred to segment Route next segment (" + next.SegmentID + ")", page.Body);
                using (var db = new EvneNoEntities())
                {
                    // The move is recorded as a service transfer from this terminal, and the
                    // qmAutoTransferHistory row records which step was applied.
                    var transfer = db.qmTransferService.Single(x => x.TicketID == ticket);
                    Assert.True(transfer.TerminalID == terminal && transfer.TransferSegmentID == next.SegmentID);
                    Assert.Equal(atr, db.qmAutoTransferHistory.Single(x => x.TicketID == ticket).ATRID);
                }
                page = Site.Get<WebTerminalController>(c => c.AutoTransferAgent(ticket, terminal), "/WebTerminal/AutoTransferAgent");
                Assert.Contains("NONE", page.Body);
            });
        }

        [Fact]
        public void NoteIsStoredOnTheTicket()
        {
            Run(() =>
            {
                var desk = Desk.Make("Note", "NO");
                int ticket = desk.Ticket(100);
                // The form fields have the same names as the action's parameters, so the posted
                // values reach SendTicketNote.
                var page = Site.Post<WebTerminalController>(c => c.SendTicketNote(ticket, "needs a form"), "/WebTerminal/SendTicketNote", Site.Form("TicketID", ticket.ToString(), "TicketNote", "needs a form"));
                Assert.Contains("Note saved.", page.Body);
                Assert.Equal("needs a form", Desk.Row(ticket).TicketNote);
            });
        }

        [Fact]
        public void CustomerIsFoundAndAttachedToTheTicket()
        {
            Run(() =>
            {
                var desk = Desk.Make("Customer", "CU");
                int ticket = desk.Ticket(100);
                int customer;
                using (var db = new EvneNoEntities())
                {
                    var row = new qmCustomer { Name = "Zeynep", Surname = "Kaya", UniqueID = "ID-77", Phone = "555", EMail = "z@example.com" };
                    db.qmCustomer.Add(row);
                    db.SaveChanges();
                    customer = row.CustomerID;
                }
                // The search term is the surname, and the ticket id is passed as a string; each
                // result links to the merge action with c as the customer and t as the ticket.
                var page = Site.Get<WebTerminalController>(c => c.CustomerSelect("Kaya", ticket.ToString()), "/WebTerminal/CustomerSelect");
                Assert.Contains("Zeynep Kaya", page.Body);
                Assert.Contains("MergeCustomerTicket?c=" + customer + "&amp;t=" + ticket, page.Body);
                page = Site.Get<WebTerminalController>(c => c.MergeCustomerTicket(customer, ticket), "/WebTerminal/MergeCustomerTicket");
                Assert.Contains("Customer attached: Zeynep Kaya", page.Body);
                // Merging writes the customer id onto the ticket row.
                Assert.Equal(customer, Desk.Row(ticket).CustomerID);
            });
        }

        /// <summary>
        /// One terminal's side panels are built from three tickets: one called and parked (100),
        /// one waiting (101) and one booked through an appointment (150). A second terminal's
        /// Advance macro checks that a count of 0 ends the list.
        /// </summary>
        [Fact]
        public void PanelsShowTheTerminalsQueue()
        {
            Run(() =>
            {
                var desk = Desk.Make("Panel", "PA");
                int appointment;
                using (var db = new EvneNoEntities())
                {
                    // The appointment is for today in this segment and is already checked in,
                    // which is what lets AppointmentCount report it.
                    var row = new qmAppointment { ApointmentName = "Panel appointment", BranchID = desk.BranchID, ServiceID = desk.ServiceID, SegmentID = desk.SegmentID, StartDate = DateTime.Today, EndDate = DateTime.Today, CheckInTime = DateTime.Now };
                    db.qmAppointment.Add(row);
                    db.SaveChanges();
                    appointment = row.AppointmentID;
                }
                // The APPOINTMENT line is inserted as the first line of the desk's default macro,
                // carrying the appointment id as its argument.
                string macro = desk.MacroXml().Replace("<macro>", "<macro><line type=\"APPOINTMENT\"><argument>" + appointment + "</argument></line>");
                int terminal = desk.Terminal("Panel counter", 0, null, macro);
                int called = desk.Ticket(100);
                int waiting = desk.Ticket(101);
                int booked = desk.Ticket(150);
                using (var db = new EvneNoEntities())
                {
                    var row = db.qmTicket.Find(called);
                    row.CallingTime = DateTime.Now;
                    row.CalledTerminalID = terminal;
                    row.TicketNote = "called note";
                    db.qmTicket.Find(booked).AppointmentID = appointment;
                    // This Park history row is what StatisticBox counts as parked, even though
                    // ticket 100 itself is still only called.
                    db.qmTicketHistory.Add(new qmTicketHistory { TicketID = called, TerminalID = terminal, TakedAction = "Park", ActionTime = DateTime.Now });
                    db.SaveChanges();
                }

                // A called ticket is not shown as waiting; 101 and the booked 150 are.
                var page = Site.Get<WebTerminalController>(c => c.WaitingList(terminal), "/WebTerminal/WaitingList");
                Assert.Contains("<td>PA101</td>", page.Body);
                Assert.Contains("<td>PA150</td>", page.Body);
                Assert.DoesNotContain("PA100", page.Body);
                page = Site.Get<WebTerminalController>(c => c.StatisticBox(terminal), "/WebTerminal/StatisticBox");
                Assert.Contains("Waiting: <span id=\"waitingNumber\">2</span> | Parked: <span id=\"parkedNumber\">1</span>", page.Body);
                // Only ticket 150 carries the appointment, so one appointment is waiting.
                page = Site.Get<WebTerminalController>(c => c.AppointmentCount(terminal), "/WebTerminal/AppointmentCount");
                Assert.Contains("Appointments waiting: 1", page.Body);
                page = Site.Get<WebTerminalController>(c => c.AppointmentList(terminal), "/WebTerminal/AppointmentList");
                Assert.Contains("<td>Panel appointment</td>", page.Body);
                Assert.Contains("<td>PA150</td>", page.Body);
                // The history lists tickets already called at this terminal, here only 100.
                page = Site.Get<WebTerminalController>(c => c.HistoryList(terminal), "/WebTerminal/HistoryList");
                Assert.Contains("<td>PA100</td>", page.Body);
                Assert.Contains("<td>Panel service</td>", page.Body);
                page = Site.Get<WebTerminalController>(c => c.InfoBoxTicket(called, terminal), "/WebTerminal/InfoBoxTicket");
                Assert.Contains("<td>PA100</td>", page.Body);
                Assert.Contains("<td>called note</td>", page.Body);
                // The info box shows the macro by name; Desk names it after the terminal with "
                // macro" appended.
                Assert.Contains("<td>Panel counter macro</td>", page.Body);
                page = Site.Get<WebTerminalController>(c => c.CheckMacroForReflesh(terminal, waiting), "/WebTerminal/CheckMacroForReflesh");
                Assert.Contains("Segment Panel segment (" + desk.SegmentID + ") at Panel counter", page.Body);

                // An Advance line whose entry for this segment has count 0: its tickets get no slot and the list still ends.
                var other = Desk.Make("Panel other", "PO");
                string ad = "<ad><service>{0}</service><segment>{1}</segment><count>{2}</count></ad>";
                int advance = desk.Terminal("Panel advance", 0, null, "<macro><line type=\"Advance\">" + string.Format(ad, desk.ServiceID, desk.SegmentID, 0)
                    + string.Format(ad, other.ServiceID, other.SegmentID, 1) + "</line></macro>");
                // ServiceMacroNextTicket is called directly on a new controller, outside any
                // request; Task.Run with Wait(5000) turns a list that never ends into a failed
                // assertion instead of a hung test run.
                var list = System.Threading.Tasks.Task.Run(() => new WebTerminalController().ServiceMacroNextTicket(advance, null));
                Assert.True(list.Wait(5000), "the waiting list never ends");
                // The other segment has no tickets and this segment's count is 0, so the list
                // comes back empty.
                Assert.Empty(list.Result);
            });
        }

        /// <summary>
        /// Two online counters, each with a connection row, see each other in the online list; the
        /// chat window shows only messages between these two users and terminals and renders the
        /// new message in a balloon.
        /// </summary>
        [Fact]
        public void ChatShowsTheOnlineCountersAndTheConversation()
        {
            Run(() =>
            {
                var desk = Desk.Make("Chat", "CH");
                int mine = desk.Terminal("Chat mine");
                int theirs = desk.Terminal("Chat theirs");
                int other;
                using (var db = new EvneNoEntities())
                {
                    // A second user is needed because messages are matched by user as well as by
                    // terminal.
                    var user = new qmUser { FullName = "Chat Colleague", Username = "colleague", CreationDate = DateTime.Now, UserRoleID = 1 };
                    db.qmUser.Add(user);
                    db.SaveChanges();
                    other = user.UserID;
                    db.qmTerminalConnection.Add(new qmTerminalConnection { ConnectionID = "c-mine", TerminalID = mine, UserID = 1 });
                    db.qmTerminalConnection.Add(new qmTerminalConnection { ConnectionID = "c-theirs", TerminalID = theirs, UserID = other });
                    // 50 older messages of this chat, and one of the colleague with someone else.
                    for (int i = 0; i < 50; i++)
                        db.qmChat.Add(new qmChat { SenderTerminalID = mine, SenderUserID = 1, ReceiverTerminalID = theirs, ReceiverUserID = other, Message = "old", SendDate = DateTime.Now.AddDays(-1) });
                    // This message goes from the colleague to user 999, so it belongs to another
                    // conversation and must not show in this window.
                    db.qmChat.Add(new qmChat { SenderTerminalID = theirs, SenderUserID = other, ReceiverTerminalID = theirs, ReceiverUserID = 999, Message = "elsewhere", SendDate = DateTime.Now });
                    db.qmChat.Add(new qmChat { SenderTerminalID = theirs, SenderUserID = other, ReceiverTerminalID = mine, ReceiverUserID = 1, Message = "earlier hello", SendDate = DateTime.Now });
                    db.SaveChanges();
                }
                var page = Site.Get<WebTerminalController>(c => c.OnlineList(mine), "/WebTerminal/OnlineList");
                Assert.Contains("<td>Chat Colleague</td>", page.Body);
                // The link carries both ends of the conversation, with & encoded as &amp; in the
                // HTML.
                Assert.Contains("ChatWindow?SenderTerminalID=" + mine + "&amp;SenderUserID=1&amp;ReceiverTerminalID=" + theirs + "&amp;ReceiverUserID=" + other, page.Body);
                page = Site.Get<WebTerminalController>(c => c.ChatWindow(mine, 1, theirs, other, "new hello", ""), "/WebTerminal/ChatWindow");
                Assert.Contains("Chat with Chat Colleague at Chat theirs", page.Body);
                Assert.Contains("earlier hello", page.Body);
                Assert.DoesNotContain("elsewhere", page.Body);
                // The hidden field keeps the receiving user's id for the next message sent from
                // this window.
                Assert.Contains("name=\"qReceiverUserID\" value=\"" + other + "\"", page.Body);
                // The balloon shows the new message under the display name of user other.
                page = Site.Get<WebTerminalController>(c => c.ChatBaloon(other, "new hello"), "/WebTerminal/ChatBaloon");
                Assert.Contains("<strong>Chat Colleague</strong>: new hello", page.Body);
            });
        }
    }
}
