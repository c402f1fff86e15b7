/*
 * Per-branch and per-service ticket statistics focused on waiting time (minimum, maximum,
 * average), plus only the average process time, a ticket count and a text `TotalTicketPer`.
 */
using System;

namespace Dorrabex.EvneNo.Web.ModelClass
{
    public class ServiceWaitingTimeModel
    {
        public string BranchName { get; set; }
        public int BranchId { get; set; }
        public string ServiceName { get; set; }
        public int ServiceId { get; set; }
        public int TicketCount { get; set; }
        public string TotalTicketPer { get; set; }
        public TimeSpan MinWaitingTime { get; set; }
        public TimeSpan MaxWaitingTime { get; set; }
        public TimeSpan AvgWaitingTime { get; set; }
        public TimeSpan AvgProcessTime { get; set; }
    }
}
