using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmLimitRule
    {
        [Key]
        public int LimitRuleID { get; set; }
        /// <summary>
        /// BranchID and ServiceID are plain ints; no navigation loads the related rows.
        /// </summary>
        public int BranchID { get; set; }
        public int ServiceID { get; set; }
    }
}
