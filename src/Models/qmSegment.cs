/*
 * Holds a segment of a service: name, prefix, priority and a ticket number range. ServiceID is the
 * foreign key behind the qmService navigation property; ATRID is a plain nullable ID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmSegment
    {
        [Key]
        public int SegmentID { get; set; }
        public Nullable<int> ATRID { get; set; }
        public string SegmentName { get; set; }
        public string SegmentPrefix { get; set; }
        public int SegmentPriority { get; set; }
        public int ServiceID { get; set; }
        /// <summary>
        /// The finish number is required while the start number below may be null, so a segment can
        /// have an end with no start set.
        /// </summary>
        public int TicketFinishNumber { get; set; }
        public Nullable<int> TicketStartNumber { get; set; }

        [ForeignKey("ServiceID")]
        public virtual qmService qmService { get; set; }
    }
}
