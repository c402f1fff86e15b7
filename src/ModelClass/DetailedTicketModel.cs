/*
 * One ticket with its calling user, branch, service, segment and terminal names. `TicketNumber`
 * and `TicketPrefix` are kept separate. The print, calling and end times are nullable, so any may
 * be absent and must be checked before use.
 */
using System;

namespace Dorrabex.EvneNo.Web.ModelClass
{
    public class DetailedTicketModel
    {
        public int TicketID { get; set; }
        public string CallUserFullName { get; set; }
        public string BranchName { get; set; }
        public string ServiceName { get; set; }
        public string SegmentName { get; set; }
        public string TerminalName { get; set; }
        public int TicketNumber { get; set; }
        public string TicketPrefix { get; set; }
        public Nullable<DateTime> PrintTime { get; set; }
        public Nullable<DateTime> CallingTime { get; set; }
        public Nullable<DateTime> EndTime { get; set; }
    }
}
