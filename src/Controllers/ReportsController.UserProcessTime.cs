/*
 * Builds a per-user processing-time report from a report model handed over through TempData, then
 * logs the request. It gathers tickets from the checked branches within the model's date range and
 * finds which users called them. For each such user it computes the minimum, maximum and average
 * time from print to end, and formats these as text. It adds one row per user with at least one
 * ticket, saves a report log entry for the session user, and renders the view with the filled
 * model. Without a model in TempData it redirects to Index.
 */
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using Dorrabex.EvneNo.Web.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web.Mvc;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public partial class ReportsController : BaseController
    {
        /// <summary>
        /// User Process Time
        /// </summary>
        /// <returns></returns>
        public ActionResult UserProcessTime()
        {
            using (var context = new EvneNoEntities())
            {
                // TempData holds this model only if an earlier request stored it, so opening this
                // action directly lands on the redirect below.
                var viewModel = (ReportViewModel)TempData["Model"];

                if (viewModel == null)
                    return RedirectToAction("Index");

                //Reports
                foreach (var branch in viewModel.UserBranches)
                {
                    // Only checked branches add tickets. A ticket must have calling, print and end
                    // times and a calling user, and neither cancellation note. Matches are
                    // appended to the model's existing Tickets list, so any tickets already in it
                    // are counted as well.
                    if (branch.Checked)
                        viewModel.Tickets.AddRange(context.qmTicket.Where(ticket => ticket.PrintTime >= viewModel.StartDate && ticket.PrintTime <= viewModel.FinishDate && ticket.CallingTime != null && ticket.PrintTime != null && ticket.EndTime != null && ticket.TicketNote != "CANCELLED BY SYSTEM" && ticket.BranchID == branch.Id && ticket.CalledUserID != null && ticket.PrintTime >= viewModel.StartDate && ticket.PrintTime <= viewModel.FinishDate && ticket.CallingTime != null && ticket.PrintTime != null && ticket.EndTime != null && ticket.TicketNote != "CANCELLED BY APPOINTMENT SERVICE" && ticket.BranchID == branch.Id && ticket.CalledUserID != null));
                }

                //Calculate
                var users = context.qmUser.ToList();

                // Every user is loaded, but only those who called at least one gathered ticket get
                // a report row.
                for (var i = 0; i < users.Count; i++)
                {
                    var userId = users[i].UserID;
                    // This count is later the divisor for the average. Since rows are built only
                    // when it is above zero, that division never divides by zero.
                    var countByUser = viewModel.Tickets.Count(ticket => ticket.CalledUserID == userId);
                    if (countByUser > 0)
                    {
                        var properties = new ReportViewModel
                        {
                            UserName = users[i].FullName,
                            TotalTicket = viewModel.Tickets.Count(ticket => ticket.CalledUserID == userId).ToString()
                        };

                        var processTimeList = new List<TimeSpan>();
                        var averageProcessTime = new TimeSpan();
                        foreach (var ticket in viewModel.Tickets.Where(ticket => ticket.CalledUserID == userId))
                        {
                            // PrintTime and EndTime are compared with their dates, to the whole
                            // second. For example, 09:15:00 to 09:42:30 gives 00:27:30.
                            var startTime = new TimeSpan(ticket.PrintTime.Date.Ticks) + new TimeSpan(ticket.PrintTime.Hour, ticket.PrintTime.Minute,
                                ticket.PrintTime.Second);
                            // EndTime.Value is read without a check because the query admits only
                            // tickets whose EndTime is not null.
                            var endTime = new TimeSpan(ticket.EndTime.Value.Date.Ticks) + new TimeSpan(ticket.EndTime.Value.Hour, ticket.EndTime.Value.Minute,
                                ticket.EndTime.Value.Second);
                            var processTime = new TimeSpan(endTime.Ticks - startTime.Ticks);

                            processTimeList.Add(processTime);
                            averageProcessTime += processTime;
                        }

                        // The sum of ticks is divided with integer division, which drops any
                        // remainder. For example, 00:20:00 and 00:40:00 sum to 01:00:00, and
                        // dividing by 2 gives 00:30:00.
                        averageProcessTime = new TimeSpan(averageProcessTime.Ticks / countByUser);

                        //Min
                        if (processTimeList.Count > 0)
                        {
                            // A duration longer than one day is shown with a leading day count,
                            // otherwise as hours, minutes and seconds. For example, 1 day 2h 3m 4s
                            // gives "01:02:03:04", while 2h 3m 4s gives "02:03:04".
                            if (processTimeList.Min() > TimeSpan.FromDays(1))
                            {
                                properties.MinProcessTime =
                                    $"{processTimeList.Min().Days:00}:{processTimeList.Min().Hours:00}:{processTimeList.Min().Minutes:00}:{processTimeList.Min().Seconds:00}";
                            }
                            else
                            {
                                properties.MinProcessTime =
                                $"{processTimeList.Min().Hours:00}:{processTimeList.Min().Minutes:00}:{processTimeList.Min().Seconds:00}";
                            }
                        }
                        //Max
                        if (processTimeList.Count > 0)
                        {
                            // Uses the same day/no-day formatting rule as the minimum.
                            if (processTimeList.Max() > TimeSpan.FromDays(1))
                            {
                                properties.MaxProcessTime =
                                    $"{processTimeList.Max().Days:00}:{processTimeList.Max().Hours:00}:{processTimeList.Max().Minutes:00}:{processTimeList.Max().Seconds:00}";
                            }
                            else
                            {
                                properties.MaxProcessTime =
                                $"{processTimeList.Max().Hours:00}:{processTimeList.Max().Minutes:00}:{processTimeList.Max().Seconds:00}";
                            }
                            
                        }
                        //Average
                        if (averageProcessTime > TimeSpan.FromDays(1))
                        {
                            properties.AverageProcessTime =
                                $"{averageProcessTime.Days:00}:{averageProcessTime.Hours:00}:{averageProcessTime.Minutes:00}:{averageProcessTime.Seconds:00}";
                        }
                        else
                        {
                            properties.AverageProcessTime =
                                $"{averageProcessTime.Hours:00}:{averageProcessTime.Minutes:00}:{averageProcessTime.Seconds:00}";
                        }

                        //Add
                        viewModel.ReportProperties.Add(properties);
                    }
                }


                // Convert.ToInt32 turns a missing session value into 0.
                viewModel.Log.UserID = Convert.ToInt32(Session["MagicUser"]);
                // SingleOrDefault throws if several reports share this name. If none matches,
                // reading ReportID on the null result throws.
                viewModel.Log.ReportID = context.qmReport.SingleOrDefault(report => report.ReportName == viewModel.ReportName).ReportID;
                viewModel.Log.RequestTime = DateTime.Now;

                context.qmReportLog.Add(viewModel.Log);
                context.Entry(viewModel.Log).State = EntityState.Added;
                // The log row is saved before the view renders, so the request is recorded even if
                // rendering fails later.
                context.SaveChanges();

                return View(viewModel);

            }
        }
    }
}
