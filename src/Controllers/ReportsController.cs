/*
 * Serves the reports area. The dashboard action loads the signed-in user's branches with today's
 * ticket counts, hourly totals and random chart colours. The form post validates the chosen
 * report, works out its type from the stored report row, and trims the branch selection to
 * branches the user is assigned to and has ticked. Classic reports go through TempData to an
 * action picked by exact report name, and generic ones go to CustomReport with an id and a date
 * range. UserBased reads that TempData model, builds per-user ticket counts and shares, and saves
 * a report log row.
 */
using Dorrabex.EvneNo.Web.Domain.Enums;
using Dorrabex.EvneNo.Web.Domain.Validators;
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using Dorrabex.EvneNo.Web.Models;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;



namespace Dorrabex.EvneNo.Web.Controllers
{
    public partial class ReportsController : BaseController
    {
        public ActionResult Index()
        {
            // One context serves every query in this action and is disposed when the view result
            // is returned.
            using (var db = new EvneNoEntities())
            {
                var viewModel = new ReportViewModel();

                // The signed-in user's id comes from the session; Convert.ToInt32 turns a missing
                // value into 0.
                var userId = Convert.ToInt32(Session["MagicUser"]);

                var user = db.qmUser.SingleOrDefault(usr => usr.UserID == userId);

                // ToList loads the user's branch links into memory, so the Select below runs as
                // LINQ to Objects and issues a separate count query for each branch.
                var branches =
                    db.qmUserBranch.Where(branch => branch.UserID == user.UserID).ToList();

                // Branches are sorted by name, and each carries the number of tickets printed
                // today, matched on day, month and year of PrintTime.
                var branchList = branches.OrderBy(branch => branch.qmBranch.BranchName).Select(branch =>
                    new
                    {
                        branch.BranchID,
                        branch.qmBranch.BranchName,
                        Checked = false,
                        TicketCount = db.qmTicket.Count(ticket =>
                            ticket.PrintTime.Day == DateTime.Now.Day
                            && ticket.PrintTime.Month == DateTime.Now.Month
                            && ticket.PrintTime.Year == DateTime.Now.Year
                            && ticket.BranchID == branch.BranchID)
                    });

                // Enumerating branchList here is what runs the per-branch count queries; every box
                // starts unchecked.
                foreach (var branch in branchList)
                {
                    viewModel.UserBranches.Add(new CheckBoxViewModel()
                    {
                        Id = branch.BranchID,
                        Name = branch.BranchName,
                        Checked = branch.Checked,
                        QueryNumber = branch.TicketCount
                    });
                }

                // Each branch gets one random RGB colour, kept as a half-transparent fill and an
                // opaque border with the same channels, so Colours and BorderColours stay
                // index-aligned with UserBranches. Next(256) yields 0 to 255.
                var random = new Random();
                for (var i = 0; i < viewModel.UserBranches.Count; i++)
                {
                    var red = random.Next(256);
                    var green = random.Next(256);
                    var blue = random.Next(256);

                    var colour = string.Format("rgba({0}, {1}, {2}, 0.5)", red, green, blue);
                    var border = string.Format("rgba({0}, {1}, {2}, 1)", red, green, blue);

                    viewModel.Colours.Add(colour);
                    viewModel.BorderColours.Add(border);
                }

                {
                    // The loop runs for i from 0 through 24, adding 25 entries to TicketCounts,
                    // one per value of i.
                    for (var i = 0; i <= 24; i++)
                    {
                        // Each entry is the sum over all of the user's branches of today's tickets
                        // whose print hour equals i.
                        int hourCount;
                        hourCount = 0;
                        foreach (var branch in branches)
                        {
                            // Count runs the query at once, so the captured i is read at its
                            // current loop value.
                            hourCount += db.qmTicket.Where(x => x.PrintTime.Day == DateTime.Now.Day)
                                .Where(x => x.PrintTime.Month == DateTime.Now.Month)
                                .Where(x => x.PrintTime.Year == DateTime.Now.Year)
                                .Where(x => x.PrintTime.Hour == i)
                                .Count(ticket => ticket.BranchID == branch.BranchID);
                        }
                        viewModel.TicketCounts.Add(hourCount);
                    }
                }

                return View(viewModel);
            }
        }


