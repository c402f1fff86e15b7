/*
 * Builds a per-user ticket timing report for tickets printed within a date range. For each user it
 * loads the tickets that user called and finished. From each ticket's print, calling and end
 * timestamps it derives waiting, process and operation durations. It then fills one table row with
 * ticket counts, minimum, maximum and average durations, and shared header values such as signer,
 * operator, place name and period.
 */
#pragma warning disable CA1806
using Dorrabex.EvneNo.Web;
using Dorrabex.EvneNo.Web.Models;
using static Dorrabex.EvneNo.Web.Models.ReportSet;
using Microsoft.AspNet.SignalR;
using Microsoft.Reporting.WebForms;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.Hosting;
using System.Web.Mvc;
using System.Web.Security;


namespace Dorrabex.EvneNo.Web.Controllers
{
    public partial class ReporterController : Controller
    {
        /// <summary>
        /// Returns a UserBasedReportDataTable typed as object, holding one row for every user,
        /// including users with no matching tickets. The method reads Session, so it needs a
        /// request context.
        /// </summary>
        private object UserBasedReport(DateTime StartDate, DateTime EndDate,string SignUser,string SignDescription)
        {
            UserBasedReportDataTable data = new UserBasedReportDataTable();
            using (EvneNoEntities entity = new EvneNoEntities())
            {

                // All users are loaded once. The same list is searched again for the operator's
                // name on every row.
                List<qmUser> users = entity.qmUser.ToList();
                foreach (var user in users)
                {

                    DataRow newrow = data.NewRow();
                    List<WaitingTime> WaitingTimes = new List<WaitingTime>();
                    List<ProcessTime> ProcessTimes = new List<ProcessTime>();
                    List<OperationTime> OperationTimes = new List<OperationTime>();
                    WaitingTime TotalWaitingTime = new WaitingTime { TimeTicks = 0 };
                    ProcessTime TotalProcessTime = new ProcessTime { TimeTicks = 0 };
                    OperationTime TotalOperationTime = new OperationTime { TimeTicks = 0 };
                    // Both date bounds are inclusive on PrintTime. Only tickets with both
                    // CallingTime and EndTime set are kept, so the .Value reads below always find
                    // a value. This query runs once per user.
                    List<qmTicket> tickets = entity.qmTicket.Where(x => x.PrintTime >= StartDate && x.PrintTime <= EndDate && x.CalledUserID == user.UserID && x.CallingTime != null && x.EndTime != null).ToList();

                    
                    foreach (var item in tickets)
                    {
                        // For example, a ticket printed at 10:00:00, called at 10:05:30 and ended
                        // at 10:12:00 gives a waiting time of 5m30s, a process time of 6m30s and
                        // an operation time of 12m. Operation time always equals waiting plus
                        // process.
                        long waitingTime = item.CallingTime.Value.Ticks - item.PrintTime.Ticks;
                        long processTime = item.EndTime.Value.Ticks - item.CallingTime.Value.Ticks;
                        long operationTime = item.EndTime.Value.Ticks - item.PrintTime.Ticks;
                        WaitingTimes.Add(new WaitingTime { TimeTicks = waitingTime, TicketID = item.TicketID });
                        ProcessTimes.Add(new ProcessTime { TimeTicks = processTime , TicketID = item.TicketID });
                        OperationTimes.Add(new OperationTime { TimeTicks = operationTime, TicketID = item.TicketID });
                        TotalWaitingTime.TimeTicks += waitingTime;
                        TotalProcessTime.TimeTicks += processTime;
                        TotalOperationTime.TimeTicks += operationTime;
                    }


                    // Each list holds exactly one entry per ticket, so dividing a total by
                    // tickets.Count() gives the mean. When there are no tickets, the Count() > 0
                    // guard keeps Min and Max off an empty list and avoids dividing by zero, and
                    // all three values become zero.
                    TimeSpan minwaitingtime = WaitingTimes.Count() > 0 ? TimeSpan.FromTicks(WaitingTimes.Min(x => x.TimeTicks)) : TimeSpan.FromTicks(0);
                    TimeSpan maxwaitingtime = WaitingTimes.Count() > 0 ? TimeSpan.FromTicks(WaitingTimes.Max(x => x.TimeTicks)) : TimeSpan.FromTicks(0);
                    TimeSpan avgwaitingtime = WaitingTimes.Count() > 0 ? TimeSpan.FromTicks(TotalWaitingTime.TimeTicks / tickets.Count()) : TimeSpan.FromTicks(0);
                    // Only the Hours, Minutes and Seconds components are joined, with no zero
                    // padding and no days. A span of 1 day 2h 5m 3s prints as "2:5:3", and an
                    // empty span prints as "0:0:0".
                    newrow[5] = minwaitingtime.Hours.ToString() + ":" + minwaitingtime.Minutes.ToString() + ":" + minwaitingtime.Seconds.ToString();
                    newrow[6] = maxwaitingtime.Hours.ToString() + ":" + maxwaitingtime.Minutes.ToString() + ":" + maxwaitingtime.Seconds.ToString();
                    newrow[7] = avgwaitingtime.Hours.ToString() + ":" + avgwaitingtime.Minutes.ToString() + ":" + avgwaitingtime.Seconds.ToString();

                    // The same pattern fills columns 8 to 10 with calling-to-end durations.
                    TimeSpan minprocesstime = ProcessTimes.Count() > 0 ? TimeSpan.FromTicks(ProcessTimes.Min(x => x.TimeTicks)) : TimeSpan.FromTicks(0);
                    TimeSpan maxprocesstime = ProcessTimes.Count() > 0 ? TimeSpan.FromTicks(ProcessTimes.Max(x => x.TimeTicks)) : TimeSpan.FromTicks(0);
                    TimeSpan avgprocesstime = ProcessTimes.Count() > 0 ? TimeSpan.FromTicks(TotalProcessTime.TimeTicks / tickets.Count()) : TimeSpan.FromTicks(0);
                    newrow[8] = minprocesstime.Hours.ToString() + ":" + minprocesstime.Minutes.ToString() + ":" + minprocesstime.Seconds.ToString();
                    newrow[9] = maxprocesstime.Hours.ToString() + ":" + maxprocesstime.Minutes.ToString() + ":" + maxprocesstime.Seconds.ToString();
                    newrow[10] = avgprocesstime.Hours.ToString() + ":" + avgprocesstime.Minutes.ToString() + ":" + avgprocesstime.Seconds.ToString();

                    // The same pattern fills columns 11 to 13 with print-to-end durations.
                    TimeSpan minoperationtime = OperationTimes.Count() > 0 ? TimeSpan.FromTicks(OperationTimes.Min(x => x.TimeTicks)) : TimeSpan.FromTicks(0);
                    TimeSpan maxoperationtime = OperationTimes.Count() > 0 ? TimeSpan.FromTicks(OperationTimes.Max(x => x.TimeTicks)) : TimeSpan.FromTicks(0);
                    TimeSpan avgoperationtime = OperationTimes.Count() > 0 ? TimeSpan.FromTicks(TotalOperationTime.TimeTicks / tickets.Count()) : TimeSpan.FromTicks(0);
                    newrow[11] = minoperationtime.Hours.ToString() + ":" + minoperationtime.Minutes.ToString() + ":" + minoperationtime.Seconds.ToString();
                    newrow[12] = maxoperationtime.Hours.ToString() + ":" + maxoperationtime.Minutes.ToString() + ":" + maxoperationtime.Seconds.ToString();
                    newrow[13] = avgoperationtime.Hours.ToString() + ":" + avgoperationtime.Minutes.ToString() + ":" + avgoperationtime.Seconds.ToString();

                    newrow[0] = user.FullName;
                    newrow[1] = user.CorporateNumber;
                    // Column 2 counts served tickets and column 3 counts no-shows, so together
                    // they add up to the total in column 4.
                    newrow[2] = tickets.Where(x => !x.NoShow).Count();
                    newrow[3] = tickets.Where(x => x.NoShow).Count();
                    newrow[4] = tickets.Count();
                    // The report operator is the signed-in user, the same name on every row.
                    newrow[14] = users.Where(x => x.UserID == Convert.ToInt32(Session["MagicUser"])).FirstOrDefault().FullName;
                    newrow[15] = SignUser;
                    newrow[16] = SignDescription;
                    // Takes the place name from the first config row and repeats it on every row.
                    newrow[17] = entity.qmConfig.FirstOrDefault().PlaceName.ToString();
                    // The period text uses the current culture's short date format.
                    newrow[18] = StartDate.ToShortDateString() + " - " + EndDate.ToShortDateString();
                    data.Rows.Add(newrow);

                }
            }

            // The table is returned as object, so callers must treat it as the report data source.
            return data;
        }

    }
}
