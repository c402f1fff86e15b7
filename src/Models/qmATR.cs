using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmATR
    {
        [Key]
        public int ATRID { get; set; }
        public int AutoTransferRuleID { get; set; }
        public int Priority { get; set; }
        public int SegmentID { get; set; }
        public int ServiceID { get; set; }
        public int TransferSegmentID { get; set; }
        public int TransferServiceID { get; set; }
    }
}
