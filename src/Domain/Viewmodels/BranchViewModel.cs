/*
 * Wraps one `qmBranch`, created in the constructor so `Branch` is never null unless replaced.
 */
using Dorrabex.EvneNo.Web.Models;

namespace Dorrabex.EvneNo.Web.Domain.Viewmodels
{
    public class BranchViewModel : BaseViewModel
    {
        public BranchViewModel()
        {
            Branch = new qmBranch();
        }

        public qmBranch Branch { get; set; }
    }
}
