/*
 * One selectable entry. `Id` and `Name` identify it and `Checked` holds its state. `UpModuleId` is
 * nullable, so an entry may have no parent id.
 */
namespace Dorrabex.EvneNo.Web.Domain.Viewmodels
{
    public class CheckBoxViewModel
    {
        public int Id { get; set; }
        public int? UpModuleId { get; set; }
        public int UpperModuleQueryNumber { get; set; }
        public int QueryNumber { get; set; }
        public string ServiceSegmentId { get; set; }
        public string Name { get; set; }
        public bool Checked { get; set; }
    }
}
