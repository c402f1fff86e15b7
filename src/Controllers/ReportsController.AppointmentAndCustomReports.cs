/*
 * Builds the appointment ticket report pages and prepares the data for the custom report screens.
 * The two ticket reports take a ReportViewModel that an earlier request left in TempData and
 * validate it. They then collect tickets for each checked branch in the date range and turn each
 * ticket into a row of display strings. Before rendering, they insert a qmReportLog entry.
 * CustomReports lists the stored reports, and CreateGeneric loads lookup tables and wraps them as
 * unchecked checkbox entries for the "Form" view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Dorrabex.EvneNo.Web.Domain.Validators;
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using Dorrabex.EvneNo.Web.Models;
using Microsoft.Reporting.WebForms;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public partial class ReportsController : BaseController
    {
        /// <summary>
        /// Shows tickets that belong to an appointment and were called. With no model in TempData
        /// the user goes back to Index, and a model that fails validation is shown again with its
        /// ModelState errors, without any query or log entry.
        /// </summary>
        public ActionResult ApoointmentReport()
        {
            using var context = new EvneNoEntities();
            // TempData is consumed by this read, so refreshing the page finds no model and
            // redirects.
            var viewModel = (ReportViewModel)TempData["Model"];
            if (viewModel == null) return RedirectToAction("Index");
            var isValid = Validate(viewModel, new ReportValidator(), ModelState);
            if (!isValid) return View(viewModel);
            foreach (var branch in viewModel.UserBranches)
            {
                if (branch.Checked)
                {
                    // Both date bounds are inclusive, and tickets with no CallingTime or no
                    // AppointmentID are left out. The query runs once per checked branch, so rows
                    // come grouped in branch order and sorted by TicketID only within each branch.
                    var tickets = context.qmTicket.Where(
                        ticket => ticket.PrintTime >= viewModel.StartDate &&
                                  ticket.PrintTime <= viewModel.FinishDate &&
                                  ticket.BranchID == branch.Id && ticket.CallingTime != null &&
                                  ticket.PrintTime != null && ticket.BranchID == branch.Id 
                                  && ticket.AppointmentID != null)
                        .OrderBy(ticket => ticket.TicketID).ToList();
                    // Tickets are appended to whatever the Tickets list already holds.
                    viewModel.Tickets.AddRange(tickets);
                }
            }
            
            var count = new List<int>();
            for (var i = 0; i < viewModel.Tickets.Count; i++)
            {
                // Each row reuses ReportViewModel only as a holder for display strings.
                var property = new ReportViewModel();
                var ticket = viewModel.Tickets[i];
            
                // Tickets with no customer keep Name and Surname unset.
                if (ticket.CustomerID != null)
                {
                    var customer = context.qmCustomer.SingleOrDefault(customer => customer.CustomerID == ticket.CustomerID);
                    property.Name = customer.Name;
                    property.Surname = customer.Surname;
                }
                
                // These navigation properties must be read while the context is still open, which
                // holds here because the context is disposed only when the method ends.
                property.ServiceName = ticket.qmService.ServiceName;
                property.SegmentName = ticket.qmSegment.SegmentName;
                // For example, prefix "A" and number 12 give "A 12".
                property.TicketNumber = $"{ticket.TicketPrefix} {ticket.TicketNumber}";
                // Start and End both come from PrintTime: Start holds the long date and End holds
                // the long time of day, each formatted in the current culture.
                property.Start = ticket.PrintTime.ToLongDateString();
                property.End = ticket.PrintTime.ToLongTimeString();
                property.NoShowTicket = ticket.TicketNote;
                viewModel.ReportProperties.Add(property); 
            }
            // The session value goes through Convert.ToInt32, so a missing value becomes 0.
            viewModel.Log.UserID = Convert.ToInt32(Session["MagicUser"]);
            // The report is matched by its name, and SingleOrDefault throws if more than one
            // qmReport row has that name.
            viewModel.Log.ReportID = context.qmReport.SingleOrDefault(report => report.ReportName == viewModel.ReportName).ReportID;
            viewModel.Log.RequestTime = DateTime.Now;
            // The log row is added only after every row is built, so a request that fails earlier
            // writes no log.
            context.qmReportLog.Add(viewModel.Log);
            context.Entry(viewModel.Log).State = System.Data.Entity.EntityState.Added;
            context.SaveChanges();
            return View(viewModel);
        }
        
        /// <summary>
        /// Lists appointment tickets whose note marks them as cancelled by the appointment service.
        /// Each row keeps only the ticket number, the note and the end time.
        /// </summary>
        public ActionResult CancelledAppointmentTickets()
        {
            using var context = new EvneNoEntities();
            var viewModel = (ReportViewModel)TempData["Model"];
            if (viewModel == null) return RedirectToAction("Index");
            var isValid = Validate(viewModel, new ReportValidator(), ModelState);
            if (!isValid) return View(viewModel);
            foreach (var branch in viewModel.UserBranches)
            {
                if (branch.Checked)
                {
                    // The note must match the text exactly. Unlike ApoointmentReport, this query
                    // does not require a CallingTime.
                    var tickets = context.qmTicket.Where(
                        ticket => ticket.PrintTime >= viewModel.StartDate &&
                                  ticket.PrintTime <= viewModel.FinishDate &&
                                  ticket.BranchID == branch.Id && ticket.AppointmentID != null && ticket.TicketNote == "CANCELLED BY APPOINTMENT SERVICE")
                        .OrderBy(ticket => ticket.TicketID).ToList();
                    viewModel.Tickets.AddRange(tickets);
                }
            }
            var count = new List<int>();
            foreach (var ticket in viewModel.Tickets)
            {
                var property = new ReportViewModel();
                property.TicketNumber = $"{ticket.TicketPrefix} {ticket.TicketNumber}";
                property.NoShowTicket = ticket.TicketNote;
                // The end time is shown as plain ToString text.
                property.EndTime = ticket.EndTime.ToString();
                viewModel.ReportProperties.Add(property); 
            }
            viewModel.Log.UserID = Convert.ToInt32(Session["MagicUser"]);
            viewModel.Log.ReportID = context.qmReport.SingleOrDefault(report => report.ReportName == viewModel.ReportName).ReportID;
            viewModel.Log.RequestTime = DateTime.Now;
            context.qmReportLog.Add(viewModel.Log);
            context.Entry(viewModel.Log).State = System.Data.Entity.EntityState.Added;
            context.SaveChanges();
            return View(viewModel);
        }
        
        public ActionResult CustomReports()
        {
            using var context = new EvneNoEntities();
            var userId = Convert.ToInt32(Session["MagicUser"]);
            var viewModel = new GenericReportViewModel();
            // Loads every qmReport row for the list view, with no filter by user.
            viewModel.Reports = context.qmReport.ToList();

            return View("CustomReports", viewModel);
        }

        /// <summary>
        /// Fills GenericReportViewModel with full lookup lists and checkbox entries, so the form
        /// can offer each appointment, branch, service, segment, terminal and macro as a choice.
        /// </summary>
        public ActionResult CreateGeneric()
        {
            using var context = new EvneNoEntities();
            var viewModel = new GenericReportViewModel();
            var userId = Convert.ToInt32(Session["MagicUser"]);
            // The user found from the session id limits which branches the form offers.
            var user = context.qmUser.SingleOrDefault(usr => usr.UserID == userId);
            viewModel.Appointments = context.qmAppointment.ToList();
            viewModel.Branches = context.qmBranch.ToList();
            viewModel.Customers = context.qmCustomer.ToList();
            viewModel.Services = context.qmService.ToList();
            viewModel.Segments = context.qmSegment.ToList();
            viewModel.Terminals = context.qmTerminal.ToList();
            viewModel.Users = context.qmUser.ToList();
            viewModel.Macros = context.qmMacro.ToList();

            // Every checkbox starts unchecked and carries the entity key as its Id.
            var tempAppointments = viewModel.Appointments.Select(appointment => new {appointment.AppointmentID, appointment.ApointmentName, Checked = false}).ToList();
            for (var i = 0; i < tempAppointments.Count; i++)
            {
                viewModel.AppointmentBoxes.Add(new CheckBoxViewModel { Id = tempAppointments[i].AppointmentID, Name = tempAppointments[i].ApointmentName, Checked = tempAppointments[i].Checked});
            }
            
            // Branch boxes use only the branches linked to this user through qmUserBranch, not the
            // full Branches list loaded above.
            var tempBranches = context.qmUserBranch.Where(branch => branch.UserID == user.UserID)
                .Select(branch => new {branch.BranchID, branch.qmBranch.BranchName, Checked = false}).ToList();
            for (var i = 0; i < tempBranches.Count; i++)
            {
                viewModel.BranchBoxes.Add(new CheckBoxViewModel { Id = tempBranches[i].BranchID, Name = tempBranches[i].BranchName, Checked = tempBranches[i].Checked});
            }
            
            var tempServices = viewModel.Services.Select(service => new {service.ServiceID, service.ServiceName, Checked = false}).ToList();
            for (var i = 0; i < tempServices.Count; i++)
            {
                viewModel.ServiceBoxes.Add(new CheckBoxViewModel { Id = tempServices[i].ServiceID, Name = tempServices[i].ServiceName, Checked = tempServices[i].Checked});
            }
            
            var tempSegments = viewModel.Segments.Select(segment => new {segment.SegmentID, segment.SegmentName, Checked = false}).ToList();
            for (var i = 0; i < tempSegments.Count; i++)
            {
                viewModel.SegmentBoxes.Add(new CheckBoxViewModel { Id = tempSegments[i].SegmentID, Name = tempSegments[i].SegmentName, Checked = tempSegments[i].Checked});
            }
            
            var tempTerminals = viewModel.Terminals.Select(terminal => new {terminal.TerminalID, terminal.TerminalName, Checked = false}).ToList();
            for (var i = 0; i < tempTerminals.Count; i++)
            {
                viewModel.TerminalBoxes.Add(new CheckBoxViewModel { Id = tempTerminals[i].TerminalID, Name = tempTerminals[i].TerminalName, Checked = tempTerminals[i].Checked});
            }

            var tempMacros = viewModel.Macros.Select(macro => new {macro.MacroID, macro.MacroName, Checked = false}).ToList();
            for (var i = 0; i < tempMacros.Count; i++)
            {
                viewModel.MacroBoxes.Add(new CheckBoxViewModel { Id = tempMacros[i].MacroID, Name = tempMacros[i].MacroName, Checked = tempMacros[i].Checked});
            }

            // Runs one segment query per service to build combined service/segment choices.
            foreach (var service in viewModel.Services)
            {
                var segments = context.qmSegment.Where(segment => segment.ServiceID == service.ServiceID).ToList();
                for (var i = 0; i < segments.Count(); i++)
                {
                    // For service 3 with segment 7, ServiceSegmentId is "3 / 7" and Name joins the
                    // two names the same way.
                    viewModel.ServiceSegmentBoxes.Add(new CheckBoxViewModel { ServiceSegmentId = $"{service.ServiceID} / {segments[i].SegmentID}", Name = $"{service.ServiceName} / {segments[i].SegmentName}", Checked = false});
                }
            }
            
            // Renders the shared "Form" view, not a view named after this action.
            return View("Form", viewModel);
        }
    }
}
