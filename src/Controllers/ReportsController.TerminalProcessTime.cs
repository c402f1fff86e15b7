/*
 * Builds a per-terminal handling-time report for tickets in the chosen branches and date range.
 * The action takes a ReportViewModel from TempData and loads the finished tickets of each checked
 * branch. It groups them by called terminal and works out the count, shortest, longest and average
 * time from print to end. It then saves a report log entry with the session user and the report's
 * ID before rendering the view. With no model in TempData it redirects to Index.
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
        public ActionResult TerminalProcessTime()
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // Reading TempData marks the entry for removal, so reloading this page finds null
                // and falls through to the redirect.
                ReportViewModel viewModel = (ReportViewModel)TempData["Model"];
                if (viewModel != null)
                {
                    foreach (CheckBoxViewModel branch in viewModel.UserBranches)
                    {
                        if (branch.Checked)
                        {
                            // Each checked branch appends its own rows to Tickets, ordered by
                            // TicketID within that branch. Tickets lacking a calling or end time,
                            // those with either cancelled note, and those with no called terminal
                            // are left out.
                            viewModel.Tickets.AddRange(db.qmTicket
                                .Where(ticket => ticket.PrintTime >= viewModel.StartDate &&
                                    ticket.PrintTime <= viewModel.FinishDate &&
                                    ticket.PrintTime != null &&
                                    ticket.CallingTime != null &&
                                    ticket.EndTime != null &&
                                    ticket.TicketNote != "CANCELLED BY SYSTEM" &&
                                    ticket.TicketNote != "CANCELLED BY APPOINTMENT SERVICE" &&
                                    ticket.BranchID == branch.Id &&
                                    ticket.CalledTerminalID != null)
                                .OrderBy(ticket => ticket.TicketID));
                        }
                    }
                    // Holds terminals already reported, so each terminal gets one row, in the
                    // order it first appears among the loaded tickets.
                    List<int> terminalIds = new List<int>();
                    foreach (qmTicket ticket in viewModel.Tickets)
                    {
                        // A terminal ID of 0 is skipped just like a null one.
                        if (!terminalIds.Contains(ticket.CalledTerminalID.GetValueOrDefault()) && ticket.CalledTerminalID != null && ticket.CalledTerminalID != 0)
                        {
                            ReportViewModel reportProperty = new ReportViewModel();
                            int terminalId = (int)ticket.CalledTerminalID;
                            terminalIds.Add(terminalId);
                            reportProperty.TerminalNumber = ticket.qmTerminal.TerminalNumber.ToString();
                            reportProperty.TerminalName = ticket.qmTerminal.TerminalName;
                            // The current ticket always matches, so this count is at least 1 and
                            // the division below never divides by zero.
                            int ticketCount = viewModel.Tickets.Count(ticketSearch => ticketSearch.CalledTerminalID == terminalId);
                            reportProperty.TotalTicket = ticketCount.ToString();
                            List<TimeSpan> processTimes = new List<TimeSpan>();
                            TimeSpan processTime = new TimeSpan();
                            foreach (qmTicket terminalTicket in viewModel.Tickets.Where(ticketSearch => ticketSearch.CalledTerminalID == terminalId))
                            {
                                // Handling time runs from the print time to the end time, dates
                                // included, to the whole second. For example,
                                // printed at 09:58:30 and ended at 10:12:10 gives 00:13:40.
                                TimeSpan printTime = new TimeSpan(terminalTicket.PrintTime.Date.Ticks) + new TimeSpan(terminalTicket.PrintTime.Hour, terminalTicket.PrintTime.Minute, terminalTicket.PrintTime.Second);
                                // EndTime has a value here because the query drops tickets whose
                                // end time is null.
                                TimeSpan endTime = new TimeSpan(terminalTicket.EndTime.Value.Date.Ticks) + new TimeSpan(terminalTicket.EndTime.Value.Hour, terminalTicket.EndTime.Value.Minute, terminalTicket.EndTime.Value.Second);
                                // If the end is earlier than the print time, the span is negative
                                // and lowers the total.
                                TimeSpan timeTaken = new TimeSpan(endTime.Ticks - printTime.Ticks);
                                processTimes.Add(timeTaken);
                                processTime += timeTaken;
                            }
                            // The average truncates to whole ticks. For example, spans of 00:10:00
                            // and 00:20:00 sum to 00:30:00, and dividing by 2 gives 00:15:00.
                            processTime = new TimeSpan(processTime.Ticks / ticketCount);
                            if (processTimes.Count > 0)
                            {
                                // Spans longer than one day are shown as dd:hh:mm:ss, shorter ones
                                // as hh:mm:ss. For example, 1 day 2 h 3 min 4 s gives 01:02:03:04.
                                if (processTimes.Min() > TimeSpan.FromDays(1))
                                    reportProperty.MinProcessTime = $"{processTimes.Min().Days:00}:{processTimes.Min().Hours:00}:{processTimes.Min().Minutes:00}:{processTimes.Min().Seconds:00}";
                                else
                                    reportProperty.MinProcessTime = $"{processTimes.Min().Hours:00}:{processTimes.Min().Minutes:00}:{processTimes.Min().Seconds:00}";
                            }
                            if (processTimes.Count > 0)
                            {
                                // The same one-day rule decides the format of the longest time.
                                if (processTimes.Max() > TimeSpan.FromDays(1))
                                    reportProperty.MaxProcessTime = $"{processTimes.Max().Days:00}:{processTimes.Max().Hours:00}:{processTimes.Max().Minutes:00}:{processTimes.Max().Seconds:00}";
                                else
                                    reportProperty.MaxProcessTime = $"{processTimes.Max().Hours:00}:{processTimes.Max().Minutes:00}:{processTimes.Max().Seconds:00}";
                            }
                            // The average follows the same one-day format rule as the minimum and
                            // maximum.
                            if (processTime > TimeSpan.FromDays(1))
                            {
                                reportProperty.AverageProcessTime = $"{processTime.Days:00}:{processTime.Hours:00}:{processTime.Minutes:00}:{processTime.Seconds:00}";
                            }
                            else
                            {
                                reportProperty.AverageProcessTime = $"{processTime.Hours:00}:{processTime.Minutes:00}:{processTime.Seconds:00}";
                            }
                            // One row is added per distinct terminal.
                            viewModel.ReportProperties.Add(reportProperty);
                        }

                    }
                    // Convert.ToInt32 turns a missing session value into 0.
                    viewModel.Log.UserID = Convert.ToInt32(Session["MagicUser"]);
                    // SingleOrDefault throws if more than one report shares the name. If none
                    // matches, reading ReportID from the null result throws instead.
                    viewModel.Log.ReportID = db.qmReport.SingleOrDefault(report => report.ReportName == viewModel.ReportName).ReportID;
                    viewModel.Log.RequestTime = DateTime.Now;
                    db.qmReportLog.Add(viewModel.Log);
                    db.Entry(viewModel.Log).State = EntityState.Added;
                    // The log row is saved before the view is returned, so a report that renders
                    // has already been logged.
                    db.SaveChanges();
                    return View(viewModel);
                }
                return RedirectToAction("Index");
            }
        }

    }
}
