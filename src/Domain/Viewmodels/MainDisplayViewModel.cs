/*
 * Wraps one `qmMainDisplay`, created in the constructor so it starts non-null.
 */
using Dorrabex.EvneNo.Web.Models;

namespace Dorrabex.EvneNo.Web.Domain.Viewmodels
{
    public class MainDisplayViewModel : BaseViewModel
    {
        public MainDisplayViewModel()
        {
            MainDisplay = new qmMainDisplay();
        }

        public qmMainDisplay MainDisplay { get; set; }
    }
}
