namespace Dorrabex.EvneNo.Web.XTO
{
    public class MostCalledTerminal
    {
        public string BranchName { get; set; }
        public string TerminalName { get; set; }
        public int TicketCount { get; set; }
        /// <summary>
        /// Username of the last login, or an HTML "Offline" badge.
        /// </summary>
        public string LoginUser { get; set; }
    }
}
