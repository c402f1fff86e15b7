/*
 * Holds a named screen design with its source text, creation and last-edit dates, and a nullable
 * DesignType that stays null when no type is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmScreenDesign
    {
        [Key]
        public int ScreenDesignID { get; set; }
        public DateTime CreationDate { get; set; }
        public string DesignName { get; set; }
        public string DesignSource { get; set; }
        public Nullable<int> DesignType { get; set; }
        public DateTime LastEditDate { get; set; }
    }
}
