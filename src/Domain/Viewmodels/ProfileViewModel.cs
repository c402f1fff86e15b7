/*
 * Holds a `qmUser`, created in the constructor, with old, new and confirmation password fields for
 * a profile page.
 */
using Dorrabex.EvneNo.Web.Models;
using System.ComponentModel.DataAnnotations;

namespace Dorrabex.EvneNo.Web.Domain.Viewmodels
{
    public class ProfileViewModel : BaseViewModel
    {
        public ProfileViewModel()
        {
            User = new qmUser();
        }

        public qmUser User { get; set; }

        [DataType(DataType.Password)]
        public string OldPassword { set; get; }
        [DataType(DataType.Password)]
        public string Password { get; set; }
        /// <summary>
        /// `Compare` makes validation fail, with the message below, unless `ConfirmPassword` equals
        /// `Password`. `OldPassword` is not compared with anything here.
        /// </summary>
        [DataType(DataType.Password)]
        [Compare("Password", ErrorMessage = "The password and confirmation password do not match. Be sure you Confirm Password match with New Password.")]
        public string ConfirmPassword { get; set; }
    }
}
