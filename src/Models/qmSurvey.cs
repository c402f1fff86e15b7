/*
 * Holds a survey for a branch: name, background picture, active flag, and who created it and when.
 * qmSurveyQuestion rows refer to it by SurveyID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmSurvey
    {
        [Key]
        public int SurveyID { get; set; }
        public string BackgroundPicture { get; set; }
        public int BranchID { get; set; }
        public int CreatedUserID { get; set; }
        public DateTime CreationDate { get; set; }
        public bool IsActive { get; set; }
        public string SurveyName { get; set; }
    }
}
