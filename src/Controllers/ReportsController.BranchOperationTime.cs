/*
 * Builds the branch operation time report from the report settings an earlier request left in
 * TempData. It loads the finished tickets of each checked branch within the chosen print-time
 * window, then gives every branch a row with its ticket count and its shortest, longest and
 * average span from call to end. Spans are shown as hh:mm:ss, or as dd:hh:mm:ss once they reach a
 * day. A log entry for the request is saved before the view is returned.
 */
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Microsoft.Reporting.WebForms;
using System.Web.Mvc;
using System.Web.UI.WebControls;
using OfficeOpenXml;
using OfficeOpenXml.Table;
using OfficeOpenXml.Style;
using System.Data.Entity;
using System.Dynamic;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public partial class ReportsController : BaseController
    {
        //Branch operation time
        public ActionResult BranchOperationTime()
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // Reading TempData marks the entry for removal at the end of this request, so a
                // reload finds no model and goes back to Index.
                var viewModel = (ReportViewModel)TempData["Model"];
                if (viewModel == null)
                {
                    return RedirectToAction("Index");
                }

                foreach (var branch in viewModel.UserBranches)
                {
                    // Only checked branches are queried. A ticket counts when it was printed
                    // between StartDate and FinishDate inclusive, has both a calling time and an
                    // end time, and carries neither cancellation note. Results are appended in
                    // TicketID order, so Tickets holds the tickets of all checked branches
                    // together and is split again by BranchID below.
                    if (branch.Checked == true)
                        viewModel.Tickets.AddRange(db.qmTicket.Where(ticket => ticket.PrintTime >= viewModel.StartDate && ticket.PrintTime <= viewModel.FinishDate && ticket.PrintTime != null && ticket.EndTime != null && ticket.TicketNote != "CANCELLED BY SYSTEM" && ticket.BranchID == branch.Id && ticket.CallingTime != null && ticket.PrintTime >= viewModel.StartDate && ticket.PrintTime <= viewModel.FinishDate && ticket.PrintTime != null && ticket.EndTime != null && ticket.TicketNote != "CANCELLED BY APPOINTMENT SERVICE" && ticket.BranchID == branch.Id && ticket.CallingTime != null).OrderBy(ticket => ticket.TicketID));
                }
                // Every branch gets a row, checked or not; a branch with no tickets in Tickets
                // falls to the zero case further down.
                for (int i = 0; i < viewModel.UserBranches.Count; i++)
                {
                    ReportViewModel reportProperty = new ReportViewModel();
                    var branch = viewModel.UserBranches[i];
                    reportProperty.BranchName = branch.Name;
                    // This count is the divisor for the average. It comes from the same branch
                    // filter as the loop below, so it always equals operationTimes.Count.
                    var totalCount = viewModel.Tickets.Count(ticket => ticket.BranchID == branch.Id);
                    reportProperty.TotalTicket = totalCount.ToString();
                    List<TimeSpan> operationTimes = new List<TimeSpan>();
                    TimeSpan totalOperationTime = new TimeSpan();
                    foreach (var ticket in viewModel.Tickets.Where(ticket => ticket.BranchID == branch.Id))
                    {
                        // The date is kept with the time, to the whole second. For example,
                        // called at 09:15:30 and ended at 09:27:10 gives 00:11:40, and a ticket
                        // that ends after midnight still gets its true span.
                        TimeSpan callingTime = new TimeSpan(ticket.CallingTime.Value.Date.Ticks) + new TimeSpan(ticket.CallingTime.Value.Hour, ticket.CallingTime.Value.Minute, ticket.CallingTime.Value.Second);
                        TimeSpan endTime = new TimeSpan(ticket.EndTime.Value.Date.Ticks) + new TimeSpan(ticket.EndTime.Value.Hour, ticket.EndTime.Value.Minute, ticket.EndTime.Value.Second);
                        TimeSpan operationTime = new TimeSpan(endTime.Ticks - callingTime.Ticks);
                        operationTimes.Add(operationTime);
                        // The running total is divided by the count after the loop. For example,
                        // spans of 00:11:40 and 00:08:20 sum to 00:20:00 and average 00:10:00; any
                        // ticks left over from the integer division are dropped.
                        totalOperationTime = totalOperationTime + operationTime;
                    }
                    //Average Time
                    if (totalCount > 0)
                        totalOperationTime = new TimeSpan(totalOperationTime.Ticks / totalCount);
                    else
                        totalOperationTime = new TimeSpan(0);
                    //Min Time
                    if (operationTimes.Count > 0)
                    {
                        // A span under a day prints as hh:mm:ss, and a span of a day or more gains
                        // a leading day field, so 1 day 2 h 3 min 4 s prints as 01:02:03:04.
                        if (operationTimes.Min() < TimeSpan.FromDays(1))
                        {
                            reportProperty.MinOperationTime = string.Format("{0:00}:{1:00}:{2:00}", operationTimes.Min().Hours, operationTimes.Min().Minutes, operationTimes.Min().Seconds);
                        }
                        else
                        {
                            reportProperty.MinOperationTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", operationTimes.Min().Days, operationTimes.Min().Hours, operationTimes.Min().Minutes, operationTimes.Min().Seconds);
                        }
                        //Max Time
                        if (operationTimes.Max() < TimeSpan.FromDays(1))
                        {
                            reportProperty.MaxOperationTime = string.Format("{0:00}:{1:00}:{2:00}", operationTimes.Max().Hours, operationTimes.Max().Minutes, operationTimes.Max().Seconds);
                        }
                        else
                        {
                            reportProperty.MaxOperationTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", operationTimes.Max().Days, operationTimes.Max().Hours, operationTimes.Max().Minutes, operationTimes.Max().Seconds);
                        }

                        // The average's form is chosen by the same test on the shortest span, not
                        // on the average itself, so it gets the day field only when every ticket
                        // took a day or more.
                        if(operationTimes.Min() < TimeSpan.FromDays(1))
                            reportProperty.AverageOperationTime = string.Format("{0:00}:{1:00}:{2:00}", totalOperationTime.Hours, totalOperationTime.Minutes, totalOperationTime.Seconds);
                        else
                            reportProperty.AverageOperationTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", totalOperationTime.Days, totalOperationTime.Hours, totalOperationTime.Minutes, totalOperationTime.Seconds);
                    }
                    else
                    {
                        // With no tickets the count is zero, so totalOperationTime was set to zero
                        // above, and all three values print as 00:00:00.
                        reportProperty.MinOperationTime = string.Format("{0:00}:{1:00}:{2:00}", new TimeSpan().Hours, new TimeSpan().Minutes, new TimeSpan().Seconds);
                        reportProperty.MaxOperationTime = string.Format("{0:00}:{1:00}:{2:00}", new TimeSpan().Hours, new TimeSpan().Minutes, new TimeSpan().Seconds);
                        reportProperty.AverageOperationTime = string.Format("{0:00}:{1:00}:{2:00}", totalOperationTime.Hours, totalOperationTime.Minutes, totalOperationTime.Seconds);
                    }
                    viewModel.ReportProperties.Add(reportProperty);
                }

                // Convert.ToInt32 turns a missing session value into 0 for the user id.
                viewModel.Log.UserID = Convert.ToInt32(Session["MagicUser"]);
                // SingleOrDefault throws if two reports share the name. A name with no match gives
                // null, which throws when ReportID is read, and in either case no log row is
                // saved.
                viewModel.Log.ReportID = db.qmReport.SingleOrDefault(report => report.ReportName == viewModel.ReportName).ReportID;
                viewModel.Log.RequestTime = DateTime.Now;
                db.qmReportLog.Add(viewModel.Log);
                db.Entry(viewModel.Log).State = EntityState.Added;
                // The log row is written before the view is returned, so a failed save means the
                // report is not shown.
                db.SaveChanges();
                return View(viewModel);
            }
        }
    }
}
