namespace Dorrabex.EvneNo.Web.XTO
{
    /// <summary>
    /// One "ad" entry of an Advance/FIFO macro line: how many tickets of a service segment to call.
    /// </summary>
    public class AdvanceItem
    {
        public int ServiceID { get; set; }
        public int SegmentID { get; set; }
        public int CallCount { get; set; }
    }
}
