/*
 * Builds a per-user ticket performance report for the date range and branches chosen in a report
 * model passed in through TempData, then logs the request and renders the view. Tickets from each
 * checked branch are pooled into model.Tickets. Each user who called at least one pooled ticket
 * gets a row with counts, a share of the pooled total, and the minimum, maximum and average
 * operation time (call to end) and process time (print to end). The rows and the log entry both
 * live on the model that goes to the view, and the log is saved before the view is returned.
 */
using FluentValidation;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using System.Web;
using Dorrabex.EvneNo.Web.Models;
using System.Security.Claims;
using System.Security;
using System.Security.Cryptography;

using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using System.Data.SqlClient;
using System.Net.NetworkInformation;
using Microsoft.Reporting.WebForms;
using System.Security.Policy;


using System.Runtime.InteropServices.ComTypes;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public partial class ReportsController : BaseController
    {
        #region Actions
        
        /// <summary>
        /// Relies on an earlier action having put a ReportViewModel in TempData["Model"] with
        /// branches, dates and ReportName set, and with non-null Tickets, ReportProperties and Log.
        /// </summary>
        public ActionResult DetailedUser()
        {
            using (EvneNoEntities DBContext = new EvneNoEntities())
            {
                // Reading TempData marks the entry for removal after this request, so reloading
                // this page finds no model and takes the redirect.
                ReportViewModel model = (ReportViewModel)TempData["Model"];

                if (model == null)
                {
                    return RedirectToAction("Index");
                }

                // Unchecked branches add nothing; if none is checked, Tickets keeps whatever it
                // already held and may yield no rows.
                foreach (CheckBoxViewModel branch in model.UserBranches)
                {
                    if (branch.Checked)
                    {
                        // Tickets from every checked branch are gathered into one list. A ticket
                        // passes only if both clauses hold; the two clauses are the same except for
                        // the note value they exclude. Each one needs call, print and end times
                        // and a calling user.
                        model.Tickets.AddRange(DBContext.qmTicket.Where(ticket =>
                        ticket.PrintTime >= model.StartDate && ticket.PrintTime <= model.FinishDate &&
                        ticket.CallingTime != null && ticket.PrintTime != null && ticket.EndTime != null && ticket.TicketNote != "CANCELLED BY SYSTEM" &&
                        ticket.BranchID == branch.Id && ticket.CalledUserID != default(int?) &&
                        ticket.PrintTime >= model.StartDate && ticket.PrintTime <= model.FinishDate &&
                        ticket.CallingTime != null && ticket.PrintTime != null && ticket.EndTime != null && ticket.TicketNote != "CANCELLED BY APPOINTMENT SERVICE" &&
                        ticket.BranchID == branch.Id && ticket.CalledUserID != default(int?)));
                    }
                }

                // All users are loaded and matched in memory against the pooled tickets. Tickets
                // whose CalledUserID matches no user still count in the percentage denominator but
                // get no row.
                List<qmUser> users = DBContext.qmUser.ToList();

                for (int i = 0; i < users.Count; i++)
                {
                    int userId = users[i].UserID;
                    int totalTicket = model.Tickets.Count(ticket => ticket.CalledUserID == userId);
                    // Users with no pooled tickets are skipped, which also keeps the later
                    // averaging division from dividing by zero.
                    if (totalTicket > 0)
                    {
                        ReportViewModel reportProperty = new ReportViewModel();
                        reportProperty.UserName = users[i].FullName;
                        // The query already required CallingTime, so this count equals
                        // totalTicket.
                        reportProperty.CalledTicket = model.Tickets.Count(ticket => ticket.CalledUserID == userId && ticket.CallingTime != null).ToString();
                        reportProperty.NoShowTicket = model.Tickets.Count(ticket => ticket.CalledUserID == userId && ticket.NoShow).ToString();
                        reportProperty.TotalTicket = totalTicket.ToString();
                        // The denominator is the whole pool across all users and branches, so each
                        // row shows that user's share; e.g. 1 ticket of 7 gives 14.2857...
                        decimal sum = Convert.ToDecimal(model.Tickets.Count);
                        decimal per = 0;
                        if (totalTicket != 0 && sum != 0)
                            per = (totalTicket / sum) * 100;
                        reportProperty.PerformancePerc = String.Format("{0}", per);
                        // Truncates the number's text, with no rounding. With one integer digit it
                        // keeps four characters, e.g. "7.1428" becomes "7.14"; otherwise it keeps
                        // five, e.g. "14.2857" becomes "14.28". "100" is shorter than five
                        // characters and is kept whole.
                        if (reportProperty.PerformancePerc[1].ToString() == ".")
                        {
                            if (reportProperty.PerformancePerc.Length >= 4)
                                reportProperty.PerformancePerc = reportProperty.PerformancePerc?.Substring(0, 4) ?? "";
                        }
                        else
                        {
                            if (reportProperty.PerformancePerc.Length >= 5)
                                reportProperty.PerformancePerc = reportProperty.PerformancePerc?.Substring(0, 5) ?? "";
                        }

                        // The lists keep each span so Min and Max can be taken; the running totals
                        // feed the average.
                        List<TimeSpan> operationTime = new List<TimeSpan>();
                        TimeSpan toplamOperationTime = new TimeSpan();

                        List<TimeSpan> processTime = new List<TimeSpan>();
                        TimeSpan toplamProcessTime = new TimeSpan();

                        foreach (qmTicket ticket in model.Tickets.Where(ticket => ticket.CalledUserID == userId))
                        {
                            // Each stamp keeps its date and whole seconds, so a span past
                            // midnight stays right.
                            var p = new TimeSpan(ticket.PrintTime.Date.Ticks) + new TimeSpan(ticket.PrintTime.Hour, ticket.PrintTime.Minute, ticket.PrintTime.Second);
                            // CallingTime and EndTime are nullable, but the query dropped nulls,
                            // so reading .Value here cannot fail.
                            var c = new TimeSpan(ticket.CallingTime.Value.Date.Ticks) + new TimeSpan(ticket.CallingTime.Value.Hour, ticket.CallingTime.Value.Minute, ticket.CallingTime.Value.Second);
                            var e = new TimeSpan(ticket.EndTime.Value.Date.Ticks) + new TimeSpan(ticket.EndTime.Value.Hour, ticket.EndTime.Value.Minute, ticket.EndTime.Value.Second);
                            //seçilmiş tarih aralığındaki her bilette operasyon ve proses süreleri toplamları hesaplanıyor
                            var opTime = new TimeSpan(e.Ticks - c.Ticks);
                            // Operation time runs from the call to the end of service.
                            operationTime.Add(opTime);
                            toplamOperationTime += opTime;
                            // Process time runs from the print to the end, so it also covers the
                            // wait before the call.
                            var prTime = new TimeSpan(e.Ticks - p.Ticks);
                            processTime.Add(prTime);
                            toplamProcessTime += prTime;
                        }
                        //seçilmiş aralıktaki ortalama operasyon ve proses süreleri hesaplanıyor
                        toplamOperationTime = new TimeSpan(toplamOperationTime.Ticks / totalTicket);
                        // Tick division on whole-second spans. For example, spans of 120 s and 181
                        // s sum to 301 s and average 150.5 s, which shows as 00:02:30 because only
                        // whole Seconds are formatted.
                        toplamProcessTime = new TimeSpan(toplamProcessTime.Ticks / totalTicket);
                        if (operationTime.Count > 0 )
                        {
                            // A span longer than a day gets a leading days field, e.g. 1 day 2 h 3
                            // min 4 s prints "01:02:03:04"; shorter spans print hh:mm:ss.
                            if(operationTime.Min() > TimeSpan.FromDays(1))
                                reportProperty.MinOperationTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", operationTime.Min().Days, operationTime.Min().Hours, operationTime.Min().Minutes, operationTime.Min().Seconds);
                            else
                                reportProperty.MinOperationTime = string.Format("{0:00}:{1:00}:{2:00}", operationTime.Min().Hours, operationTime.Min().Minutes, operationTime.Min().Seconds);
                        }
                        if (operationTime.Count > 0)
                        {
                            // Same days-or-not choice as the minimum, applied to the longest
                            // operation span.
                            if (operationTime.Max() > TimeSpan.FromDays(1))
                                reportProperty.MaxOperationTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", operationTime.Max().Days, operationTime.Max().Hours, operationTime.Max().Minutes, operationTime.Max().Seconds);
                            else
                                reportProperty.MaxOperationTime = string.Format("{0:00}:{1:00}:{2:00}", operationTime.Max().Hours, operationTime.Max().Minutes, operationTime.Max().Seconds);
                        }
                        // The average has no Count guard because totalTicket > 0 ensures at least
                        // one span was added.
                        if (toplamOperationTime > TimeSpan.FromDays(1))
                        {
                            reportProperty.AverageOperationTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", toplamOperationTime.Days, toplamOperationTime.Hours, toplamOperationTime.Minutes, toplamOperationTime.Seconds);
                        }
                        else
                        {
                            {
                                reportProperty.AverageOperationTime = string.Format("{0:00}:{1:00}:{2:00}", toplamOperationTime.Hours, toplamOperationTime.Minutes, toplamOperationTime.Seconds);
                            }
                        }
                        // Process statistics repeat the operation pattern over the print-to-end
                        // spans.
                        if (processTime.Count > 0)
                        {
                            if (processTime.Min() > TimeSpan.FromDays(1))
                                reportProperty.MinProcessTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", processTime.Min().Days, processTime.Min().Hours, processTime.Min().Minutes, processTime.Min().Seconds);
                            else
                                reportProperty.MinProcessTime = string.Format("{0:00}:{1:00}:{2:00}", processTime.Min().Hours, processTime.Min().Minutes, processTime.Min().Seconds);
                        }
                        if (processTime.Count > 0)
                        {
                            if (processTime.Max() > TimeSpan.FromDays(1))
                                reportProperty.MaxProcessTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", processTime.Max().Days, processTime.Max().Hours, processTime.Max().Minutes, processTime.Max().Seconds);
                            else
                                reportProperty.MaxProcessTime = string.Format("{0:00}:{1:00}:{2:00}", processTime.Max().Hours, processTime.Max().Minutes, processTime.Max().Seconds);
                        }

                        // Same layout rule for the average process time.
                        if (toplamProcessTime > TimeSpan.FromDays(1))
                        {
                            reportProperty.AverageProcessTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", toplamProcessTime.Days, toplamProcessTime.Hours, toplamProcessTime.Minutes, toplamProcessTime.Seconds);
                        }
                        else
                        {
                            {
                                reportProperty.AverageProcessTime = string.Format("{0:00}:{1:00}:{2:00}", toplamProcessTime.Hours, toplamProcessTime.Minutes, toplamProcessTime.Seconds);
                            }
                        }

                        // Adds one row per user with tickets, in the order the users came back
                        // from qmUser.
                        model.ReportProperties.Add(reportProperty);
                    }

                }
                // Convert.ToInt32 turns a missing session value into 0 instead of throwing.
                model.Log.UserID = Convert.ToInt32(Session["MagicUser"]);
                // Needs exactly one qmReport whose name matches model.ReportName. SingleOrDefault
                // throws on duplicates, and with no match the ReportID read is on a null result.
                model.Log.ReportID = DBContext.qmReport.SingleOrDefault(report => report.ReportName == model.ReportName).ReportID;
                // Stamped with server local time.
                model.Log.RequestTime = DateTime.Now;
                DBContext.qmReportLog.Add(model.Log);
                DBContext.Entry(model.Log).State = EntityState.Added;
                // The log row is saved before rendering, so an error while saving means the report
                // is not shown.
                DBContext.SaveChanges();

                // The same model object, now filled with ReportProperties, becomes the view model.
                return View(model);
            }
        }


        #endregion
    }
}
