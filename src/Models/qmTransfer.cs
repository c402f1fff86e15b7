/*
 * Links a ticket to a terminal and an optional transfer terminal, with TimeSpan times for the
 * transfer, its first call and its transfer call. Only TerminalID gets a navigation property;
 * TransferTerminalID and TicketID stay plain nullable IDs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmTransfer
    {
        [Key]
        public int TransferID { get; set; }
        public Nullable<TimeSpan> FirstCallTime { get; set; }
        public int TerminalID { get; set; }
        public Nullable<int> TicketID { get; set; }
        public Nullable<bool> TransferCalled { get; set; }
        public Nullable<TimeSpan> TransferCallTime { get; set; }
        public Nullable<int> TransferTerminalID { get; set; }
        public TimeSpan TransferTime { get; set; }

        [ForeignKey("TerminalID")]
        public virtual qmTerminal qmTerminal { get; set; }
    }
}
