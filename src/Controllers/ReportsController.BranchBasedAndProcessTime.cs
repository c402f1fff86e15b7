/*
 * Builds two per-branch ticket reports from a ReportViewModel passed in through TempData: ticket
 * counts with each branch's share, and print-to-end processing times. Each action redirects to
 * Index when no model is waiting. Otherwise it queries qmTicket for every checked branch within
 * the model's date range and appends the results to the model's Tickets list. It then adds one
 * ReportViewModel row per branch to ReportProperties. Both actions then record the request in
 * qmReportLog with the session user, the report ID looked up by ReportName and the current time,
 * save, and render the model.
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
        public ActionResult BranchBased()
        {
            using (var db = new EvneNoEntities())
            {

                // TempData values are removed after the request that reads them, so reloading this
                // page without a new model lands on Index.
                var viewModel = (ReportViewModel)TempData["Model"];

                if (viewModel == null)
                {
                    return RedirectToAction("Index");
                }

                foreach (var branch in viewModel.UserBranches)
                {
                    if (branch.Checked)
                    {
                        // The two bracketed halves differ only in the cancellation note. Together
                        // they keep tickets of this branch printed within the inclusive StartDate
                        // to FinishDate range, having an EndTime, whose note is neither
                        // cancellation text. The query runs when AddRange enumerates it.
                        var tickets = db.qmTicket.Where(ticket => (ticket.PrintTime >= viewModel.StartDate && ticket.PrintTime <= viewModel.FinishDate && ticket.PrintTime != null && ticket.EndTime != null && ticket.TicketNote != "CANCELLED BY SYSTEM" && ticket.BranchID == branch.Id) && (ticket.PrintTime >= viewModel.StartDate && ticket.PrintTime <= viewModel.FinishDate && ticket.PrintTime != null && ticket.EndTime != null && ticket.TicketNote != "CANCELLED BY APPOINTMENT SERVICE" && ticket.BranchID == branch.Id)).OrderBy(ticket => ticket.TicketID);
                        viewModel.Tickets.AddRange(tickets);
                    }
                }

                // Every branch in UserBranches gets a row, checked or not; its figures come only
                // from what the Tickets list holds.
                for (int i = 0; i < viewModel.UserBranches.Count; i++)
                {
                    var reportProperties = new ReportViewModel();

                    var branch = viewModel.UserBranches[i];

                    reportProperties.BranchName = branch.Name;
                    // A ticket counts as called only when terminal, calling time and user are all
                    // set, and as not called only when none are. A ticket with some but not all of
                    // them falls in neither count, so Called plus NotCalled can be less than
                    // Total.
                    reportProperties.CalledTicket = viewModel.Tickets.Count(ticket => ticket.BranchID == branch.Id && ticket.CalledTerminalID.HasValue && ticket.CallingTime.HasValue && ticket.CalledUserID.HasValue).ToString();
                    reportProperties.NoShowTicket = viewModel.Tickets.Count(ticket => ticket.BranchID == branch.Id && ticket.NoShow).ToString();
                    reportProperties.NotCalledTicket = viewModel.Tickets.Count(ticket => ticket.BranchID == branch.Id && !ticket.CalledTerminalID.HasValue && !ticket.CallingTime.HasValue && !ticket.CalledUserID.HasValue).ToString();
                    reportProperties.TotalTicket = viewModel.Tickets.Count(count => count.BranchID == branch.Id).ToString();

                    // The share is this branch's tickets over all collected tickets. For example,
                    // 1 of 16 gives 6.25; a zero count on either side leaves 0.
                    decimal branchTicketCount = Convert.ToDecimal(viewModel.Tickets.Count(ticket => ticket.BranchID == branch.Id));
                    decimal allTicketCount = Convert.ToDecimal(viewModel.Tickets.Count);
                    decimal percentage = 0;

                    if (branchTicketCount != 0 && allTicketCount != 0)
                    {
                        percentage = (branchTicketCount / allTicketCount) * 100;
                    }

                    reportProperties.PerformancePerc = string.Format("{0} %", percentage);

                    // Trims the formatted share. "6.25 %" has '.' second and is cut to "6.25".
                    // "33.3333… %" is cut to five characters, "33.33". "5 %" is shorter than five
                    // characters and stays as it is.
                    if (reportProperties.PerformancePerc != "0" && reportProperties.PerformancePerc[1].ToString() == ".")
                    {
                        if (reportProperties.PerformancePerc.Length >= 4)
                        {
                            reportProperties.PerformancePerc = reportProperties.PerformancePerc.Substring(0, 4) ?? "";
                        }
                    }
                    else
                    {
                        if (reportProperties.PerformancePerc.Length >= 5)
                        {
                            reportProperties.PerformancePerc = reportProperties.PerformancePerc.Substring(0, 5) ?? "";
                        }
                    }


                    viewModel.ReportProperties.Add(reportProperties);
                }


                // Convert.ToInt32 turns a missing session value into 0. The log entry is added to
                // the context and saved together with the report lookup above.
                viewModel.Log.UserID = Convert.ToInt32(Session["MagicUser"]);
                viewModel.Log.ReportID = db.qmReport.SingleOrDefault(report => report.ReportName == viewModel.ReportName).ReportID;
                viewModel.Log.RequestTime = DateTime.Now;
                db.qmReportLog.Add(viewModel.Log);
                db.Entry(viewModel.Log).State = EntityState.Added;


                db.SaveChanges();
                return View(viewModel);

            }
        }

        public ActionResult BranchProcessTime()
        {
            using (var db = new EvneNoEntities())
            {

                var viewModel = (ReportViewModel)TempData["Model"];

                if (viewModel == null)
                {
                    return RedirectToAction("Index");
                }

                foreach (var branch in viewModel.UserBranches)
                {
                    if (branch.Checked)
                    {
                        // Same filter as the count report, with an extra CallingTime requirement,
                        // so only called tickets are timed.
                        var tickets = db.qmTicket.Where(ticket => (ticket.PrintTime >= viewModel.StartDate && ticket.PrintTime <= viewModel.FinishDate && ticket.PrintTime != null && ticket.EndTime != null && ticket.TicketNote != "CANCELLED BY SYSTEM" && ticket.BranchID == branch.Id && ticket.CallingTime != null) && (ticket.PrintTime >= viewModel.StartDate && ticket.PrintTime <= viewModel.FinishDate && ticket.PrintTime != null && ticket.EndTime != null && ticket.TicketNote != "CANCELLED BY APPOINTMENT SERVICE" && ticket.BranchID == branch.Id && ticket.CallingTime != null)).OrderBy(ticket => ticket.TicketID);
                        viewModel.Tickets.AddRange(tickets);
                    }
                }

                for (int i = 0; i < viewModel.UserBranches.Count; i++)
                {
                    var reportProperties = new ReportViewModel();
                    var branch = viewModel.UserBranches[i];
                    reportProperties.BranchName = branch.Name;

                    // Counts the same per-branch set that the loop below sums, so the average
                    // divides by the number of durations added.
                    int totalTicket = viewModel.Tickets.Count(ticket => ticket.BranchID == branch.Id);
                    reportProperties.TotalTicket = totalTicket.ToString();

                    List<TimeSpan> timeSpans = new List<TimeSpan>();
                    TimeSpan averageTime = new TimeSpan();

                    var tickets = viewModel.Tickets.Where(ticket => ticket.BranchID == branch.Id);

                    foreach (var ticket in tickets)
                    {
                        // Durations use PrintTime and EndTime with their dates, to the whole
                        // second. For example, printed 09:15:00 and ended 09:42:30 gives
                        // 00:27:30.
                        TimeSpan printTime = new TimeSpan(ticket.PrintTime.Date.Ticks) + new TimeSpan(ticket.PrintTime.Hour, ticket.PrintTime.Minute, ticket.PrintTime.Second);
                        TimeSpan endTime = new TimeSpan(ticket.EndTime.Value.Date.Ticks) + new TimeSpan(ticket.EndTime.Value.Hour, ticket.EndTime.Value.Minute, ticket.EndTime.Value.Second);
                        // Because the date is part of both values, a ticket printed 23:50:00 and
                        // ended 00:10:00 the next day gives 00:20:00 rather than a negative span.
                        TimeSpan processTime = new TimeSpan(endTime.Ticks - printTime.Ticks);
                        timeSpans.Add(processTime);
                        averageTime += processTime;

                    }

                    if (totalTicket > 0)
                    {
                        // The average is the mean in ticks. For example, durations 00:27:30 and
                        // 00:12:30 sum to 00:40:00, and dividing by 2 gives 00:20:00.
                        averageTime = new TimeSpan(averageTime.Ticks / totalTicket);
                    }
                    else
                    {
                        averageTime = new TimeSpan();
                    }


                    if (totalTicket > 0)
                    {
                        // Spans under a day are shown as hh:mm:ss. Longer ones add a leading day
                        // field, as dd:hh:mm:ss; for example, 1 day 2 hours shows as 01:02:00:00.
                        if (timeSpans.Min() < TimeSpan.FromDays(1))
                        {
                            reportProperties.MinProcessTime = string.Format("{0:00}:{1:00}:{2:00}", timeSpans.Min().Hours, timeSpans.Min().Minutes, timeSpans.Min().Seconds);
                        }
                        else
                        {
                            reportProperties.MinProcessTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", timeSpans.Min().Days, timeSpans.Min().Hours, timeSpans.Min().Minutes, timeSpans.Min().Seconds);
                        }

                        if (timeSpans.Max() < TimeSpan.FromDays(1))
                        {
                            reportProperties.MaxProcessTime = string.Format("{0:00}:{1:00}:{2:00}", timeSpans.Max().Hours, timeSpans.Max().Minutes, timeSpans.Max().Seconds);
                        }
                        else
                        {
                            reportProperties.MaxProcessTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", timeSpans.Max().Days, timeSpans.Max().Hours, timeSpans.Max().Minutes, timeSpans.Max().Seconds);
                        }


                        // The format for the average is chosen by the minimum's length, not the
                        // average's own.
                        if (timeSpans.Min() < TimeSpan.FromDays(1))
                        {
                            reportProperties.AverageProcessTime = string.Format("{0:00}:{1:00}:{2:00}", averageTime.Hours, averageTime.Minutes, averageTime.Seconds);
                        }
                        else
                        {
                            reportProperties.AverageProcessTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", averageTime.Days, averageTime.Hours, averageTime.Minutes, averageTime.Seconds);
                        }

                    }
                    else
                    {
                        // With no timed tickets, all three values show 00:00:00.
                        reportProperties.MinProcessTime = string.Format("{0:00}:{1:00}:{2:00}", new TimeSpan().Hours, new TimeSpan().Minutes, new TimeSpan().Seconds);
                        reportProperties.MaxProcessTime = string.Format("{0:00}:{1:00}:{2:00}", new TimeSpan().Hours, new TimeSpan().Minutes, new TimeSpan().Seconds);
                        reportProperties.AverageProcessTime = string.Format("{0:00}:{1:00}:{2:00}", averageTime.Hours, averageTime.Minutes, averageTime.Seconds);

                    }
                    viewModel.ReportProperties.Add(reportProperties);
                }

                // Logs the request the same way as BranchBased, before saving and rendering.
                viewModel.Log.UserID = Convert.ToInt32(Session["MagicUser"]);
                viewModel.Log.ReportID = db.qmReport.SingleOrDefault(report => report.ReportName == viewModel.ReportName).ReportID;
                viewModel.Log.RequestTime = DateTime.Now;
                db.qmReportLog.Add(viewModel.Log);
                db.Entry(viewModel.Log).State = EntityState.Added;


                db.SaveChanges();
                return View(viewModel);

            }
        }
    }
}
