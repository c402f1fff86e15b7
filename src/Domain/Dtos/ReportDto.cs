/*
 * Holds one row of a visit report. Dates, times and durations arrive already formatted as strings,
 * and only AverageTime and the min and max lists keep TimeSpan values. The constructor creates
 * both lists empty, so callers can append to them at once.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace Dorrabex.EvneNo.Web.Domain.Dtos
{
    public class ReportDto
    {
        public ReportDto()
        {
            MinList = new List<TimeSpan>();
            MaxList = new List<TimeSpan>();
        }

        public int TicketId { get; set; }
        public string TicketNumber { get; set; }
        public string BranchName { get; set; }
        public string ServiceName { get; set; }
        public string SegmentName { get; set; }
        public string TerminalNumber { get; set; }
        public string TellerName { get; set; }
        /// <summary>
        /// These strings are stored exactly as the caller formatted them, and nothing here converts
        /// them back to times.
        /// </summary>
        public string VisitDate { get; set; }
        public string PrintTime { get; set; }
        public string CallTime { get; set; }
        public string EndTime { get; set; }
        public string WaitingTime { get; set; }
        public string OperationTime { get; set; }
        public string ProcessTime { get; set; }
        public string CustomerName { get; set; }
        public string CustomerSurname { get; set; }
        /// <summary>
        /// CustomerFullname is set on its own and is not built from Name and Surname here.
        /// </summary>
        public string CustomerFullname { get; set; }
        public TimeSpan AverageTime { get; set; }
        public List<TimeSpan> MinList { get; set; }
        public List<TimeSpan> MaxList { get; set; }
    }
}
