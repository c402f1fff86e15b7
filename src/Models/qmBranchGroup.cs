using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmBranchGroup
    {
        /// <summary>
        /// Explicit [Key] is needed because BranchGroupID doesn't fit EF's Id or qmBranchGroupId
        /// convention.
        /// </summary>
        [Key]
        public int BranchGroupID { get; set; }
        public string GroupName { get; set; }
    }
}
