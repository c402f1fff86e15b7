/*
 * Computes report figures from queue tickets for one entity in one branch over a date range, and
 * streams tabular report data to the browser as an Excel workbook. GetFigure builds raw SQL over
 * dbo.qmTicket, filtered by branch, by a column named by the caller and by print time. It then
 * counts rows, turns counts into a share of the tickets across every branch and entity, or, for
 * Classic, splits each called and finished ticket into time segments using its transfer records
 * and returns the shortest segment. ExportExcel treats the first array as the header row and each
 * later array as one data row, then writes the file into the current response.
 */
using Dorrabex.EvneNo.Web.Domain.Dtos;
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using Dorrabex.EvneNo.Web.Models;
using OfficeOpenXml;
using OfficeOpenXml.Table;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Xml.Linq;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public partial class ReportsController : BaseController
    {
        /// <summary>
        /// The return type depends on propertyType: a boxed double for Count, Normal and
        /// Percentage, a TimeSpan for Classic, and a bare object for Sum or any unknown type, so
        /// callers must check the runtime type before using the value. TEntity is only the row type
        /// the raw SQL results are mapped to before counting.
        /// </summary>
        public object GetFigure<TEntity>(string entityNameId, int entityId,
                                                            string property, string propertyType,
                                                            int branchId, DateTime startDate, DateTime endDate)
        {
            string query;
            string constrain;
            object result;
            int count = 0;
            // The caller's column name is wrapped in square brackets, with any "]" doubled, so the
            // text stays a single bracketed identifier in the WHERE clause.
            string column = "[" + (entityNameId ?? "").Replace("]", "]]") + "]";
            using (EvneNoEntities context = new EvneNoEntities())
            {
                query = "";
                constrain = "";
                if (propertyType == "Count" ||
                    propertyType == "Normal")
                {
                    // The property picks an extra filter that is appended to the WHERE clause;
                    // TotalTicket and unknown properties add nothing.
                    constrain = property == "TotalTicket" ? ""
                                : property == "TotalVisit" ? "And CustomerID IS NOT NULL"
                                : property == "CalledTicket" ? "And CallingTime IS NOT NULL"
                                : property == "NoShowTicket" ? "And NoShow IS NOT NULL"
                                : "";
                    // startDate is formatted as yyyy/MM/dd text, so only its date part reaches the
                    // query; endDate keeps its time, so the end day's tickets up to it count.
                    query = $"select * from dbo.qmTicket Where BranchID = {branchId} And {column} = {entityId}"
                            + $" And PrintTime >= '{startDate.ToString("yyyy/MM/dd")}' And PrintTime <= '{endDate.ToString("yyyy/MM/dd HH:mm:ss")}' {constrain}";
                    // The returned rows are enumerated as TEntity and counted, so every matching
                    // ticket row is read to produce the figure.
                    count = context.Database.SqlQuery<TEntity>(query).Count();
                    result = Convert.ToDouble(count);
                }
                else if (propertyType == "Percentage")
                {
                    // Here CalledTicket filters on CalledUserID, not on CallingTime as in the
                    // Count branch.
                    constrain = property == "TotalTicket" ? ""
                                : property == "CalledTicket" ? "And CalledUserID IS NOT NULL"
                                : property == "NoShowTicket" ? "And NoShow IS NOT NULL"
                                : "";
                    // The denominator has no branch or entity filter: it counts every ticket in
                    // the date range that meets the same extra filter.
                    var totalCount = Convert.ToDouble(context.Database
                                                                      .SqlQuery<TEntity>($"select * from dbo.qmTicket Where PrintTime >= '{startDate.ToString("yyyy/MM/dd")}' And PrintTime <= '{endDate.ToString("yyyy/MM/dd HH:mm:ss")}' {constrain}").Count());
                    // The numerator uses the same date range and extra filter, narrowed to this
                    // branch and entity.
                    var customerCount = Convert.ToDouble(context.Database
                                                                .SqlQuery<TEntity>($"select * from dbo.qmTicket Where BranchID = {branchId} And {column} = {entityId}"
                                                                + $" And PrintTime >= '{startDate.ToString("yyyy/MM/dd")}' And PrintTime <= '{endDate.ToString("yyyy/MM/dd HH:mm:ss")}' {constrain}").Count());
                    // Example: 50 matching tickets for the entity out of 200 overall gives 50 /
                    // 200 * 100 = 25.0. A zero denominator or a branchId of zero or below yields
                    // 0.0 instead of dividing.
                    result = (totalCount > 0 && branchId > 0) ? customerCount / totalCount * 100.0 : 0.0;
                }
                else if (propertyType == "Sum")
                {
                    // Sum has no calculation and returns a plain object.
                    result = new object();
                }
                else if (propertyType == "Classic")
                {
                    // Only tickets with print, call and end times are loaded, so the Value reads
                    // of CallingTime and EndTime below have values to read.
                    constrain = "And PrintTime IS NOT NULL And CallingTime IS NOT NULL And EndTime IS NOT NULL";
                    var tickets = context.Database
                                            .SqlQuery<qmTicket>($"select * from dbo.qmTicket Where BranchID = {branchId} And {column} = {entityId}"
                                                         + $" And PrintTime >= '{startDate.ToString("yyyy/MM/dd")}' And PrintTime <= '{endDate.ToString("yyyy/MM/dd HH:mm:ss")}' {constrain}")
                                            .ToList();
                    var listProcessTimes = new List<TimeSpan>();
                    var total = new TimeSpan();
                    foreach (var ticket in tickets)
                    {
                        var customerJourneys = new List<CustomerJourneyDTO>();
                        // Transfers and service transfers for the ticket are merged into one
                        // journey list; each Any() check and the loop that follows it run separate
                        // queries.
                        var transferList = context.qmTransfer.Where(transfer => transfer.TicketID == ticket.TicketID);
                        if (transferList.Any())
                        {
                            foreach (var transfer in transferList)
                            {
                                var temp = new CustomerJourneyDTO
                                {
                                    TicketID = ticket.TicketID,
                                    FirstCallTime = transfer.FirstCallTime,
                                    TransferTime = transfer.TransferTime,
                                    TransferCallTime = transfer.TransferCallTime,
                                };
                                customerJourneys.Add(temp);
                            }
                        }
                        var transferServiceList = context.qmTransferService.Where(transfer => transfer.TicketID == ticket.TicketID);
                        if (transferServiceList.Any())
                        {
                            foreach (var transfer in transferServiceList)
                            {
                                var temp = new CustomerJourneyDTO
                                {
                                    TicketID = ticket.TicketID,
                                    FirstCallTime = transfer.FirstCallTime,
                                    TransferTime = transfer.TransferTime,
                                    TransferCallTime = transfer.TransferCallTime,
                                };
                                customerJourneys.Add(temp);
                            }
                        }
                        // Sorting by TransferTime puts the steps in time order, which the segment
                        // arithmetic below relies on.
                        customerJourneys = customerJourneys.OrderBy(transfer => transfer.TransferTime).ToList();
                        // Only hour, minute and second are kept, so the date and fractional
                        // seconds are dropped; a call at 10:15:30.7 becomes 10:15:30. These
                        // time-of-day values are compared in ticks with the transfer times.
                        TimeSpan orgCallTime = new TimeSpan(ticket.CallingTime.Value.Hour, ticket.CallingTime.Value.Minute, ticket.CallingTime.Value.Second);
                        TimeSpan finishTime = new TimeSpan(ticket.EndTime.Value.Hour, ticket.EndTime.Value.Minute, ticket.EndTime.Value.Second);
                        if (customerJourneys.Count == 0)
                        {
                            // With no transfers the only segment is end minus call. If either time
                            // were null, the fallback is about minus 23 hours, which fails the
                            // check below, so nothing is added.
                            TimeSpan rp = ticket.EndTime - ticket.CallingTime ?? DateTime.Now - DateTime.Now.AddHours(23);
                            if (rp > TimeSpan.Zero)
                                listProcessTimes.Add(rp);
                        }
                        else if (customerJourneys.Count == 1)
                        {
                            // With one transfer there are two segments: from the original call to
                            // the transfer, and from the transfer call to the end.
                            TimeSpan wp = new TimeSpan(customerJourneys[0].TransferTime.Value.Ticks - orgCallTime.Ticks);
                            TimeSpan rp = new TimeSpan(finishTime.Ticks - customerJourneys[0].TransferCallTime.Value.Ticks);
                            TimeSpan tp = new TimeSpan();
                            tp += wp + rp;
                            if (tp > TimeSpan.Zero)
                                total += tp;
                            if (wp > TimeSpan.Zero)
                                listProcessTimes.Add(wp);
                            if (rp > TimeSpan.Zero)
                                listProcessTimes.Add(rp);
                        }
                        else
                        {
                            // With several transfers the ticket splits into a first segment from
                            // call to first transfer, middle segments from each transfer call to
                            // the next transfer, and a last segment from the final transfer call
                            // to the end. Example: call 10:00, transfers 10:05 (called 10:07) and
                            // 10:12 (called 10:15), end 10:20 give 5, 5 and 5 minutes.
                            TimeSpan bp = new TimeSpan();
                            for (int j = 0; j < customerJourneys.Count; j++)
                            {
                                var nextJourneyId = j + 1;
                                if (j == 0)
                                {
                                    var wp = new TimeSpan(customerJourneys[0].TransferTime.Value.Ticks - orgCallTime.Ticks);
                                    if (wp > TimeSpan.Zero)
                                        listProcessTimes.Add(wp);
                                    bp += wp;
                                }
                                if (j == customerJourneys.Count - 1)
                                {
                                    // For j = 0 the first segment is also taken above, and unless
                                    // the list has one step the else branch adds the middle
                                    // segment as well.
                                    var rp = new TimeSpan(finishTime.Ticks - customerJourneys[j].TransferCallTime.Value.Ticks);
                                    if (rp > TimeSpan.Zero)
                                        listProcessTimes.Add(rp);
                                    bp += rp;
                                }
                                else
                                {
                                    // Every step but the last runs from its transfer call to the
                                    // next step's transfer.
                                    var op = new TimeSpan(customerJourneys[nextJourneyId].TransferTime.Value.Ticks - customerJourneys[j].TransferCallTime.Value.Ticks);
                                    if (op > TimeSpan.Zero)
                                        listProcessTimes.Add(op);
                                    bp += op;
                                }
                            }
                            total += bp;
                        }
                    }
                    if (listProcessTimes.Count > 0)
                    {
                        // Segments of zero or negative length were never added, so this is the
                        // shortest positive segment over all loaded tickets.
                        result = listProcessTimes.Min();
                    }
                    else
                    {
                        // No positive segment from any ticket gives a zero TimeSpan.
                        result = new TimeSpan();
                    }
                }
                else
                {
                    result = new object();
                }
            }
            return result;
        }

        /// <summary>
        /// data must hold at least one array, because data[0] is read as the header row, and no
        /// array may hold more than 24 values, since columns are addressed only through the letters
        /// A to X.
        /// </summary>
        public void ExportExcel(List<Array> data)
        {
            // Index i maps to a column letter, so value 0 goes to column A and value 23 to column
            // X.
            var alphabets = new List<string>();
            alphabets.Add("A");
            alphabets.Add("B");
            alphabets.Add("C");
            alphabets.Add("D");
            alphabets.Add("E");
            alphabets.Add("F");
            alphabets.Add("G");
            alphabets.Add("H");
            alphabets.Add("I");
            alphabets.Add("J");
            alphabets.Add("K");
            alphabets.Add("L");
            alphabets.Add("M");
            alphabets.Add("N");
            alphabets.Add("O");
            alphabets.Add("P");
            alphabets.Add("Q");
            alphabets.Add("R");
            alphabets.Add("S");
            alphabets.Add("T");
            alphabets.Add("U");
            alphabets.Add("V");
            alphabets.Add("W");
            alphabets.Add("X");

            ExcelPackage excel = new ExcelPackage();
            // The sheet name carries the current long date and short time, both formatted by the
            // server's culture.
            var workSheet = excel.Workbook.Worksheets.Add("Report " + DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToShortTimeString());
            // The header array fills row 1, one value per column.
            for (int i = 0; i < data[0].Length; i++)
                workSheet.Cells[alphabets[i] + "1"].Value = data[0].GetValue(i);
 
            // Data rows start at row 2 and go down in list order, so data[1] lands on row 2 and
            // data[5] on row 6.
            int displayRowNum = 2;
            for (int i = 1; i < data.Count; i++)
            {
                for (int j = 0; j < data[i].Length; j++)
                    workSheet.Cells[String.Format(alphabets[j] + "{0}", displayRowNum)].Value = data[i].GetValue(j);
                displayRowNum++;
            }
            // Column widths are fitted over A to AZ, a wider range than the letters used above.
            workSheet.Cells["A:AZ"].AutoFitColumns();
            // Clearing first means only the workbook bytes are sent as the response body.
            Response.Clear();
            Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
            // The attachment disposition makes the browser download the file under a name built
            // from the current long date.
            Response.AddHeader("content-disposition", "attachment; filename=\"" + "Report-" + DateTime.Now.ToLongDateString() + ".xlsx\"");
            Response.BinaryWrite(excel.GetAsByteArray());
            // Ending the response stops the request after the workbook is written, so nothing
            // after this call runs.
            Response.End();
        }
    }
}
