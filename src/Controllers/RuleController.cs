/*
 * Manages transfer rule groups: each group has a name and a set of qmTransferRule rows, and each
 * row points either at a segment or at a terminal. Transfer lists every group and rule, and the
 * Create and Edit GET actions load the lookup tables their forms need. The POST actions read the
 * name from "txtMacroName" and comma-separated id lists from "SegmentList" and "TerminalList".
 * Edit replaces a group's rules wholesale: it deletes the old rows, then inserts new ones. Delete
 * removes the rules before their group. Each write action adds a qmLog row, with the user id taken
 * from Session["MagicUser"], and then redirects back to Transfer.
 */
using Dorrabex.EvneNo.Web.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Dorrabex.EvneNo.Web.Controllers
{         
    /// <summary>
    /// Every action opens its own short-lived EvneNoEntities context, so no entity or context is
    /// shared between requests or actions.
    /// </summary>
    public class RuleController : Controller
    {
        public ActionResult Index()
        {
            // The controller has no page of its own, so the default route lands on the rule list.
            return RedirectToAction("Transfer");
        }

        [IsLogged]
        public ActionResult Transfer()
        {
            List<qmTransferRuleGroup> list = new List<qmTransferRuleGroup>();
            List<qmTransferRule> rules = new List<qmTransferRule>();
            
            // ToList runs the queries while the context is still open, so the views receive plain
            // in-memory lists after it is disposed.
            using (var context = new EvneNoEntities())
            {
                list = context.qmTransferRuleGroup.ToList();
                rules = context.qmTransferRule.ToList();
            }

            ViewBag.rulegroup = list;
            ViewBag.rules = rules;
            return View();
        }

        [IsLogged]
        public ActionResult CreateTransferRule()
        {
            List<qmService> service = new List<qmService>();
            List<qmSegment> segment = new List<qmSegment>();
            List<qmTerminal> terminal = new List<qmTerminal>();
            List<qmBranch> branches = new List<qmBranch>();

            // Services, segments, terminals and branches are loaded in full as choices for the
            // form; nothing is written here.
            using (var context = new EvneNoEntities())
            {
                service = context.qmService.ToList();
                segment = context.qmSegment.ToList();
                terminal = context.qmTerminal.ToList();
                
                branches = context.qmBranch.ToList();
            }

            ViewBag.service = service;
            ViewBag.segment = segment;
            ViewBag.terminal = terminal;
            ViewBag.branches = branches;
            return View();
        }

        [IsLogged]
        [HttpPost]
        public ActionResult CreateTransferRule(FormCollection form)
        {
            List<qmTransferRule> rules = new List<qmTransferRule>();
            qmTransferRuleGroup rulegroup = new qmTransferRuleGroup();

            rulegroup.RuleName = form.Get("txtMacroName");
            
            int ruleGroupID = 0;

            using (var context = new EvneNoEntities())
            {
                context.qmTransferRuleGroup.Add(rulegroup);
                // The first SaveChanges inserts the group, so it exists before any rule refers to
                // its id.
                context.Entry(rulegroup).State = EntityState.Added;
                context.SaveChanges();
                // The log row names the qmTransferRule table even though the row just inserted is
                // a group.
                context.qmLog.Add(new qmLog()
                {
                    Action = "INSERT",
                    ActionDate = DateTime.Now,
                    TableName = "qmTransferRule",
                    UserID = Convert.ToInt32(Session["MagicUser"])
                });
                context.SaveChanges();
                // The new group's id is read back as the largest RuleGroup value. For example, if
                // groups 4, 9 and 12 exist after the save, ruleGroupID becomes 12.
                ruleGroupID = context.qmTransferRuleGroup.OrderByDescending(x => x.RuleGroup).Take(1).FirstOrDefault().RuleGroup;
            }

            string segmentList = form["SegmentList"];
            string terminalList = form["TerminalList"];

            // A null list, meaning the field was not posted, skips the block. Only a null value is
            // skipped.
            if (null != segmentList)
            {
                // "3,7" becomes two rules with TransferID 3 and 7. Convert.ToInt32 throws
                // FormatException on any piece that is not a number, including the empty piece
                // left by "3,,7", and rules saved before that piece stay in the database.
                string[] segments = segmentList.Split(',');
                List<int> idList = new List<int>();
                for (int i = 0; i < segments.Count(); i++)
                {
                    qmTransferRule transferRule = new qmTransferRule();
                    // IsTerminal=false marks TransferID as a qmSegment id. The edit page depends
                    // on this flag to look the id up in the right table.
                    transferRule.IsTerminal = false;
                    transferRule.TransferID = Convert.ToInt32(segments[i]);
                    transferRule.TransferRuleGroupID = ruleGroupID;
                    using (var context = new EvneNoEntities())
                    {
                        context.qmTransferRule.Add(transferRule);
                        context.Entry(transferRule).State = EntityState.Added;
                        context.SaveChanges();
                    }
                }
            }

            if (null != terminalList)
            {
                string[] terminals = terminalList.Split(',');
                List<int> idList = new List<int>();
                for (int i = 0; i < terminals.Count(); i++)
                {
                    qmTransferRule transferRule = new qmTransferRule();
                    // IsTerminal=true marks TransferID as a qmTerminal id.
                    transferRule.IsTerminal = true;
                    transferRule.TransferID = Convert.ToInt32(terminals[i]);
                    transferRule.TransferRuleGroupID = ruleGroupID;
                    using (var context = new EvneNoEntities())
                    {
                        context.qmTransferRule.Add(transferRule);
                        context.Entry(transferRule).State = EntityState.Added;
                        context.SaveChanges();
                    }
                }
            }

            return RedirectToAction("Transfer");
        }

        /// <summary>
        /// Loads the same lookup lists as the create form, plus the group and the segments and
        /// terminals it already has, so the form can show them as selected.
        /// </summary>
        [IsLogged]
        public ActionResult EditTransferRule(int RuleID)
        {
            List<qmService> service = new List<qmService>();
            List<qmSegment> segment = new List<qmSegment>();
            List<qmTerminal> terminal = new List<qmTerminal>();
            List<qmSegment> SelectedSegment = new List<qmSegment>();
            List<qmTerminal> SelectedTerminal = new List<qmTerminal>();
            List<qmBranch> branches = new List<qmBranch>();

            qmTransferRuleGroup rule = new qmTransferRuleGroup();

            List<qmTransferRule> transferRules = new List<qmTransferRule>();
            List<qmTransferRule> segments = new List<qmTransferRule>();
            List<qmTransferRule> terminals = new List<qmTransferRule>();

            using (var context = new EvneNoEntities())
            {
                service = context.qmService.ToList();
                segment = context.qmSegment.ToList();
                terminal = context.qmTerminal.ToList();
                branches = context.qmBranch.ToList();
                // Find returns null when no group has this id, and the view then gets a null rule.
                rule = context.qmTransferRuleGroup.Find(RuleID);
                transferRules = context.qmTransferRule.Where(x => x.TransferRuleGroupID == RuleID).ToList();

                // The rules are split in memory by their IsTerminal flag. Each half is then
                // resolved against a different table.
                segments = transferRules.Where(x => x.IsTerminal == false).ToList();
                terminals = transferRules.Where(x => x.IsTerminal == true).ToList();

                foreach (qmTransferRule item in segments)
                {
                    // Each Find takes one lookup per rule. An id with no matching segment adds
                    // null to the selected list.
                    qmSegment seg = context.qmSegment.Find(item.TransferID);
                    SelectedSegment.Add(seg);
                }

                foreach (qmTransferRule item in terminals)
                {
                    qmTerminal transferTerminal = context.qmTerminal.Find(item.TransferID);
                    SelectedTerminal.Add(transferTerminal);
                }
            }

            ViewBag.rule = rule;
            ViewBag.service = service;
            ViewBag.segment = segment;
            ViewBag.terminal = terminal;
            // The selected segments go out under the name ServiceList, next to TerminalList for
            // the selected terminals.
            ViewBag.TerminalList = SelectedTerminal;
            ViewBag.ServiceList = SelectedSegment;
            ViewBag.branches = branches;

            return View();
        }

        [IsLogged]
        [HttpPost]
        public ActionResult EditTransferRule(int RuleID,FormCollection form)
        {
            List<qmTransferRule> rules = new List<qmTransferRule>();
            qmTransferRuleGroup rulegroup = new qmTransferRuleGroup();
            using (var context = new EvneNoEntities())
            {
                List<qmTransferRule>  dbListTransferRules = context.qmTransferRule.Where(x => x.TransferRuleGroupID == RuleID).ToList();

                if (dbListTransferRules.Count() > 0)
                {
                    // Each removal is saved on its own and followed by its own "UPDATE" log row.
                    // Three old rules give three log rows, and a group with no rules gives none.
                    foreach (var item in dbListTransferRules)
                    {
                        context.qmTransferRule.Remove(item);
                        context.Entry(item).State = EntityState.Deleted;
                        context.SaveChanges();
                        context.qmLog.Add(new qmLog()
                        {
                            Action = "UPDATE",
                            ActionDate = DateTime.Now,
                            TableName = "qmTransferRule",
                            UserID = Convert.ToInt32(Session["MagicUser"])
                        });
                        context.SaveChanges();
                    }
                }

                // If no group matches RuleID, rulegroup is null and the next line throws
                // NullReferenceException. By then the old rules have already been deleted and
                // committed.
                rulegroup = context.qmTransferRuleGroup.Where(x => x.RuleGroup == RuleID).FirstOrDefault();
                rulegroup.RuleName = form.Get("txtMacroName");
                context.SaveChanges();
            }
            string segmentList = form["SegmentList"];
            string terminalList = form["TerminalList"];

            if (null != segmentList)
            {
                string[] segments = segmentList.Split(',');
                List<int> idList = new List<int>();
                for (int i = 0; i < segments.Count(); i++)
                {
                    qmTransferRule transferRule = new qmTransferRule();
                    transferRule.IsTerminal = false;
                    transferRule.TransferID = Convert.ToInt32(segments[i]);
                    // New rules reuse the posted RuleID directly, so there is no id to read back
                    // as there is in the create action.
                    transferRule.TransferRuleGroupID = RuleID;
                    using (var context = new EvneNoEntities())
                    {
                        context.qmTransferRule.Add(transferRule);
                        context.Entry(transferRule).State = EntityState.Added;
                        context.SaveChanges();
                    }
                }
            }

            if (null != terminalList)
            {
                string[] terminals = terminalList.Split(',');
                List<int> idList = new List<int>();
                for (int i = 0; i < terminals.Count(); i++)
                {
                    qmTransferRule transferRule = new qmTransferRule();
                    transferRule.IsTerminal = true;
                    transferRule.TransferID = Convert.ToInt32(terminals[i]);
                    transferRule.TransferRuleGroupID = RuleID;
                    using (var context = new EvneNoEntities())
                    {
                        context.qmTransferRule.Add(transferRule);
                        context.Entry(transferRule).State = EntityState.Added;
                        context.SaveChanges();
                    }
                }
            }

            return RedirectToAction("Transfer");
        }

        [IsLogged]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteTransferRule(int RuleID)
        {
            List<qmTransferRule> rules = new List<qmTransferRule>();
            qmTransferRuleGroup rulegroup = new qmTransferRuleGroup();
            using (var context = new EvneNoEntities())
            {
                rules = context.qmTransferRule.Where(x => x.TransferRuleGroupID == RuleID).ToList();
                rulegroup = context.qmTransferRuleGroup.Find(RuleID);

                // All child rules are marked deleted and committed in one SaveChanges before the
                // group is removed, so the group is never deleted while these rows still point at
                // it.
                foreach (qmTransferRule r in rules)
                {
                    context.qmTransferRule.Remove(r);
                    context.Entry(r).State = EntityState.Deleted;
                }
                context.SaveChanges();
                // Find returns null for an unknown id, and passing that null to Remove makes the
                // action fail after the child rules are already gone.
                context.qmTransferRuleGroup.Remove(rulegroup);
                context.Entry(rulegroup).State = EntityState.Deleted;
                context.SaveChanges();
                // One "DELETE" log row is written per group, however many rules it had. It is
                // added only after both deletes have saved.
                context.qmLog.Add(new qmLog()
                {
                    Action = "DELETE",
                    ActionDate = DateTime.Now,
                    TableName = "qmTransferRule",
                    UserID = Convert.ToInt32(Session["MagicUser"])
                });
                context.SaveChanges();
            }
            return RedirectToAction("Transfer");
        }
    }
}
