using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    /// <summary>
    /// Link row pairing a branch group with a branch; nothing here stops the same pair twice.
    /// </summary>
    public class qmBranchGroupMatch
    {
        [Key]
        public int BranchGroupMatchID { get; set; }
        public int BranchGroupID { get; set; }
        public int BranchID { get; set; }
    }
}
