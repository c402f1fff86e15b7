using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using FluentValidation;

namespace Dorrabex.EvneNo.Web.Domain.Validators
{
    public class UserRoleValidator : BaseValidator<UserRoleViewModel>
    {
        public UserRoleValidator()
        {
            RuleFor(role => role.UserRole.UserRoleName).NotEmpty().WithMessage("User Role Name cannot be empty. Please ensure you have entered a role name")
                .MaximumLength(50).WithMessage("User Role Name cannot be bigger than 50 character.");
        }
    }
}
