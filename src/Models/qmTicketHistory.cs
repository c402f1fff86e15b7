/*
 * Records one action taken on a ticket at a terminal, with a start time, an optional end time and
 * an optional called flag. TicketID is nullable, so a step may belong to no ticket.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmTicketHistory
    {
        [Key]
        public int TicketHistoryID { get; set; }
        public Nullable<DateTime> ActionEndTime { get; set; }
        public DateTime ActionTime { get; set; }
        public Nullable<bool> IsCalled { get; set; }
        public string TakedAction { get; set; }
        public int TerminalID { get; set; }
        public Nullable<int> TicketID { get; set; }
    }
}
