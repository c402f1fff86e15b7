/*
 * Builds the data behind four terminal list screens: transfer targets, waiting queue, appointments
 * and recent call history. Each action opens its own EvneNoEntities context, starting from the
 * terminal ID it is given, and passes its results to the view through ViewBag. TransferDynamicList
 * and WaitingList both get queued tickets from ServiceMacroNextTicket, which takes a terminal and
 * its macro. AppointmentList reads appointment IDs out of the terminal macro's XML.
 */
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.XTO;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.Security;
using System.Xml.Linq;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public partial class WebTerminalController : Controller
    {
        /// <summary>
        /// Returns one entry per target terminal. Each entry holds the target's queue length and
        /// the number of tickets it has called today.
        /// </summary>
        [IsLogged]
        public ActionResult TransferDynamicList(int TerminalID)
        {
            List<TransferDTO> TransferList = new List<TransferDTO>();

            using (EvneNoEntities db = new EvneNoEntities())
            {
                qmTerminal terminalWeb = db.qmTerminal.Find(TerminalID);

                // Candidate targets come from the current terminal's transfer rule group, and only
                // rules flagged IsTerminal are kept. Each rule's TransferID is then looked up as a
                // terminal ID.
                List<qmTransferRule> TransferRuleList = db.qmTransferRule.Where(x => x.TransferRuleGroupID == terminalWeb.TransferRuleGroupID).Where(x => x.IsTerminal == true).ToList();

                foreach (qmTransferRule item in TransferRuleList)
                {
                    qmTerminal terminalInfo = db.qmTerminal.Find(item.TransferID);

                    // The waiting count is measured with the same macro-driven queue logic that
                    // WaitingList uses, applied to the target terminal and its own macro.
                    int WaitingCount = ServiceMacroNextTicket(terminalInfo.TerminalID, terminalInfo.MacroID).Count;

                    // Today is matched by comparing year, month and day with the server clock. A
                    // ticket called at 23:59 yesterday is not counted, and one called at 00:01
                    // today is.
                    int ServedCount = db.qmTicket.Where(x => x.CalledTerminalID == item.TransferID && x.CallingTime.Value.Year == DateTime.Now.Year && x.CallingTime.Value.Month == DateTime.Now.Month && x.CallingTime.Value.Day == DateTime.Now.Day).Count();

                    TransferList.Add(new TransferDTO() { Terminal = terminalInfo, WaitingCount = WaitingCount, ServedCount = ServedCount });
                }

                ViewBag.Terminal = terminalWeb;
                // The full status table is loaded without any filter.
                List<qmStatus> StatusList = db.qmStatus.ToList();
                ViewBag.Statuses = StatusList;
            }
            ViewBag.TransferList = TransferList;

            return View();
        }

        // Waiting List
        [IsLogged]
        public ActionResult WaitingList(int TerminalID)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                qmTerminal terminalWeb = db.qmTerminal.Find(TerminalID);
                // The queue order is whatever ServiceMacroNextTicket produces for this terminal's
                // macro. The service and segment tables below are passed whole and unfiltered.
                List<qmTicket> waitingList = ServiceMacroNextTicket(terminalWeb.TerminalID, terminalWeb.MacroID);

                List<qmService> ServiceList = new List<qmService>();
                ServiceList = db.qmService.ToList();

                List<qmSegment> SegmentList = new List<qmSegment>();
                SegmentList = db.qmSegment.ToList();

                ViewBag.WaitingList = waitingList;
                ViewBag.ServiceList = ServiceList;
                ViewBag.SegmentList = SegmentList;
            }

            return View();
        }


        // Appointments List
        [IsLogged]
        public ActionResult AppointmentList(int TerminalID)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                qmTerminal terminalWeb = db.qmTerminal.Find(TerminalID);
                qmMacro macroWeb = GetMacroByTerminal(TerminalID);

                List<qmAppointment> appointments = new List<qmAppointment>();

                // The macro XML is read as a root element with line children. Only lines whose
                // type attribute is APPOINTMENT are used, and their argument text is parsed as an
                // appointment ID. For example, <line
                // type="APPOINTMENT"><argument>42</argument></line> adds appointment 42.
                // Convert.ToInt32 throws if the text is not numeric.
                XElement root = XElement.Parse(macroWeb.XMLField);
                IEnumerable<XElement> lines = root.Elements("line");

                foreach (XElement line in lines)
                {
                    string type = line.Attribute("type").Value;
                    if (type == "APPOINTMENT")
                    {
                        int appointmentId = Convert.ToInt32(line.Element("argument").Value);


                        qmAppointment appointment = db.qmAppointment.Find(appointmentId);
                        appointments.Add(appointment);
                    }
                }


                // Keeps tickets printed today in this terminal's branch that are linked to an
                // appointment. NoShow != true keeps both false and null. Tickets whose note
                // carries the appointment service's cancellation text are excluded.
                List<qmTicket> tickets = db.qmTicket
                    .Where(x => x.AppointmentID != null)
                    .Where(x => x.PrintTime.Day == DateTime.Now.Day)
                    .Where(x => x.PrintTime.Month == DateTime.Now.Month)
                    .Where(x => x.PrintTime.Year == DateTime.Now.Year)
                    .Where(x => x.BranchID == terminalWeb.BranchID)
                    .Where(x => x.NoShow != true)
                    .Where(x => x.TicketNote != "CANCELLED BY APPOINTMENT SERVICE")
                    .ToList();

                List<qmCustomer> Customers = db.qmCustomer.ToList();

                ViewBag.Appointments = appointments;
                ViewBag.Tickets = tickets;
                ViewBag.Customers = Customers;
            }

            return View();
        }


        // History List
        [IsLogged]
        public ActionResult HistoryList(int TerminalID)
        {
            // Any exception thrown while loading is caught and passed to the same view as its
            // model.
            try
            {
                using (EvneNoEntities db = new EvneNoEntities())
                {
                    qmTerminal terminalWeb = db.qmTerminal.Find(TerminalID);


                    List<qmTicket> tickets = new List<qmTicket>();
                    // Keeps the 20 most recent tickets that this terminal called today, newest
                    // first.
                    tickets = db.qmTicket
                        .Where(x => x.CalledTerminalID == terminalWeb.TerminalID)
                        .Where(y => y.CallingTime.Value.Day == DateTime.Now.Day && y.CallingTime.Value.Month == DateTime.Now.Month && y.CallingTime.Value.Year == DateTime.Now.Year)
                        .OrderByDescending(y => y.CallingTime)
                        .Take(20)
                        .ToList();

                    ViewBag.HistoryList = tickets;


                    List<qmService> ServiceList = new List<qmService>();
                    ServiceList = db.qmService.ToList();

                    List<qmSegment> SegmentList = new List<qmSegment>();
                    SegmentList = db.qmSegment.ToList();

                    ViewBag.ServiceList = ServiceList;
                    ViewBag.SegmentList = SegmentList;
                }

                return View();
            }
            catch (Exception ex)
            {
                return View(ex);
            }
        }
    }
}
