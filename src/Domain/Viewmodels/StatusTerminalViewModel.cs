/*
 * Backs the status to terminal assignment screen. It holds one assignment, the assignment list,
 * and two lists of MVC SelectListItem dropdown entries, all created empty. The entity lists
 * QmStatuses and QmTerminals are not created and stay null until assigned.
 */
using Dorrabex.EvneNo.Web.Models;
using System.Collections.Generic;
using System.Web.Mvc;

namespace Dorrabex.EvneNo.Web.Domain.Viewmodels
{
    public class StatusTerminalViewModel : BaseViewModel
    {
        public StatusTerminalViewModel()
        {
            StatusTerminal = new qmStatusTerminal();
            StatusTerminals = new List<qmStatusTerminal>();
            Statuses = new List<SelectListItem>();
            Terminals = new List<SelectListItem>();
        }
        public qmStatusTerminal StatusTerminal { get; set; }
        public List<qmStatusTerminal> StatusTerminals { get; set; }
        public List<qmStatus> QmStatuses { get; set; }
        public List<qmTerminal> QmTerminals { get; set; }
        public List<SelectListItem> Statuses { get; set; }
        public List<SelectListItem> Terminals { get; set; }
    }
}
