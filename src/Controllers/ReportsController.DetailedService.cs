/*
 * Builds a per-service, per-segment timing report from queue tickets at the branches the user
 * selected, then writes the request to a report log. The view model arrives through TempData and
 * collects tickets from each checked branch within the chosen date range. Each service's segments
 * then become one row holding a ticket count and the min, max and average of the waiting,
 * operation and whole-process durations, all formatted as strings. After every row is added, a log
 * entry with the session user, report id and request time is saved, and the view is returned with
 * the filled model.
 */
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using Dorrabex.EvneNo.Web.Models;
using Microsoft.Reporting.WebForms;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Mvc;


namespace Dorrabex.EvneNo.Web.Controllers
{
    public partial class ReportsController : BaseController
    {
        public ActionResult DetailedService()
        {
            // The context stays open for the whole action because the ticket, service, segment and
            // report queries and the final save all run through it.
            using (var db = new EvneNoEntities())
            {
                // TempData marks the entry for removal once it is read, so reloading this action
                // finds null and takes the redirect below.
                ReportViewModel viewModel = (ReportViewModel)TempData["Model"];

                if (viewModel == null)
                {
                    // Returning here skips both the report and the log, so no log row is written
                    // without a model.
                    return RedirectToAction("Index");
                }

                foreach (var branch in viewModel.UserBranches)
                {
                    // Unchecked branches add nothing, so with no checked branch Tickets gains
                    // nothing here and, unless it already held tickets, every row takes the
                    // zero-ticket path below.
                    if (branch.Checked)
                    {
                        // Both date bounds are inclusive. Tickets lacking a call or end time, or
                        // carrying either cancellation note, are dropped, so every ticket kept has
                        // all three stamps the durations below read. Results are appended branch
                        // by branch, each branch ordered by TicketID.
                        viewModel.Tickets.AddRange(db.qmTicket.Where(ticket => ticket.PrintTime >= viewModel.StartDate && ticket.PrintTime <= viewModel.FinishDate && ticket.PrintTime != null && ticket.CallingTime != null && ticket.EndTime != null && ticket.TicketNote != "CANCELLED BY SYSTEM" && ticket.TicketNote != "CANCELLED BY APPOINTMENT SERVICE" && ticket.BranchID == branch.Id).OrderBy(ticket => ticket.TicketID));
                    }
                }

                // Every service is loaded, not only those with tickets, so services without
                // matching tickets still yield rows.
                var services = db.qmService.ToList();

                for (int i = 0; i < services.Count; i++)
                {
                    var service = services[i];
                    // Segments are fetched with one query per service, and a service without
                    // segments produces no row at all.
                    var segments = db.qmSegment.Where(segment => segment.ServiceID == service.ServiceID).ToList();

                    for (int j = 0; j < segments.Count; j++)
                    {
                        // Each service and segment pair becomes its own row model, which is added
                        // to ReportProperties at the end of this inner loop.
                        ReportViewModel reportProperty = new ReportViewModel();

                        reportProperty.ServiceName = service.ServiceName;
                        reportProperty.SegmentName = segments[j].SegmentName;
                        // This count uses the same ServiceID and SegmentID filter as the loop below,
                        // so each average is divided by exactly the number of durations summed.
                        int totalTickets = viewModel.Tickets.Count(ticket => ticket.ServiceID == service.ServiceID && ticket.SegmentID == segments[j].SegmentID);
                        reportProperty.TotalTicket = totalTickets.ToString();

                        // Each list keeps one duration per ticket for min and max, while the
                        // matching sum feeds the average. Note that sumReceptionTime accumulates
                        // waiting time and sumOperationTime accumulates reception time.
                        List<TimeSpan> waitingTimeList = new List<TimeSpan>();
                        TimeSpan sumReceptionTime = new TimeSpan();
                        List<TimeSpan> receptionTimes = new List<TimeSpan>();
                        TimeSpan sumOperationTime = new TimeSpan();
                        List<TimeSpan> processTimes = new List<TimeSpan>();
                        TimeSpan sumProcessingTime = new TimeSpan();

                        foreach (qmTicket ticket in viewModel.Tickets.Where(ticket => ticket.ServiceID == service.ServiceID && ticket.SegmentID == segments[j].SegmentID))
                        {
                            // Each stamp keeps its date and whole seconds, so a duration may
                            // cross midnight. For example, printed 09:15:30 and called 09:42:10
                            // gives a wait of 00:26:40.
                            var printTime = new TimeSpan(ticket.PrintTime.Date.Ticks) + new TimeSpan(ticket.PrintTime.Hour, ticket.PrintTime.Minute, ticket.PrintTime.Second);
                            var callingTime = new TimeSpan(ticket.CallingTime.Value.Date.Ticks) + new TimeSpan(ticket.CallingTime.Value.Hour, ticket.CallingTime.Value.Minute, ticket.CallingTime.Value.Second);
                            // waitingTime is the calling stamp minus the print stamp, the time a
                            // ticket spent queued before being called.
                            var endTime = new TimeSpan(ticket.EndTime.Value.Date.Ticks) + new TimeSpan(ticket.EndTime.Value.Hour, ticket.EndTime.Value.Minute, ticket.EndTime.Value.Second); var waitingTime = new TimeSpan(callingTime.Ticks - printTime.Ticks);

                            waitingTimeList.Add(waitingTime);
                            sumReceptionTime += waitingTime;

                            // Reception time runs from the calling stamp to the end stamp.
                            var receptionTime = new TimeSpan(endTime.Ticks - callingTime.Ticks);

                            receptionTimes.Add(receptionTime);
                            sumOperationTime += receptionTime;

                            // Process time spans print to end, so for each ticket it equals its
                            // waiting time plus its reception time.
                            var processTime = new TimeSpan(endTime.Ticks - printTime.Ticks);

                            processTimes.Add(processTime);
                            sumProcessingTime += processTime;
                        }

                        // The lists are non-empty only when totalTickets is above zero, which
                        // keeps Min and Max from throwing on an empty sequence and the averages
                        // from dividing by zero.
                        if (totalTickets > 0)
                        {
                            // Integer division of ticks floors the average. For example, waits of
                            // 00:10:00, 00:20:00 and 00:45:00 sum to 01:15:00, and dividing by 3
                            // gives 00:25:00.
                            sumReceptionTime = new TimeSpan(sumReceptionTime.Ticks / totalTickets);

                            // Below one day a value prints as hh:mm:ss, and from one day up a day
                            // field leads, so 25 hours 30 minutes shows as 01:01:30:00 instead of
                            // the day vanishing from Hours.
                            if (waitingTimeList.Min() < TimeSpan.FromDays(1))
                            {
                                reportProperty.MinWaitingTime = string.Format("{0:00}:{1:00}:{2:00}", waitingTimeList.Min().Hours, waitingTimeList.Min().Minutes, waitingTimeList.Min().Seconds);
                            }
                            else
                            {
                                reportProperty.MinWaitingTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", waitingTimeList.Min().Days, waitingTimeList.Min().Hours, waitingTimeList.Min().Minutes, waitingTimeList.Min().Seconds);
                            }

                            if (waitingTimeList.Max() < TimeSpan.FromDays(1))
                            {
                                reportProperty.MaxWaitingTime = string.Format("{0:00}:{1:00}:{2:00}", waitingTimeList.Max().Hours, waitingTimeList.Max().Minutes, waitingTimeList.Max().Seconds);
                            }
                            else
                            {
                                reportProperty.MaxWaitingTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", waitingTimeList.Max().Days, waitingTimeList.Max().Hours, waitingTimeList.Max().Minutes, waitingTimeList.Max().Seconds);
                            }

                            // The average's format is chosen by comparing the minimum waiting
                            // time, not the average itself, with one day.
                            if (waitingTimeList.Min() < TimeSpan.FromDays(1))
                            {
                                reportProperty.AverageWaitingTime = string.Format("{0:00}:{1:00}:{2:00}", sumReceptionTime.Hours, sumReceptionTime.Minutes, sumReceptionTime.Seconds);
                            }
                            else
                            {
                                reportProperty.AverageWaitingTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", sumReceptionTime.Days, sumReceptionTime.Hours, sumReceptionTime.Minutes, sumReceptionTime.Seconds);
                            }

                            // Mean reception time, floored the same way as the waiting average.
                            sumOperationTime = new TimeSpan(sumOperationTime.Ticks / totalTickets);

                            // Same one-day rule as the waiting times, applied to the reception
                            // durations.
                            if (receptionTimes.Min() < TimeSpan.FromDays(1))
                            {
                                reportProperty.MinOperationTime = string.Format("{0:00}:{1:00}:{2:00}", receptionTimes.Min().Hours, receptionTimes.Min().Minutes, receptionTimes.Min().Seconds);
                            }
                            else
                            {
                                reportProperty.MinOperationTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", receptionTimes.Min().Days, receptionTimes.Min().Hours, receptionTimes.Min().Minutes, receptionTimes.Min().Seconds);
                            }

                            if (receptionTimes.Max() < TimeSpan.FromDays(1))
                            {
                                reportProperty.MaxOperationTime = string.Format("{0:00}:{1:00}:{2:00}", receptionTimes.Max().Hours, receptionTimes.Max().Minutes, receptionTimes.Max().Seconds);
                            }
                            else
                            {
                                reportProperty.MaxOperationTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", receptionTimes.Max().Days, receptionTimes.Max().Hours, receptionTimes.Max().Minutes, receptionTimes.Max().Seconds);
                            }

                            // As with waiting, the minimum reception time decides whether the
                            // average gets a day field.
                            if (receptionTimes.Min() < TimeSpan.FromDays(1))
                            {
                                reportProperty.AverageOperationTime = string.Format("{0:00}:{1:00}:{2:00}", sumOperationTime.Hours, sumOperationTime.Minutes, sumOperationTime.Seconds);
                            }
                            else
                            {
                                reportProperty.AverageOperationTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", sumOperationTime.Days, sumOperationTime.Hours, sumOperationTime.Minutes, sumOperationTime.Seconds);
                            }

                            // Mean whole-process time, again floored by integer tick division.
                            sumProcessingTime = new TimeSpan(sumProcessingTime.Ticks / totalTickets);

                            if (processTimes.Min() < TimeSpan.FromDays(1))
                            {
                                reportProperty.MinProcessTime = string.Format("{0:00}:{1:00}:{2:00}", processTimes.Min().Hours, processTimes.Min().Minutes, processTimes.Min().Seconds);
                            }
                            else
                            {
                                reportProperty.MinProcessTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", processTimes.Min().Days, processTimes.Min().Hours, processTimes.Min().Minutes, processTimes.Min().Seconds);
                            }

                            if (processTimes.Max() < TimeSpan.FromDays(1))
                            {
                                reportProperty.MaxProcessTime = string.Format("{0:00}:{1:00}:{2:00}", processTimes.Max().Hours, processTimes.Max().Minutes, processTimes.Max().Seconds);
                            }
                            else
                            {
                                reportProperty.MaxProcessTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", processTimes.Max().Days, processTimes.Max().Hours, processTimes.Max().Minutes, processTimes.Max().Seconds);
                            }

                            // The process average's format also follows the process minimum.
                            if (processTimes.Min() < TimeSpan.FromDays(1))
                            {
                                reportProperty.AverageProcessTime = string.Format("{0:00}:{1:00}:{2:00}", sumProcessingTime.Hours, sumProcessingTime.Minutes, sumProcessingTime.Seconds);
                            }
                            else
                            {
                                reportProperty.AverageProcessTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", sumProcessingTime.Days, sumProcessingTime.Hours, sumProcessingTime.Minutes, sumProcessingTime.Seconds);
                            }
                        }
                        else
                        {
                            // default(TimeSpan).ToString() yields 00:00:00, so a pair without
                            // tickets shows that value in all nine duration fields alongside a
                            // TotalTicket of 0.
                            reportProperty.MinOperationTime = default(TimeSpan).ToString();
                            reportProperty.MaxOperationTime = default(TimeSpan).ToString();
                            reportProperty.AverageOperationTime = default(TimeSpan).ToString();
                            reportProperty.MinWaitingTime = default(TimeSpan).ToString();
                            reportProperty.MaxWaitingTime = default(TimeSpan).ToString();
                            reportProperty.AverageWaitingTime = default(TimeSpan).ToString();
                            reportProperty.MinProcessTime = default(TimeSpan).ToString();
                            reportProperty.MaxProcessTime = default(TimeSpan).ToString();
                            reportProperty.AverageProcessTime = default(TimeSpan).ToString();
                        }

                        // Rows are appended in service order, and by segment order within each
                        // service.
                        viewModel.ReportProperties.Add(reportProperty);
                    }
                }

                // Convert.ToInt32 returns 0 when the session entry is null, so the log then
                // carries user id 0.
                viewModel.Log.UserID = Convert.ToInt32(Session["MagicUser"]);
                // The report id comes from the single report row whose ReportName equals the
                // model's ReportName.
                viewModel.Log.ReportID = db.qmReport.SingleOrDefault(report => report.ReportName == viewModel.ReportName).ReportID;
                // DateTime.Now stamps the log with the server's local time.
                viewModel.Log.RequestTime = DateTime.Now;
                db.qmReportLog.Add(viewModel.Log);
                // Setting the state to Added makes SaveChanges insert the log as a new row.
                db.Entry(viewModel.Log).State = System.Data.Entity.EntityState.Added;
                // The save runs only after every row has been built, so a log entry is written
                // only for a report that was fully computed.
                db.SaveChanges();

                // The same model, now holding the gathered Tickets and the computed
                // ReportProperties, is rendered.
                return View(viewModel);
            }
        }
    }
}
