/*
 * Describes a transfer route from one service and segment pair to another, with its priority and
 * the display names.
 */
using System.Web;

namespace Dorrabex.EvneNo.Web.Domain.Dtos
{
    public class TransferDTO
    {
        public int Id { get; set; }
        public int ServiceId { get; set; }
        public int SegmentId { get; set; }
        public int ServiceTransferId { get; set; }
        public int SegmentTransferId { get; set; }

        public int Priority { get; set; }
        public string ServiceName { get; set; }

        public string SegmentName { get; set; }
        public int QueryNumber { get; set; }

    }
}
