/*
 * Validates an auto transfer route form by requiring that the auto transfer name inside its rule
 * is not null.
 */
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using FluentValidation;

namespace Dorrabex.EvneNo.Web.Domain.Validators
{
    public class AutoTransferRouteValidator : BaseValidator<AutoTransferRouteViewModel>
    {
        public AutoTransferRouteValidator()
        {
            // NotNull lets an empty string through, so this rule only fails when the name is
            // missing altogether.
            RuleFor(transfer => transfer.AutoTransferRule.AutoTransferName).NotNull().WithMessage("Please ensure to entered a Auto Transfer Route Name");
        }
    }
}
