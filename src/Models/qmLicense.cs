using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmLicense
    {
        [Key]
        public int LicenseID { get; set; }
        /// <summary>
        /// Non-nullable DateTimes hold DateTime.MinValue when never assigned, so set all three
        /// before saving.
        /// </summary>
        public DateTime ActivationDate { get; set; }
        public DateTime FinishDate { get; set; }
        public string LicenseCode { get; set; }
        public string LicenseType { get; set; }
        public DateTime StartDate { get; set; }
    }
}
