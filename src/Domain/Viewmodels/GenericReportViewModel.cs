/*
 * Carries everything a generic report page works with: the report and its log entry, lists of
 * entities (tickets, appointments, branches, customers, services, segments, terminals, users,
 * macros, user-branch links), report DTO lists and checkbox lists for choosing filters. It holds
 * no logic, and callers fill whichever lists a given report needs.
 */
using Dorrabex.EvneNo.Web.Domain.Dtos;
using Dorrabex.EvneNo.Web.Models;
using System.Collections.Generic;

namespace Dorrabex.EvneNo.Web.Domain.Viewmodels
{
    public class GenericReportViewModel : BaseViewModel
    {
        /// <summary>
        /// Every property is assigned here, the lists empty, so a view or controller can enumerate
        /// any list without a null check even when a report leaves it unfilled.
        /// </summary>
        public GenericReportViewModel()
        {
            Report = new qmReport();
            Log = new qmReportLog();
            Reports = new List<qmReport>();
            Tickets = new List<qmTicket>();
            GenericDto = new List<GenericDTO>();
            ReportDtos = new List<ReportDto>();
            Appointments = new List<qmAppointment>();
            Branches = new List<qmBranch>();
            Customers = new List<qmCustomer>();
            Services = new List<qmService>();
            Segments = new List<qmSegment>();
            Terminals = new List<qmTerminal>();
            Users = new List<qmUser>();
            Macros = new List<qmMacro>();
            UserBranches = new List<qmUserBranch>();
            BranchBoxes = new List<CheckBoxViewModel>();
            ServiceBoxes = new List<CheckBoxViewModel>();
            SegmentBoxes = new List<CheckBoxViewModel>();
            TerminalBoxes = new List<CheckBoxViewModel>();
            AppointmentBoxes = new List<CheckBoxViewModel>();
            MacroBoxes = new List<CheckBoxViewModel>();
            ServiceSegmentBoxes = new List<CheckBoxViewModel>();
        }

        public qmReport Report { get; set; }
        public qmReportLog Log { get; set; }
        public List<qmReport> Reports { get; set; }
        public List<qmTicket> Tickets { get; set; }
        public List<qmAppointment> Appointments { get; set; }
        public List<qmBranch> Branches { get; set; }
        public List<qmCustomer> Customers { get; set; }
        public List<qmService> Services { get; set; }
        public List<qmSegment> Segments { get; set; }
        public List<qmTerminal> Terminals { get; set; }
        public List<qmUser> Users { get; set; }
        public List<qmMacro> Macros { get; set; }
        public List<qmUserBranch> UserBranches { get; set; }
        public List<ReportDto> ReportDtos { get; set; }
        public List<GenericDTO> GenericDto { get; set; }
        /// <summary>
        /// Each `CheckBoxViewModel` list carries selectable entries whose `Checked` flags record
        /// what the user ticked; `ServiceSegmentBoxes` shares the same entry type as the others.
        /// </summary>
        public List<CheckBoxViewModel> BranchBoxes { get; set; }
        public List<CheckBoxViewModel> ServiceBoxes { get; set; }
        public List<CheckBoxViewModel> SegmentBoxes { get; set; }
        public List<CheckBoxViewModel> TerminalBoxes { get; set; }
        public List<CheckBoxViewModel> AppointmentBoxes { get; set; }
        public List<CheckBoxViewModel> MacroBoxes { get; set; }
        public List<CheckBoxViewModel> ServiceSegmentBoxes { get; set; }
    }
}
