using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmGenerateTicketItem
    {
        [Key]
        public int GenerateTicketItemID { get; set; }
        public int GenerateTicketRuleID { get; set; }
        public string HeaderText { get; set; }
        public bool IsHeader { get; set; }
        public int OrderNumber { get; set; }
        /// <summary>
        /// SegmentID is nullable, so an item may exist without a segment; OrderNumber carries no
        /// uniqueness constraint.
        /// </summary>
        public Nullable<int> SegmentID { get; set; }
    }
}
