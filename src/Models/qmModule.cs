/*
 * Holds one module row: key, name, path and UpModuleID, a plain int with no foreign key, so every
 * row stores some value there.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmModule
    {
        [Key]
        public int ModuleID { get; set; }
        public string ModuleName { get; set; }
        public string ModulePath { get; set; }
        public int UpModuleID { get; set; }
    }
}
