// ReportSet: the typed DataSet behind the ReportViewer exports of ReporterController.
// The designer's ReportSet.xsd is not in the repository, so the tables below were written by
// hand from their callers (ReporterController*.cs), which fill every row by column index: the
// column order and types follow those callers. No table adapters are used.
namespace Dorrabex.EvneNo.Web.Models {
    
    
    /// <summary>
    ///Represents a strongly typed in-memory cache of data.
    ///</summary>
    public partial class ReportSet : global::System.Data.DataSet {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
        public partial class AppointmentReportRowChangeEvent : global::System.EventArgs {
            private AppointmentReportRow eventRow;
            private global::System.Data.DataRowAction eventAction;
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
            public AppointmentReportRowChangeEvent(AppointmentReportRow row, global::System.Data.DataRowAction action) {
                this.eventRow = row;
                this.eventAction = action;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
            public AppointmentReportRow Row {
                get {
                    return this.eventRow;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
            public global::System.Data.DataRowAction Action {
                get {
                    return this.eventAction;
                }
            }
        }
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
        public partial class DetailedTicketJourneyReportRowChangeEvent : global::System.EventArgs {
            private DetailedTicketJourneyReportRow eventRow;
            private global::System.Data.DataRowAction eventAction;
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
            public DetailedTicketJourneyReportRowChangeEvent(DetailedTicketJourneyReportRow row, global::System.Data.DataRowAction action) {
                this.eventRow = row;
                this.eventAction = action;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
            public DetailedTicketJourneyReportRow Row {
                get {
                    return this.eventRow;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
            public global::System.Data.DataRowAction Action {
                get {
                    return this.eventAction;
                }
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
        public partial class VotebookReportRowChangeEvent : global::System.EventArgs {
            private VotebookReportRow eventRow;
            private global::System.Data.DataRowAction eventAction;
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
            public VotebookReportRowChangeEvent(VotebookReportRow row, global::System.Data.DataRowAction action) {
                this.eventRow = row;
                this.eventAction = action;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
            public VotebookReportRow Row {
                get {
                    return this.eventRow;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
            public global::System.Data.DataRowAction Action {
                get {
                    return this.eventAction;
                }
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
        public partial class BranchBasedReportRowChangeEvent : global::System.EventArgs {
            private BranchBasedReportRow eventRow;
            private global::System.Data.DataRowAction eventAction;
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
            public BranchBasedReportRowChangeEvent(BranchBasedReportRow row, global::System.Data.DataRowAction action) {
                this.eventRow = row;
                this.eventAction = action;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
            public BranchBasedReportRow Row {
                get {
                    return this.eventRow;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
            public global::System.Data.DataRowAction Action {
                get {
                    return this.eventAction;
                }
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
        public partial class CustomerBasedReportRowChangeEvent : global::System.EventArgs {
            private CustomerBasedReportRow eventRow;
            private global::System.Data.DataRowAction eventAction;
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
            public CustomerBasedReportRowChangeEvent(CustomerBasedReportRow row, global::System.Data.DataRowAction action) {
                this.eventRow = row;
                this.eventAction = action;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
            public CustomerBasedReportRow Row {
                get {
                    return this.eventRow;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
            public global::System.Data.DataRowAction Action {
                get {
                    return this.eventAction;
                }
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
        public partial class DetailedTicketReportRowChangeEvent : global::System.EventArgs {
            private DetailedTicketReportRow eventRow;
            private global::System.Data.DataRowAction eventAction;
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
            public DetailedTicketReportRowChangeEvent(DetailedTicketReportRow row, global::System.Data.DataRowAction action) {
                this.eventRow = row;
                this.eventAction = action;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
            public DetailedTicketReportRow Row {
                get {
                    return this.eventRow;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
            public global::System.Data.DataRowAction Action {
                get {
                    return this.eventAction;
                }
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
        public partial class SegmentBasedReportRowChangeEvent : global::System.EventArgs {
            private SegmentBasedReportRow eventRow;
            private global::System.Data.DataRowAction eventAction;
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
            public SegmentBasedReportRowChangeEvent(SegmentBasedReportRow row, global::System.Data.DataRowAction action) {
                this.eventRow = row;
                this.eventAction = action;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
            public SegmentBasedReportRow Row {
                get {
                    return this.eventRow;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
            public global::System.Data.DataRowAction Action {
                get {
                    return this.eventAction;
                }
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
        public partial class ServiceBasedReportRowChangeEvent : global::System.EventArgs {
            private ServiceBasedReportRow eventRow;
            private global::System.Data.DataRowAction eventAction;
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
            public ServiceBasedReportRowChangeEvent(ServiceBasedReportRow row, global::System.Data.DataRowAction action) {
                this.eventRow = row;
                this.eventAction = action;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
            public ServiceBasedReportRow Row {
                get {
                    return this.eventRow;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
            public global::System.Data.DataRowAction Action {
                get {
                    return this.eventAction;
                }
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
        public partial class TerminalBasedReportRowChangeEvent : global::System.EventArgs {
            private TerminalBasedReportRow eventRow;
            private global::System.Data.DataRowAction eventAction;
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
            public TerminalBasedReportRowChangeEvent(TerminalBasedReportRow row, global::System.Data.DataRowAction action) {
                this.eventRow = row;
                this.eventAction = action;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
            public TerminalBasedReportRow Row {
                get {
                    return this.eventRow;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
            public global::System.Data.DataRowAction Action {
                get {
                    return this.eventAction;
                }
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
        public partial class UserBasedReportRowChangeEvent : global::System.EventArgs {
            private UserBasedReportRow eventRow;
            private global::System.Data.DataRowAction eventAction;
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
            public UserBasedReportRowChangeEvent(UserBasedReportRow row, global::System.Data.DataRowAction action) {
                this.eventRow = row;
                this.eventAction = action;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
            public UserBasedReportRow Row {
                get {
                    return this.eventRow;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
            public global::System.Data.DataRowAction Action {
                get {
                    return this.eventAction;
                }
            }
        }

        /// <summary>
        ///The "AppointmentReport" table, filled by index in ReporterController.CustomerAndAppointmentReports.cs (AppointmentReport).
        ///</summary>
        public partial class AppointmentReportDataTable : global::System.Data.TypedTableBase<AppointmentReportRow> {
            
            public AppointmentReportDataTable() {
                this.TableName = "AppointmentReport";
                this.Columns.Add("AppointmentName", typeof(string));       // [0]
                this.Columns.Add("TicketNumber", typeof(string));          // [1]
                this.Columns.Add("BranchName", typeof(string));            // [2]
                this.Columns.Add("CustomerName", typeof(string));          // [3]
                this.Columns.Add("TerminalName", typeof(string));          // [4]
                this.Columns.Add("CalledUser", typeof(string));            // [5]
                this.Columns.Add("PrintDate", typeof(string));             // [6]
                this.Columns.Add("PrintTime", typeof(string));             // [7]
                this.Columns.Add("TicketNote", typeof(string));            // [8]
                this.Columns.Add("ReportOperator", typeof(string));        // [9]
                this.Columns.Add("SignUser", typeof(string));              // [10]
                this.Columns.Add("SignDescription", typeof(string));       // [11]
                this.Columns.Add("PlaceName", typeof(string));             // [12]
                this.Columns.Add("Period", typeof(string));                // [13]
            }
            
            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new AppointmentReportRow(builder);
            }
            
            protected override global::System.Type GetRowType() {
                return typeof(AppointmentReportRow);
            }
        }
        
        /// <summary>
        ///A row of <see cref="AppointmentReportDataTable"/>.
        ///</summary>
        public partial class AppointmentReportRow : global::System.Data.DataRow {
            
            internal AppointmentReportRow(global::System.Data.DataRowBuilder rb) : base(rb) {
            }
        }
        
        /// <summary>
        ///The "BranchBasedReport" table, filled by index in ReporterController.BranchBasedReport.cs (BranchBasedReport).
        ///</summary>
        public partial class BranchBasedReportDataTable : global::System.Data.TypedTableBase<BranchBasedReportRow> {
            
            public BranchBasedReportDataTable() {
                this.TableName = "BranchBasedReport";
                this.Columns.Add("BranchName", typeof(string));            // [0]
                this.Columns.Add("ServedCount", typeof(int));              // [1]
                this.Columns.Add("UnservedCount", typeof(int));            // [2]
                this.Columns.Add("NoShowCount", typeof(int));              // [3]
                this.Columns.Add("TotalCount", typeof(int));               // [4]
                this.Columns.Add("MinWaitingTime", typeof(string));        // [5]
                this.Columns.Add("MaxWaitingTime", typeof(string));        // [6]
                this.Columns.Add("AvgWaitingTime", typeof(string));        // [7]
                this.Columns.Add("MinProcessTime", typeof(string));        // [8]
                this.Columns.Add("MaxProcessTime", typeof(string));        // [9]
                this.Columns.Add("AvgProcessTime", typeof(string));        // [10]
                this.Columns.Add("MinOperationTime", typeof(string));      // [11]
                this.Columns.Add("MaxOperationTime", typeof(string));      // [12]
                this.Columns.Add("AvgOperationTime", typeof(string));      // [13]
                this.Columns.Add("BranchUser", typeof(string));            // [14]
                this.Columns.Add("SignUser", typeof(string));              // [15]
                this.Columns.Add("SignDescription", typeof(string));       // [16]
                this.Columns.Add("PlaceName", typeof(string));             // [17]
                this.Columns.Add("Period", typeof(string));                // [18]
            }
            
            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new BranchBasedReportRow(builder);
            }
            
            protected override global::System.Type GetRowType() {
                return typeof(BranchBasedReportRow);
            }
        }
        
        /// <summary>
        ///A row of <see cref="BranchBasedReportDataTable"/>.
        ///</summary>
        public partial class BranchBasedReportRow : global::System.Data.DataRow {
            
            internal BranchBasedReportRow(global::System.Data.DataRowBuilder rb) : base(rb) {
            }
        }
        
        /// <summary>
        ///The "CustomerBasedReport" table, filled by index in ReporterController.CustomerAndAppointmentReports.cs (CustomerBasedReport).
        ///</summary>
        public partial class CustomerBasedReportDataTable : global::System.Data.TypedTableBase<CustomerBasedReportRow> {
            
            public CustomerBasedReportDataTable() {
                this.TableName = "CustomerBasedReport";
                this.Columns.Add("CustomerName", typeof(string));          // [0]
                this.Columns.Add("PhoneStatus", typeof(string));           // [1]
                this.Columns.Add("TabletStatus", typeof(string));          // [2]
                this.Columns.Add("GeneralNote", typeof(string));           // [3]
                this.Columns.Add("EMail", typeof(string));                 // [4]
                this.Columns.Add("Phone", typeof(string));                 // [5]
                this.Columns.Add("UniqueID", typeof(string));              // [6]
                this.Columns.Add("Address", typeof(string));               // [7]
                this.Columns.Add("Country", typeof(string));               // [8]
                this.Columns.Add("TicketCount", typeof(int));              // [9]
                this.Columns.Add("TicketNumber", typeof(string));          // [10]
                this.Columns.Add("ServiceName", typeof(string));           // [11]
                this.Columns.Add("SegmentName", typeof(string));           // [12]
                this.Columns.Add("TerminalName", typeof(string));          // [13]
                this.Columns.Add("CalledUser", typeof(string));            // [14]
                this.Columns.Add("PrintDate", typeof(string));             // [15]
                this.Columns.Add("PrintTime", typeof(string));             // [16]
                this.Columns.Add("CallingTime", typeof(string));           // [17]
                this.Columns.Add("EndTime", typeof(string));               // [18]
                this.Columns.Add("NoShow", typeof(string));                // [19]
                this.Columns.Add("TicketNote", typeof(string));            // [20]
                this.Columns.Add("AutoTransfer", typeof(string));          // [21]
                this.Columns.Add("Appointment", typeof(string));           // [22]
                this.Columns.Add("ReservedUser", typeof(string));          // [23]
                this.Columns.Add("SignUser", typeof(string));              // [24]
                this.Columns.Add("SignDescription", typeof(string));       // [25]
                this.Columns.Add("PlaceName", typeof(string));             // [26]
                this.Columns.Add("Period", typeof(string));                // [27]
            }
            
            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new CustomerBasedReportRow(builder);
            }
            
            protected override global::System.Type GetRowType() {
                return typeof(CustomerBasedReportRow);
            }
        }
        
        /// <summary>
        ///A row of <see cref="CustomerBasedReportDataTable"/>.
        ///</summary>
        public partial class CustomerBasedReportRow : global::System.Data.DataRow {
            
            internal CustomerBasedReportRow(global::System.Data.DataRowBuilder rb) : base(rb) {
            }
        }
        
        /// <summary>
        ///The "DetailedTicketJourneyReport" table, filled by index in ReporterController.DetailedTicketJourney.cs (DetailedTicketJourney).
        ///</summary>
        public partial class DetailedTicketJourneyReportDataTable : global::System.Data.TypedTableBase<DetailedTicketJourneyReportRow> {
            
            public DetailedTicketJourneyReportDataTable() {
                this.TableName = "DetailedTicketJourneyReport";
                this.Columns.Add("TicketNumber", typeof(string));          // [0]
                this.Columns.Add("BranchName", typeof(string));            // [1]
                this.Columns.Add("ServiceName", typeof(string));           // [2]
                this.Columns.Add("SegmentName", typeof(string));           // [3]
                this.Columns.Add("TerminalName", typeof(string));          // [4]
                this.Columns.Add("CalledUser", typeof(string));            // [5]
                this.Columns.Add("PrintDate", typeof(string));             // [6]
                this.Columns.Add("PrintTime", typeof(string));             // [7]
                this.Columns.Add("CallingTime", typeof(string));           // [8]
                this.Columns.Add("EndTime", typeof(string));               // [9]
                this.Columns.Add("WaitingTime", typeof(string));           // [10]
                this.Columns.Add("ProcessTime", typeof(string));           // [11]
                this.Columns.Add("OperationTime", typeof(string));         // [12]
                this.Columns.Add("JourneyDetail", typeof(string));         // [13]
                this.Columns.Add("ReportOperator", typeof(string));        // [14]
                this.Columns.Add("SignUser", typeof(string));              // [15]
                this.Columns.Add("SignDescription", typeof(string));       // [16]
                this.Columns.Add("PlaceName", typeof(string));             // [17]
                this.Columns.Add("Period", typeof(string));                // [18]
            }
            
            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new DetailedTicketJourneyReportRow(builder);
            }
            
            protected override global::System.Type GetRowType() {
                return typeof(DetailedTicketJourneyReportRow);
            }
        }
        
        /// <summary>
        ///A row of <see cref="DetailedTicketJourneyReportDataTable"/>.
        ///</summary>
        public partial class DetailedTicketJourneyReportRow : global::System.Data.DataRow {
            
            internal DetailedTicketJourneyReportRow(global::System.Data.DataRowBuilder rb) : base(rb) {
            }
        }
        
        /// <summary>
        ///The "DetailedTicketReport" table, filled by index in ReporterController.DetailedTicketReport.cs (DetailedTicketReport).
        ///</summary>
        public partial class DetailedTicketReportDataTable : global::System.Data.TypedTableBase<DetailedTicketReportRow> {
            
            public DetailedTicketReportDataTable() {
                this.TableName = "DetailedTicketReport";
                this.Columns.Add("TicketNumber", typeof(string));          // [0]
                this.Columns.Add("BranchName", typeof(string));            // [1]
                this.Columns.Add("ServiceName", typeof(string));           // [2]
                this.Columns.Add("SegmentName", typeof(string));           // [3]
                this.Columns.Add("TerminalNumber", typeof(int));           // [4]
                this.Columns.Add("CalledUser", typeof(string));            // [5]
                this.Columns.Add("PrintDate", typeof(string));             // [6]
                this.Columns.Add("PrintTime", typeof(string));             // [7]
                this.Columns.Add("CallingTime", typeof(string));           // [8]
                this.Columns.Add("EndTime", typeof(string));               // [9]
                this.Columns.Add("WaitingTime", typeof(string));           // [10]
                this.Columns.Add("ProcessTime", typeof(string));           // [11]
                this.Columns.Add("OperationTime", typeof(string));         // [12]
                this.Columns.Add("TransferCount", typeof(int));            // [13]
                this.Columns.Add("ReportOperator", typeof(string));        // [14]
                this.Columns.Add("SignUser", typeof(string));              // [15]
                this.Columns.Add("SignDescription", typeof(string));       // [16]
                this.Columns.Add("PlaceName", typeof(string));             // [17]
                this.Columns.Add("Period", typeof(string));                // [18]
            }
            
            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new DetailedTicketReportRow(builder);
            }
            
            protected override global::System.Type GetRowType() {
                return typeof(DetailedTicketReportRow);
            }
        }
        
        /// <summary>
        ///A row of <see cref="DetailedTicketReportDataTable"/>.
        ///</summary>
        public partial class DetailedTicketReportRow : global::System.Data.DataRow {
            
            internal DetailedTicketReportRow(global::System.Data.DataRowBuilder rb) : base(rb) {
            }
        }
        
        /// <summary>
        ///The "SegmentBasedReport" table, filled by index in ReporterController.SegmentBasedReport.cs (SegmentBasedReport).
        ///</summary>
        public partial class SegmentBasedReportDataTable : global::System.Data.TypedTableBase<SegmentBasedReportRow> {
            
            public SegmentBasedReportDataTable() {
                this.TableName = "SegmentBasedReport";
                this.Columns.Add("SegmentName", typeof(string));           // [0]
                this.Columns.Add("ServedCount", typeof(int));              // [1]
                this.Columns.Add("UnservedCount", typeof(int));            // [2]
                this.Columns.Add("NoShowCount", typeof(int));              // [3]
                this.Columns.Add("TotalCount", typeof(int));               // [4]
                this.Columns.Add("MinWaitingTime", typeof(string));        // [5]
                this.Columns.Add("MaxWaitingTime", typeof(string));        // [6]
                this.Columns.Add("AvgWaitingTime", typeof(string));        // [7]
                this.Columns.Add("MinProcessTime", typeof(string));        // [8]
                this.Columns.Add("MaxProcessTime", typeof(string));        // [9]
                this.Columns.Add("AvgProcessTime", typeof(string));        // [10]
                this.Columns.Add("MinOperationTime", typeof(string));      // [11]
                this.Columns.Add("MaxOperationTime", typeof(string));      // [12]
                this.Columns.Add("AvgOperationTime", typeof(string));      // [13]
                this.Columns.Add("ReportOperator", typeof(string));        // [14]
                this.Columns.Add("SignUser", typeof(string));              // [15]
                this.Columns.Add("SignDescription", typeof(string));       // [16]
                this.Columns.Add("PlaceName", typeof(string));             // [17]
                this.Columns.Add("Period", typeof(string));                // [18]
                this.Columns.Add("ServiceName", typeof(string));           // [19]
            }
            
            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new SegmentBasedReportRow(builder);
            }
            
            protected override global::System.Type GetRowType() {
                return typeof(SegmentBasedReportRow);
            }
        }
        
        /// <summary>
        ///A row of <see cref="SegmentBasedReportDataTable"/>.
        ///</summary>
        public partial class SegmentBasedReportRow : global::System.Data.DataRow {
            
            internal SegmentBasedReportRow(global::System.Data.DataRowBuilder rb) : base(rb) {
            }
        }
        
        /// <summary>
        ///The "ServiceBasedReport" table, filled by index in ReporterController.ServiceBasedReport.cs (ServiceBasedReport).
        ///</summary>
        public partial class ServiceBasedReportDataTable : global::System.Data.TypedTableBase<ServiceBasedReportRow> {
            
            public ServiceBasedReportDataTable() {
                this.TableName = "ServiceBasedReport";
                this.Columns.Add("ServiceName", typeof(string));           // [0]
                this.Columns.Add("RecalledCount", typeof(int));            // [1]
                this.Columns.Add("UnservedCount", typeof(int));            // [2]
                this.Columns.Add("ReterminatedCount", typeof(int));        // [3]
                this.Columns.Add("ReterminatedToBranchCount", typeof(int)); // [4]
                this.Columns.Add("MinWaitingTime", typeof(string));        // [5]
                this.Columns.Add("MaxWaitingTime", typeof(string));        // [6]
                this.Columns.Add("AvgWaitingTime", typeof(string));        // [7]
                this.Columns.Add("MinProcessTime", typeof(string));        // [8]
                this.Columns.Add("MaxProcessTime", typeof(string));        // [9]
                this.Columns.Add("AvgProcessTime", typeof(string));        // [10]
                this.Columns.Add("MinOperationTime", typeof(string));      // [11]
                this.Columns.Add("MaxOperationTime", typeof(string));      // [12]
                this.Columns.Add("AvgOperationTime", typeof(string));      // [13]
                this.Columns.Add("ReportOperator", typeof(string));        // [14]
                this.Columns.Add("SignUser", typeof(string));              // [15]
                this.Columns.Add("SignDescription", typeof(string));       // [16]
                this.Columns.Add("PlaceName", typeof(string));             // [17]
                this.Columns.Add("Period", typeof(string));                // [18]
            }
            
            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new ServiceBasedReportRow(builder);
            }
            
            protected override global::System.Type GetRowType() {
                return typeof(ServiceBasedReportRow);
            }
        }
        
        /// <summary>
        ///A row of <see cref="ServiceBasedReportDataTable"/>.
        ///</summary>
        public partial class ServiceBasedReportRow : global::System.Data.DataRow {
            
            internal ServiceBasedReportRow(global::System.Data.DataRowBuilder rb) : base(rb) {
            }
        }
        
        /// <summary>
        ///The "TerminalBasedReport" table, filled by index in ReporterController.TerminalBasedReport.cs (TerminalBasedReport).
        ///</summary>
        public partial class TerminalBasedReportDataTable : global::System.Data.TypedTableBase<TerminalBasedReportRow> {
            
            public TerminalBasedReportDataTable() {
                this.TableName = "TerminalBasedReport";
                this.Columns.Add("TerminalName", typeof(string));          // [0]
                this.Columns.Add("TerminalNumber", typeof(int));           // [1]
                this.Columns.Add("BranchName", typeof(string));            // [2]
                this.Columns.Add("TicketCount", typeof(int));              // [3]
                this.Columns.Add("MinWaitingTime", typeof(string));        // [4]
                this.Columns.Add("MaxWaitingTime", typeof(string));        // [5]
                this.Columns.Add("AvgWaitingTime", typeof(string));        // [6]
                this.Columns.Add("MinProcessTime", typeof(string));        // [7]
                this.Columns.Add("MaxProcessTime", typeof(string));        // [8]
                this.Columns.Add("AvgProcessTime", typeof(string));        // [9]
                this.Columns.Add("MinOperationTime", typeof(string));      // [10]
                this.Columns.Add("MaxOperationTime", typeof(string));      // [11]
                this.Columns.Add("AvgOperationTime", typeof(string));      // [12]
                this.Columns.Add("ReportOperator", typeof(string));        // [13]
                this.Columns.Add("SignUser", typeof(string));              // [14]
                this.Columns.Add("SignDescription", typeof(string));       // [15]
                this.Columns.Add("PlaceName", typeof(string));             // [16]
                this.Columns.Add("Period", typeof(string));                // [17]
            }
            
            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new TerminalBasedReportRow(builder);
            }
            
            protected override global::System.Type GetRowType() {
                return typeof(TerminalBasedReportRow);
            }
        }
        
        /// <summary>
        ///A row of <see cref="TerminalBasedReportDataTable"/>.
        ///</summary>
        public partial class TerminalBasedReportRow : global::System.Data.DataRow {
            
            internal TerminalBasedReportRow(global::System.Data.DataRowBuilder rb) : base(rb) {
            }
        }
        
        /// <summary>
        ///The "UserBasedReport" table, filled by index in ReporterController.UserBasedReport.cs (UserBasedReport).
        ///</summary>
        public partial class UserBasedReportDataTable : global::System.Data.TypedTableBase<UserBasedReportRow> {
            
            public UserBasedReportDataTable() {
                this.TableName = "UserBasedReport";
                this.Columns.Add("FullName", typeof(string));              // [0]
                this.Columns.Add("CorporateNumber", typeof(string));       // [1]
                this.Columns.Add("ServedCount", typeof(int));              // [2]
                this.Columns.Add("NoShowCount", typeof(int));              // [3]
                this.Columns.Add("TicketCount", typeof(int));              // [4]
                this.Columns.Add("MinWaitingTime", typeof(string));        // [5]
                this.Columns.Add("MaxWaitingTime", typeof(string));        // [6]
                this.Columns.Add("AvgWaitingTime", typeof(string));        // [7]
                this.Columns.Add("MinProcessTime", typeof(string));        // [8]
                this.Columns.Add("MaxProcessTime", typeof(string));        // [9]
                this.Columns.Add("AvgProcessTime", typeof(string));        // [10]
                this.Columns.Add("MinOperationTime", typeof(string));      // [11]
                this.Columns.Add("MaxOperationTime", typeof(string));      // [12]
                this.Columns.Add("AvgOperationTime", typeof(string));      // [13]
                this.Columns.Add("ReportOperator", typeof(string));        // [14]
                this.Columns.Add("SignUser", typeof(string));              // [15]
                this.Columns.Add("SignDescription", typeof(string));       // [16]
                this.Columns.Add("PlaceName", typeof(string));             // [17]
                this.Columns.Add("Period", typeof(string));                // [18]
            }
            
            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new UserBasedReportRow(builder);
            }
            
            protected override global::System.Type GetRowType() {
                return typeof(UserBasedReportRow);
            }
        }
        
        /// <summary>
        ///A row of <see cref="UserBasedReportDataTable"/>.
        ///</summary>
        public partial class UserBasedReportRow : global::System.Data.DataRow {
            
            internal UserBasedReportRow(global::System.Data.DataRowBuilder rb) : base(rb) {
            }
        }
        
        /// <summary>
        ///The "VotebookReport" table, filled by index in ReporterController.cs (GeneralVotebook).
        ///</summary>
        public partial class VotebookReportDataTable : global::System.Data.TypedTableBase<VotebookReportRow> {
            
            public VotebookReportDataTable() {
                this.TableName = "VotebookReport";
                this.Columns.Add("VotebookName", typeof(string));          // [0]
                this.Columns.Add("SurveyDate", typeof(global::System.DateTime)); // [1]
                this.Columns.Add("TotalPoint", typeof(int));               // [2]
                this.Columns.Add("BranchName", typeof(string));            // [3]
                this.Columns.Add("TicketNumber", typeof(string));          // [4]
                this.Columns.Add("CustomerName", typeof(string));          // [5]
                this.Columns.Add("CalledUser", typeof(string));            // [6]
                this.Columns.Add("TerminalName", typeof(string));          // [7]
                this.Columns.Add("Comments", typeof(string));              // [8]
                this.Columns.Add("Period", typeof(string));                // [9]
                this.Columns.Add("ReportOperator", typeof(string));        // [10]
                this.Columns.Add("SignUser", typeof(string));              // [11]
                this.Columns.Add("SignDescription", typeof(string));       // [12]
                this.Columns.Add("PlaceName", typeof(string));             // [13]
                this.Columns.Add("Duration", typeof(global::System.TimeSpan)); // [14]
            }
            
            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new VotebookReportRow(builder);
            }
            
            protected override global::System.Type GetRowType() {
                return typeof(VotebookReportRow);
            }
        }
        
        /// <summary>
        ///A row of <see cref="VotebookReportDataTable"/>.
        ///</summary>
        public partial class VotebookReportRow : global::System.Data.DataRow {
            
            internal VotebookReportRow(global::System.Data.DataRowBuilder rb) : base(rb) {
            }
        }

        /// <summary>
        ///Represents the method that will handle the <see cref="AppointmentReportRowChanging"/> or <see cref="AppointmentReportRowChanged"/> event.
        ///</summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
        public delegate void AppointmentReportRowChangeEventHandler(object sender, AppointmentReportRowChangeEvent e);
        
        /// <summary>
        ///Represents the method that will handle the <see cref="BranchBasedReportRowChanging"/> or <see cref="BranchBasedReportRowChanged"/> event.
        ///</summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
        public delegate void BranchBasedReportRowChangeEventHandler(object sender, BranchBasedReportRowChangeEvent e);
        
        /// <summary>
        ///Represents the method that will handle the <see cref="CustomerBasedReportRowChanging"/> or <see cref="CustomerBasedReportRowChanged"/> event.
        ///</summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
        public delegate void CustomerBasedReportRowChangeEventHandler(object sender, CustomerBasedReportRowChangeEvent e);
        
        /// <summary>
        ///Represents the method that will handle the <see cref="DetailedTicketJourneyReportRowChanging"/> or <see cref="DetailedTicketJourneyReportRowChanged"/> event.
        ///</summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
        public delegate void DetailedTicketJourneyReportRowChangeEventHandler(object sender, DetailedTicketJourneyReportRowChangeEvent e);
        
        /// <summary>
        ///Represents the method that will handle the <see cref="DetailedTicketReportRowChanging"/> or <see cref="DetailedTicketReportRowChanged"/> event.
        ///</summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
        public delegate void DetailedTicketReportRowChangeEventHandler(object sender, DetailedTicketReportRowChangeEvent e);
        
        /// <summary>
        ///Represents the method that will handle the <see cref="SegmentBasedReportRowChanging"/> or <see cref="SegmentBasedReportRowChanged"/> event.
        ///</summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
        public delegate void SegmentBasedReportRowChangeEventHandler(object sender, SegmentBasedReportRowChangeEvent e);
        
        /// <summary>
        ///Represents the method that will handle the <see cref="ServiceBasedReportRowChanging"/> or <see cref="ServiceBasedReportRowChanged"/> event.
        ///</summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
        public delegate void ServiceBasedReportRowChangeEventHandler(object sender, ServiceBasedReportRowChangeEvent e);
        
        /// <summary>
        ///Represents the method that will handle the <see cref="TerminalBasedReportRowChanging"/> or <see cref="TerminalBasedReportRowChanged"/> event.
        ///</summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
        public delegate void TerminalBasedReportRowChangeEventHandler(object sender, TerminalBasedReportRowChangeEvent e);
        
        /// <summary>
        ///Represents the method that will handle the <see cref="UserBasedReportRowChanging"/> or <see cref="UserBasedReportRowChanged"/> event.
        ///</summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
        public delegate void UserBasedReportRowChangeEventHandler(object sender, UserBasedReportRowChangeEvent e);
        
        /// <summary>
        ///Represents the method that will handle the <see cref="VotebookReportRowChanging"/> or <see cref="VotebookReportRowChanged"/> event.
        ///</summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
        public delegate void VotebookReportRowChangeEventHandler(object sender, VotebookReportRowChangeEvent e);
    }
}
