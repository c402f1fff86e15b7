/*
 * Runs the self-service side of a ticket queue: parking a ticket at a terminal, calling it back
 * from park, calling a ticket manually, and ending a ticket with an optional push notification.
 * Parking writes a "Park" history row; GetParkedTicketList reads those rows for a terminal, and
 * SelfCallFromPark sets IsCalled on one so it leaves that list. The action methods pass their
 * outcome to the view through ViewBag. Each helper opens and disposes its own EvneNoEntities
 * context, so entities returned by the lookup helpers are detached from any later context.
 */
using Dorrabex.EvneNo.Web.Models;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Web.Mvc;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public partial class WebTerminalController : Controller
    {
        #region SelfService

        /// <summary>
        /// Records the park as a new history row rather than changing the ticket itself, so the
        /// ticket keeps its calling and end data.
        /// </summary>
        [IsLogged]
        public ActionResult SelfParkTicket(int TicketID, int TerminalID)
        {
            int result = 0;
            using (var SelfContext = new EvneNoEntities())
            {
                qmTicketHistory history = new qmTicketHistory();
                history.TicketID = TicketID;
                history.ActionTime = DateTime.Now;
                // The exact text "Park" is what GetParkedTicketList filters on, so both must
                // change together.
                history.TakedAction = "Park";
                history.TerminalID = TerminalID;

                SelfContext.qmTicketHistory.Add(history);
                // SaveChanges returns the number of rows written, so ReturnType is 1 when the
                // history row was stored.
                result = SelfContext.SaveChanges();
            }

            ViewBag.ReturnType = result;
            ViewBag.TicketID = TicketID;
            ViewBag.TerminalID = TerminalID;
            return View();
        }

        [IsLogged]
        public ActionResult SelfCallFromPark(int TicketID, int TerminalID)
        {
            int result = 0;
            int getTicketID = 0;
            using (var SelfContext = new EvneNoEntities())
            {
                // The TicketID argument is matched against TicketHistoryID, so callers pass the id
                // of the park history row; the row must exist because its TicketID is read next.
                qmTicketHistory ticketHistory = SelfContext.qmTicketHistory.Where(x => x.TicketHistoryID == TicketID).FirstOrDefault();
                getTicketID = Convert.ToInt32(ticketHistory.TicketID.ToString());
                // Setting IsCalled to true removes this row from GetParkedTicketList, which keeps
                // only rows whose IsCalled is null or false.
                ticketHistory.IsCalled = true;
                ticketHistory.ActionEndTime = DateTime.Now;
                SelfContext.Entry(ticketHistory).State = System.Data.Entity.EntityState.Modified;
                result = SelfContext.SaveChanges();
            }

            ViewBag.ReturnType = result;
            // The view receives the real ticket id taken from the history row, not the history id
            // that was passed in.
            ViewBag.TicketID = getTicketID;
            ViewBag.TerminalID = TerminalID;

            return View();
        }

        [IsLogged]
        public ActionResult SelfEndTicket(int TicketID)
        {

            if (TicketID != 0)
            {
                qmTicket ticket = GetTicket(TicketID);
                qmConfig config = this.GetConfig();
                bool endTicketResult = false;
                // A ticket without a customer, or with customer id 0, is ended with feedback off
                // and no device token.
                if (ticket.CustomerID != null && ticket.CustomerID != 0)
                {
                    qmCustomer customer = this.GetCustomer(Convert.ToInt32(ticket.CustomerID));
                    // Enters this branch when at least one token is non-null and at least one is
                    // non-empty. Example: DeviceToken null and DeviceToken2 "abc" passes both
                    // tests and goes to the first branch below.
                    if ((customer.DeviceToken != null || customer.DeviceToken2 != null) && (customer.DeviceToken != "" || customer.DeviceToken2 != ""))
                    {
                        // DeviceToken is used whenever it is non-null; DeviceToken2 is used only
                        // when DeviceToken is null.
                        if (customer.DeviceToken == null)
                        {
                            endTicketResult = this.EndTicketMethod(ticket.TicketID, Convert.ToBoolean(config.MobileFeedbackOn), customer.DeviceToken2);
                        }
                        else if (customer.DeviceToken != null)
                        {
                            endTicketResult = this.EndTicketMethod(ticket.TicketID, Convert.ToBoolean(config.MobileFeedbackOn), customer.DeviceToken);
                        }
                        else
                        {
                            endTicketResult = this.EndTicketMethod(ticket.TicketID, Convert.ToBoolean(config.MobileFeedbackOn), "");
                        }
                    }
                    else
                    {
                        // Customers with no usable token are ended without a notification,
                        // whatever the MobileFeedbackOn setting is.
                        endTicketResult = this.EndTicketMethod(ticket.TicketID, false, "");
                    }
                }
                else
                {
                    endTicketResult = this.EndTicketMethod(ticket.TicketID, false, "");
                }
                if (endTicketResult)
                {
                    // The message is set only on success; when ending fails, BagMessage stays
                    // unset.
                    ViewBag.BagMessage = "TicketEnded(" + TicketID.ToString() + ")" + "   " + "[" + DateTime.Now.ToString() + "]" + "   ";
                }
            }
            else
            {
                ViewBag.BagMessage = "NOTHINGTOEND()";
            }

            return View();
        }

        /// <summary>
        /// ManualCallMethod does the database work; this action only turns its boolean into view
        /// messages.
        /// </summary>
        [IsLogged]
        public ActionResult SelfManualCall(int TicketID, int TerminalID, int UserID)
        {
            bool result = ManualCallMethod(TicketID, TerminalID, UserID);
            if (result)
            {
                ViewBag.BagMessage = "TicketCalled(" + TicketID.ToString() + "," + TerminalID.ToString() + ")" + "   " + "[" + DateTime.Now.ToString() + "]" + "   ";
                // InterBag carries a second message with the same ticket and terminal pair for the
                // view to use.
                ViewBag.InterBag = "FlashNumber(" + TicketID.ToString() + "," + TerminalID.ToString() + ")" + "   " + "[" + DateTime.Now.ToString() + "]" + "   ";
            }
            else
            {
                ViewBag.BagMessage = "Ticket could not called manually." + " " + "[" + DateTime.Now.ToString() + "]";
            }

            return View();
        }

        /// <summary>
        /// Marks every transfer row of the ticket as called. The ticket itself gets calling time,
        /// terminal and user only when it has no transfer rows at all.
        /// </summary>
        [NonAction]
        public bool ManualCallMethod(int TicketID, int TerminalID, int LoginUserID)
        {
            bool result = false;
            try
            {
                using (var SelfContext = new EvneNoEntities())
                {
                    qmTicket ticket = new qmTicket();
                    ticket = SelfContext.qmTicket.Find(TicketID);

                    // Each transfer is saved on its own, so rows saved before an exception stay
                    // stored even though the method then returns false.
                    List<qmTransferService> serviceTransfers = SelfContext.qmTransferService.Where(x => x.TicketID == TicketID).ToList();
                    foreach (var item in serviceTransfers)
                    {
                        if (item != null)
                        {
                            item.TransferCalled = true;
                            SelfContext.Entry(item).State = System.Data.Entity.EntityState.Modified;
                            SelfContext.SaveChanges();
                        }
                    }

                    List<qmTransfer> terminalTransfers = SelfContext.qmTransfer.Where(x => x.TicketID == TicketID).ToList();
                    foreach (var item in terminalTransfers)
                    {
                        if (item != null)
                        {
                            item.TransferCalled = true;
                            SelfContext.Entry(item).State = System.Data.Entity.EntityState.Modified;
                            SelfContext.SaveChanges();
                        }
                    }

                    // Example: a ticket with one service transfer has that transfer flagged as
                    // called, and its CallingTime is left unchanged.
                    if (ticket != null && serviceTransfers.Count() <= 0 && terminalTransfers.Count() <= 0)
                    {
                        ticket.CallingTime = DateTime.Now;
                        ticket.CalledTerminalID = TerminalID;
                        ticket.CalledUserID = LoginUserID;

                        SelfContext.Entry(ticket).State = System.Data.Entity.EntityState.Modified;
                        SelfContext.SaveChanges();
                    }

                }

                // True means no exception was thrown. If the ticket id does not exist and no
                // transfers match, nothing is written and the result is still true.
                result = true;
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Never returns null: an unknown id yields a new empty qmTerminal.
        /// </summary>
        public qmTerminal GetTerminal(int TerminalID)
        {
            qmTerminal terminal = new qmTerminal();
            using (var SelfContext = new EvneNoEntities())
            {
                var found = SelfContext.qmTerminal.Find(TerminalID);
                if (found != null)
                {
                    terminal = found;
                }
            }

            return terminal;
        }

        /// <summary>
        /// End Ticket
        /// </summary>
        [NonAction]
        public bool EndTicketMethod(int TicketID, bool MobileTicketingEnabled, string DeviceToken)
        {
            // A ticket id of 0 is rejected without opening a context. Otherwise the ticket must
            // exist, because EndTime is set on the found entity.
            if (TicketID != 0)
            {
                using (var SelfContext = new EvneNoEntities())
                {
                    var ticket = SelfContext.qmTicket.Find(TicketID);

                    ticket.EndTime = DateTime.Now;
                    SelfContext.Entry(ticket).State = System.Data.Entity.EntityState.Modified;

                    int result = SelfContext.SaveChanges();

                    // Only exactly one saved row counts as success; any other count returns false
                    // and skips the notification.
                    if (result == 1)
                    {
                        qmConfig config = GetConfig();

                        // The push message is sent only when mobile feedback is enabled and the
                        // caller passed a non-empty token, using the server key, sender id, title
                        // and description from the config row.
                        if (MobileTicketingEnabled && DeviceToken != "")
                        {
                            Notification notification = new Notification();
                            notification.serverKey = config.MobileServerKey;
                            notification.senderId = config.MobileSenderID;
                            string result2 = notification.SendNotification(DeviceToken, config.MobileTitle, config.MobileDescription);
                        }

                        return true;
                    }
                    else
                        return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Finds the oldest-printed ticket of a service that has not been called yet and that
        /// belongs to the given segment. Returns an empty qmTicket when none match; the segment
        /// must exist.
        /// </summary>
        private qmTicket GetTicket(int ServiceID, int SegmentID)
        {
            qmTicket ticket = new qmTicket();

            using (var SelfContext = new EvneNoEntities())
            {
                var service = SelfContext.qmService.Find(ServiceID);
                var segment = SelfContext.qmSegment.Find(SegmentID);

                qmTicket found = new qmTicket();
                // A segment with a prefix matches tickets by TicketPrefix; a segment without one
                // matches by number range.
                if (segment.SegmentPrefix != null)
                {
                    found = SelfContext.qmTicket.Where(x => x.ServiceID == ServiceID && x.TicketPrefix == segment.SegmentPrefix && x.CallingTime == null && x.CalledTerminalID == null).OrderBy(l => l.PrintTime).FirstOrDefault();
                }
                else
                {
                    // Example: a segment with start 100 and finish 199 matches ticket numbers 100
                    // through 199 inclusive.
                    found = SelfContext.qmTicket.Where(x => x.ServiceID == ServiceID && x.TicketNumber >= segment.TicketStartNumber && x.TicketNumber <= segment.TicketFinishNumber && x.CallingTime == null && x.CalledTerminalID == null).OrderBy(l => l.PrintTime).FirstOrDefault();
                }
                if (found != null)
                {
                    ticket = found;
                }
            }

            return ticket;
        }


        /// <summary>
        /// Returns null for id 0, and also when Find matches no row, because the found value
        /// replaces the placeholder.
        /// </summary>
        public qmTicket GetTicket(int TicketID)
        {
            if (TicketID != 0)
            {
                qmTicket ticket = new qmTicket();

                using (var SelfContext = new EvneNoEntities())
                {
                    qmTicket found = SelfContext.qmTicket.Find(TicketID);
                    ticket = found;
                }

                return ticket;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Like GetTicket, this can return null for an unknown id, since the placeholder is
        /// overwritten by the Find result.
        /// </summary>
        public qmCustomer GetCustomer(int CustomerID)
        {
            qmCustomer customer = new qmCustomer();

            using (var SelfContext = new EvneNoEntities())
            {
                qmCustomer found = SelfContext.qmCustomer.Find(CustomerID);
                customer = found;
            }

            return customer;
        }

        /// <summary>
        /// Returns the first config row, or null when the table is empty.
        /// </summary>
        public qmConfig GetConfig()
        {
            using (var TerminalContext = new EvneNoEntities())
            {
                return TerminalContext.qmConfig.FirstOrDefault();
            }
        }

        public List<qmTicket> GetParkedTicketList(int TerminalID)
        {
            using (var SelfContext = new EvneNoEntities())
            {
                // Turning off lazy loading and proxies makes the returned tickets plain objects
                // that can still be read after the context is disposed.
                SelfContext.Configuration.LazyLoadingEnabled = false;
                SelfContext.Configuration.ProxyCreationEnabled = false;
                List<qmTicketHistory> ticketHistory = SelfContext.qmTicketHistory.Where(x => x.TakedAction == "Park").Where(y => y.TerminalID == TerminalID).ToList();
                // The IsCalled filter runs in memory after the first query, so every Park row for
                // the terminal is loaded first.
                ticketHistory = ticketHistory.Where(z => z.IsCalled == null || z.IsCalled == false).ToList();
                List<qmTicket> callingList = new List<qmTicket>();
                foreach (var item in ticketHistory)
                {
                    // A ticket parked more than once without being called appears once for each
                    // open Park row.
                    qmTicket ticket = SelfContext.qmTicket.Find(item.TicketID);
                    if (item.IsCalled == null || item.IsCalled == false)
                    {
                        callingList.Add(ticket);
                    }
                }

                // The cap of 100 is applied after the full list is built, in the order the history
                // rows were returned, because no ordering is requested.
                return callingList.Take(100).ToList();
            }
        }
        #endregion
    }
}
