/*
 * Validates the profile form used to change a password by checking that five fields, two on the
 * user and three password fields, are not null. Each rule runs on its own, so every missing field
 * adds its own message.
 */
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using FluentValidation;

namespace Dorrabex.EvneNo.Web.Domain.Validators
{
    public class ChangePasswordValidator : BaseValidator<ProfileViewModel>
    {
        public ChangePasswordValidator()
        {
            // Only null fails these checks: an empty or whitespace string passes each of the five
            // rules.
            RuleFor(profile => profile.User.FullName).NotNull().WithMessage("Full Name cannot be empty. Please ensure you have entered your full name");
            RuleFor(profile => profile.User.Gender).NotNull().WithMessage("Please select gender");
            RuleFor(profile => profile.OldPassword).NotNull().WithMessage("Your old password cannot be empty. Please ensure you have entered your old password");
            RuleFor(profile => profile.Password).NotNull().WithMessage("New Password cannot be empty. Please ensure you have entered your new password");
            RuleFor(profile => profile.ConfirmPassword).NotNull().WithMessage("Confirm Password cannot be empty. Please ensure you have entered your confirm password");
        }
    }
}
