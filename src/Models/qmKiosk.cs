using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmKiosk
    {
        [Key]
        public int KioskID { get; set; }
        public int BranchID { get; set; }
        public string IPAddress { get; set; }
        public string KioskLocation { get; set; }
        public string KioskName { get; set; }
        /// <summary>
        /// Same shape as qmDigitalSignage: PortNumber and QoSLock may be null, ScreenDesignID may
        /// not.
        /// </summary>
        public Nullable<int> PortNumber { get; set; }
        public Nullable<bool> QoSLock { get; set; }
        public int ScreenDesignID { get; set; }
    }
}
