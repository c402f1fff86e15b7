/*
 * Holds a service of a branch: its name, ticket prefix, first ticket number, and TimeSpan values
 * for work start and finish, a pause and two reset times.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmService
    {
        [Key]
        public int ServiceID { get; set; }
        public int BranchID { get; set; }
        /// <summary>
        /// Nothing here ties Is24Hours to the work-time fields; both are stored as given, and the
        /// code that reads them decides which applies.
        /// </summary>
        public bool Is24Hours { get; set; }
        public TimeSpan PauseEnd { get; set; }
        public TimeSpan PauseStart { get; set; }
        public TimeSpan Reset2Time { get; set; }
        public TimeSpan ResetTime { get; set; }
        public string ServiceName { get; set; }
        public string ServicePrefix { get; set; }
        public int TicketStartNumber { get; set; }
        public TimeSpan WorkTimeFinish { get; set; }
        public TimeSpan WorkTimeStart { get; set; }
    }
}
