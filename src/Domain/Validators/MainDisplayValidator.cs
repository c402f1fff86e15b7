/*
 * Applies presence and range checks to a main display's settings, read from MainDisplay, much like
 * the counter display rules but with a row id and a row count.
 */
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using FluentValidation;

namespace Dorrabex.EvneNo.Web.Domain.Validators
{
    public class MainDisplayValidator : BaseValidator<MainDisplayViewModel>
    {
        public MainDisplayValidator()
        {
            RuleFor(rule => rule.MainDisplay.Protocol).NotNull().WithMessage("Protocol cannot be empty. Please ensure to select a protocol.");
            RuleFor(rule => rule.MainDisplay.DimmingTime).NotNull().WithMessage("Dimming Time cannot be empty. Please ensure to enter a correct value.").LessThan(100).WithMessage("Value must be less than 100");
            // The two bounds are exclusive, so for whole numbers 175 and 253 are the outermost
            // values that pass.
            RuleFor(rule => rule.MainDisplay.Contrast).NotNull().WithMessage("Counter Id cannot be empty. Please ensure to enter a correct value.").GreaterThan(174).WithMessage("Value must be between 175 and 255").LessThan(254).WithMessage("Value must be between 175 and 255");
            RuleFor(rule => rule.MainDisplay.FlashCount).NotNull().WithMessage("Flash cannot be empty. Please ensure to enter a correct value.");
            // A row id of 0 or 100 fails, and 1 to 99 passes.
            RuleFor(rule => rule.MainDisplay.RowID).NotNull().WithMessage("Row Id cannot be empty. Please ensure to enter a correct value.").ExclusiveBetween(0, 100).WithMessage("Value must be between 1 and 99");
            // A row count of zero or less fails, so 1 is the smallest value accepted.
            RuleFor(rule => rule.MainDisplay.RowPiece).NotNull().WithMessage("Number of row cannot be empty. Please ensure to enter a correct value.").GreaterThan(0).WithMessage("Number of row must be bigger than zero!");
            RuleFor(rule => rule.MainDisplay.ArabicTime).NotNull().WithMessage("Arabic Time cannot be empty. Please ensure to enter a correct value.").LessThan(100).WithMessage("Value must be less than 100");
            // The scroll message time must be below 250, so 249 passes and 250 fails.
            RuleFor(rule => rule.MainDisplay.ScrollMessageTime).NotNull().WithMessage("Scroll Message Time cannot be empty. Please ensure to enter a correct value.").LessThan(250).WithMessage("Value must be less than 254");
        }
    }
}
