/*
 * Lists the terminals that currently have a connection row, moves a ticket to another terminal or
 * service segment, and saves a note on a ticket. Each action opens its own EvneNoEntities context,
 * looks rows up by key with Find, and returns its default view; only the list action passes data
 * through ViewBag. Both transfer actions first stamp the ticket's EndTime and save it, then add a
 * transfer row and save again in a second SaveChanges call.
 */
#region Using Directives

using Dorrabex.EvneNo.Web.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web.Mvc;

#endregion

namespace Dorrabex.EvneNo.Web.Controllers
{
    public partial class WebTerminalController : Controller
    {
        /// <summary>
        /// Collects one terminal per qmTerminalConnection row, plus all users and branches;
        /// TerminalID must match an existing terminal because its BranchID is read after Find.
        /// </summary>
        [IsLogged]
        public ActionResult OnlineTerminalList(int TerminalID)
        {
            List<qmTerminal> OnlineTerminals = new List<qmTerminal>();
            List<qmUser> Users = new List<qmUser>();
            List<qmBranch> branches = new List<qmBranch>();
            List<qmTerminalConnection> connections = new List<qmTerminalConnection>();
            qmTerminal MyTerminal = new qmTerminal();
            using (var context = new EvneNoEntities())
            {
                connections = context.qmTerminalConnection.ToList();
                MyTerminal = context.qmTerminal.Find(TerminalID);
                foreach (var connection in connections)
                {
                    var terminal = context.qmTerminal.Find(connection.TerminalID);
                    OnlineTerminals.Add(terminal);
                }
                Users = context.qmUser.ToList();
                branches = context.qmBranch.ToList();
            }

            // Within one context, Find returns the same tracked instance for a repeated key, so
            // two connections for terminal 5 add one object twice and Distinct drops the repeat.
            ViewBag.OnlineTerminals = OnlineTerminals.OrderBy(x => x.TerminalNumber).Distinct().ToList();
            ViewBag.UserList = Users;
            ViewBag.Branches = branches;
            ViewBag.ConnectionInfo = connections;
            ViewBag.BranchID = MyTerminal.BranchID;
            return View();
        }
        /// <summary>
        /// Passes ErrorCode to its view unchanged; unlike the other actions here, it has no
        /// IsLogged attribute.
        /// </summary>
        public ActionResult ThrowError(int ErrorCode)
        {
            ViewBag.ErrorCode = ErrorCode;
            return View();
        }
        /// <summary>
        /// Closes the ticket at MyTerminalID and records a qmTransfer to TransferTerminalID;
        /// TicketID must match a ticket whose CallingTime is set, since CallingTime.Value is read.
        /// </summary>
        [IsLogged]
        public ActionResult TransferToTerminal(int MyTerminalID, int TransferTerminalID, int TicketID)
        {
            using (var context = new EvneNoEntities())
            {
                qmTerminal TransferTerminal = context.qmTerminal.Find(TransferTerminalID);
                qmTicket Ticket = context.qmTicket.Find(TicketID);
                qmTicket NewTicket = context.qmTicket.Find(Ticket.TicketID);
                TimeSpan output;
                TimeSpan.TryParse(NewTicket.CallingTime.Value.ToShortTimeString(), out output);
                TimeSpan EndTime;
                TimeSpan.TryParse(DateTime.Now.ToShortTimeString(), out EndTime);
                // Saved on its own before the transfer row, so the ticket is already ended when
                // the second SaveChanges runs.
                Ticket.EndTime = DateTime.Now;
                context.Entry(Ticket).State = EntityState.Modified;
                context.SaveChanges();

                var transfer = new qmTransfer();
                transfer.TicketID = Ticket.TicketID;

                transfer.TerminalID = MyTerminalID;

                transfer.TransferTerminalID = TransferTerminalID;
                // Only the time of day is kept: a ticket called at 09:15 and transferred at 09:40
                // stores 09:15:00 and 09:40:00 with no date.
                transfer.FirstCallTime = Ticket.CallingTime.Value.TimeOfDay;
                transfer.TransferTime = DateTime.Now.TimeOfDay;
                
                
                context.qmTransfer.Add(transfer);
                context.Entry(transfer).State = EntityState.Added;
                context.SaveChanges();
            }
            return View();
        }
        /// <summary>
        /// Closes the ticket and records a qmTransferService to SegmentID in the same two saves as
        /// TransferToTerminal.
        /// </summary>
        [IsLogged]
        public ActionResult TransferToService(int TerminalID, int SegmentID, int TicketID)
        {
            using (var context = new EvneNoEntities())
            {
                qmSegment TransferSegment = context.qmSegment.Find(SegmentID);
                qmTicket Ticket = context.qmTicket.Find(TicketID);
                qmTicket NewTicket = context.qmTicket.Find(Ticket.TicketID);
                TimeSpan output;
                TimeSpan.TryParse(Ticket.CallingTime.Value.ToShortTimeString(), out output);
                TimeSpan EndTime;
                TimeSpan.TryParse(DateTime.Now.ToShortTimeString(), out EndTime);
                Ticket.EndTime = DateTime.Now;
                context.Entry(Ticket).State = EntityState.Modified;
                context.SaveChanges();

                var transferService = new qmTransferService();
                transferService.FirstCallTime = Ticket.CallingTime.Value.TimeOfDay;
                transferService.TransferSegmentID = SegmentID;
                transferService.TerminalID = TerminalID;
                transferService.TicketID = Ticket.TicketID;
                transferService.TransferTime = DateTime.Now.TimeOfDay;
                context.qmTransferService.Add(transferService);
                context.Entry(transferService).State = EntityState.Added;
                context.SaveChanges();
            }
            return View();
        }
        /// <summary>
        /// Replaces the ticket's note with the given text; TicketID must match an existing ticket.
        /// </summary>
        [IsLogged]
        public ActionResult SendTicketNote(int TicketID, string TicketNote)
        {
            using (var context = new EvneNoEntities())
            {
                qmTicket Ticket = context.qmTicket.Find(TicketID);
                Ticket.TicketNote = TicketNote;
                context.Entry(Ticket).State = EntityState.Modified;
                context.SaveChanges();
            }
            return View();
        }
    }
}
