using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmInterface
    {
        [Key]
        public int InterfaceID { get; set; }
        public int BranchID { get; set; }
        public string InterfaceName { get; set; }
        public string IPAddress { get; set; }
        /// <summary>
        /// LineNumber is nullable while BranchID is not; an unset BranchID saves as 0.
        /// </summary>
        public Nullable<int> LineNumber { get; set; }
        public string Protocol { get; set; }
    }
}
