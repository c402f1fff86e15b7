using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmMDResponsibility
    {
        [Key]
        public int MDResponsibilityID { get; set; }
        /// <summary>
        /// ArrowDirection is free text; no attribute limits it to particular values.
        /// </summary>
        public string ArrowDirection { get; set; }
        public int FakeID { get; set; }
        public int InterfaceID { get; set; }
        public int MainDisplayID { get; set; }
        public int TerminalID { get; set; }
    }
}
