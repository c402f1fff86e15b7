/*
 * Builds a per-service summary table for a date range and a list of branches. For each service it
 * counts uncalled tickets in those branches. From tickets that have both a calling time and an end
 * time, it derives waiting, processing and total durations with their minimum, maximum and mean.
 * All services and users are loaded into memory once, and tickets are queried per service inside a
 * single database context. Each row also carries the session user's name, the signer fields, the
 * configured place name and the period text.
 */
using Dorrabex.EvneNo.Web.Models;
using static Dorrabex.EvneNo.Web.Models.ReportSet;
using FluentValidation;
using Microsoft.Reporting.WebForms;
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

        /// <summary>
        /// Each entry in getBranches is converted with Convert.ToInt32, so it must hold an integer.
        /// An empty list yields one row per service with zero counts and "0:0:0" times.
        /// </summary>
        private object ServiceBasedReport(DateTime StartDate, DateTime EndDate, string SignUser, string SignDescription, List<string> getBranches)
        {
            var DT = new ServiceBasedReportDataTable();
            using (var dbx = new EvneNoEntities())
            {
                var getServices = dbx.qmService.ToList();
                var getUsers = dbx.qmUser.ToList();
                foreach (var service in getServices)
                {
                    //hizmetler donecek
                    DataRow row = DT.NewRow();

                    int totalip = 0;

                    foreach (var branch in getBranches)
                    {
                        int branchid = Convert.ToInt32(branch);
                        // Runs one count query per branch for tickets printed within the inclusive
                        // range that have no called terminal. A branch listed twice is counted
                        // twice.
                        totalip += dbx.qmTicket.Where(x => x.PrintTime >= StartDate && x.PrintTime <= EndDate && x.ServiceID == service.ServiceID && x.CalledTerminalID == null && x.BranchID == branchid).Count();
                    }

                    List<WaitingTime> waitingTime = new List<WaitingTime>();
                    List<ProcessTime> processTime = new List<ProcessTime>();
                    List<OperationTime> operationTime = new List<OperationTime>();

                    WaitingTime totalWaitTime = new WaitingTime() { TimeTicks = 0 };
                    ProcessTime totalProcessTime = new ProcessTime() { TimeTicks = 0 };
                    OperationTime totalOperationTime = new OperationTime() { TimeTicks = 0 };

                    // Fetches the service's called-and-finished tickets across all branches, then
                    // narrows them by branch in memory below.
                    var calledList = dbx.qmTicket.Where(x => x.PrintTime >= StartDate && x.PrintTime <= EndDate && x.ServiceID == service.ServiceID && x.CallingTime != null && x.EndTime != null).ToList();

                    List<qmTicket> getSpec = new List<qmTicket>();

                    foreach (var branch in getBranches)
                    {
                        int branchid = Convert.ToInt32(branch);
                        // Duplicate branch entries add the same tickets again, which weights them
                        // in every count, minimum, maximum and average.
                        getSpec.AddRange(calledList.Where(x => x.BranchID == branchid).ToList());
                    }

                    foreach (var called in getSpec)
                    {
                        // Durations are in ticks, so operation always equals wait plus process.
                        // For example, a ticket printed at 10:00:00, called at 10:05:00 and ended
                        // at 10:12:30 gives wait 5:00, process 7:30 and operation 12:30.
                        long wait = called.CallingTime.Value.Ticks - called.PrintTime.Ticks;
                        long process = called.EndTime.Value.Ticks - called.CallingTime.Value.Ticks;
                        long opeTime = called.EndTime.Value.Ticks - called.PrintTime.Ticks;
                        waitingTime.Add(new WaitingTime() { TicketID = called.TicketID, TimeTicks = wait });
                        processTime.Add(new ProcessTime() { TicketID = called.TicketID, TimeTicks = process });
                        operationTime.Add(new OperationTime() { TicketID = called.TicketID, TimeTicks = opeTime });

                        totalWaitTime.TimeTicks += wait;
                        totalProcessTime.TimeTicks += process;
                        totalOperationTime.TimeTicks += opeTime;
                    }

                    // Column positions must match the order of the report table's columns. Column
                    // 1 counts recalled tickets and column 2 holds the uncalled count from the
                    // first loop.
                    row[0] = service.ServiceName;
                    row[1] = getSpec.Where(x => x.RecallCount > 0).Count();
                    row[2] = totalip;
                    row[3] = getSpec.Where(x => x.ReterminateCount > 0).Count();
                    row[4] = getSpec.Where(x => x.ReterminateToBranchCount > 0).Count();

                    // The three duration lists always have the same length as getSpec, so dividing
                    // by getSpec.Count is reached only when it is non-zero. Integer division
                    // truncates the mean.
                    TimeSpan minWait = waitingTime.Count > 0 ? TimeSpan.FromTicks(waitingTime.Min(x => x.TimeTicks)) : TimeSpan.FromTicks(0);
                    TimeSpan maxWait = waitingTime.Count > 0 ? TimeSpan.FromTicks(waitingTime.Max(x => x.TimeTicks)) : TimeSpan.FromTicks(0);
                    TimeSpan avgWait = waitingTime.Count > 0 ? TimeSpan.FromTicks(totalWaitTime.TimeTicks / getSpec.Count) : TimeSpan.FromTicks(0);
                    // Hours, minutes and seconds are joined without padding and days are dropped.
                    // For example, 1 day 2 h 3 min 5 s prints as "2:3:5".
                    row[5] = minWait.Hours.ToString() + ":" + minWait.Minutes.ToString() + ":" + minWait.Seconds.ToString();
                    row[6] = maxWait.Hours.ToString() + ":" + maxWait.Minutes.ToString() + ":" + maxWait.Seconds.ToString();
                    row[7] = avgWait.Hours.ToString() + ":" + avgWait.Minutes.ToString() + ":" + avgWait.Seconds.ToString();

                    TimeSpan minProcess = processTime.Count > 0 ? TimeSpan.FromTicks(processTime.Min(x => x.TimeTicks)) : TimeSpan.FromTicks(0);
                    TimeSpan maxProcess = processTime.Count > 0 ? TimeSpan.FromTicks(processTime.Max(x => x.TimeTicks)) : TimeSpan.FromTicks(0);
                    TimeSpan avgProcess = processTime.Count > 0 ? TimeSpan.FromTicks(totalProcessTime.TimeTicks / getSpec.Count) : TimeSpan.FromTicks(0);
                    row[8] = minProcess.Hours.ToString() + ":" + minProcess.Minutes.ToString() + ":" + minProcess.Seconds.ToString();
                    row[9] = maxProcess.Hours.ToString() + ":" + maxProcess.Minutes.ToString() + ":" + maxProcess.Seconds.ToString();
                    row[10] = avgProcess.Hours.ToString() + ":" + avgProcess.Minutes.ToString() + ":" + avgProcess.Seconds.ToString();

                    TimeSpan minOperation = operationTime.Count > 0 ? TimeSpan.FromTicks(operationTime.Min(x => x.TimeTicks)) : TimeSpan.FromTicks(0);
                    TimeSpan maxOperation = operationTime.Count > 0 ? TimeSpan.FromTicks(operationTime.Max(x => x.TimeTicks)) : TimeSpan.FromTicks(0);
                    TimeSpan avgOperation = operationTime.Count > 0 ? TimeSpan.FromTicks(totalOperationTime.TimeTicks / getSpec.Count) : TimeSpan.FromTicks(0);
                    row[11] = minOperation.Hours.ToString() + ":" + minOperation.Minutes.ToString() + ":" + minOperation.Seconds.ToString();
                    row[12] = maxOperation.Hours.ToString() + ":" + maxOperation.Minutes.ToString() + ":" + maxOperation.Seconds.ToString();
                    row[13] = avgOperation.Hours.ToString() + ":" + avgOperation.Minutes.ToString() + ":" + avgOperation.Seconds.ToString();

                    // Expects Session["MagicUser"] to hold the ID of a user present in qmUser. The
                    // lookup repeats for every row and gives the same name each time.
                    row[14] = getUsers.Where(x => x.UserID == Convert.ToInt32(Session["MagicUser"])).FirstOrDefault().FullName;
                    row[15] = SignUser;
                    row[16] = SignDescription;
                    // Reads the place name from the first qmConfig row, so at least one config row
                    // must exist.
                    row[17] = dbx.qmConfig.FirstOrDefault().PlaceName.ToString();
                    row[18] = StartDate.ToShortDateString() + " - " + EndDate.ToShortDateString();
                    DT.Rows.Add(row);
                }
            }
            // The table holds one row per service, in the order the services were loaded.
            return DT;
        }
    }
}
