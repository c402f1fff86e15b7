/*
 * Defines the byte-sized journey kinds; each carries a Display name for user-facing labels.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorrabex.EvneNo.Web.Domain.Enums
{
    public enum JourneyType : byte
    {
        [Display(Name = "Transfer")]
        Transfer,   //0
        /// <summary>
        /// Labelled "Call" rather than its member name wherever the Display name is read.
        /// </summary>
        [Display(Name = "Call")]
        ServiceTransfer, //1
        [Display(Name = "Park")]
        Park //2
    }
}
