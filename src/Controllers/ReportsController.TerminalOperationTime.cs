/*
 * Builds the terminal operation-time report from a ReportViewModel handed over through TempData,
 * and redirects to Index when none is there. Tickets from each checked branch are appended to the
 * model when they were printed in the date range, were called at a terminal and have calling and
 * end times. These tickets are then grouped by called terminal into rows that give the ticket
 * count and the minimum, maximum and mean calling-to-end duration. A report log entry is saved,
 * and the view receives the filled model. One database context serves the ticket queries, the
 * terminal lookups and the log save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using Dorrabex.EvneNo.Web.Models;

namespace Dorrabex.EvneNo.Web.Controllers {
    public partial class ReportsController : BaseController {
        public System.Web.Mvc.ActionResult TerminalOperationTime() {
            using (EvneNoEntities db = new EvneNoEntities()) {
                var viewModel = (ReportViewModel)TempData["Model"];
                if (viewModel == null) {
                    return RedirectToAction("Index");
                }
                // Tickets are appended branch by branch, and each branch's batch is sorted by
                // TicketID, so the whole list is not sorted across branches. The filter drops
                // tickets whose note matches either of the two cancellation texts.
                foreach (var branch in viewModel.UserBranches) {
                    if (branch.Checked) {
                        viewModel.Tickets.AddRange(db.qmTicket.Where(ticket =>
                                                        (((ticket.PrintTime >= viewModel.StartDate && ticket.PrintTime <= viewModel.FinishDate) &&
                                                        (ticket.PrintTime != null && ticket.CallingTime != null && ticket.EndTime != null
                                                        && ticket.TicketNote != "CANCELLED BY SYSTEM" && ticket.BranchID == branch.Id))
                                                        && (ticket.PrintTime >= viewModel.StartDate && ticket.PrintTime <= viewModel.FinishDate &&
                                                        ticket.PrintTime != null && ticket.CallingTime != null && ticket.EndTime != null
                                                        && ticket.TicketNote != "CANCELLED BY APPOINTMENT SERVICE" && ticket.BranchID == branch.Id))
                                                        && ticket.CalledTerminalID != null).OrderBy(ticket => ticket.TicketID));
                    }
                }

                var terminalIds = new List<int>();
                // This emits one row per distinct non-zero terminal. terminalIds keeps a terminal's
                // later tickets from adding a second row.
                foreach (var ticket in viewModel.Tickets) {
                    // GetValueOrDefault maps a null terminal to 0, so the lookup runs before the
                    // null and zero checks without throwing.
                    if (!terminalIds.Contains(ticket.CalledTerminalID.GetValueOrDefault()) && ticket.CalledTerminalID != null &&
                        ticket.CalledTerminalID != 0) {
                        var reportProp = new ReportViewModel();
                        var terminalId = ticket.CalledTerminalID;
                        terminalIds.Add((int)terminalId);
                        reportProp.TerminalNumber = ticket.qmTerminal.TerminalNumber.ToString();
                        reportProp.TerminalName = ticket.qmTerminal.TerminalName;
                        // The count includes the current ticket, so it is at least one and is
                        // never zero when used as the divisor for the mean below.
                        var totalTicket = viewModel.Tickets.Count(t => t.CalledTerminalID == terminalId);
                        reportProp.TotalTicket = totalTicket.ToString();

                        var operationTime = new List<TimeSpan>();
                        TimeSpan totalDuration = new TimeSpan();
                        foreach (var terminalTicket in viewModel.Tickets.Where(t => t.CalledTerminalID == terminalId)) {
                            // The date is kept with the time, so 09:15:30 to 09:22:10 of one day
                            // gives 00:06:40 and a span past midnight stays positive.
                            var start = new TimeSpan(((DateTime)terminalTicket.CallingTime).Date.Ticks) + new TimeSpan(((DateTime)terminalTicket.CallingTime).Hour, ((DateTime)terminalTicket.CallingTime).Minute, ((DateTime)terminalTicket.CallingTime).Second);
                            var end = new TimeSpan(((DateTime)terminalTicket.EndTime).Date.Ticks) + new TimeSpan(((DateTime)terminalTicket.EndTime).Hour, ((DateTime)terminalTicket.EndTime).Minute, ((DateTime)terminalTicket.EndTime).Second);
                            // Rebuilding each time from date, hour, minute and second drops the
                            // fractional second, so 09:15:30.900 counts as 09:15:30.
                            var ts = new TimeSpan(end.Ticks - start.Ticks);
                            operationTime.Add(ts);
                            totalDuration += ts;
                        }
                        // The mean is taken in ticks: durations of 00:06:40 and 00:03:20 total
                        // 00:10:00, and dividing by two tickets gives 00:05:00.
                        totalDuration = new TimeSpan(totalDuration.Ticks / totalTicket);

                        if (operationTime.Count > 0) {
                            // Only spans longer than a whole day get a leading day field, so 1 day
                            // 2 h 3 min 4 s shows as 01:02:03:04, while 2 h 3 min 4 s shows as
                            // 02:03:04.
                            if (operationTime.Min() > TimeSpan.FromDays(1))
                                reportProp.MinOperationTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", operationTime.Min().Days, operationTime.Min().Hours, operationTime.Min().Minutes, operationTime.Min().Seconds);
                            else
                                reportProp.MinOperationTime = string.Format("{0:00}:{1:00}:{2:00}", operationTime.Min().Hours, operationTime.Min().Minutes, operationTime.Min().Seconds);
                        }
                        if (operationTime.Count > 0) {
                            if (operationTime.Max() > TimeSpan.FromDays(1))
                                reportProp.MaxOperationTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", operationTime.Max().Days, operationTime.Max().Hours, operationTime.Max().Minutes, operationTime.Max().Seconds);
                            else
                                reportProp.MaxOperationTime = string.Format("{0:00}:{1:00}:{2:00}", operationTime.Max().Hours, operationTime.Max().Minutes, operationTime.Max().Seconds);
                        }
                        // The mean uses the same day-field rule as the minimum and maximum.
                        if (totalDuration > TimeSpan.FromDays(1)) {
                            reportProp.AverageOperationTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", totalDuration.Days, totalDuration.Hours, totalDuration.Minutes, totalDuration.Seconds);
                        } else {
                            reportProp.AverageOperationTime = string.Format("{0:00}:{1:00}:{2:00}", totalDuration.Hours, totalDuration.Minutes, totalDuration.Seconds);
                        }
                        viewModel.ReportProperties.Add(reportProp);
                    }
                }

                // Convert.ToInt32 turns a missing session value into 0.
                viewModel.Log.UserID = Convert.ToInt32(Session["MagicUser"]);
                // SingleOrDefault throws if more than one report carries this name.
                viewModel.Log.ReportID = db.qmReport.SingleOrDefault(report => report.ReportName == viewModel.ReportName).ReportID;
                viewModel.Log.RequestTime = DateTime.Now;
                db.qmReportLog.Add(viewModel.Log);
                db.Entry(viewModel.Log).State = System.Data.Entity.EntityState.Added;
                // The log is written before the view is returned, so each request is recorded even
                // when no ticket matched.
                db.SaveChanges();
                return View(viewModel);
            }
        }
    }
}
