/*
 * Holds a named rule group; its key RuleGroup fits no ...ID convention, so [Key] makes it the key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmTransferRuleGroup
    {
        [Key]
        public int RuleGroup { get; set; }
        public string RuleName { get; set; }
    }
}
