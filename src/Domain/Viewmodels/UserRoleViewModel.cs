/*
 * Holds a user role with two module checkbox lists. The constructor stamps the new role's
 * CreateTime with the local DateTime.Now of construction; a later assignment to UserRole replaces
 * that entity and its timestamp.
 */
using Dorrabex.EvneNo.Web.Models;
using System;
using System.Collections.Generic;

namespace Dorrabex.EvneNo.Web.Domain.Viewmodels
{
    public class UserRoleViewModel : BaseViewModel
    {
        public UserRoleViewModel()
        {
            UserRole = new qmUserRole();
            UserRole.CreateTime = DateTime.Now;
            Modules = new List<CheckBoxViewModel>();
            AltModules = new List<CheckBoxViewModel>();
        }
        public qmUserRole UserRole { get; set; }
        public string OldUserRoleName { get; set; }
        public List<CheckBoxViewModel> Modules { get; set; }
        public List<CheckBoxViewModel> AltModules { get; set; }
    }
}
