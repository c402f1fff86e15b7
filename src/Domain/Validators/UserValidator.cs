using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using FluentValidation;

namespace Dorrabex.EvneNo.Web.Domain.Validators
{
    public class UserValidator : BaseValidator<UserViewModel>
    {
        public UserValidator()
        {
            RuleFor(user => user.User.FullName).NotEmpty().WithMessage("Full Name cannot be empty. Please ensure you have entered the full name")
                .MaximumLength(100).WithMessage("Full Name cannot be bigger than 100 character.");
            RuleFor(user => user.User.Username).NotEmpty().WithMessage("Username cannot be empty. Please ensure you have entered a username")
                .MaximumLength(50).WithMessage("Username cannot be bigger than 50 character.");
            // On edit the form carries the stored hash back, so only an empty password fails.
            // Save hashes it, which needs a value.
            RuleFor(user => user.User.Password).NotEmpty().WithMessage("Password cannot be empty. Please ensure you have entered a password");
            // The role list has no "0" entry, so 0 means no role was posted.
            RuleFor(user => user.User.UserRoleID).GreaterThan(0).WithMessage("Please select a user role");
        }
    }
}
