using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmLog
    {
        [Key]
        public int LogID { get; set; }
        public string Action { get; set; }
        public DateTime ActionDate { get; set; }
        public string TableName { get; set; }
        /// <summary>
        /// UserID is nullable, so a log entry can be written with no user attached.
        /// </summary>
        public Nullable<int> UserID { get; set; }
    }
}
