/*
 * Holds the data for an auto-transfer rule screen: the rule being edited, its `qmATR` entries and
 * a list of integer priorities. The constructor creates these three empty, while `Services` and
 * `Segments` stay null until a caller sets them.
 */
using Dorrabex.EvneNo.Web.Models;
using System.Collections.Generic;

namespace Dorrabex.EvneNo.Web.Domain.Viewmodels
{
    public class AutoTransferRouteViewModel : BaseViewModel
    {
        public AutoTransferRouteViewModel()
        {
            AutoTransferRule = new qmAutoTransferRule();
            Atrs = new List<qmATR>();
            PriorityList = new List<int>();
        }

        public qmAutoTransferRule AutoTransferRule { get; set; }
        public string OldFlowName { get; set; }
        public List<qmATR> Atrs { get; set; }
        public List<qmService> Services { get; set; }
        public List<qmSegment> Segments { get; set; }        
        public List<int> PriorityList { get; set; }
    }
}
