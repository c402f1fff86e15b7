/*
 * Links a user to a branch, with who made the link and when. BranchID is the foreign key behind
 * qmBranch, while UserID has no navigation property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmUserBranch
    {
        [Key]
        public int UserBranchID { get; set; }
        public int BranchID { get; set; }
        public int CreatedUserID { get; set; }
        public DateTime CreationDate { get; set; }
        public int UserID { get; set; }

        [ForeignKey("BranchID")]
        public virtual qmBranch qmBranch { get; set; }
    }
}
