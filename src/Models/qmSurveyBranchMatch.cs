/*
 * Pairs a survey with a branch by plain IDs, one pair per row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Models
{
    public class qmSurveyBranchMatch
    {
        [Key]
        public int SurveyBranchMatchID { get; set; }
        public int BranchID { get; set; }
        public int SurveyID { get; set; }
    }
}
