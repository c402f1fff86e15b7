/*
 * Exercises the digital-signage schedule pages end to end. Each test seeds rows through its own
 * context and drives the controller through the Site harness inside Run. It then opens a fresh
 * context to check what the action stored. The first test runs create, list, edit form and edit
 * post in that order, carrying the new schedule's key from the create check into the later calls.
 * The second seeds a schedule with one signage link and checks that deleting the schedule leaves
 * neither the schedule nor the link.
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
    public class ScheduleDigitalSignageTests : WebTest
    {
        [Fact]
        public void ScheduleIsCreatedWithItsSignageListedAndEdited()
        {
            Run(() =>
            {
                // Keys are read back only after SaveChanges, because the generated identities are
                // assigned there and the later pages and forms are built from them.
                int morning, evening, lobby, hall;
                using (var db = new EvneNoEntities())
                {
                    var a = new qmScreenDesign { DesignName = "Morning board", DesignType = 2, CreationDate = DateTime.Now, LastEditDate = DateTime.Now };
                    var b = new qmScreenDesign { DesignName = "Evening board", DesignType = 2, CreationDate = DateTime.Now, LastEditDate = DateTime.Now };
                    var l = new qmDigitalSignage { DigitalSignageName = "Lobby sign" };
                    var h = new qmDigitalSignage { DigitalSignageName = "Hall sign" };
                    db.qmScreenDesign.Add(a);
                    db.qmScreenDesign.Add(b);
                    db.qmDigitalSignage.Add(l);
                    db.qmDigitalSignage.Add(h);
                    db.SaveChanges();
                    morning = a.ScreenDesignID;
                    evening = b.ScreenDesignID;
                    lobby = l.DigitalSignageID;
                    hall = h.DigitalSignageID;
                }
                // The create page must offer every design as an option and every sign as a
                // checkbox named data_DigitalSignage, so the posted form below can reuse those
                // exact keys.
                var body = Site.Get<ScheduleDigitalSignageController>(c => c.CreateSchedule(), "/ScheduleDigitalSignage/CreateSchedule").Body;
                Assert.Contains("<option value=\"" + evening + "\">Evening board</option>", body);
                Assert.Contains("name=\"data_DigitalSignage\" value=\"" + hall + "\"", body);

                // Create uses plain field names, while the edit post further down uses profile.
                // and txt prefixes; data_DigitalSignage repeats once per checked sign, giving two
                // links here.
                var form = Site.Form("ScheduleName", "Opening week", "StartDate", "2030-05-01 08:00", "EndDate", "2030-05-07 18:00",
                    "data_StartScreenDesignID", morning.ToString(), "data_EndScreenDesignID", evening.ToString(),
                    "data_DigitalSignage", lobby.ToString(), "data_DigitalSignage", hall.ToString());
                // The action receives the form twice, once bound to a qmScheduleDS and once as a
                // raw FormCollection; the create redirect has no trailing slash, unlike the edit
                // and delete redirects.
                var page = Site.Post<ScheduleDigitalSignageController>(c => c.CreateSchedule(Forms.Bind<qmScheduleDS>(form), new FormCollection(form)), "/ScheduleDigitalSignage/CreateSchedule", form);
                Assert.Equal("/ScheduleDigitalSignage", page.Redirect);
                int id;
                using (var db = new EvneNoEntities())
                {
                    var schedule = db.qmScheduleDS.Single(x => x.ScheduleName == "Opening week");
                    Assert.Equal(morning, schedule.StartScreenDesignID);
                    Assert.Equal(evening, schedule.EndScreenDesignID);
                    id = schedule.ScheduleDS;
                    // Sign keys are sorted before comparing, so the expected order lobby then hall
                    // holds only if the lobby row got the smaller identity in the single
                    // SaveChanges above.
                    var signs = db.qmDSSchedule.Where(x => x.ScheduleDSID == id).Select(x => x.DigitalSignageID).OrderBy(x => x).ToList();
                    Assert.Equal(new[] { lobby, hall }, signs);
                    Assert.True(db.qmLog.Any(x => x.Action == "INSERT" && x.TableName == "qmScheduleDS"));
                }

                // The list shows dates as yyyy-MM-dd HH:mm, and each row's delete is a POST form
                // carrying an anti-forgery token.
                body = Site.Get<ScheduleDigitalSignageController>(c => c.Index(), "/ScheduleDigitalSignage/Index").Body;
                Assert.Contains("<td>Opening week</td>", body);
                Assert.Contains("<td>2030-05-01 08:00</td>", body);
                Assert.Contains("<form method=\"post\" action=\"/ScheduleDigitalSignage/DeleteScheduleDigitalSignage\"", body);
                Assert.Contains("__RequestVerificationToken", body);

                // The edit page is addressed by a ScheduleID query value; it must echo the stored
                // name and end date and mark the hall sign as checked.
                body = Site.Get<ScheduleDigitalSignageController>(c => c.EditScheduleDigitalSignage(id), "/ScheduleDigitalSignage/EditScheduleDigitalSignage", "ScheduleID=" + id).Body;
                Assert.Contains("name=\"profile.ScheduleName\" value=\"Opening week\"", body);
                Assert.Contains("name=\"txtEndDate\" value=\"2030-05-07 18:00\"", body);
                Assert.Contains("name=\"data_DigitalSignage\" value=\"" + hall + "\" checked", body);

                // Only hall is sent as a sign, so the edit must drop the lobby link; the start and
                // end designs are swapped from the create.
                form = Site.Form("ScheduleID", id.ToString(), "profile.ScheduleName", "Second week", "txtStartDate", "2030-05-08 09:00", "txtEndDate", "2030-05-14 17:00",
                    "data_StartScreenDesignID", evening.ToString(), "data_EndScreenDesignID", morning.ToString(), "data_DigitalSignage", hall.ToString());
                page = Site.Post<ScheduleDigitalSignageController>(c => c.EditScheduleDigitalSignage(id, Forms.Bind<qmScheduleDS>(form), new FormCollection(form)), "/ScheduleDigitalSignage/EditScheduleDigitalSignage", form);
                Assert.Equal("/ScheduleDigitalSignage/", page.Redirect);
                using (var db = new EvneNoEntities())
                {
                    var schedule = db.qmScheduleDS.Find(id);
                    Assert.Equal("Second week", schedule.ScheduleName);
                    Assert.Equal(new DateTime(2030, 5, 8, 9, 0, 0), schedule.StartDate);
                    Assert.Equal(new DateTime(2030, 5, 14, 17, 0, 0), schedule.EndDate);
                    Assert.Equal(evening, schedule.StartScreenDesignID);
                    // Exactly one link remains, showing that the edit replaces the sign set rather
                    // than adding to it.
                    Assert.Equal(new[] { hall }, db.qmDSSchedule.Where(x => x.ScheduleDSID == id).Select(x => x.DigitalSignageID).ToList());
                    Assert.True(db.qmLog.Any(x => x.Action == "UPDATE" && x.TableName == "qmScheduleDS"));
                }
            });
        }

        [Fact]
        public void DeleteScheduleRemovesItsSignageLinks()
        {
            Run(() =>
            {
                int id;
                using (var db = new EvneNoEntities())
                {
                    var schedule = new qmScheduleDS { ScheduleName = "Doomed week", StartDate = DateTime.Now, EndDate = DateTime.Now };
                    db.qmScheduleDS.Add(schedule);
                    db.SaveChanges();
                    id = schedule.ScheduleDS;
                    // The link row needs the schedule's generated key, so it is added after the
                    // first SaveChanges.
                    db.qmDSSchedule.Add(new qmDSSchedule { ScheduleDSID = id, DigitalSignageID = 1 });
                    db.SaveChanges();
                }
                // Deleting is requested with a GET carrying ScheduleID, and the action answers
                // with a redirect to the list.
                var page = Site.Get<ScheduleDigitalSignageController>(c => c.DeleteScheduleDigitalSignage(id), "/ScheduleDigitalSignage/DeleteScheduleDigitalSignage", "ScheduleID=" + id);
                Assert.Equal("/ScheduleDigitalSignage/", page.Redirect);
                using (var db = new EvneNoEntities())
                {
                    Assert.Null(db.qmScheduleDS.Find(id));
                    Assert.False(db.qmDSSchedule.Any(x => x.ScheduleDSID == id));
                }
            });
        }
    }
}
