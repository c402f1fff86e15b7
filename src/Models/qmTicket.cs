/*
 * Holds one ticket of a branch: its service and segment, prefix and number, print and calling
 * times, the terminal and user that called it, and three counters. Five foreign-key attributes tie
 * scalar IDs to navigation properties; a nullable ID such as CalledTerminalID leaves its
 * navigation property null while unset. Three collections gather the survey fills, history steps
 * and service transfers that refer back to the ticket.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmTicket
    {
        /// <summary>
        /// Starts all three collections empty, so code can add to them on a new ticket without a
        /// null check.
        /// </summary>
        public qmTicket()
        {
            this.qmSurveyFill = new HashSet<qmSurveyFill>();
            this.qmTicketHistory = new HashSet<qmTicketHistory>();
            this.qmTransferService = new HashSet<qmTransferService>();
        }

        [Key]
        public int TicketID { get; set; }
        public Nullable<int> AppointmentID { get; set; }
        public Nullable<int> AutoTransferRuleID { get; set; }
        public int BranchID { get; set; }
        public Nullable<int> CalledTerminalID { get; set; }
        public Nullable<int> CalledUserID { get; set; }
        public Nullable<DateTime> CallingTime { get; set; }
        public Nullable<int> CustomerID { get; set; }
        public Nullable<DateTime> EndTime { get; set; }
        public bool IsPrinted { get; set; }
        public bool NoShow { get; set; }
        /// <summary>
        /// PrintTime is required, unlike CallingTime and EndTime, which stay null until they are
        /// set.
        /// </summary>
        public DateTime PrintTime { get; set; }
        public int RecallCount { get; set; }
        public int ReservedUserID { get; set; }
        public int ReterminateCount { get; set; }
        public int ReterminateToBranchCount { get; set; }
        public int SegmentID { get; set; }
        public int ServiceID { get; set; }
        public string TicketNote { get; set; }
        public Nullable<int> TicketNumber { get; set; }
        public string TicketPrefix { get; set; }

        [ForeignKey("BranchID")]
        public virtual qmBranch qmBranch { get; set; }
        [ForeignKey("SegmentID")]
        public virtual qmSegment qmSegment { get; set; }
        [ForeignKey("ServiceID")]
        public virtual qmService qmService { get; set; }
        public virtual ICollection<qmSurveyFill> qmSurveyFill { get; set; }
        /// <summary>
        /// The terminal navigation property is keyed by CalledTerminalID, so it loads the calling
        /// terminal and is null until one is set.
        /// </summary>
        [ForeignKey("CalledTerminalID")]
        public virtual qmTerminal qmTerminal { get; set; }
        public virtual ICollection<qmTicketHistory> qmTicketHistory { get; set; }
        public virtual ICollection<qmTransferService> qmTransferService { get; set; }
        /// <summary>
        /// Likewise keyed by CalledUserID, not ReservedUserID.
        /// </summary>
        [ForeignKey("CalledUserID")]
        public virtual qmUser qmUser { get; set; }
    }
}
