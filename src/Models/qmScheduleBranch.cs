/*
 * Joins an appointment schedule to a branch, one pair of IDs per row, with no navigation
 * properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmScheduleBranch
    {
        [Key]
        public int ScheduleBranchID { get; set; }
        public int AppointmentScheduleID { get; set; }
        public int BranchID { get; set; }
    }
}
