/*
 * Covers the trigger pages and their recipients. Triggers are made either through CreateTrigger or
 * directly by MakeTrigger, and recipients (qmTriggerCorrespond rows) through AddUser or
 * MakeRecipient. Each action's answer is checked in the page body and then again in a fresh
 * context. ChangeCheck turns a recipient's delivery channels on and off one kind at a time, while
 * RemoveUser and DeleteTrigger take rows away; inserts and deletes are expected in qmLog.
 */
using Dorrabex.EvneNo.Web.Controllers;
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.Tests.Harness;
using System;
using System.Linq;
using Xunit;

namespace Dorrabex.EvneNo.Web.Tests
{
    public class NotificationsTests : WebTest
    {
        /// <summary>
        /// Every trigger made here has the source "NoShow" and a message with markup. The open test
        /// expects that message encoded, and the edit test expects the source to survive.
        /// </summary>
        private static int MakeTrigger(string name)
        {
            using (var db = new EvneNoEntities())
            {
                var trigger = new qmTrigger { TriggerName = name, TriggerSource = "NoShow", TriggerMessage = "<b>Late</b>" };
                db.qmTrigger.Add(trigger);
                db.SaveChanges();
                return trigger.TriggerID;
            }
        }

        /// <summary>
        /// Adds user 1 as a recipient of the trigger with no channel set and returns the
        /// TriggerCorrespondID that SaveChanges generated.
        /// </summary>
        private static int MakeRecipient(int triggerId)
        {
            using (var db = new EvneNoEntities())
            {
                var tc = new qmTriggerCorrespond { TriggerID = triggerId, UserID = 1 };
                db.qmTriggerCorrespond.Add(tc);
                db.SaveChanges();
                return tc.TriggerCorrespondID;
            }
        }

        [Fact]
        public void CreateTriggerStoresItAndTheListShowsIt()
        {
            Run(() =>
            {
                var form = Site.Form("Title", "Long wait", "Src", "WaitTime > 10", "Msg", "<p>Queue is long</p>");
                // The action is called with the values directly, while the request carries them in
                // the Title, Src and Msg fields. "Rows saved: 1" reports the single saved trigger.
                var page = Site.Post<NotificationsController>(c => c.CreateTrigger("Long wait", "WaitTime > 10", "<p>Queue is long</p>"), "/Notifications/CreateTrigger", form);
                Assert.Contains("Rows saved: 1", page.Body);
                using (var db = new EvneNoEntities())
                {
                    var trigger = db.qmTrigger.Single(t => t.TriggerName == "Long wait");
                    Assert.Equal("<p>Queue is long</p>", trigger.TriggerMessage);
                    Assert.Equal("WaitTime > 10", trigger.TriggerSource);
                    Assert.Contains(db.qmLog.ToList(), l => l.Action == "INSERT" && l.TableName == "qmTrigger" && l.UserID == 1);
                }
                // The list page also carries the create form, which is why its Msg field is
                // checked below.
                page = Site.Get<NotificationsController>(c => c.Index(), "/Notifications/Index");
                Assert.Contains("<td>Long wait</td>", page.Body);
                Assert.Contains("name=\"Msg\"", page.Body);
            });
        }

        [Fact]
        public void OpenTriggerShowsItAndEditTriggerSavesIt()
        {
            Run(() =>
            {
                int id = MakeTrigger("Open trigger");
                var page = Site.Get<NotificationsController>(c => c.OpenTrigger(id), "/Notifications/OpenTrigger", "TriggerID=" + id);
                Assert.Contains("name=\"Title\" value=\"Open trigger\"", page.Body);
                // The stored message is shown HTML-encoded inside the textarea.
                Assert.Contains("&lt;b&gt;Late&lt;/b&gt;</textarea>", page.Body);

                // The edit form has no source field, and the saved trigger keeps "NoShow" as its
                // source.
                var form = Site.Form("TriggerID", id.ToString(), "Title", "Edited trigger", "Content", "<i>Very late</i>");
                page = Site.Post<NotificationsController>(c => c.EditTrigger("Edited trigger", "<i>Very late</i>", id), "/Notifications/EditTrigger", form);
                Assert.Contains("Rows saved: 1", page.Body);
                using (var db = new EvneNoEntities())
                {
                    var trigger = db.qmTrigger.Find(id);
                    Assert.Equal("Edited trigger", trigger.TriggerName);
                    Assert.Equal("<i>Very late</i>", trigger.TriggerMessage);
                    Assert.Equal("NoShow", trigger.TriggerSource);
                }
            });
        }

