using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmConfig
    {
        [Key]
        public int ConfigID { get; set; }
        /// <summary>
        /// Non-nullable bools always hold a value (false by default), while the
        /// Nullable&lt;bool&gt; flags below can also be null, so readers must handle null
        /// explicitly.
        /// </summary>
        public bool ActiveDirectoryEnabled { get; set; }
        public string HQIP { get; set; }
        public string MailAddress { get; set; }
        public string MailPassword { get; set; }
        public Nullable<int> MailPort { get; set; }
        public string MailServer { get; set; }
        public string MobileDescription { get; set; }
        public Nullable<bool> MobileFeedbackOn { get; set; }
        public string MobileSenderID { get; set; }
        public string MobileServerKey { get; set; }
        public string MobileTitle { get; set; }
        public string PlaceName { get; set; }
        public Nullable<bool> UsePinForADLogin { get; set; }
        public bool VotebookOn { get; set; }
    }
}
