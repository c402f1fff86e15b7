/*
 * Carries the inputs and results of report screens: the report and its log, a date range, name and
 * filter fields, ticket and timing metrics held as strings, and chart data lists. The constructor
 * gives every collection and the two entities a starting value except Customers, which stays null
 * until assigned.
 */
using Dorrabex.EvneNo.Web.Domain.Dtos;
using Dorrabex.EvneNo.Web.Domain.Enums;
using Dorrabex.EvneNo.Web.Models;
using System;
using System.Collections.Generic;

namespace Dorrabex.EvneNo.Web.Domain.Viewmodels
{
    public class ReportViewModel : BaseViewModel
    {
        /// <summary>
        /// Because each list starts empty, a view can loop over them without a null check,
        /// Customers excepted.
        /// </summary>
        public ReportViewModel()
        {
            Report = new qmReport();
            Log = new qmReportLog();
            Reports = new List<qmReport>();
            Logs = new List<qmReportLog>();
            Tickets = new List<qmTicket>();
            UserBranches = new List<CheckBoxViewModel>();
            // ReportProperties holds more ReportViewModel instances, each of which builds its own
            // full set of empty lists when constructed.
            ReportProperties = new List<ReportViewModel>();
            TicketCounts = new List<int>();
            JourneyDTO = new List<CustomerJourneyDTO>();
            Colours = new List<string>();
            BorderColours = new List<string>();
            // Each entry can be an array of any element type, since the list is typed only as
            // Array.
            Data = new List<Array>();

        }
        /// <summary>
        /// The single report and log entities start as fresh instances, separate from the Reports
        /// and Logs collections below.
        /// </summary>
        public qmReport Report { get; set; }
        public qmReportLog Log { get; set; }

        public ReportType ReportType { get; set; }
        public List<qmReport> Reports { get; set; }
        public List<qmReportLog> Logs { get; set; }
        /// <summary>
        /// Unless set, both dates keep DateTime's default value, DateTime.MinValue.
        /// </summary>
        public DateTime StartDate { get; set; }
        public DateTime FinishDate { get; set; }
        public string ReportName { get; set; }
        public string ServiceName { get; set; }
        public string BranchName { get; set; }
        public string TerminalNumber { get; set; }
        public string TerminalName { get; set; }
        public string SegmentName { get; set; }
        public string UserName { get; set; }
        public string UserRole { get; set; }
        public string CorporateNumber { get; set; }
        public string MacroName { get; set; }
        /// <summary>
        /// Name and Surname have internal setters, so only code inside this assembly can assign
        /// them.
        /// </summary>
        public string Name { get; internal set; }
        public string Surname { get; internal set; }
        /// <summary>
        /// Start, End and the ticket and time figures below are strings rather than numbers or
        /// DateTimes. Any arithmetic needs parsing first.
        /// </summary>
        public string Start { get; set; }
        public string End { get; set; }
        public string NotCalledTicket { get; set; }
        public string CalledTicket { get; set; }
        public string NoShowTicket { get; set; }
        public string TotalTicket { get; set; }
        public string PerformancePerc { get; set; }
        public string TotalVisit { get; set; }
        public string TicketNumber { get; set; }
        public string VisitDate { get; set; }
        public string SearchKey { get; set; }
        /// <summary>
        /// CustomerID and ReportID default to 0 when no value is assigned.
        /// </summary>
        public int CustomerID { get; set; }
        public int ReportID { get; set; }
        public string MinProcessTime { get; set; }
        public string MaxProcessTime { get; set; }
        public string AverageProcessTime { get; set; }
        public string MinOperationTime { get; set; }
        public string MaxOperationTime { get; set; }
        public string AverageOperationTime { get; set; }
        public string MinWaitingTime { get; set; }
        public string MaxWaitingTime { get; set; }
        public string AverageWaitingTime { get; set; }
        public string PrintTime { get; set; }
        public string CallTime { get; set; }
        public string EndTime { get; set; }
        public string WaitingTime { get; set; }
        public string CalledUserName { get; set; }
        public string CalledTerminalName { get; set; }
        public List<CheckBoxViewModel> UserBranches { get; set; }
        public List<ReportViewModel> ReportProperties { get; set; }
        public List<qmTicket> Tickets { get; set; }
        public List<int> TicketCounts { get; set; }
        /// <summary>
        /// Unlike the other lists, Customers is neither created in the constructor nor publicly
        /// settable from outside the assembly.
        /// </summary>
        public List<qmCustomer> Customers { get; internal set; }
        public List<CustomerJourneyDTO> JourneyDTO { get; set; }
        public List<string> Colours { get; set; }
        public List<string> BorderColours { get; set; }
        public List<Array> Data { get; set; }
    }
}
