/*
 * Holds a search key with the customer, module and module definition results. The constructor
 * creates the two module lists, but Customers stays null until assigned.
 */
using Dorrabex.EvneNo.Web.Models;
using System.Collections.Generic;

namespace Dorrabex.EvneNo.Web.Domain.Viewmodels
{
    public class SearchViewModel : BaseViewModel
    {
        public SearchViewModel()
        {
            Modules = new List<qmModule>();
            ModuleDefinitions = new List<qmModuleDefinition>();
        }
        public string SearchKey { get; set; }
        public List<qmCustomer> Customers { get; set; }
        public List<qmModule> Modules { get; set; }
        public List<qmModuleDefinition> ModuleDefinitions { get; set; }
    }
}
