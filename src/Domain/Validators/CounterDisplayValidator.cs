/*
 * Checks a counter display's settings, read from the view model's CounterDisplay object, with
 * FluentValidation rules: every field must be present, and most numeric fields must also fall in a
 * fixed range.
 */
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using FluentValidation;

namespace Dorrabex.EvneNo.Web.Domain.Validators
{
    public class CounterDisplayValidator : BaseValidator<CounterDisplayViewModel>
    {
        public CounterDisplayValidator()
        {
            RuleFor(rule => rule.CounterDisplay.Protocol).NotNull().WithMessage("Protocol cannot be empty. Please ensure to select a protocol.");
            // Each WithMessage sets the text for the check just before it, so a dimming time of
            // 100 gets only the "less than 100" message.
            RuleFor(rule => rule.CounterDisplay.DimmingTime).NotNull().WithMessage("Dimming Time cannot be empty. Please ensure to enter a correct value.").LessThan(100).WithMessage("Value must be less than 100");
            RuleFor(rule => rule.CounterDisplay.FakeID).NotNull().WithMessage("Fake Id cannot be empty. Please ensure to enter a correct value.");
            // Contrast passes only when it is strictly between 174 and 254, so 174 fails the first
            // range check and 254 fails the second.
            RuleFor(rule => rule.CounterDisplay.Contrast).NotNull().WithMessage("Counter Id cannot be empty. Please ensure to enter a correct value.").GreaterThan(174).WithMessage("Value must be between 175 and 255").LessThan(254).WithMessage("Value must be between 175 and 255");
            RuleFor(rule => rule.CounterDisplay.FlashCount).NotNull().WithMessage("Flash cannot be empty. Please ensure to enter a correct value.");
            // ExclusiveBetween leaves out both ends, so 0 and 100 fail while 1 and 99 pass.
            RuleFor(rule => rule.CounterDisplay.DisplayID).NotNull().WithMessage("Counter Id cannot be empty. Please ensure to enter a correct value.").ExclusiveBetween(0, 100).WithMessage("Value must be between 1 and 99");
            RuleFor(rule => rule.CounterDisplay.ArabicTime).NotNull().WithMessage("Arabic Time cannot be empty. Please ensure to enter a correct value.").LessThan(100).WithMessage("Value must be less than 100");
            RuleFor(rule => rule.CounterDisplay.ScrollMessageTime).NotNull().WithMessage("Scroll Message Time cannot be empty. Please ensure to enter a correct value.").LessThan(250).WithMessage("Value must be less than 254");

        }

    }
}
