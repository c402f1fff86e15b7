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

        [IsLogged]
        public ActionResult SelfParkTicket(int TicketID, int TerminalID)
        {
            int qmTicketHistoryResult = 0;
            using (var SelfContext = new EvneNoEntities())
            {
                qmTicketHistory qmTicketHistory = new qmTicketHistory();
                qmTicketHistory.TicketID = TicketID;
                qmTicketHistory.ActionTime = DateTime.Now;
                qmTicketHistory.TakedAction = "Park";
                qmTicketHistory.TerminalID = TerminalID;

                SelfContext.qmTicketHistory.Add(qmTicketHistory);
                qmTicketHistoryResult = SelfContext.SaveChanges();
            }

            ViewBag.ReturnType = qmTicketHistoryResult;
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
                qmTicketHistory ticketHistory = SelfContext.qmTicketHistory.Where(x => x.TicketHistoryID == TicketID).FirstOrDefault();
                getTicketID = Convert.ToInt32(ticketHistory.TicketID.ToString());
                ticketHistory.IsCalled = true;
                ticketHistory.ActionEndTime = DateTime.Now;
                SelfContext.Entry(ticketHistory).State = System.Data.Entity.EntityState.Modified;
                result = SelfContext.SaveChanges();
            }

            ViewBag.ReturnType = result;
            ViewBag.TicketID = getTicketID;
            ViewBag.TerminalID = TerminalID;

            var getView = View();

            return getView;
        }

        [IsLogged]
        public ActionResult SelfEndTicket(int TicketID)
        {

            if (TicketID != 0)
            {
                qmTicket qmTicket = GetTicket(TicketID);
                qmConfig GetConfig = this.GetConfig();
                bool endTicketResult = false;
                if (qmTicket.CustomerID != null && qmTicket.CustomerID != 0)
                {
                    qmCustomer qmCustomer = this.GetCustomer(Convert.ToInt32(qmTicket.CustomerID));
                    if ((qmCustomer.DeviceToken != null || qmCustomer.DeviceToken2 != null) && (qmCustomer.DeviceToken != "" || qmCustomer.DeviceToken2 != ""))
                    {
                        if (qmCustomer.DeviceToken == null)
                        {
                            endTicketResult = this.EndTicketMethod(qmTicket.TicketID, Convert.ToBoolean(GetConfig.MobileFeedbackOn), qmCustomer.DeviceToken2);
                        }
                        else if (qmCustomer.DeviceToken != null)
                        {
                            endTicketResult = this.EndTicketMethod(qmTicket.TicketID, Convert.ToBoolean(GetConfig.MobileFeedbackOn), qmCustomer.DeviceToken);
                        }
                        else
                        {
                            endTicketResult = this.EndTicketMethod(qmTicket.TicketID, Convert.ToBoolean(GetConfig.MobileFeedbackOn), "");
                        }
                    }
                    else
                    {
                        endTicketResult = this.EndTicketMethod(qmTicket.TicketID, false, "");
                    }
                }
                else
                {
                    endTicketResult = this.EndTicketMethod(qmTicket.TicketID, false, "");
                }
                if (endTicketResult)
                {
                    ViewBag.BagMessage = "TicketEnded(" + TicketID.ToString() + ")" + "   " + "[" + DateTime.Now.ToString() + "]" + "   ";
                }
            }
            else
            {
                ViewBag.BagMessage = "NOTHINGTOEND()";
            }

            return View();
        }

        [IsLogged]
        public ActionResult SelfManualCall(int TicketID, int TerminalID, int UserID)
        {
            int tmlID = Convert.ToInt32(TerminalID);
            int tickID = Convert.ToInt32(TicketID);
            int usrID = Convert.ToInt32(UserID);
            bool result = ManualCallMethod(tickID, tmlID, usrID);
            if (result)
            {
                ViewBag.BagMessage = "TicketCalled(" + tickID.ToString() + "," + tmlID.ToString() + ")" + "   " + "[" + DateTime.Now.ToString() + "]" + "   ";
                ViewBag.InterBag = "FlashNumber(" + tickID.ToString() + "," + tmlID.ToString() + ")" + "   " + "[" + DateTime.Now.ToString() + "]" + "   ";
            }
            else
            {
                ViewBag.BagMessage = "Ticket could not called manually." + " " + "[" + DateTime.Now.ToString() + "]";
            }

            return View();
        }

        [NonAction]
        public bool ManualCallMethod(int TicketID, int TerminalID, int LoginUserID)
        {
            bool result = false;
            try
            {
                using (var SelfContext = new EvneNoEntities())
                {
                    qmTicket qmTicket = new qmTicket();
                    qmTicket = SelfContext.qmTicket.Find(TicketID);

                    List<qmTransferService> qmTransferService = SelfContext.qmTransferService.Where(x => x.TicketID == TicketID).ToList();
                    foreach (var item in qmTransferService)
                    {
                        if (item != null)
                        {
                            item.TransferCalled = true;
                            SelfContext.Entry(item).State = System.Data.Entity.EntityState.Modified;
                            SelfContext.SaveChanges();
                        }
                    }

                    List<qmTransfer> qmTransfer = SelfContext.qmTransfer.Where(x => x.TicketID == TicketID).ToList();
                    foreach (var item in qmTransfer)
                    {
                        if (item != null)
                        {
                            item.TransferCalled = true;
                            SelfContext.Entry(item).State = System.Data.Entity.EntityState.Modified;
                            SelfContext.SaveChanges();
                        }
                    }

                    if (qmTicket != null && qmTransferService.Count() <= 0 && qmTransfer.Count() <= 0)
                    {
                        qmTicket.CallingTime = DateTime.Now;
                        qmTicket.CalledTerminalID = TerminalID;
                        qmTicket.CalledUserID = LoginUserID;

                        SelfContext.Entry(qmTicket).State = System.Data.Entity.EntityState.Modified;
                        SelfContext.SaveChanges();
                    }

                }

                result = true;
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }

        public qmTerminal GetTerminal(int TerminalID)
        {
            qmTerminal qmTerminal = new qmTerminal();
            using (var SelfContext = new EvneNoEntities())
            {
                var getTerminal = SelfContext.qmTerminal.Find(TerminalID);
                if (getTerminal != null)
                {
                    qmTerminal = getTerminal;
                }
            }

            return qmTerminal;
        }

        /// <summary>
        /// End Ticket
        /// </summary>
        [NonAction]
        public bool EndTicketMethod(int TicketID, bool MobileTicketingEnabled, string DeviceToken)
        {
            if (TicketID != 0)
            {
                using (var SelfContext = new EvneNoEntities())
                {
                    var updateData = SelfContext.qmTicket.Find(TicketID);

                    updateData.EndTime = DateTime.Now;
                    SelfContext.Entry(updateData).State = System.Data.Entity.EntityState.Modified;

                    int result = SelfContext.SaveChanges();

                    if (result == 1)
                    {
                        qmConfig qmConfig = GetConfig();

                        if (MobileTicketingEnabled && DeviceToken != "")
                        {
                            Notification notf = new Notification();
                            notf.serverKey = qmConfig.MobileServerKey;
                            notf.senderId = qmConfig.MobileSenderID;
                            string result2 = notf.SendNotification(DeviceToken, qmConfig.MobileTitle, qmConfig.MobileDescription);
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

        private qmTicket GetTicket(int ServiceID, int SegmentID)
        {
            qmTicket qmTicket = new qmTicket();

            using (var SelfContext = new EvneNoEntities())
            {
                var service = SelfContext.qmService.Find(ServiceID);
                var segment = SelfContext.qmSegment.Find(SegmentID);

                qmTicket getTicket = new qmTicket();
                if (segment.SegmentPrefix != null)
                {
                    getTicket = SelfContext.qmTicket.Where(x => x.ServiceID == ServiceID && x.TicketPrefix == segment.SegmentPrefix && x.CallingTime == null && x.CalledTerminalID == null).OrderBy(l => l.PrintTime).FirstOrDefault();
                }
                else
                {
                    getTicket = SelfContext.qmTicket.Where(x => x.ServiceID == ServiceID && x.TicketNumber >= segment.TicketStartNumber && x.TicketNumber <= segment.TicketFinishNumber && x.CallingTime == null && x.CalledTerminalID == null).OrderBy(l => l.PrintTime).FirstOrDefault();
                }
                if (getTicket != null)
                {
                    qmTicket = getTicket;
                }
            }

            return qmTicket;
        }


        public qmTicket GetTicket(int TicketID)
        {
            if (TicketID != 0)
            {
                qmTicket qmTicket = new qmTicket();

                using (var SelfContext = new EvneNoEntities())
                {
                    qmTicket getTicket = SelfContext.qmTicket.Find(TicketID);
                    qmTicket = getTicket;
                }

                return qmTicket;
            }
            else
            {
                return null;
            }
        }

        public qmCustomer GetCustomer(int CustomerID)
        {
            qmCustomer qmCustomer = new qmCustomer();

            using (var SelfContext = new EvneNoEntities())
            {
                qmCustomer getTicket = SelfContext.qmCustomer.Find(CustomerID);
                qmCustomer = getTicket;
            }

            return qmCustomer;
        }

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
                SelfContext.Configuration.LazyLoadingEnabled = false;
                SelfContext.Configuration.ProxyCreationEnabled = false;
                List<qmTicketHistory> ticketHistory = SelfContext.qmTicketHistory.Where(x => x.TakedAction == "Park").Where(y => y.TerminalID == TerminalID).ToList();
                ticketHistory = ticketHistory.Where(z => z.IsCalled == null || z.IsCalled == false).ToList();
                List<qmTicket> callingList = new List<qmTicket>();
                foreach (var item in ticketHistory)
                {
                    qmTicket ticket = SelfContext.qmTicket.Find(item.TicketID);
                    if (item.IsCalled == null || item.IsCalled == false)
                    {
                        callingList.Add(ticket);
                    }
                }

                return callingList.Take(100).ToList();
            }
        }
        #endregion
    }
}
