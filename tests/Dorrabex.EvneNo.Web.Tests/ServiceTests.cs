/*
 * Tests the service pages. Save creates a service when the posted ServiceID is 0 and updates the
 * existing row when given its key. A guarded delete previews and then removes the service with its
 * segments, tickets, appointments, limit rules and auto-transfer steps, leaving other services
 * alone. The tests hand Save a prebuilt view model, post a matching form, and read the rows and
 * qmLog entries back in a fresh context.
 */
using Dorrabex.EvneNo.Web.Controllers;
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.Tests.Harness;
using System;
using System.Linq;
using System.Web.Mvc;
using Xunit;

namespace Dorrabex.EvneNo.Web.Tests
{
    public class ServiceTests : WebTest
    {
        [Fact]
        public void SaveCreatesAServiceThenUpdatesIt()
        {
            Run(() =>
            {
                // The create page must render the Service.ServiceName field, matching the Service.
                // prefix of the posted form.
                Assert.Contains("name=\"Service.ServiceName\"", Site.Get<ServiceController>(c => c.CreateService(), "/Service/CreateService").Body);
                // Save receives this model directly, so its values decide what is stored; the form
                // mirrors them for the request.
                var model = new ServiceViewModel
                {
                    Service = new qmService { ServiceName = "Cash desk", ServicePrefix = "C", BranchID = 1, TicketStartNumber = 100,
                        WorkTimeStart = new TimeSpan(8, 30, 0), WorkTimeFinish = new TimeSpan(17, 0, 0) }
                };
                var form = Site.Form("Service.ServiceID", "0", "Service.ServiceName", "Cash desk", "Service.ServicePrefix", "C", "Service.BranchID", "1",
                    "Service.TicketStartNumber", "100", "Service.WorkTimeStart", "08:30:00", "Service.WorkTimeFinish", "17:00:00");
                var page = Site.Post<ServiceController>(c => c.Save(model), "/Service/Save", form);
                Assert.Equal("/Service", page.Redirect);
                int id;
                using (var db = new EvneNoEntities())
                {
                    var row = db.qmService.Single(s => s.ServiceName == "Cash desk");
                    id = row.ServiceID;
                    // Work times are TimeSpan values; 08:30:00 in the form corresponds to 8 hours
                    // 30 minutes.
                    Assert.Equal(new TimeSpan(8, 30, 0), row.WorkTimeStart);
                    Assert.Equal(100, row.TicketStartNumber);
                    Assert.Contains(db.qmLog.ToList(), log => log.TableName == "qmService" && log.Action == "INSERT");
                }
                Assert.Contains("<td>Cash desk</td>", Site.Get<ServiceController>(c => c.Index(), "/Service/Index").Body);
                // The edit page takes the key as an id query value, unlike the ServiceID used by
                // the delete pages.
                page = Site.Get<ServiceController>(c => c.EditService(id), "/Service/EditService", "id=" + id);
                // The stored start time is shown back in hh:mm:ss form, and the current name is
                // carried in OldServiceName.
                Assert.Contains("name=\"Service.WorkTimeStart\" value=\"08:30:00\"", page.Body);
                Assert.Contains("name=\"OldServiceName\" value=\"Cash desk\"", page.Body);

                // A non-zero ServiceID in the model makes Save update the existing row; the ticket
                // start and the start time change along with the name.
                var edited = new ServiceViewModel
                {
                    OldServiceName = "Cash desk",
                    Service = new qmService { ServiceID = id, ServiceName = "Cash and cheques", ServicePrefix = "C", BranchID = 1, TicketStartNumber = 200,
                        WorkTimeStart = new TimeSpan(9, 0, 0), WorkTimeFinish = new TimeSpan(17, 0, 0) }
                };
                // The form sends only the changed fields, while the model passed to Save holds
                // every field.
                form = Site.Form("Service.ServiceID", id.ToString(), "OldServiceName", "Cash desk", "Service.ServiceName", "Cash and cheques",
                    "Service.TicketStartNumber", "200", "Service.WorkTimeStart", "09:00:00");
                Assert.Equal("/Service", Site.Post<ServiceController>(c => c.Save(edited), "/Service/Save", form).Redirect);
                using (var db = new EvneNoEntities())
                {
                    var row = db.qmService.Find(id);
                    Assert.Equal("Cash and cheques", row.ServiceName);
                    Assert.Equal(200, row.TicketStartNumber);
                    Assert.Equal(new TimeSpan(9, 0, 0), row.WorkTimeStart);
                    Assert.Contains(db.qmLog.ToList(), log => log.TableName == "qmService" && log.Action == "UPDATE");
                }
            });
        }

