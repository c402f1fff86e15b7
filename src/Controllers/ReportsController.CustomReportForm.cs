/*
 * Serves the form for editing one custom report, saves the posted report, and answers a name
 * search that fills customer or user checkbox lists. EditGeneric loads the report by ID plus the
 * lookup tables, turns them into unchecked checkbox lists and renders the "Form" view. The form
 * posts back to SaveGeneric, which validates and then inserts or updates the report.
 * CustomerAndUser returns matching customers or users as JSON checkbox items, picked by the type
 * argument. Each action opens its own EvneNoEntities context and disposes it before returning.
 */
using Dorrabex.EvneNo.Web.Domain.Dtos;
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using Dorrabex.EvneNo.Web.Models;
using Microsoft.Reporting.WebForms;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
namespace Dorrabex.EvneNo.Web.Controllers
{
    public partial class ReportsController : BaseController
    {
        public ActionResult EditGeneric(int ID)
        {
            using (var ctx = new EvneNoEntities())
            {
                var viewModel = new GenericReportViewModel();

                // The report is looked up by key; the other lists are loaded whether or not a
                // report is found.
                viewModel.Report = ctx.qmReport.SingleOrDefault(generic => generic.ReportID == ID);

                // The current user's ID comes from the session; Convert.ToInt32 turns a missing
                // value into 0.
                int id = Convert.ToInt32(Session["MagicUser"]);
                var user = ctx.qmUser.SingleOrDefault(usr => usr.UserID == id);

                viewModel.Appointments = ctx.qmAppointment.ToList();
                viewModel.Branches = ctx.qmBranch.ToList();
                viewModel.Customers = ctx.qmCustomer.ToList();
                viewModel.Services = ctx.qmService.ToList();
                viewModel.Segments = ctx.qmSegment.ToList();
                viewModel.Terminals = ctx.qmTerminal.ToList();
                viewModel.Users = ctx.qmUser.ToList();
                viewModel.Macros = ctx.qmMacro.ToList();

                // Every appointment, service, segment, terminal and macro becomes a checkbox with
                // Checked false, so the form always opens with nothing ticked.
                var appointmentBox = viewModel.Appointments.Select(appointment => new { appointment.AppointmentID, appointment.ApointmentName, Checked = false });

                foreach (var item in appointmentBox)
                {
                    viewModel.AppointmentBoxes.Add(new CheckBoxViewModel { Id = item.AppointmentID, Name = item.ApointmentName, Checked = item.Checked });
                }

                // Unlike the other lists, branch boxes come from qmUserBranch and include only the
                // branches linked to the current user, with the name read through the qmBranch
                // navigation property.
                var branchBox = ctx.qmUserBranch.Where(branch => branch.UserID == user.UserID).Select(branch => new { branch.BranchID, branch.qmBranch.BranchName, Checked = false });

                foreach (var item in branchBox)
                {
                    viewModel.BranchBoxes.Add(new CheckBoxViewModel { Id = item.BranchID, Name = item.BranchName, Checked = item.Checked });
                }

                var serviceBox = viewModel.Services.Select(service => new { service.ServiceID, service.ServiceName, Checked = false });

                foreach (var item in serviceBox)
                {
                    viewModel.ServiceBoxes.Add(new CheckBoxViewModel { Id = item.ServiceID, Name = item.ServiceName, Checked = item.Checked });
                }

                var segmentBox = viewModel.Segments.Select(segment => new { segment.SegmentID, segment.SegmentName, Checked = false });

                foreach (var item in segmentBox)
                {
                    viewModel.SegmentBoxes.Add(new CheckBoxViewModel { Id = item.SegmentID, Name = item.SegmentName, Checked = item.Checked });
                }

                var terminalBox = viewModel.Terminals.Select(terminal => new { terminal.TerminalID, terminal.TerminalName, Checked = false });

                foreach (var item in terminalBox)
                {
                    viewModel.TerminalBoxes.Add(new CheckBoxViewModel { Id = item.TerminalID, Name = item.TerminalName, Checked = item.Checked });
                }

                var macroBox = viewModel.Macros.Select(macro => new { macro.MacroID, macro.MacroName, Checked = false });

                foreach (var item in macroBox)
                {
                    viewModel.MacroBoxes.Add(new CheckBoxViewModel { Id = item.MacroID, Name = item.MacroName, Checked = item.Checked });
                }

                // Builds one combined box per service and segment pair, querying the segments of
                // each service in turn. For example, service 3 with segments 7 and 9 yields
                // ServiceSegmentId "3 / 7" and "3 / 9". A service with no segments adds nothing.
                foreach (var service in viewModel.Services)
                {
                    var servicesSegments = ctx.qmSegment.Where(segment => segment.ServiceID == service.ServiceID).ToList();
                    var count = servicesSegments.Count();

                    for (var i = 0; i < count; i++)
                    {
                        viewModel.ServiceSegmentBoxes.Add(new CheckBoxViewModel { ServiceSegmentId = service.ServiceID + " / " + servicesSegments[i].SegmentID, Name = service.ServiceName + " / " + servicesSegments[i].SegmentName, Checked = false });
                    }
                }

                return View("Form", viewModel);
            }
        }

