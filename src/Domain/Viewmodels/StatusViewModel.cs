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
        /// Status name in hashed form, carried beside the plain Status entity.
        /// </summary>
        public string StatusNameHashed { get; set; }
        public List<qmStatusTerminal> Assignments { get; set; }
    }
}
