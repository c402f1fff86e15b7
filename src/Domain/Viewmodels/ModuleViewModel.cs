/*
 * Wraps one `qmModule`, created in the constructor so it starts non-null.
 */
using Dorrabex.EvneNo.Web.Models;

namespace Dorrabex.EvneNo.Web.Domain.Viewmodels
{
    public class ModuleViewModel : BaseViewModel
    {
        public ModuleViewModel()
        {
            Module = new qmModule();
        }

        public qmModule Module { get; set; }
    }
}
