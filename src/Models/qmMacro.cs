/*
 * Holds one macro row: the integer key MacroID and two strings; qmTerminal links to it through its
 * optional MacroID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmMacro
    {
        [Key]
        public int MacroID { get; set; }
        public string MacroName { get; set; }
        public string XMLField { get; set; }
    }
}
