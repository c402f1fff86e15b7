/*
 * Holds one named trigger with its message and source text under the integer key TriggerID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmTrigger
    {
        [Key]
        public int TriggerID { get; set; }
        public string TriggerMessage { get; set; }
        public string TriggerName { get; set; }
        public string TriggerSource { get; set; }
    }
}
