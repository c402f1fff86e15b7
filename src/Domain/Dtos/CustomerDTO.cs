namespace Dorrabex.EvneNo.Web.Domain.Dtos
{
    public class CustomerDTO
    {
        public int CustomerID { get; set; }
        public string Name { get; set; }
        public string Surname { get; set; }
    }
}
