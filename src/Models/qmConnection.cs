using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmConnection
    {
        [Key]
        public int ConnectionID { get; set; }
        /// <summary>
        /// DeviceID has no navigation, so this class doesn't tie it to any particular table.
        /// </summary>
        public int DeviceID { get; set; }
        public string DeviceType { get; set; }
        public string Token { get; set; }
    }
}
