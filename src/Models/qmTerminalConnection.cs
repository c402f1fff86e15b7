/*
 * Maps a connection ID string to a terminal and a user, one row per connection, with no navigation
 * properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmTerminalConnection
    {
        [Key]
        public int TerminalConnectionID { get; set; }
        public string ConnectionID { get; set; }
        public int TerminalID { get; set; }
        public int UserID { get; set; }
    }
}
