/*
 * Holds a user together with module definitions and two separate `qmModule` lists, `Modules` and
 * `SubModules`. The constructor creates all four, so each starts non-null and the lists start
 * empty.
 */
using Dorrabex.EvneNo.Web.Models;
using System.Collections.Generic;

namespace Dorrabex.EvneNo.Web.Domain.Viewmodels
{
    public class ModuleListViewModel : BaseViewModel
    {
        public ModuleListViewModel()
        {
            User = new qmUser();
            Modules = new List<qmModule>();
            SubModules = new List<qmModule>();
            Definitions = new List<qmModuleDefinition>();
        }

        public qmUser User { get; set; }
        public List<qmModuleDefinition> Definitions { get; set; }
        public List<qmModule> Modules { get; set; }
        public List<qmModule> SubModules { get; set; }
    }
}
