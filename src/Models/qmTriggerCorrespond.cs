/*
 * Holds, for one trigger and one user, four separate flags for mail, mobile notification, SMS and
 * web notification.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmTriggerCorrespond
    {
        [Key]
        public int TriggerCorrespondID { get; set; }
        public bool SendMail { get; set; }
        public bool SendMobileNotification { get; set; }
        public bool SendSMS { get; set; }
        public bool SendWebNotification { get; set; }
        public int TriggerID { get; set; }
        public int UserID { get; set; }
    }
}
