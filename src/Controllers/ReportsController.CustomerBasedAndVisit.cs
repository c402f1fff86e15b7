/*
 * Two report actions that take a ReportViewModel handed over in TempData and build report rows
 * from ticket data. Each one loads completed tickets printed in the model's date range for every
 * checked branch, fills ReportProperties with one ReportViewModel per row, saves a report log
 * entry and renders the view. CustomerBased makes one row per customer, with a visit count and the
 * minimum, maximum and average waiting, service and total times. CustomerVisit makes one row per
 * ticket and filters the rows by a case-insensitive name search. Both actions append to the
 * model's existing Tickets, ReportProperties and Log objects, so the model must arrive with these
 * already created.
 */
namespace Dorrabex.EvneNo.Web.Controllers
{
    using Dorrabex.EvneNo.Web.Domain.Viewmodels;
    using Dorrabex.EvneNo.Web.Models;
    using Microsoft.Reporting.WebForms;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web.Mvc;

    public partial class ReportsController : BaseController
    {
        /// <summary>
        /// Builds the per-customer time statistics report. It returns a redirect to Index when no
        /// model is waiting in TempData.
        /// </summary>
        public ActionResult CustomerBased()
        {
            using (var evneNoEntities = new EvneNoEntities())
            {
                // TempData is meant to be read once. After this request it is cleared, so
                // reloading the page finds null and redirects.
                ReportViewModel viewModel = (ReportViewModel)TempData["Model"];
                if (viewModel == null)
                {
                    return RedirectToAction("Index");
                }

                foreach (var branch in viewModel.UserBranches)
                {
                    if (branch.Checked)
                    {
                        // Both date bounds are inclusive. Requiring print, calling and end stamps
                        // keeps only tickets that were called and finished. The query runs when
                        // AddRange enumerates it, so there is one database query per checked
                        // branch.
                        var ticketQuery = from ticket in evneNoEntities.qmTicket
                                          where ticket.PrintTime >= viewModel.StartDate
                                          && ticket.PrintTime <= viewModel.FinishDate
                                          && ticket.CallingTime != null
                                          && ticket.PrintTime != null
                                          && ticket.EndTime != null
                                          && ticket.BranchID == branch.Id
                                          orderby ticket.TicketID
                                          select ticket;

                        // Tickets from all checked branches go into one list. They are in branch
                        // order, and in TicketID order within each branch.
                        viewModel.Tickets.AddRange(ticketQuery);
                    }
                }

                // Holds the customer IDs that already have a row, so a customer with many tickets
                // still gets exactly one row. Rows come out in order of each customer's first
                // ticket.
                var customerList = new List<int>();
                foreach (var ticketInfo in viewModel.Tickets)
                {
                    // A null CustomerID becomes 0 through GetValueOrDefault. The later checks then
                    // skip both null and zero IDs, so anonymous tickets never produce a row.
                    if (!customerList.Contains(ticketInfo.CustomerID.GetValueOrDefault()) && ticketInfo.CustomerID != null && ticketInfo.CustomerID != 0)
                    {
                        ReportViewModel reportItem = new ReportViewModel();
                        var customerId = ticketInfo.CustomerID;
                        customerList.Add(ticketInfo.CustomerID.GetValueOrDefault());

                        // This runs one lookup per distinct customer, not per ticket.
                        var customerInfo = evneNoEntities.qmCustomer
                            .SingleOrDefault(cstmr => cstmr.CustomerID == customerId);

                        reportItem.Name = customerInfo.Name;
                        reportItem.Surname = customerInfo.Surname;

                        // Only tickets without an AppointmentID count as visits, across all
                        // selected branches. A customer whose tickets all have appointments still
                        // gets a row, with TotalVisit "0" and empty time statistics.
                        var totalVisit = viewModel.Tickets.Count(ticket =>
                            ticket.CustomerID == customerId
                            && ticket.AppointmentID == null);

                        reportItem.TotalVisit = totalVisit.ToString();

                        // The lists keep each visit's span for the minimum and maximum. The
                        // cumulative sums are later divided into averages.
                        var waitingList = new List<TimeSpan>();
                        var waitingCumulative = new TimeSpan();

                        var operationList = new List<TimeSpan>();
                        var operationCumulative = new TimeSpan();

                        var processList = new List<TimeSpan>();
                        var processCumulative = new TimeSpan();

                        // Each ticket counted as a visit adds one waiting, one service and one total
                        // span to the lists and to the running sums.
                        foreach (var app in viewModel.Tickets.Where(ticket => ticket.CustomerID == customerId && ticket.AppointmentID == null))
                        {
                            // Each stamp keeps its date and whole seconds. For example, printed
                            // 09:58:30 and called 10:05:10 gives a waiting time of 00:06:40.
                            TimeSpan printTime = new TimeSpan(app.PrintTime.Date.Ticks) + new TimeSpan(app.PrintTime.Hour, app.PrintTime.Minute, app.PrintTime.Second);
                            // The query only loads tickets whose CallingTime and EndTime are set,
                            // so .Value always has a value here.
                            TimeSpan callingTime = new TimeSpan(app.CallingTime.Value.Date.Ticks) + new TimeSpan(app.CallingTime.Value.Hour, app.CallingTime.Value.Minute, app.CallingTime.Value.Second);
                            TimeSpan endTime = new TimeSpan(app.EndTime.Value.Date.Ticks) + new TimeSpan(app.EndTime.Value.Hour, app.EndTime.Value.Minute, app.EndTime.Value.Second);

                            // Waiting time runs from printing to calling.
                            TimeSpan waitingTime = new TimeSpan(callingTime.Ticks - printTime.Ticks);
                            waitingList.Add(waitingTime);
                            waitingCumulative += waitingTime;

                            // Service time runs from calling to ending.
                            TimeSpan operationTime = new TimeSpan(endTime.Ticks - callingTime.Ticks);
                            operationList.Add(operationTime);
                            operationCumulative += operationTime;

                            // Total time runs from printing to ending, so it equals waiting plus
                            // service for each ticket. For example, printed 09:58:30, called
                            // 10:05:10 and ended 10:12:00 gives 00:06:40 + 00:06:50 = 00:13:30.
                            TimeSpan processTime = new TimeSpan(endTime.Ticks - printTime.Ticks);
                            processList.Add(processTime);
                            processCumulative += processTime;
                        }

                        // This guard avoids dividing by zero when a customer has no counted
                        // visits. In that case the sums are empty and the averages show 00:00:00.
                        if (totalVisit > 0)
                        {
                            // Integer tick division truncates the average. For example, a sum of
                            // 00:10:01 over 3 visits is 200.33 seconds, which shows as 00:03:20.
                            waitingCumulative = new TimeSpan(waitingCumulative.Ticks / totalVisit);
                            operationCumulative = new TimeSpan(operationCumulative.Ticks / totalVisit);
                            processCumulative = new TimeSpan(processCumulative.Ticks / totalVisit);
                        }

                        // Spans longer than one day are shown as dd:hh:mm:ss, and all others as
                        // hh:mm:ss. For example, 1 day 2 h 3 min 4 s becomes "01:02:03:04", and 2
                        // h 3 min 4 s becomes "02:03:04". With no visits, the list is empty and
                        // MinWaitingTime is left unset.
                        if (waitingList.Count > 0)
                            if (waitingList.Min() > TimeSpan.FromDays(1))
                                reportItem.MinWaitingTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}",
                                    waitingList.Min().Days,
                                    waitingList.Min().Hours,
                                    waitingList.Min().Minutes,
                                    waitingList.Min().Seconds);
                            else
                                reportItem.MinWaitingTime = string.Format("{0:00}:{1:00}:{2:00}",
                                    waitingList.Min().Hours,
                                    waitingList.Min().Minutes,
                                    waitingList.Min().Seconds);

                        // Without braces, the else belongs to the inner if. So an empty list
                        // assigns nothing, rather than taking the hh:mm:ss branch.
                        if (waitingList.Count > 0)
                            if (waitingList.Max() > TimeSpan.FromDays(1))
                                reportItem.MaxWaitingTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}",
                                    waitingList.Max().Days,
                                    waitingList.Max().Hours,
                                    waitingList.Max().Minutes,
                                    waitingList.Max().Seconds);
                            else
                                reportItem.MaxWaitingTime = string.Format("{0:00}:{1:00}:{2:00}",
                                    waitingList.Max().Hours,
                                    waitingList.Max().Minutes,
                                    waitingList.Max().Seconds);

