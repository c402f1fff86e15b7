/*
 * Builds a detailed journey report for every ticket printed in a date range at the chosen
 * branches. For each ticket it collects print, call, end, terminal transfer, service transfer and
 * parking events as named steps with tick timestamps, sorts them by time and joins them into one
 * arrow-separated journey string. The same row also gets ticket, branch, service, segment,
 * terminal and user names, short date and time strings, waiting, process and total durations, and
 * the signature and period fields. Services, segments, terminals and users are loaded once per
 * call and searched in memory, while transfers, service transfers and history are queried per
 * ticket.
 */
using Dorrabex.EvneNo.Web.Models;
using static Dorrabex.EvneNo.Web.Models.ReportSet;
using Microsoft.Reporting.WebForms;
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public partial class ReporterController : Controller
    {
        internal class WaitingTime
        {
            public int TicketID { get; set; }
            public long TimeTicks { get; set; }
        }
        internal class ProcessTime
        {
            public int TicketID { get; set; }
            public long TimeTicks { get; set; }
        }
        internal class OperationTime
        {
            public int TicketID { get; set; }
            public long TimeTicks { get; set; }
        }
        /// <summary>
        /// One step of a ticket's journey; StepTime holds absolute ticks and is the only sort key
        /// for the journey string.
        /// </summary>
        internal class JourneyItem
        {
            public string StepName { get; set; }
            public long StepTime { get; set; }
        }
        /// <summary>
        /// Returns the filled report table typed as object. Each entry of getBranch is parsed with
        /// Convert.ToInt32, so a non-numeric entry throws, and a repeated ID adds that branch's
        /// tickets again, giving them two rows each.
        /// </summary>
        private object DetailedTicketJourney(DateTime StartDate, DateTime EndDate, string SignUser, string SignDescription, List<string> getBranch)
        {

            DetailedTicketJourneyReportDataTable dt_detailedticketjourney = new DetailedTicketJourneyReportDataTable();

            using (var magic = new EvneNoEntities())
            {
                var tickets = new List<qmTicket>();

                // Both range ends are inclusive. The range query runs once, and each branch's
                // tickets are then picked from this list in memory.
                var daterangetickets = magic.qmTicket.Where(x => x.PrintTime >= StartDate && x.PrintTime <= EndDate).ToList();
                var branches = new List<qmBranch>();
                foreach (var b in getBranch)
                {
                    int bid = (Convert.ToInt32(b));
                    branches.Add(magic.qmBranch.Where(x => x.BranchID == bid).FirstOrDefault());
                    tickets.AddRange(daterangetickets.Where(x => x.BranchID == bid).ToList());
                }

                // Whole tables are loaded up front so each row's name lookups need no further
                // query.
                var allServices = magic.qmService.ToList();
                var allSegments = magic.qmSegment.ToList();
                var allTerminals = magic.qmTerminal.ToList();
                var allUsers = magic.qmUser.ToList();

                foreach (var ticket in tickets)
                {
                    DataRow row = dt_detailedticketjourney.NewRow();
                    List<JourneyItem> lstJI = new List<JourneyItem>();

                    var transfers = magic.qmTransfer.Where(x => x.TicketID == ticket.TicketID).ToList();

                    var transferservices = magic.qmTransferService.Where(x => x.TicketID == ticket.TicketID).ToList();
                    var history = magic.qmTicketHistory.Where(x=>x.TicketID == ticket.TicketID).ToList();
                    // The print step uses the full PrintTime, date included, which the other steps
                    // must match to sort correctly.
                    lstJI.Add(new JourneyItem { StepName = "Print", StepTime = ticket.PrintTime.Ticks });
                    if (ticket.CalledTerminalID.HasValue)
                        lstJI.Add(new JourneyItem { StepName = "Call(" + allTerminals.Where(x => x.TerminalID == ticket.CalledTerminalID).FirstOrDefault().TerminalName + ")", StepTime = ticket.CallingTime.Value.Ticks });
                    if (ticket.EndTime.HasValue)
                        lstJI.Add(new JourneyItem { StepName = "End", StepTime = ticket.EndTime.Value.Ticks });

                    foreach (var transfer in transfers)
                    {
                        // TransferTime is added as an offset to midnight of the print date, so it
                        // counts as a time of day on that date. For example, an offset of 10:15
                        // places the step at 10:15 on the print date, comparable with the print
                        // step.
                        lstJI.Add(new JourneyItem { StepName = "TerminalTransfer(" + allTerminals.Where(x => x.TerminalID == transfer.TransferTerminalID).FirstOrDefault().TerminalName + ")", StepTime = ticket.PrintTime.Date.Ticks + transfer.TransferTime.Ticks });
                        if (transfer.TransferCalled == true)
                        {
                            lstJI.Add(new JourneyItem { StepName = "Call(" + allTerminals.Where(x => x.TerminalID == transfer.TransferTerminalID).FirstOrDefault().TerminalName + ")", StepTime = ticket.PrintTime.Date.Ticks + transfer.TransferCallTime.Value.Ticks });
                        }
                    }
                    if (transferservices.Count > 0)
                    {

                        foreach (var transfer in transferservices)
                        {
                            if (transfer != null)
                            {
                                var ot = new JourneyItem();
                                // Unlike the other lookups, the segment and service are queried
                                // here per service transfer, not taken from the preloaded lists.
                                var segm = magic.qmSegment.Where(x => x.SegmentID == transfer.TransferSegmentID).FirstOrDefault();
                                var service = magic.qmService.Where(x => x.ServiceID == segm.ServiceID).FirstOrDefault();
                                ot.StepName = "ServiceTransfer(" + service.ServiceName + " / " + segm.SegmentName + ")";
                                ot.StepTime = ticket.PrintTime.Date.Ticks + transfer.TransferTime.Ticks;
                                lstJI.Add(ot);

                                if (transfer.TransferCalled == true)
                                {
                                    // A call step is added only when the called terminal is found;
                                    // otherwise the called transfer adds no call step.
                                    if (allTerminals.Where(x => x.TerminalID == transfer.CalledTerminalID).FirstOrDefault() != null)
                                        lstJI.Add(new JourneyItem { StepName = "Call(" + allTerminals.Where(x => x.TerminalID == transfer.CalledTerminalID).FirstOrDefault().TerminalName + ")", StepTime = ticket.PrintTime.Date.Ticks + transfer.TransferCallTime.Value.Ticks });
                                }
                                else
                                {
                                    // A service transfer that was never called still gets a step,
                                    // timed by its TransferCallTime, or by its TransferTime when it has none.
                                    lstJI.Add(new JourneyItem { StepName = "Not Called", StepTime = ticket.PrintTime.Date.Ticks + (transfer.TransferCallTime ?? transfer.TransferTime).Ticks });
                                }
                            }
                        }
                    }

                    foreach (var his in history)
                    {
                        // History times are used as full timestamps, not as offsets from the print
                        // date.
                        lstJI.Add(new JourneyItem { StepName = "Parked(" + allTerminals.Where(x => x.TerminalID == his.TerminalID).FirstOrDefault().TerminalName + ")", StepTime = his.ActionTime.Ticks });
                        if (his.IsCalled == true && allTerminals.Where(x=>x.TerminalID == his.TerminalID).FirstOrDefault()!= null)
                        {
                            lstJI.Add(new JourneyItem { StepName = "CallFromPark(" + allTerminals.Where(x => x.TerminalID == his.TerminalID).FirstOrDefault().TerminalName + ")", StepTime = his.ActionEndTime.Value.Ticks });
                        }
                    }
                    string journeydetail = "";
                    // OrderBy is stable, so steps with equal ticks keep the order they were added
                    // in.
                    var orderedJI = lstJI.OrderBy(x => x.StepTime).ToList();
                    foreach (var j in orderedJI)
                    {
                        // Compares by reference; each step is a distinct object, so only the final
                        // step gets no arrow.
                        string arrow = j != orderedJI.Last() ? " --> " : "";
                        // Hours, Minutes and Seconds of absolute ticks give the time of day,
                        // because whole days fall into Days. Parts are not zero-padded, so 9:05:03
                        // prints as "9:5:3".
                        var dt = TimeSpan.FromTicks(j.StepTime);
                        journeydetail += "[" + j.StepName + " - " + dt.Hours + ":" + dt.Minutes + ":" + dt.Seconds + "]" + arrow;
                    }

                    // Values are written by column index, so the order 0 to 18 must match the
                    // table's column order.
                    row[0] = ticket.TicketPrefix + " " + ticket.TicketNumber;
                    row[1] = branches.Where(x => x.BranchID == ticket.BranchID).FirstOrDefault().BranchName;
                    row[2] = allServices.Where(x => x.ServiceID == ticket.ServiceID).FirstOrDefault().ServiceName;
                    row[3] = allSegments.Where(x => x.SegmentID == ticket.SegmentID).FirstOrDefault().SegmentName;
                    row[4] = ticket.CalledTerminalID.HasValue ? allTerminals.Where(x => x.TerminalID == ticket.CalledTerminalID).FirstOrDefault().TerminalName : "n/a";
                    row[5] = ticket.CalledUserID.HasValue ? allUsers.Where(x => x.UserID == ticket.CalledUserID).FirstOrDefault().FullName : "n/a";
                    row[6] = ticket.PrintTime.ToShortDateString();
                    row[7] = ticket.PrintTime.ToShortTimeString();
                    row[8] = ticket.CallingTime.HasValue ? ticket.CallingTime.Value.ToShortTimeString() : "n/a";
                    row[9] = ticket.EndTime.HasValue ? ticket.EndTime.Value.ToShortTimeString() : "n/a";
                    // Waiting time is call minus print, or zero when the ticket was never called.
                    // With print at 10:00:00 and call at 10:12:30 this gives "0:12:30"; Hours
                    // drops whole days, so a 25-hour wait shows as "1:0:0".
                    var waitingtime = ticket.CallingTime.HasValue ? TimeSpan.FromTicks(ticket.CallingTime.Value.Ticks - ticket.PrintTime.Ticks) : TimeSpan.FromTicks(0);
                    row[10] = waitingtime.Hours + ":" + waitingtime.Minutes + ":" + waitingtime.Seconds;
                    // Process time needs both call and end; a ticket that ended without being
                    // called gets zero.
                    var processtime = ticket.EndTime.HasValue && ticket.CallingTime.HasValue ? TimeSpan.FromTicks(ticket.EndTime.Value.Ticks - ticket.CallingTime.Value.Ticks) : TimeSpan.FromTicks(0);
                    row[11] = processtime.Hours + ":" + processtime.Minutes + ":" + processtime.Seconds;
                    // Total time is end minus print, and is zero until the ticket has ended.
                    var operationtime = ticket.EndTime.HasValue ? TimeSpan.FromTicks(ticket.EndTime.Value.Ticks - ticket.PrintTime.Ticks) : TimeSpan.FromTicks(0);
                    row[12] = operationtime.Hours + ":" + operationtime.Minutes + ":" + operationtime.Seconds;
                    row[13] = journeydetail;
                    // The user who runs the report, read from the session on each row; every row
                    // gets the same name.
                    row[14] = allUsers.Where(x => x.UserID == Convert.ToInt32(Session["MagicUser"])).FirstOrDefault().FullName;
                    row[15] = SignUser;
                    row[16] = SignDescription;
                    // The place name comes from the first config row and is queried again for
                    // every ticket.
                    row[17] = magic.qmConfig.FirstOrDefault().PlaceName.ToString();
                    row[18] = StartDate.ToShortDateString() + " - " + EndDate.ToShortDateString();
                    dt_detailedticketjourney.Rows.Add(row);
                }
                // Returned inside the using block; the context is disposed after all rows are
                // built, since the table holds only copied strings.
                return dt_detailedticketjourney;
            }
        }
    }
}
