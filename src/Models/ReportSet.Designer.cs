namespace Dorrabex.EvneNo.Web.Models {
    
    
    /// <summary>
    ///Represents a strongly typed in-memory cache of data.
    ///</summary>
    public partial class ReportSet : global::System.Data.DataSet {
        public partial class AppointmentReportRowChangeEvent : global::System.EventArgs {
            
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
