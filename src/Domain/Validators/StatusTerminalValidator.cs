using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using FluentValidation;

namespace Dorrabex.EvneNo.Web.Domain.Validators
{
    public class StatusTerminalValidator : BaseValidator<StatusTerminalViewModel>
    {
        public StatusTerminalValidator()
        {
            // Both dropdowns start with a "Select" item of value 0, so 0 means nothing chosen.
            RuleFor(assign => assign.StatusTerminal.StatusID).GreaterThan(0).WithMessage("Please select a status");
            RuleFor(assign => assign.StatusTerminal.TerminalID).NotNull().WithMessage("Please select a terminal")
                .GreaterThan(0).WithMessage("Please select a terminal");
        }
    }
}
