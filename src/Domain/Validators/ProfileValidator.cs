/*
 * Checks that a profile's user has a full name and a gender; both rules test only for null, not
 * for blank text.
 */
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using FluentValidation;

namespace Dorrabex.EvneNo.Web.Domain.Validators
{
    public class ProfileValidator : BaseValidator<ProfileViewModel>
    {
        public ProfileValidator()
        {
            RuleFor(profile => profile.User.FullName).NotNull().WithMessage("Full Name cannot be empty. Please ensure to you have entered your full name");
            RuleFor(profile => profile.User.Gender).NotNull().WithMessage("Please ensure to you have select gender");
        }
    }
}
