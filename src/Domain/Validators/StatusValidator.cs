using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using FluentValidation;

namespace Dorrabex.EvneNo.Web.Domain.Validators
{
    public class StatusValidator : BaseValidator<StatusViewModel>
    {
        public StatusValidator()
        {
            RuleFor(status => status.Status.StatusName).NotEmpty().WithMessage("Status Name cannot be empty. Please ensure you have entered a status name")
                .MaximumLength(50).WithMessage("Status Name cannot be bigger than 50 character.");
        }
    }
}
