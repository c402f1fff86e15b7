using Dorrabex.EvneNo.Web.Controllers;
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.Tests.Harness;
using System;
using System.Linq;
using Xunit;

namespace Dorrabex.EvneNo.Web.Tests
{
    public class DigitalSignageTests : WebTest
    {
        [Fact]
        public void PlayerFindsTheSignageOfItsAddressAndListsTheBranchSignages()
        {
            Run(() =>
            {
                int branchId;
                using (var db = new EvneNoEntities())
                {
                    var branch = new qmBranch { BranchName = "Select-Branch", CreationDate = DateTime.Now };
                    db.qmBranch.Add(branch);
                    db.SaveChanges();
                    branchId = branch.BranchID;
                    // This signage carries the request's address, so SelectSignage is expected to
                    // name it as the current screen.
                    db.qmDigitalSignage.Add(new qmDigitalSignage { BranchID = branchId, DigitalSignageName = "Lobby-Screen", DigitalSignageLocation = "Lobby", IPAddress = "127.0.0.1" });
                    // The second signage has a different address; it must not be chosen as the
                    // current screen, yet it still belongs in the branch listing.
                    db.qmDigitalSignage.Add(new qmDigitalSignage { BranchID = branchId, DigitalSignageName = "Hall-Screen", DigitalSignageLocation = "Hall", IPAddress = "10.0.0.9" });
                    db.SaveChanges();
                }
                Assert.Contains("action=\"/DigitalSignage/ShowDisplay\"", Site.Get<DigitalSignageController>(c => c.Index(), "/DigitalSignage/Index").Body);
                var page = Site.Get<DigitalSignageController>(c => c.SelectSignage(), "/DigitalSignage/SelectSignage");
                Assert.Contains("This screen's address: 127.0.0.1", page.Body);
                Assert.Contains("<strong>Lobby-Screen</strong>", page.Body);
                // The branch drop-down is expected to use the branch key as the option value and
                // its name as the text.
                Assert.Contains("<option value=\"" + branchId + "\">Select-Branch</option>", page.Body);
                // GetSignages lists every signage of the given branch regardless of address, so
                // both seeded screens appear.
                var list = Site.Get<DigitalSignageController>(c => c.GetSignages(branchId), "/DigitalSignage/GetSignages").Body;
                Assert.Contains("<td>Lobby-Screen</td>", list);
                // The expected column order is name, location, then address.
                Assert.Contains("<td>Hall-Screen</td><td>Hall</td><td>10.0.0.9</td>", list);
            });
        }

        [Fact]
        public void OpenConnectionRegistersThePlayerThenRenewsItsToken()
        {
            Run(() =>
            {
                using (var db = new EvneNoEntities())
                {
                    // A kiosk of the same id keeps its own row.
                    db.qmConnection.Add(new qmConnection { DeviceID = 4711, DeviceType = "Kiosk", Token = "kiosk-token" });
                    db.SaveChanges();
                }
                // The first call for device 4711 is expected to add a separate row typed "Digital
                // Signage" whose token is the connection id, leaving the kiosk row alone.
                Site.Get<DigitalSignageController>(c => c.OpenConnection("conn-first", 4711), "/DigitalSignage/OpenConnection");
                using (var db = new EvneNoEntities())
                {
                    Assert.Equal("kiosk-token", db.qmConnection.Single(x => x.DeviceID == 4711 && x.DeviceType == "Kiosk").Token);
                    // Filtering out the kiosk type isolates the player's row, and Single fails if
                    // the call stored more than one.
                    var row = db.qmConnection.Single(x => x.DeviceID == 4711 && x.DeviceType != "Kiosk");
                    Assert.Equal("Digital Signage", row.DeviceType);
                    Assert.Equal("conn-first", row.Token);
                }
                // A second call for the same device is expected to overwrite the token in place;
                // the Single that follows throws if a new row was added instead.
                Site.Get<DigitalSignageController>(c => c.OpenConnection("conn-second", 4711), "/DigitalSignage/OpenConnection");
                using (var db = new EvneNoEntities())
                    Assert.Equal("conn-second", db.qmConnection.Single(x => x.DeviceID == 4711 && x.DeviceType != "Kiosk").Token);
            });
        }

