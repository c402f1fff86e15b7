/*
 * Logs one report request: which report, which user and when, each as a plain ID or time with no
 * navigation properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmReportLog
    {
        [Key]
        public int ReportLogID { get; set; }
        public int ReportID { get; set; }
        public DateTime RequestTime { get; set; }
        public int UserID { get; set; }
    }
}
