using System;

namespace Dorrabex.EvneNo.Web.XTO
{
    /// <summary>
    /// One step of a ticket's history. ActionTime is built from DateTime ticks or a time of day,
    /// and the list is sorted by its Ticks.
    /// </summary>
    public class TicketTrack
    {
        public int TicketID { get; set; }
        public string Action { get; set; }
        public string ActionIcon { get; set; }
        public TimeSpan ActionTime { get; set; }
    }
}
