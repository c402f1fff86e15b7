/*
 * Builds a per-ticket journey report for the branches chosen on a previous page, then records that
 * the report was requested. The action takes its filter model from TempData and gathers the
 * printed tickets in the date range for each checked branch. For each ticket it builds a child
 * view model with display strings for dates, times and durations. It then adds a journey list that
 * merges terminal transfers, service transfers and called history entries. Finally it inserts a
 * report log row and renders the view, all through one database context that stays open until the
 * view result is created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Microsoft.Reporting.WebForms;
using Dorrabex.EvneNo.Web.Domain.Dtos;
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using Dorrabex.EvneNo.Web.Domain.Enums;
using Dorrabex.EvneNo.Web.Models;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public partial class ReportsController : BaseController
    {
        public ActionResult DetailedTicketJourney()
        {
            // Every query, including the navigation properties read on each ticket, goes through
            // this one context, so that work has to stay inside this block.
            using (var Entities = new EvneNoEntities())
            {
                // Reading TempData marks the entry for removal, so a repeat request without a
                // fresh post finds null and is sent back to Index.
                var viewModel = (ReportViewModel)TempData["Model"];
                if (viewModel == null)
                    return RedirectToAction("Index");
                // Only branches the user ticked contribute tickets; unchecked branches are skipped
                // entirely.
                foreach (var branch in viewModel.UserBranches)
                {
                    if (branch.Checked)
                    {
                        // The start and finish bounds are both inclusive. Results are sorted by
                        // TicketID within each branch only, so the combined list follows branch
                        // order first.
                        var tickets = Entities.qmTicket.Where(ticket =>
                            ticket.PrintTime >= viewModel.StartDate &&
                            ticket.PrintTime <= viewModel.FinishDate &&
                            ticket.PrintTime != null &&
                            ticket.BranchID == branch.Id).OrderBy(ticket => ticket.TicketID).ToList();
                        // Tickets from every checked branch accumulate in the shared list that the
                        // loop below walks.
                        viewModel.Tickets.AddRange(tickets);
                    }
                }

                for (int index = 0; index < viewModel.Tickets.Count(); index++)
                {
                    var reportViewModel = new ReportViewModel();
                    var ticket = viewModel.Tickets[index];
                    // The prefix and number are joined with a space, so prefix "A" and number 12
                    // give "A 12".
                    reportViewModel.TicketNumber = string.Format("{0} {1}", ticket.TicketPrefix, ticket.TicketNumber);
                    if (ticket.qmBranch != null)
                        reportViewModel.BranchName = ticket.qmBranch.BranchName;
                    if (ticket.qmService != null)
                        reportViewModel.ServiceName = ticket.qmService.ServiceName;
                    if (ticket.qmSegment != null)
                        reportViewModel.SegmentName = ticket.qmSegment.SegmentName;
                    if (ticket.qmTerminal != null)
                        reportViewModel.TerminalNumber = ticket.qmTerminal.TerminalNumber.ToString();
                    if (ticket.qmUser != null)
                        reportViewModel.CalledUserName = ticket.qmUser.FullName;

                    // IsPrinted decides every field below. A ticket that is not printed gets "NA"
                    // or a "Not Printed" note instead of a time.
                    if (ticket.IsPrinted)
                        reportViewModel.VisitDate = ticket.PrintTime.ToLongDateString();
                    else
                        reportViewModel.VisitDate = "NA";
                    if (!ticket.IsPrinted)
                        reportViewModel.PrintTime = "Not Printed - " + ticket.TicketNote;
                    else
                        reportViewModel.PrintTime = ticket.PrintTime.ToLongTimeString();
                    // Status checks run in a fixed order: Not Printed, then Not Called, and only
                    // then a real time. The note from the ticket is appended after the status
                    // text.
                    if (!ticket.IsPrinted)
                        reportViewModel.CallTime = "Not Printed - " + ticket.TicketNote;
                    else if (ticket.CallingTime == null && ticket.IsPrinted)
                        reportViewModel.CallTime = "Not Called - " + ticket.TicketNote;
                    else
                        reportViewModel.CallTime = ticket.CallingTime.Value.ToLongTimeString();
                    // End time adds a third status, Not Ended, for tickets that were called but
                    // have no end time yet.
                    if (!ticket.IsPrinted)
                        reportViewModel.EndTime = "Not Printed - " + ticket.TicketNote;
                    else if (ticket.CallingTime == null && ticket.IsPrinted)
                        reportViewModel.EndTime = "Not Called - " + ticket.TicketNote;
                    else if (ticket.CallingTime != null && ticket.EndTime == null && ticket.IsPrinted)
                        reportViewModel.EndTime = "Not Ended - " + ticket.TicketNote;
                    else
                        reportViewModel.EndTime = ticket.EndTime.Value.ToLongTimeString();
                    TimeSpan? waitingTime;
                    if (!ticket.IsPrinted)
                        reportViewModel.WaitingTime = "Not Printed - " + ticket.TicketNote;
                    else if (ticket.CallingTime == null && ticket.IsPrinted)
                        reportViewModel.WaitingTime = "Not Called - " + ticket.TicketNote;
                    else
                    {
                        // Waiting time is call minus print. For a print at 09:00:00 and a call at
                        // 09:12:05, the result is 00:12:05. Spans of a day or more get a leading
                        // day field, so 1 day and 2 hours shows as 01:02:00:00.
                        waitingTime = ticket.CallingTime - ticket.PrintTime;
                        if (waitingTime < TimeSpan.FromDays(1))
                            reportViewModel.WaitingTime = string.Format("{0:00}:{1:00}:{2:00}", waitingTime.Value.Hours, waitingTime.Value.Minutes, waitingTime.Value.Seconds);
                        else
                            reportViewModel.WaitingTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", waitingTime.Value.Days, waitingTime.Value.Hours, waitingTime.Value.Minutes, waitingTime.Value.Seconds);
                    }
                    TimeSpan? operationTime;
                    if (!ticket.IsPrinted)
                        reportViewModel.AverageOperationTime = "Not Printed - " + ticket.TicketNote;
                    else if (ticket.CallingTime == null && ticket.IsPrinted)
                        reportViewModel.AverageOperationTime = "Not Called - " + ticket.TicketNote;
                    else if (ticket.CallingTime != null && ticket.EndTime == null && ticket.IsPrinted)
                        reportViewModel.AverageOperationTime = "Not Ended - " + ticket.TicketNote;
                    else
                    {
                        // This value is the single ticket's service duration, end minus call,
                        // formatted with the same under-one-day and day-prefixed rules as the
                        // waiting time.
                        operationTime = ticket.EndTime - ticket.CallingTime;
                        if (operationTime < TimeSpan.FromDays(1))
                            reportViewModel.AverageOperationTime = string.Format("{0:00}:{1:00}:{2:00}", operationTime.Value.Hours, operationTime.Value.Minutes, operationTime.Value.Seconds);
                        else
                            reportViewModel.AverageOperationTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", operationTime.Value.Days, operationTime.Value.Hours, operationTime.Value.Minutes, operationTime.Value.Seconds);
                    }
                    TimeSpan? processTime;
                    if (!ticket.IsPrinted)
                        reportViewModel.AverageProcessTime = "Not Printed - " + ticket.TicketNote;
                    else if (ticket.CallingTime == null && ticket.IsPrinted)
                        reportViewModel.AverageProcessTime = "Not Called - " + ticket.TicketNote;
                    else if (ticket.CallingTime != null && ticket.EndTime == null && ticket.IsPrinted)
                        reportViewModel.AverageProcessTime = "Not Ended - " + ticket.TicketNote;
                    else
                    {
                        // Process time covers the whole visit, end minus print, so it equals the
                        // waiting time plus the operation time for the same ticket.
                        processTime = ticket.EndTime - ticket.PrintTime;
                        if (processTime < TimeSpan.FromDays(1))
                            reportViewModel.AverageProcessTime = string.Format("{0:00}:{1:00}:{2:00}", processTime.Value.Hours, processTime.Value.Minutes, processTime.Value.Seconds);
                        else
                            reportViewModel.AverageProcessTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", processTime.Value.Days, processTime.Value.Hours, processTime.Value.Minutes, processTime.Value.Seconds);
                    }

                    // The ID is copied into a local so the query expressions below compare against
                    // a plain value.
                    var ticketId = viewModel.Tickets[index].TicketID;
                    // This is a deferred query, so both Count and the foreach send their own
                    // request to the database.
                    var transfersFromOtherTerminals = Entities.qmTransfer.Where(transfer => transfer.TicketID == ticketId);
                    if (transfersFromOtherTerminals.Count() > 0)
                    {
                        foreach (var transfer in transfersFromOtherTerminals)
                        {
                            var terminalId = transfer.TerminalID;
                            // TerminalID holds the terminal number looked up from the transfer's
                            // TerminalID, while Name is built from the transfer's own terminal
                            // navigation. SingleOrDefault expects at most one matching terminal
                            // row.
                            var journey = new CustomerJourneyDTO()
                            {
                                TerminalID = Entities.qmTerminal.SingleOrDefault(terminal => terminal.TerminalID == terminalId).TerminalNumber,
                                TransferedTerminalID = transfer.TransferTerminalID,
                                TicketID = transfer.TicketID,
                                FirstCallTime = transfer.FirstCallTime,
                                TransferTime = transfer.TransferTime,
                                TransferCalled = transfer.TransferCalled,
                                TransferCallTime = transfer.TransferCallTime,
                                JourneyType = JourneyType.Transfer,
                                Name = string.Format("{0} / {1}", transfer.qmTerminal.TerminalNumber, transfer.qmTerminal.TerminalName)
                            };

                            reportViewModel.JourneyDTO.Add(journey);
                        }
                    }
                    var transfersFromOtherSegments = Entities.qmTransferService.Where(transfer => transfer.TicketID == ticketId);
                    if (transfersFromOtherSegments.Count() > 0)
                    {
                        foreach (var transfer in transfersFromOtherSegments)
                        {
                            var terminalId = transfer.TerminalID;
                            // The segment is looked up by the target segment of the transfer, and
                            // its service name becomes the journey's name.
                            var segment = Entities.qmSegment.SingleOrDefault(s => s.SegmentID == transfer.TransferSegmentID);
                            var journey = new CustomerJourneyDTO()
                            {
                                TicketID = transfer.TicketID,
                                TerminalID = Entities.qmTerminal.SingleOrDefault(terminal => terminal.TerminalID == terminalId).TerminalNumber,
                                TransferSegmentID = transfer.TransferSegmentID,
                                FirstCallTime = transfer.FirstCallTime,
                                TransferTime = transfer.TransferTime,
                                TransferCalled = transfer.TransferCalled,
                                TransferCallTime = transfer.TransferCallTime,
                                CalledTerminalID = transfer.CalledTerminalID,
                                JourneyType = JourneyType.ServiceTransfer,
                                Name = segment.qmService.ServiceName != null ? segment.qmService.ServiceName : "",
                            };

                            reportViewModel.JourneyDTO.Add(journey);
                        }
                    }
                    // Only history rows marked as called and having both a start and an end time
                    // become park entries.
                    var parkes = Entities.qmTicketHistory.Where(park => park.TicketID == ticketId && park.ActionTime != null && park.ActionEndTime != null && park.IsCalled != null && park.IsCalled == true);
                    if (parkes.Count() > 0)
                    {
                        foreach (var park in parkes)
                        {
                            var terminalId = park.TerminalID;
                            var journey = new CustomerJourneyDTO()
                            {
                                TicketID = park.TicketID,
                                TerminalID = Entities.qmTerminal.SingleOrDefault(terminal => terminal.TerminalID == terminalId).TerminalNumber,
                                TransferTime = TimeSpan.Parse(String.Format("{0}:{1}:{2}", park.ActionTime.Hour, park.ActionTime.Minute, park.ActionTime.Second)),
                                TransferCallTime = TimeSpan.Parse(String.Format("{0}:{1}:{2}", park.ActionEndTime.Value.Hour, park.ActionEndTime.Value.Minute, park.ActionEndTime.Value.Second)),
                                JourneyType = JourneyType.Park
                            };

                            reportViewModel.JourneyDTO.Add(journey);
                        }
                    }
                    // Transfers, service transfers and parks are merged into one list in ascending
                    // TransferTime order.
                    reportViewModel.JourneyDTO = reportViewModel.JourneyDTO.OrderBy(journey => journey.TransferTime).ToList();

                    // One child model is added per ticket, in the same order as the Tickets list.
                    viewModel.ReportProperties.Add(reportViewModel);
                }
                // The requesting user comes from the "MagicUser" session value. A missing value
                // converts to 0.
                viewModel.Log.UserID = Convert.ToInt32(HttpContext.Session["MagicUser"]);
                // The report row is matched by name, and SingleOrDefault expects at most one
                // report with that name.
                viewModel.Log.ReportID = Entities.qmReport.SingleOrDefault(report => report.ReportName == viewModel.ReportName).ReportID;
                viewModel.Log.RequestTime = DateTime.Now;
                Entities.qmReportLog.Add(viewModel.Log);
                // The log entity is marked as added so that SaveChanges inserts it as a new row.
                Entities.Entry(viewModel.Log).State = System.Data.Entity.EntityState.Added;
                // The log is saved before the view is returned, so a failed insert stops the page
                // from rendering.
                Entities.SaveChanges();
                return View(viewModel);
            }
        }
    }
}
