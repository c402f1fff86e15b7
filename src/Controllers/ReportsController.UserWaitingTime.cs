/*
 * Builds a per-user waiting-time report from queue tickets. A ReportViewModel passed through
 * TempData supplies the date range, the selected branches and the report name. Tickets from each
 * checked branch that a user called and that finished within that range are gathered into it. For
 * every user with at least one such ticket, the wait from printing to calling is measured, and its
 * minimum, maximum and average are added as a row. The request is then logged in qmReportLog
 * before the view is rendered.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web.Mvc;
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using Dorrabex.EvneNo.Web.Models;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public partial class ReportsController : BaseController
    {
        public ActionResult UserWaitingTime()
        {
            using (var db = new EvneNoEntities())
            {
                // The filter comes only from TempData, so a visit with no stored model is sent
                // back to Index.
                var viewModel = (ReportViewModel) TempData["Model"];
                if (viewModel == null) return RedirectToAction("Index");
                foreach (var branch in viewModel.UserBranches)
                {
                    if (branch.Checked)
                    {
                        // Each checked branch adds its query results to the shared Tickets list,
                        // so tickets pile up across branches. A ticket is kept only if it has
                        // print, calling and end times and a calling user, was printed within the
                        // range, and carries neither cancellation note.
                        viewModel.Tickets.AddRange(db.qmTicket.Where(ticket =>
                            ticket.PrintTime >= viewModel.StartDate && ticket.PrintTime <= viewModel.FinishDate &&
                            ticket.CallingTime != null && ticket.PrintTime != null && ticket.EndTime != null &&
                            ticket.TicketNote != "CANCELLED BY SYSTEM" && ticket.BranchID == branch.Id &&
                            ticket.CalledUserID != null &&
                            ticket.PrintTime >= viewModel.StartDate && ticket.PrintTime <= viewModel.FinishDate &&
                            ticket.CallingTime != null && ticket.PrintTime != null && ticket.EndTime != null &&
                            ticket.TicketNote != "CANCELLED BY APPOINTMENT SERVICE" &&
                            ticket.BranchID == branch.Id && ticket.CalledUserID != null));
                    }

                }
                // Every user is loaded, but only those who called at least one gathered ticket get
                // a report row.
                var users = db.qmUser.ToList();
                for (var i = 0; i < users.Count; i++)
                {
                    var userId = users[i].UserID;
                    var total = viewModel.Tickets.Count(ticket => ticket.CalledUserID == userId);
                    if (total <= 0) continue;
                    var reportProperty = new ReportViewModel();
                    reportProperty.UserName = users[i].FullName;
                    var totalUserTicket = viewModel.Tickets.Count(ticket => ticket.CalledUserID == userId);
                    reportProperty.TotalTicket = totalUserTicket.ToString();
                    var temp = new List<TimeSpan>();
                    var totalTimeDiff = new TimeSpan();
                    foreach (var ticket in viewModel.Tickets.Where(ticket => ticket.CalledUserID == userId))
                    {
                        // Each timestamp is taken with its date, to the whole second. For
                        // example, printed 09:15:30 and called 09:42:10 gives a wait
                        // of 00:26:40.
                        var ticketTime = new TimeSpan(ticket.PrintTime.Date.Ticks) + new TimeSpan(ticket.PrintTime.Hour, ticket.PrintTime.Minute, ticket.PrintTime.Second);
                        var calledTime = new TimeSpan(((DateTime)ticket.CallingTime).Date.Ticks) + new TimeSpan(((DateTime)ticket.CallingTime).Hour, ((DateTime)ticket.CallingTime).Minute, ((DateTime)ticket.CallingTime).Second);
                        var diff = new TimeSpan(calledTime.Ticks - ticketTime.Ticks);
                        temp.Add(diff);
                        totalTimeDiff += diff;
                    }
                    // The mean is the summed ticks divided by the ticket count, which is at least
                    // one here; waits of 10 and 20 minutes average to 00:15:00.
                    totalTimeDiff = new TimeSpan(totalTimeDiff.Ticks / totalUserTicket);
                    if (temp.Count > 0)
                    {
                        // Spans longer than a day get a leading day field, so 1 day 2 h 3 min 4 s
                        // shows as 01:02:03:04; shorter spans show only hours, minutes and
                        // seconds.
                        if (temp.Min() > TimeSpan.FromDays(1))
                            reportProperty.MinWaitingTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", temp.Min().Days, temp.Min().Hours, temp.Min().Minutes, temp.Min().Seconds);
                        else
                            reportProperty.MinWaitingTime = string.Format("{0:00}:{1:00}:{2:00}", temp.Min().Hours, temp.Min().Minutes, temp.Min().Seconds);
                    }
                    if (temp.Count > 0)
                    {
                        if (temp.Max() > TimeSpan.FromDays(1))
                            reportProperty.MaxWaitingTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", temp.Max().Days, temp.Max().Hours, temp.Max().Minutes, temp.Max().Seconds);
                        else
                            reportProperty.MaxWaitingTime = string.Format("{0:00}:{1:00}:{2:00}", temp.Max().Hours, temp.Max().Minutes, temp.Max().Seconds);
                    }
                    if (totalTimeDiff > TimeSpan.FromDays(1))
                    {
                        reportProperty.AverageWaitingTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", totalTimeDiff.Days, totalTimeDiff.Hours, totalTimeDiff.Minutes, totalTimeDiff.Seconds);
                    }
                    else
                    {
                        reportProperty.AverageWaitingTime = string.Format("{0:00}:{1:00}:{2:00}", totalTimeDiff.Hours, totalTimeDiff.Minutes, totalTimeDiff.Seconds);
                    }
                    viewModel.ReportProperties.Add(reportProperty);
                }
                // The log records the session user, the report whose name matches the view
                // model's, and the request time.
                viewModel.Log.UserID = Convert.ToInt32(Session["MagicUser"]);
                viewModel.Log.ReportID = db.qmReport.SingleOrDefault(report => report.ReportName == viewModel.ReportName).ReportID;
                viewModel.Log.RequestTime = DateTime.Now;
                db.qmReportLog.Add(viewModel.Log);
                db.Entry(viewModel.Log).State = EntityState.Added;
                // Saving comes before rendering, so the log row is written before the view is
                // built.
                db.SaveChanges();
                return View(viewModel);
            }
        }
    }
}
