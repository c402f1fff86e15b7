/*
 * Builds a per-user operation time report. It takes the report view model stored in TempData and
 * gathers the finished, called tickets printed in the chosen date range for each checked branch.
 * For every user who called at least one of those tickets, it adds a row with the ticket count and
 * the minimum, maximum and average time from calling to end. The request is then written to the
 * report log, and the view is rendered with the filled model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.Domain.Viewmodels;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public partial class ReportsController : BaseController
    {
        public ActionResult UserOperationTime()
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // The model is read only from TempData, which holds values set by an earlier
                // request; when it is absent, the user is sent back to Index.
                var viewModel = (ReportViewModel)TempData["Model"];
                if (viewModel == null) return RedirectToAction("Index");

                foreach (var branch in viewModel.UserBranches)
                {
                    // Only checked branches contribute. A ticket is kept when it was printed
                    // between StartDate and FinishDate inclusive, was called by a user, has
                    // calling, print and end times, and is not noted as cancelled by the system or
                    // by the appointment service.
                    if (branch.Checked)
                        viewModel.Tickets.AddRange(db.qmTicket.Where(ticket => (ticket.PrintTime >= viewModel.StartDate && ticket.PrintTime <= viewModel.FinishDate) && ticket.CallingTime != null && ticket.PrintTime != null && ticket.EndTime != null && ticket.TicketNote != "CANCELLED BY SYSTEM" && ticket.BranchID == branch.Id && ticket.CalledUserID != null && (ticket.PrintTime >= viewModel.StartDate && ticket.PrintTime <= viewModel.FinishDate) && ticket.CallingTime != null && ticket.PrintTime != null && ticket.EndTime != null && ticket.TicketNote != "CANCELLED BY APPOINTMENT SERVICE" && ticket.BranchID == branch.Id && ticket.CalledUserID != null));
                }

                // All users are loaded into memory, and the rows in ReportProperties follow the
                // order this query returns them in.
                var users = db.qmUser.ToList();
                for (int i = 0; i < users.Count; i++)
                {
                    int userId = users[i].UserID;

                    // Users with no matching ticket get no row, which also keeps totalTicket above
                    // zero for the division below.
                    if (viewModel.Tickets.Count(ticket => ticket.CalledUserID == userId) > 0)
                    {
                        var report = new ReportViewModel();
                        report.UserName = users[i].FullName;
                        var totalTicket = viewModel.Tickets.Count(ticket => ticket.CalledUserID == userId);
                        report.TotalTicket = totalTicket.ToString();

                        var operationTimes = new List<TimeSpan>();
                        var totalTime = new TimeSpan();
                        foreach (var ticket in viewModel.Tickets.Where(ticket => ticket.CalledUserID == userId))
                        {
                            // The calendar dates of calling and ending are kept with the time,
                            // so a span past midnight stays right.
                            var callingTime = new TimeSpan(ticket.CallingTime.Value.Date.Ticks) + new TimeSpan(ticket.CallingTime.Value.Hour, ticket.CallingTime.Value.Minute, ticket.CallingTime.Value.Second);
                            // Both times are rebuilt from the date plus hour, minute and second,
                            // so milliseconds are dropped and each span is a whole number of
                            // seconds.
                            var endTime = new TimeSpan(ticket.EndTime.Value.Date.Ticks) + new TimeSpan(ticket.EndTime.Value.Hour, ticket.EndTime.Value.Minute, ticket.EndTime.Value.Second);
                            var operationTime = new TimeSpan(endTime.Ticks - callingTime.Ticks);
                            operationTimes.Add(operationTime);
                            totalTime += operationTime;
                        }

                        // The average uses integer division of ticks: tickets of 2, 4 and 9
                        // minutes give 15 minutes over 3, which is 5 minutes, shown as 00:05:00.
                        totalTime = new TimeSpan(totalTime.Ticks / totalTicket);

                        if (operationTimes.Count > 0)
                        {
                            // Spans over one day get a leading days field: 1 day 2 h 3 min 4 s
                            // gives 01:02:03:04, while 1 h 5 min gives 01:05:00.
                            if (operationTimes.Min() > TimeSpan.FromDays(1))
                                report.MinOperationTime = String.Format("{0:00}:{1:00}:{2:00}:{3:00}", operationTimes.Min().Days, operationTimes.Min().Hours, operationTimes.Min().Minutes, operationTimes.Min().Seconds);
                            else
                                report.MinOperationTime = String.Format("{0:00}:{1:00}:{2:00}", operationTimes.Min().Hours, operationTimes.Min().Minutes, operationTimes.Min().Seconds);
                        }

                        if (operationTimes.Count > 0)
                        {
                            // The maximum uses the same two formats as the minimum.
                            if (operationTimes.Max() > TimeSpan.FromDays(1))
                                report.MaxOperationTime = String.Format("{0:00}:{1:00}:{2:00}:{3:00}", operationTimes.Max().Days, operationTimes.Max().Hours, operationTimes.Max().Minutes, operationTimes.Max().Seconds);
                            else
                                report.MaxOperationTime = String.Format("{0:00}:{1:00}:{2:00}", operationTimes.Max().Hours, operationTimes.Max().Minutes, operationTimes.Max().Seconds);
                        }

                        if (totalTime > TimeSpan.FromDays(1))
                        {
                            report.AverageOperationTime = String.Format("{0:00}:{1:00}:{2:00}:{3:00}", totalTime.Days, totalTime.Hours, totalTime.Minutes, totalTime.Seconds);
                        }
                        else
                        {
                            report.AverageOperationTime = String.Format("{0:00}:{1:00}:{2:00}", totalTime.Hours, totalTime.Minutes, totalTime.Seconds);
                        }
                        viewModel.ReportProperties.Add(report);
                    }

                }

                // The requesting user's id comes from the session, and Convert.ToInt32 turns a
                // missing value into 0.
                viewModel.Log.UserID = Convert.ToInt32(Session["MagicUser"]);
                // SingleOrDefault expects at most one qmReport with this name, and reading
                // ReportID needs that row to exist.
                viewModel.Log.ReportID = db.qmReport.SingleOrDefault(report => report.ReportName == viewModel.ReportName).ReportID;
                viewModel.Log.RequestTime = DateTime.Now;

                db.qmReportLog.Add(viewModel.Log);
                // The log row is marked Added before a single SaveChanges writes it, and the view
                // then renders the model with its rows.
                db.Entry(viewModel.Log).State = System.Data.Entity.EntityState.Added;
                db.SaveChanges();
                return View(viewModel);
            }
        }
    }
}
