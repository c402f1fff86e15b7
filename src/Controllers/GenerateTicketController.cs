/*
 * Manages ticket-generation rules, their ordered items and the terminals each rule is assigned to,
 * storing everything through the EvneNoEntities context. Each action opens its own short-lived
 * context, reads or changes rows, saves and disposes it before returning a view or redirect. A
 * rule holds items of two kinds: segment items and header items, both created with order 0 and
 * reordered afterwards one item at a time. Rule deletion and terminal reassignment both clear the
 * dependent rows first and then write the new state.
 */
using Dorrabex.EvneNo.Web.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public class GenerateTicketController : Controller
    {
        [IsLogged]
        // GET: GenerateTicket
        public ActionResult Index()
        {
            // Both lists are materialized with ToList inside the using block, because a lazy query
            // handed to the view would run after the context is disposed.
            using (EvneNoEntities db = new EvneNoEntities())
            {
                List<qmGenerateTicketRule> model = db.qmGenerateTicketRule.ToList();
                List<qmGenerateTicketItem> items = db.qmGenerateTicketItem.ToList();
                ViewBag.model = model;
                ViewBag.items = items;
                
            }
            return View();
        }

        [IsLogged]
        public ActionResult CreateRule()
        {
            return View();
        }
        [IsLogged]
        [HttpPost]
        public ActionResult DoCreateRule(FormCollection form)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // The form must post txtRuleName, since calling ToString on a missing field's null
                // value throws before anything is saved.
                var rule = new qmGenerateTicketRule
                {
                    RuleName = form.Get("txtRuleName").ToString()
                    
                };
                db.qmGenerateTicketRule.Add(rule);

                db.SaveChanges();
            }

            return RedirectToAction("/");
        }

        [IsLogged]
        [HttpPost]
        public ActionResult AddRule(int SegmentID, int RuleID)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // A segment item leaves HeaderText empty and IsHeader false; every new item starts
                // at OrderNumber 0, so newly added items tie until ChangeItemOrder sets distinct
                // numbers.
                var ruleitem = new qmGenerateTicketItem
                {
                    SegmentID = SegmentID,
                    GenerateTicketRuleID = RuleID,
                    HeaderText = string.Empty,
                    IsHeader = false,
                    OrderNumber =0
                };
                db.qmGenerateTicketItem.Add(ruleitem);

                db.SaveChanges();
            }

            return View();
        }

        [IsLogged]
        [HttpPost]
        public ActionResult AddHeader(string HeaderText, int RuleID)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // A header item has no segment (SegmentID null) and carries only its text, which
                // marks it apart from segment items on the same rule.
                var ruleitem = new qmGenerateTicketItem
                {
                    SegmentID = null,
                    GenerateTicketRuleID = RuleID,
                    HeaderText = HeaderText,
                    IsHeader = true,
                    OrderNumber = 0
                };
                db.qmGenerateTicketItem.Add(ruleitem);

                db.SaveChanges();
            }

            return View();
        }

        [IsLogged]
        public ActionResult EditRule(int RuleID)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // FirstOrDefault yields null for an unknown RuleID, so the view receives a null
                // rule but still gets the full segment and service lists.
                qmGenerateTicketRule rule = db.qmGenerateTicketRule.Where(x => x.GenerateTicketRuleID== RuleID).FirstOrDefault();
                ViewBag.rule = rule;

                List<qmGenerateTicketItem> items = db.qmGenerateTicketItem.Where(x => x.GenerateTicketRuleID == RuleID).ToList();

                ViewBag.items = items;

                List<qmSegment> segments = db.qmSegment.ToList();
                List<qmService> services = db.qmService.ToList();
                ViewBag.services = services;
                ViewBag.segments = segments;

            }
            return View();
        }

        [IsLogged]
        public ActionResult ChangeItemOrder(int RuleItemID, int OrderNumber)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // RuleItemID must match an existing item; otherwise Find returns null and the
                // assignment below throws.
                var item = db.qmGenerateTicketItem.Find(RuleItemID);
                item.OrderNumber = OrderNumber;
                db.Entry(item).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
            }
            return View();
        }

        [IsLogged]
        public ActionResult RemoveRuleItem(int RuleID)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // The parameter is used as the primary key of an item, not of a rule, so it
                // removes exactly one item.
                var ruleitem = db.qmGenerateTicketItem.Find(RuleID);

                db.qmGenerateTicketItem.Remove(ruleitem);

                db.Entry(ruleitem).State = System.Data.Entity.EntityState.Deleted;
                db.SaveChanges();
            }
            return View();
        }

        [IsLogged]
        public ActionResult RemoveRule(int RuleID)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // Items are deleted before the rule, so no item is left pointing at a rule ID that
                // no longer exists; each deletion is saved as it goes.
                List < qmGenerateTicketItem > items = db.qmGenerateTicketItem.Where(x => x.GenerateTicketRuleID== RuleID).ToList();

                foreach (var item in items) 
                { 
                    db.qmGenerateTicketItem.Remove(item);

                    db.Entry(item).State = System.Data.Entity.EntityState.Deleted;
                    db.SaveChanges();
                }

                var rule = db.qmGenerateTicketRule.Find(RuleID);

                db.qmGenerateTicketRule.Remove(rule);

                db.Entry(rule).State = System.Data.Entity.EntityState.Deleted;
                db.SaveChanges();
            }

            return RedirectToAction("../GenerateTicket");
        }

        [IsLogged]
        public ActionResult AssignRule(int RuleID)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                List<qmTerminal> terminals = db.qmTerminal.ToList();
                List<qmGenerateTicketTerminal> responses = db.qmGenerateTicketTerminal.Where(x => x.GenerateTicketRuleID == RuleID).ToList();
                ViewBag.terminals = terminals;
                ViewBag.RuleID = RuleID;
                ViewBag.responses = responses;
            }
            return View();
        }

        [HttpPost]
        [IsLogged]
        public ActionResult AssignRule(int RuleID, FormCollection collection)
        {

            using (EvneNoEntities db = new EvneNoEntities())
            {
                // Every existing assignment for the rule is removed and saved first, so the posted
                // list fully replaces the old one; a missing TerminalList therefore leaves the
                // rule with no terminals.
                List<qmGenerateTicketTerminal> responses = db.qmGenerateTicketTerminal.Where(x => x.GenerateTicketRuleID == RuleID).ToList();
                foreach (var response in responses)
                {
                    db.qmGenerateTicketTerminal.Remove(response);
                }
                db.SaveChanges();
            }

            var TerminalList = collection.Get("TerminalList");

            

            if (TerminalList != null) { 
            // Empty entries are dropped, so "3,,7" yields two IDs, 3 and 7, giving two assignment
            // rows and two log rows.
            string[] values = TerminalList.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            
            foreach (var item in values) {
                    // A non-numeric entry throws here, after the old assignments are already gone
                    // and earlier entries already saved.
                    int terminalid = Convert.ToInt32(item);
                    using (EvneNoEntities db = new EvneNoEntities())
                    {
                        var response = new qmGenerateTicketTerminal
                        {
                            GenerateTicketRuleID = RuleID,
                            TerminalID = terminalid,
                        };
                        db.qmGenerateTicketTerminal.Add(response);

                        db.SaveChanges();
                        // The log row is saved after its assignment in a second SaveChanges; if
                        // Session["MagicUser"] is null, Convert.ToInt32 records UserID as 0.
                        db.qmLog.Add(new qmLog { Action = "INSERT", ActionDate = DateTime.Now, TableName = "qmGenerateTicketTerminal", UserID = Convert.ToInt32(Session["MagicUser"])
                        });
                        db.SaveChanges();
                    }
                        
                    }
            }
            return RedirectToAction("/");
        }
    }


}
