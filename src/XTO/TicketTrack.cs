using System;

namespace Dorrabex.EvneNo.Web.XTO
{
    /// <summary>
    /// One step of a ticket's history. ActionTime holds DateTime ticks (a transfer's time of day is
    /// added to the ticket's print date), and the list is sorted by its Ticks.
    /// </summary>
    public class TicketTrack
    {
        public int TicketID { get; set; }
        public string Action { get; set; }
        public string ActionIcon { get; set; }
        public TimeSpan ActionTime { get; set; }
    }
}
