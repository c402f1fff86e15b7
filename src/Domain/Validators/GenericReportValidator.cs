/*
 * Accepts a custom report only when the nested report has both a name and a design; each rule
 * checks only for null, not for the content.
 */
using FluentValidation;
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using System.Web;

namespace Dorrabex.EvneNo.Web.Domain.Validators
{
    public class GenericReportValidator : BaseValidator<GenericReportViewModel>
    {
        public GenericReportValidator()
        {
            RuleFor(generic => generic.Report.ReportName).NotNull().WithMessage("Please ensure to enter custom report name!");
            RuleFor(generic => generic.Report.ReportXaml).NotNull().WithMessage("Please ensure you to have more than one element in your design!");
        }
    }
}
