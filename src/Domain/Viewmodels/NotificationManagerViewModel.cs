/*
 * Holds the lists a notification screen needs: triggers and their correspond entries, plus lookup
 * lists of branches, terminal connections, services, segments, customers, terminals, statuses and
 * status-terminal links. Unlike the other view models it does not derive from `BaseViewModel`.
 */
using System.Collections.Generic;
using Dorrabex.EvneNo.Web.Models;

namespace Dorrabex.EvneNo.Web.Domain.Viewmodels
{
    public class NotificationManagerViewModel
    {
        /// <summary>
        /// Property initializers make every list start empty, so readers can enumerate without null
        /// checks.
        /// </summary>
        public List<qmTrigger> Triggers { get; set; } = new List<qmTrigger>();        
        public List<qmTriggerCorrespond> Corresponds { get; set; } = new List<qmTriggerCorrespond>();        
        
        public List<qmBranch> Branches { get; set; } = new List<qmBranch>();        
        public List<qmTerminalConnection> Connections { get; set; } = new List<qmTerminalConnection>();        
        public List<qmService> Services { get; set; } = new List<qmService>();        
        public List<qmSegment> Segments { get; set; } = new List<qmSegment>();        
        public List<qmCustomer> Customers { get; set; } = new List<qmCustomer>();        
        public List<qmTerminal> Terminals { get; set; } = new List<qmTerminal>();        
        public List<qmStatus> Statuses { get; set; } = new List<qmStatus>();        
        public List<qmStatusTerminal> StatusTerminals { get; set; } = new List<qmStatusTerminal>();        
    }
}