        /// <summary>
        /// ValidateInput(false) turns off ASP.NET request validation for this post, so the bound
        /// fields may contain markup.
        /// </summary>
        [HttpPost]
        [ValidateInput(false)]
        public ActionResult Index(ReportViewModel viewModel)
        {
            // When validation fails, the form is shown again with the posted model and the
            // ModelState errors.
            var valid = Validate(viewModel, new ReportValidator(), ModelState);

            if (!valid) return View(viewModel);

            using (var db = new EvneNoEntities())
            {
                // The report is looked up by its display name, which must match a stored qmReport
                // row.
                var report = db.qmReport.SingleOrDefault(rpt => rpt.ReportName == viewModel.ReportName);

                viewModel.ReportID = report.ReportID;
                // A report with no stored ReportXaml is treated as Classic; any non-empty XAML
                // makes it Generic.
                viewModel.ReportType = string.IsNullOrEmpty(report.ReportXaml)
                    ? ReportType.Classic
                    : ReportType.Generic;
                var userId = Convert.ToInt32(Session["MagicUser"]);
                var user = db.qmUser.SingleOrDefault(x => x.UserID == userId);
                viewModel.UserName = user.FullName;
                viewModel.UserRole = user.qmUserRole.UserRoleName;
                // CorporateNumber is filled with PlaceName from the first qmConfig row.
                viewModel.CorporateNumber = db.qmConfig.ToList()[0].PlaceName;

                // Posted branch ids are checked against the user's own assignments, so branches
                // that are not assigned to the user are dropped from the selection.
                var assignedBranches =
                    db.qmUserBranch.Where(branch => branch.UserID == user.UserID).ToList();
                viewModel.UserBranches = viewModel.UserBranches
                    .Where(branch => assignedBranches.Any(assigned => assigned.BranchID == branch.Id))
                    .ToList();
            }


            // Moves the finish date forward 23 hours so the range covers most of that day; a
            // finish date at midnight becomes 23:00.
            viewModel.FinishDate = viewModel.FinishDate.AddHours(23);
            // Only ticked branches remain, so report actions see only the selection.
            viewModel.UserBranches = viewModel.UserBranches.Where(branch => branch.Checked).ToList();


            if (viewModel.ReportType == ReportType.Classic)
            {
                // TempData keeps the model for the next request only, so the redirected action can
                // read it once.
                TempData["Model"] = viewModel;

                // Each name must match a report name exactly, case included; a Classic report
                // whose name matches none of these redisplays the form.
                if (viewModel.ReportName == "User Based Report")
                {
                    return RedirectToAction("UserBased");
                }
                if (viewModel.ReportName == "User Process Time Report")
                {
                    return RedirectToAction("UserProcessTime");
                }
                if (viewModel.ReportName == "User Operation Time Report")
                {
                    return RedirectToAction("UserOperationTime");
                }
                if (viewModel.ReportName == "User Waiting Time Report")
                {
                    return RedirectToAction("UserWaitingTime");
                }
                if (viewModel.ReportName == "Detailed User Report")
                {
                    return RedirectToAction("DetailedUser");
                }
                if (viewModel.ReportName == "Service Based Report")
                {
                    return RedirectToAction("ServiceBased");
                }
                if (viewModel.ReportName == "Service Process Time Report")
                {
                    return RedirectToAction("ServiceProcessTime");
                }
                if (viewModel.ReportName == "Service Operation Time Report")
                {
                    return RedirectToAction("ServiceOperationTime");
                }
                if (viewModel.ReportName == "Service Waiting Time Report")
                {
                    return RedirectToAction("ServiceWaitingTime");
                }
                if (viewModel.ReportName == "Detailed Service Report")
                {
                    return RedirectToAction("DetailedService");
                }
                if (viewModel.ReportName == "Branch Based Report")
                {
                    return RedirectToAction("BranchBased");
                }
                if (viewModel.ReportName == "Branch Process Time Report")
                {
                    return RedirectToAction("BranchProcessTime");
                }
                if (viewModel.ReportName == "Branch Operation Time Report")
                {
                    return RedirectToAction("BranchOperationTime");
                }
                if (viewModel.ReportName == "Branch Waiting Time Report")
                {
                    return RedirectToAction("BranchWaitingTime");
                }
                if (viewModel.ReportName == "Detailed Branch Report")
                {
                    return RedirectToAction("DetailedBranch");
                }
                if (viewModel.ReportName == "Terminal Based Report")
                {
                    return RedirectToAction("TerminalBased");
                }
                if (viewModel.ReportName == "Terminal Process Time Report")
                {
                    return RedirectToAction("TerminalProcessTime");
                }
                if (viewModel.ReportName == "Terminal Operation Time Report")
                {
                    return RedirectToAction("TerminalOperationTime");
                }
                if (viewModel.ReportName == "Terminal Waiting Time Report")
                {
                    return RedirectToAction("TerminalWaitingTime");
                }
                if (viewModel.ReportName == "Detailed Terminal Report")
                {
                    return RedirectToAction("DetailedTerminal");
                }
                if (viewModel.ReportName == "Customer Based Report")
                {
                    return RedirectToAction("CustomerBased");
                }

                if (viewModel.ReportName == "Customer Visit Report")
                {
                    return RedirectToAction("CustomerVisit");
                }
                if (viewModel.ReportName == "Customer Journey Report")
                {
                    return RedirectToAction("CustomerJourney");
                }
                if (viewModel.ReportName == "General Detailed Report")
                {
                    return RedirectToAction("DetailedTicket");
                }
                if (viewModel.ReportName == "Cancelled Appointment Tickets Report")
                {
                    return RedirectToAction("CancelledAppointmentTickets");
                }
                if (viewModel.ReportName == "Appointment Report")
                {
                    return RedirectToAction("ApoointmentReport");
                }
                if (viewModel.ReportName == "Detailed Ticket Journey")
                {
                    return RedirectToAction("DetailedTicketJourney");
                }
                return View(viewModel);
            }

            // Generic reports pass only the id and the adjusted date range, which CustomReport
            // reads from TempData.
            if (viewModel.ReportID > 0)
            {
                TempData["Id"] = viewModel.ReportID;
                TempData["Start"] = viewModel.StartDate;
                TempData["End"] = viewModel.FinishDate;

                return RedirectToAction("CustomReport");
            }

            // Reached by a Generic report whose ReportID is not positive.
            return View(viewModel);
        }

