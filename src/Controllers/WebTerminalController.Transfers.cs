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
        [IsLogged]
        public ActionResult OnlineTerminalList(int TerminalID)
        {
            List<qmTerminal> OnlineTerminals = new List<qmTerminal>();
            List<qmUser> Users = new List<qmUser>();
            List<qmBranch> Branch = new List<qmBranch>();
            List<qmTerminalConnection> TerminalIDs = new List<qmTerminalConnection>();
            qmTerminal MyTerminal = new qmTerminal();
            using (var context = new EvneNoEntities())
            {
                TerminalIDs = context.qmTerminalConnection.ToList();
                var test = TerminalIDs.Select(x => x.TerminalID).Distinct();
                MyTerminal = context.qmTerminal.Find(TerminalID);
                foreach (var qmterminalconnection in TerminalIDs)
                {
                    var _Terminal = context.qmTerminal.Find(qmterminalconnection.TerminalID);
                    OnlineTerminals.Add(_Terminal);
                }
                Users = context.qmUser.ToList();
                Branch = context.qmBranch.ToList();
            }

            ViewBag.OnlineTerminals = OnlineTerminals.OrderBy(x => x.TerminalNumber).Distinct().ToList();
            ViewBag.UserList = Users;
            ViewBag.Branches = Branch;
            ViewBag.ConnectionInfo = TerminalIDs;
            ViewBag.BranchID = MyTerminal.BranchID;
            return View();
        }
        public ActionResult ThrowError(int ErrorCode)
        {
            ViewBag.ErrorCode = ErrorCode;
            return View();
        }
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
                Ticket.EndTime = DateTime.Now;
                context.Entry(Ticket).State = EntityState.Modified;
                context.SaveChanges();

                var TransferList = new qmTransfer();
                TransferList.TicketID = Ticket.TicketID;

                TransferList.TerminalID = MyTerminalID;

                TransferList.TransferTerminalID = TransferTerminalID;
                TransferList.FirstCallTime = Ticket.CallingTime.Value.TimeOfDay;
                TransferList.TransferTime = DateTime.Now.TimeOfDay;
                
                
                context.qmTransfer.Add(TransferList);
                context.Entry(TransferList).State = EntityState.Added;
                context.SaveChanges();
            }
            return View();
        }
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

                var IntoService = new qmTransferService();
                IntoService.FirstCallTime = Ticket.CallingTime.Value.TimeOfDay;
                IntoService.TransferSegmentID = SegmentID;
                IntoService.TerminalID = TerminalID;
                IntoService.TicketID = Ticket.TicketID;
                IntoService.TransferTime = DateTime.Now.TimeOfDay;
                context.qmTransferService.Add(IntoService);
                context.Entry(IntoService).State = EntityState.Added;
                context.SaveChanges();
            }
            return View();
        }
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
