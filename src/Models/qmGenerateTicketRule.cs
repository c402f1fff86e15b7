using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmGenerateTicketRule
    {
        /// <summary>
        /// Explicit [Key] is needed because GenerateTicketRuleID doesn't fit EF's key naming
        /// convention.
        /// </summary>
        [Key]
        public int GenerateTicketRuleID { get; set; }
        public string RuleName { get; set; }
    }
}
