/*
 * Holds one question of a survey with its order number, text, an optional image URL and two flags;
 * qmSurveyAnswer rows point back to it by SurveyQuestionID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmSurveyQuestion
    {
        [Key]
        public int SurveyQuestionID { get; set; }
        public string ImageURL { get; set; }
        public bool IsCommentary { get; set; }
        public bool IsImage { get; set; }
        public int OrderNumber { get; set; }
        public string Question { get; set; }
        public int SurveyID { get; set; }
    }
}
