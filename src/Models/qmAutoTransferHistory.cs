using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmAutoTransferHistory
    {
        [Key]
        public int AutoTransferHistoryID { get; set; }
        /// <summary>
        /// ATRID and TicketID have no navigation here; EF maps them as plain int columns.
        /// </summary>
        public int ATRID { get; set; }
        public int TicketID { get; set; }
    }
}
