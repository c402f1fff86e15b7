/*
 * Entity for a stored diagram: `diagram_id` is the key, `name` is required with at most 128
 * characters, `version` may be null and `definition` holds raw bytes.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Dorrabex.EvneNo.Web.Models
{
    public class sysdiagrams
    {
        [Required]
        [StringLength(128)]
        public string name { get; set; }
        public int principal_id { get; set; }
        [Key]
        public int diagram_id { get; set; }
        public Nullable<int> version { get; set; }
        public byte[] definition { get; set; }
    }
}
