using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmAppointment
    {
        [Key]
        public int AppointmentID { get; set; }
        public string ApointmentName { get; set; }
        public int AppointmentPerHour { get; set; }
        public int BranchID { get; set; }
        public Nullable<TimeSpan> BreakEnd { get; set; }
        public Nullable<TimeSpan> BreakStart { get; set; }
        public DateTime CheckInTime { get; set; }
        public DateTime EndDate { get; set; }
        public bool IsActive { get; set; }
        public int SegmentID { get; set; }
        public int ServiceID { get; set; }
        public DateTime StartDate { get; set; }
    }
}
