/*
 * Builds a per-terminal timing report from the report settings stored in TempData, and sends the
 * user back to Index when none are there. For each checked branch it loads the finished tickets
 * printed in the chosen range and adds them to the model's ticket list. It then makes one row per
 * called terminal, with the minimum, maximum and average waiting time (print to call), operation
 * time (call to end) and process time (print to end), each as a text string. The request is
 * recorded in the report log before the view is rendered with the same model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using Dorrabex.EvneNo.Web.Models;
using System.Data.Entity;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public partial class ReportsController : BaseController
    {
        public ActionResult DetailedTerminal()
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // TempData entries are normally marked for removal once read, so the model has to
                // come from the preceding request.
                ReportViewModel viewModel = (ReportViewModel)TempData["Model"];
                if (viewModel == null)
                {
                    return RedirectToAction("Index");
                }
                // Tickets from every checked branch go into the same list, so a terminal's figures
                // cover all selected branches together.
                foreach (CheckBoxViewModel branch in viewModel.UserBranches)
                {
                    if (branch.Checked)
                    {
                        // The two halves of the filter repeat the same range, null, branch and
                        // terminal tests. Together they exclude tickets with either cancellation
                        // note, and they keep only tickets that were called at a terminal and
                        // ended. The later loop relies on this when it reads CallingTime.Value and
                        // EndTime.Value. The query runs when AddRange enumerates it, ordered by
                        // TicketID.
                        IOrderedQueryable<qmTicket> tickets = db.qmTicket
                            .Where(ticket => (ticket.PrintTime >= viewModel.StartDate
                                        && ticket.PrintTime <= viewModel.FinishDate)
                                        && ((ticket.PrintTime != null
                                        && ticket.CallingTime != null
                                        && ticket.EndTime != null
                                        && ticket.TicketNote != "CANCELLED BY SYSTEM"
                                        && ticket.BranchID == branch.Id)
                                        && (ticket.CalledTerminalID != null)) &&
                                        ((ticket.PrintTime >= viewModel.StartDate
                                        && ticket.PrintTime <= viewModel.FinishDate)
                                        && ticket.PrintTime != null
                                        && ticket.CallingTime != null
                                        && ticket.EndTime != null
                                        && ticket.TicketNote != "CANCELLED BY APPOINTMENT SERVICE"
                                        && ticket.BranchID == branch.Id)
                                        && (ticket.CalledTerminalID != null))
                            .OrderBy(ticket => ticket.TicketID);
                        viewModel.Tickets.AddRange(tickets);
                    }
                }

                // Holds the IDs of terminals that already have a row, so each terminal is
                // summarised once, at its first ticket in list order.
                List<int> terminalIds = new List<int>();
                foreach (qmTicket calledTicket in viewModel.Tickets)
                {
                    // A terminal ID of 0 never gets a row.
                    if (!terminalIds.Contains(calledTicket.CalledTerminalID.GetValueOrDefault())
                        && calledTicket.CalledTerminalID != null
                        && calledTicket.CalledTerminalID != 0)
                    {
                        ReportViewModel terminal = new ReportViewModel();
                        int terminalId = calledTicket.CalledTerminalID.GetValueOrDefault();
                        terminalIds.Add(terminalId);
                        // The terminal navigation is read inside the using block, while the
                        // context that loaded the ticket is still open.
                        terminal.TerminalNumber = calledTicket.qmTerminal.TerminalNumber.ToString();
                        terminal.TerminalName = calledTicket.qmTerminal.TerminalName;
                        // The count includes the current ticket, so it is at least 1 and the
                        // divisions below cannot be by zero.
                        int totalCount = viewModel.Tickets.Count(ticket => ticket.CalledTerminalID == terminalId);
                        terminal.TotalTicket = totalCount.ToString();

                        // Each pair keeps the single durations, used for the minimum and maximum,
                        // and their running sum, used for the average.
                        List<TimeSpan> waitingTiming = new List<TimeSpan>();
                        TimeSpan waitingTime = new TimeSpan();
                        List<TimeSpan> operationTiming = new List<TimeSpan>();
                        TimeSpan operationTime = new TimeSpan();
                        List<TimeSpan> processTiming = new List<TimeSpan>();
                        TimeSpan processTime = new TimeSpan();

                        foreach (qmTicket terminalTicket in viewModel.Tickets.Where(ticket => ticket.CalledTerminalID == terminalId))
                        {
                            // The date and the time to the whole second are kept, so fractions
                            // of a second are dropped before differences are taken.
                            TimeSpan printTime = new TimeSpan(terminalTicket.PrintTime.Date.Ticks) + new TimeSpan(terminalTicket.PrintTime.Hour, terminalTicket.PrintTime.Minute, terminalTicket.PrintTime.Second);
                            TimeSpan callingTime = new TimeSpan(terminalTicket.CallingTime.Value.Date.Ticks) + new TimeSpan(terminalTicket.CallingTime.Value.Hour, terminalTicket.CallingTime.Value.Minute, terminalTicket.CallingTime.Value.Second);
                            TimeSpan endTime = new TimeSpan(terminalTicket.EndTime.Value.Date.Ticks) + new TimeSpan(terminalTicket.EndTime.Value.Hour, terminalTicket.EndTime.Value.Minute, terminalTicket.EndTime.Value.Second);

                            // Example: printed at 09:00:10.700 and called at 09:05:03.200 give
                            // 09:00:10 and 09:05:03 after truncation, so the waiting time is 4
                            // minutes 53 seconds.
                            TimeSpan resultWait = new TimeSpan(callingTime.Ticks - printTime.Ticks);
                            waitingTiming.Add(resultWait);
                            waitingTime += resultWait;

                            TimeSpan resultOperation = new TimeSpan(endTime.Ticks - callingTime.Ticks);
                            operationTiming.Add(resultOperation);
                            operationTime += resultOperation;

                            TimeSpan resultProcess = new TimeSpan(endTime.Ticks - printTime.Ticks);
                            processTiming.Add(resultProcess);
                            processTime += resultProcess;
                        }

                        // Integer division of ticks truncates. Example: waits of 60, 90 and 100
                        // seconds sum to 250 seconds, which gives 83.33 seconds, shown as
                        // 00:01:23.
                        waitingTime = new TimeSpan(waitingTime.Ticks / totalCount);
                        operationTime = new TimeSpan(operationTime.Ticks / totalCount);
                        processTime = new TimeSpan(processTime.Ticks / totalCount);
                        // Durations longer than one day get a leading day field, as in 1 day 2 h 3
                        // min 4 s shown as 01:02:03:04. Shorter ones show hours, minutes and
                        // seconds. Fractions of a second are not shown.
                        if (waitingTiming.Count > 0)
                        {
                            if (waitingTiming.Min() > TimeSpan.FromDays(1))
                                terminal.MinWaitingTime = $"{waitingTiming.Min().Days:00}:{waitingTiming.Min().Hours:00}:{waitingTiming.Min().Minutes:00}:{waitingTiming.Min().Seconds:00}";
                            else terminal.MinWaitingTime = $"{waitingTiming.Min().Hours:00}:{waitingTiming.Min().Minutes:00}:{waitingTiming.Min().Seconds:00}";
                        }
                        if (waitingTiming.Count > 0)
                        {
                            if (waitingTiming.Max() > TimeSpan.FromDays(1))
                                terminal.MaxWaitingTime = $"{waitingTiming.Max().Days:00}:{waitingTiming.Max().Hours:00}:{waitingTiming.Max().Minutes:00}:{waitingTiming.Max().Seconds:00}";
                            else terminal.MaxWaitingTime = $"{waitingTiming.Max().Hours:00}:{waitingTiming.Max().Minutes:00}:{waitingTiming.Max().Seconds:00}";
                        }
                        // The average follows the same day-or-not rule as the minimum and maximum.
                        if (waitingTime > TimeSpan.FromDays(1))
                        {
                            terminal.AverageWaitingTime = $"{waitingTime.Days:00}:{waitingTime.Hours:00}:{waitingTime.Minutes:00}:{waitingTime.Seconds:00}";
                        }
                        else
                        {
                            terminal.AverageWaitingTime = $"{waitingTime.Hours:00}:{waitingTime.Minutes:00}:{waitingTime.Seconds:00}";
                        }
                        // Operation time runs from calling to end and uses the same formatting as
                        // waiting time.
                        if (operationTiming.Count > 0)
                        {
                            if (operationTiming.Min() > TimeSpan.FromDays(1))
                                terminal.MinOperationTime = $"{operationTiming.Min().Days:00}:{operationTiming.Min().Hours:00}:{operationTiming.Min().Minutes:00}:{operationTiming.Min().Seconds:00}";
                            else terminal.MinOperationTime = $"{operationTiming.Min().Hours:00}:{operationTiming.Min().Minutes:00}:{operationTiming.Min().Seconds:00}";
                        }
                        if (operationTiming.Count > 0)
                        {
                            if (operationTiming.Max() > TimeSpan.FromDays(1))
                                terminal.MaxOperationTime = $"{operationTiming.Max().Days:00}:{operationTiming.Max().Hours:00}:{operationTiming.Max().Minutes:00}:{operationTiming.Max().Seconds:00}";
                            else terminal.MaxOperationTime = $"{operationTiming.Max().Hours:00}:{operationTiming.Max().Minutes:00}:{operationTiming.Max().Seconds:00}";
                        }
                        if (operationTime > TimeSpan.FromDays(1))
                        {
                            terminal.AverageOperationTime = $"{operationTime.Days:00}:{operationTime.Hours:00}:{operationTime.Minutes:00}:{operationTime.Seconds:00}";
                        }
                        else
                        {
                            terminal.AverageOperationTime = $"{operationTime.Hours:00}:{operationTime.Minutes:00}:{operationTime.Seconds:00}";
                        }
                        // Process time runs from printing to end, so for each ticket it equals the
                        // waiting time plus the operation time.
                        if (processTiming.Count > 0)
                        {
                            if (processTiming.Min() > TimeSpan.FromDays(1))
                                terminal.MinProcessTime = $"{processTiming.Min().Days:00}:{processTiming.Min().Hours:00}:{processTiming.Min().Minutes:00}:{processTiming.Min().Seconds:00}";
                            else terminal.MinProcessTime = $"{processTiming.Min().Hours:00}:{processTiming.Min().Minutes:00}:{processTiming.Min().Seconds:00}";
                        }
                        if (processTiming.Count > 0)
                        {
                            if (processTiming.Max() > TimeSpan.FromDays(1))
                                terminal.MaxProcessTime = $"{processTiming.Max().Days:00}:{processTiming.Max().Hours:00}:{processTiming.Max().Minutes:00}:{processTiming.Max().Seconds:00}";
                            else terminal.MaxProcessTime = $"{processTiming.Max().Hours:00}:{processTiming.Max().Minutes:00}:{processTiming.Max().Seconds:00}";
                        }
                        if (processTime > TimeSpan.FromDays(1))
                        {
                            terminal.AverageProcessTime = $"{processTime.Days:00}:{processTime.Hours:00}:{processTime.Minutes:00}:{processTime.Seconds:00}";
                        }
                        else
                        {
                            terminal.AverageProcessTime = $"{processTime.Hours:00}:{processTime.Minutes:00}:{processTime.Seconds:00}";
                        }
                        // Terminal rows are added in the order their first ticket appears, which
                        // follows branch order and then TicketID.
                        viewModel.ReportProperties.Add(terminal);
                    }
                }
                // Convert.ToInt32 turns a missing session value into 0 instead of throwing.
                viewModel.Log.UserID = Convert.ToInt32(Session["MagicUser"]);
                viewModel.Log.ReportID = 15;
                viewModel.Log.RequestTime = DateTime.Now;
                // The log entry is saved before the view is returned, so each rendered report adds
                // one log row in the same context that read the tickets.
                db.qmReportLog.Add(viewModel.Log);
                db.Entry(viewModel.Log).State = EntityState.Added;
                db.SaveChanges();
                // The view gets the model with both the raw ticket list and the per-terminal rows.
                return View(viewModel);
            }
        }

    }
}
