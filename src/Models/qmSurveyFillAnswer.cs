/*
 * Records one answer given within a survey fill: the chosen answer, the question, the time,
 * optional comment text, and a Point that may be null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmSurveyFillAnswer
    {
        [Key]
        public int SurveyFillAnswerID { get; set; }
        public string CommentText { get; set; }
        public DateTime FillDateTime { get; set; }
        public Nullable<int> Point { get; set; }
        public int QuestionID { get; set; }
        public int SurveyAnswerID { get; set; }
        public int SurveyFillID { get; set; }
    }
}
