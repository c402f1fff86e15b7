/*
 * Records one filled-in survey: start time, optional finish time, optional customer and ticket,
 * and a total point count. SurveyDate is kept as a string, unlike the DateTime fields. qmTicket
 * lists these rows in its qmSurveyFill collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmSurveyFill
    {
        [Key]
        public int SurveyFillID { get; set; }
        public Nullable<int> CustomerID { get; set; }
        public Nullable<DateTime> FinishTime { get; set; }
        public DateTime StartTime { get; set; }
        public string SurveyDate { get; set; }
        public int SurveyID { get; set; }
        public Nullable<int> TicketID { get; set; }
        public int TotalPoint { get; set; }
    }
}
