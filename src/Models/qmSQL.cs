/*
 * Holds one named SQL script as text under the integer key SQLID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmSQL
    {
        [Key]
        public int SQLID { get; set; }
        public string SQLName { get; set; }
        public string SQLScript { get; set; }
    }
}
