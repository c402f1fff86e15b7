using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmDSSchedule
    {
        [Key]
        public int DSScheduleID { get; set; }
        /// <summary>
        /// Both IDs are plain ints without navigation properties, so joins must be written by hand.
        /// </summary>
        public int DigitalSignageID { get; set; }
        public int ScheduleDSID { get; set; }
    }
}