        [HttpPost]
        [ValidateInput(false)]
        public ActionResult SaveGeneric(GenericReportViewModel viewModel)
        {
            using (var ctx = new EvneNoEntities())
            {
                // Validate receives ModelState; on false the posted model is shown again in the
                // same view.
                var validation = Validate(viewModel, new Domain.Validators.GenericReportValidator(), ModelState);

                if (validation == false)
                    return View("Form", viewModel);

                // A ReportID of 0 marks a report that has not been stored yet, so it is added; any
                // other ID is treated as an existing row.
                if (viewModel.Report.ReportID == 0)
                {
                    //newly created
                    ctx.qmReport.Add(viewModel.Report);
                    ctx.Entry(viewModel.Report).State = EntityState.Added;
                    ctx.SaveChanges();
                }
                else
                {
                    // Attaching and marking the entity Modified makes SaveChanges write every
                    // column from the posted values, so fields left out of the form are
                    // overwritten too.
                    ctx.qmReport.Attach(viewModel.Report);
                    ctx.Entry(viewModel.Report).State = EntityState.Modified;
                    ctx.SaveChanges();
                }

                // After saving, the browser is redirected to the report list rather than shown a
                // view.
                return RedirectToAction("CustomReports");
            }
        }

        [HttpPost]
        public JsonResult CustomerAndUser(string key, string type)
        {
            using (var ctx = new EvneNoEntities())
            {
                // Lazy loading is off for this context; both branches project straight into DTOs,
                // so no navigation properties are needed.
                ctx.Configuration.LazyLoadingEnabled = false;
                if (type == "customer")
                {
                    var factCustomers = new List<CustomerDTO>();
                    // All customers are loaded and filtered in memory with a case-insensitive
                    // substring test on "Name Surname". For example, key "na sm" matches "Anna
                    // Smith" because the match can span the space. An empty key matches every
                    // customer.
                    var qCustomers = ctx.qmCustomer.Select(customer => new CustomerDTO { CustomerID = customer.CustomerID, Name = customer.Name, Surname = customer.Surname }).ToList();

                    foreach (var item in qCustomers)
                    {
                        var fullName = (item.Name + " " + item.Surname).ToLower();
                        if (fullName.Contains(key.ToLower()))
                        {
                            factCustomers.Add(item);
                        }
                    }
                    var box = factCustomers.Select(customer => new { customer.CustomerID, customer.Name, customer.Surname, Checked = false });
                    var customers = new List<CheckBoxViewModel>();
                    foreach (var item in box)
                    {
                        customers.Add(new CheckBoxViewModel { Id = item.CustomerID, Name = item.Name + " " + item.Surname, Checked = item.Checked });
                    }

                    return Json(customers, JsonRequestBehavior.AllowGet);
                }

                if (type == "user")
                {
                    var factUsers = new List<UserDTO>();
                    var qUsers = ctx.qmUser.Select(user => new UserDTO { UserID = user.UserID, FullName = user.FullName }).ToList();

                    foreach (var item in qUsers)
                    {
                        // A null FullName is treated as empty, so such users match only an empty
                        // key.
                        var fullName = (item.FullName ?? "").ToLower();
                        if (fullName.Contains(key.ToLower()))
                        {
                            factUsers.Add(item);
                        }
                    }

                    var box = factUsers.Select(user => new { user.UserID, user.FullName, Checked = false });
                    var users = new List<CheckBoxViewModel>();
                    foreach (var item in box)
                    {
                        users.Add(new CheckBoxViewModel { Id = item.UserID, Name = item.FullName, Checked = item.Checked });
                    }

                    return Json(users, JsonRequestBehavior.AllowGet);
                }


                // Any type other than "customer" or "user" yields a JSON empty string instead of a
                // list.
                return Json("");
            }
        }
    }
}
