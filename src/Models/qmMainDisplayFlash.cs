/*
 * Links a display, a terminal and a ticket by plain integer IDs; no foreign-key attributes or
 * navigation properties tie them to those rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmMainDisplayFlash
    {
        [Key]
        public int MainDisplayFlashID { get; set; }
        public int MainDisplayID { get; set; }
        public int TerminalID { get; set; }
        public int TicketID { get; set; }
    }
}
