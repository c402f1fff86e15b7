using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.XTO;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public partial class WebTerminalController : Controller
    {


        #region WEBTERMINAL
        [IsLogged]
        public ActionResult AutoTransferAgent(int TicketID, int TerminalID)
        {
            using (var ctx = new EvneNoEntities())
            {
                qmTicket ticket = ctx.qmTicket.Find(TicketID);
                qmAutoTransferRule ATR = ctx.qmAutoTransferRule.Find(ticket.AutoTransferRuleID);
                if (ATR != null)
                {
                    var route = ctx.qmATR.Where(x => x.AutoTransferRuleID == ATR.AutoTransferRuleID).OrderBy(x => x.Priority).ToList();
                    var atrhistory = ctx.qmAutoTransferHistory.Where(x => x.TicketID == TicketID).ToList();
                    foreach (qmAutoTransferHistory item in atrhistory)
                    {
                        route.Remove(ctx.qmATR.Find(item.ATRID));
                    }
                    if (route.Count() == 0)
                    {
                        ViewBag.Message = "NONE";
                    }
                    else
                    {
                        if (route.Where(x => x.Priority == route[0].Priority).Count() > 1)
                        {
                            var dat = new List<LoadofSegment>();
                            foreach (qmATR item in route)
                            {
                                int Qcount = ctx.qmTicket.Where(x => x.ServiceID == item.TransferServiceID).Where(x => x.SegmentID == item.TransferSegmentID).Where(x => x.CalledTerminalID == null).Where(x => x.CallingTime == null).Count();
                                int TRCount = ctx.qmTransferService.Where(x => x.TransferSegmentID == item.TransferSegmentID).Where(x => x.TransferCalled == null).Count();
                                int countr = Qcount + TRCount;
                                if (item.Priority == route[0].Priority)
                                {
                                    dat.Add(new LoadofSegment()
                                    {
                                        LoadCount = countr,
                                        SegmentID = Convert.ToInt32(item.TransferSegmentID),
                                        ServiceID = Convert.ToInt32(item.TransferServiceID),
                                        AutoTR = item.ATRID
                                    });
                                }
                            }
                            dat = dat.OrderBy(x => x.LoadCount).ToList();
                            var joinedData = dat[0];
                            if (joinedData.SegmentID == 99999)
                            {
                                qmAutoTransferHistory tmp1 = new qmAutoTransferHistory()
                                {
                                    ATRID = joinedData.AutoTR,
                                    TicketID = ticket.TicketID
                                };
                                ctx.qmAutoTransferHistory.Add(tmp1);
                                ctx.SaveChanges();
                                TransferToService(TerminalID, Convert.ToInt32(ticket.SegmentID), TicketID);
                                ViewBag.TransferredTo = ticket.SegmentID.ToString();
                                qmSegment transferSegment1 = ctx.qmSegment.Find(ticket.SegmentID);
                                ViewBag.SegmentName = transferSegment1.SegmentName;
                            }
                            else
                            {
                                qmAutoTransferHistory tmp = new qmAutoTransferHistory()
                                {
                                    ATRID = joinedData.AutoTR,
                                    TicketID = ticket.TicketID
                                };
                                ctx.qmAutoTransferHistory.Add(tmp);
                                ctx.SaveChanges();
                                TransferToService(TerminalID, Convert.ToInt32(joinedData.SegmentID), TicketID);
                                ViewBag.TransferredTo = joinedData.SegmentID.ToString();
                                qmSegment transferSegment = ctx.qmSegment.Find(joinedData.SegmentID);
                                ViewBag.SegmentName = transferSegment.SegmentName;
                            }
                        }
                        else
                        {
                            route = route.OrderBy(x => x.Priority).ToList();
                            qmATR ATR2 = route[0];
                            if (ATR2.TransferSegmentID == 99999)
                            {
                                qmAutoTransferHistory tmp1 = new qmAutoTransferHistory()
                                {
                                    ATRID = ATR2.ATRID,
                                    TicketID = ticket.TicketID
                                };
                                ctx.qmAutoTransferHistory.Add(tmp1);
                                ctx.SaveChanges();
                                TransferToService(TerminalID, Convert.ToInt32(ticket.SegmentID), TicketID);
                                ViewBag.TransferredTo = ticket.SegmentID.ToString();
                                qmSegment transferSegment = ctx.qmSegment.Find(ticket.SegmentID);
                                ViewBag.SegmentName = transferSegment.SegmentName;
                            }
                            else
                            {
                                qmAutoTransferHistory tmp = new qmAutoTransferHistory()
                                {
                                    ATRID = ATR2.ATRID,
                                    TicketID = TicketID
                                };
                                ctx.qmAutoTransferHistory.Add(tmp);
                                ctx.SaveChanges();
                                TransferToService(TerminalID, Convert.ToInt32(ATR2.TransferSegmentID), TicketID);
                                ViewBag.TransferredTo = ATR2.TransferSegmentID.ToString();
                                qmSegment transferSegment = ctx.qmSegment.Find(ATR2.TransferSegmentID);
                                ViewBag.SegmentName = transferSegment.SegmentName;
                            }
                        }
                    }

                }
                else
                {
                    ViewBag.Message = "NONE";
                }
            }
            return View();
        }

        [IsLogged]
        public ActionResult CustomerSelect(string q, string t)
        {
            using (var ctx = new EvneNoEntities())
            {
                var customers = ctx.qmCustomer.Where(x => x.Name.Contains(q) || x.Surname.Contains(q) || x.UniqueID.Contains(q) || x.Phone.Contains(q) || x.EMail.Contains(q)).ToList();
                ViewBag.Customers = customers;
                ViewBag.t = t;
            }
            return View();
        }

        [IsLogged]
        public ActionResult MergeCustomerTicket(int c, int t)
        {
            using (var ctx = new EvneNoEntities())
            {
                var t1 = ctx.qmTicket.Find(t);
                t1.CustomerID = c;
                var c1 = ctx.qmCustomer.Find(c);
                ctx.Entry(t1).State = EntityState.Modified;
                ctx.SaveChanges();
                ViewBag.Customer = c1;
            }
            return View();
        }

        #endregion



    }
}
