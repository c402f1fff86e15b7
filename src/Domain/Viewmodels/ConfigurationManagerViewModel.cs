/*
 * Wraps one `qmConfig`, which stays null until a caller sets it.
 */
using Dorrabex.EvneNo.Web.Models;

namespace Dorrabex.EvneNo.Web.Domain.Viewmodels
{
    public class ConfigurationManagerViewModel : BaseViewModel
    {
        public qmConfig Config { get; set; }
    }
}
