/*
 * Runs three terminal actions: moving a ticket along an automatic transfer rule, searching
 * customers, and linking a customer to a ticket. AutoTransferAgent loads the ticket's rule and its
 * steps, drops the steps already recorded in the ticket's transfer history, and picks the next
 * step. When several remaining steps share the best priority, it picks the one with the lowest
 * queue load. It then records that step in history, calls TransferToService and fills ViewBag for
 * the view. Each action opens its own EvneNoEntities context and disposes it before returning the
 * view.
 */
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
                qmAutoTransferRule rule = ctx.qmAutoTransferRule.Find(ticket.AutoTransferRuleID);
                if (rule != null)
                {
                    // Steps are sorted by ascending Priority, so route[0] always holds the lowest
                    // priority value among the remaining steps.
                    var route = ctx.qmATR.Where(x => x.AutoTransferRuleID == rule.AutoTransferRuleID).OrderBy(x => x.Priority).ToList();
                    var stepHistory = ctx.qmAutoTransferHistory.Where(x => x.TicketID == TicketID).ToList();
                    foreach (qmAutoTransferHistory item in stepHistory)
                    {
                        // Find returns the instance the context already tracks from the route
                        // query, so Remove matches it by reference; each history row removes one
                        // used step.
                        route.Remove(ctx.qmATR.Find(item.ATRID));
                    }
                    // If every step has been used, or the rule has no steps, the view gets "NONE"
                    // and the ticket is not transferred.
                    if (route.Count() == 0)
                    {
                        ViewBag.Message = "NONE";
                    }
                    else
                    {
                        // The tie check looks at the front of the route: priorities 1, 1, 2 take
                        // the load-balancing branch, while 1, 2 go straight to the first step.
                        if (route.Where(x => x.Priority == route[0].Priority).Count() > 1)
                        {
                            var loads = new List<LoadofSegment>();
                            foreach (qmATR item in route)
                            {
                                // Waiting tickets are those for the step's service and segment
                                // that no terminal has called yet.
                                int waitingCount = ctx.qmTicket.Where(x => x.ServiceID == item.TransferServiceID).Where(x => x.SegmentID == item.TransferSegmentID).Where(x => x.CalledTerminalID == null).Where(x => x.CallingTime == null).Count();
                                // Pending transfers are counted by segment only, whatever their
                                // service.
                                int transferCount = ctx.qmTransferService.Where(x => x.TransferSegmentID == item.TransferSegmentID).Where(x => x.TransferCalled == null).Count();
                                // For example, 3 waiting tickets plus 2 uncalled transfers give a
                                // load of 5.
                                int loadCount = waitingCount + transferCount;
                                // Loads are computed for every remaining step, but only the steps
                                // tied at the top priority become candidates.
                                if (item.Priority == route[0].Priority)
                                {
                                    loads.Add(new LoadofSegment()
                                    {
                                        LoadCount = loadCount,
                                        SegmentID = item.TransferSegmentID,
                                        ServiceID = item.TransferServiceID,
                                        AutoTR = item.ATRID
                                    });
                                }
                            }
                            // OrderBy is a stable sort, so steps with equal load keep their route
                            // order. With loads of 5 and 3, the step with load 3 is chosen.
                            loads = loads.OrderBy(x => x.LoadCount).ToList();
                            var leastLoaded = loads[0];
                            // A target segment of 99999 sends the ticket back into its own current
                            // segment instead of a new one.
                            if (leastLoaded.SegmentID == 99999)
                            {
                                qmAutoTransferHistory history = new qmAutoTransferHistory()
                                {
                                    ATRID = leastLoaded.AutoTR,
                                    TicketID = ticket.TicketID
                                };
                                ctx.qmAutoTransferHistory.Add(history);
                                // History is saved before the transfer, so the next call for this
                                // ticket skips this step and moves on to the following one.
                                ctx.SaveChanges();
                                TransferToService(TerminalID, ticket.SegmentID, TicketID);
                                ViewBag.TransferredTo = ticket.SegmentID.ToString();
                                qmSegment transferSegment = ctx.qmSegment.Find(ticket.SegmentID);
                                ViewBag.SegmentName = transferSegment.SegmentName;
                            }
                            else
                            {
                                qmAutoTransferHistory history = new qmAutoTransferHistory()
                                {
                                    ATRID = leastLoaded.AutoTR,
                                    TicketID = ticket.TicketID
                                };
                                ctx.qmAutoTransferHistory.Add(history);
                                ctx.SaveChanges();
                                TransferToService(TerminalID, leastLoaded.SegmentID, TicketID);
                                ViewBag.TransferredTo = leastLoaded.SegmentID.ToString();
                                qmSegment transferSegment = ctx.qmSegment.Find(leastLoaded.SegmentID);
                                ViewBag.SegmentName = transferSegment.SegmentName;
                            }
                        }
                        else
                        {
                            route = route.OrderBy(x => x.Priority).ToList();
                            qmATR firstStep = route[0];
                            // The same 99999 rule applies when a single step leads the route: the
                            // ticket's own segment becomes the target.
                            if (firstStep.TransferSegmentID == 99999)
                            {
                                qmAutoTransferHistory history = new qmAutoTransferHistory()
                                {
                                    ATRID = firstStep.ATRID,
                                    TicketID = ticket.TicketID
                                };
                                ctx.qmAutoTransferHistory.Add(history);
                                ctx.SaveChanges();
                                TransferToService(TerminalID, ticket.SegmentID, TicketID);
                                ViewBag.TransferredTo = ticket.SegmentID.ToString();
                                qmSegment transferSegment = ctx.qmSegment.Find(ticket.SegmentID);
                                ViewBag.SegmentName = transferSegment.SegmentName;
                            }
                            else
                            {
                                qmAutoTransferHistory history = new qmAutoTransferHistory()
                                {
                                    ATRID = firstStep.ATRID,
                                    TicketID = TicketID
                                };
                                ctx.qmAutoTransferHistory.Add(history);
                                ctx.SaveChanges();
                                // The step's segment is passed to TransferToService along with the
                                // calling terminal and the ticket.
                                TransferToService(TerminalID, firstStep.TransferSegmentID, TicketID);
                                ViewBag.TransferredTo = firstStep.TransferSegmentID.ToString();
                                qmSegment transferSegment = ctx.qmSegment.Find(firstStep.TransferSegmentID);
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
                // Matches customers whose name, surname, unique ID, phone or e-mail contains q as
                // a substring; the list is loaded before the context is disposed.
                var customers = ctx.qmCustomer.Where(x => x.Name.Contains(q) || x.Surname.Contains(q) || x.UniqueID.Contains(q) || x.Phone.Contains(q) || x.EMail.Contains(q)).ToList();
                ViewBag.Customers = customers;
                // t is passed to the view unchanged.
                ViewBag.t = t;
            }
            return View();
        }

        [IsLogged]
        public ActionResult MergeCustomerTicket(int c, int t)
        {
            using (var ctx = new EvneNoEntities())
            {
                var ticket = ctx.qmTicket.Find(t);
                // Any customer already linked to the ticket is overwritten by c.
                ticket.CustomerID = c;
                var customer = ctx.qmCustomer.Find(c);
                // Marking the ticket Modified makes SaveChanges write the whole entity.
                ctx.Entry(ticket).State = EntityState.Modified;
                ctx.SaveChanges();
                // The customer entity is handed to the view for display after the link is saved.
                ViewBag.Customer = customer;
            }
            return View();
        }

        #endregion



    }
}