        /// <summary>
        /// Returns customers whose "Name Surname" contains key, ignoring case; an empty key matches
        /// every customer.
        /// </summary>
        public JsonResult CustomerList(string key)
        {
            var db = new EvneNoEntities();

            // With lazy loading off, navigation properties are not loaded when the JSON serializer
            // walks each entity.
            db.Configuration.LazyLoadingEnabled = false;

            var result = new List<qmCustomer>();
            // The whole customer table is loaded and filtered in memory.
            var list = db.qmCustomer.ToList();
            foreach (var item in list)
            {

                var fullName = (item.Name + " " + item.Surname).ToLower();

                if (fullName.Contains(key.ToLower()))
                {
                    result.Add(item);
                }
            }

            return Json(result, JsonRequestBehavior.AllowGet);
        }


        #region User Based Report

        public ActionResult UserBased()
        {
            using (var db = new EvneNoEntities())
            {
                // The model exists only right after the form post redirect; opening this action
                // directly or reloading it finds null and goes back to the form.
                var viewModel = (ReportViewModel)TempData["Model"];

                if (viewModel == null)
                {
                    return RedirectToAction("Index");
                }

                // Tickets are collected per selected branch into one list on the model.
                foreach (var branch in viewModel.UserBranches)
                {
                    if (!branch.Checked) continue;

                    // Keeps tickets printed within the date range that were called by a user and
                    // have calling, print and end times, in this branch, excluding both
                    // cancellation notes.
                    var subList = db.qmTicket.Where(ticket =>
                           ticket.PrintTime >= viewModel.StartDate
                        && ticket.PrintTime <= viewModel.FinishDate
                        && ticket.CallingTime != null
                        && ticket.PrintTime != null
                        && ticket.EndTime != null
                        && ticket.TicketNote != "CANCELLED BY SYSTEM"
                        && ticket.BranchID == branch.Id
                        && ticket.CalledUserID != null
                        &&
                           ticket.PrintTime >= viewModel.StartDate
                        && ticket.PrintTime <= viewModel.FinishDate
                        && ticket.CallingTime != null
                        && ticket.PrintTime != null
                        && ticket.EndTime != null
                        && ticket.TicketNote != "CANCELLED BY APPOINTMENT SERVICE"
                        && ticket.BranchID == branch.Id
                        && ticket.CalledUserID != null);

                    // AddRange runs the query for this branch at this point.
                    viewModel.Tickets.AddRange(subList);
                }



                // Every user is scanned, but only users with at least one ticket in the collected
                // list get a row.
                var users = db.qmUser.ToList();
                for (var i = 0; i < users.Count; i++)
                {
                    var userId = users[i].UserID;

                    var ticketCount = viewModel.Tickets.Count(ticket => ticket.CalledUserID == userId);

                    if (ticketCount > 0)
                    {
                        var property = new ReportViewModel
                        {
                            UserName = users[i].FullName,
                            CorporateNumber = users[i].CorporateNumber,
                            CalledTicket = viewModel.Tickets.Count(ticket => ticket.CalledUserID == userId && ticket.CallingTime != null).ToString(),
                            NoShowTicket = viewModel.Tickets.Count(ticket => ticket.CalledUserID == userId && ticket.NoShow).ToString(),
                            TotalTicket = viewModel.Tickets.Count(ticket => ticket.CalledUserID == userId).ToString()
                        };

                        // performance is this user's ticket count, and total is the count across
                        // all collected tickets, so the percentage is the user's share of the
                        // report. For example, 1 of 3 gives 33.333...
                        var performance = viewModel.Tickets.Count(ticket => ticket.CalledUserID == userId);
                        property.TotalTicket = viewModel.Tickets.Count(ticket => ticket.CalledUserID == userId).ToString();

                        // Decimal division keeps the fractional share instead of truncating it as
                        // integer division would.
                        var total = Convert.ToDecimal(viewModel.Tickets.Count);
                        decimal performancePerc = 0;
                        if (performance != 0 && total != 0)
                            performancePerc = performance / total * 100;
                        property.PerformancePerc = string.Format("{0}", performancePerc);

                        

                        // Trims the percent text to two decimals by length. If the second
                        // character is a dot, a single-digit value is kept to four characters, so
                        // 3.333... becomes 3.33. Otherwise five characters are kept, so 33.333...
                        // becomes 33.33. Because performance is always positive here, the text has
                        // at least two characters.
                        if (property.PerformancePerc[1].ToString()==".")
                        {
                            if(property.PerformancePerc.Length>=4)
                                property.PerformancePerc = property.PerformancePerc.Substring(0, 4);
                        }
                        else
                        {
                            if (property.PerformancePerc.Length >= 5)
                                property.PerformancePerc = property.PerformancePerc.Substring(0, 5);
                        }
                        property.PerformancePerc += " %";

                        viewModel.ReportProperties.Add(property);
                    }
                }

                // The log records who ran which report and when; the report id is looked up again
                // by name.
                viewModel.Log.UserID = Convert.ToInt32(Session["MagicUser"]);
                viewModel.Log.ReportID =
                    db.qmReport.SingleOrDefault(report => report.ReportName == viewModel.ReportName)
                        .ReportID;
                viewModel.Log.RequestTime = DateTime.Now;

                db.qmReportLog.Add(viewModel.Log);
                // Marks the log entity as Added so SaveChanges inserts it as a new row.
                db.Entry(viewModel.Log).State = System.Data.Entity.EntityState.Added;
                db.SaveChanges();

                return View(viewModel);
            }
        }

        #endregion




    }
}
