/*
 * Builds a journey report for one customer from queue ticket records. The action takes a report
 * view model that an earlier request left in TempData. It collects finished tickets from the
 * checked branches within the date range. Each ticket of the requested customer becomes a visit
 * row with status texts and a list of journey steps, drawn from transfers, service transfers and
 * park history and sorted by time. It then stores a report log entry and renders the view.
 */
using Dorrabex.EvneNo.Web.Domain.Dtos;
using Dorrabex.EvneNo.Web.Domain.Enums;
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
        public ActionResult CustomerJourney()
        {
            // All queries and lazy navigation reads, such as qmBranch and qmTerminal, must run
            // inside this block before the context is disposed.
            using (EvneNoEntities entities = new EvneNoEntities())
            {
                // TempData values are removed once read, so a reload or a direct visit without a
                // stored model ends in the redirect below.
                ReportViewModel viewModel = (ReportViewModel)TempData["Model"];

                if (viewModel == null)
                {
                    return RedirectToAction("Index");
                }

                // Tickets are appended branch by branch and sorted by TicketID only within each
                // branch, so the combined list is not globally ordered.
                foreach (var branch in viewModel.UserBranches)
                {
                    if (branch.Checked == true)
                    {
                        // Keeps tickets printed between StartDate and FinishDate inclusive that
                        // were called, ended and carry a positive customer ID.
                        var tickets = entities.qmTicket.Where(ticket => ticket.PrintTime >= viewModel.StartDate && ticket.PrintTime <= viewModel.FinishDate && ticket.CallingTime != null && ticket.PrintTime != null && ticket.BranchID == branch.Id && ticket.CustomerID != null && ticket.CustomerID > 0 && ticket.EndTime != null).OrderBy(ticket => ticket.TicketID);
                        viewModel.Tickets.AddRange(tickets);
                    }
                }

                // Each ticket costs one customer query. Only tickets whose customer ID equals
                // viewModel.CustomerID produce a visit row.
                for (int i = 0; i < viewModel.Tickets.Count(); i++)
                {
                    int customerId = viewModel.Tickets[i].CustomerID.GetValueOrDefault();
                    var customerQuery = entities.qmCustomer.SingleOrDefault(cust => cust.CustomerID == customerId);

                    var ticket = viewModel.Tickets[i];

                    if (customerQuery.CustomerID == viewModel.CustomerID)
                    {
                        var ticketId = viewModel.Tickets[i].TicketID;
                        var visit = new ReportViewModel();

                        visit.Name = customerQuery.Name;
                        visit.Surname = customerQuery.Surname;
                        // The date uses the current culture's short format, and Start is 24-hour
                        // time, so 14:05:30 gives "14:05".
                        visit.VisitDate = viewModel.Tickets[i].PrintTime.ToShortDateString();
                        // Both terminal fields receive the same called terminal ID as text.
                        visit.TerminalName = viewModel.Tickets[i].CalledTerminalID.ToString();
                        visit.TerminalNumber = viewModel.Tickets[i].CalledTerminalID.ToString();
                        visit.Start = viewModel.Tickets[i].PrintTime.ToString("HH:mm");

                        // An unprinted ticket shows its note in place of a time, for example "Not
                        // Printed - " followed by the note.
                        if (!ticket.IsPrinted)
                            visit.PrintTime = "Not Printed - " + ticket.TicketNote;
                        else
                            visit.PrintTime = ticket.PrintTime.ToLongTimeString();

                        if (viewModel.Tickets[i].EndTime != null)
                            visit.End = viewModel.Tickets[i].EndTime.Value.ToString("HH:mm");

                        visit.BranchName = viewModel.Tickets[i].qmBranch.BranchName;
                        visit.ServiceName = viewModel.Tickets[i].qmService.ServiceName;
                        visit.SegmentName = viewModel.Tickets[i].qmSegment.SegmentName;
                        // Prefix "A" and number 12 give "A 12".
                        visit.TicketNumber = viewModel.Tickets[i].TicketPrefix + " " + viewModel.Tickets[i].TicketNumber.ToString();

                        // Status checks run in this order: not printed, then not called, then not
                        // ended, and only then a time of day.
                        if (!ticket.IsPrinted)
                            visit.CallTime = "Not Printed - " + ticket.TicketNote;
                        else
                        {
                            if (ticket.CallingTime == null && ticket.IsPrinted)
                                visit.CallTime = "Not Called - " + ticket.TicketNote;
                            else
                                visit.CallTime = ticket.CallingTime.Value.ToLongTimeString();
                        }                           

                        // The "Not Ended" text needs a printed, called ticket with no end time.
                        // The query above only admits tickets with both times set.
                        if (!ticket.IsPrinted)
                            visit.EndTime = "Not Printed - " + ticket.TicketNote;
                        else
                        {
                            if (ticket.CallingTime == null && ticket.IsPrinted)
                                visit.EndTime = "Not Called - " + ticket.TicketNote;
                            else
                                if (ticket.CallingTime != null && ticket.EndTime == null && ticket.IsPrinted)
                                    visit.EndTime = "Not Ended - " + ticket.TicketNote;
                                else
                                    visit.EndTime = ticket.EndTime.Value.ToLongTimeString();
                        }                            

                        // Each transfer row becomes a step with the source terminal's number and a
                        // label such as "3 / Desk" built from its terminal navigation.
                        var transfers = entities.qmTransfer.Where(transfer => transfer.TicketID == ticketId);
                        // Count runs one query and the foreach runs a second one against the
                        // database.
                        if (transfers.Count() > 0)
                        {
                            foreach (var transfer in transfers)
                            {
                                var terminalId = transfer.TerminalID;
                                var selectedTransfer = new CustomerJourneyDTO();
                                selectedTransfer.TerminalID = entities.qmTerminal.SingleOrDefault(terminal => terminal.TerminalID == terminalId).TerminalNumber;
                                selectedTransfer.TransferedTerminalID = transfer.TransferTerminalID;
                                selectedTransfer.TicketID = transfer.TicketID;
                                selectedTransfer.FirstCallTime = transfer.FirstCallTime;
                                selectedTransfer.TransferTime = transfer.TransferTime;
                                selectedTransfer.TransferCalled = transfer.TransferCalled;
                                selectedTransfer.TransferCallTime = transfer.TransferCallTime;
                                selectedTransfer.JourneyType = JourneyType.Transfer;
                                selectedTransfer.Name = string.Format("{0} / {1}", transfer.qmTerminal.TerminalNumber, transfer.qmTerminal.TerminalName);
                                visit.JourneyDTO.Add(selectedTransfer);
                            }
                        }

                        // Service transfers are labelled with the service of the target segment. A
                        // null service name becomes an empty string.
                        var serviceSegments = entities.qmTransferService.Where(service => service.TicketID == ticketId);
                        if (serviceSegments.Count() > 0)
                        {
                            foreach (var service in serviceSegments)
                            {
                                // Looks up the target segment so its service name can label the
                                // step.
                                var segment = entities.qmSegment.SingleOrDefault(segm => segm.SegmentID == service.TransferSegmentID);
                                var terminalId = service.TerminalID;

                                var transfer = new CustomerJourneyDTO();
                                transfer.TicketID = service.TicketID;
                                transfer.TerminalID = entities.qmTerminal.SingleOrDefault(terminal => terminal.TerminalID == terminalId).TerminalNumber;
                                transfer.TransferSegmentID = service.TransferSegmentID;
                                transfer.FirstCallTime = service.FirstCallTime;
                                transfer.TransferTime = service.TransferTime;
                                transfer.TransferCalled = service.TransferCalled;
                                transfer.TransferCallTime = service.TransferCallTime;
                                transfer.CalledTerminalID = service.CalledTerminalID;
                                transfer.JourneyType = JourneyType.ServiceTransfer;
                                transfer.Name = segment.qmService.ServiceName ?? "";

                                visit.JourneyDTO.Add(transfer);
                            }
                        }

                        // Only history rows that were called and have both a start and an end time
                        // count as park steps.
                        var parks = entities.qmTicketHistory.Where(park => park.TicketID == ticketId && park.ActionTime != null && park.ActionEndTime != null && park.IsCalled != null && park.IsCalled == true);
                        if (parks.Count() > 0)
                        {
                            foreach (var park in parks)
                            {
                                var terminalId = park.TerminalID;

                                var parkDTO = new CustomerJourneyDTO();
                                parkDTO.TicketID = park.TicketID;
                                parkDTO.TerminalID = entities.qmTerminal.SingleOrDefault(terminal => terminal.TerminalID == terminalId).TerminalNumber;
                                // Rebuilds the time of day from hour, minute and second, which
                                // drops the date and fractions. For example, 09:07:30.5 formats as
                                // "9:7:30" and parses to 09:07:30.
                                parkDTO.TransferTime = TimeSpan.Parse(string.Format("{0}:{1}:{2}", park.ActionTime.Hour, park.ActionTime.Minute, park.ActionTime.Second));
                                // The end of the park takes the slot that transfer steps use for
                                // their call time, so the view can treat all step kinds alike.
                                parkDTO.TransferCallTime = TimeSpan.Parse(string.Format("{0}:{1}:{2}", park.ActionEndTime.Value.Hour, park.ActionEndTime.Value.Minute, park.ActionEndTime.Value.Second));
                                parkDTO.JourneyType = JourneyType.Park;
                                visit.JourneyDTO.Add(parkDTO);
                            }
                        }

                        // The closing label of the journey depends on the ticket's NoShow flag.
                        if (viewModel.Tickets[i].NoShow)
                            visit.NoShowTicket = "End (No Show)";
                        else
                            visit.NoShowTicket = "End";

                        // Sorting by TransferTime interleaves transfers, service transfers and
                        // parks in time order.
                        visit.JourneyDTO = visit.JourneyDTO.OrderBy(journey => journey.TransferTime).ToList();

                        // Rows follow the order of the combined ticket list.
                        viewModel.ReportProperties.Add(visit);
                    }
                }

                // The user ID comes from the session, and Convert.ToInt32 turns a missing value
                // into 0.
                viewModel.Log.UserID = Convert.ToInt32(Session["MagicUser"]);
                // SingleOrDefault throws if more than one report has this name.
                viewModel.Log.ReportID = entities.qmReport.SingleOrDefault(report => report.ReportName == viewModel.ReportName).ReportID;
                viewModel.Log.RequestTime = DateTime.Now;
                entities.qmReportLog.Add(viewModel.Log);
                // The log is written only after every visit row is built, so an exception earlier
                // in the method stores no log entry.
                entities.Entry(viewModel.Log).State = System.Data.Entity.EntityState.Added;
                entities.SaveChanges();

                return View(viewModel);
            }
        }
    }
}
