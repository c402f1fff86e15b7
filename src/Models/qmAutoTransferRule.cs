using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmAutoTransferRule
    {
        [Key]
        public int AutoTransferRuleID { get; set; }
        /// <summary>
        /// The string has no [Required] or length attribute, so EF maps it as nullable, unbounded
        /// text.
        /// </summary>
        public string AutoTransferName { get; set; }
    }
}
