/*
 * Builds a per-branch ticket timing report for a queue system. The action takes the report request
 * stored in TempData and loads the qualifying tickets of every checked branch into the request's
 * Tickets list. It then turns those tickets into one summary row per branch, with a ticket count
 * and the minimum, maximum and mean processing, operation and waiting times. Each time becomes a
 * fixed-width string, with a day field added only when the value reaches a full day. Before
 * rendering the view it records the request in the report log table, so the database is written on
 * every run that gets that far.
 */
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using System.Web.Mvc;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Security.Principal;
using System.Web.Security;
using System.DirectoryServices.AccountManagement;
using System.Data.Entity.Validation;
using Microsoft.Reporting.WebForms;
using Microsoft.AspNet.SignalR;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public partial class ReportsController : BaseController
    {
        /// <summary>
        /// Needs a ReportViewModel placed in TempData under "Model" by an earlier action. Its
        /// UserBranches, Tickets, ReportProperties and Log must already be non-null, because the
        /// method appends to them without creating them.
        /// </summary>
        public ActionResult DetailedBranch()
        {
            using (EvneNoEntities ctx = new EvneNoEntities())
            {
                // The cast yields null when the key is absent, which the next check handles; a
                // stored value of another type would throw InvalidCastException instead. Reading
                // TempData marks the entry for removal once this request ends.
                var viewModel = (ReportViewModel)TempData["Model"];
                if (viewModel == null)
                    return RedirectToAction("Index");
                // Only checked branches load tickets. Unchecked branches still get a row below,
                // with a count of zero.
                foreach (var branch in viewModel.UserBranches)
                {
                    if (branch.Checked)
                    {
                        // A ticket counts only if it was printed inside the inclusive StartDate to
                        // FinishDate range and has both a CallingTime and an EndTime. Both clauses
                        // must hold, so tickets with either cancellation note are left out.
                        var tickets = ctx.qmTicket.Where(ticket => (ticket.PrintTime >= viewModel.StartDate && ticket.PrintTime <= viewModel.FinishDate && ticket.PrintTime != null && ticket.EndTime != null && ticket.TicketNote != "CANCELLED BY SYSTEM" && ticket.BranchID == branch.Id && ticket.CallingTime != null) && (ticket.PrintTime >= viewModel.StartDate && ticket.PrintTime <= viewModel.FinishDate && ticket.PrintTime != null && ticket.EndTime != null && ticket.TicketNote != "CANCELLED BY APPOINTMENT SERVICE" && ticket.BranchID == branch.Id && ticket.CallingTime != null)).OrderBy(ticket => ticket.TicketID);
                        // AddRange enumerates the deferred query here, so the SQL runs while the
                        // context is still open; enumerating it after the using block ends would
                        // fail on a disposed context. Tickets are appended in TicketID order,
                        // grouped by branch in UserBranches order.
                        viewModel.Tickets.AddRange(tickets);
                    }
                }

                // Walks every branch, checked or not, so the report has one row per entry of
                // UserBranches, in the same order.
                for (int i = 0; i < viewModel.UserBranches.Count; i++)
                {
                    ReportViewModel report = new ReportViewModel();
                    var branch = viewModel.UserBranches[i];
                    report.BranchName = branch.Name;
                    // Counted from the in-memory list filled above. It matches the number of
                    // durations the loop below adds for this branch, so the average divides by
                    // that same count.
                    int ticketCount = viewModel.Tickets.Where(ticket => ticket.BranchID == branch.Id).Count();
                    report.TotalTicket = ticketCount.ToString();

                    // Each measure keeps a list of per-ticket values for Min and Max, and a
                    // running sum that becomes the mean after the loop.
                    List<TimeSpan> allProcessingDurations = new List<TimeSpan>();
                    TimeSpan totalProcessingDuration = new TimeSpan();

                    List<TimeSpan> allWaitingDurations = new List<TimeSpan>();
                    TimeSpan totalWaitingDuration = new TimeSpan();

                    List<TimeSpan> allOperationDurations = new List<TimeSpan>();
                    TimeSpan totalOperationDuration = new TimeSpan();


                    // Tickets of unchecked branches were never loaded, so this loop adds nothing
                    // for them and every list stays empty.
                    foreach (var ticket in viewModel.Tickets.Where(ticket => ticket.BranchID == branch.Id))
                    {
                        // Each timestamp keeps its date and whole seconds, so a ticket printed
                        // at 23:50 and ended at 00:10 the next day gives 20 minutes.
                        TimeSpan callingTime = new TimeSpan(ticket.CallingTime.Value.Date.Ticks) + new TimeSpan(ticket.CallingTime.Value.Hour, ticket.CallingTime.Value.Minute, ticket.CallingTime.Value.Second);
                        // PrintTime is read without .Value, unlike the other two timestamps,
                        // because the model exposes it as a non-nullable DateTime.
                        TimeSpan printTime = new TimeSpan(ticket.PrintTime.Date.Ticks) + new TimeSpan(ticket.PrintTime.Hour, ticket.PrintTime.Minute, ticket.PrintTime.Second);
                        TimeSpan endTime = new TimeSpan(ticket.EndTime.Value.Date.Ticks) + new TimeSpan(ticket.EndTime.Value.Hour, ticket.EndTime.Value.Minute, ticket.EndTime.Value.Second);


                        // Processing runs from print to end, operation runs from call to end, and
                        // waiting runs from print to call. So processing always equals operation
                        // plus waiting for the same ticket. Any of the three can come out negative
                        // when the times are out of order.
                        TimeSpan processingDuration = endTime - printTime;
                        allProcessingDurations.Add(processingDuration);
                        totalProcessingDuration += processingDuration;

                        TimeSpan operationDuration = endTime - callingTime;
                        allOperationDurations.Add(operationDuration);
                        totalOperationDuration += operationDuration;

                        TimeSpan waitingDuration = callingTime - printTime;
                        allWaitingDurations.Add(waitingDuration);
                        totalWaitingDuration += waitingDuration;
                    }

                    if (ticketCount > 0)
                    {
                        // Integer division of ticks truncates toward zero. For three processing
                        // times of 10, 20 and 31 minutes, the sum of 61 minutes is 36,600,000,000
                        // ticks. Dividing by 3 gives 12,200,000,000 ticks, which is 20 min 20 s
                        // and shows as "00:20:20".
                        totalProcessingDuration = new TimeSpan(totalProcessingDuration.Ticks / ticketCount);
                        totalOperationDuration = new TimeSpan(totalOperationDuration.Ticks / ticketCount);
                        totalWaitingDuration = new TimeSpan(totalWaitingDuration.Ticks / ticketCount);
                    }
                    else
                    {
                        // With no tickets the sums are already zero. Resetting them keeps the
                        // averages at zero and avoids a division by zero.
                        totalProcessingDuration = new TimeSpan();
                        totalOperationDuration = new TimeSpan();
                        totalWaitingDuration = new TimeSpan();
                    }


                    // Hours, Minutes and Seconds are components, so a value of a day or more would
                    // lose its days in the short pattern; the day field is added for that case.
                    // For example, 1 day 2 h 3 min 4 s becomes "01:02:03:04", while 2 h 3 min 4 s
                    // becomes "02:03:04". An empty list gives the default TimeSpan string
                    // "00:00:00".
                    if (allProcessingDurations.Count > 0)
                    {
                        // Min() is evaluated again for the comparison and for each component,
                        // scanning the list each time. Every call returns the same value.
                        if (allProcessingDurations.Min() < TimeSpan.FromDays(1))
                            report.MinProcessTime = string.Format("{0:00}:{1:00}:{2:00}", allProcessingDurations.Min().Hours, allProcessingDurations.Min().Minutes, allProcessingDurations.Min().Seconds);
                        else
                            report.MinProcessTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", allProcessingDurations.Min().Days, allProcessingDurations.Min().Hours, allProcessingDurations.Min().Minutes, allProcessingDurations.Min().Seconds);
                    }
                    else
                        report.MinProcessTime = new TimeSpan().ToString();

                    // Applies the minimum's pattern to the longest processing time.
                    if (allProcessingDurations.Count > 0)
                    {
                        if (allProcessingDurations.Max() < TimeSpan.FromDays(1))
                            report.MaxProcessTime = string.Format("{0:00}:{1:00}:{2:00}", allProcessingDurations.Max().Hours, allProcessingDurations.Max().Minutes, allProcessingDurations.Max().Seconds);
                        else
                            report.MaxProcessTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", allProcessingDurations.Max().Days, allProcessingDurations.Max().Hours, allProcessingDurations.Max().Minutes, allProcessingDurations.Max().Seconds);
                    }
                    else
                        report.MaxProcessTime = new TimeSpan().ToString();

                    // The average uses the sum already divided above rather than the list, so it
                    // shows zero whenever the branch has no tickets.
                    if (allProcessingDurations.Count > 0 && allProcessingDurations.Count > 0)
                    {
                        if (totalProcessingDuration < TimeSpan.FromDays(1))
                            report.AverageProcessTime = string.Format("{0:00}:{1:00}:{2:00}", totalProcessingDuration.Hours, totalProcessingDuration.Minutes, totalProcessingDuration.Seconds);
                        else
                            report.AverageProcessTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", totalProcessingDuration.Days, totalProcessingDuration.Hours, totalProcessingDuration.Minutes, totalProcessingDuration.Seconds);
                    }
                    else
                        report.AverageProcessTime = new TimeSpan().ToString();

                    // Operation times run from call to end and follow the same formatting rules as
                    // the processing times.
                    if (allOperationDurations.Count > 0)
                    {
                        if (allOperationDurations.Min() < TimeSpan.FromDays(1))
                            report.MinOperationTime = string.Format("{0:00}:{1:00}:{2:00}", allOperationDurations.Min().Hours, allOperationDurations.Min().Minutes, allOperationDurations.Min().Seconds);
                        else
                            report.MinOperationTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", allOperationDurations.Min().Days, allOperationDurations.Min().Hours, allOperationDurations.Min().Minutes, allOperationDurations.Min().Seconds);
                    }
                    else
                        report.MinOperationTime = new TimeSpan().ToString();

                    if (allOperationDurations.Count > 0)
                    {
                        if (allOperationDurations.Max() < TimeSpan.FromDays(1))
                            report.MaxOperationTime = string.Format("{0:00}:{1:00}:{2:00}", allOperationDurations.Max().Hours, allOperationDurations.Max().Minutes, allOperationDurations.Max().Seconds);
                        else
                            report.MaxOperationTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", allOperationDurations.Max().Days, allOperationDurations.Max().Hours, allOperationDurations.Max().Minutes, allOperationDurations.Max().Seconds);
                    }
                    else
                        report.MaxOperationTime = new TimeSpan().ToString();

                    if (allOperationDurations.Count > 0 && allOperationDurations.Count > 0)
                    {
                        if (totalOperationDuration < TimeSpan.FromDays(1))
                            report.AverageOperationTime = string.Format("{0:00}:{1:00}:{2:00}", totalOperationDuration.Hours, totalOperationDuration.Minutes, totalOperationDuration.Seconds);
                        else
                            report.AverageOperationTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", totalOperationDuration.Days, totalOperationDuration.Hours, totalOperationDuration.Minutes, totalOperationDuration.Seconds);
                    }
                    else
                        report.AverageOperationTime = new TimeSpan().ToString();

                    // Waiting times run from print to call and use the same day rule.
                    if (allWaitingDurations.Count > 0)
                    {
                        if (allWaitingDurations.Min() < TimeSpan.FromDays(1))
                            report.MinWaitingTime = string.Format("{0:00}:{1:00}:{2:00}", allWaitingDurations.Min().Hours, allWaitingDurations.Min().Minutes, allWaitingDurations.Min().Seconds);
                        else
                            report.MinWaitingTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", allWaitingDurations.Min().Days, allWaitingDurations.Min().Hours, allWaitingDurations.Min().Minutes, allWaitingDurations.Min().Seconds);
                    }
                    else
                        report.MinWaitingTime = new TimeSpan().ToString();

                    if (allWaitingDurations.Count > 0)
                    {
                        if (allWaitingDurations.Max() < TimeSpan.FromDays(1))
                            report.MaxWaitingTime = string.Format("{0:00}:{1:00}:{2:00}", allWaitingDurations.Max().Hours, allWaitingDurations.Max().Minutes, allWaitingDurations.Max().Seconds);
                        else
                            report.MaxWaitingTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", allWaitingDurations.Max().Days, allWaitingDurations.Max().Hours, allWaitingDurations.Max().Minutes, allWaitingDurations.Max().Seconds);
                    }
                    else
                        report.MaxWaitingTime = new TimeSpan().ToString();

                    if (allWaitingDurations.Count > 0 && allWaitingDurations.Count > 0)
                    {
                        if (totalWaitingDuration < TimeSpan.FromDays(1))
                            report.AverageWaitingTime = string.Format("{0:00}:{1:00}:{2:00}", totalWaitingDuration.Hours, totalWaitingDuration.Minutes, totalWaitingDuration.Seconds);
                        else
                            report.AverageWaitingTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", totalWaitingDuration.Days, totalWaitingDuration.Hours, totalWaitingDuration.Minutes, totalWaitingDuration.Seconds);
                    }
                    else
                        report.AverageWaitingTime = new TimeSpan().ToString();

                    // Rows are appended after any rows ReportProperties already held, one per
                    // branch.
                    viewModel.ReportProperties.Add(report);
                }

                // The session value under "MagicUser" is converted to the user id stored with the
                // log entry.
                viewModel.Log.UserID = Convert.ToInt32(Session["MagicUser"]);
                // SingleOrDefault throws if more than one report carries this name. A report with
                // this name must exist, because ReportID is read from the result directly.
                viewModel.Log.ReportID = ctx.qmReport.SingleOrDefault(report => report.ReportName == viewModel.ReportName).ReportID;
                // RequestTime records the server's local time.
                viewModel.Log.RequestTime = DateTime.Now;
                ctx.qmReportLog.Add(viewModel.Log);
                ctx.Entry(viewModel.Log).State = System.Data.Entity.EntityState.Added;
                // Writes the log row before the view is returned. If the save throws, no report is
                // shown, even though the figures were already computed.
                ctx.SaveChanges();

                // The view receives the same model, which now carries the loaded tickets and the
                // per-branch rows.
                return View(viewModel);
            }
        }
    }
}
