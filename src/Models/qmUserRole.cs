/*
 * Holds one user role: its name and creation time. qmUser and qmModuleDefinition rows refer to it
 * by UserRoleID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmUserRole
    {
        [Key]
        public int UserRoleID { get; set; }
        public DateTime CreateTime { get; set; }
        public string UserRoleName { get; set; }
    }
}
