/*
 * Pairs a service entity with a list of screen designs, both created empty. OldServiceName is a
 * plain string that stays null until assigned.
 */
using Dorrabex.EvneNo.Web.Models;
using System.Collections.Generic;

namespace Dorrabex.EvneNo.Web.Domain.Viewmodels
{
    public class ServiceViewModel : BaseViewModel
    {
        public ServiceViewModel()
        {
            Service = new qmService();
            Designs = new List<qmScreenDesign>();
        }
        public qmService Service { get; set; }
        public string OldServiceName { get; set; }
        public List<qmScreenDesign> Designs { get; set; }
    }
}
