/*
 * Builds a ticket report broken down by service and segment from a view model passed through
 * TempData, then records the request in a report log. Each checked branch adds its finished
 * tickets from the model's date range. Each service-segment pair then gets its counts computed in
 * memory from those tickets. A log row is saved before the view is rendered.
 */
namespace Dorrabex.EvneNo.Web.Controllers
{
    using Dorrabex.EvneNo.Web.Domain.Viewmodels;
    using Dorrabex.EvneNo.Web.Models;
    using System.Linq;
    using System.Web.Mvc;

    public partial class ReportsController : BaseController
    {
        /// <summary>
        /// Get the report.
        /// </summary>
        public ActionResult ServiceBased()
        {
            using (var db = new EvneNoEntities())
            {
                var model = (ReportViewModel)TempData["Model"];
                // TempData keeps the model only for the next request, so a direct visit or a
                // refresh redirects to Index.
                if (model == null)
                {
                    return RedirectToAction("Index");
                }

                foreach (var branch in model.UserBranches)
                {
                    if (branch.Checked == true)
                    {
                        // Keeps tickets printed between StartDate and FinishDate inclusive that
                        // have an end time and whose note is neither system-cancelled nor
                        // appointment-cancelled, ordered by ticket id.
                        var ticketList = db.qmTicket.Where(
                            ticket =>
                            ticket.PrintTime >= model.StartDate && ticket.PrintTime <= model.FinishDate && ticket.PrintTime != null && ticket.EndTime != null && ticket.TicketNote != "CANCELLED BY SYSTEM" && ticket.BranchID == branch.Id &&
                            ticket.PrintTime >= model.StartDate && ticket.PrintTime <= model.FinishDate && ticket.PrintTime != null && ticket.EndTime != null && ticket.TicketNote != "CANCELLED BY APPOINTMENT SERVICE" && ticket.BranchID == branch.Id)
                        .OrderBy(ticket => ticket.TicketID);
                        // AddRange enumerates the query here, while the context is still open.
                        model.Tickets.AddRange(ticketList);
                    }
                }

                var serviceList = db.qmService.ToList();

                for (int i = 0; i < serviceList.Count; i++)
                {
                    var service = serviceList[i];

                    // Runs one database query per service to fetch that service's segments.
                    var segmentList = db.qmSegment.Where(segment => segment.ServiceID == service.ServiceID).ToList();
                    for (int j = 0; j < segmentList.Count; j++)
                    {
                        var reportProperties = new ReportViewModel();
                        var segment = segmentList[j];

                        reportProperties.ServiceName = service.ServiceName;
                        reportProperties.SegmentName = segment.SegmentName;
                        // A ticket counts as called when terminal, user and calling time are all
                        // set, and as not called when none are. A ticket with only some of them
                        // set falls into neither count but still into the total. No-show counts
                        // only tickets that have a calling time.
                        reportProperties.CalledTicket = model.Tickets.Count(ticket => ticket.ServiceID == service.ServiceID && ticket.SegmentID == segment.SegmentID && ticket.CalledTerminalID.HasValue && ticket.CalledUserID.HasValue && ticket.CallingTime.HasValue).ToString();
                        reportProperties.NotCalledTicket = model.Tickets.Count(ticket => ticket.ServiceID == service.ServiceID && ticket.SegmentID == segment.SegmentID && !ticket.CalledUserID.HasValue && !ticket.CallingTime.HasValue && !ticket.CalledTerminalID.HasValue).ToString();
                        reportProperties.NoShowTicket = model.Tickets.Count(ticket => ticket.ServiceID == service.ServiceID && ticket.SegmentID == segment.SegmentID && ticket.CallingTime.HasValue && ticket.NoShow == true).ToString();
                        reportProperties.TotalTicket = model.Tickets.Count(ticket => ticket.ServiceID == service.ServiceID && ticket.SegmentID == segment.SegmentID).ToString();

                        model.ReportProperties.Add(reportProperties);
                    }
                }

                // Convert.ToInt32 turns a missing session value into 0.
                model.Log.UserID = System.Convert.ToInt32(Session["MagicUser"]);
                // Expects a report row whose name matches the model's report name.
                model.Log.ReportID = db.qmReport.SingleOrDefault(report => report.ReportName == model.ReportName).ReportID;
                model.Log.RequestTime = System.DateTime.Now;

                db.qmReportLog.Add(model.Log);
                db.Entry(model.Log).State = System.Data.Entity.EntityState.Added;
                db.SaveChanges();

                return View(model);
            }
        }

    }
}
