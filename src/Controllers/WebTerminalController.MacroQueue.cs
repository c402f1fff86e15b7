/*
 * Picks which queued tickets a service terminal may call next. Helper lookups find a terminal by
 * IP address, a ticket's segment by prefix or number range, a terminal's macro, a segment's
 * waiting tickets and a terminal's earlier called ticket. Each helper uses its own short-lived
 * EvneNoEntities context. ServiceMacroNextTicket reads the macro's XML, where each line element
 * names a selection rule. It gathers candidate tickets from the terminal's branch for each rule
 * and joins them in the order the lines appear, capped at 200 tickets. Any exception yields null.
 */
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.XTO;
using Dorrabex.EvneNo.Web.Hubs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using System.Xml.Linq;
using System.Net;
using System.Net.NetworkInformation;
using Microsoft.AspNet.SignalR;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public partial class WebTerminalController : Controller
    {
        /// <summary>
        /// Returns the terminal whose IPAddress equals IP exactly, or null when none matches. The
        /// empty qmTerminal made first is always replaced by the query result.
        /// </summary>
        public qmTerminal DeterminateTerminalByIP(string IP)
        {
            qmTerminal terminal = new qmTerminal();
            using (EvneNoEntities dataContext = new EvneNoEntities())
            {
                qmTerminal found = dataContext.qmTerminal.Where(x => x.IPAddress == IP).FirstOrDefault();
                terminal = found;
            }
            return terminal;
        }

        /// <summary>
        /// Finds a ticket's segment within one service. A segment whose SegmentPrefix equals
        /// TicketPrefix wins. Only when none does is the number range tried, and both of its bounds
        /// are inclusive. Example: with no prefix match, a segment covering 100 to 199 matches both
        /// ticket 150 and ticket 199.
        /// </summary>
        public int ReturnTicketSegment(int ServiceID, int TicketNumber, string TicketPrefix)
        {
            qmSegment segment = new qmSegment();
            using (EvneNoEntities dataContext = new EvneNoEntities())
            {
                segment = dataContext.qmSegment.Where(x => x.SegmentPrefix == TicketPrefix)
                    .Where(y => y.ServiceID == ServiceID).FirstOrDefault();
                if (segment == null)
                {
                    segment = dataContext.qmSegment.Where(x => x.TicketStartNumber <= TicketNumber)
                        .Where(t => t.TicketFinishNumber >= TicketNumber)
                        .Where(y => y.ServiceID == ServiceID).FirstOrDefault();
                }
            }
            // If neither lookup finds a segment, the result is 0, which no segment has.
            return segment == null ? 0 : segment.SegmentID;
        }

        /// <summary>
        /// Expects TerminalID to name an existing terminal. The macro is whatever that terminal's
        /// MacroID points to, and Find returns null when no macro has that key.
        /// </summary>
        public qmMacro GetMacroByTerminal(int TerminalID)
        {
            using (EvneNoEntities dataContext = new EvneNoEntities())
            {
                qmTerminal terminal = dataContext.qmTerminal.Find(TerminalID);
                qmMacro macro = dataContext.qmMacro.Find(terminal.MacroID);
                return macro;
            }
        }

        /// <summary>
        /// Lists the tickets still waiting in one segment of a service, oldest print first. Waiting
        /// means there is no CallingTime and no calling terminal. Both IDs are expected to exist,
        /// because the segment is read for its prefix and range.
        /// </summary>
        public List<qmTicket> GetListTicket(int ServiceID, int SegmentID)
        {
            List<qmTicket> TicketList = new List<qmTicket>();

            using (EvneNoEntities dataContext = new EvneNoEntities())
            {
                qmService service = dataContext.qmService.Find(ServiceID);
                qmSegment segment = dataContext.qmSegment.Find(SegmentID);
                List<qmTicket> list = new List<qmTicket>();
                // A segment with a prefix owns its tickets by SegmentID. A segment without one
                // owns every ticket of the service whose number falls in its inclusive
                // start-to-finish range, whatever that ticket's SegmentID.
                if (segment.SegmentPrefix != null)
                {
                    list = dataContext.qmTicket.Where(x => x.ServiceID == ServiceID)
                    .Where(x => x.SegmentID == SegmentID)
                    .Where(t => t.CallingTime == null)
                    .Where(k => k.CalledTerminalID == null)
                    .OrderBy(l => l.PrintTime).ToList();
                }
                else
                {
                    list = dataContext.qmTicket.Where(x => x.ServiceID == ServiceID)
                    .Where(y => y.TicketNumber >= segment.TicketStartNumber)
                    .Where(z => z.TicketNumber <= segment.TicketFinishNumber)
                    .Where(t => t.CallingTime == null)
                    .Where(k => k.CalledTerminalID == null)
                    .OrderBy(l => l.PrintTime).ToList();
                }

                TicketList = list;
            }

            return TicketList;
        }

        /// <summary>
        /// Orders this terminal's called tickets by TicketID, newest first, and skips one, so the
        /// result is the second-newest. Example: called tickets 10, 15 and 20 give 15. With fewer
        /// than two called tickets the result is null.
        /// </summary>
        public qmTicket GetLastCalledTicket(int TerminalID)
        {
            using (EvneNoEntities dataContext = new EvneNoEntities())
            {
                qmTicket ticket = new qmTicket();
                ticket = dataContext.qmTicket.Where(x => x.CalledTerminalID == TerminalID).OrderByDescending(x => x.TicketID).Skip(1).FirstOrDefault();
                return ticket;
            }
        }

        /// <summary>
        /// Builds the list of tickets a terminal may call, ordered by the lines of a macro. Each
        /// rule gathers into its own list first, and a second pass over the same lines joins them.
        /// </summary>
        public List<qmTicket> ServiceMacroNextTicket(int TerminalID, int? MacroID)
        {
            qmMacro macro = new qmMacro();
            qmTerminal terminal = new qmTerminal();
            List<qmTicket> nullList = new List<qmTicket>();
            List<qmTicket> appointmentList = new List<qmTicket>();
            List<qmTicket> partialList = new List<qmTicket>();
            List<qmTicket> transferList = new List<qmTicket>();
            List<qmTicket> fifoList = new List<qmTicket>();
            List<qmTicket> advanceList = new List<qmTicket>();
            List<qmTicket> fullList = new List<qmTicket>();
            EvneNoEntities dataContext = new EvneNoEntities();
            // The transaction covers the reads made through this context. GetMacroByTerminal opens
            // its own context, so its read falls outside the transaction.
            using (var dcTransaction = dataContext.Database.BeginTransaction())
            {
                try
                {
                    // Without MacroID the terminal's own macro is used. With it, that macro is
                    // used in place of the terminal's. In both cases the terminal is loaded for
                    // its BranchID, which every rule below filters by.
                    if (!MacroID.HasValue)
                    {
                        macro = GetMacroByTerminal(TerminalID);
                        terminal = GetTerminal(TerminalID);
                    }
                    else
                    {
                        macro = dataContext.qmMacro.Find(MacroID);
                        terminal = GetTerminal(TerminalID);
                    }
                    // XMLField must parse as XML, and each line child of its root carries a type
                    // attribute. A parse failure, a missing attribute or element, or a non-numeric
                    // value ends in the catch block.
                    XElement root = XElement.Parse(macro.XMLField);
                    // This lazy query is walked again in the merge loop below, which visits the
                    // same elements in the same order. Types are compared case-sensitively, and a
                    // line of any other type adds nothing.
                    IEnumerable<XElement> lines =
                        from el in root.Elements("line")
                        select el;

                    foreach (XElement el in lines)
                    {
                        if (el.Attribute("type").Value == "APPOINTMENT")
                        {
                            int appointmentID = Convert.ToInt32(el.Element("argument").Value);
                            qmAppointment appointment = dataContext.qmAppointment.Find(appointmentID);
                            DateTime now = DateTime.Now;
                            // Keeps tickets of the given appointment in this branch that were
                            // printed today by local date and are marked printed. They must also
                            // be uncalled by any terminal or user, not flagged NoShow, and not
                            // carry the cancellation note. Count and AddRange each run the query.
                            var list = dataContext.qmTicket.
                               Where(x => x.AppointmentID == appointment.AppointmentID && x.BranchID == terminal.BranchID && x.PrintTime.Day == now.Day && x.PrintTime.Month == now.Month && x.PrintTime.Year == now.Year && x.IsPrinted == true && x.CalledTerminalID == null && x.CalledUserID == null && x.NoShow != true && x.TicketNote != "CANCELLED BY APPOINTMENT SERVICE");
                            if (list.Count() > 0)
                            {
                                appointmentList.AddRange(list);
                            }
                        }

                        if (el.Attribute("type").Value == "TT")
                        {
                            int TTID = Convert.ToInt32(el.Element("argument").Value);
                            // An argument of 0 means transfers addressed to this terminal. Any
                            // other value is the ID of the terminal whose pending transfers this
                            // one takes. Pending means TransferCalled is null, and tickets from
                            // another branch are dropped.
                            if (TTID == 0)
                            {
                                List<qmTransfer> transferlist = dataContext.qmTransfer.
                                Where(x => x.TransferTerminalID == TerminalID)
                                .Where(y => y.TransferCalled == null).ToList();
                                if (transferlist.Count() > 0)
                                {
                                    foreach (qmTransfer transfer in transferlist)
                                    {
                                        qmTicket ticket = dataContext.qmTicket.Find(transfer.TicketID);
                                        if (ticket.BranchID == terminal.BranchID)
                                        {
                                            transferList.Add(ticket);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                List<qmTransfer> transferlist = dataContext.qmTransfer.
                               Where(x => x.TransferTerminalID == TTID && x.TransferCalled == null).ToList();
                                if (transferlist.Count() > 0)
                                {
                                    foreach (qmTransfer transfer in transferlist)
                                    {
                                        qmTicket ticket = dataContext.qmTicket.Find(transfer.TicketID);
                                        if (ticket.BranchID == terminal.BranchID)
                                        {
                                            transferList.Add(ticket);
                                        }
                                    }
                                }
                            }
                        }

                        if (el.Attribute("type").Value == "ST")
                        {
                            // Each st child names a service and a segment. Tickets are found
                            // through segment transfers with TransferCalled false or null, matched
                            // on segment ID alone, and kept only when they are in this branch.
                            IEnumerable<XElement> services =
                            from se in el.Elements("st")
                            select se;
                            foreach (XElement st in services)
                            {
                                int ServiceID = Convert.ToInt32(st.Element("service").Value);
                                int segmentid = Convert.ToInt32(st.Element("segment").Value);
                                List<qmTransferService> transfersegment = dataContext.qmTransferService.
                                    Where(x => x.TransferSegmentID == segmentid && (x.TransferCalled == false || x.TransferCalled == null)).ToList();
                                if (transfersegment.Count() > 0)
                                {
                                    foreach (qmTransferService ts in transfersegment)
                                    {
                                        qmTicket transferSegTicket = dataContext.qmTicket.Find(ts.TicketID);
                                        if (transferSegTicket.BranchID == terminal.BranchID)
                                        {
                                            partialList.Add(transferSegTicket);
                                        }
                                    }
                                }
                            }
                        }

                        if (el.Attribute("type").Value == "FIFO")
                        {
                            List<qmTicket> onelist = new List<qmTicket>();
                            List<qmSegment> fifolist = new List<qmSegment>();    
                            List<qmTicket> connectedlist = new List<qmTicket>();
                            IEnumerable<XElement> fifos =
                             from se in el.Elements("fifo")
                             select se;
                            // Each fifo child adds the uncalled tickets of its service and segment
                            // in this branch. The combined list is sorted once by PrintTime, so
                            // all listed segments merge into one queue. Example: an earlier print
                            // in segment 2 comes before a later print in segment 1.
                            foreach (XElement fif in fifos)
                            {
                                int ServiceID = Convert.ToInt32(fif.Element("service").Value);
                                int segmentid = Convert.ToInt32(fif.Element("segment").Value);
                                connectedlist.AddRange(dataContext.qmTicket.Where(x => x.SegmentID == segmentid && x.BranchID == terminal.BranchID && x.ServiceID == ServiceID && x.CallingTime == null && x.CalledTerminalID == null && x.CalledUserID == null).ToList());
                            }
                            //return  of tickets belonging to FIFO segments (sorted in PrintTime)
                            fifoList.AddRange(connectedlist.OrderBy(x => x.PrintTime));
                        }

                        // Interleaves segments by weight. Each ad child gives a service, a segment
                        // and a count. The segment is then entered count times in segmentList,
                        // which serves as the rotation table walked below.
                        if (el.Attribute("type").Value == "Advance")
                        {
                            List<AdvanceItem> advanceItems = new List<AdvanceItem>();
                            List<qmTicket> SegmentTicketList = new List<qmTicket>();
                            List<int> segmentList = new List<int>();
                            int totalCallCount = 0;
                            //get all of Advance segments
                            IEnumerable<XElement> adLines =
                             from se in el.Elements("ad")
                             select se;
                            //adLines contains ServiceID, SegmentID and CallCount
                            foreach (XElement ad in adLines)
                            {
                                int ServiceID = Convert.ToInt32(ad.Element("service").Value);
                                int segmentid = Convert.ToInt32(ad.Element("segment").Value);
                                int ticketcount = Convert.ToInt32(ad.Element("count").Value);
                                // The sum of all counts is the length of one rotation cycle and
                                // the modulus of the rotation below.
                                totalCallCount = totalCallCount + ticketcount;
                                AdvanceItem item = new AdvanceItem()
                                {
                                    ServiceID = ServiceID,
                                    SegmentID = segmentid,
                                    CallCount = ticketcount
                                };
                                advanceItems.Add(item);
                                // Tickets are gathered once per ad child, matching service,
                                // segment and branch, with no calling terminal, user or time.
                                SegmentTicketList.AddRange(dataContext.qmTicket.Where(x => x.CalledTerminalID == null
                                & x.CalledUserID == null && x.CallingTime == null && x.ServiceID == ServiceID && x.SegmentID == segmentid && x.BranchID == terminal.BranchID).ToList());
                                for (int i = 0; i < ticketcount; i++)
                                {
                                    segmentList.Add(segmentid);
                                }
                            }
                            //remove nulls in ticklist, and the tickets of segments that get no slot (count 0)
                            SegmentTicketList.RemoveAll(item => item == null || !segmentList.Contains(item.SegmentID));
                            // Ordered by TicketID and capped at 200, so within each segment the
                            // lowest TicketID is taken first and the rotation handles at most 200
                            // candidates.
                            SegmentTicketList = SegmentTicketList.Distinct().OrderBy(x => x.TicketID).Take(200).ToList();
                            //if system restarted, account ticket count variable should be initialized with tickets called today
                            List<qmTicket> DailyTicket = dataContext.qmTicket.Where(x => x.CalledTerminalID == TerminalID).Where(x => x.CallingTime.Value.Day == DateTime.Now.Day).Where(x => x.CallingTime.Value.Month == DateTime.Now.Month).Where(x => x.CallingTime.Value.Year == DateTime.Now.Year).ToList();
                            int ticketCount = DailyTicket.Count();
                            //Generate next ticket and store into return tickets list
                            for (int i = 0; SegmentTicketList.Count() > 0; i++)
                            {
                                // Worked example: counts A=2 and B=1 give segmentList [A, A, B]
                                // and totalCallCount 3. With 4 tickets already called today, i=0
                                // gives 4 % 3 = 1 (A), i=1 gives 2 (B), and i=2 gives 0 (A). The
                                // rotation picks up where today's calls left off. If the chosen
                                // segment has no ticket left, FirstOrDefault yields null. Null is
                                // added, Remove does nothing, and the loop moves on to the next
                                // slot. Those nulls are stripped before merging. The loop ends only
                                // when every ticket in SegmentTicketList has been placed; each
                                // one's segment has a slot. With every count 0 the list is empty,
                                // so the loop does not run.
                                int slot = (ticketCount + i) % totalCallCount;
                                //Modulo 
                                if (slot == 0)
                                {
                                    // Here segmentList[0] is the same entry that segmentList[slot]
                                    // would give, so both branches take the lowest-TicketID ticket
                                    // left in the slot's segment.
                                    qmTicket nextTicket = SegmentTicketList.Where(x => x.SegmentID == segmentList[0]).FirstOrDefault();
                                    advanceList.Add(nextTicket);
                                    SegmentTicketList.Remove(nextTicket);
                                    continue;
                                }
                                else
                                {
                                    qmTicket nextTicket = SegmentTicketList.Where(x => x.SegmentID == segmentList[slot]).FirstOrDefault();
                                    advanceList.Add(nextTicket);
                                    SegmentTicketList.Remove(nextTicket);
                                    continue;
                                }
                            }
                        }
                    }
                    // Nulls come from Advance slots whose segment had no ticket left. Removing
                    // them leaves only real tickets for the merge.
                    appointmentList.RemoveAll(item => item == null);
                    transferList.RemoveAll(item => item == null);
                    partialList.RemoveAll(item => item == null);
                    fifoList.RemoveAll(item => item == null);
                    advanceList.RemoveAll(item => item == null);
                    // Lists are appended in the order their lines appear in the macro, so line
                    // order sets priority. A type on two lines gathered both lines' tickets into
                    // one list. That list is appended at each such line, so its tickets appear
                    // twice.
                    foreach (XElement el in lines)
                    {
                        if (el.Attribute("type").Value == "APPOINTMENT")
                        {
                            fullList.AddRange(appointmentList);
                        }
                        else if (el.Attribute("type").Value == "TT")
                        {
                            fullList.AddRange(transferList);
                        }
                        else if (el.Attribute("type").Value == "ST")
                        {
                            fullList.AddRange(partialList);
                        }
                        else if (el.Attribute("type").Value == "FIFO")
                        {
                            fullList.AddRange(fifoList);
                        }
                        else if (el.Attribute("type").Value == "Advance")
                        {
                            fullList.AddRange(advanceList);
                        }
                    }

                    // Commit comes before the cap. The 200-ticket limit applies to the merged
                    // list, so tickets from later lines are the first dropped.
                    dcTransaction.Commit();

                    fullList = fullList.Take(200).ToList();
                    return fullList;

                }
                catch (Exception e)
                {
                    // Any exception rolls back and returns null, so callers get either the full
                    // merged list or null, never a partial one.
                    dcTransaction.Rollback();
                    return null;
                }

            }
        }



    }
}
