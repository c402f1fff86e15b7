/*
 * Holds one report row: an integer key, a name and the report's XAML kept as a string.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmReport
    {
        [Key]
        public int ReportID { get; set; }
        public string ReportName { get; set; }
        public string ReportXaml { get; set; }
    }
}
