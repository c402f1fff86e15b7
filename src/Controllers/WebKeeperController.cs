/*
 * MVC controller actions that read and write queue records through EvneNoEntities, each opening
 * its own short-lived context, saving, then returning a view. TerminalOnline and
 * DisconnectTerminal call the public helpers OpenTerminalConnection and CloseTerminalConnection.
 * Those helpers catch every exception and report success as a bool, and the calling action sets
 * ViewBag.BagMessage only when it is true. The other actions change entities directly and don't
 * catch exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Dorrabex.EvneNo.Web;
using Dorrabex.EvneNo.Web.Models;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public class WebKeeperController : Controller
    {
        public ActionResult Index()
        {
            List<qmService> services = new List<qmService>();
            using (EvneNoEntities _db = new EvneNoEntities())
            {
                // ToList runs the query while the context is still open, because a deferred query
                // could not run after the using block disposes it.
                services.AddRange(_db.qmService.ToList());
            }

            ViewBag.Services = services;
            return View();
        }

        public ActionResult TerminalOnline(string ConnectionID, int UserID, int TerminalID)
        {

            bool result = OpenTerminalConnection(ConnectionID, UserID, TerminalID);

            // On failure, BagMessage stays unset and the view renders without it.
            if (result)
            {
                // For ConnectionID "abc" this gives "ConnectionOpened(abc)   [" plus the local
                // time in the current culture's format, then "]   ".
                ViewBag.BagMessage = "ConnectionOpened(" + ConnectionID + ")" + "   [" + DateTime.Now.ToString() + "]" + "   ";
            }
            return View();
        }

        public ActionResult DisconnectTerminal(string ConnectionID)
        {
            bool result = CloseTerminalConnection(ConnectionID);

            if (result)
            {
                ViewBag.BagMessage = "ConnectionClosed(" + ConnectionID + ")" + "   [" + DateTime.Now.ToString() + "]" + "   ";
            }
            return View();
        }
    
        public ActionResult NoShow(int TicketID)
        {
            bool result = false;
            using (EvneNoEntities _db = new EvneNoEntities())
            {
                // FirstOrDefault takes the first row whose TicketID matches.
                qmTicket ticket = _db.qmTicket.Where(x => x.TicketID == TicketID).FirstOrDefault();
                ticket.NoShow = true;
                _db.Entry(ticket).State = System.Data.Entity.EntityState.Modified;
                // The message is set only when SaveChanges reports exactly one written entry; any
                // other count leaves it unset.
                if (_db.SaveChanges() == 1)
                    result = true;
                else
                    result = false;

            }
            if (result)
            {
                ViewBag.BagMessage = "TicketNotShowed(" + TicketID.ToString() + ")" + "   [" + DateTime.Now.ToString() + "]" + "   ";
            }

            return View();
        }

  

        public ActionResult DisconnectDevice(string ConnectionID)
        {
        
           int result;
            using (EvneNoEntities _db = new EvneNoEntities())
            {
                // The row is matched on Token, not on a ConnectionID column; when nothing matches,
                // nothing is removed and the view is still returned.
                var connection = _db.qmConnection.Where(x => x.Token == ConnectionID).FirstOrDefault();
                if (connection != null)
                {
                     _db.qmConnection.Remove(connection);
                     result = _db.SaveChanges();
                }

            }
            return View();
        }

        public ActionResult SaveConversation(int qSenderTerminalID, int qSenderUserID, int qReceiverTerminalID, int qReceiverUserID, string qMessage)
        {
            qmChat chat = new qmChat();
            chat.Message = qMessage;
            chat.ReceiverTerminalID = qReceiverTerminalID;
            chat.ReceiverUserID = qReceiverUserID;
            // SendDate uses the server's local clock, not UTC.
            chat.SendDate = DateTime.Now;
            chat.SenderTerminalID = qSenderTerminalID;
            chat.SenderUserID = qSenderUserID;
            using (EvneNoEntities _db = new EvneNoEntities())
            {
                _db.qmChat.Add(chat);
                _db.Entry(chat).State = System.Data.Entity.EntityState.Added;
                _db.SaveChanges();

            }
            return View();
        }

        public ActionResult CheckStatus()
        {
            return View();
        }

        public ActionResult SaveStatus(String Status)
        {
            using (EvneNoEntities _db = new EvneNoEntities())
            {
                // Only the first qmConfig row is read and updated, and its HQIP field receives the
                // Status text as given.
                qmConfig conf = _db.qmConfig.FirstOrDefault();
                conf.HQIP = Status;
                _db.Entry(conf).State = System.Data.Entity.EntityState.Modified;
                _db.SaveChanges();
            }

            // Status is echoed to the view whether or not it changed anything.
            ViewBag.Status = Status;
            return View();
        }

        /// <summary>
        /// Deletes every qmTerminalConnection row for TerminalID, then adds one row linking
        /// ConnectionID and UserID to it. Any exception makes it return false instead of
        /// propagating.
        /// </summary>
        public bool OpenTerminalConnection(string ConnectionID, int UserID, int TerminalID)
        {
            bool result;
            using (EvneNoEntities _db = new EvneNoEntities())
            {
                try
                {
                    List<qmTerminalConnection> connections = new List<qmTerminalConnection>();
                    connections = _db.qmTerminalConnection.Where(x => x.TerminalID == TerminalID).ToList();

                    foreach (var item in connections)
                    {
                        _db.qmTerminalConnection.Remove(item);
                        _db.Entry(item).State = System.Data.Entity.EntityState.Deleted;
                        // Each deletion is saved on its own, so if a later delete or the insert
                        // throws, the earlier deletions stay committed while the method returns
                        // false.
                        _db.SaveChanges();
                    }

                    qmTerminalConnection connection = new qmTerminalConnection();
                    connection.ConnectionID = ConnectionID;
                    connection.TerminalID = TerminalID;
                    connection.UserID = UserID;
                    _db.qmTerminalConnection.Add(connection);
                    _db.Entry(connection).State = System.Data.Entity.EntityState.Added;
                    // The new row is written by a separate SaveChanges after the deletions, so the
                    // new connection is stored only after all earlier deletions succeed.
                    _db.SaveChanges();

                    result = true;
                }
                catch (Exception)
                {
                    result = false;
                }
            }
            return result;
        }

        public bool CloseTerminalConnection(string ConnectionID)
        {

            bool result;
            using (EvneNoEntities _db = new EvneNoEntities())
            {
                try
                {
                    // Only the first row with this ConnectionID is removed. When none matches,
                    // Remove receives null and throws, and the catch turns that into false.
                    qmTerminalConnection connection = _db.qmTerminalConnection.Where(x => x.ConnectionID == ConnectionID).FirstOrDefault();
                    _db.qmTerminalConnection.Remove(connection);
                    _db.Entry(connection).State = System.Data.Entity.EntityState.Deleted;
                    _db.SaveChanges();

                    result = true;
                }
                catch (Exception)
                {
                    result = false;
                }
            }
            return result;
        }

    }
}
