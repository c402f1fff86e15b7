using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmLoginLog
    {
        [Key]
        public int LoginLogID { get; set; }
        public DateTime AttemptDate { get; set; }
        public string Process { get; set; }
        public string Result { get; set; }
        public string TryPassword { get; set; }
        public string TryUsername { get; set; }
        /// <summary>
        /// UserID is non-nullable here, unlike qmLog; it saves as 0 unless set.
        /// </summary>
        public int UserID { get; set; }
    }
}
