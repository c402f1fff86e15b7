/*
 * Tests for the transfer-rule pages of RuleController. Each test seeds rows through EvneNoEntities
 * and calls controller actions through Site.Get and Site.Post, with its body passed to Run. It
 * then checks the redirect target, the rendered HTML and the rows left in the database.
 * MakeTargets supplies the segments and terminal that rules point at, so tests can use real ids.
 */
using Dorrabex.EvneNo.Web.Controllers;
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.Tests.Harness;
using System;
using System.Linq;
using System.Web.Mvc;
using Xunit;

namespace Dorrabex.EvneNo.Web.Tests
{
    public class RuleTests : WebTest
    {
        /// <summary>A service with two segments and a terminal; returns their ids.</summary>
        private static int[] MakeTargets(string name)
        {
            using (var db = new EvneNoEntities())
            {
                var branch = new qmBranch { BranchName = name + " branch", CreationDate = DateTime.Now };
                db.qmBranch.Add(branch);
                // The branch is saved before the service is built so that branch.BranchID holds
                // its stored key. The service's segments and the terminal then reference that key,
                // and the service is saved first for the same reason.
                db.SaveChanges();
                var service = new qmService { ServiceName = name + " service", BranchID = branch.BranchID, WorkTimeFinish = TimeSpan.FromHours(17) };
                db.qmService.Add(service);
                db.SaveChanges();
                var first = new qmSegment { SegmentName = name + " first", ServiceID = service.ServiceID };
                var second = new qmSegment { SegmentName = name + " second", ServiceID = service.ServiceID };
                var terminal = new qmTerminal { TerminalName = name + " desk", BranchID = branch.BranchID };
                db.qmSegment.Add(first);
                db.qmSegment.Add(second);
                db.qmTerminal.Add(terminal);
                db.SaveChanges();
                // Callers rely on this order: indexes 0 and 1 are the segments and index 2 is the
                // terminal.
                return new[] { first.SegmentID, second.SegmentID, terminal.TerminalID };
            }
        }

        [Fact]
        public void CreateTransferRuleStoresTheGroupWithItsSegmentsAndTerminals()
        {
            Run(() =>
            {
                int[] ids = MakeTargets("Create");
                // Index is expected only to redirect to the transfer-rule list.
                Assert.Equal("/Rule/Transfer", Site.Get<RuleController>(c => c.Index(), "/Rule/Index").Redirect);
                var page = Site.Get<RuleController>(c => c.CreateTransferRule(), "/Rule/CreateTransferRule");
                Assert.Contains("name=\"SegmentList\" value=\"" + ids[1] + "\"", page.Body);
                // Terminals are expected to be labelled as branch name and terminal name joined by
                // " / ".
                Assert.Contains("Create branch / Create desk", page.Body);

                // Site.Form takes alternating name and value arguments, so repeating "SegmentList"
                // posts both segment ids as values of one field, as checked checkboxes would.
                var form = Site.Form("txtMacroName", "To cashiers", "SegmentList", ids[0].ToString(), "SegmentList", ids[1].ToString(), "TerminalList", ids[2].ToString());
                page = Site.Post<RuleController>(c => c.CreateTransferRule(new FormCollection(form)), "/Rule/CreateTransferRule", form);
                Assert.Equal("/Rule/Transfer", page.Redirect);
                int groupId;
                using (var db = new EvneNoEntities())
                {
                    groupId = db.qmTransferRuleGroup.Single(g => g.RuleName == "To cashiers").RuleGroup;
                    var rules = db.qmTransferRule.Where(r => r.TransferRuleGroupID == groupId).ToList();
                    // Segment targets are stored as rules with IsTerminal false and the segment id
                    // in TransferID. The ids are sorted because the test does not fix the order in
                    // which rules are stored.
                    Assert.Equal(new[] { ids[0], ids[1] }, rules.Where(r => !r.IsTerminal).Select(r => r.TransferID).OrderBy(x => x));
                    Assert.Equal(new[] { ids[2] }, rules.Where(r => r.IsTerminal).Select(r => r.TransferID));
                }
                page = Site.Get<RuleController>(c => c.Transfer(), "/Rule/Transfer");
                // All whitespace is stripped before matching, which turns "To cashiers" into
                // "Tocashiers". The row must show the rule name, 2 segment targets and 1 terminal
                // target.
                Assert.Contains("<td>Tocashiers</td><td>2</td><td>1</td>", System.Text.RegularExpressions.Regex.Replace(page.Body, @"\s+", ""));
            });
        }

