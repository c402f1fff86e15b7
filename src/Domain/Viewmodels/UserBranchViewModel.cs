/*
 * Wraps one user to branch entity, which the constructor creates so it is never null at start.
 */
using Dorrabex.EvneNo.Web.Models;

namespace Dorrabex.EvneNo.Web.Domain.Viewmodels
{
    public class UserBranchViewModel : BaseViewModel
    {
        public UserBranchViewModel()
        {
            UserBranch = new qmUserBranch();
        }
        public qmUserBranch UserBranch { get; set; }
    }
}
