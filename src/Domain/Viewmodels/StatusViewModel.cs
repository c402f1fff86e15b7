using Dorrabex.EvneNo.Web.Models;
using System.Collections.Generic;

namespace Dorrabex.EvneNo.Web.Domain.Viewmodels
{
    public class StatusViewModel : BaseViewModel
    {
        public StatusViewModel()
        {
            Status = new qmStatus();
            Assignments = new List<qmStatusTerminal>();
        }
        public qmStatus Status { get; set; }
        /// <summary>
        /// Status name before the edit, kept to compare against the edited name.
        /// </summary>
        public string StatusNameHashed { get; set; }
        public List<qmStatusTerminal> Assignments { get; set; }
    }
}
