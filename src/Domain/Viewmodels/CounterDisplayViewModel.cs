/*
 * Holds one `qmCounterDisplay` being edited along with lists of terminals, branches and
 * interfaces. The constructor creates every property, the lists empty, so a view can enumerate
 * them without null checks.
 */
using Dorrabex.EvneNo.Web.Models;
using System.Collections.Generic;

namespace Dorrabex.EvneNo.Web.Domain.Viewmodels
{
    public class CounterDisplayViewModel : BaseViewModel
    {
        public CounterDisplayViewModel()
        {
            CounterDisplay = new qmCounterDisplay();
            Terminals = new List<qmTerminal>();
            Branches = new List<qmBranch>();
            Interfaces = new List<qmInterface>();
        }

        public qmCounterDisplay CounterDisplay { get; set; }
        public List<qmTerminal> Terminals { get; set; }
        public List<qmBranch> Branches { get; set; }
        public List<qmInterface> Interfaces { get; set; }
    }
}
