/*
 * Wraps one `qmModuleDefinition`, created in the constructor so it is never null unless replaced.
 */
using Dorrabex.EvneNo.Web.Models;

namespace Dorrabex.EvneNo.Web.Domain.Viewmodels
{
    public class ModuleDefinitionViewModel : BaseViewModel
    {
        public ModuleDefinitionViewModel()
        {
            ModuleDefinition = new qmModuleDefinition();
        }

        public qmModuleDefinition ModuleDefinition { get; set; }
    }
}
