/*
 * Three actions load terminal, ticket and queue data into ViewBag for their views, and each one
 * opens its own EvneNoEntities context, which is disposed before the view renders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Dorrabex.EvneNo.Web.Models;
using System.Collections.Concurrent;
using Dorrabex.EvneNo.Web.Hubs;
using Dorrabex.EvneNo.Web.Domain.Helpers;
using static Dorrabex.EvneNo.Web.Controllers.HomeController;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public partial class WebTerminalController : Controller
    {
        #region Info Box
        [IsLogged]
        public ActionResult InfoBoxTicket(int TicketID, int TerminalID)
        {

            using (var ctx = new EvneNoEntities())
            {
                var terminal = ctx.qmTerminal.Find(TerminalID);
                var macro = ctx.qmMacro.Find(terminal.MacroID);
                var lastCalled = GetLastCalledTicket(terminal.TerminalID);

                // A TicketID of 0 means there is no current ticket, so the else branch fills the
                // ticket, service and segment slots with empty new entities, and the view gets the
                // same ViewBag keys either way.
                if (TicketID != 0)
                {
                    var ticket = ctx.qmTicket.Find(TicketID);
                    var service = ctx.qmService.Find(ticket.ServiceID);
                    var segment = ctx.qmSegment.Find(ticket.SegmentID);

                    ViewBag.Ticket = ticket;
                    ViewBag.Service = service;
                    ViewBag.Terminal = terminal;
                    ViewBag.Macro = macro;
                    ViewBag.Segment = segment;
                    ViewBag.LastCalled = lastCalled;
                }
                else
                {
                    ViewBag.Ticket = new qmTicket();
                    ViewBag.Service = new qmService();
                    ViewBag.Terminal = terminal;
                    ViewBag.Macro = macro;
                    ViewBag.Segment = new qmSegment();
                    ViewBag.LastCalled = lastCalled;
                }
            }
            return View();
        }
        #endregion

        #region HeadBar
        [IsLogged]
        public ActionResult AppointmentCount(int TerminalID)
        {
            var ip = Request.UserHostAddress;
            List<qmTicket> ticketForMacro = new List<qmTicket>();
            List<qmTerminalConnection> terminalConnectionList = new List<qmTerminalConnection>();
            qmTerminal terminal;

            using (var ctx = new EvneNoEntities())
            {
                var found = ctx.qmTerminal.Find(TerminalID);
                // A terminal that is missing or has ID 0 redirects to ThrowError with ErrorCode 1
                // before any counting happens.
                if (found == null || found.TerminalID == 0)
                    return RedirectToAction("ThrowError", new { ErrorCode = 1 });

                terminal = found;
                ticketForMacro = ServiceMacroNextTicket(found.TerminalID, found.MacroID);
                // This loads every qmTerminalConnection row, not only those for this terminal, and
                // the view receives just the total count.
                terminalConnectionList = ctx.qmTerminalConnection.ToList();

                ViewBag.TerminalConnections = terminalConnectionList.Count();
                // Only tickets with an AppointmentID are counted, and WaitingComparer decides
                // which of them are duplicates. For example, 5 tickets with 3 appointments, two of
                // them equal under the comparer, give "2". Appending "" turns the count into a
                // string.
                ViewBag.WaitingNumber = ticketForMacro.Where(x => x.AppointmentID != null).Distinct(new WaitingComparer()).ToList().Count + "";
            }

            return View();
        }
        #endregion

        #region
        [IsLogged]
        public ActionResult CheckMacroForReflesh(int TerminalID, int TicketID)
        {
            using (var ctx = new EvneNoEntities())
            {
                var terminal = ctx.qmTerminal.Find(TerminalID);
                var ticket = ctx.qmTicket.Find(TicketID);
                // If the ticket is not found, neither Segment nor Terminal is set in ViewBag.
                if (ticket != null)
                {
                    // This matches on service and prefix, with an inclusive number range. For
                    // example, a segment with prefix A covering 100–199 matches ticket A150 and
                    // also A199. FirstOrDefault yields null when no segment covers the number.
                    var segment = ctx.qmSegment.Where(x => x.ServiceID == ticket.ServiceID &&
                    x.SegmentPrefix == ticket.TicketPrefix &&
                    x.TicketFinishNumber >= ticket.TicketNumber &&
                    x.TicketStartNumber <= ticket.TicketNumber).FirstOrDefault();
                    ViewBag.Segment = segment;
                    ViewBag.Terminal = terminal;
                }
            }
            return View();
        }
        #endregion
    }
}
