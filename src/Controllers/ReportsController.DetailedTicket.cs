/*
 * Builds a per-ticket detail report for the branches the user checked, and records that the report
 * was requested. The action takes a ReportViewModel passed through TempData, validates it, and
 * loads tickets printed in the date range for each checked branch. It turns each ticket into a row
 * model of display strings: names, times, and three durations. Each row is appended to
 * ReportProperties. A qmReportLog entry is then saved in the same context before the view is
 * rendered with the filled model.
 */
using Dorrabex.EvneNo.Web.Constants;
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using Dorrabex.EvneNo.Web.Domain.Validators;
using Dorrabex.EvneNo.Web.Models;
using Microsoft.Reporting.WebForms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public partial class ReportsController : BaseController
    {
        /// <summary>
        /// Requires an earlier request to have stored the report model in TempData under "Model";
        /// the context is disposed when the view result is returned.
        /// </summary>
        public ActionResult DetailedTicket()
        {
            using (EvneNoEntities evneNoEntities = new EvneNoEntities())
            {
                var viewModel = (ReportViewModel)TempData["Model"];
                // With no model to work from, the user is sent back to Index.
                if (viewModel == null)
                {
                    return RedirectToAction("Index");
                }
                // If validation fails, the same model is re-rendered so ModelState errors can
                // show; no tickets are queried and no log is written.
                var validationResult = Validate(viewModel, new ReportValidator(), ModelState);
                if (!validationResult)
                {
                    return View(viewModel);
                }
                // Appends one row of 13 null strings to Data before any tickets are processed.
                viewModel.Data.Add(new string[13]);
                foreach (var branch in viewModel.UserBranches)
                {
                    if (branch.Checked)
                    {
                        // Both date bounds are inclusive. Sorting by TicketID applies within one
                        // branch only, so the combined list is grouped by branch in UserBranches
                        // order.
                        var tickets = evneNoEntities.qmTicket.Where(ticket => ticket.PrintTime >= viewModel.StartDate && ticket.PrintTime <= viewModel.FinishDate && ticket.PrintTime != null && ticket.BranchID == branch.Id).OrderBy(ticket => ticket.TicketID).ToList();
                        viewModel.Tickets.AddRange(tickets);
                    }
                }
                // Every loaded ticket yields exactly one row, even one with missing related
                // entities or times; the missing parts become text markers.
                for (int i = 0; i < viewModel.Tickets.Count; i++)
                {
                    qmTicket ticket = viewModel.Tickets[i];
                    var rprvModel = new ReportViewModel();

                    // The number is shown as prefix, a space, then number, for example prefix "A"
                    // and 12 give "A 12".
                    rprvModel.TicketNumber = string.Format("{0} {1}", ticket.TicketPrefix, ticket.TicketNumber);

                    if (ticket.qmBranch != null)
                        rprvModel.BranchName = ticket.qmBranch.BranchName;

                    if (ticket.qmService != null)
                        rprvModel.ServiceName = ticket.qmService.ServiceName;

                    if (ticket.qmSegment != null)
                        rprvModel.SegmentName = ticket.qmSegment.SegmentName;

                    if (ticket.qmTerminal != null)
                        rprvModel.CalledTerminalName = ticket.qmTerminal.TerminalName;

                    if (ticket.qmTerminal != null)
                        rprvModel.TerminalNumber = ticket.qmTerminal.TerminalNumber.ToString();

                    if (ticket.qmUser != null)
                        rprvModel.CalledUserName = ticket.qmUser.FullName;

                    // Unprinted tickets get "NA" here, while the time columns below show "Not
                    // Printed - " plus the ticket note.
                    if (ticket.IsPrinted)
                        rprvModel.VisitDate = ticket.PrintTime.ToLongDateString();
                    else
                        rprvModel.VisitDate = "NA";

                    if (!ticket.IsPrinted)
                        rprvModel.PrintTime = "Not Printed - " + ticket.TicketNote;
                    else
                        rprvModel.PrintTime = ticket.PrintTime.ToLongTimeString();

                    // The checks run in order: not printed, then printed but never called. Only
                    // after both are ruled out does CallingTime.Value get read.
                    if (!ticket.IsPrinted)
                        rprvModel.CallTime = "Not Printed - " + ticket.TicketNote;
                    else if (ticket.CallingTime == null && ticket.IsPrinted)
                        rprvModel.CallTime = "Not Called - " + ticket.TicketNote;
                    else
                        rprvModel.CallTime = ticket.CallingTime.Value.ToLongTimeString();

                    // The end time goes one step further: a called ticket with no EndTime is
                    // marked "Not Ended". Only a ticket with both times reaches EndTime.Value.
                    if (!ticket.IsPrinted)
                        rprvModel.EndTime = "Not Printed - " + ticket.TicketNote;
                    else if (ticket.CallingTime == null && ticket.IsPrinted)
                        rprvModel.EndTime = "Not Called - " + ticket.TicketNote;
                    else if (ticket.CallingTime != null && ticket.EndTime == null && ticket.IsPrinted)
                        rprvModel.EndTime = "Not Ended - " + ticket.TicketNote;
                    else
                        rprvModel.EndTime = ticket.EndTime.Value.ToLongTimeString();

                    #region WaitingTime
                    // Waiting time is the span from print to call, which needs only CallingTime,
                    // so there is no "Not Ended" case.
                    if (!ticket.IsPrinted)
                        rprvModel.WaitingTime = "Not Printed - " + ticket.TicketNote;
                    else if (ticket.CallingTime == null && ticket.IsPrinted)
                        rprvModel.WaitingTime = "Not Called - " + ticket.TicketNote;
                    else
                    {
                        var span = ticket.CallingTime - ticket.PrintTime;
                        // Spans under one day print as hh:mm:ss, for example 2h 3m 4s gives
                        // "02:03:04". Longer spans add days in front, so 1 day 2h 3m 4s gives
                        // "01:02:03:04".
                        if (span < TimeSpan.FromDays(1))
                        {
                            rprvModel.WaitingTime = string.Format("{0:00}:{1:00}:{2:00}", span.Value.Hours, span.Value.Minutes, span.Value.Seconds);
                        }
                        else
                        {
                            rprvModel.WaitingTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", span.Value.Days, span.Value.Hours, span.Value.Minutes, span.Value.Seconds);
                        }
                    }
                    #endregion

                    #region AverageOperationTime
                    // Service duration is measured from call to end. It uses the same marker order
                    // and the same format rule as the waiting time.
                    if (!ticket.IsPrinted)
                        rprvModel.AverageOperationTime = "Not Printed - " + ticket.TicketNote;
                    else if (ticket.CallingTime == null && ticket.IsPrinted)
                        rprvModel.AverageOperationTime = "Not Called - " + ticket.TicketNote;
                    else if (ticket.CallingTime != null && ticket.EndTime == null && ticket.IsPrinted)
                        rprvModel.AverageOperationTime = "Not Ended - " + ticket.TicketNote;
                    else
                    {
                        var span = ticket.EndTime - ticket.CallingTime;
                        if (span < TimeSpan.FromDays(1))
                        {
                            rprvModel.AverageOperationTime = string.Format("{0:00}:{1:00}:{2:00}", span.Value.Hours, span.Value.Minutes, span.Value.Seconds);
                        }
                        else
                        {
                            rprvModel.AverageOperationTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", span.Value.Days, span.Value.Hours, span.Value.Minutes, span.Value.Seconds);
                        }
                    }

                    #endregion

                    #region AverageProcessTime
                    // Total duration is measured from print to end. It covers both the wait and
                    // the service, so it needs both CallingTime and EndTime.
                    if (!ticket.IsPrinted)
                        rprvModel.AverageProcessTime = "Not Printed - " + ticket.TicketNote;
                    else if (ticket.CallingTime == null && ticket.IsPrinted)
                        rprvModel.AverageProcessTime = "Not Called - " + ticket.TicketNote;
                    else if (ticket.CallingTime != null && ticket.EndTime == null && ticket.IsPrinted)
                        rprvModel.AverageProcessTime = "Not Ended - " + ticket.TicketNote;
                    else
                    {
                        var span = ticket.EndTime - ticket.PrintTime;
                        if (span < TimeSpan.FromDays(1))
                        {
                            rprvModel.AverageProcessTime = string.Format("{0:00}:{1:00}:{2:00}", span.Value.Hours, span.Value.Minutes, span.Value.Seconds);
                        }
                        else
                        {
                            rprvModel.AverageProcessTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", span.Value.Days, span.Value.Hours, span.Value.Minutes, span.Value.Seconds);
                        }
                    }

                    #endregion

                    viewModel.ReportProperties.Add(rprvModel);
                }

                // The user id is read from session key "MagicUser"; Convert.ToInt32 gives 0 when
                // that entry is null.
                viewModel.Log.UserID = Convert.ToInt32(Session["MagicUser"]);
                // The report is found by matching ReportName. SingleOrDefault throws if more than
                // one qmReport row has that name.
                viewModel.Log.ReportID = evneNoEntities.qmReport.Where(report => report.ReportName == viewModel.ReportName).SingleOrDefault().ReportID;
                viewModel.Log.RequestTime = DateTime.Now;
                evneNoEntities.qmReportLog.Add(viewModel.Log);
                evneNoEntities.Entry(viewModel.Log).State = System.Data.Entity.EntityState.Added;

                // The log row is the only change written; the tickets were only read.
                evneNoEntities.SaveChanges();

                return View(viewModel);
            }
        }
    }
}
