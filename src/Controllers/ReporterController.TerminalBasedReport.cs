/*
 * Builds a per-terminal report table of ticket timings for the chosen branches within a date
 * range. It loads all terminals, keeps those in the requested branches, then, for each terminal,
 * reads the tickets it called that were printed in the range and sums their waiting, service and
 * total durations. Each terminal becomes one row with its ticket count, the min/max/average of
 * each duration, the session user's name, signing text and header fields.
 */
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
        /// Each entry in getBranches must parse as an int or Convert.ToInt32 throws; a repeated ID
        /// adds that branch's terminals again, giving them one row per occurrence. Both dates bound
        /// PrintTime inclusively.
        /// </summary>
        private Object TerminalBasedReport(DateTime StartDate, DateTime EndDate, string SignUser, string SignDescription, List<string> getBranches)
        {
            // Rows are filled by column index 0 to 17, so that order must match this table's
            // column layout.
            var dataSet = new ReportSet.TerminalBasedReportDataTable();
            // Every query runs inside this context, which is disposed when the using block ends.
            using (var db = new EvneNoEntities())
            {
                var CalledTerminals = new List<qmTerminal>();
                // All terminals are loaded once, so the per-branch filter below runs in memory
                // rather than as separate queries.
                var Terminals = db.qmTerminal.ToList();
                var Branches = new List<qmBranch>();

                //Branch filtering
                foreach (var ID in getBranches)
                {
                    var BranchID = Convert.ToInt32(ID);
                    Branches.Add(db.qmBranch.Where(x => x.BranchID == BranchID).FirstOrDefault());
                    CalledTerminals.AddRange(Terminals.Where(x => x.BranchID == BranchID).ToList());
                }

                // Users are loaded once, before the terminal loop, for the report-operator lookup
                // on each row.
                var Users = db.qmUser.ToList();
                foreach (var terminal in CalledTerminals)
                {
                    var row = dataSet.NewRow();

                    //Generic
                    var ticketCount = db.qmTicket.Where(x => x.PrintTime >= StartDate && x.PrintTime <= EndDate && x.CalledTerminalID == terminal.TerminalID).Count();
                    var waitingTimelist = new List<WaitingTime>();
                    var prooccessTimeList = new List<ProcessTime>();
                    var operationTimeList = new List<OperationTime>();
                    var waitingTin = new WaitingTime() { TimeTicks = 0 };
                    var proccessTimeIn = new ProcessTime() { TimeTicks = 0 };
                    var operationTimeIn = new OperationTime() { TimeTicks = 0 };

                    // Data
                    var ticketTable = db.qmTicket.Where(x => x.PrintTime >= StartDate && x.PrintTime <= EndDate && x.CalledTerminalID == terminal.TerminalID).ToList();

                    foreach (var ticket in ticketTable)
                    {
                        // Waiting time runs from print to call. A ticket with no EndTime adds zero
                        // to the service and total sums and is left out of their lists and averages.
                        var waitingTicks = ticket.CallingTime.Value.Ticks - ticket.PrintTime.Ticks;
                        // CallingTime.Value is read for every ticket, so each ticket in the range
                        // must have a calling time set.
                        var proccessTicks = (ticket.EndTime.HasValue ? ticket.EndTime.Value.Ticks - ticket.CallingTime.Value.Ticks : 0);
                        var operationTicks = (ticket.EndTime.HasValue ? ticket.EndTime.Value.Ticks - ticket.PrintTime.Ticks : 0);

                        waitingTimelist.Add(new WaitingTime() { TicketID = ticket.TicketID, TimeTicks = waitingTicks });
                        if (ticket.EndTime.HasValue)
                        {
                            prooccessTimeList.Add(new ProcessTime() { TicketID = ticket.TicketID, TimeTicks = proccessTicks });
                            operationTimeList.Add(new OperationTime() { TicketID = ticket.TicketID, TimeTicks = operationTicks });
                        }

                        // Unfinished tickets add zero here, so the service and total sums hold
                        // only finished tickets.
                        waitingTin.TimeTicks = waitingTin.TimeTicks + waitingTicks;
                        proccessTimeIn.TimeTicks = proccessTimeIn.TimeTicks + proccessTicks;
                        operationTimeIn.TimeTicks = operationTimeIn.TimeTicks + operationTicks;
                    }

                    //Table
                    row[0] = terminal.TerminalName;
                    // Casting to object lets ?? put DBNull into the row when TerminalNumber is
                    // null.
                    row[1] = (object)terminal.TerminalNumber ?? DBNull.Value;
                    // The terminal's branch must exist, because BranchName is read from the result
                    // of FirstOrDefault.
                    row[2] = db.qmBranch.Where(x => x.BranchID == terminal.BranchID).FirstOrDefault().BranchName.ToString();
                    row[3] = ticketCount;

                    //Waiting
                    var minWaitingList = waitingTimelist.Count() > 0 ? TimeSpan.FromTicks(waitingTimelist.Min(x => x.TimeTicks)) : TimeSpan.FromTicks(0);
                    var maxWaitingList = waitingTimelist.Count() > 0 ? TimeSpan.FromTicks(waitingTimelist.Max(x => x.TimeTicks)) : TimeSpan.FromTicks(0);
                    // Every ticket adds one waiting entry, so ticketTable.Count() equals the
                    // list's count; waits of 60s and 180s give an average of 120s.
                    var avgWaitingList = waitingTimelist.Count() > 0 ? TimeSpan.FromTicks(waitingTin.TimeTicks / ticketTable.Count()) : TimeSpan.FromTicks(0);

                    // Only the Hours, Minutes and Seconds parts are used, without zero padding: 65
                    // seconds shows as "0:1:5", and 25 hours shows as "1:0:0" because whole days
                    // are dropped.
                    row[4] = minWaitingList.Hours.ToString() + ":" + minWaitingList.Minutes.ToString() + ":" + minWaitingList.Seconds.ToString();
                    row[5] = maxWaitingList.Hours.ToString() + ":" + maxWaitingList.Minutes.ToString() + ":" + maxWaitingList.Seconds.ToString();
                    row[6] = avgWaitingList.Hours.ToString() + ":" + avgWaitingList.Minutes.ToString() + ":" + avgWaitingList.Seconds.ToString();

                    //Process
                    var minProccessList = prooccessTimeList.Count() > 0 ? TimeSpan.FromTicks(prooccessTimeList.Min(x => x.TimeTicks)) : TimeSpan.FromTicks(0);
                    var maxProccessList = prooccessTimeList.Count() > 0 ? TimeSpan.FromTicks(prooccessTimeList.Max(x => x.TimeTicks)) : TimeSpan.FromTicks(0);
                    // The average covers finished tickets only: service times of 5 and 7 minutes
                    // plus one unfinished ticket give 12 / 2 = 6 minutes.
                    var avgProccessList = prooccessTimeList.Count() > 0 ? TimeSpan.FromTicks(proccessTimeIn.TimeTicks / prooccessTimeList.Count()) : TimeSpan.FromTicks(0);

                    row[7] = minProccessList.Hours.ToString() + ":" + minProccessList.Minutes.ToString() + ":" + minProccessList.Seconds.ToString();
                    row[8] = maxProccessList.Hours.ToString() + ":" + maxProccessList.Minutes.ToString() + ":" + maxProccessList.Seconds.ToString();
                    row[9] = avgProccessList.Hours.ToString() + ":" + avgProccessList.Minutes.ToString() + ":" + avgProccessList.Seconds.ToString();

                    //Operation
                    var minoperationList = operationTimeList.Count() > 0 ? TimeSpan.FromTicks(operationTimeList.Min(x => x.TimeTicks)) : TimeSpan.FromTicks(0);
                    var maxoperationList = operationTimeList.Count() > 0 ? TimeSpan.FromTicks(operationTimeList.Max(x => x.TimeTicks)) : TimeSpan.FromTicks(0);
                    var avgoperationList = operationTimeList.Count() > 0 ? TimeSpan.FromTicks(operationTimeIn.TimeTicks / operationTimeList.Count()) : TimeSpan.FromTicks(0);

                    row[10] = minoperationList.Hours.ToString() + ":" + minoperationList.Minutes.ToString() + ":" + minoperationList.Seconds.ToString();
                    row[11] = maxoperationList.Hours.ToString() + ":" + maxoperationList.Minutes.ToString() + ":" + maxoperationList.Seconds.ToString();
                    row[12] = avgoperationList.Hours.ToString() + ":" + avgoperationList.Minutes.ToString() + ":" + avgoperationList.Seconds.ToString();

                    //Report Operator
                    row[13] = Users.Where(x => x.UserID == Convert.ToInt32(Session["MagicUser"])).FirstOrDefault().FullName;

                    //Signing
                    row[14] = SignUser;
                    row[15] = SignDescription;

                    //Report Header
                    row[16] = db.qmConfig.FirstOrDefault().PlaceName.ToString();
                    // ToShortDateString follows the current culture's date format.
                    row[17] = StartDate.ToShortDateString() + " - " + EndDate.ToShortDateString();
                    // The row is added only after all 18 columns are set.
                    dataSet.Rows.Add(row);
                }

            }
            // The typed table is returned as Object, so callers must cast it back.
            return dataSet;
        }


    }
}
