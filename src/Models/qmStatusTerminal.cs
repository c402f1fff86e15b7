/*
 * Links a status to a terminal. StatusID is required, while TerminalID is nullable, so a row may
 * carry no terminal, and its qmTerminal navigation property then stays null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmStatusTerminal
    {
        [Key]
        public int StatusTerminalID { get; set; }
        public int StatusID { get; set; }
        public Nullable<int> TerminalID { get; set; }

        [ForeignKey("StatusID")]
        public virtual qmStatus qmStatus { get; set; }
        [ForeignKey("TerminalID")]
        public virtual qmTerminal qmTerminal { get; set; }
    }
}
