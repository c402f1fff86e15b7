using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Timers;
using System.Web;
using System.Web.Mvc;
using Dorrabex.EvneNo.Web.Models;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public partial class ReporterController : Controller
    {
        private object BranchBasedReport(DateTime StartDate, DateTime EndDate, string SignUser, string SignDescription)
        {
            Models.ReportSet.BranchBasedReportDataTable table = new Models.ReportSet.BranchBasedReportDataTable();

            using (EvneNoEntities db = new EvneNoEntities())
            {
                // Branches and users are loaded once. Every branch gets a row, even one with no
                // tickets in the range.
                List<qmBranch> branches = db.qmBranch.ToList();
                List<qmUser> users = db.qmUser.ToList();

                foreach (var branch in branches)
                {
                    DataRow row = table.NewRow();
                    
                    // The four counts partition every ticket printed in the range: uncalled here,
                    // then called and not no-show, called and no-show, and the total in column 4.
                    // So column 4 equals columns 1 + 2 + 3.
                    int notCalled = db.qmTicket.Where(x => x.PrintTime >= StartDate && x.PrintTime <= EndDate && x.BranchID == branch.BranchID && x.CalledTerminalID == null).Count();

                    List<WaitingTime> waitTimes = new List<WaitingTime>();
                    List<ProcessTime> processTimes = new List<ProcessTime>();
                    List<OperationTime> operationTimes = new List<OperationTime>();
                    WaitingTime totalWaitTime = new WaitingTime { TimeTicks = 0 };
                    ProcessTime totalProcessTime= new ProcessTime { TimeTicks= 0 };
                    OperationTime totalOperationTime = new OperationTime { TimeTicks = 0 };

                    // Only tickets with both CallingTime and EndTime set feed the time statistics.
                    // A called ticket still in service is counted as served in column 1 but adds
                    // nothing to the averages.
                    List<qmTicket> tickets = db.qmTicket.Where(x => x.PrintTime >= StartDate && x.PrintTime <= EndDate &&
                                                                    x.BranchID == branch.BranchID &&
                                                                    x.CallingTime != null &&
                                                                    x.EndTime != null ).ToList();
                    if (tickets.Count > 0 )
                    {
                        foreach (var ticket in tickets)
                        {
                            // Durations are in DateTime ticks (10,000,000 per second). A ticket
                            // printed at 09:00:00 and called at 09:02:30 gives wt = 1,500,000,000.
                            long wt = (ticket.CallingTime.Value.Ticks - ticket.PrintTime.Ticks);
                            long pt = (ticket.EndTime.Value.Ticks - ticket.CallingTime.Value.Ticks);
                            long ot = (ticket.EndTime.Value.Ticks - ticket.PrintTime.Ticks);
                            waitTimes.Add(new WaitingTime { TimeTicks = wt, TicketID = ticket.TicketID });
                            processTimes.Add(new ProcessTime { TimeTicks = pt, TicketID = ticket.TicketID });
                            operationTimes.Add(new OperationTime { TimeTicks = ot, TicketID = ticket.TicketID });
                            totalWaitTime.TimeTicks += wt;
                            totalProcessTime.TimeTicks += pt;
                            totalOperationTime.TimeTicks += ot;
                        }
                    }
                    
                    // Column indexes follow the BranchBasedReport table's column order. Reordering
                    // the table's columns means reordering these assignments.
                    row[0] = branch.BranchName;
                    row[1] = db.qmTicket.Where( x => x.PrintTime >= StartDate && x.PrintTime <= EndDate && x.BranchID == branch.BranchID && x.CalledTerminalID != null &&  (x.NoShow == null || x.NoShow == false) ).Count();

                    row[2] = Convert.ToInt32(notCalled);
                    row[3] = db.qmTicket.Where(x => x.PrintTime >= StartDate && x.PrintTime <= EndDate && x.BranchID == branch.BranchID && x.CalledTerminalID != null && x.NoShow == true).Count();

                    row[4] = db.qmTicket.Where(x => x.PrintTime >= StartDate && x.PrintTime <= EndDate && x.BranchID == branch.BranchID ).Count();

                    // The Count guard is needed because Min and Max throw on an empty sequence. A
                    // branch with no completed tickets shows 0:0:0 instead.
                    var mW =  ( waitTimes.Count() > 0 ? TimeSpan.FromTicks( waitTimes.Min(x => x.TimeTicks)) : TimeSpan.FromTicks(0) );
                    var MW =  ( waitTimes.Count() > 0 ? TimeSpan.FromTicks(waitTimes.Max(x => x.TimeTicks)) : TimeSpan.FromTicks(0));
                    // The average uses integer division of the summed ticks. Waits of 60 s, 120 s
                    // and 185 s average to 121.66… s, which shows as "0:2:1".
                    var aW =  ( waitTimes.Count() > 0 ? TimeSpan.FromTicks(totalWaitTime.TimeTicks / tickets.Count()) : TimeSpan.FromTicks(0));

                    // Hours, Minutes and Seconds are printed unpadded, so 2 minutes 5 seconds
                    // reads "0:2:5".
                    row[5] = mW.Hours.ToString() + ":" + mW.Minutes.ToString() + ":" + mW.Seconds.ToString();
                    row[6] = MW.Hours.ToString() + ":" + MW.Minutes.ToString() + ":" + MW.Seconds.ToString();
                    row[7] = aW.Hours.ToString() + ":" + aW.Minutes.ToString() + ":" + aW.Seconds.ToString();

                    var mP = (processTimes.Count() > 0 ? TimeSpan.FromTicks(processTimes.Min(x => x.TimeTicks)) : TimeSpan.FromTicks(0));
                    var MP = (processTimes.Count() > 0 ? TimeSpan.FromTicks(processTimes.Max(x => x.TimeTicks)) : TimeSpan.FromTicks(0));
                    var aP = (processTimes.Count() > 0 ? TimeSpan.FromTicks(totalProcessTime.TimeTicks / tickets.Count()) : TimeSpan.FromTicks(0));


                    row[8] = mP.Hours.ToString() + ":" + mP.Minutes.ToString() + ":" + mP.Seconds.ToString();
                    row[9] = MP.Hours.ToString() + ":" + MP.Minutes.ToString() + ":" + MP.Seconds.ToString();
                    row[10] = aP.Hours.ToString() + ":" + aP.Minutes.ToString() + ":" + aP.Seconds.ToString();

                    var mO = (operationTimes.Count() > 0 ? TimeSpan.FromTicks(operationTimes.Min(x => x.TimeTicks)) : TimeSpan.FromTicks(0));
                    var MO = (operationTimes.Count() > 0 ? TimeSpan.FromTicks(operationTimes.Max(x => x.TimeTicks)) : TimeSpan.FromTicks(0));
                    var aO = (operationTimes.Count() > 0 ? TimeSpan.FromTicks(totalOperationTime.TimeTicks / tickets.Count()) : TimeSpan.FromTicks(0));

                    row[11] = mO.Hours.ToString() + ":" + mO.Minutes.ToString() + ":" + mO.Seconds.ToString();
                    row[12] = MO.Hours.ToString() + ":" + MO.Minutes.ToString() + ":" + MO.Seconds.ToString();
                    row[13] = aO.Hours.ToString() + ":" + aO.Minutes.ToString() + ":" + aO.Seconds.ToString();
                    // The first user whose BranchID matches supplies the name; a branch with none shows "n/a".
                    row[14] = users.Where(user => user.BranchID == branch.BranchID).FirstOrDefault()?.FullName ?? "n/a";

                    row[15] = SignUser;
                    row[16] = SignDescription;

                    row[17] = db.qmConfig.FirstOrDefault().PlaceName.ToString();
                    // ToShortDateString follows the current thread culture, so the period text
                    // depends on the request's culture.
                    row[18] = StartDate.ToShortDateString() + " - " + EndDate.ToShortDateString();

                    table.Rows.Add(row);
                }
            }

            return table;
        }
    }
}
