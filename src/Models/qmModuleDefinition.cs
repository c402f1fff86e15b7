/*
 * Links a user role to a module, together with an authorize date and the authorizing user's ID.
 * ModuleID is the foreign key behind the virtual qmModule navigation property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmModuleDefinition
    {
        [Key]
        public int ModuleDefinitionID { get; set; }
        public DateTime AuthorizeDate { get; set; }
        public int AuthorizeUserID { get; set; }
        public int ModuleID { get; set; }
        public int UserRoleID { get; set; }

        [ForeignKey("ModuleID")]
        public virtual qmModule qmModule { get; set; }
    }
}
