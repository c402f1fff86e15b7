using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmChat
    {
        [Key]
        public int ChatID { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Receiver and sender IDs are non-nullable ints with no navigation, so an unset one saves
        /// as 0.
        /// </summary>
        public int ReceiverTerminalID { get; set; }
        public int ReceiverUserID { get; set; }
        public DateTime SendDate { get; set; }
        public int SenderTerminalID { get; set; }
        public int SenderUserID { get; set; }
    }
}
