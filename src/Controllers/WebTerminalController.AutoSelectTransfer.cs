/*
 * Picks the least-loaded transfer target for a ticket and records the transfer. The source
 * terminal's rule group, filtered by the IsTerminal flag, gives the candidate targets. Target
 * terminals are scored by the length of the queue ServiceMacroNextTicket returns; target segments
 * are scored by their waiting tickets plus their pending segment transfers. The lowest score wins,
 * a transfer row is saved, and the winner's name and ID go to the view through ViewBag.
 */
using Dorrabex.EvneNo.Web.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using Dorrabex.EvneNo.Web.XTO;
using System.Net.Mail;
using System.Data.SqlClient;


namespace Dorrabex.EvneNo.Web.Controllers
{
    public partial class WebTerminalController : Controller
    {
        [IsLogged]
        public ActionResult AutoSelectTransferAgent(int TicketID, int TerminalID, bool IsTerminal)
        {
            // One context serves every lookup, the insert and the save, and is disposed before the
            // view is rendered.
            using (EvneNoEntities entity = new EvneNoEntities())
            {
                qmTerminal sourceTerminal = entity.qmTerminal.Find(TerminalID);
                List<qmTransferRule> transferRule;
                // Each rule's TransferID means a terminal ID when IsTerminal is true and a segment
                // ID otherwise, so the flag filter keeps the two kinds of target from mixing.
                transferRule = entity.qmTransferRule.Where(x => x.TransferRuleGroupID == sourceTerminal.TransferRuleGroupID).Where(x => x.IsTerminal == IsTerminal).ToList();
                if (IsTerminal)
                {
                    List<LoadofSegment> sortedTerminal = new List<LoadofSegment>();
                    List<qmTerminal> targetTerminal = new List<qmTerminal>();
                    foreach (qmTransferRule item in transferRule)
                    {
                        // Targets are looked up in rule order, and that order decides ties after
                        // sorting.
                        targetTerminal.Add(entity.qmTerminal.Find(item.TransferID));
                    }
                    foreach (qmTerminal itemTerminal in targetTerminal)
                    {
                        // The load of a terminal is the count of tickets returned for its ID and
                        // macro.
                        List<qmTicket> myQueue = ServiceMacroNextTicket(itemTerminal.TerminalID, itemTerminal.MacroID);
                        sortedTerminal.Add(new LoadofSegment { SegmentID = itemTerminal.TerminalID, LoadCount = myQueue.Count() });
                    }
                    // OrderBy is stable, so with loads 3, 1, 1 the second rule's terminal wins
                    // over the third.
                    sortedTerminal = sortedTerminal.OrderBy(x => x.LoadCount).ToList();

                    // If no rule matched, sortedTerminal is empty and indexing element 0 throws.
                    qmTerminal newTerminal = entity.qmTerminal.Find(sortedTerminal[0].SegmentID);
                    qmTicket Ticket = entity.qmTicket.Find(TicketID);
                    DateTime? callingTime = Ticket.CallingTime;
                    TimeSpan callTime;
                    TimeSpan.TryParse(callingTime.Value.ToShortTimeString(), out callTime);
                    TimeSpan nowTime;
                    TimeSpan.TryParse(DateTime.Now.ToShortTimeString(), out nowTime);

                    qmTransfer Transfer;
                    // FirstCallTime uses Value, so a ticket whose CallingTime is null throws here
                    // before anything is saved; only the time of day is stored, not the date.
                    Transfer = new qmTransfer
                    {
                        FirstCallTime = callingTime.Value.TimeOfDay,
                        TransferTerminalID = sortedTerminal[0].SegmentID,
                        TerminalID = TerminalID,
                        TicketID = Ticket.TicketID,
                        TransferTime = DateTime.Now.TimeOfDay
                    };
                    entity.qmTransfer.Add(Transfer);
                    entity.Entry(Transfer).State = EntityState.Added;
                    // The transfer row is committed before the target name is read back for the
                    // view.
                    entity.SaveChanges();

                    // TargetName and TargetID tell the view which target received the ticket.
                    ViewBag.TargetName = entity.qmTerminal.Find(sortedTerminal[0].SegmentID).TerminalName;
                    // TargetID holds a terminal ID in this branch and a segment ID in the other.
                    ViewBag.TargetID = sortedTerminal[0].SegmentID;
                    ViewBag.Message = "OK++";
                }
                else
                {
                    List<LoadofSegment> sortedSegments = new List<LoadofSegment>();
                    List<qmSegment> targetSegment = new List<qmSegment>();
                    foreach (qmTransferRule item in transferRule)
                    {
                        targetSegment.Add(entity.qmSegment.Find(item.TransferID));
                    }
                    foreach (qmSegment item in targetSegment)
                    {
                        // Waiting tickets are those for this segment and service that no terminal
                        // has called and that have no calling time.
                        int firstCount = entity.qmTicket.Where(x => x.ServiceID == item.ServiceID).Where(x => x.SegmentID == item.SegmentID).Where(x => x.CalledTerminalID == null).Where(x => x.CallingTime == null).Count();
                        // Transfers into this segment whose TransferCalled is still null also
                        // count as load.
                        int secondCount = entity.qmTransferService.Where(x => x.TransferSegmentID == item.SegmentID).Where(x => x.TransferCalled == null).Count();
                        // For example, 4 waiting tickets and 2 pending transfers give a load of 6.
                        int totalCount = firstCount + secondCount;
                        sortedSegments.Add(new LoadofSegment { SegmentID = item.SegmentID, ServiceID = Convert.ToInt32(item.ServiceID), LoadCount = totalCount });
                    }
                    // Ties keep rule order as in the terminal branch; an empty list makes element
                    // 0 throw below.
                    sortedSegments = sortedSegments.OrderBy(x => x.LoadCount).ToList();

                    qmSegment newSegment = entity.qmSegment.Find(sortedSegments[0].SegmentID);
                    qmTicket Ticket = entity.qmTicket.Find(TicketID);
                    qmTicket newTicket = entity.qmTicket.Find(Ticket.TicketID);
                    DateTime? callingTime = Ticket.CallingTime;
                    TimeSpan callTime;
                    TimeSpan.TryParse(callingTime.Value.ToShortTimeString(), out callTime);
                    TimeSpan nowTime;
                    TimeSpan.TryParse(DateTime.Now.ToShortTimeString(), out nowTime);

                    qmTransferService Transfer;
                    // This row goes to the segment transfer table, which is the same table the
                    // load count above reads, so each saved transfer raises that segment's load
                    // for later calls.
                    Transfer = new qmTransferService
                    {
                        FirstCallTime = callingTime.Value.TimeOfDay,
                        TransferSegmentID = sortedSegments[0].SegmentID,
                        TerminalID = TerminalID,
                        TicketID = Ticket.TicketID,
                        TransferTime = DateTime.Now.TimeOfDay
                    };
                    entity.qmTransferService.Add(Transfer);
                    entity.Entry(Transfer).State = EntityState.Added;
                    entity.SaveChanges();

                    ViewBag.TargetName = entity.qmSegment.Find(sortedSegments[0].SegmentID).SegmentName;
                    ViewBag.TargetID = sortedSegments[0].SegmentID;
                    ViewBag.Message = "OK++";
                }
            }
            // The view reads TargetName, TargetID and Message from ViewBag.
            return View();
        }
    }
}
