/*
 * Holds a named device with its IP address, survey and screen design IDs, a sleep video URL and an
 * optional trigger terminal ID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmVotebook
    {
        [Key]
        public int VotebookID { get; set; }
        public int ScreenDesignID { get; set; }
        public string SleepVideoURL { get; set; }
        public int SurveyID { get; set; }
        public Nullable<int> TriggerTerminalID { get; set; }
        public string VotebookIP { get; set; }
        public string VotebookName { get; set; }
    }
}
