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
        ShowPassword
    }
}
