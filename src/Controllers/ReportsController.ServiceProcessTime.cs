/*
 * Builds a per-service report of ticket process times for the branches the user ticked, over the
 * model's date range. The model comes from TempData, tickets from each checked branch are
 * collected into it, and then each service gets a row with ticket count and minimum, maximum and
 * average time from print to end. Every request is also written to the report log before the view
 * is rendered.
 */
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web.Mvc;
using System.Security.Cryptography;
using System.Web.Security;
using System.Web;
using OfficeOpenXml;
using System.Data;
using Microsoft.Reporting.WebForms;
using Dorrabex.EvneNo.Web.Domain.Enums;

namespace Dorrabex.EvneNo.Web.Controllers
{
	public partial class ReportsController : BaseController
	{
		public ActionResult ServiceProcessTime()
		{
			using (var evneNoEntities = new EvneNoEntities())
			{
				// TempData keeps the model only for the next request, so a refresh or direct visit
				// finds nothing and goes back to Index.
				var viewModel = (ReportViewModel)TempData["Model"];
				if (viewModel == null)
				{
					return RedirectToAction("Index");
				}
				foreach (var branch in viewModel.UserBranches)
				{
					if (branch.Checked)
					{
						// Keeps tickets printed within the inclusive date range that were called
						// and ended, whose note is neither cancellation text, and that belong to
						// this branch.
						var tickets = evneNoEntities.qmTicket
							.Where(ticket => ((ticket.PrintTime >= viewModel.StartDate && ticket.PrintTime <= viewModel.FinishDate 
							&& ticket.PrintTime != null && ticket.CallingTime != null && ticket.EndTime != null && ticket.TicketNote != "CANCELLED BY SYSTEM" && ticket.BranchID == branch.Id)
							&& (ticket.PrintTime >= viewModel.StartDate && ticket.PrintTime <= viewModel.FinishDate
							&& ticket.PrintTime != null && ticket.CallingTime != null && ticket.EndTime != null && ticket.TicketNote != "CANCELLED BY APPOINTMENT SERVICE" && ticket.BranchID == branch.Id)))
							.OrderBy(ticket => ticket.TicketID);
						// Appending per branch lets the list span all checked branches; the query
						// runs only when AddRange enumerates it.
						viewModel.Tickets.AddRange(tickets);
					}
				}
				var services = evneNoEntities.qmService.ToList();
				for (int i = 0; i < services.Count; i++)
				{
					var service = services[i];
					var queues = evneNoEntities.qmSegment
						.Where(segment => segment.ServiceID == service.ServiceID)
						.ToList();
					var reportProps = new ReportViewModel();
					reportProps.ServiceName = service.ServiceName;
					// This count is also the divisor for the average below.
					var ticketCount = viewModel.Tickets.Count(ticket => ticket.ServiceID == service.ServiceID);
					reportProps.TotalTicket = ticketCount.ToString();
					List<TimeSpan> processTimes = new List<TimeSpan>();
					TimeSpan sum = new TimeSpan();
					foreach (var ticket in viewModel.Tickets.Where(ticket => ticket.ServiceID == service.ServiceID))
					{
						// Print and end are used with their dates, to the whole second, so a
						// ticket printed at 09:15:00 and ended at 09:42:30 gives 00:27:30.
						TimeSpan startTime = new TimeSpan(ticket.PrintTime.Date.Ticks) + new TimeSpan(ticket.PrintTime.Hour, ticket.PrintTime.Minute, ticket.PrintTime.Second);
						TimeSpan finishTime = new TimeSpan(ticket.EndTime.Value.Date.Ticks) + new TimeSpan(ticket.EndTime.Value.Hour, ticket.EndTime.Value.Minute, ticket.EndTime.Value.Second);
						// End minus print; an end earlier than the print would give a negative
						// span.
						var processTime = new TimeSpan(finishTime.Ticks - startTime.Ticks);
						processTimes.Add(processTime);
						sum += processTime;
					}
					// The average is total ticks over ticket count, so spans of 00:20:00 and
					// 00:30:00 give 00:25:00.
					if (ticketCount > 0) sum = new TimeSpan(sum.Ticks / ticketCount);
					else sum = new TimeSpan();
					if (processTimes.Count > 0)
					{
						// Hours holds only the part below a full day, so spans of a day or more
						// add a leading days field, as 01:02:00:00 for 26 hours.
						if (processTimes.Min() < TimeSpan.FromDays(1))
						{
							reportProps.MinProcessTime = String.Format("{0:00}:{1:00}:{2:00}", processTimes.Min().Hours, processTimes.Min().Minutes, processTimes.Min().Seconds);
						}
						else
						{
							reportProps.MinProcessTime = String.Format("{0:00}:{1:00}:{2:00}:{3:00}", processTimes.Min().Days, processTimes.Min().Hours, processTimes.Min().Minutes, processTimes.Min().Seconds);
						}
						if (processTimes.Max() < TimeSpan.FromDays(1))
						{
							reportProps.MaxProcessTime = String.Format("{0:00}:{1:00}:{2:00}", processTimes.Max().Hours, processTimes.Max().Minutes, processTimes.Max().Seconds);
						}
						else
						{
							reportProps.MaxProcessTime = String.Format("{0:00}:{1:00}:{2:00}:{3:00}", processTimes.Max().Days, processTimes.Max().Hours, processTimes.Max().Minutes, processTimes.Max().Seconds);
						}
						if (processTimes.Min() < TimeSpan.FromDays(1)) reportProps.AverageProcessTime = String.Format("{0:00}:{1:00}:{2:00}", sum.Hours, sum.Minutes, sum.Seconds);
						else reportProps.AverageProcessTime = String.Format("{0:00}:{1:00}:{2:00}:{3:00}", sum.Days, sum.Hours, sum.Minutes, sum.Seconds);
					}
					else
					{
						// A service with no tickets shows 00:00:00 in all three columns.
						reportProps.MinProcessTime = String.Format("{0:00}:{1:00}:{2:00}", new TimeSpan().Hours, new TimeSpan().Minutes, new TimeSpan().Seconds);
						reportProps.MaxProcessTime = String.Format("{0:00}:{1:00}:{2:00}", new TimeSpan().Hours, new TimeSpan().Minutes, new TimeSpan().Seconds);
						reportProps.AverageProcessTime = String.Format("{0:00}:{1:00}:{2:00}", new TimeSpan().Hours, new TimeSpan().Minutes, new TimeSpan().Seconds);
					}
					viewModel.ReportProperties.Add(reportProps);
				}
				viewModel.Log.UserID = Convert.ToInt32(Session["MagicUser"]);
				// The report id is looked up by the name carried in the model.
				viewModel.Log.ReportID = evneNoEntities.qmReport.SingleOrDefault(report => report.ReportName == viewModel.ReportName).ReportID;
				viewModel.Log.RequestTime = DateTime.Now;
				evneNoEntities.qmReportLog.Add(viewModel.Log);
				// Marking the entry as Added makes SaveChanges insert the log row.
				evneNoEntities.Entry(viewModel.Log).State = EntityState.Added;
				evneNoEntities.SaveChanges();
				return View(viewModel);
			}

		}
	}

}
