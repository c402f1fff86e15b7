/*
 * Exercises the auto transfer route pages and JSON endpoints end to end against the database.
 * Three static helpers seed rows, each through its own short-lived context: MakeServices creates
 * two services with one segment each, MakeRoute creates an empty route, and AddStep links a route
 * to those four IDs at a given priority. Each test seeds what it needs inside Run and drives a
 * controller action through Site.Get or Site.Post. It then asserts on the rendered body, the
 * redirect or the JSON text, and reopens a context to check the rows and qmLog entries the action
 * left.
 */
using Dorrabex.EvneNo.Web.Controllers;
using Dorrabex.EvneNo.Web.Domain.Dtos;
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.Tests.Harness;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Dorrabex.EvneNo.Web.Tests
{
    public class AutoTransferRouteTests : WebTest
    {
        /// <summary>Two services with one segment each; returns service, segment, service, segment.</summary>
        private static int[] MakeServices(string name)
        {
            using (var db = new EvneNoEntities())
            {
                var first = new qmService { ServiceName = name + " desk", BranchID = 1 };
                var second = new qmService { ServiceName = name + " cash", BranchID = 1 };
                db.qmService.Add(first);
                db.qmService.Add(second);
                // This first save fills first.ServiceID and second.ServiceID, which the segments
                // below need as their foreign keys; before it both IDs are still 0.
                db.SaveChanges();
                var a = new qmSegment { SegmentName = name + " open", ServiceID = first.ServiceID };
                var b = new qmSegment { SegmentName = name + " pay", ServiceID = second.ServiceID };
                db.qmSegment.Add(a);
                db.qmSegment.Add(b);
                db.SaveChanges();
                // The order is service, segment, transfer service, transfer segment, matching how
                // AddStep and the tests read ids[0] to ids[3]: the first pair is the source and
                // the second pair the transfer target.
                return new[] { first.ServiceID, a.SegmentID, second.ServiceID, b.SegmentID };
            }
        }

        /// <summary>
        /// Creates a named route with no steps and returns its generated ID; tests use it as the
        /// parent for AddStep and, in the duplicate-name test, as the holder of the taken name.
        /// </summary>
        private static int MakeRoute(string name)
        {
            using (var db = new EvneNoEntities())
            {
                var route = new qmAutoTransferRule { AutoTransferName = name };
                db.qmAutoTransferRule.Add(route);
                db.SaveChanges();
                return route.AutoTransferRuleID;
            }
        }

        /// <summary>
        /// Saves one step per call, so two calls with the same priority add two separate rows; the
        /// priority-shift test relies on this to get two priority-2 steps.
        /// </summary>
        private static void AddStep(int routeId, int priority, int[] ids)
        {
            using (var db = new EvneNoEntities())
            {
                db.qmATR.Add(new qmATR { AutoTransferRuleID = routeId, Priority = priority, ServiceID = ids[0], SegmentID = ids[1], TransferServiceID = ids[2], TransferSegmentID = ids[3] });
                db.SaveChanges();
            }
        }

        /// <summary>
        /// The create page must offer the name field, a step row template whose field names use the
        /// __i__ placeholder, and service/segment options labelled "service / segment".
        /// </summary>
        [Fact]
        public void SaveCreatesARouteWithItsSteps()
        {
            Run(() =>
            {
                int[] ids = MakeServices("New");
                var page = Site.Get<AutoTransferRouteController>(c => c.CreateTransferRoute(), "/AutoTransferRoute/CreateTransferRoute");
                Assert.Contains("name=\"AutoTransferRule.AutoTransferName\"", page.Body);
                Assert.Contains("name=\"Atrs[__i__].TransferSegmentID\"", page.Body);
                Assert.Contains("New desk / New open", page.Body);

                var model = new AutoTransferRouteViewModel();
                model.AutoTransferRule.AutoTransferName = "Open then pay";
                model.Atrs.Add(new qmATR { ServiceID = ids[0], SegmentID = ids[1], TransferServiceID = ids[2], TransferSegmentID = ids[3], Priority = 1 });
                // The form repeats the model's values; "Atrs.Index" lists the indices of the
                // posted step rows, which is the MVC binding convention for collections, so
                // Atrs[0] binds as the single step.
                var form = Site.Form("AutoTransferRule.AutoTransferRuleID", "0", "AutoTransferRule.AutoTransferName", "Open then pay", "Atrs.Index", "0",
                    "Atrs[0].ServiceID", ids[0].ToString(), "Atrs[0].SegmentID", ids[1].ToString(), "Atrs[0].TransferServiceID", ids[2].ToString(),
                    "Atrs[0].TransferSegmentID", ids[3].ToString(), "Atrs[0].Priority", "1");
                page = Site.Post<AutoTransferRouteController>(c => c.Save(model), "/AutoTransferRoute/Save", form);
                // A successful save redirects to the list, and the route and its one step must
                // then be stored with the posted transfer segment and priority.
                Assert.Equal("/AutoTransferRoute", page.Redirect);
                using (var db = new EvneNoEntities())
                {
                    int id = db.qmAutoTransferRule.Single(r => r.AutoTransferName == "Open then pay").AutoTransferRuleID;
                    var step = db.qmATR.Single(a => a.AutoTransferRuleID == id);
                    Assert.Equal(ids[3], step.TransferSegmentID);
                    Assert.Equal(1, step.Priority);
                }
                page = Site.Get<AutoTransferRouteController>(c => c.Index(), "/AutoTransferRoute/Index");
                Assert.Contains("<td>Open then pay</td>", page.Body);
            });
        }

        /// <summary>
        /// A second route with an existing name is refused: no redirect, the page shows the message
        /// and a link to edit the route holding that name, and only one row of that name remains.
        /// </summary>
        [Fact]
        public void SaveRefusesANameThatIsTaken()
        {
            Run(() =>
            {
                int taken = MakeRoute("Taken flow");
                var model = new AutoTransferRouteViewModel();
                model.AutoTransferRule.AutoTransferName = "Taken flow";
                var form = Site.Form("AutoTransferRule.AutoTransferRuleID", "0", "AutoTransferRule.AutoTransferName", "Taken flow");
                var page = Site.Post<AutoTransferRouteController>(c => c.Save(model), "/AutoTransferRoute/Save", form);
                Assert.Null(page.Redirect);
                Assert.Contains("This work flow has added system before.", page.Body);
                // The Replace turns a query-string link into the path form, so for route 5 the
                // check passes whether the page renders EditTransferRoute?id=5 or
                // EditTransferRoute/5.
                Assert.Contains("EditTransferRoute/" + taken + "\"", page.Body.Replace("EditTransferRoute?id=", "EditTransferRoute/"));
                using (var db = new EvneNoEntities())
                    Assert.Equal(1, db.qmAutoTransferRule.Count(r => r.AutoTransferName == "Taken flow"));
            });
        }

        /// <summary>
        /// Posting with no name must redisplay the page with the validator's message instead of
        /// redirecting.
        /// </summary>
        [Fact]
        public void SaveWithoutANameShowsTheValidatorMessage()
        {
            Run(() =>
            {
                var model = new AutoTransferRouteViewModel();
                model.AutoTransferRule.AutoTransferName = null;
                var page = Site.Post<AutoTransferRouteController>(c => c.Save(model), "/AutoTransferRoute/Save", Site.Form("AutoTransferRule.AutoTransferRuleID", "0"));
                Assert.Null(page.Redirect);
                Assert.Contains("Please ensure to entered a Auto Transfer Route Name", page.Body);
            });
        }

        /// <summary>
        /// The edit page must carry the current name in the OldFlowName field, list the step's
        /// transfer service, wire deletePriority(1) for its priority and set the routeId script
        /// variable to the route's ID.
        /// </summary>
        [Fact]
        public void EditShowsTheStepsAndSaveRenamesTheRoute()
        {
            Run(() =>
            {
                int[] ids = MakeServices("Edit");
                int id = MakeRoute("Edit flow");
                AddStep(id, 1, ids);
                var page = Site.Get<AutoTransferRouteController>(c => c.EditTransferRoute(id), "/AutoTransferRoute/EditTransferRoute", "id=" + id);
                Assert.Contains("name=\"OldFlowName\" value=\"Edit flow\"", page.Body);
                Assert.Contains("<td>Edit cash</td>", page.Body);
                Assert.Contains("deletePriority(1)", page.Body);
                Assert.Contains("var routeId = " + id + ";", page.Body);

                // The rename posts OldFlowName with the previous name and no Atrs; the count check
                // below requires Save to keep the route's existing step in that case.
                var model = new AutoTransferRouteViewModel { OldFlowName = "Edit flow" };
                model.AutoTransferRule = new qmAutoTransferRule { AutoTransferRuleID = id, AutoTransferName = "Edited flow" };
                var form = Site.Form("AutoTransferRule.AutoTransferRuleID", id.ToString(), "OldFlowName", "Edit flow", "AutoTransferRule.AutoTransferName", "Edited flow");
                page = Site.Post<AutoTransferRouteController>(c => c.Save(model), "/AutoTransferRoute/Save", form);
                Assert.Equal("/AutoTransferRoute", page.Redirect);
                using (var db = new EvneNoEntities())
                {
                    Assert.Equal("Edited flow", db.qmAutoTransferRule.Find(id).AutoTransferName);
                    Assert.Equal(1, db.qmATR.Count(a => a.AutoTransferRuleID == id));
                }
            });
        }

        /// <summary>
        /// Deleting a route must remove it and its steps, set a referring ticket's
        /// AutoTransferRuleID to null rather than delete the ticket, and write a DELETE entry for
        /// qmAutoTransferRule to qmLog.
        /// </summary>
        [Fact]
        public void DeleteAtrRemovesTheRouteAndFreesItsTickets()
        {
            Run(() =>
            {
                int[] ids = MakeServices("Delete");
                int id = MakeRoute("Delete flow");
                AddStep(id, 1, ids);
                int ticketId;
                using (var db = new EvneNoEntities())
                {
                    var ticket = new qmTicket { BranchID = 1, AutoTransferRuleID = id, PrintTime = DateTime.Now };
                    db.qmTicket.Add(ticket);
                    db.SaveChanges();
                    ticketId = ticket.TicketID;
                }
                var page = Site.Post<AutoTransferRouteController>(c => c.DeleteAtr(id), "/AutoTransferRoute/DeleteAtr", Site.Form("id", id.ToString()));
                // The action answers with a JSON string, so the body includes the quotes around
                // deleted.
                Assert.Equal("\"deleted\"", page.Body);
                using (var db = new EvneNoEntities())
                {
                    Assert.Null(db.qmAutoTransferRule.Find(id));
                    Assert.False(db.qmATR.Any(a => a.AutoTransferRuleID == id));
                    Assert.Null(db.qmTicket.Find(ticketId).AutoTransferRuleID);
                    Assert.Contains(db.qmLog.ToList(), l => l.Action == "DELETE" && l.TableName == "qmAutoTransferRule");
                }
            });
        }

        /// <summary>
        /// Three posts to TransferRouteJobs check a stored step, a refused priority gap and a
        /// refused step with no services.
        /// </summary>
        [Fact]
        public void TransferRouteJobsAddsAStepAfterTheLowerPriorities()
        {
            Run(() =>
            {
                int[] ids = MakeServices("Step");
                int id = MakeRoute("Step flow");
                var dto = new TransferDTO { Id = id, ServiceId = ids[0], SegmentId = ids[1], ServiceTransferId = ids[2], SegmentTransferId = ids[3], Priority = 1 };
                var form = Site.Form("Id", id.ToString(), "ServiceId", ids[0].ToString(), "SegmentId", ids[1].ToString(),
                    "ServiceTransferId", ids[2].ToString(), "SegmentTransferId", ids[3].ToString(), "Priority", "1");
                var page = Site.Post<AutoTransferRouteController>(c => c.TransferRouteJobs(dto), "/AutoTransferRoute/TransferRouteJobs", form);
                int stepId;
                using (var db = new EvneNoEntities())
                {
                    var step = db.qmATR.Single(a => a.AutoTransferRuleID == id);
                    Assert.Equal(ids[3], step.TransferSegmentID);
                    stepId = step.ATRID;
                    Assert.Contains(db.qmLog.ToList(), l => l.Action == "INSERT" && l.TableName == "qmATR");
                }
                // The success answer serialises the new step with its ATRID as "Id" and
                // QueryNumber 0; the trailing comma shows more fields follow the ID.
                Assert.Contains("\"Id\":" + stepId + ",", page.Body);
                Assert.Contains("\"QueryNumber\":0", page.Body);

                // Priority 3 needs a step of priority 2 first.
                var skip = new TransferDTO { Id = id, ServiceId = ids[0], SegmentId = ids[1], ServiceTransferId = ids[2], SegmentTransferId = ids[3], Priority = 3 };
                page = Site.Post<AutoTransferRouteController>(c => c.TransferRouteJobs(skip), "/AutoTransferRoute/TransferRouteJobs", form);
                Assert.Equal("\"no assigment\"", page.Body);
                // A priority-2 step with every service and segment ID left at 0 answers "bad"; the
                // count below proves neither refused call stored a row.
                var empty = new TransferDTO { Id = id, Priority = 2 };
                page = Site.Post<AutoTransferRouteController>(c => c.TransferRouteJobs(empty), "/AutoTransferRoute/TransferRouteJobs", Site.Form("Id", id.ToString(), "Priority", "2"));
                Assert.Equal("\"bad\"", page.Body);
                using (var db = new EvneNoEntities())
                    Assert.Equal(1, db.qmATR.Count(a => a.AutoTransferRuleID == id));
            });
        }

        /// <summary>
        /// Atrs with only a route ID, Priority left at 0, returns the steps of every priority; with
        /// Priority 2 it returns only that priority's steps.
        /// </summary>
        [Fact]
        public void AtrsListsTheStepsOfARouteOrOfOnePriority()
        {
            Run(() =>
            {
                int[] ids = MakeServices("List");
                int id = MakeRoute("List flow");
                AddStep(id, 1, ids);
                AddStep(id, 2, ids);
                var all = Site.Post<AutoTransferRouteController>(c => c.Atrs(new TransferDTO { Id = id }), "/AutoTransferRoute/Atrs", Site.Form("Id", id.ToString()));
                Assert.Contains("\"Priority\":1", all.Body);
                Assert.Contains("\"Priority\":2", all.Body);
                var second = Site.Post<AutoTransferRouteController>(c => c.Atrs(new TransferDTO { Id = id, Priority = 2 }), "/AutoTransferRoute/Atrs", Site.Form("Id", id.ToString(), "Priority", "2"));
                Assert.DoesNotContain("\"Priority\":1", second.Body);
                Assert.Contains("\"Priority\":2", second.Body);
            });
        }

        /// <summary>
        /// DeleteAssignment removes one step by its ATRID and answers the JSON string "true".
        /// </summary>
        [Fact]
        public void DeleteAssignmentRemovesOneStep()
        {
            Run(() =>
            {
                int[] ids = MakeServices("One");
                int id = MakeRoute("One flow");
                AddStep(id, 1, ids);
                int stepId;
                using (var db = new EvneNoEntities())
                    stepId = db.qmATR.Single(a => a.AutoTransferRuleID == id).ATRID;
                var page = Site.Post<AutoTransferRouteController>(c => c.DeleteAssignment(stepId), "/AutoTransferRoute/DeleteAssignment", Site.Form("id", stepId.ToString()));
                Assert.Equal("\"true\"", page.Body);
                using (var db = new EvneNoEntities())
                    Assert.Null(db.qmATR.Find(stepId));
            });
        }

        /// <summary>
        /// Deleting priority 2 from steps with priorities 1, 2, 2, 3 must remove both priority-2
        /// rows and renumber the last step from 3 to 2, leaving priorities 1 and 2.
        /// </summary>
        [Fact]
        public void DeletePriorityWithAssigmentMovesTheLaterStepsDown()
        {
            Run(() =>
            {
                int[] ids = MakeServices("Shift");
                int id = MakeRoute("Shift flow");
                AddStep(id, 1, ids);
                AddStep(id, 2, ids);
                AddStep(id, 2, ids);
                AddStep(id, 3, ids);
                var dto = new TransferDTO { Id = id, Priority = 2 };
                Site.Post<AutoTransferRouteController>(c => c.DeletePriorityWithAssigment(dto), "/AutoTransferRoute/DeletePriorityWithAssigment", Site.Form("Id", id.ToString(), "Priority", "2"));
                using (var db = new EvneNoEntities())
                    Assert.Equal(new[] { 1, 2 }, db.qmATR.Where(a => a.AutoTransferRuleID == id).Select(a => a.Priority).OrderBy(p => p).ToArray());
            });
        }

        /// <summary>
        /// Segments returns only the given service's segments: asking for the desk service yields
        /// "Seg open" but not the cash service's "Seg pay".
        /// </summary>
        [Fact]
        public void SegmentsAnswersTheSegmentsOfAService()
        {
            Run(() =>
            {
                int[] ids = MakeServices("Seg");
                var page = Site.Post<AutoTransferRouteController>(c => c.Segments(ids[0]), "/AutoTransferRoute/Segments", Site.Form("id", ids[0].ToString()));
                Assert.Contains("\"SegmentName\":\"Seg open\"", page.Body);
                Assert.DoesNotContain("Seg pay", page.Body);
            });
        }
    }
}
