using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using FluentValidation;

namespace Dorrabex.EvneNo.Web.Domain.Validators
{
    public class ServiceValidator : BaseValidator<ServiceViewModel>
    {
        public ServiceValidator()
        {
            RuleFor(service => service.Service.ServiceName).NotEmpty().WithMessage("Service Name cannot be empty. Please ensure you have entered a service name")
                .MaximumLength(50).WithMessage("Service Name cannot be bigger than 50 character.");
        }
    }
}
