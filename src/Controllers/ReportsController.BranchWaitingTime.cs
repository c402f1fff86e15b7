/*
 * Builds a per-branch waiting-time report from a ReportViewModel that an earlier request left in
 * TempData. For each checked branch it loads finished tickets printed in the chosen period, then
 * for every branch in the list it computes the ticket count and the minimum, maximum and average
 * wait from print to call. It records the request in the report log before rendering the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.Domain.Viewmodels;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public partial class ReportsController : BaseController
    {
        public ActionResult BranchWaitingTime()
        {
            using (EvneNoEntities entities = new EvneNoEntities())
            {
                // TempData is normally cleared once read, so a reload after this request finds no
                // model and is sent back to Index.
                var viewModel = (ReportViewModel)TempData["Model"];
                if (viewModel == null) return RedirectToAction("Index");
                foreach (var branch in viewModel.UserBranches)
                {
                    if (branch.Checked)
                    {
                        // Keeps tickets printed within the period that have print, calling and end
                        // stamps, that belong to this branch and that carry neither of the two
                        // cancellation notes.
                        var query = entities.qmTicket.Where(ticket => ticket.PrintTime >= viewModel.StartDate
                        && ticket.PrintTime <= viewModel.FinishDate
                        && ticket.PrintTime != null
                        && ticket.CallingTime != null
                        && ticket.EndTime != null
                        && ticket.TicketNote != "CANCELLED BY SYSTEM"
                        && ticket.BranchID == branch.Id
                        && ticket.PrintTime >= viewModel.StartDate
                        && ticket.PrintTime <= viewModel.FinishDate
                        && ticket.PrintTime != null
                        && ticket.CallingTime != null
                        && ticket.EndTime != null
                        && ticket.TicketNote != "CANCELLED BY APPOINTMENT SERVICE"
                        && ticket.BranchID == branch.Id).OrderBy(ticket => ticket.TicketID);
                        // AddRange runs the query now, so tickets from all checked branches build
                        // up in one list that the loop below filters again by branch.
                        viewModel.Tickets.AddRange(query);
                    }
                }
                // Unchecked branches are still reported, but with no tickets they get a count of 0
                // and "00:00:00" for each time.
                for (int i = 0; i < viewModel.UserBranches.Count; i++)
                {
                    ReportViewModel reportProperty = new ReportViewModel();
                    var branch = viewModel.UserBranches[i];
                    reportProperty.BranchName = branch.Name;
                    int count = viewModel.Tickets.Where(ticket => ticket.BranchID == branch.Id).Count();
                    reportProperty.TotalTicket = count.ToString();
                    List<TimeSpan> waitingTimes = new List<TimeSpan>();
                    TimeSpan waitingTimeAverage = new TimeSpan();
                    foreach (var ticket in viewModel.Tickets.Where(ticket => ticket.BranchID == branch.Id))
                    {
                        // Each stamp is used with its date, to the whole second. For
                        // example, printed 09:00:10 and called 09:12:40 gives a wait of 00:12:30.
                        TimeSpan printTime = new TimeSpan(ticket.PrintTime.Date.Ticks) + new TimeSpan(ticket.PrintTime.Hour, ticket.PrintTime.Minute, ticket.PrintTime.Second);
                        TimeSpan callingTime = new TimeSpan(ticket.CallingTime.Value.Date.Ticks) + new TimeSpan(ticket.CallingTime.Value.Hour, ticket.CallingTime.Value.Minute, ticket.CallingTime.Value.Second);
                        // Wait is calling time minus print time, built from the two whole-second
                        // stamps above.
                        TimeSpan waitingTime = new TimeSpan(callingTime.Ticks - printTime.Ticks);
                        waitingTimes.Add(waitingTime);
                        waitingTimeAverage += waitingTime;
                    }
                    // Integer division of ticks: waits of 00:10:00 and 00:12:31 total 1351 s,
                    // giving 675.5 s, which is shown as 00:11:15.
                    if (count > 0) waitingTimeAverage = new TimeSpan(waitingTimeAverage.Ticks / count);
                    else waitingTimeAverage = new TimeSpan();
                    if (waitingTimes.Count > 0)
                    {
                        // Waits under one day show as hh:mm:ss; longer ones add days in front, so
                        // 1 day 2 h 3 min 4 s becomes "01:02:03:04".
                        if (waitingTimes.Min() < TimeSpan.FromDays(1)) reportProperty.MinWaitingTime = $"{waitingTimes.Min().Hours:00}:{waitingTimes.Min().Minutes:00}:{waitingTimes.Min().Seconds:00}";
                        else reportProperty.MinWaitingTime = $"{waitingTimes.Min().Days:00}:{waitingTimes.Min().Hours:00}:{waitingTimes.Min().Minutes:00}:{waitingTimes.Min().Seconds:00}";
                    }
                    else
                    {
                        // With no tickets, TimeSpan.ToString gives "00:00:00", matching the
                        // hh:mm:ss layout.
                        reportProperty.MinWaitingTime = new TimeSpan().ToString();
                    }
                    if (waitingTimes.Count > 0)
                    {
                        if (waitingTimes.Max() < TimeSpan.FromDays(1)) reportProperty.MaxWaitingTime = $"{waitingTimes.Max().Hours:00}:{waitingTimes.Max().Minutes:00}:{waitingTimes.Max().Seconds:00}";
                        else reportProperty.MaxWaitingTime = $"{waitingTimes.Max().Days:00}:{waitingTimes.Max().Hours:00}:{waitingTimes.Max().Minutes:00}:{waitingTimes.Max().Seconds:00}";
                    }
                    else
                    {
                        reportProperty.MaxWaitingTime = new TimeSpan().ToString();
                    }
                    // Count and waitingTimes.Count come from the same branch filter, so they agree
                    // here.
                    if (waitingTimes.Count > 0 && waitingTimes.Count > 0)
                    {
                        if (waitingTimeAverage < TimeSpan.FromDays(1)) reportProperty.AverageWaitingTime = $"{waitingTimeAverage.Hours:00}:{waitingTimeAverage.Minutes:00}:{waitingTimeAverage.Seconds:00}";
                        else reportProperty.AverageWaitingTime = $"{waitingTimeAverage.Days:00}:{waitingTimeAverage.Hours:00}:{waitingTimeAverage.Minutes:00}:{waitingTimeAverage.Seconds:00}";
                    }
                    else
                    {
                        reportProperty.AverageWaitingTime = new TimeSpan().ToString();
                    }
                    viewModel.ReportProperties.Add(reportProperty);
                }
                // The user ID comes from the session value, converted to an int.
                viewModel.Log.UserID = Convert.ToInt32(Session["MagicUser"]);
                // Links the log entry to the report row whose name matches the view model's report
                // name.
                viewModel.Log.ReportID = entities.qmReport.SingleOrDefault(report => report.ReportName == viewModel.ReportName).ReportID;
                viewModel.Log.RequestTime = DateTime.Now;
                entities.qmReportLog.Add(viewModel.Log);
                entities.Entry(viewModel.Log).State = System.Data.Entity.EntityState.Added;
                // The log entry is saved before the view is returned, so it is recorded even if
                // rendering later fails.
                entities.SaveChanges();
                return View(viewModel);
            }
        }
    }
}
