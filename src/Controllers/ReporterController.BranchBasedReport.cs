/*
 * Builds a per-branch summary table for a date range. For each branch it counts tickets printed
 * between StartDate and EndDate, with both bounds inclusive, split into called, not called,
 * no-show and total. It also derives the minimum, maximum and average waiting, processing and
 * overall times from tickets that have both a calling time and an end time. Each branch becomes
 * one row of a typed report table, and the sign-off fields, place name and period text repeat on
 * every row. All queries share one database context, which is disposed before the table is
 * returned.
 */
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
        /// <summary>
        /// Rows follow the order returned by db.qmBranch.ToList(). A branch with no tickets still
        /// gets a row, with zero counts and "0:0:0" times.
        /// </summary>
        private object BranchBasedReport(DateTime StartDate, DateTime EndDate, string SignUser, string SignDescription)
        {
            Models.ReportSet.BranchBasedReportDataTable t = new Models.ReportSet.BranchBasedReportDataTable();

            using (EvneNoEntities db = new EvneNoEntities())
            {
                // Users are loaded once, so the name lookup for column 14 runs in memory instead
                // of querying the database for each branch.
                List<qmBranch> branches = db.qmBranch.ToList();
                List<qmUser> lstUsers = db.qmUser.ToList();

                foreach (var branch in branches)
                {
                    DataRow nRow = t.NewRow();
                    
                    // Counts tickets that have no calling terminal recorded.
                    int notCalled = db.qmTicket.Where(x => x.PrintTime >= StartDate && x.PrintTime <= EndDate && x.BranchID == branch.BranchID && x.CalledTerminalID == null).Count();

                    List<WaitingTime> waittimes = new List<WaitingTime>();
                    List<ProcessTime> processtimes = new List<ProcessTime>();
                    List<OperationTime> operationtimes = new List<OperationTime>();
                    // These totals accumulate in ticks, and the averages below divide them by
                    // tickets.Count().
                    WaitingTime totalwaittime = new WaitingTime { TimeTicks = 0 };
                    ProcessTime totalprocesstime= new ProcessTime { TimeTicks= 0 };
                    OperationTime totaloperationtime = new OperationTime { TimeTicks = 0 };

                    // Only tickets with both CallingTime and EndTime set are used for timing,
                    // which is why the .Value reads below are reached only with values present.
                    List<qmTicket> tickets = db.qmTicket.Where(x => x.PrintTime >= StartDate && x.PrintTime <= EndDate &&
                                                                    x.BranchID == branch.BranchID &&
                                                                    x.CallingTime != null &&
                                                                    x.EndTime != null ).ToList();
                    if (tickets.Count > 0 )
                    {
                        foreach (var ticket in tickets)
                        {
                            // Example: printed 10:00, called 10:12, ended 10:20 gives a wait of 12
                            // minutes, processing of 8 minutes and operation of 20 minutes, so
                            // operation is wait plus processing.
                            long wt = (ticket.CallingTime.Value.Ticks - ticket.PrintTime.Ticks);
                            long pt = (ticket.EndTime.Value.Ticks - ticket.CallingTime.Value.Ticks);
                            long ot = (ticket.EndTime.Value.Ticks - ticket.PrintTime.Ticks);
                            waittimes.Add(new WaitingTime { TimeTicks = wt, TicketID = ticket.TicketID });
                            processtimes.Add(new ProcessTime { TimeTicks = pt, TicketID = ticket.TicketID });
                            operationtimes.Add(new OperationTime { TimeTicks = ot, TicketID = ticket.TicketID });
                            totalwaittime.TimeTicks += wt;
                            totalprocesstime.TimeTicks += pt;
                            totaloperationtime.TimeTicks += ot;
                        }
                    }
                    
                    nRow[0] = branch.BranchName;
                    // Counts called tickets other than no-shows; a null NoShow counts as a show.
                    nRow[1] = db.qmTicket.Where( x => x.PrintTime >= StartDate && x.PrintTime <= EndDate && x.BranchID == branch.BranchID && x.CalledTerminalID != null &&  (x.NoShow == null || x.NoShow == false) ).Count();

                    nRow[2] = Convert.ToInt32(notCalled);
                    nRow[3] = db.qmTicket.Where(x => x.PrintTime >= StartDate && x.PrintTime <= EndDate && x.BranchID == branch.BranchID && x.CalledTerminalID != null && x.NoShow == true).Count();

                    // Counts every ticket in the range whatever its state, so this total can
                    // include tickets that were called but have no end time.
                    nRow[4] = db.qmTicket.Where(x => x.PrintTime >= StartDate && x.PrintTime <= EndDate && x.BranchID == branch.BranchID ).Count();

                    var mW =  ( waittimes.Count() > 0 ? TimeSpan.FromTicks( waittimes.Min(x => x.TimeTicks)) : TimeSpan.FromTicks(0) );
                    var MW =  ( waittimes.Count() > 0 ? TimeSpan.FromTicks(waittimes.Max(x => x.TimeTicks)) : TimeSpan.FromTicks(0));
                    // waittimes has one entry per ticket, so its count check also keeps
                    // tickets.Count() from being zero. The integer division of ticks truncates.
                    var aW =  ( waittimes.Count() > 0 ? TimeSpan.FromTicks(totalwaittime.TimeTicks / tickets.Count()) : TimeSpan.FromTicks(0));

                    // The parts are not zero-padded, so 1 h 5 min 3 s renders as "1:5:3". Hours
                    // excludes whole days, so a 25-hour wait renders as "1:0:0".
                    nRow[5] = mW.Hours.ToString() + ":" + mW.Minutes.ToString() + ":" + mW.Seconds.ToString();
                    nRow[6] = MW.Hours.ToString() + ":" + MW.Minutes.ToString() + ":" + MW.Seconds.ToString();
                    nRow[7] = aW.Hours.ToString() + ":" + aW.Minutes.ToString() + ":" + aW.Seconds.ToString();

                    var mP = (processtimes.Count() > 0 ? TimeSpan.FromTicks(processtimes.Min(x => x.TimeTicks)) : TimeSpan.FromTicks(0));
                    var MP = (processtimes.Count() > 0 ? TimeSpan.FromTicks(processtimes.Max(x => x.TimeTicks)) : TimeSpan.FromTicks(0));
                    var aP = (processtimes.Count() > 0 ? TimeSpan.FromTicks(totalprocesstime.TimeTicks / tickets.Count()) : TimeSpan.FromTicks(0));


                    nRow[8] = mP.Hours.ToString() + ":" + mP.Minutes.ToString() + ":" + mP.Seconds.ToString();
                    nRow[9] = MP.Hours.ToString() + ":" + MP.Minutes.ToString() + ":" + MP.Seconds.ToString();
                    nRow[10] = aP.Hours.ToString() + ":" + aP.Minutes.ToString() + ":" + aP.Seconds.ToString();

                    var mO = (operationtimes.Count() > 0 ? TimeSpan.FromTicks(operationtimes.Min(x => x.TimeTicks)) : TimeSpan.FromTicks(0));
                    var MO = (operationtimes.Count() > 0 ? TimeSpan.FromTicks(operationtimes.Max(x => x.TimeTicks)) : TimeSpan.FromTicks(0));
                    var aO = (operationtimes.Count() > 0 ? TimeSpan.FromTicks(totaloperationtime.TimeTicks / tickets.Count()) : TimeSpan.FromTicks(0));

                    nRow[11] = mO.Hours.ToString() + ":" + mO.Minutes.ToString() + ":" + mO.Seconds.ToString();
                    nRow[12] = MO.Hours.ToString() + ":" + MO.Minutes.ToString() + ":" + MO.Seconds.ToString();
                    nRow[13] = aO.Hours.ToString() + ":" + aO.Minutes.ToString() + ":" + aO.Seconds.ToString();
                    // The first user whose BranchID matches supplies the name; a branch with none shows "n/a".
                    nRow[14] = lstUsers.Where(Usr => Usr.BranchID == branch.BranchID).FirstOrDefault()?.FullName ?? "n/a";

                    nRow[15] = SignUser;
                    nRow[16] = SignDescription;

                    nRow[17] = db.qmConfig.FirstOrDefault().PlaceName.ToString();
                    // ToShortDateString follows the current culture's short date pattern.
                    nRow[18] = StartDate.ToShortDateString() + " - " + EndDate.ToShortDateString();

                    t.Rows.Add(nRow);
                }
            }

            return t;
        }
    }
}
