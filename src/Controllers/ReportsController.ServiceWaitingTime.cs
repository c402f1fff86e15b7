/*
 * Builds a per-service waiting-time report for the branches the user ticked and records that the
 * report was run. The action takes the report request from TempData, validates it, and loads
 * finished tickets from each checked branch into the model's ticket list. It then walks every
 * service and turns the tickets of that service into one row: a ticket count and the minimum,
 * maximum and average wait from print to call, as text. Finally it writes a log entry for the
 * request and renders the view with the filled model.
 */
using Dorrabex.EvneNo.Web.Domain.Validators;
using Dorrabex.EvneNo.Web.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using System.Web.Mvc;
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using OfficeOpenXml;
using OfficeOpenXml.Style;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public partial class ReportsController : BaseController
    {
        public ActionResult ServiceWaitingTime()
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // The request model is handed over through TempData, so it can be read once per
                // redirect; a direct visit or refresh finds nothing here.
                ReportViewModel viewModel = (ReportViewModel)TempData["Model"];

                if (viewModel == null)
                {
                    // Without a request model there is nothing to report on, so the user is sent
                    // back to the report selection page.
                    return RedirectToAction("Index");
                }

                var errors = Validate(viewModel, new ReportValidator(), ModelState);
                // When Validate returns false, the submitted model is shown again and no query or
                // log entry is made.
                if (!errors)
                {
                    return View(viewModel);
                }

                foreach (CheckBoxViewModel branch in viewModel.UserBranches)
                {
                    if (branch.Checked)
                    {
                        // A ticket is kept only if it was printed inside the chosen range, has
                        // print, call and end times, belongs to this branch, and its note is
                        // neither of the two cancellation texts. Tickets come out in TicketID
                        // order within each branch.
                        var tickets =
                            db.qmTicket.Where(
                                ticket => ticket.PrintTime >= viewModel.StartDate &&
                                          ticket.PrintTime <= viewModel.FinishDate &&
                                          ticket.PrintTime != null &&
                                          ticket.CallingTime != null &&
                                          ticket.EndTime != null &&
                                          ticket.TicketNote != "CANCELLED BY SYSTEM" &&
                                          ticket.BranchID == branch.Id
                                          &&
                                          ticket.PrintTime >= viewModel.StartDate &&
                                          ticket.PrintTime <= viewModel.FinishDate &&
                                          ticket.PrintTime != null &&
                                          ticket.CallingTime != null &&
                                          ticket.EndTime != null &&
                                          ticket.TicketNote != "CANCELLED BY APPOINTMENT SERVICE" &&
                                          ticket.BranchID == branch.Id)
                                .OrderBy(ticket => ticket.TicketID);
                        // Tickets from all checked branches go into one list. The per-service loop
                        // below filters this list in memory, so it does no further ticket queries.
                        viewModel.Tickets.AddRange(tickets);
                    }
                }

                var services = db.qmService.ToList();
                // Every service gets a row, including services with no tickets in the range, which
                // show a count of 0 and all times as 00:00:00.
                for (int index = 0; index < services.Count; index++)
                {
                    var service = services[index];
                    var segments = db.qmSegment.Where(segment => segment.ServiceID == service.ServiceID).ToList();
                    var reportProperty = new ReportViewModel();
                    reportProperty.ServiceName = service.ServiceName;
                    // This count is over the same tickets the loop below visits, so it is also the
                    // divisor for the average.
                    int totalTicket = viewModel.Tickets.Count(ticket => ticket.ServiceID == service.ServiceID);
                    reportProperty.TotalTicket = totalTicket.ToString();
                    List<TimeSpan> waitingTimes = new List<TimeSpan>();
                    TimeSpan waitingTimeTotal = new TimeSpan();
                    foreach (var ticket in viewModel.Tickets.Where(ticket => ticket.ServiceID == service.ServiceID))
                    {
                        // Print and call are compared with their dates, to the whole second,
                        // so the wait is call minus print. For example,
                        // printed 09:58:30 and called 10:03:10 gives 00:04:40.
                        TimeSpan printTime = new TimeSpan(ticket.PrintTime.Date.Ticks) + new TimeSpan(ticket.PrintTime.Hour, ticket.PrintTime.Minute, ticket.PrintTime.Second);
                        TimeSpan callingTime = new TimeSpan(ticket.CallingTime.Value.Date.Ticks) + new TimeSpan(ticket.CallingTime.Value.Hour, ticket.CallingTime.Value.Minute, ticket.CallingTime.Value.Second);
                        // Both times are cut to whole seconds, so every wait, and therefore the
                        // minimum and maximum, is a whole number of seconds.
                        TimeSpan waitingTime = new TimeSpan(callingTime.Ticks - printTime.Ticks);
                        waitingTimes.Add(waitingTime);
                        waitingTimeTotal = waitingTimeTotal + waitingTime;
                    }
                    // The average is the total ticks divided by the ticket count with integer
                    // division. For example, waits of 00:02:00, 00:04:40 and 00:10:20 add up to
                    // 00:17:00, and 1020 seconds / 3 gives 00:05:40.
                    if (totalTicket > 0)
                        waitingTimeTotal = new TimeSpan(waitingTimeTotal.Ticks / totalTicket);
                    else
                        waitingTimeTotal = new TimeSpan();
                    // Waits under one day are written as hh:mm:ss. Longer waits get a leading day
                    // field as dd:hh:mm:ss, so a wait of 1 day 2 h 5 min 3 s becomes 01:02:05:03.
                    // Hours stay in the range 0–23 because the days are shown separately.
                    if (waitingTimes.Count > 0)
                    {
                        //Minimum Waiting Time
                        if (waitingTimes.Min() < TimeSpan.FromDays(1))
                            reportProperty.MinWaitingTime = 
                                string.Format("{0:00}:{1:00}:{2:00}", 
                                              waitingTimes.Min().Hours, waitingTimes.Min().Minutes, 
                                              waitingTimes.Min().Seconds);
                        else
                            reportProperty.MinWaitingTime = 
                                string.Format("{0:00}:{1:00}:{2:00}:{3:00}", 
                                              waitingTimes.Min().Days, waitingTimes.Min().Hours, 
                                              waitingTimes.Min().Minutes, waitingTimes.Min().Seconds);
                        //Maximum Waiting Time
                        if (waitingTimes.Max() < TimeSpan.FromDays(1))
                            reportProperty.MaxWaitingTime = 
                                string.Format("{0:00}:{1:00}:{2:00}", 
                                              waitingTimes.Max().Hours, waitingTimes.Max().Minutes, 
                                              waitingTimes.Max().Seconds);
                        else
                            reportProperty.MaxWaitingTime = 
                                string.Format("{0:00}:{1:00}:{2:00}:{3:00}", 
                                              waitingTimes.Max().Days, waitingTimes.Max().Hours, 
                                              waitingTimes.Max().Minutes, waitingTimes.Max().Seconds);
                        //Average Waiting Time
                        if (waitingTimeTotal < TimeSpan.FromDays(1))
                            reportProperty.AverageWaitingTime =
                                string.Format("{0:00}:{1:00}:{2:00}",
                                              waitingTimeTotal.Hours, waitingTimeTotal.Minutes,
                                              waitingTimeTotal.Seconds);
                        else
                            reportProperty.AverageWaitingTime =
                                string.Format("{0:00}:{1:00}:{2:00}:{3:00}",
                                              waitingTimeTotal.Days, waitingTimeTotal.Hours,
                                              waitingTimeTotal.Minutes, waitingTimeTotal.Seconds);
                    }
                    else
                    {
                        // With no tickets for the service, all three times are set to 00:00:00 so
                        // the view always has a value to show.
                        reportProperty.MinWaitingTime =
                            string.Format("{0:00}:{1:00}:{2:00}",
                                          new TimeSpan().Hours, new TimeSpan().Minutes,
                                          new TimeSpan().Seconds);
                        reportProperty.MaxWaitingTime =
                            string.Format("{0:00}:{1:00}:{2:00}",
                                          new TimeSpan().Hours, new TimeSpan().Minutes,
                                          new TimeSpan().Seconds);
                        reportProperty.AverageWaitingTime =
                            string.Format("{0:00}:{1:00}:{2:00}",
                                          new TimeSpan().Hours, new TimeSpan().Minutes,
                                          new TimeSpan().Seconds);
                    }

                    // Each row is a separate ReportViewModel that only carries the service name,
                    // count and times. Rows are added in the order the services were read.
                    viewModel.ReportProperties.Add(reportProperty);
                }

                // The log row ties the requesting user, taken from the session, to the report
                // whose name matches the model's ReportName.
                viewModel.Log.UserID = Convert.ToInt32(Session["MagicUser"]);
                viewModel.Log.ReportID = db.qmReport.SingleOrDefault(report => report.ReportName == viewModel.ReportName).ReportID;
                // RequestTime is local server time taken at the moment of logging, after the
                // report has been computed.
                viewModel.Log.RequestTime = DateTime.Now;
                db.qmReportLog.Add(viewModel.Log);
                db.Entry(viewModel.Log).State = EntityState.Added;
                // The log entry is saved before the view is returned, so every run that gets past
                // validation leaves a log row.
                db.SaveChanges();

                return View(viewModel);
            }
        }
    }
}
