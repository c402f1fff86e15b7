/*
 * Holds one answer option of a survey question: text, picture, design XML, order, point value and
 * render type. GoToQuestionID is nullable, so an option may name no question to go to.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmSurveyAnswer
    {
        [Key]
        public int SurveyAnswerID { get; set; }
        public string Answer { get; set; }
        public string DesignXML { get; set; }
        public Nullable<int> GoToQuestionID { get; set; }
        public string OptionPicture { get; set; }
        public int OrderNumber { get; set; }
        public int Point { get; set; }
        public int RenderType { get; set; }
        public int SurveyQuestionID { get; set; }
    }
}
