/*
 * Tests the segment pages: create and edit with a chosen service and auto-transfer route, plus a
 * guarded delete. The delete first previews dependent rows, then removes the segment with its
 * appointments, auto-transfer steps, tickets and ticket-linked rows. Each test seeds through its
 * own context and drives the controller through the Site harness inside Run. It then checks
 * results and qmLog entries in a fresh context. The delete proceeds only when the typed number
 * equals the displayed security number, so the test posts a mismatch first and checks that nothing
 * was removed.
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
    public class SegmentTests : WebTest
    {
        [Fact]
        public void SegmentIsCreatedWithItsServiceAndRouteThenEdited()
        {
            Run(() =>
            {
                // Two services are created so the edit can move the segment to the second one and
                // prove that ServiceID changed.
                int serviceId, otherServiceId, ruleId;
                using (var db = new EvneNoEntities())
                {
                    var service = new qmService { ServiceName = "Segment service" };
                    var other = new qmService { ServiceName = "Segment other service" };
                    var rule = new qmAutoTransferRule { AutoTransferName = "Segment route" };
                    db.qmService.Add(service);
                    db.qmService.Add(other);
                    db.qmAutoTransferRule.Add(rule);
                    db.SaveChanges();
                    serviceId = service.ServiceID;
                    otherServiceId = other.ServiceID;
                    ruleId = rule.AutoTransferRuleID;
                }
                var page = Site.Get<SegmentController>(c => c.CreateSegment(), "/Segment/CreateSegment");
                Assert.Contains("<option value=\"" + serviceId + "\">Segment service</option>", page.Body);
                Assert.Contains("<option value=\"" + ruleId + "\">Segment route</option>", page.Body);

                // The segment model is built by hand and passed to the action, while ServiceID and
                // ATRID travel only in the form collection; the stored row must take both from
                // there.
                var segment = new qmSegment { SegmentName = "Gold", SegmentPrefix = "G", TicketStartNumber = 1, TicketFinishNumber = 99, SegmentPriority = 2 };
                var form = Site.Form("SegmentName", "Gold", "SegmentPrefix", "G", "TicketStartNumber", "1", "TicketFinishNumber", "99",
                    "SegmentPriority", "2", "ServiceID", serviceId.ToString(), "ATRID", ruleId.ToString());
                page = Site.Post<SegmentController>(c => c.CreateSegment(segment, new FormCollection(form)), "/Segment/CreateSegment", form);
                // Create redirects to /Segment/ with a trailing slash, while edit redirects to
                // /Segment without one; the assertions pin each exactly.
                Assert.Equal("/Segment/", page.Redirect);
                int segmentId;
                using (var db = new EvneNoEntities())
                {
                    var row = db.qmSegment.Single(s => s.SegmentName == "Gold");
                    segmentId = row.SegmentID;
                    Assert.Equal(serviceId, row.ServiceID);
                    Assert.Equal(ruleId, row.ATRID);
                    Assert.Equal(99, row.TicketFinishNumber);
                    Assert.Equal(2, row.SegmentPriority);
                    Assert.Contains(db.qmLog.ToList(), log => log.TableName == "qmSegment" && log.Action == "INSERT");
                }
                // The regex allows whitespace between cells and checks that the list shows the
                // service's name, not its key, next to the segment.
                Assert.Matches(@"<td>Gold</td>\s*<td>Segment service</td>", Site.Get<SegmentController>(c => c.Index(), "/Segment/Index").Body);

                page = Site.Get<SegmentController>(c => c.EditSegment(segmentId), "/Segment/EditSegment", "SegmentID=" + segmentId);
                Assert.Contains("name=\"data.SegmentName\" value=\"Gold\"", page.Body);
                // The saved route must come back pre-selected in the edit drop-down.
                Assert.Contains("<option value=\"" + ruleId + "\" selected=\"selected\">Segment route</option>", page.Body);

                // Edit fields carry the data. prefix while ServiceID and ATRID do not; ATRID is
                // posted empty.
                form = Site.Form("data.SegmentID", segmentId.ToString(), "data.SegmentName", "Platinum", "data.SegmentPrefix", "P",
                    "data.TicketStartNumber", "100", "data.TicketFinishNumber", "199", "data.SegmentPriority", "5",
                    "ServiceID", otherServiceId.ToString(), "ATRID", "");
                // Unlike create, the edit action receives only the form collection, so every value
                // is read from it.
                page = Site.Post<SegmentController>(c => c.EditSegment(new FormCollection(form)), "/Segment/EditSegment", form);
                Assert.Equal("/Segment", page.Redirect);
                using (var db = new EvneNoEntities())
                {
                    var row = db.qmSegment.Find(segmentId);
                    Assert.Equal("Platinum", row.SegmentName);
                    Assert.Equal("P", row.SegmentPrefix);
                    Assert.Equal(100, row.TicketStartNumber);
                    Assert.Equal(199, row.TicketFinishNumber);
                    Assert.Equal(5, row.SegmentPriority);
                    Assert.Equal(otherServiceId, row.ServiceID);
                    // An empty ATRID clears the route to null instead of keeping the old one.
                    Assert.Null(row.ATRID);
                    Assert.Contains(db.qmLog.ToList(), log => log.TableName == "qmSegment" && log.Action == "UPDATE");
                }
            });
        }

        [Fact]
        public void DeleteSegmentNeedsTheNumberThenRemovesItsSchedulesRoutesAndTickets()
        {
            Run(() =>
            {
                int segmentId, ticketId;
                using (var db = new EvneNoEntities())
                {
                    var segment = new qmSegment { SegmentName = "Doomed segment", ServiceID = 1 };
                    db.qmSegment.Add(segment);
                    db.SaveChanges();
                    segmentId = segment.SegmentID;
                    var ticket = new qmTicket { ServiceID = 1, SegmentID = segmentId, TicketNumber = 31, PrintTime = DateTime.Now };
                    db.qmTicket.Add(ticket);
                    db.qmAppointment.Add(new qmAppointment { ApointmentName = "Doomed slots", ServiceID = 1, SegmentID = segmentId,
                        StartDate = DateTime.Today, EndDate = DateTime.Today, CheckInTime = DateTime.Today });
                    // One step starts from the segment and the other transfers into it, so the
                    // preview must count both directions, giving 2.
                    db.qmATR.Add(new qmATR { SegmentID = segmentId, ServiceID = 1, TransferServiceID = 1, TransferSegmentID = 0 });
                    db.qmATR.Add(new qmATR { SegmentID = 0, ServiceID = 1, TransferServiceID = 1, TransferSegmentID = segmentId });
                    db.SaveChanges();
                    ticketId = ticket.TicketID;
                    // These rows hang off the ticket key, which exists only after the previous
                    // SaveChanges.
                    db.qmMainDisplayFlash.Add(new qmMainDisplayFlash { TicketID = ticketId });
                    db.qmTransfer.Add(new qmTransfer { TicketID = ticketId });
                    db.qmTransferService.Add(new qmTransferService { TicketID = ticketId });
                    db.SaveChanges();
                }
                var page = Site.Get<SegmentController>(c => c.PrepareDelete(segmentId), "/Segment/PrepareDelete", "SegmentID=" + segmentId);
                // The preview lists appointment names but leaves the name cell empty for steps and
                // tickets.
                Assert.Contains("<tr><td>Appointment schedules</td><td>1</td><td>Doomed slots</td></tr>", page.Body);
                Assert.Contains("<tr><td>Auto-transfer steps</td><td>2</td><td></td></tr>", page.Body);
                Assert.Contains("<tr><td>Tickets</td><td>1</td><td></td></tr>", page.Body);

                // txtNumber differs from txtSecuru, so the delete must be refused and the segment
                // kept; the response itself is not examined.
                var wrong = Site.Form("txtSegmentID", segmentId.ToString(), "txtSecuru", "1357", "txtNumber", "7531");
                Site.Post<SegmentController>(c => c.DeleteSegment(new FormCollection(wrong)), "/Segment/DeleteSegment", wrong);
                using (var db = new EvneNoEntities())
                    Assert.NotNull(db.qmSegment.Find(segmentId));

                // With the typed number equal to the security number, the delete proceeds and
                // redirects to the list.
                var right = Site.Form("txtSegmentID", segmentId.ToString(), "txtSecuru", "1357", "txtNumber", "1357");
                page = Site.Post<SegmentController>(c => c.DeleteSegment(new FormCollection(right)), "/Segment/DeleteSegment", right);
                Assert.Equal("/Segment/", page.Redirect);
                using (var db = new EvneNoEntities())
                {
                    Assert.Null(db.qmSegment.Find(segmentId));
                    Assert.Null(db.qmTicket.Find(ticketId));
                    Assert.False(db.qmAppointment.Any(a => a.SegmentID == segmentId));
                    // Steps are gone whether the segment was their source or their transfer
                    // target.
                    Assert.False(db.qmATR.Any(a => a.SegmentID == segmentId || a.TransferSegmentID == segmentId));
                    // Display flashes, transfers and transfer services of the segment's ticket are
                    // removed too, so no row keeps the deleted ticket key.
                    Assert.False(db.qmMainDisplayFlash.Any(f => f.TicketID == ticketId));
                    Assert.False(db.qmTransfer.Any(t => t.TicketID == ticketId));
                    Assert.False(db.qmTransferService.Any(t => t.TicketID == ticketId));
                    Assert.Contains(db.qmLog.ToList(), log => log.TableName == "qmSegment" && log.Action == "DELETE");
                }
            });
        }
    }
}