        [Fact]
        public void WidgetsShowTheTicketTerminalServiceAndTellerOfTheCall()
        {
            Run(() =>
            {
                int ticketId, terminalId;
                using (var db = new EvneNoEntities())
                {
                    var service = new qmService { ServiceName = "Widget-Service", ServicePrefix = "W" };
                    db.qmService.Add(service);
                    // The teller's profile picture path is what GetCallerImage is expected to
                    // return for the terminal.
                    var teller = new qmUser { FullName = "Widget Teller", Username = "wteller", ProfilePicture = "/Upload/Profile/teller.png", CreationDate = DateTime.Now, UserRoleID = 1 };
                    db.qmUser.Add(teller);
                    var terminal = new qmTerminal { TerminalName = "Widget-Desk", TerminalNumber = 17, Floor = "3rd floor" };
                    db.qmTerminal.Add(terminal);
                    db.SaveChanges();
                    // Prefix "W" and number 42 are expected to come back joined as "W42".
                    var ticket = new qmTicket { ServiceID = service.ServiceID, TicketPrefix = "W", TicketNumber = 42, PrintTime = DateTime.Now };
                    db.qmTicket.Add(ticket);
                    // This connection row is the only link between the terminal and the teller, so
                    // the teller-name and caller-image lookups below resolve the teller through
                    // it.
                    db.qmTerminalConnection.Add(new qmTerminalConnection { ConnectionID = "widget-conn", TerminalID = terminal.TerminalID, UserID = teller.UserID });
                    db.SaveChanges();
                    ticketId = ticket.TicketID;
                    terminalId = terminal.TerminalID;
                }
                Assert.Equal("W42", Site.Get<DigitalSignageController>(c => c.GetTicketNumber(ticketId), "/DigitalSignage/GetTicketNumber").Body.Trim());
                // GetServiceByID is given the ticket id here and returns the name of that ticket's
                // service.
                Assert.Equal("Widget-Service", Site.Get<DigitalSignageController>(c => c.GetServiceByID(ticketId), "/DigitalSignage/GetServiceByID").Body.Trim());
                // GetTerminalByID returns the terminal number, 17, not its name, which has its own
                // endpoint.
                Assert.Equal("17", Site.Get<DigitalSignageController>(c => c.GetTerminalByID(terminalId), "/DigitalSignage/GetTerminalByID").Body.Trim());
                Assert.Equal("Widget-Desk", Site.Get<DigitalSignageController>(c => c.GetTerminalNameByID(terminalId), "/DigitalSignage/GetTerminalNameByID").Body.Trim());
                Assert.Equal("3rd floor", Site.Get<DigitalSignageController>(c => c.GetFloorNumber(terminalId), "/DigitalSignage/GetFloorNumber").Body.Trim());
                Assert.Equal("Widget Teller", Site.Get<DigitalSignageController>(c => c.GetTellerNameByID(terminalId), "/DigitalSignage/GetTellerNameByID").Body.Trim());
                // A terminal id with no connection, here -1, yields an empty body rather than an
                // error page.
                Assert.Equal("", Site.Get<DigitalSignageController>(c => c.GetTellerNameByID(-1), "/DigitalSignage/GetTellerNameByID").Body.Trim());
                Assert.Equal("/Upload/Profile/teller.png", Site.Get<DigitalSignageController>(c => c.GetCallerImage(terminalId), "/DigitalSignage/GetCallerImage").Body.Trim());
            });
        }

        [Fact]
        public void WaitingListShowsTheMacroQueueOfTheBranchUpToItsLength()
        {
            Run(() =>
            {
                int macroId, branchId;
                using (var db = new EvneNoEntities())
                {
                    var branch = new qmBranch { BranchName = "Queue-Branch", CreationDate = DateTime.Now };
                    db.qmBranch.Add(branch);
                    var service = new qmService { ServiceName = "Queue-Service", ServicePrefix = "Q" };
                    db.qmService.Add(service);
                    db.SaveChanges();
                    var segment = new qmSegment { SegmentName = "Queue-Segment", ServiceID = service.ServiceID };
                    db.qmSegment.Add(segment);
                    var customer = new qmCustomer { Name = "Ada", Surname = "Queue" };
                    db.qmCustomer.Add(customer);
                    db.qmTerminal.Add(new qmTerminal { TerminalName = "Queue-Desk", BranchID = branch.BranchID });
                    db.SaveChanges();
                    // The macro's XML names one FIFO line by service and segment key, and the
                    // waiting list is expected to draw its queue from that line.
                    var macro = new qmMacro
                    {
                        MacroName = "Queue-Macro",
                        XMLField = "<macro><line type=\"FIFO\"><fifo><service>" + service.ServiceID + "</service><segment>" + segment.SegmentID + "</segment></fifo></line></macro>"
                    };
                    db.qmMacro.Add(macro);
                    // Print times are n - 10 minutes from now, so Q1 is 9 minutes old, Q2 8 and Q3
                    // 7; only Q1 gets a customer.
                    for (int n = 1; n <= 3; n++)
                        db.qmTicket.Add(new qmTicket
                        {
                            BranchID = branch.BranchID, ServiceID = service.ServiceID, SegmentID = segment.SegmentID, TicketPrefix = "Q", TicketNumber = n,
                            PrintTime = DateTime.Now.AddMinutes(n - 10), IsPrinted = true, CustomerID = n == 1 ? (int?)customer.CustomerID : null
                        });
                    db.SaveChanges();
                    macroId = macro.MacroID;
                    branchId = branch.BranchID;
                }
                // With a length of 2 only the two earliest-printed tickets, Q1 and Q2, are
                // expected; Q3 is cut off.
                string body = Site.Get<DigitalSignageController>(c => c.GetWaitingList(macroId, 2, branchId), "/DigitalSignage/GetWaitingList").Body;
                Assert.Contains("<td>Q1</td>", body);
                Assert.Contains("<td>Q2</td>", body);
                Assert.DoesNotContain("<td>Q3</td>", body);
                Assert.Contains("<td>Queue-Service</td>", body);
                Assert.Contains("<td>Queue-Segment</td>", body);
                // The customer column joins name and surname with a space, here "Ada" and "Queue".
                Assert.Contains("<td>Ada Queue</td>", body);
            });
        }

