using Dorrabex.EvneNo.Web.Models;

namespace Dorrabex.EvneNo.Web.XTO
{
    /// <summary>
    /// A transfer target terminal with its waiting and today's served counts. Not the same type
    /// as Domain.Dtos.TransferDTO.
    /// </summary>
    public class TransferDTO
    {
        public qmTerminal Terminal { get; set; }
        public int WaitingCount { get; set; }
        public int ServedCount { get; set; }
    }
}