        [Fact]
        public void EditTransferRuleReplacesItsTargets()
        {
            Run(() =>
            {
                int[] ids = MakeTargets("Edit");
                int groupId;
                using (var db = new EvneNoEntities())
                {
                    var group = new qmTransferRuleGroup { RuleName = "Edit rule" };
                    db.qmTransferRuleGroup.Add(group);
                    db.SaveChanges();
                    groupId = group.RuleGroup;
                    // The group starts with the first segment and the terminal, so the edit form
                    // must show those two as checked.
                    db.qmTransferRule.Add(new qmTransferRule { TransferRuleGroupID = groupId, TransferID = ids[0], IsTerminal = false });
                    db.qmTransferRule.Add(new qmTransferRule { TransferRuleGroupID = groupId, TransferID = ids[2], IsTerminal = true });
                    db.SaveChanges();
                }
                var page = Site.Get<RuleController>(c => c.EditTransferRule(groupId), "/Rule/EditTransferRule", "RuleID=" + groupId);
                Assert.Contains("name=\"txtMacroName\" value=\"Edit rule\"", page.Body);
                Assert.Contains("value=\"" + ids[0] + "\" checked=\"checked\"", page.Body);
                Assert.Contains("name=\"TerminalList\" value=\"" + ids[2] + "\" checked=\"checked\"", page.Body);
                // The second segment was never a target and must appear unchecked.
                Assert.DoesNotContain("value=\"" + ids[1] + "\" checked", page.Body);

                // The posted form names only the second segment and has no TerminalList field. The
                // old segment rule and the terminal rule must both go, which Single below checks
                // by failing if more than one rule remains.
                var form = Site.Form("RuleID", groupId.ToString(), "txtMacroName", "Edited rule", "SegmentList", ids[1].ToString());
                page = Site.Post<RuleController>(c => c.EditTransferRule(groupId, new FormCollection(form)), "/Rule/EditTransferRule", form);
                Assert.Equal("/Rule/Transfer", page.Redirect);
                using (var db = new EvneNoEntities())
                {
                    Assert.Equal("Edited rule", db.qmTransferRuleGroup.Find(groupId).RuleName);
                    var rule = db.qmTransferRule.Single(r => r.TransferRuleGroupID == groupId);
                    Assert.Equal(ids[1], rule.TransferID);
                    Assert.False(rule.IsTerminal);
                }
            });
        }

        [Fact]
        public void DeleteTransferRuleRemovesTheGroupAndItsRules()
        {
            Run(() =>
            {
                int groupId;
                using (var db = new EvneNoEntities())
                {
                    var group = new qmTransferRuleGroup { RuleName = "Delete rule" };
                    db.qmTransferRuleGroup.Add(group);
                    db.SaveChanges();
                    groupId = group.RuleGroup;
                    db.qmTransferRule.Add(new qmTransferRule { TransferRuleGroupID = groupId, TransferID = 1, IsTerminal = true });
                    db.SaveChanges();
                }
                // The list page must hold a post form for DeleteTransferRule whose first input is
                // the anti-forgery token.
                Assert.Matches("method=\"post\" action=\"/Rule/DeleteTransferRule\"[^>]*>\\s*<input name=\"__RequestVerificationToken\"",
                    Site.Get<RuleController>(c => c.Transfer(), "/Rule/Transfer").Body);
                var page = Site.Post<RuleController>(c => c.DeleteTransferRule(groupId), "/Rule/DeleteTransferRule", Site.Form("RuleID", groupId.ToString()));
                Assert.Equal("/Rule/Transfer", page.Redirect);
                using (var db = new EvneNoEntities())
                {
                    Assert.Null(db.qmTransferRuleGroup.Find(groupId));
                    Assert.False(db.qmTransferRule.Any(r => r.TransferRuleGroupID == groupId));
                    // A delete is expected to write a log row with action "DELETE" for the
                    // qmTransferRule table.
                    Assert.Contains(db.qmLog.ToList(), l => l.Action == "DELETE" && l.TableName == "qmTransferRule");
                }
            });
        }
    }
}
