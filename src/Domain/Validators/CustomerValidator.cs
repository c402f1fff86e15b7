/*
 * Checks a customer view model: the nested customer's e-mail must look like an address, and a
 * password must be filled in.
 */
using FluentValidation;
using Dorrabex.EvneNo.Web.Domain.Viewmodels;

namespace Dorrabex.EvneNo.Web.Domain.Validators
{
    public class CustomerValidator : BaseValidator<CustomerViewModel>
    {
        public CustomerValidator()
        {
            RuleFor(customer => customer.Customer.EMail).EmailAddress().WithMessage("Please ensure you have entered correct e-mail format");
            RuleFor(customer => customer.Customer.Password).NotEmpty().WithMessage("You need to generate new password.");

        }
    }
}
