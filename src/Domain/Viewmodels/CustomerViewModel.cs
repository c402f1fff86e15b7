/*
 * Holds one `qmCustomer`, created in the constructor, alongside a `PasswordOption` enum value and
 * a hash string kept as text.
 */
using Dorrabex.EvneNo.Web.Domain.Enums;
using Dorrabex.EvneNo.Web.Models;

namespace Dorrabex.EvneNo.Web.Domain.Viewmodels
{
    public class CustomerViewModel : BaseViewModel
    {
        public CustomerViewModel()
        {
            Customer = new qmCustomer();
        }

        public qmCustomer Customer { get; set; }
        public PasswordOption PasswordOption { get; set; }
        public string UniqueIDHash { get; set; }
    }
}
