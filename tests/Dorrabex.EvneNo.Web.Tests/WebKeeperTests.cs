/*
 * Checks WebKeeperController, whose actions answer in plain text. Several answers start with an
 * event name and its argument, such as ConnectionOpened, ConnectionClosed and TicketNotShowed, and
 * each action writes matching rows: terminal connections, device connections, no-show flags, chat
 * messages and the HQ status in qmConfig. Each test seeds what it needs through EvneNoEntities,
 * calls one action through Site.Get and reads the database back.
 */
using Dorrabex.EvneNo.Web.Controllers;
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.Tests.Harness;
using System;
using System.Linq;
using Xunit;

namespace Dorrabex.EvneNo.Web.Tests
{
    public class WebKeeperTests : WebTest
    {
        [Fact]
        public void KeeperPageListsTheServicesAndStatusPagePostsToSaveStatus()
        {
            Run(() =>
            {
                using (var db = new EvneNoEntities())
                {
                    // The 23:30 reset time is expected in the page in its hh:mm:ss form.
                    db.qmService.Add(new qmService { ServiceName = "Keeper-Service", ServicePrefix = "K", ResetTime = new TimeSpan(23, 30, 0) });
                    db.SaveChanges();
                }
                var page = Site.Get<WebKeeperController>(c => c.Index(), "/WebKeeper/Index");
                Assert.Contains("<td>Keeper-Service</td><td>K</td>", page.Body);
                Assert.Contains("<td>23:30:00</td>", page.Body);
                Assert.Contains("action=\"/WebKeeper/NoShow\"", page.Body);
                var status = Site.Get<WebKeeperController>(c => c.CheckStatus(), "/WebKeeper/CheckStatus");
                Assert.Contains("action=\"/WebKeeper/SaveStatus\"", status.Body);
                Assert.Contains("name=\"Status\"", status.Body);
            });
        }

        [Fact]
        public void TerminalOnlineKeepsOneConnectionPerCounterUntilItDisconnects()
        {
            Run(() =>
            {
                // The arguments are the connection id, user id and terminal id. A second call for
                // terminal 901 replaces the first connection instead of adding one, so Single
                // finds one row holding keep-b.
                var first = Site.Get<WebKeeperController>(c => c.TerminalOnline("keep-a", 1, 901), "/WebKeeper/TerminalOnline");
                Assert.StartsWith("ConnectionOpened(keep-a)", first.Body.Trim());
                Site.Get<WebKeeperController>(c => c.TerminalOnline("keep-b", 1, 901), "/WebKeeper/TerminalOnline");
                using (var db = new EvneNoEntities())
                {
                    var row = db.qmTerminalConnection.Single(x => x.TerminalID == 901);
                    Assert.Equal("keep-b", row.ConnectionID);
                    Assert.Equal(1, row.UserID);
                }
                // Disconnecting by connection id deletes that terminal's row and reports the
                // closed connection id.
                Assert.StartsWith("ConnectionClosed(keep-b)", Site.Get<WebKeeperController>(c => c.DisconnectTerminal("keep-b"), "/WebKeeper/DisconnectTerminal").Body.Trim());
                using (var db = new EvneNoEntities())
                    Assert.False(db.qmTerminalConnection.Any(x => x.TerminalID == 901));
                // A connection that was never a counter's (a signage or a browser) closes nothing and says nothing.
                Assert.Equal("", Site.Get<WebKeeperController>(c => c.DisconnectTerminal("keep-unknown"), "/WebKeeper/DisconnectTerminal").Body.Trim());
            });
        }

        [Fact]
        public void DisconnectDeviceDropsTheDeviceConnectionOfThatToken()
        {
            Run(() =>
            {
                using (var db = new EvneNoEntities())
                {
                    // Two devices with distinct tokens show that only the row with the matching
                    // token is removed.
                    db.qmConnection.Add(new qmConnection { DeviceID = 31, DeviceType = "Digital Signage", Token = "device-gone" });
                    db.qmConnection.Add(new qmConnection { DeviceID = 32, DeviceType = "Digital Signage", Token = "device-stays" });
                    db.SaveChanges();
                }
                Site.Get<WebKeeperController>(c => c.DisconnectDevice("device-gone"), "/WebKeeper/DisconnectDevice");
                using (var db = new EvneNoEntities())
                {
                    Assert.False(db.qmConnection.Any(x => x.Token == "device-gone"));
                    Assert.True(db.qmConnection.Any(x => x.Token == "device-stays"));
                }
            });
        }

        [Fact]
        public void NoShowMarksTheTicket()
        {
            Run(() =>
            {
                int ticketId;
                using (var db = new EvneNoEntities())
                {
                    var ticket = new qmTicket { TicketPrefix = "N", TicketNumber = 3, PrintTime = DateTime.Now };
                    db.qmTicket.Add(ticket);
                    db.SaveChanges();
                    ticketId = ticket.TicketID;
                }
                var page = Site.Get<WebKeeperController>(c => c.NoShow(ticketId), "/WebKeeper/NoShow");
                // The body starts with the event and the ticket id, and the ticket's NoShow flag
                // is set in the table.
                Assert.StartsWith("TicketNotShowed(" + ticketId + ")", page.Body.Trim());
                using (var db = new EvneNoEntities())
                    Assert.True(db.qmTicket.Find(ticketId).NoShow);
            });
        }

        [Fact]
        public void SaveConversationStoresTheChatMessage()
        {
            Run(() =>
            {
                // Arguments in order: sender terminal, sender user, receiver terminal, receiver
                // user and the message text.
                Site.Get<WebKeeperController>(c => c.SaveConversation(5, 1, 6, 2, "Keeper-Hello"), "/WebKeeper/SaveConversation");
                using (var db = new EvneNoEntities())
                {
                    var chat = db.qmChat.Single(x => x.Message == "Keeper-Hello");
                    Assert.Equal(5, chat.SenderTerminalID);
                    Assert.Equal(1, chat.SenderUserID);
                    Assert.Equal(6, chat.ReceiverTerminalID);
                    Assert.Equal(2, chat.ReceiverUserID);
                }
            });
        }

        [Fact]
        public void SaveStatusStoresTheHqStatusInTheConfig()
        {
            Run(() =>
            {
                // The status is echoed back as the body and stored in the HQIP column of the one
                // qmConfig row, which Single requires to be unique.
                Assert.Equal("HQ-ONLINE", Site.Get<WebKeeperController>(c => c.SaveStatus("HQ-ONLINE"), "/WebKeeper/SaveStatus").Body.Trim());
                using (var db = new EvneNoEntities())
                    Assert.Equal("HQ-ONLINE", db.qmConfig.Single().HQIP);
            });
        }
    }
}
