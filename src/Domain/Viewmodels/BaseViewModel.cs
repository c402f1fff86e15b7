/*
 * Empty base class shared by most view models, with a constructor that does nothing.
 */
namespace Dorrabex.EvneNo.Web.Domain.Viewmodels
{
    public class BaseViewModel
    {
        public BaseViewModel()
        {
        }
    }
}
