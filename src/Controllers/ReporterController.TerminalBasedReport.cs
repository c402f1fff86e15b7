using Dorrabex.EvneNo.Web.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using System.Data;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public partial class ReporterController : Controller
    {

        /// <summary>
        /// Builds one row per terminal in the chosen branches, with ticket counts and wait, service
        /// and total time statistics for tickets printed in [StartDate, EndDate].
        /// </summary>
        private Object TerminalBasedReport(DateTime StartDate, DateTime EndDate, string SignUser, string SignDescription, List<string> getBranches)
        {
            // Cells are filled by column index, so the row[0] to row[17] order must match this
            // table's column order.
            var table = new ReportSet.TerminalBasedReportDataTable();
            using (var db = new EvneNoEntities())
            {
                var branchTerminals = new List<qmTerminal>();
                // All terminals are loaded once and then filtered in memory for each branch,
                // rather than querying per branch.
                var Terminals = db.qmTerminal.ToList();
                var Branches = new List<qmBranch>();

                //Branch filtering
                foreach (var ID in getBranches)
                {
                    // Branch ids arrive as strings, and Convert.ToInt32 throws on non-numeric
                    // input. A branch id listed twice adds its terminals twice, which yields
                    // duplicate rows.
                    var BranchID = Convert.ToInt32(ID);
                    Branches.Add(db.qmBranch.Where(x => x.BranchID == BranchID).FirstOrDefault());
                    branchTerminals.AddRange(Terminals.Where(x => x.BranchID == BranchID).ToList());
                }

                var Users = db.qmUser.ToList();
                foreach (var terminal in branchTerminals)
                {
                    var row = table.NewRow();

                    //Generic
                    var ticketCount = db.qmTicket.Where(x => x.PrintTime >= StartDate && x.PrintTime <= EndDate && x.CalledTerminalID == terminal.TerminalID).Count();
                    // Tickets are matched by the terminal that called them, and both date bounds
                    // are inclusive. An EndDate at midnight leaves out tickets printed later that
                    // day.
                    var waitingTimeList = new List<WaitingTime>();
                    var processTimeList = new List<ProcessTime>();
                    var operationTimeList = new List<OperationTime>();
                    var totalWaitingTime = new WaitingTime() { TimeTicks = 0 };
                    var totalProcessTime = new ProcessTime() { TimeTicks = 0 };
                    var totalOperationTime = new OperationTime() { TimeTicks = 0 };

                    // Data
                    var tickets = db.qmTicket.Where(x => x.PrintTime >= StartDate && x.PrintTime <= EndDate && x.CalledTerminalID == terminal.TerminalID).ToList();

                    foreach (var ticket in tickets)
                    {
                        // Waiting time runs from print to call. A ticket with no EndTime adds zero
                        // to the service and total sums and is left out of their lists and averages.
                        var waitingTicks = ticket.CallingTime.Value.Ticks - ticket.PrintTime.Ticks;
                        var processTicks = (ticket.EndTime.HasValue ? ticket.EndTime.Value.Ticks - ticket.CallingTime.Value.Ticks : 0);
                        var operationTicks = (ticket.EndTime.HasValue ? ticket.EndTime.Value.Ticks - ticket.PrintTime.Ticks : 0);

                        waitingTimeList.Add(new WaitingTime() { TicketID = ticket.TicketID, TimeTicks = waitingTicks });
                        if (ticket.EndTime.HasValue)
                        {
                            processTimeList.Add(new ProcessTime() { TicketID = ticket.TicketID, TimeTicks = processTicks });
                            operationTimeList.Add(new OperationTime() { TicketID = ticket.TicketID, TimeTicks = operationTicks });
                        }

                        // These running sums feed the averages, and the lists feed min and max.
                        totalWaitingTime.TimeTicks = totalWaitingTime.TimeTicks + waitingTicks;
                        totalProcessTime.TimeTicks = totalProcessTime.TimeTicks + processTicks;
                        totalOperationTime.TimeTicks = totalOperationTime.TimeTicks + operationTicks;
                    }

                    //Table
                    row[0] = terminal.TerminalName;
                    row[1] = (object)terminal.TerminalNumber ?? DBNull.Value;
                    row[2] = db.qmBranch.Where(x => x.BranchID == terminal.BranchID).FirstOrDefault().BranchName.ToString();
                    row[3] = ticketCount;

                    //Waiting
                    var minWaiting = waitingTimeList.Count() > 0 ? TimeSpan.FromTicks(waitingTimeList.Min(x => x.TimeTicks)) : TimeSpan.FromTicks(0);
                    var maxWaiting = waitingTimeList.Count() > 0 ? TimeSpan.FromTicks(waitingTimeList.Max(x => x.TimeTicks)) : TimeSpan.FromTicks(0);
                    // The average is the sum divided by the ticket count using integer tick
                    // division, so it truncates. For example, waits of 60 s and 121 s average to
                    // 90.5 s, which displays as 0:1:30. With no tickets, every statistic is zero.
                    var avgWaiting = waitingTimeList.Count() > 0 ? TimeSpan.FromTicks(totalWaitingTime.TimeTicks / tickets.Count()) : TimeSpan.FromTicks(0);

                    // Only the Hours, Minutes and Seconds components are printed, without zero
                    // padding. For example, 65 s shows as 0:1:5, and any whole days in the span
                    // are not shown.
                    row[4] = minWaiting.Hours.ToString() + ":" + minWaiting.Minutes.ToString() + ":" + minWaiting.Seconds.ToString();
                    row[5] = maxWaiting.Hours.ToString() + ":" + maxWaiting.Minutes.ToString() + ":" + maxWaiting.Seconds.ToString();
                    row[6] = avgWaiting.Hours.ToString() + ":" + avgWaiting.Minutes.ToString() + ":" + avgWaiting.Seconds.ToString();

                    //Process
                    var minProcess = processTimeList.Count() > 0 ? TimeSpan.FromTicks(processTimeList.Min(x => x.TimeTicks)) : TimeSpan.FromTicks(0);
                    var maxProcess = processTimeList.Count() > 0 ? TimeSpan.FromTicks(processTimeList.Max(x => x.TimeTicks)) : TimeSpan.FromTicks(0);
                    var avgProcess = processTimeList.Count() > 0 ? TimeSpan.FromTicks(totalProcessTime.TimeTicks / processTimeList.Count()) : TimeSpan.FromTicks(0);

                    row[7] = minProcess.Hours.ToString() + ":" + minProcess.Minutes.ToString() + ":" + minProcess.Seconds.ToString();
                    row[8] = maxProcess.Hours.ToString() + ":" + maxProcess.Minutes.ToString() + ":" + maxProcess.Seconds.ToString();
                    row[9] = avgProcess.Hours.ToString() + ":" + avgProcess.Minutes.ToString() + ":" + avgProcess.Seconds.ToString();

                    //Operation
                    var minOperation = operationTimeList.Count() > 0 ? TimeSpan.FromTicks(operationTimeList.Min(x => x.TimeTicks)) : TimeSpan.FromTicks(0);
                    var maxOperation = operationTimeList.Count() > 0 ? TimeSpan.FromTicks(operationTimeList.Max(x => x.TimeTicks)) : TimeSpan.FromTicks(0);
                    var avgOperation = operationTimeList.Count() > 0 ? TimeSpan.FromTicks(totalOperationTime.TimeTicks / operationTimeList.Count()) : TimeSpan.FromTicks(0);

                    row[10] = minOperation.Hours.ToString() + ":" + minOperation.Minutes.ToString() + ":" + minOperation.Seconds.ToString();
                    row[11] = maxOperation.Hours.ToString() + ":" + maxOperation.Minutes.ToString() + ":" + maxOperation.Seconds.ToString();
                    row[12] = avgOperation.Hours.ToString() + ":" + avgOperation.Minutes.ToString() + ":" + avgOperation.Seconds.ToString();

                    //Report Operator
                    row[13] = Users.Where(x => x.UserID == Convert.ToInt32(Session["MagicUser"])).FirstOrDefault().FullName;

                    //Signing
                    row[14] = SignUser;
                    row[15] = SignDescription;

                    //Report Header
                    row[16] = db.qmConfig.FirstOrDefault().PlaceName.ToString();
                    // The period uses the server culture's short date format.
                    row[17] = StartDate.ToShortDateString() + " - " + EndDate.ToShortDateString();
                    table.Rows.Add(row);
                }

            }
            // The data table is returned as object for the caller to bind to the report.
            return table;
        }


    }
}
