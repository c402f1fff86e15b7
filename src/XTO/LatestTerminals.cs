/*
 * Carries a branch name and a terminal name as plain strings.
 */
namespace Dorrabex.EvneNo.Web.XTO
{
    public class LatestTerminals
    {
        public string BranchName { get; set; }
        public string TerminalName { get; set; }
    }
}
