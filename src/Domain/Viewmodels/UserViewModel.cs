/*
 * Backs the user form. It holds a user entity, role dropdown items, branch entities and branch
 * checkbox entries, all created by the constructor. OldUserName and OldPassword are separate
 * strings left null until assigned.
 */
using Dorrabex.EvneNo.Web.Models;
using System.Collections.Generic;
using System.Web.Mvc;

namespace Dorrabex.EvneNo.Web.Domain.Viewmodels
{
    public class UserViewModel : BaseViewModel
    {
        public UserViewModel()
        {
            User = new qmUser();
            Roles = new List<SelectListItem>();
            Branches = new List<qmBranch>();
            BranchDefinitions = new List<CheckBoxViewModel>();
        }
        public string OldUserName { get; set; }
        public string OldPassword { get; set; }
        public qmUser User { get; set; }
        public List<SelectListItem> Roles { get; set; }
        public List<qmBranch> Branches { get; set; }
        public List<CheckBoxViewModel> BranchDefinitions { get; set; }
    }
}
