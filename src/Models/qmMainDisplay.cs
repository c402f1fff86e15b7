/*
 * Holds one row of display settings under the key MainDisplayID: integer settings, a protocol
 * string and two flags. It has no navigation properties, so RowID is a plain number here and is
 * not tied to any other row by this class.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmMainDisplay
    {
        [Key]
        public int MainDisplayID { get; set; }
        public int ArabicTime { get; set; }
        public int Contrast { get; set; }
        public int DimmingTime { get; set; }
        public int FlashCount { get; set; }
        public string Protocol { get; set; }
        public bool RightToLeft { get; set; }
        public int RowID { get; set; }
        public int RowPiece { get; set; }
        public int ScrollMessageTime { get; set; }
        public bool StandardFont { get; set; }
    }
}
