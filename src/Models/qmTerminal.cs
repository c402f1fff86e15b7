/*
 * Holds one terminal of a branch: name, number, location, floor and IP address, plus a separate
 * status ID for each action, such as break, close, recall or transfer. BranchID and the nullable
 * MacroID are the foreign keys behind the qmBranch and qmMacro navigation properties; a null
 * MacroID leaves qmMacro null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmTerminal
    {
        [Key]
        public int TerminalID { get; set; }
        /// <summary>
        /// AutoTransferTerminalID and TransferRuleGroupID are plain IDs with no navigation property
        /// in this class.
        /// </summary>
        public Nullable<int> AutoTransferTerminalID { get; set; }
        public int BranchID { get; set; }
        public int BreakStatusID { get; set; }
        public int CloseStatusID { get; set; }
        public int ExitStatusID { get; set; }
        public string Floor { get; set; }
        public string IPAddress { get; set; }
        public Nullable<int> MacroID { get; set; }
        public int NextCallStatusID { get; set; }
        public int NoShowStatusID { get; set; }
        public int ParkStatusID { get; set; }
        public int ReadyStatusID { get; set; }
        public int RecallStatusID { get; set; }
        public string TerminalLocation { get; set; }
        public string TerminalName { get; set; }
        public Nullable<int> TerminalNumber { get; set; }
        public int TransferRuleGroupID { get; set; }
        public int TransferStatusID { get; set; }

        [ForeignKey("BranchID")]
        public virtual qmBranch qmBranch { get; set; }
        [ForeignKey("MacroID")]
        public virtual qmMacro qmMacro { get; set; }
    }
}
