/*
 * Builds a per-service operation-time report from a ReportViewModel passed in through TempData. It
 * gathers finished tickets from each checked branch within the date range. For every service it
 * then computes the ticket count and the minimum, maximum and average of EndTime minus
 * CallingTime, and stores them as formatted strings. Finally it writes a report log entry for the
 * session user and saves it before rendering the view. An earlier request must have put the model
 * in TempData, otherwise the action redirects to Index.
 */
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using Dorrabex.EvneNo.Web.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public partial class ReportsController : BaseController
    {
        public ActionResult ServiceOperationTime()
        {
            // One context serves every query here and the final log insert, and it is disposed
            // when the action returns.
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // If no model was stored in TempData, or it was already read, the cast yields null
                // and the user is sent back to Index.
                var viewModel = (ReportViewModel) TempData["Model"];

                if (viewModel == null)
                    return RedirectToAction("Index");

                foreach (CheckBoxViewModel branch in viewModel.UserBranches) {

                    if (branch.Checked) {
                        // A ticket is kept only if its PrintTime lies between StartDate and
                        // FinishDate, it belongs to this branch, CallingTime and EndTime are both
                        // set, and its note matches neither cancellation text. Because both times
                        // are set, the .Value reads further down never meet a null.
                        List<qmTicket> ticks = db.qmTicket.Where(ticket => ticket.PrintTime >= viewModel.StartDate &&
                                                                           ticket.PrintTime <= viewModel.FinishDate &&
                                                                           ticket.PrintTime != null &&
                                                                           ticket.CallingTime != null &&
                                                                           ticket.EndTime != null && 
                                                                           ticket.TicketNote != "CANCELLED BY SYSTEM" && 
                                                                           ticket.BranchID == branch.Id
                                                                           && ticket.PrintTime >= viewModel.StartDate &&
                                                                           ticket.PrintTime <= viewModel.FinishDate &&
                                                                           ticket.PrintTime != null &&
                                                                           ticket.CallingTime != null &&
                                                                           ticket.EndTime != null &&
                                                                           ticket.TicketNote != "CANCELLED BY APPOINTMENT SERVICE" &&
                                                                           ticket.BranchID == branch.Id
                                                                          ).OrderBy(ticket => ticket.TicketID).ToList();

                        // Tickets from all checked branches go into one list, so each service's
                        // figures cover every selected branch together.
                        viewModel.Tickets.AddRange(ticks);
                    }
                }

                List<qmService> services = db.qmService.ToList();

                for (int i = 0; i < services.Count; i++) 
                {
                    qmService service = services[i];

                    List<qmSegment> segments = db.qmSegment.Where(segment => segment.ServiceID == service.ServiceID).ToList();

                    ReportViewModel p = new ReportViewModel();

                    p.ServiceName = service.ServiceName;

                    // This count is also the divisor for the average below.
                    int counter = viewModel.Tickets.Count(ticket => ticket.ServiceID == service.ServiceID);

                    p.TotalTicket = counter.ToString();

                    List<TimeSpan> timespans = new List<TimeSpan>();

                    TimeSpan totalSeconds = new TimeSpan();

                    foreach (qmTicket ticket in viewModel.Tickets.Where(ticket => ticket.ServiceID == service.ServiceID))
                    {
                        // CallingTime and EndTime are used with their dates, to the whole
                        // second; for example, called at 09:58:30 and ended at 10:03:15 gives
                        // 00:04:45.
                        TimeSpan startTime = new TimeSpan(ticket.CallingTime.Value.Date.Ticks) + new TimeSpan(ticket.CallingTime.Value.Hour, ticket.CallingTime.Value.Minute, ticket.CallingTime.Value.Second);

                        TimeSpan finishTime = new TimeSpan(ticket.EndTime.Value.Date.Ticks) + new TimeSpan(ticket.EndTime.Value.Hour, ticket.EndTime.Value.Minute, ticket.EndTime.Value.Second);

                        // The duration is EndTime minus CallingTime, to the whole second, and its
                        // date parts carry across midnight.
                        TimeSpan timeSpan = new TimeSpan(finishTime.Ticks - startTime.Ticks);

                        timespans.Add(timeSpan);

                        totalSeconds += timeSpan;
                    }

                    // The average is the total ticks divided by the ticket count; for example,
                    // 00:04:00 and 00:06:00 average to 00:05:00. A service with no tickets gets a
                    // zero span, so there is no division by zero.
                    if (counter > 0)
                        totalSeconds = new TimeSpan(totalSeconds.Ticks / counter);
                    else
                        totalSeconds = new TimeSpan();

                    if (timespans.Count > 0)
                    {
                        // Spans shorter than a day print as hh:mm:ss. A day or longer adds a
                        // leading day field, so 1 day, 2 h, 3 min and 4 s prints as 01:02:03:04.
                        if (timespans.Min() < TimeSpan.FromDays(1))
                            p.MinOperationTime = String.Format("{0:00}:{1:00}:{2:00}", timespans.Min().Hours, timespans.Min().Minutes, timespans.Min().Seconds);
                        else
                            p.MinOperationTime = String.Format("{0:00}:{1:00}:{2:00}:{3:00}", timespans.Min().Days, timespans.Min().Hours, timespans.Min().Minutes, timespans.Min().Seconds);

                        if (timespans.Max() < TimeSpan.FromDays(1))
                            p.MaxOperationTime = String.Format("{0:00}:{1:00}:{2:00}", timespans.Max().Hours, timespans.Max().Minutes, timespans.Max().Seconds);
                        else
                            p.MaxOperationTime = String.Format("{0:00}:{1:00}:{2:00}:{3:00}", timespans.Max().Days, timespans.Max().Hours, timespans.Max().Minutes, timespans.Max().Seconds);

                        // The average's layout is picked by the same test applied to the minimum
                        // span, not to the average itself.
                        if (timespans.Min() < TimeSpan.FromDays(1))
                            p.AverageOperationTime = String.Format("{0:00}:{1:00}:{2:00}", totalSeconds.Hours, totalSeconds.Minutes, totalSeconds.Seconds);
                        else
                            p.AverageOperationTime = String.Format("{0:00}:{1:00}:{2:00}:{3:00}", totalSeconds.Days, totalSeconds.Hours, totalSeconds.Minutes, totalSeconds.Seconds);
                    }
                    else
                    {
                        // Services without matching tickets show 00:00:00 for minimum, maximum and
                        // average.
                        p.MinOperationTime = String.Format("{0:00}:{1:00}:{2:00}", new TimeSpan().Hours, new TimeSpan().Minutes, new TimeSpan().Seconds);
                        p.MaxOperationTime = String.Format("{0:00}:{1:00}:{2:00}", new TimeSpan().Hours, new TimeSpan().Minutes, new TimeSpan().Seconds);
                        p.AverageOperationTime = String.Format("{0:00}:{1:00}:{2:00}", new TimeSpan().Hours, new TimeSpan().Minutes, new TimeSpan().Seconds);
                    }

                    // Every row of qmService adds one report row, including services that have no
                    // tickets.
                    viewModel.ReportProperties.Add(p);
                }

                viewModel.Log.UserID = Convert.ToInt32(Session["MagicUser"]);
                // SingleOrDefault throws if two reports share the name. If none matches, reading
                // ReportID on the null result throws instead.
                viewModel.Log.ReportID = db.qmReport.SingleOrDefault(report => report.ReportName == viewModel.ReportName).ReportID;
                viewModel.Log.RequestTime = DateTime.Now;

                db.qmReportLog.Add(viewModel.Log);

                db.Entry(viewModel.Log).State = System.Data.Entity.EntityState.Added;

                // The log row is inserted before the view renders, so a failure here stops the
                // report from being shown.
                db.SaveChanges();

                return View(viewModel);
            }
        }
    }
}
