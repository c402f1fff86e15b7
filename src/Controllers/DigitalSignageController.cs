/*
 * Backs a digital signage display that identifies itself by the IP address of the incoming
 * request. Each action opens its own EvneNoEntities context, loads rows and hands them to its view
 * through ViewBag. SelectSignage and ShowDisplay both look up the qmDigitalSignage row whose
 * IPAddress matches the caller. ShowDisplay sends an unregistered address back to SelectSignage.
 * The smaller Get actions fetch one terminal, ticket, service or user by ID. OpenConnection stores
 * one connection token per signage, and GetWaitingList takes its tickets from
 * WebTerminalController.ServiceMacroNextTicket.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.Domain.Helpers;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public class DigitalSignageController : Controller
    {
        // GET: DigitalSignage
        public ActionResult Index()
        {
            return View();
        }

        public ActionResult SelectSignage()
        {
            // The caller's address links this browser to a signage row, and it is also put in
            // ViewBag.Message so it can be shown on the page.
            string myip = Request.GetIpAddress();

            using (EvneNoEntities context = new EvneNoEntities())
            {
                // If no signage row has this address, ViewBag.SelectedSignage is never set, so the
                // view sees null. If several rows share the address, the first one returned is
                // used.
                var signage = context.qmDigitalSignage.Where(x => x.IPAddress == myip).FirstOrDefault();
                if (signage != null)
                {
                    ViewBag.SelectedSignage = signage;
                }
                // Branches are loaded whether or not a signage matched, so a branch can always be
                // picked.
                var branches = context.qmBranch.ToList();
                ViewBag.branches = branches;
            }

            ViewBag.Message = myip;
            return View();
        }

        public ActionResult GetSignages(int BranchID)
        {
            using (EvneNoEntities context = new EvneNoEntities())
            {
                // Gives an empty list when the branch has no signage, not null.
                var data = context.qmDigitalSignage.Where(x => x.BranchID == BranchID).ToList();
                ViewBag.data = data;
            }

            return View();
        }

        public ActionResult GetTicketNumber(int TicketID)
        {
            using (EvneNoEntities context = new EvneNoEntities())
            {
                // Find returns null for an unknown ID, and that null is passed to the view as it
                // is.
                qmTicket ticket = context.qmTicket.Find(TicketID);
                ViewBag.ticket = ticket;
            }
            return View();
        }

        public ActionResult GetCallerImage(int TerminalID)
        {
            using (EvneNoEntities context = new EvneNoEntities())
            {
                qmTerminal terminal = context.qmTerminal.Find(TerminalID);

                // Takes the first connection row with no ordering, while GetTellerNameByID takes
                // the one with the highest TerminalConnectionID.
                var connection = context.qmTerminalConnection.Where(x => x.TerminalID == TerminalID).FirstOrDefault();

                // Stays an empty string when the terminal has no connection row, so the view gets
                // "" instead of null.
                var CallerImage = "";
                if (connection != null && connection.TerminalConnectionID != 0)
                {
                    CallerImage = context.qmUser.Where(x => x.UserID == connection.UserID).FirstOrDefault().ProfilePicture;
                }

                ViewBag.callerImage = CallerImage;
            }
            return View();
        }

        public ActionResult GetFloorNumber(int TerminalID)
        {
            using (EvneNoEntities context = new EvneNoEntities())
            {
                // GetFloorNumber, GetTerminalByID and GetTerminalNameByID load the same terminal
                // the same way and differ only in the view they render.
                qmTerminal terminal = context.qmTerminal.Find(TerminalID);
                ViewBag.terminal = terminal;
            }

            return View();
        }

        public ActionResult GetTerminalByID(int TerminalID)
        {
            using (EvneNoEntities context = new EvneNoEntities())
            {
                qmTerminal terminal = context.qmTerminal.Find(TerminalID);
                ViewBag.terminal = terminal;
            }

            return View();
        }

        public ActionResult GetTerminalNameByID(int TerminalID)
        {
            using (EvneNoEntities context = new EvneNoEntities())
            {
                qmTerminal terminal = context.qmTerminal.Find(TerminalID);
                ViewBag.terminal = terminal;
            }
            return View();
        }

        public ActionResult GetServiceByID(int TicketID)
        {
            using (EvneNoEntities context = new EvneNoEntities())
            {
                // A TicketID of 0 skips the lookup, which leaves ViewBag.service unset.
                if (TicketID != 0)
                {
                    qmTicket ticket = context.qmTicket.Find(TicketID);
                    qmService service = context.qmService.Find(ticket.ServiceID);
                    ViewBag.service = service;
                }
            }
            return View();
        }

        public ActionResult GetTellerNameByID(int TerminalID)
        {
            using (EvneNoEntities context = new EvneNoEntities())
            {
                // The connection with the highest TerminalConnectionID is treated as the current
                // one. Example: rows 12 and 15 for the terminal give row 15's UserID.
                var connection = context.qmTerminalConnection.Where(x => x.TerminalID == TerminalID).OrderByDescending(x => x.TerminalConnectionID).FirstOrDefault();
                // With no connection, the lookup uses ID 0, so teller is null unless some user row
                // has UserID 0.
                int userID = connection == null ? 0 : connection.UserID;
                var teller = context.qmUser.Find(userID);
                ViewBag.teller = teller;
            }
            return View();
        }

        [HttpPost]
        public ActionResult ShowDisplay(FormCollection collection)
        {
            using (EvneNoEntities context = new EvneNoEntities())
            {
                string myip = Request.GetIpAddress();

                var signageAtAddress = context.qmDigitalSignage.Where(x => x.IPAddress == myip).FirstOrDefault();
                // A device whose address is not registered is sent to SelectSignage instead of
                // being shown a display.
                if (signageAtAddress == null)
                    return RedirectToAction("SelectSignage");
                int signageId = signageAtAddress.DigitalSignageID;

                List<string> TerminalList = new List<string>();
                qmScreenDesign ScreenDesign = new qmScreenDesign();

                qmDigitalSignage signage = context.qmDigitalSignage.Find(signageId);
                ScreenDesign = context.qmScreenDesign.Find(signage.ScreenDesignID);

                // One string per qmDSTerminal link row is added, in query order, and duplicate
                // terminal IDs are kept.
                var signageTerminals = context.qmDSTerminal.Where(x => x.DigitalSignageID == signageId).ToList();
                foreach (qmDSTerminal signageTerminal in signageTerminals)
                {
                    TerminalList.Add(signageTerminal.TerminalID.ToString());
                }

                List<qmScheduleDS> Schedules = new List<qmScheduleDS>();
                var signageSchedules = context.qmDSSchedule.Where(x => x.DigitalSignageID == signageAtAddress.DigitalSignageID).ToList();

                // Each link row is resolved to its qmScheduleDS with a separate Find, so the list
                // follows the order of the link rows.
                foreach (qmDSSchedule signageSchedule in signageSchedules)
                {
                    qmScheduleDS sched = context.qmScheduleDS.Find(signageSchedule.ScheduleDSID);
                    Schedules.Add(sched);
                }

                // Every terminal is loaded, with no filter on branch or signage.
                var listofterminals = context.qmTerminal.ToList();

                ViewBag.Schedules = Schedules;
                ViewBag.ScreenDesign = ScreenDesign;
                ViewBag.TerminalList = TerminalList;
                ViewBag.DigitalSignageID = signageId;
                ViewBag.ListOfTerminals = listofterminals;

            }
            return View();
        }

        /// <summary>
        /// The query values are passed to the view unchanged, and the database is not touched.
        /// </summary>
        public ActionResult RSSFeeder(string ItemDataSource, string ItemRowMap, int ItemRowCount, string ItemRowName)
        {
            ViewBag.ItemDataSource = ItemDataSource;
            ViewBag.ItemRowMap = ItemRowMap;
            ViewBag.ItemRowCount = ItemRowCount;
            ViewBag.ItemRowName = ItemRowName;
            return View();
        }

        public ActionResult OpenConnection(string ConnectionID, int DigitalSignageID)
        {
            using (EvneNoEntities context = new EvneNoEntities())
            {
                // A row matches by token or by signage ID, but only if its device type is "Digital
                // Signage". So a signage that reconnects with a new token updates its existing
                // row. Example: signage 5 first registers token "A"; a later call with token "B"
                // finds the DeviceID 5 row and sets its Token to "B".
                var data = context.qmConnection.Where(x => x.DeviceType == "Digital Signage" && (x.Token == ConnectionID || x.DeviceID == DigitalSignageID)).FirstOrDefault();

                if(data == null)
                {
                    qmConnection connection = new qmConnection
                    {
                        DeviceID = DigitalSignageID,
                        DeviceType = "Digital Signage",
                        Token = ConnectionID
                    };

                    context.qmConnection.Add(connection);
                    context.SaveChanges();
                }
                else
                {
                    data.Token = ConnectionID;
                    // Setting the state to Modified makes SaveChanges write the row as an update.
                    context.Entry(data).State = EntityState.Modified;
                    context.SaveChanges();
                }
               
            }

            return View();
        }

        public ActionResult GetWaitingList(int Macro, int Length, int BranchID)
        {
            using(EvneNoEntities context = new EvneNoEntities())
            {
                List<qmTicket> WaitingList = new List<qmTicket>();
                // Builds a WebTerminalController directly so its ticket-selection method can be
                // called from here.
                var controller = new WebTerminalController();
                // The first terminal found in the branch is the one passed to
                // ServiceMacroNextTicket.
                var terminal = context.qmTerminal.Where(x => x.BranchID == BranchID).FirstOrDefault();
                WaitingList = controller.ServiceMacroNextTicket(terminal.TerminalID, Macro).ToList();

                List<qmService> ServiceList = new List<qmService>();
                // Services, segments and customers are each loaded whole, with no branch filter.
                ServiceList = context.qmService.ToList();

                List<qmSegment> SegmentList = new List<qmSegment>();
                SegmentList = context.qmSegment.ToList();

                List<qmCustomer> CustomerList = new List<qmCustomer>();
                CustomerList = context.qmCustomer.ToList();

                // Distinct uses WaitingComparer's equality and keeps the first of any duplicates
                // in their original order. Take(Length) then caps the count. Example: 7 tickets
                // containing 2 duplicates with Length 3 gives the first 3 of the 5 distinct
                // tickets. A Length of 0 or less gives an empty list.
                ViewBag.WaitingList = WaitingList.Distinct(new WaitingComparer()).Take(Length).ToList();
                ViewBag.ServiceList = ServiceList;
                ViewBag.SegmentList = SegmentList;
                ViewBag.CustomerList = CustomerList;
            }

            return View();
        }

    }
}