                        // Unlike the minimum and maximum, the average is always assigned. With no
                        // visits it is still zero and shows as "00:00:00".
                        if (waitingCumulative > TimeSpan.FromDays(1))
                        {
                            reportItem.AverageWaitingTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}",
                                waitingCumulative.Days,
                                waitingCumulative.Hours,
                                waitingCumulative.Minutes,
                                waitingCumulative.Seconds);
                        }
                        else
                        {
                            reportItem.AverageWaitingTime = string.Format("{0:00}:{1:00}:{2:00}",
                                waitingCumulative.Hours,
                                waitingCumulative.Minutes,
                                waitingCumulative.Seconds);
                        }

                        // Service-time minimum uses the same empty-list and one-day formatting
                        // rules as the waiting time.
                        if (operationList.Count > 0)
                            if (operationList.Min() > TimeSpan.FromDays(1))
                                reportItem.MinOperationTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}",
                                    operationList.Min().Days,
                                    operationList.Min().Hours,
                                    operationList.Min().Minutes,
                                    operationList.Min().Seconds);
                            else
                                reportItem.MinOperationTime = string.Format("{0:00}:{1:00}:{2:00}",
                                    operationList.Min().Hours,
                                    operationList.Min().Minutes,
                                    operationList.Min().Seconds);

                        // Service-time maximum follows the same rules and stays unset when there
                        // were no visits.
                        if (operationList.Count > 0)
                            if (operationList.Max() > TimeSpan.FromDays(1))
                                reportItem.MaxOperationTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}",
                                    operationList.Max().Days,
                                    operationList.Max().Hours,
                                    operationList.Max().Minutes,
                                    operationList.Max().Seconds);
                            else
                                reportItem.MaxOperationTime = string.Format("{0:00}:{1:00}:{2:00}",
                                    operationList.Max().Hours,
                                    operationList.Max().Minutes,
                                    operationList.Max().Seconds);

                        // The service-time average is always written, as "00:00:00" when there are
                        // no visits.
                        if (operationCumulative > TimeSpan.FromDays(1))
                        {
                            reportItem.AverageOperationTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}",
                                operationCumulative.Days,
                                operationCumulative.Hours,
                                operationCumulative.Minutes,
                                operationCumulative.Seconds);
                        }
                        else
                        {
                            reportItem.AverageOperationTime = string.Format("{0:00}:{1:00}:{2:00}",
                                operationCumulative.Hours,
                                operationCumulative.Minutes,
                                operationCumulative.Seconds);
                        }

                        // Total-time minimum follows the same pattern as the waiting and service
                        // blocks.
                        if (processList.Count > 0)
                            if (processList.Min() > TimeSpan.FromDays(1))
                                reportItem.MinProcessTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}",
                                    processList.Min().Days,
                                    processList.Min().Hours,
                                    processList.Min().Minutes,
                                    processList.Min().Seconds);
                            else
                                reportItem.MinProcessTime = string.Format("{0:00}:{1:00}:{2:00}",
                                    processList.Min().Hours,
                                    processList.Min().Minutes,
                                    processList.Min().Seconds);

                        // Total-time maximum, with the else again bound to the inner if.
                        if (processList.Count > 0)
                            if (processList.Max() > TimeSpan.FromDays(1))
                                reportItem.MaxProcessTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}",
                                    processList.Max().Days,
                                    processList.Max().Hours,
                                    processList.Max().Minutes,
                                    processList.Max().Seconds);
                            else
                                reportItem.MaxProcessTime = string.Format("{0:00}:{1:00}:{2:00}",
                                    processList.Max().Hours,
                                    processList.Max().Minutes,
                                    processList.Max().Seconds);

                        // The total-time average is always written, even for zero visits.
                        if (processCumulative > TimeSpan.FromDays(1))
                        {
                            reportItem.AverageProcessTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}",
                                processCumulative.Days,
                                processCumulative.Hours,
                                processCumulative.Minutes,
                                processCumulative.Seconds);
                        }
                        else
                        {
                            reportItem.AverageProcessTime = string.Format("{0:00}:{1:00}:{2:00}",
                                processCumulative.Hours,
                                processCumulative.Minutes,
                                processCumulative.Seconds);
                        }

                        // Exactly one row is added per distinct non-zero customer ID found among
                        // the loaded tickets.
                        viewModel.ReportProperties.Add(reportItem);
                    }
                }

                // The user ID comes from the session value. Convert.ToInt32 turns a missing (null)
                // value into 0.
                viewModel.Log.UserID = Convert.ToInt32(Session["MagicUser"]);
                // The report's ID is looked up by the name carried in the model, so that name must
                // match a qmReport row.
                viewModel.Log.ReportID = evneNoEntities.qmReport
                    .SingleOrDefault(report => report.ReportName == viewModel.ReportName)
                    .ReportID;
                // DateTime.Now records the server's local time of the request.
                viewModel.Log.RequestTime = DateTime.Now;
                evneNoEntities.qmReportLog.Add(viewModel.Log);
                evneNoEntities.Entry(viewModel.Log).State = System.Data.Entity.EntityState.Added;
                // This saves one log row every time the report is produced, before the view is
                // returned.
                evneNoEntities.SaveChanges();

                // The view gets the same model, with Tickets and ReportProperties now filled.
                return View(viewModel);
            }
        }

        /// <summary>
        /// Lists individual customer visits, optionally narrowed by a name search. Like
        /// CustomerBased, it redirects to Index when TempData holds no model.
        /// </summary>
        public ActionResult CustomerVisit()
        {
            using (var evneNoEntities = new EvneNoEntities())
            {
                ReportViewModel viewModel = (ReportViewModel)TempData["Model"];
                if (viewModel == null)
                {
                    return RedirectToAction("Index");
                }

                foreach (var branch in viewModel.UserBranches)
                {
                    if (branch.Checked)
                    {
                        // Unlike CustomerBased, the customer filter is inside the query, so every
                        // loaded ticket has a positive CustomerID. Appointment tickets are not
                        // excluded here.
                        var ticketQuery = from ticket in evneNoEntities.qmTicket
                                          where ticket.PrintTime >= viewModel.StartDate
                                           && ticket.PrintTime <= viewModel.FinishDate
                                           && ticket.CallingTime != null
                                           && ticket.PrintTime != null
                                           && ticket.BranchID == branch.Id
                                           && ticket.CustomerID != null
                                           && ticket.CustomerID > 0
                                           && ticket.EndTime != null
                                          orderby ticket.TicketID
                                          select ticket;

                        viewModel.Tickets.AddRange(ticketQuery);
                    }
                }

                // Each ticket becomes its own row, so a customer with three visits appears three
                // times. The customer record is fetched again for each ticket.
                foreach (var customer in viewModel.Tickets)
                {
                    var temp = evneNoEntities.qmCustomer
                        .SingleOrDefault(cust => cust.CustomerID == customer.CustomerID);

                    // The search is made against "Name Surname" in lower case, so a key can match
                    // across the space between the two parts.
                    var tempName = (temp.Name + " " + temp.Surname).ToLower();
                    // An empty search string makes Contains return true, so every ticket matches
                    // when no key was given.
                    var searchString = "";
                    if (!string.IsNullOrEmpty(viewModel.SearchKey))
                    {
                        searchString = viewModel.SearchKey.ToLower();
                    }

                    // For example, a key of "LI" becomes "li" and matches any full name containing
                    // "li" anywhere, in the first name or the surname.
                    if (tempName.Contains(searchString) ||
                        tempName == searchString ||
                        string.IsNullOrEmpty(viewModel.SearchKey))
                    {
                        ReportViewModel reportItem = new ReportViewModel();
                        reportItem.Name = temp.Name;
                        reportItem.Surname = temp.Surname;
                        // These read the ticket's related branch, service and segment records
                        // while the context is still open.
                        reportItem.BranchName = customer.qmBranch.BranchName;
                        reportItem.ServiceName = customer.qmService.ServiceName;
                        reportItem.SegmentName = customer.qmSegment.SegmentName;
                        // The prefix and number are joined with a space, so prefix "A" and number
                        // 12 give "A 12".
                        reportItem.TicketNumber = customer.TicketPrefix + " " + customer.TicketNumber.ToString();
                        // Only the date part of the print time is shown, in the current culture's
                        // short date format.
                        reportItem.VisitDate = customer.PrintTime.ToShortDateString();

                        viewModel.ReportProperties.Add(reportItem);
                    }
                }

                // Logging works the same way as in CustomerBased: session user, report ID looked
                // up by name, and the local request time.
                viewModel.Log.UserID = Convert.ToInt32(Session["MagicUser"]);
                viewModel.Log.ReportID = evneNoEntities.qmReport
                    .SingleOrDefault(report => report.ReportName == viewModel.ReportName)
                    .ReportID;
                viewModel.Log.RequestTime = DateTime.Now;
                evneNoEntities.qmReportLog.Add(viewModel.Log);
                evneNoEntities.Entry(viewModel.Log).State = System.Data.Entity.EntityState.Added;
                // One log row is saved for each request that reaches this point.
                evneNoEntities.SaveChanges();
                // The view gets the model with one ReportProperties row per matching ticket.
                return View(viewModel);
            }
        }
    }
}
