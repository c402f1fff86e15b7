/*
 * Checks a report request: a report name and both dates are required in every case, and more rules
 * are added depending on the report type and name.
 */
using Dorrabex.EvneNo.Web.Domain.Enums;
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using FluentValidation;
using System.Linq;

namespace Dorrabex.EvneNo.Web.Domain.Validators
{
    public class ReportValidator : BaseValidator<ReportViewModel>
    {
        public ReportValidator()
        {
            RuleFor(rule => rule.ReportName).NotEmpty().WithMessage("Please ensure to select a report.");
            RuleFor(rule => rule.StartDate).NotEmpty().WithMessage("Please ensure to select a start date");
            // Equal dates pass, so a one-day report has the same start and finish date.
            RuleFor(rule => rule.FinishDate).NotEmpty().WithMessage("Please ensure to select a end date").GreaterThanOrEqualTo(report => report.StartDate).WithMessage("Please ensure to your selected day is greater than start date or equal");
            // Applies only to classic reports, and passes only when at least one branch is
            // checked.
            When(rule => rule.ReportType == ReportType.Classic, () =>
            {
                RuleFor(rule => rule.UserBranches).Must(rule => rule.Any(item => item.Checked)).
                WithMessage("Please select atleast one branch for get the report");
            });
            // Only the report with this exact name needs a search key.
            When(rule => rule.ReportName == "Customer Journey Report", () =>
            {
                RuleFor(rule => rule.SearchKey).NotEmpty().WithMessage("Please ensure you enter the search key");
            });
        }
    }
}
