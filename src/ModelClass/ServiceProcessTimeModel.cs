/*
 * Per-branch and per-service ticket statistics with minimum, maximum and average `TimeSpan` values
 * for process, waiting and operation time, plus a ticket count. `TotalTicketPer` is text, so its
 * formatting comes from whatever fills it.
 */
using System;

namespace Dorrabex.EvneNo.Web.ModelClass
{
    public class ServiceProcessTimeModel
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
        public TimeSpan MinWaitingTime { get; set; }
        public TimeSpan MaxWaitingTime { get; set; }
        public TimeSpan AvgWaitingTime { get; set; }
        public TimeSpan MinOperationTime { get; set; }
        public TimeSpan MaxOperationTime { get; set; }
        public TimeSpan AvgOperationTime { get; set; }
    }
}
