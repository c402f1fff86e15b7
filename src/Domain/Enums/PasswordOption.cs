using System.ComponentModel.DataAnnotations;

namespace Dorrabex.EvneNo.Web.Domain.Enums
{
    /// <summary>
    /// Select is zero, so an unset value reads as no option chosen.
    /// </summary>
    public enum PasswordOption : byte
    {
        Select,
        [Display(Name = "Sms Notification")]
        Sms,
        [Display(Name = "E-mail")]
        Email,
        [Display(Name = "Generate/Reset Password")]
        ShowPassword,
        // Added last so the existing byte values stay the same. With Temporary the password
        // typed or generated in the form is kept instead of a new key being made on create.
        [Display(Name = "Temporary Password")]
        Temporary
    }
}
