/*
 * Builds a per-terminal waiting-time report from the report model that a previous request left in
 * TempData. Tickets from each checked branch within the model's date range are loaded into the
 * model. They are then grouped by the terminal that called them, and each terminal gets one row
 * with its ticket count and its minimum, maximum and average wait from print to call. Finally, a
 * log entry for the request is saved and the model is rendered.
 */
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

        public ActionResult TerminalWaitingTime()
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                var model = (ReportViewModel)TempData["Model"];
                // Without a model in TempData there are no branches or dates to report on, so the
                // user is sent back to the report selection page.
                if(model == null)
                {
                    return RedirectToAction("Index");
                }

                foreach (var branch in model.UserBranches)
                {
                    if (branch.Checked)
                    {
                        // A ticket passes only if it was printed within the range and has call,
                        // end and called-terminal values, and its note is neither of the two
                        // cancellation texts. Each branch's tickets are appended in TicketID
                        // order.
                        model.Tickets.AddRange(db.qmTicket.Where(ticket =>
                                (ticket.PrintTime >= model.StartDate
                                && ticket.PrintTime <= model.FinishDate
                                && ticket.PrintTime != null
                                && ticket.CallingTime != null
                                && ticket.EndTime != null
                                && ticket.TicketNote != "CANCELLED BY SYSTEM"
                                && ticket.BranchID == branch.Id
                                && ticket.CalledTerminalID != null)
                                &&
                                (ticket.PrintTime >= model.StartDate
                                && ticket.PrintTime <= model.FinishDate
                                && ticket.PrintTime != null
                                && ticket.CallingTime != null
                                && ticket.EndTime != null
                                && ticket.TicketNote != "CANCELLED BY APPOINTMENT SERVICE"
                                && ticket.BranchID == branch.Id
                                && ticket.CalledTerminalID != null)
                                ).OrderBy(ticket => ticket.TicketID));
                    }

                }

                List<int> terminalIdList = new List<int>();
                foreach(var ticket in model.Tickets)
                {
                    // The id list makes the first ticket seen for a terminal create that
                    // terminal's only row. Tickets with a null or zero terminal id never produce a
                    // row.
                    if(!terminalIdList.Contains(ticket.CalledTerminalID ?? 0) && ticket.CalledTerminalID != null && ticket.CalledTerminalID != 0)
                    {
                        ReportViewModel row = new ReportViewModel();
                        var terminalId = ticket.CalledTerminalID;
                        terminalIdList.Add(terminalId ?? 0);
                        // The terminal's number and name are read through the navigation property
                        // of that first ticket.
                        row.TerminalNumber = ticket.qmTerminal.TerminalNumber.ToString();
                        row.TerminalName = ticket.qmTerminal.TerminalName;
                        // This count is at least one, because the current ticket has this terminal
                        // id. It is also the divisor for the average below.
                        var totalTicket = model.Tickets.Count(item => item.CalledTerminalID == terminalId);
                        row.TotalTicket = totalTicket.ToString();
                        List<TimeSpan> waitingTimes = new List<TimeSpan>();
                        TimeSpan totalTime = new TimeSpan();
                        foreach (var terminalTicket in model.Tickets.Where(item => item.CalledTerminalID == terminalId))
                        {
                            // The date is kept with the time, to the whole second: printed
                            // 09:15:30 and called 09:42:10 gives a wait of 00:26:40.
                            TimeSpan printTime = new TimeSpan(terminalTicket.PrintTime.Date.Ticks) + new TimeSpan(terminalTicket.PrintTime.Hour, terminalTicket.PrintTime.Minute, terminalTicket.PrintTime.Second);

                            // The call time is cut to whole seconds the same way, so both ends of
                            // the wait share the same precision.
                            TimeSpan callingTime = new TimeSpan(terminalTicket.CallingTime.Value.Date.Ticks) + new TimeSpan(terminalTicket.CallingTime.Value.Hour, terminalTicket.CallingTime.Value.Minute, terminalTicket.CallingTime.Value.Second);
                            // A wait is the call moment minus the print moment.
                            TimeSpan waitingTime = new TimeSpan(callingTime.Ticks - printTime.Ticks);
                            waitingTimes.Add(waitingTime);
                            totalTime += waitingTime;
                        }
                        // The summed waits are divided by the ticket count. For example, waits of
                        // 00:10:00 and 00:20:00 over 2 tickets give 00:15:00.
                        totalTime = new TimeSpan(totalTime.Ticks / totalTicket);

                        if (waitingTimes.Count > 0)
                        {                 
                            // A wait over one day gets a leading day field, so 1 day 2 h 3 min 4 s
                            // shows as 01:02:03:04. Shorter waits show hours, minutes and seconds
                            // only.
                            if ( waitingTimes.Min() > TimeSpan.FromDays(1))
                                row.MinWaitingTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", waitingTimes.Min().Days, waitingTimes.Min().Hours, waitingTimes.Min().Minutes, waitingTimes.Min().Seconds);
                            else
                                row.MinWaitingTime = string.Format("{0:00}:{1:00}:{2:00}", waitingTimes.Min().Hours, waitingTimes.Min().Minutes, waitingTimes.Min().Seconds);
                        }

                        if (waitingTimes.Count > 0)
                        {
                            if (waitingTimes.Max() > TimeSpan.FromDays(1))
                                row.MaxWaitingTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", waitingTimes.Max().Days, waitingTimes.Max().Hours, waitingTimes.Max().Minutes, waitingTimes.Max().Seconds);
                            else
                                row.MaxWaitingTime = string.Format("{0:00}:{1:00}:{2:00}", waitingTimes.Max().Hours, waitingTimes.Max().Minutes, waitingTimes.Max().Seconds);
                        }

                        // The average follows the same one-day rule as the minimum and maximum.
                        if (totalTime > TimeSpan.FromDays(1))
                        {
                            row.AverageWaitingTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", totalTime.Days, totalTime.Hours, totalTime.Minutes, totalTime.Seconds);
                        }
                        else
                        {
                            row.AverageWaitingTime = string.Format("{0:00}:{1:00}:{2:00}", totalTime.Hours, totalTime.Minutes, totalTime.Seconds);
                        }

                        model.ReportProperties.Add(row);
                    }
                }
                // The requesting user's id is taken from the session value.
                model.Log.UserID = Convert.ToInt32(Session["MagicUser"]);
                // The report's id is found by matching the model's report name against the report
                // table.
                model.Log.ReportID = db.qmReport.SingleOrDefault(report => report.ReportName == model.ReportName).ReportID;
                model.Log.RequestTime = DateTime.Now;
                db.qmReportLog.Add(model.Log);
                // The log entry is marked as added, so SaveChanges inserts it before the view is
                // returned.
                db.Entry(model.Log).State = System.Data.Entity.EntityState.Added;
                db.SaveChanges();
                return View(model);
            }
        }

    }

}
