using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmAppointmentDisable
    {
        /// <summary>
        /// [Key] is required: AppointmentDisableID doesn't match EF's Id or qmAppointmentDisableId
        /// naming convention.
        /// </summary>
        [Key]
        public int AppointmentDisableID { get; set; }
        public DateTime DisabledDate { get; set; }
        public int ScheduleID { get; set; }
    }
}
