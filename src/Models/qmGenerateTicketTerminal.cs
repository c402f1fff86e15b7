using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    /// <summary>
    /// Link row pairing a rule with a terminal; duplicate pairs aren't prevented here.
    /// </summary>
    public class qmGenerateTicketTerminal
    {
        [Key]
        public int GenerateTicketTerminalID { get; set; }
        public int GenerateTicketRuleID { get; set; }
        public int TerminalID { get; set; }
    }
}