        [Fact]
        public void RssFeederHandsTheFeedSettingsToTheTicker()
        {
            Run(() =>
            {
                // The four feed settings passed to RSSFeeder are expected to reach the page
                // unchanged as data attributes on the ticker element.
                string body = Site.Get<DigitalSignageController>(c => c.RSSFeeder("http://feeds.example/news.xml", "item", 5, "title"), "/DigitalSignage/RSSFeeder").Body;
                Assert.Contains("data-source=\"http://feeds.example/news.xml\" data-map=\"item\" data-count=\"5\" data-name=\"title\"", body);
            });
        }
    }

    /// <summary>The player's screen, on its own database: the signage is found by the caller's address.</summary>
    public class DigitalSignageDisplayTests : WebTest
    {
        [Fact]
        public void ShowDisplayRendersTheDesignSchedulesAndTerminalsOfThisSignage()
        {
            Run(() =>
            {
                // No signage at this address yet: the screen is sent to choose one.
                Assert.Equal("/DigitalSignage/SelectSignage", Site.Post<DigitalSignageController>(c => c.ShowDisplay(new System.Web.Mvc.FormCollection()), "/DigitalSignage/ShowDisplay", Site.Form()).Redirect);
                int signageId, shownTerminalId;
                using (var db = new EvneNoEntities())
                {
                    // The design's markup is expected in the page as raw HTML, not encoded as it
                    // is in the designer's textarea.
                    var design = new qmScreenDesign { DesignName = "Show-Design", DesignSource = "<div class=\"board\">Show-Board</div>", DesignType = 2, CreationDate = DateTime.Now, LastEditDate = DateTime.Now };
                    db.qmScreenDesign.Add(design);
                    var shown = new qmTerminal { TerminalName = "Show-Desk-1" };
                    // The second terminal is saved but never linked to the signage, so it must not
                    // be listed on the display.
                    var other = new qmTerminal { TerminalName = "Other-Desk-2" };
                    db.qmTerminal.Add(shown);
                    db.qmTerminal.Add(other);
                    // The schedule runs from today until tomorrow, so it falls within the current
                    // day.
                    var schedule = new qmScheduleDS { ScheduleName = "Show-Morning", StartDate = DateTime.Today, EndDate = DateTime.Today.AddDays(1) };
                    db.qmScheduleDS.Add(schedule);
                    db.SaveChanges();
                    // The signage is given the request's address so that ShowDisplay now finds it
                    // instead of redirecting.
                    var signage = new qmDigitalSignage { DigitalSignageName = "Show-Screen", IPAddress = "127.0.0.1", ScreenDesignID = design.ScreenDesignID };
                    db.qmDigitalSignage.Add(signage);
                    db.SaveChanges();
                    // The terminal and schedule are linked only after the signage is saved,
                    // because both link rows need its generated key.
                    db.qmDSTerminal.Add(new qmDSTerminal { DigitalSignageID = signage.DigitalSignageID, TerminalID = shown.TerminalID });
                    db.qmDSSchedule.Add(new qmDSSchedule { DigitalSignageID = signage.DigitalSignageID, ScheduleDSID = schedule.ScheduleDS });
                    db.SaveChanges();
                    signageId = signage.DigitalSignageID;
                    shownTerminalId = shown.TerminalID;
                }
                var page = Site.Post<DigitalSignageController>(c => c.ShowDisplay(new System.Web.Mvc.FormCollection()), "/DigitalSignage/ShowDisplay", Site.Form());
                Assert.Contains("<div class=\"board\">Show-Board</div>", page.Body);
                Assert.Contains("<td>Show-Morning</td>", page.Body);
                // data-terminals is expected to hold only the linked terminal's id.
                Assert.Contains("data-terminals=\"" + shownTerminalId + "\"", page.Body);
                Assert.Contains("Terminals shown: Show-Desk-1</p>", page.Body);
                // The page is expected to carry the signage's id as a DigitalSignageID query
                // parameter in a link.
                Assert.Contains("&DigitalSignageID=" + signageId + "\"", page.Body);
            });
        }
    }
}
