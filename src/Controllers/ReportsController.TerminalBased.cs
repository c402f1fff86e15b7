/*
 * Builds a per-terminal ticket report for the branches the user checked, using the model another
 * action left in TempData. Finished tickets of each checked branch are gathered into the model's
 * ticket list. Every terminal then gets a row of called, not-called, no-show and total counts,
 * plus its share of all called tickets. The request is logged against the report named in the
 * model before the view is rendered.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using Dorrabex.EvneNo.Web.Models;
using System.Linq;
using Dorrabex.EvneNo.Web.Domain.Viewmodels;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public partial class ReportsController : BaseController
    {
        #region Reports       
     
        public ActionResult TerminalBased()
        {
            using (var context = new EvneNoEntities())
            {
                // TempData is cleared once read, so reloading this page finds no model and sends
                // the user back to Index.
                var viewModel = (ReportViewModel)TempData["Model"];
                if (viewModel == null)
                {
                    return RedirectToAction("Index");
                }

                foreach (var branch in viewModel.UserBranches)
                {
                    if (branch.Checked)
                    {
                        // PrintTime is compared inclusively at both ends, and only finished
                        // tickets are taken, called or not.
                        var tickets = context.qmTicket
                     .Where
                     (
                         ticket => ticket.PrintTime >= viewModel.StartDate && ticket.PrintTime <= viewModel.FinishDate
                         && ticket.PrintTime != null && ticket.EndTime != null && ticket.TicketNote != "CANCELLED BY SYSTEM" && ticket.BranchID == branch.Id

                       && ticket.PrintTime >= viewModel.StartDate && ticket.PrintTime <= viewModel.FinishDate
                         && ticket.PrintTime != null && ticket.EndTime != null && ticket.TicketNote != "CANCELLED BY APPOINTMENT SERVICE" && ticket.BranchID == branch.Id
                     )
                     .OrderBy(ticket => ticket.TicketID);
                        // The query runs here and appends this branch's tickets to what the model
                        // already holds; every count below reads this combined list.
                        viewModel.Tickets.AddRange(tickets);
                    }
                     
                }
              
                // Every terminal gets a row, not only those of checked branches, so the
                // branch-matched counts of terminals in unchecked branches come out as zero.
                var terminals = context.qmTerminal.ToList();
                for (int i = 0; i < terminals.Count; i++)
                {
                    var terminal = terminals[i];
                    var reportProperty = new ReportViewModel();                
                    var terminalId = terminal.TerminalID;
                    reportProperty.TerminalNumber = terminal.TerminalNumber.ToString();
                    reportProperty.TerminalName = terminal.TerminalName;
                    // The called and not-called counts are tied to the terminal's branch. The
                    // not-called count ignores the terminal, so every terminal in one branch shows
                    // the same figure. The no-show and total counts below match on terminal id
                    // alone.
                    reportProperty.CalledTicket = viewModel.Tickets.Count(ticket => ticket.BranchID == terminal.BranchID && ticket.CalledTerminalID == terminalId && ticket.CallingTime != null).ToString();
                    reportProperty.NotCalledTicket = viewModel.Tickets.Count(ticket => ticket.BranchID == terminal.BranchID && ticket.CallingTime == null && ticket.CalledUserID == null && ticket.CalledTerminalID == null).ToString();
                    reportProperty.NoShowTicket = viewModel.Tickets.Count(ticket => ticket.CalledTerminalID == terminalId && ticket.NoShow).ToString();
                    var ticketCount = viewModel.Tickets.Count(ticket => ticket.CalledTerminalID == terminalId);
                    reportProperty.TotalTicket = ticketCount.ToString();
                    decimal totalTicket = ticketCount;
                    // The share is this terminal's tickets over every called ticket collected
                    // from all checked branches, e.g. 3 of 12 gives 25.
                    decimal calledTicketCount = Convert.ToDecimal(viewModel.Tickets.Count(ticket => ticket.CalledTerminalID != null));
                    decimal performance = new decimal(0);
                    if (totalTicket != 0 && calledTicketCount != 0)
                        performance = (totalTicket / calledTicketCount) * 100;
                    // Decimal keeps the scale of the division, so 3 of 12 prints as "25.00 %"; the
                    // checks below trim the digits before " %".
                    reportProperty.PerformancePerc = "" + performance + " %";
                    // A dot at index 1 means a one-digit whole part, which is cut to four
                    // characters: 8.333... becomes "8.33 %". Otherwise five characters are kept:
                    // 33.333... becomes "33.33 %". A zero share stays "0 %".
                    if (reportProperty.PerformancePerc[1].ToString() == "." && performance > 0)
                    {
                        if (reportProperty.PerformancePerc.Length >= 4)
                            reportProperty.PerformancePerc = reportProperty.PerformancePerc.Substring(0, 4) + " %";
                    }
                    else if (performance > 0)
                    {
                        if (reportProperty.PerformancePerc.Length >= 5)
                            reportProperty.PerformancePerc = reportProperty.PerformancePerc.Substring(0, 5) + " %";
                    }

                    viewModel.ReportProperties.Add(reportProperty);
                }

                // Convert.ToInt32 gives 0 when the session holds no user.
                viewModel.Log.UserID = Convert.ToInt32(Session["MagicUser"]);
                // The report row is found by the model's report name; SingleOrDefault throws if
                // several rows share that name.
                viewModel.Log.ReportID =
                    context.qmReport.SingleOrDefault(report => report.ReportName == viewModel.ReportName)
                        .ReportID;
                viewModel.Log.RequestTime = DateTime.Now;
                context.qmReportLog.Add(viewModel.Log);
                context.Entry(viewModel.Log).State = System.Data.Entity.EntityState.Added;
                context.SaveChanges();

                return View(viewModel);
            }
        }
      
        #endregion
    }
}
