/*
 * Holds a named schedule with a start and end date and a screen design ID for each end. Its key
 * property is ScheduleDS, which fits no ...ID naming convention, so the [Key] attribute is what
 * makes it the key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmScheduleDS
    {
        [Key]
        public int ScheduleDS { get; set; }
        public DateTime EndDate { get; set; }
        public int EndScreenDesignID { get; set; }
        public string ScheduleName { get; set; }
        public DateTime StartDate { get; set; }
        public int StartScreenDesignID { get; set; }
    }
}
