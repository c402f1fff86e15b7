/*
 * Validates the configuration form. Place name and HQ IP are required, and the HQ IP must look
 * like a dotted IPv4 address. Mail server, mail address and mail password are optional, but
 * address and password each become required once the other is filled in. The length and format
 * checks on the mail fields are skipped when the field is empty.
 */
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using FluentValidation;
using FluentValidation.Validators;
using System.Text.RegularExpressions;

namespace Dorrabex.EvneNo.Web.Domain.Validators
{
    public class ConfigurationManagerValidator : BaseValidator<ConfigurationManagerViewModel>
    {
        public ConfigurationManagerValidator()
        {
            // Within a rule, a failing check does not stop the checks after it, so one value can
            // collect several messages.
            RuleFor(model => model.Config.PlaceName).NotNull().WithMessage("Place name cannot be empty. Please ensure to enter a correct place name.")
                .MaximumLength(100).WithMessage("Place name cannot be bigger than 100 character. Please ensure to enter Place Name under 100 character.");
            // IsIpAddress also rejects null, so a null HQIP gets both the null and the format
            // messages.
            RuleFor(model => model.Config.HQIP).NotNull().WithMessage("HQ IP cannot be empty. Please ensure to enter a correct HQ IP")
                .Must(ip => IsIpAddress(ip)).WithMessage("Please ensure to enter a correct Ip Address Format")
                .MaximumLength(25).WithMessage("HQ Ip cannot be bigger than 25 character. Please ensure to enter HQ Ip under 100 charcter.");
            // AllValidators ties the condition to every check declared before it, so a null or
            // empty server skips the length check entirely.
            RuleFor(model => model.Config.MailServer)
                .MaximumLength(50).WithMessage("Mail Server cannot be bigger than 50 character. Please ensure to enter Mail Server under 50 charcter.")
                .When(model => !string.IsNullOrEmpty(model.Config.MailServer), ApplyConditionTo.AllValidators);
            // The first When guards both the length and email checks. The second, limited to
            // NotNull, makes the address required only when a password is set. With password "x"
            // and a null address, NotNull fails. With password "x" and an empty address, nothing
            // fails, because "" is not null and the other checks are skipped.
            RuleFor(model => model.Config.MailAddress)
                .MaximumLength(50).WithMessage("Mail Address cannot be bigger than 50 character. Please ensure to enter Mail Address under 50 charcter.")
                .EmailAddress(EmailValidationMode.AspNetCoreCompatible).WithMessage("Please ensure to enter a correct e-mail address format.")
                .When(model => !string.IsNullOrEmpty(model.Config.MailAddress), ApplyConditionTo.AllValidators)
                .NotNull()
                .When(model => !string.IsNullOrEmpty(model.Config.MailPassword), ApplyConditionTo.CurrentValidator)
                .WithMessage("Email Address cannot be empty. Please ensure to enter a correct formatted Email Address.");
            // This mirrors the address rule: the password is required when an address is entered,
            // and the length check runs only on a non-empty password.
            RuleFor(model => model.Config.MailPassword)
                .MaximumLength(50).WithMessage("Mail Password cannot be bigger than 50 character. Please ensure to enter Mail Password under 50 charcter.")
                .When(model => !string.IsNullOrEmpty(model.Config.MailPassword), ApplyConditionTo.AllValidators)
                .NotNull()
                .When(model => !string.IsNullOrEmpty(model.Config.MailAddress), ApplyConditionTo.CurrentValidator)
                .WithMessage("Password cannot be empty. Please ensure to enter a correct password.");
        }
        private bool IsIpAddress(string ip) 
        { 
            Regex regex = new Regex(@"^(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)(\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)){3}$");
            return ip != null && regex.IsMatch(ip); 
        }
    }
}
