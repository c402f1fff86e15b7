using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmCustomer
    {
        /// <summary>
        /// None of the strings carry [Required], so EF treats all of them as nullable; only
        /// CustomerID always has a value on a stored row.
        /// </summary>
        [Key]
        public int CustomerID { get; set; }
        public string Address { get; set; }
        public string Country { get; set; }
        public string DeviceToken { get; set; }
        public string DeviceToken2 { get; set; }
        public string EMail { get; set; }
        public string GeneralNote { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }
        public string Phone { get; set; }
        public string Surname { get; set; }
        public string UniqueID { get; set; }
    }
}
