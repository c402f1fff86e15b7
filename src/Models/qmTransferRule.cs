/*
 * Places one transfer into a rule group, with an IsTerminal flag; neither ID has a navigation
 * property in this class.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmTransferRule
    {
        [Key]
        public int TransferRuleID { get; set; }
        public bool IsTerminal { get; set; }
        public int TransferID { get; set; }
        public int TransferRuleGroupID { get; set; }
    }
}