        [Fact]
        public void DeleteTriggerRemovesItAndGoesBackToTheList()
        {
            Run(() =>
            {
                int id = MakeTrigger("Deleted trigger");
                var page = Site.Get<NotificationsController>(c => c.DeleteTrigger(id), "/Notifications/DeleteTrigger", "TriggerID=" + id);
                Assert.Equal("/Notifications", page.Redirect);
                using (var db = new EvneNoEntities())
                {
                    Assert.Null(db.qmTrigger.Find(id));
                    Assert.Contains(db.qmLog.ToList(), l => l.Action == "DELETE" && l.TableName == "qmTrigger");
                }
            });
        }

        [Fact]
        public void AddUserMakesARecipientThatTheListShows()
        {
            Run(() =>
            {
                int id = MakeTrigger("Recipients trigger");
                // The new recipient must start with every channel off.
                var page = Site.Post<NotificationsController>(c => c.AddUser(id, 1), "/Notifications/AddUser", Site.Form("TriggerID", id.ToString(), "UserID", "1"));
                int tcId;
                using (var db = new EvneNoEntities())
                {
                    var tc = db.qmTriggerCorrespond.Single(x => x.TriggerID == id);
                    Assert.Equal(1, tc.UserID);
                    Assert.False(tc.SendMail || tc.SendSMS || tc.SendMobileNotification || tc.SendWebNotification);
                    tcId = tc.TriggerCorrespondID;
                    Assert.Contains(db.qmLog.ToList(), l => l.Action == "INSERT" && l.TableName == "qmTriggerCorrespond");
                }
                // The answer names the recipient by user 1's full name and the new
                // TriggerCorrespondID.
                Assert.Equal("Added Administrator (recipient " + tcId + ")", page.Body.Trim());

                page = Site.Get<NotificationsController>(c => c.Corresponds(id), "/Notifications/Corresponds", "TriggerID=" + id);
                Assert.Contains("Trigger: Recipients trigger", page.Body);
                Assert.Contains("<td>Administrator</td>", page.Body);
                // Each row wires its checkboxes to changeCheck with the channel and the
                // TriggerCorrespondID, the same id that ChangeCheck is posted with below.
                Assert.Contains("changeCheck('mail', " + tcId + ", this.checked)", page.Body);
                // The post of that page does nothing and shows it without data.
                page = Site.Post<NotificationsController>(c => c.Corresponds(new System.Web.Mvc.FormCollection(), id), "/Notifications/Corresponds", Site.Form("TriggerID", id.ToString()));
                Assert.Contains("No trigger selected.", page.Body);
            });
        }

        [Fact]
        public void ChangeCheckSetsTheChannelsOfARecipient()
        {
            Run(() =>
            {
                int tcId = MakeRecipient(MakeTrigger("Channels trigger"));
                // The TriggerID field carries the TriggerCorrespondID, not a trigger id. The
                // answer for the change is "1".
                var page = Site.Post<NotificationsController>(c => c.ChangeCheck("mail", tcId, "true"), "/Notifications/ChangeCheck",
                    Site.Form("CheckType", "mail", "TriggerID", tcId.ToString(), "IsChecked", "true"));
                Assert.Equal("1", page.Body.Trim());
                // The "notification" kind sets both SendMobileNotification and
                // SendWebNotification, while SendSMS stays off because no "sms" change is posted.
                Site.Post<NotificationsController>(c => c.ChangeCheck("notification", tcId, "true"), "/Notifications/ChangeCheck",
                    Site.Form("CheckType", "notification", "TriggerID", tcId.ToString(), "IsChecked", "true"));
                using (var db = new EvneNoEntities())
                {
                    var tc = db.qmTriggerCorrespond.Find(tcId);
                    Assert.True(tc.SendMail);
                    Assert.False(tc.SendSMS);
                    Assert.True(tc.SendMobileNotification && tc.SendWebNotification);
                }
                // Posting "false" for mail clears SendMail again.
                Site.Post<NotificationsController>(c => c.ChangeCheck("mail", tcId, "false"), "/Notifications/ChangeCheck",
                    Site.Form("CheckType", "mail", "TriggerID", tcId.ToString(), "IsChecked", "false"));
                using (var db = new EvneNoEntities())
                    Assert.False(db.qmTriggerCorrespond.Find(tcId).SendMail);
            });
        }

        [Fact]
        public void RemoveUserDeletesTheRecipient()
        {
            Run(() =>
            {
                int tcId = MakeRecipient(MakeTrigger("Removal trigger"));
                // RemoveUser also answers "1", and the row must be gone afterwards.
                var page = Site.Post<NotificationsController>(c => c.RemoveUser(tcId), "/Notifications/RemoveUser", Site.Form("TriggerCorrespondID", tcId.ToString()));
                Assert.Equal("1", page.Body.Trim());
                using (var db = new EvneNoEntities())
                    Assert.Null(db.qmTriggerCorrespond.Find(tcId));
            });
        }
    }
}
