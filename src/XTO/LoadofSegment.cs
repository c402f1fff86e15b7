namespace Dorrabex.EvneNo.Web.XTO
{
    /// <summary>
    /// Queue load of a transfer target. SegmentID also carries a TerminalID when the targets are
    /// terminals; AutoTR is the qmATR.ATRID the load was computed for.
    /// </summary>
    public class LoadofSegment
    {
        public int SegmentID { get; set; }
        public int ServiceID { get; set; }
        public int LoadCount { get; set; }
        public int AutoTR { get; set; }
    }
}
