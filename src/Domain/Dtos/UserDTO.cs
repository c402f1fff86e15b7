/*
 * Pairs a user id with a display name, nothing more.
 */
using System.Web;

namespace Dorrabex.EvneNo.Web.Domain.Dtos
{
    public class UserDTO
    {
        public int UserID { get; set; }
        public string FullName { get; set; }
    }
}
