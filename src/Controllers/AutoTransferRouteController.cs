/*
 * Manages auto-transfer rules and their assignment rows (qmATR) through Entity Framework, with
 * each action opening its own EvneNoEntities context. Index lists rules, and CreateTransferRoute
 * and EditTransferRoute fill the shared Form view that Save posts to. Save validates the rule,
 * keeps names unique, inserts or updates it, then logs the change. The JSON actions maintain
 * assignments grouped by priority level: TransferRouteJobs adds one only when every lower level
 * already has rows, and DeletePriorityWithAssigment removes a level and shifts higher levels down,
 * keeping levels contiguous. DeleteAtr removes a whole rule along with its assignments and unlinks
 * its tickets.
 */
using Dorrabex.EvneNo.Web.Domain.Dtos;
using Dorrabex.EvneNo.Web.Domain.Validators;
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using Dorrabex.EvneNo.Web.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web.Mvc;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public class AutoTransferRouteController : BaseController
    {
        // GET: AutoTransferRoute
        public ActionResult Index()
        {
            using (var ctx = new EvneNoEntities())
            {
                // ToList runs the query before the context is disposed, so the view gets an
                // in-memory list rather than a query over a closed context.
                var autoTransferRule = ctx.qmAutoTransferRule.ToList();
                ViewBag.model = autoTransferRule;

                return View();
            }
        }

        public ActionResult Save(AutoTransferRouteViewModel viewModel)
        {
            using (var ctx = new EvneNoEntities())
            {
                // When validation fails, the rule's stored assignments and the service and segment
                // lists are reloaded so the form can render again.
                var valid = Validate(viewModel, new AutoTransferRouteValidator(), ModelState);

                if (!valid)
                {
                    viewModel.Atrs = ctx.qmATR.Where(atrs => atrs.AutoTransferRuleID == viewModel.AutoTransferRule.AutoTransferRuleID).ToList();
                    viewModel.Services = ctx.qmService.ToList();
                    viewModel.Segments = ctx.qmSegment.ToList();

                    return View("Form", viewModel);
                }

                // An ID of zero takes the insert path and a positive ID takes the update path; any
                // other value saves nothing, though the log row below is still written.
                if (viewModel.AutoTransferRule.AutoTransferRuleID == 0)
                {
                    // SingleOrDefault throws if more than one rule already shares the name, and
                    // this check is what keeps new names from duplicating existing ones.
                    var existingRule = ctx.qmAutoTransferRule.SingleOrDefault(atr => atr.AutoTransferName == viewModel.AutoTransferRule.AutoTransferName);

                    if (existingRule != null)
                    {
                        ViewBag.Error = "This work flow has added system before. You can update work flow right ";
                        ViewBag.Entity = existingRule;
                        viewModel.Atrs = ctx.qmATR.Where(atrs => atrs.AutoTransferRuleID == viewModel.AutoTransferRule.AutoTransferRuleID).ToList();
                        viewModel.Services = ctx.qmService.ToList();
                        viewModel.Segments = ctx.qmSegment.ToList();

                        return View("Form", viewModel);
                    }

                    ctx.qmAutoTransferRule.Add(viewModel.AutoTransferRule);
                    ctx.Entry(viewModel.AutoTransferRule).State = EntityState.Added;
                    // The rule is saved first so its generated AutoTransferRuleID can be stamped
                    // on each posted assignment before that assignment is inserted.
                    ctx.SaveChanges();

                    if (viewModel.Atrs.Count > 0)
                    {
                        foreach (var atr in viewModel.Atrs)
                        {
                            atr.AutoTransferRuleID = viewModel.AutoTransferRule.AutoTransferRuleID;
                            ctx.qmATR.Add(atr);
                            ctx.Entry(atr).State = EntityState.Added;
                            ctx.SaveChanges();
                        }
                    }
                }
                else if (viewModel.AutoTransferRule.AutoTransferRuleID > 0)
                {
                    // The uniqueness check runs only when the name changed, so saving a rule under
                    // its own unchanged name does not match itself.
                    if (viewModel.OldFlowName != viewModel.AutoTransferRule.AutoTransferName)
                    {
                        var existingRule = ctx.qmAutoTransferRule.SingleOrDefault(atr => atr.AutoTransferName == viewModel.AutoTransferRule.AutoTransferName);

                        if (existingRule != null)
                        {
                            ViewBag.Error = "This work flow has added system before. You can update work flow right ";
                            ViewBag.Entity = existingRule;
                            viewModel.Atrs = ctx.qmATR.Where(atrs => atrs.AutoTransferRuleID == viewModel.AutoTransferRule.AutoTransferRuleID).ToList();
                            viewModel.Services = ctx.qmService.ToList();
                            viewModel.Segments = ctx.qmSegment.ToList();

                            return View("Form", viewModel);
                        }
                    }
                    

                    // Attach plus Modified marks every property as changed, so all posted rule
                    // fields overwrite the stored row; assignments are left as they are.
                    ctx.qmAutoTransferRule.Attach(viewModel.AutoTransferRule);
                    ctx.Entry(viewModel.AutoTransferRule).State = EntityState.Modified;
                    ctx.SaveChanges();
                }

                // The acting user comes from the MagicUser session value; Convert.ToInt32 turns a
                // null session entry into 0.
                var log = new qmLog
                {
                    Action = "INSERT",
                    ActionDate = DateTime.Now,
                    TableName = "qmAppointment",
                    UserID = Convert.ToInt32(Session["MagicUser"])
                };
                ctx.qmLog.Add(log);
                ctx.SaveChanges();
            }


            // Redirecting after the post sends the browser back to the rule list.
            return RedirectToAction("Index");
        }

        public ActionResult CreateTransferRoute()
        {
            using (var ctx = new EvneNoEntities())
            {
                // A new rule starts with only the lookup lists and no assignments.
                var viewModel = new AutoTransferRouteViewModel();
                viewModel.Services = ctx.qmService.ToList();
                viewModel.Segments = ctx.qmSegment.ToList();

                return View("Form", viewModel);
            }
        }

        public ActionResult EditTransferRoute(int id)
        {
            using (var ctx = new EvneNoEntities())
            {
                AutoTransferRouteViewModel viewModel = new AutoTransferRouteViewModel();
                viewModel.AutoTransferRule = ctx.qmAutoTransferRule.Find(id);
                viewModel.Atrs = ctx.qmATR.Where(atrs => atrs.AutoTransferRuleID == id).ToList();
                viewModel.Services = ctx.qmService.ToList();
                viewModel.Segments = ctx.qmSegment.ToList();
                // OldFlowName keeps the name as loaded, so Save can tell a rename apart from an
                // unchanged name.
                viewModel.OldFlowName = viewModel.AutoTransferRule.AutoTransferName;

                // Collects distinct priorities in ascending order; for example, assignments with
                // priorities 2, 1, 2, 3 give a PriorityList of 1, 2, 3.
                foreach (var atr in viewModel.Atrs.OrderBy(x => x.Priority))
                {
                    if (!viewModel.PriorityList.Contains(atr.Priority))
                        viewModel.PriorityList.Add(atr.Priority);
                }

                return View("Form", viewModel);
            }
        }

        [HttpPost]
        public JsonResult DeleteAtr(int id)
        {
            using (var ctx = new EvneNoEntities())
            {
                // Assignments are removed, ticket links cleared and the rule removed all in one
                // pending set, so the single SaveChanges below applies them together.
                var atrs = ctx.qmATR.Where(atr => atr.AutoTransferRuleID == id);
                if (atrs.Any())
                {
                    foreach (var item in atrs)
                    {
                        ctx.qmATR.Remove(item);
                    }
                }

                // Tickets that used this rule are kept but lose their link to it.
                var tickets = ctx.qmTicket.Where(ticket => ticket.AutoTransferRuleID == id);
                foreach (var ticket in tickets)
                {
                    ticket.AutoTransferRuleID = null;
                }

                var rule = ctx.qmAutoTransferRule.SingleOrDefault(atr => atr.AutoTransferRuleID == id);
                ctx.qmAutoTransferRule.Remove(rule);


                ctx.SaveChanges();

                var log = new qmLog
                {
                    Action = "DELETE",
                    ActionDate = DateTime.Now,
                    TableName = "qmAutoTransferRule",
                    UserID = Convert.ToInt32(Session["MagicUser"])
                };
                ctx.qmLog.Add(log);
                ctx.SaveChanges();

                return Json("deleted", JsonRequestBehavior.DenyGet);
            }

        }

        [HttpPost]
        public JsonResult TransferRouteJobs(TransferDTO transferRoute)
        {
            // All six DTO fields must be positive; otherwise the caller receives the string "bad".
            if (transferRoute.Id > 0 && transferRoute.ServiceId > 0 && transferRoute.SegmentId > 0 && transferRoute.ServiceTransferId > 0 && transferRoute.SegmentTransferId > 0 && transferRoute.Priority > 0)
            {
                using (var ctx = new EvneNoEntities())
                {
                    var priority = transferRoute.Priority;
                    var lowerPriority = priority;

                    if (priority > 0)
                    {
                        List<qmATR> list = new List<qmATR>();

                        // Walks down from priority minus one to 1 and requires at least one
                        // assignment on each level; for priority 3 it checks 2 then 1 and returns
                        // "no assigment" if either is empty, while priority 1 breaks on the first
                        // pass with nothing to check.
                        for (int i = 1; i <= priority; i++)
                        {
                            lowerPriority = lowerPriority - 1;

                            if (lowerPriority == 0)
                            {
                                break;
                            }

                            var lowerPriorityAtrs = ctx.qmATR.Where(atr => atr.AutoTransferRuleID == transferRoute.Id && atr.Priority == lowerPriority).ToList();
                            if (lowerPriorityAtrs.Count > 0 && lowerPriorityAtrs != null)
                            {
                                list.AddRange(lowerPriorityAtrs);
                            }
                            else
                            {
                                return Json("no assigment");
                            }
                        }
                    }



                    var newAtr = new qmATR()
                    {
                        AutoTransferRuleID = transferRoute.Id,
                        ServiceID = transferRoute.ServiceId,
                        SegmentID = transferRoute.SegmentId,
                        TransferServiceID = transferRoute.ServiceTransferId,
                        TransferSegmentID = transferRoute.SegmentTransferId,
                        Priority = transferRoute.Priority
                    };
                    ctx.qmATR.Add(newAtr);
                    ctx.Entry(newAtr).State = EntityState.Added;
                    ctx.SaveChanges();
                    // The posted DTO is reused as the response, with Id replaced by the new
                    // assignment's ATRID.
                    transferRoute.Id = newAtr.ATRID;
                    var ruleId = newAtr.AutoTransferRuleID;
                    // QueryNumber is the rule's assignment count minus one, including the row just
                    // added; with three rows it is 2.
                    transferRoute.QueryNumber = ctx.qmATR.Where(atr => atr.AutoTransferRuleID == ruleId).ToList().Count() - 1;



                    // The log row is written only after the assignment insert succeeds, in a
                    // separate save.
                    var log = new qmLog
                    {
                        Action = "INSERT",
                        ActionDate = DateTime.Now,
                        TableName = "qmATR",
                        UserID = Convert.ToInt32(Session["MagicUser"])
                    };
                    ctx.qmLog.Add(log);
                    ctx.SaveChanges();


                    return Json(transferRoute, JsonRequestBehavior.DenyGet);
                }
            }

            return Json("bad");
        }

        [HttpPost]
        public JsonResult Atrs(TransferDTO transferRoute)
        {
            EvneNoEntities ctx = new EvneNoEntities();
            // Lazy loading is turned off so that serializing the entities to JSON does not pull in
            // related rows through navigation properties.
            ctx.Configuration.LazyLoadingEnabled = false;

            // A positive priority narrows the result to that one level, an ID alone returns every
            // assignment of the rule, and a non-positive ID returns the string "ResultView".
            if (transferRoute.Id > 0 && transferRoute.Priority > 0)
            {
                var atrs = ctx.qmATR.Where(atr => atr.AutoTransferRuleID == transferRoute.Id && atr.Priority == transferRoute.Priority).ToList();
                return Json(atrs, JsonRequestBehavior.DenyGet);
            }
            else if (transferRoute.Id > 0)
            {
                var atrs = ctx.qmATR.Where(atr => atr.AutoTransferRuleID == transferRoute.Id).ToList();
                return Json(atrs, JsonRequestBehavior.DenyGet);
            }

            return Json("ResultView");
        }

        [HttpPost]
        public JsonResult DeleteAssignment(int id)
        {
            using (var ctx = new EvneNoEntities())
            {
                // Deletes one assignment by its ATRID without renumbering the other priority
                // levels.
                var atr = ctx.qmATR.Find(id);
                ctx.qmATR.Remove(atr);
                ctx.SaveChanges();
            }

            return Json("true", JsonRequestBehavior.DenyGet);
        }

        [HttpPost]
        public JsonResult DeletePriorityWithAssigment(TransferDTO transferRoute)
        {
            using (var ctx = new EvneNoEntities())
            {
                // Removing a level shifts every higher level down by one; for example, with levels
                // 1 to 4, deleting level 2 turns 3 into 2 and 4 into 3, keeping levels contiguous
                // as TransferRouteJobs expects.
                var atrs = ctx.qmATR.Where(atr => atr.AutoTransferRuleID == transferRoute.Id && atr.Priority == transferRoute.Priority).ToList();
                var atrsNext = ctx.qmATR.Where(atr => atr.AutoTransferRuleID == transferRoute.Id && atr.Priority > transferRoute.Priority).ToList();
                foreach (var item in atrs)
                {
                    ctx.qmATR.Remove(item);
                }
                foreach (var item in atrsNext)
                {
                    item.Priority = item.Priority - 1;
                }

                // The deletions and the renumbering are applied in one SaveChanges.
                ctx.SaveChanges();
                return Json(JsonRequestBehavior.DenyGet);
            }
        }

        [HttpPost]
        public JsonResult Segments(int id)
        {
            EvneNoEntities ctx = new EvneNoEntities();
            ctx.Configuration.LazyLoadingEnabled = false;
            // The filtered query is not materialized here; it runs when the JsonResult is
            // serialized, returning the segments whose ServiceID matches the given service.
            var segments = ctx.qmSegment.Where(segment => segment.ServiceID == id);

            return Json(segments, JsonRequestBehavior.DenyGet);
        }
    }
}
