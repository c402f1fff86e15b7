using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmBranch
    {
        [Key]
        public int BranchID { get; set; }
        public string BranchCode { get; set; }
        public string BranchName { get; set; }
        public int CentralBranchID { get; set; }
        public DateTime CreationDate { get; set; }
        public string IPAddress { get; set; }
        /// <summary>
        /// Nullable, unlike the other ints here; a null means no port is stored, so callers must
        /// check HasValue before use.
        /// </summary>
        public Nullable<int> PortNumber { get; set; }
    }
}
