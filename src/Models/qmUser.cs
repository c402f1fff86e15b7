/*
 * Holds one user: username, password string, full name, gender, picture, branch, admin and deleted
 * flags, and who created it and when. UserRoleID is a required int and the foreign key behind the
 * qmUserRole navigation property, so every user points at one role.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmUser
    {
        [Key]
        public int UserID { get; set; }
        public bool Admin { get; set; }
        public int BranchID { get; set; }
        public string CorporateNumber { get; set; }
        public int CreatedUserID { get; set; }
        public DateTime CreationDate { get; set; }
        public string FullName { get; set; }
        public string Gender { get; set; }
        public bool IsDeleted { get; set; }
        public string Password { get; set; }
        public string ProfilePicture { get; set; }
        public string Username { get; set; }
        public int UserRoleID { get; set; }

        [ForeignKey("UserRoleID")]
        public virtual qmUserRole qmUserRole { get; set; }
    }
}
