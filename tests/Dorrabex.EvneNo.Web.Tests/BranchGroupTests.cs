/*
 * Checks the branch group pages against the database. One test walks a group through create, list,
 * edit and delete. The other replaces a group's member branches through AddBranch. Each test seeds
 * rows through its own EvneNoEntities context, drives the controller with the Site harness, then
 * reopens a context to verify rows and qmLog entries.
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
    public class BranchGroupTests : WebTest
    {
        /// <summary>
        /// Besides the round trip, delete must also remove the group's qmBranchGroupMatch rows; the
        /// match to branch 7 is written straight to the database after the rename to give it one.
        /// </summary>
        [Fact]
        public void GroupIsCreatedRenamedAndDeletedWithItsBranchMatches()
        {
            Run(() =>
            {
                Assert.Contains("name=\"GroupName\"", Site.Get<BranchGroupController>(c => c.CreateGroup(), "/BranchGroup/CreateGroup").Body);
                var group = new qmBranchGroup { GroupName = "Group before" };
                var page = Site.Post<BranchGroupController>(c => c.CreateGroup(group), "/BranchGroup/CreateGroup", Site.Form("GroupName", "Group before"));
                Assert.Equal("/BranchGroup/", page.Redirect);
                int groupId;
                using (var db = new EvneNoEntities())
                {
                    groupId = db.qmBranchGroup.Single(g => g.GroupName == "Group before").BranchGroupID;
                    Assert.Contains(db.qmLog.ToList(), log => log.TableName == "qmBranchGroup" && log.Action == "INSERT");
                }
                page = Site.Get<BranchGroupController>(c => c.Index(), "/BranchGroup/Index");
                Assert.Contains("<td>Group before</td>", page.Body);
                // The regex requires the delete form's first element, after only whitespace, to be
                // the anti-forgery token input.
                Assert.Matches("method=\"post\" action=\"/BranchGroup/DeleteGroup\"[^>]*>\\s*<input name=\"__RequestVerificationToken\"", page.Body);
                Assert.Contains("name=\"GroupName\" value=\"Group before\"",
                    Site.Get<BranchGroupController>(c => c.EditGroup(groupId), "/BranchGroup/EditGroup", "GroupID=" + groupId).Body);

                var form = Site.Form("GroupID", groupId.ToString(), "GroupName", "Group after");
                // The group's ID goes as a separate argument; the entity carries only the new
                // GroupName.
                Site.Post<BranchGroupController>(c => c.EditGroup(new qmBranchGroup { GroupName = "Group after" }, groupId), "/BranchGroup/EditGroup", form);
                using (var db = new EvneNoEntities())
                {
                    Assert.Equal("Group after", db.qmBranchGroup.Find(groupId).GroupName);
                    db.qmBranchGroupMatch.Add(new qmBranchGroupMatch { BranchGroupID = groupId, BranchID = 7 });
                    db.SaveChanges();
                }

                page = Site.Post<BranchGroupController>(c => c.DeleteGroup(groupId), "/BranchGroup/DeleteGroup", Site.Form("GroupID", groupId.ToString()));
                Assert.Equal("/BranchGroup/", page.Redirect);
                using (var db = new EvneNoEntities())
                {
                    Assert.Null(db.qmBranchGroup.Find(groupId));
                    Assert.False(db.qmBranchGroupMatch.Any(m => m.BranchGroupID == groupId));
                    Assert.Contains(db.qmLog.ToList(), log => log.TableName == "qmBranchGroup" && log.Action == "DELETE");
                }
            });
        }

        /// <summary>
        /// AddBranch replaces membership rather than adding to it: north starts as the only member
        /// and is shown ticked, and posting south and east must leave exactly those two, dropping
        /// north.
        /// </summary>
        [Fact]
        public void AddBranchReplacesTheGroupsBranchesWithTheTickedOnes()
        {
            Run(() =>
            {
                int groupId, north, south, east;
                using (var db = new EvneNoEntities())
                {
                    var group = new qmBranchGroup { GroupName = "Members group" };
                    var a = new qmBranch { BranchName = "Members north", CreationDate = DateTime.Now };
                    var b = new qmBranch { BranchName = "Members south", CreationDate = DateTime.Now };
                    var c = new qmBranch { BranchName = "Members east", CreationDate = DateTime.Now };
                    db.qmBranchGroup.Add(group);
                    db.qmBranch.Add(a);
                    db.qmBranch.Add(b);
                    db.qmBranch.Add(c);
                    db.SaveChanges();
                    groupId = group.BranchGroupID;
                    north = a.BranchID;
                    south = b.BranchID;
                    east = c.BranchID;
                    db.qmBranchGroupMatch.Add(new qmBranchGroupMatch { BranchGroupID = groupId, BranchID = north });
                    db.SaveChanges();
                }
                var page = Site.Get<BranchGroupController>(c => c.AddBranch(groupId), "/BranchGroup/AddBranch", "GroupID=" + groupId);
                Assert.Contains("value=\"" + north + "\" checked=\"checked\"", page.Body);
                Assert.Contains("value=\"" + south + "\" />", page.Body);
                Assert.Contains("name=\"GroupID\" value=\"" + groupId + "\"", page.Body);

                // Ticked checkboxes of one name arrive as one comma-separated value.
                var form = Site.Form("GroupID", groupId.ToString(), "BranchList", south.ToString(), "BranchList", east.ToString());
                page = Site.Post<BranchGroupController>(c => c.AddBranch(groupId, new FormCollection(form)), "/BranchGroup/AddBranch", form);
                Assert.Equal("/BranchGroup/", page.Redirect);
                using (var db = new EvneNoEntities())
                {
                    // Sorted by ID so the members compare as an ordered list with the expected
                    // array.
                    var members = db.qmBranchGroupMatch.Where(m => m.BranchGroupID == groupId).Select(m => m.BranchID).OrderBy(id => id).ToList();
                    Assert.Equal(new[] { south, east }, members);
                    Assert.Contains(db.qmLog.ToList(), log => log.TableName == "qmBranchGroupMatch" && log.Action == "INSERT");
                }
            });
        }
    }
}
