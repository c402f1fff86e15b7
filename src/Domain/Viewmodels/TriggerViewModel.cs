/*
 * Holds the trigger settings as plain strings, Timeout included. It does not derive from
 * BaseViewModel, so it cannot be used with BaseValidator.
 */
namespace Dorrabex.EvneNo.Web.Domain.Viewmodels
{
    public class TriggerViewModel
    {
        public string Comparer { get; set; }
        public string Criteria { get; set; }
        public string Condition { get; set; }
        public string Than { get; set; }
        public string Argument { get; set; }
        public string Branch { get; set; }
        public string Name { get; set; }
        public string Timeout { get; set; }
    }
}
