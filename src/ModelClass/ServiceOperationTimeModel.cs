/*
 * Per-branch and per-service ticket statistics carrying only process-time minimum, maximum and
 * average, with a ticket count and a `TotalTicketPer` share kept as text.
 */
using System;

namespace Dorrabex.EvneNo.Web.ModelClass
{
    public class ServiceOperationTimeModel
    {
        public string BranchName { get; set; }
        public int BranchId { get; set; }
        public string ServiceName { get; set; }
        public int ServiceId { get; set; }

        public int TicketCount { get; set; }
        public string TotalTicketPer { get; set; }
        public TimeSpan MinProcessTime { get; set; }
        public TimeSpan MaxProcessTime { get; set; }
        public TimeSpan AvgProcessTime { get; set; }
    }
}
