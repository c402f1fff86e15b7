/*
 * Builds a per-segment ticket report as a DataTable, one row for each qmSegment in the database,
 * limited to tickets printed between StartDate and EndDate in the chosen branches. For each
 * segment it counts served, unserved, no-show and total tickets. From tickets that have both a
 * calling and an end time it derives waiting, process and operation durations, and reports the
 * minimum, maximum and average of each as an "H:M:S" string. Every row then repeats the same
 * header values: the session user's name, the signer and description, the place name, the date
 * range and a service name.
 */
using Dorrabex.EvneNo.Web.Models;
using static Dorrabex.EvneNo.Web.Models.ReportSet;
using Microsoft.AspNet.SignalR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.Mvc;
using Microsoft.Reporting.WebForms;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using System.Data;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public partial class ReporterController : Controller
    {
        /// <summary>
        /// Returns the filled SegmentBasedReportDataTable as object. Each entry of getBranches must
        /// parse as an Int32, or Convert.ToInt32 throws.
        /// </summary>
        private object SegmentBasedReport(DateTime StartDate, DateTime EndDate, string SignUser, string SignDescription, List<string> getBranches)
        {
            SegmentBasedReportDataTable RSegmentReportDataTable = new SegmentBasedReportDataTable();
            using (EvneNoEntities EvneNoDB = new EvneNoEntities())
            {
                // These whole tables are loaded into memory once, before the segment loop. The
                // user and service lists are used only for the lookups that fill columns 14 and
                // 19.
                List<qmSegment> ListSegment = EvneNoDB.qmSegment.ToList();
                List<qmUser> ListUser = EvneNoDB.qmUser.ToList();
                List<qmService> ListService = EvneNoDB.qmService.ToList();
                foreach (qmSegment segment in ListSegment)
                {
                    DataRow NewRow = RSegmentReportDataTable.NewRow();

                    int TotalTicket = 0;
                    // Counts unserved tickets, those with no CalledTerminalID, with one database
                    // query per branch. A branch id listed twice is counted twice here, while the
                    // Contains filters used for columns 1, 3 and 4 count it once.
                    foreach (string getBranch in getBranches) { int branchid = Convert.ToInt32(getBranch); TotalTicket += EvneNoDB.qmTicket.Where(x => x.PrintTime >= StartDate && x.PrintTime <= EndDate && x.SegmentID == segment.SegmentID && x.CalledTerminalID == null && x.BranchID == branchid).Count(); }

                    List<WaitingTime> WaitingTimes = new List<WaitingTime>();
                    List<ProcessTime> ProcessTimes = new List<ProcessTime>();
                    List<OperationTime> OperationTimes = new List<OperationTime>();
                    // Running tick totals start at zero and feed the averages in columns 7, 10 and
                    // 13.
                    WaitingTime tbTimeSpanWaiting = new WaitingTime() { TimeTicks = 0 };
                    ProcessTime tbTimeSpanProcess = new ProcessTime() { TimeTicks = 0 };
                    OperationTime tbTimeSpanOperation = new OperationTime() { TimeTicks = 0 };
                    // Date, segment and both timestamps are filtered in the database, and the
                    // branch filter is applied in memory below. CalledTerminalID is not checked,
                    // so the time statistics cover every ticket that has both timestamps.
                    List<qmTicket> ListTicket = EvneNoDB.qmTicket.Where(x => x.PrintTime >= StartDate && x.PrintTime <= EndDate && x.SegmentID == segment.SegmentID && x.CallingTime != null && x.EndTime != null).ToList(), ListTicket_New = new List<qmTicket>();
                    foreach (string getBranch in getBranches)
                    {
                        int branchid = Convert.ToInt32(getBranch);
                        ListTicket_New.AddRange(ListTicket.Where(x => x.BranchID == branchid).ToList());
                    }

                    foreach (qmTicket ticket in ListTicket_New)
                    {
                        // For a ticket printed at 9:00:00, called at 9:05:30 and ended at 9:12:00,
                        // this gives a wait of 5:30, a process time of 6:30 and an operation time
                        // of 12:00. The casts are safe because the query above excluded null
                        // CallingTime and EndTime.
                        long WaitingTimeTicks = ((DateTime)ticket.CallingTime).Ticks - ticket.PrintTime.Ticks,
                        ProcessTimeTicks = ((DateTime)ticket.EndTime).Ticks - ((DateTime)ticket.CallingTime).Ticks,
                        OperationTimeTicks = ((DateTime)ticket.EndTime).Ticks - ticket.PrintTime.Ticks;

                        WaitingTimes.Add(new WaitingTime() { TicketID = ticket.TicketID, TimeTicks = WaitingTimeTicks });
                        ProcessTimes.Add(new ProcessTime() { TicketID = ticket.TicketID, TimeTicks = ProcessTimeTicks });
                        OperationTimes.Add(new OperationTime() { TicketID = ticket.TicketID, TimeTicks = OperationTimeTicks });

                        tbTimeSpanWaiting.TimeTicks += WaitingTimeTicks;
                        tbTimeSpanProcess.TimeTicks += ProcessTimeTicks;
                        tbTimeSpanOperation.TimeTicks += OperationTimeTicks;
                    }

                    NewRow[0] = segment.SegmentName;
                    // Served, no-show and total counts, like the unserved count and the times,
                    // use only the chosen branches.
                    NewRow[1] = EvneNoDB.qmTicket.Where(x => x.PrintTime >= StartDate && x.PrintTime <= EndDate && x.SegmentID == segment.SegmentID && getBranches.Contains(x.BranchID.ToString()) && x.CalledTerminalID != null && (x.NoShow == null || x.NoShow == false)).Count();
                    // Column 2 holds the unserved count from the per-branch loop, not the overall
                    // total, which goes in column 4.
                    NewRow[2] = TotalTicket;
                    NewRow[3] = EvneNoDB.qmTicket.Where(x => x.PrintTime >= StartDate && x.PrintTime <= EndDate && x.SegmentID == segment.SegmentID && getBranches.Contains(x.BranchID.ToString()) && x.CalledTerminalID != null && x.NoShow == true).Count();
                    NewRow[4] = EvneNoDB.qmTicket.Where(x => x.PrintTime >= StartDate && x.PrintTime <= EndDate && x.SegmentID == segment.SegmentID && getBranches.Contains(x.BranchID.ToString())).Count();
                    // With no timed tickets the cell reads "0:0:0". Only the Hours, Minutes and
                    // Seconds components are joined, without padding, so 26h 5m 3s shows as
                    // "2:5:3".
                    NewRow[5] = WaitingTimes.Count() > 0 ? TimeSpan.FromTicks(WaitingTimes.Min(x => x.TimeTicks)).Hours + ":" + TimeSpan.FromTicks(WaitingTimes.Min(x => x.TimeTicks)).Minutes + ":" + TimeSpan.FromTicks(WaitingTimes.Min(x => x.TimeTicks)).Seconds : TimeSpan.FromTicks(0).Hours + ":" + TimeSpan.FromTicks(0).Minutes + ":" + TimeSpan.FromTicks(0).Seconds;
                    NewRow[6] = WaitingTimes.Count() > 0 ? TimeSpan.FromTicks(WaitingTimes.Max(x => x.TimeTicks)).Hours + ":" + TimeSpan.FromTicks(WaitingTimes.Max(x => x.TimeTicks)).Minutes + ":" + TimeSpan.FromTicks(WaitingTimes.Max(x => x.TimeTicks)).Seconds : TimeSpan.FromTicks(0).Hours + ":" + TimeSpan.FromTicks(0).Minutes + ":" + TimeSpan.FromTicks(0).Seconds;
                    // The average is the tick sum divided by the ticket count using integer
                    // division. Waits of 60, 90 and 120 seconds sum to 270 seconds, and 270 / 3
                    // gives 90 seconds, shown as "0:1:30".
                    NewRow[7] = WaitingTimes.Count() > 0 ? TimeSpan.FromTicks(tbTimeSpanWaiting.TimeTicks / ListTicket_New.Count()).Hours + ":" + TimeSpan.FromTicks(tbTimeSpanWaiting.TimeTicks / ListTicket_New.Count()).Minutes + ":" + TimeSpan.FromTicks(tbTimeSpanWaiting.TimeTicks / ListTicket_New.Count()).Seconds : TimeSpan.FromTicks(0).Hours + ":" + TimeSpan.FromTicks(0).Minutes + ":" + TimeSpan.FromTicks(0).Seconds;
                    NewRow[8] = ProcessTimes.Count() > 0 ? TimeSpan.FromTicks(ProcessTimes.Min(x => x.TimeTicks)).Hours + ":" + TimeSpan.FromTicks(ProcessTimes.Min(x => x.TimeTicks)).Minutes + ":" + TimeSpan.FromTicks(ProcessTimes.Min(x => x.TimeTicks)).Seconds : TimeSpan.FromTicks(0).Hours + ":" + TimeSpan.FromTicks(0).Minutes + ":" + TimeSpan.FromTicks(0).Seconds;
                    NewRow[9] = ProcessTimes.Count() > 0 ? TimeSpan.FromTicks(ProcessTimes.Max(x => x.TimeTicks)).Hours + ":" + TimeSpan.FromTicks(ProcessTimes.Max(x => x.TimeTicks)).Minutes + ":" + TimeSpan.FromTicks(ProcessTimes.Max(x => x.TimeTicks)).Seconds : TimeSpan.FromTicks(0).Hours + ":" + TimeSpan.FromTicks(0).Minutes + ":" + TimeSpan.FromTicks(0).Seconds;
                    NewRow[10] = ProcessTimes.Count() > 0 ? TimeSpan.FromTicks(tbTimeSpanProcess.TimeTicks / ListTicket_New.Count()).Hours + ":" + TimeSpan.FromTicks(tbTimeSpanProcess.TimeTicks / ListTicket_New.Count()).Minutes + ":" + TimeSpan.FromTicks(tbTimeSpanProcess.TimeTicks / ListTicket_New.Count()).Seconds : TimeSpan.FromTicks(0).Hours + ":" + TimeSpan.FromTicks(0).Minutes + ":" + TimeSpan.FromTicks(0).Seconds;
                    NewRow[11] = OperationTimes.Count() > 0 ? TimeSpan.FromTicks(OperationTimes.Min(x => x.TimeTicks)).Hours + ":" + TimeSpan.FromTicks(OperationTimes.Min(x => x.TimeTicks)).Minutes + ":" + TimeSpan.FromTicks(OperationTimes.Min(x => x.TimeTicks)).Seconds : TimeSpan.FromTicks(0).Hours + ":" + TimeSpan.FromTicks(0).Minutes + ":" + TimeSpan.FromTicks(0).Seconds;
                    NewRow[12] = OperationTimes.Count() > 0 ? TimeSpan.FromTicks(OperationTimes.Max(x => x.TimeTicks)).Hours + ":" + TimeSpan.FromTicks(OperationTimes.Max(x => x.TimeTicks)).Minutes + ":" + TimeSpan.FromTicks(OperationTimes.Max(x => x.TimeTicks)).Seconds : TimeSpan.FromTicks(0).Hours + ":" + TimeSpan.FromTicks(0).Minutes + ":" + TimeSpan.FromTicks(0).Seconds;
                    NewRow[13] = OperationTimes.Count() > 0 ? TimeSpan.FromTicks(tbTimeSpanOperation.TimeTicks / ListTicket_New.Count()).Hours + ":" + TimeSpan.FromTicks(tbTimeSpanOperation.TimeTicks / ListTicket_New.Count()).Minutes + ":" + TimeSpan.FromTicks(tbTimeSpanOperation.TimeTicks / ListTicket_New.Count()).Seconds : TimeSpan.FromTicks(0).Hours + ":" + TimeSpan.FromTicks(0).Minutes + ":" + TimeSpan.FromTicks(0).Seconds;
                    // Looks up the signed-in user by the id stored in Session["MagicUser"]. If no
                    // user matches, FirstOrDefault returns null and reading FullName throws.
                    NewRow[14] = ListUser.Where(x => x.UserID == Convert.ToInt32(Session["MagicUser"])).FirstOrDefault().FullName;
                    NewRow[15] = SignUser;
                    NewRow[16] = SignDescription;
                    // Uses the first qmConfig row's PlaceName, so this reading throws if the table
                    // is empty.
                    NewRow[17] = EvneNoDB.qmConfig.FirstOrDefault().PlaceName.ToString();
                    NewRow[18] = StartDate.ToShortDateString() + " - " + EndDate.ToShortDateString();
                    // Takes the first service found in any chosen branch, in the order the list
                    // was loaded. The same name is written to every segment row.
                    NewRow[19] = ListService.Where(x => getBranches.Contains(x.BranchID.ToString())).FirstOrDefault().ServiceName.ToString();

                    // Rows are added in the order the segments were loaded, one row per segment
                    // even when it has no tickets.
                    RSegmentReportDataTable.Rows.Add(NewRow);
                }
            }
            return RSegmentReportDataTable;
        }
    }
}
