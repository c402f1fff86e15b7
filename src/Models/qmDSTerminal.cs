using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmDSTerminal
    {
        /// <summary>
        /// Explicit [Key] is needed because DSTerminalID doesn't fit EF's key naming convention.
        /// </summary>
        [Key]
        public int DSTerminalID { get; set; }
        public int DigitalSignageID { get; set; }
        public int TerminalID { get; set; }
    }
}
