/*
 * Covers the ticket-generation rule controller: creating and listing rules, showing a rule's items
 * in order, removing a rule together with its items, adding, reordering and removing items, and
 * assigning a rule to terminals. The two helpers each save a seed row in their own context and
 * return the new key, which the test then passes to the controller actions through Site. Results
 * are checked on the returned page or redirect and, after each write, in a fresh EvneNoEntities
 * context.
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
    public class GenerateTicketTests : WebTest
    {
        /// <summary>
        /// Saves a rule with only a name and returns its key, read after SaveChanges has filled it
        /// in.
        /// </summary>
        private static int MakeRule(string name)
        {
            using (var db = new EvneNoEntities())
            {
                var rule = new qmGenerateTicketRule { RuleName = name };
                db.qmGenerateTicketRule.Add(rule);
                db.SaveChanges();
                return rule.GenerateTicketRuleID;
            }
        }

        /// <summary>
        /// The service is saved first so its generated key can be set on the segment; the service
        /// is named after the segment plus " service", which EditRule later shows as "service /
        /// segment".
        /// </summary>
        private static int MakeSegment(string name)
        {
            using (var db = new EvneNoEntities())
            {
                var service = new qmService { ServiceName = name + " service", BranchID = 1 };
                db.qmService.Add(service);
                db.SaveChanges();
                var segment = new qmSegment { SegmentName = name, ServiceID = service.ServiceID };
                db.qmSegment.Add(segment);
                db.SaveChanges();
                return segment.SegmentID;
            }
        }

        [Fact]
        public void DoCreateRuleStoresTheRuleAndTheListShowsIt()
        {
            Run(() =>
            {
                // The create form is expected to offer a txtRuleName field, the name the post
                // below sends.
                Assert.Contains("name=\"txtRuleName\"", Site.Get<GenerateTicketController>(c => c.CreateRule(), "/GenerateTicket/CreateRule").Body);
                var form = Site.Form("txtRuleName", "Morning rule");
                // A successful create is expected to redirect to the rule list with a trailing
                // slash.
                var page = Site.Post<GenerateTicketController>(c => c.DoCreateRule(new FormCollection(form)), "/GenerateTicket/DoCreateRule", form);
                Assert.Equal("/GenerateTicket/", page.Redirect);
                using (var db = new EvneNoEntities())
                    Assert.True(db.qmGenerateTicketRule.Any(r => r.RuleName == "Morning rule"));
                page = Site.Get<GenerateTicketController>(c => c.Index(), "/GenerateTicket/Index");
                Assert.Contains("<td>Morning rule</td>", page.Body);
            });
        }

        [Fact]
        public void EditRuleShowsTheItemsInOrder()
        {
            Run(() =>
            {
                int ruleId = MakeRule("Shown rule");
                int segmentId = MakeSegment("Shown loans");
                using (var db = new EvneNoEntities())
                {
                    // The segment item is added before the header but with OrderNumber 2, so the
                    // page must sort by OrderNumber and not by insertion order.
                    db.qmGenerateTicketItem.Add(new qmGenerateTicketItem { GenerateTicketRuleID = ruleId, SegmentID = segmentId, HeaderText = "", OrderNumber = 2 });
                    db.qmGenerateTicketItem.Add(new qmGenerateTicketItem { GenerateTicketRuleID = ruleId, HeaderText = "Shown header", IsHeader = true, OrderNumber = 1 });
                    db.SaveChanges();
                }
                var page = Site.Get<GenerateTicketController>(c => c.EditRule(ruleId), "/GenerateTicket/EditRule", "RuleID=" + ruleId);
                int header = page.Body.IndexOf("Header: Shown header");
                int segment = page.Body.IndexOf("Shown loans service / Shown loans</span>");
                // IndexOf returns -1 when the text is absent, so header > 0 requires the header to
                // be present and segment > header requires the segment to follow it.
                Assert.True(header > 0 && segment > header);
                // The page is expected to hand the rule's id to its script as a ruleId variable.
                Assert.Contains("var ruleId = " + ruleId + ";", page.Body);
            });
        }

        [Fact]
        public void RemoveRuleDeletesTheRuleAndItsItems()
        {
            Run(() =>
            {
                int ruleId = MakeRule("Removed rule");
                using (var db = new EvneNoEntities())
                {
                    db.qmGenerateTicketItem.Add(new qmGenerateTicketItem { GenerateTicketRuleID = ruleId, HeaderText = "x", IsHeader = true });
                    db.SaveChanges();
                }
                // Removal is a GET with RuleID in the query, and its expected redirect has no
                // trailing slash, unlike the create redirect.
                var page = Site.Get<GenerateTicketController>(c => c.RemoveRule(ruleId), "/GenerateTicket/RemoveRule", "RuleID=" + ruleId);
                Assert.Equal("/GenerateTicket", page.Redirect);
                using (var db = new EvneNoEntities())
                {
                    Assert.Null(db.qmGenerateTicketRule.Find(ruleId));
                    Assert.False(db.qmGenerateTicketItem.Any(i => i.GenerateTicketRuleID == ruleId));
                }
            });
        }

        [Fact]
        public void ItemsAreAddedReorderedAndRemoved()
        {
            Run(() =>
            {
                int ruleId = MakeRule("Items rule");
                int segmentId = MakeSegment("Items cash");
                // AddRule is expected to add a segment item and answer with an empty body.
                var page = Site.Post<GenerateTicketController>(c => c.AddRule(segmentId, ruleId), "/GenerateTicket/AddRule", Site.Form("SegmentID", segmentId.ToString(), "RuleID", ruleId.ToString()));
                Assert.Equal("", page.Body.Trim());
                Site.Post<GenerateTicketController>(c => c.AddHeader("Items header", ruleId), "/GenerateTicket/AddHeader", Site.Form("HeaderText", "Items header", "RuleID", ruleId.ToString()));
                int segmentItem, headerItem;
                using (var db = new EvneNoEntities())
                {
                    var items = db.qmGenerateTicketItem.Where(i => i.GenerateTicketRuleID == ruleId).ToList();
                    // Each Single fails unless exactly one segment item and exactly one header
                    // item were stored.
                    var seg = items.Single(i => !i.IsHeader);
                    var head = items.Single(i => i.IsHeader);
                    Assert.Equal(segmentId, seg.SegmentID);
                    Assert.Equal("Items header", head.HeaderText);
                    // A header item is expected to carry its text and no segment.
                    Assert.Null(head.SegmentID);
                    segmentItem = seg.GenerateTicketItemID;
                    headerItem = head.GenerateTicketItemID;
                }
                // Changing an item's order also answers with an empty body; the new number is
                // checked in the database afterwards.
                page = Site.Post<GenerateTicketController>(c => c.ChangeItemOrder(segmentItem, 3), "/GenerateTicket/ChangeItemOrder", Site.Form("RuleItemID", segmentItem.ToString(), "OrderNumber", "3"));
                Assert.Equal("", page.Body.Trim());
                // The header item's own id is posted, so only that item should go while the
                // segment item stays.
                Site.Post<GenerateTicketController>(c => c.RemoveRuleItem(headerItem), "/GenerateTicket/RemoveRuleItem", Site.Form("RuleID", headerItem.ToString()));
                using (var db = new EvneNoEntities())
                {
                    Assert.Equal(3, db.qmGenerateTicketItem.Find(segmentItem).OrderNumber);
                    Assert.Null(db.qmGenerateTicketItem.Find(headerItem));
                }
            });
        }

        [Fact]
        public void AssignRuleReplacesTheTerminalsOfTheRule()
        {
            Run(() =>
            {
                int ruleId = MakeRule("Assigned rule");
                int first, second;
                using (var db = new EvneNoEntities())
                {
                    var a = new qmTerminal { TerminalName = "Assign one" };
                    var b = new qmTerminal { TerminalName = "Assign two" };
                    db.qmTerminal.Add(a);
                    db.qmTerminal.Add(b);
                    db.SaveChanges();
                    first = a.TerminalID;
                    second = b.TerminalID;
                    // The rule starts linked to the first terminal only, which the assign page
                    // must show as checked.
                    db.qmGenerateTicketTerminal.Add(new qmGenerateTicketTerminal { GenerateTicketRuleID = ruleId, TerminalID = first });
                    db.SaveChanges();
                }
                var page = Site.Get<GenerateTicketController>(c => c.AssignRule(ruleId), "/GenerateTicket/AssignRule", "RuleID=" + ruleId);
                Assert.Contains("value=\"" + first + "\" checked=\"checked\" /> Assign one", page.Body);
                Assert.Contains("value=\"" + second + "\" /> Assign two", page.Body);

                // The form selects only the second terminal, so saving is expected to drop the
                // first link and keep the second.
                var form = Site.Form("RuleID", ruleId.ToString(), "TerminalList", second.ToString());
                page = Site.Post<GenerateTicketController>(c => c.AssignRule(ruleId, new FormCollection(form)), "/GenerateTicket/AssignRule", form);
                Assert.Equal("/GenerateTicket/", page.Redirect);
                using (var db = new EvneNoEntities())
                {
                    // Comparing with a one-element array proves the old link was removed and not
                    // merely joined by the new one.
                    Assert.Equal(new[] { second }, db.qmGenerateTicketTerminal.Where(x => x.GenerateTicketRuleID == ruleId).Select(x => x.TerminalID).ToArray());
                    // The log rows are loaded into memory before filtering, and one must record
                    // the insert into qmGenerateTicketTerminal.
                    Assert.Contains(db.qmLog.ToList(), l => l.Action == "INSERT" && l.TableName == "qmGenerateTicketTerminal");
                }
            });
        }
    }
}
