/*
 * Serves the web terminal's online list, chat window, chat balloon, statistics box and
 * parked-ticket list. Each action opens its own EvneNoEntities context, loads what the view needs,
 * puts it in ViewBag and returns the default view after the context is disposed. StatisticBox
 * combines ServiceMacroNextTicket and GetParkedTicketList into two counts. ParkedList builds fresh
 * ticket objects from park history rows. DetermineCompName is a standalone reverse-DNS helper that
 * falls back to the raw address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Dorrabex.EvneNo.Web.Models;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public partial class WebTerminalController : Controller
    {
        public static string DetermineCompName(string IP)
        {
            try
            {
                System.Net.IPAddress address = System.Net.IPAddress.Parse(IP);
                System.Net.IPHostEntry hostEntry = System.Net.Dns.GetHostEntry(address);
                return hostEntry.HostName.ToString();
            }
            catch (Exception err)
            {
                if (!String.IsNullOrEmpty(IP))
                    return IP;
                // Only null or empty input reaches this line, because any other value is returned
                // just above.
                return "ERR:" + err.ToString();
            }
        }

        // GET: WebTerminal
        [IsLogged]
        public ActionResult OnlineList(int TerminalID)
        {
            List<qmTerminalConnection> connections = new List<qmTerminalConnection>();
            List<qmUser> userlist = new List<qmUser>();
            List<qmBranch> branches = new List<qmBranch>();
            List<qmTerminal> allterminals = new List<qmTerminal>();
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // Find yields null for an unknown id, and unlike StatisticBox this action passes
                // that null to the view unchecked.
                qmTerminal LoginTerminal = db.qmTerminal.Find(TerminalID);
                // These four lists are whole tables, not filtered by branch or terminal. Calling
                // ToList fetches them before the context is disposed.
                connections = db.qmTerminalConnection.ToList();
                userlist = db.qmUser.ToList();
                branches = db.qmBranch.ToList();
                allterminals = db.qmTerminal.ToList();
                ViewBag.Connections = connections;
                ViewBag.userlist = userlist;
                ViewBag.branches = branches;
                ViewBag.allterminals = allterminals;
                ViewBag.LoginTerminal = LoginTerminal;
            }
            
            return View();
        }



        [IsLogged]
        public ActionResult ChatWindow(int SenderTerminalID, int SenderUserID, int ReceiverTerminalID, int ReceiverUserID, string Message, string rightlocation)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                qmUser senderuser = db.qmUser.Find(SenderUserID);
                qmTerminal senderterminal = db.qmTerminal.Find(SenderTerminalID);
                qmUser receiveruser = db.qmUser.Find(ReceiverUserID);
                qmTerminal receiverterminal = db.qmTerminal.Find(ReceiverTerminalID);
                // Picks messages in either direction between the two users, whatever the
                // terminals. It keeps the newest 50, then re-sorts them oldest first. With 120
                // messages, this yields messages 71 to 120 in chronological order.
                List<qmChat> chathistory = db.qmChat.Where(x => (x.SenderUserID == SenderUserID && x.ReceiverUserID == ReceiverUserID) || (x.SenderUserID == ReceiverUserID && x.ReceiverUserID == SenderUserID)).OrderByDescending(x => x.SendDate).Take(50).OrderBy(x => x.SendDate).ToList();
                ViewBag.senderuser = senderuser;
                ViewBag.senderterminal = senderterminal;
                ViewBag.receiveruser = receiveruser;
                ViewBag.receiverterminal = receiverterminal;
                ViewBag.message = Message;
                ViewBag.chathistory = chathistory;
                ViewBag.rightlocation = rightlocation;
            }

            return View();
        }

        [IsLogged]
        public ActionResult ChatBaloon(int UserID, string Message)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                qmUser user = db.qmUser.Find(UserID);
                ViewBag.user = user;
                ViewBag.message = Message;
            }
            return View();
        }

        [IsLogged]
        public ActionResult StatisticBox(int TerminalID)
        {
            List<qmTicket> tickets = new List<qmTicket>();

            using (EvneNoEntities db = new EvneNoEntities())
            {
                qmTerminal LoginTerminal = db.qmTerminal.Find(TerminalID);
                // An unknown terminal id makes Find return null, which sends the user to
                // ThrowError with error code 1.
                if (LoginTerminal == null || LoginTerminal.TerminalID == 0)
                {
                    return RedirectToAction("ThrowError", new { ErrorCode = 1 });
                }
                TerminalID = LoginTerminal.TerminalID;
                tickets = ServiceMacroNextTicket(LoginTerminal.TerminalID, LoginTerminal.MacroID);
                // WaitingComparer decides which tickets count as duplicates. Concatenating with ""
                // turns the count into a string for the view.
                ViewBag.WaitingNumber = "" + tickets.Distinct(new Domain.Helpers.WaitingComparer()).Count();

                //Park Edilmiş olanlar
                ViewBag.ParkedNumber = "" + GetParkedTicketList(LoginTerminal.TerminalID).Count();
            }
            return View();
        }

        [IsLogged]
        public ActionResult ParkedList(int TerminalID)
        {            
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // With lazy loading and proxy creation off, the queried history rows are plain
                // objects with no related data loaded on demand.
                db.Configuration.LazyLoadingEnabled = false;
                db.Configuration.ProxyCreationEnabled = false;
                List<qmTicketHistory> ticketHistory = (from th in db.qmTicketHistory where th.TakedAction == "Park" where th.TerminalID == TerminalID select th).ToList();
                // Keeps rows whose IsCalled is anything other than true, so both false and null
                // pass.
                ticketHistory = ticketHistory.Where(z => z.IsCalled != true).ToList();
                List<qmTicket> ParkedList = new List<qmTicket>();
                foreach (var item in ticketHistory)
                {
                    // Runs one Find per history row, so a terminal with N parked rows makes N
                    // ticket lookups.
                    var ticket = db.qmTicket.Find(item.TicketID);
                    if (item.IsCalled != true)
                    {
                        // Copies chosen ticket fields into a new, unattached qmTicket. TicketNote
                        // is reused to carry the park history row's id as text.
                        ParkedList.Add(new qmTicket
                        {
                            BranchID = ticket.BranchID,
                            CalledTerminalID = ticket.CalledTerminalID,
                            CallingTime = ticket.CallingTime,
                            NoShow = ticket.NoShow,
                            PrintTime = ticket.PrintTime,
                            ServiceID = ticket.ServiceID,
                            TicketID = ticket.TicketID,
                            TicketNumber = ticket.TicketNumber,
                            TicketPrefix = ticket.TicketPrefix,
                            TicketNote = item.TicketHistoryID.ToString(),
                        });
                    }
                    
                }
                // Distinct relies on qmTicket's own equality. Every element here is a newly
                // created object, so duplicates are dropped only if qmTicket overrides Equals.
                ViewBag.ParkedList = ParkedList.Distinct().ToList();
            }
            return View();
        }
    }
}