        [Fact]
        public void DeleteServiceNeedsTheNumberThenRemovesItsSegmentsTicketsAndRules()
        {
            Run(() =>
            {
                int serviceId, otherServiceId, segmentId, ticketId;
                using (var db = new EvneNoEntities())
                {
                    var service = new qmService { ServiceName = "Doomed service" };
                    var other = new qmService { ServiceName = "Kept service" };
                    db.qmService.Add(service);
                    db.qmService.Add(other);
                    db.SaveChanges();
                    serviceId = service.ServiceID;
                    otherServiceId = other.ServiceID;
                    var segment = new qmSegment { SegmentName = "Doomed segment", ServiceID = serviceId };
                    db.qmSegment.Add(segment);
                    db.SaveChanges();
                    segmentId = segment.SegmentID;
                    // A ticket of the service is also one of its segment's, as is an auto-transfer step: each is listed and deleted once.
                    var ticket = new qmTicket { ServiceID = serviceId, SegmentID = segmentId, TicketNumber = 7, PrintTime = DateTime.Now };
                    db.qmTicket.Add(ticket);
                    // A ticket of the other service with SegmentID 0 must survive the delete; it
                    // is found by its number 8 at the end.
                    db.qmTicket.Add(new qmTicket { ServiceID = otherServiceId, SegmentID = 0, TicketNumber = 8, PrintTime = DateTime.Now });
                    db.qmAppointment.Add(new qmAppointment { ApointmentName = "Doomed schedule", ServiceID = serviceId, SegmentID = segmentId,
                        StartDate = DateTime.Today, EndDate = DateTime.Today, CheckInTime = DateTime.Today });
                    db.qmLimitRule.Add(new qmLimitRule { ServiceID = serviceId, BranchID = 1 });
                    // One step transfers into the doomed service and the other starts from it, so
                    // both directions count toward the 2 steps in the preview.
                    db.qmATR.Add(new qmATR { ServiceID = otherServiceId, TransferServiceID = serviceId });
                    db.qmATR.Add(new qmATR { ServiceID = serviceId, SegmentID = segmentId, TransferServiceID = otherServiceId });
                    db.SaveChanges();
                    ticketId = ticket.TicketID;
                    db.qmMainDisplayFlash.Add(new qmMainDisplayFlash { TicketID = ticketId });
                    db.qmTransfer.Add(new qmTransfer { TicketID = ticketId });
                    db.qmTransferService.Add(new qmTransferService { TicketID = ticketId });
                    db.SaveChanges();
                }

                var page = Site.Get<ServiceController>(c => c.PrepareDelete(serviceId), "/Service/PrepareDelete", "ServiceID=" + serviceId);
                Assert.Contains("<tr><td>Appointment schedules</td><td>1</td><td>Doomed schedule</td></tr>", page.Body);
                Assert.Contains("<tr><td>Segments</td><td>1</td><td>Doomed segment</td></tr>", page.Body);
                Assert.Contains("<tr><td>Auto-transfer steps</td><td>2</td><td></td></tr>", page.Body);
                // Only the doomed service's ticket is counted, not the other service's.
                Assert.Contains("<tr><td>Tickets</td><td>1</td><td></td></tr>", page.Body);

                // An empty txtNumber does not equal txtSecuru, so the service must stay.
                var wrong = Site.Form("txtServiceID", serviceId.ToString(), "txtSecuru", "2468", "txtNumber", "");
                Site.Post<ServiceController>(c => c.DeleteService(new FormCollection(wrong)), "/Service/DeleteService", wrong);
                using (var db = new EvneNoEntities())
                    Assert.NotNull(db.qmService.Find(serviceId));

                var right = Site.Form("txtServiceID", serviceId.ToString(), "txtSecuru", "2468", "txtNumber", "2468");
                page = Site.Post<ServiceController>(c => c.DeleteService(new FormCollection(right)), "/Service/DeleteService", right);
                Assert.Equal("/Service/", page.Redirect);
                using (var db = new EvneNoEntities())
                {
                    Assert.Null(db.qmService.Find(serviceId));
                    Assert.Null(db.qmSegment.Find(segmentId));
                    Assert.Null(db.qmTicket.Find(ticketId));
                    Assert.False(db.qmAppointment.Any(a => a.ServiceID == serviceId));
                    Assert.False(db.qmLimitRule.Any(l => l.ServiceID == serviceId));
                    // Steps are removed whether the service was their source or their transfer
                    // target.
                    Assert.False(db.qmATR.Any(a => a.ServiceID == serviceId || a.TransferServiceID == serviceId));
                    Assert.False(db.qmMainDisplayFlash.Any(f => f.TicketID == ticketId));
                    Assert.False(db.qmTransfer.Any(t => t.TicketID == ticketId));
                    Assert.False(db.qmTransferService.Any(t => t.TicketID == ticketId));
                    // The other service and its ticket remain, so the delete is limited to rows
                    // tied to the doomed service.
                    Assert.NotNull(db.qmService.Find(otherServiceId));
                    Assert.True(db.qmTicket.Any(t => t.TicketNumber == 8));
                    Assert.Contains(db.qmLog.ToList(), log => log.TableName == "qmService" && log.Action == "DELETE");
                }
            });
        }
    }
}
