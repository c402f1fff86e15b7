/*
 * Carries one step of a ticket's path between terminals. It holds nullable ids and times for the
 * first call and for any transfer, the journey kind, and the loaded terminal and ticket entities.
 */
using Dorrabex.EvneNo.Web.Domain.Enums;
using Dorrabex.EvneNo.Web.Models;
using System;
using System.Web;

namespace Dorrabex.EvneNo.Web.Domain.Dtos
{
    public class CustomerJourneyDTO
    {
        public int? TransferID { get; set; }
        public int? TerminalID { get; set; }
        public int? TransferedTerminalID { get; set; }
        public int? TicketID { get; set; }
        public TimeSpan? FirstCallTime { get; set; }
        public TimeSpan? TransferTime { get; set; }
        public bool? TransferCalled { get; set; }
        public TimeSpan? TransferCallTime { get; set; }
        public string Name { get; set; }
        public int? TransferServiceID { get; set; }
        public int? TransferSegmentID { get; set; }
        public int? CalledTerminalID { get; set; }
        public JourneyType JourneyType { get; set; }

        /// <summary>
        /// These entities sit beside the plain ids, but nothing here keeps them matched to
        /// TerminalID or TicketID.
        /// </summary>
        public qmTerminal Terminal { get; set; }
        public qmTicket Ticket { get; set; }
    }
}
