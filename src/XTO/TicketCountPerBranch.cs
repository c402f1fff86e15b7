/*
 * Carries a branch name with its terminal count and ticket count.
 */
namespace Dorrabex.EvneNo.Web.XTO
{
    public class TicketCountPerBranch
    {
        public string BranchName { get; set; }
        public int TerminalCount { get; set; }
        public int TicketCount { get; set; }
    }
}
