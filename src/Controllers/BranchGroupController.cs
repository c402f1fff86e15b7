/*
 * Manages branch groups and which branches belong to them, using Entity Framework to list, create,
 * rename and delete qmBranchGroup rows and to replace a group's qmBranchGroupMatch rows. Each
 * write action saves its change first. It then adds a qmLog row with the action, table name,
 * current time and the user ID read from Session["MagicUser"]. The AddBranch GET puts every branch
 * in ViewBag.data and the group's current matches in ViewBag.dataitems, and the AddBranch POST
 * replaces that membership as a whole from a comma-separated form field.
 */
using Dorrabex.EvneNo.Web.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Dorrabex.EvneNo.Web.Controllers
{
public class BranchGroupController : Controller
{
    [IsLogged]
    public ActionResult Index()
    {
        using (var db = new EvneNoEntities())
        {
            List<qmBranchGroup> groups
                = new List<qmBranchGroup>();
            // ToList loads the groups before the context is disposed at the end of the using
            // block, so the view gets a loaded list.
            groups = db.qmBranchGroup
                .ToList();
            ViewBag.data = groups;
        }
        return View();
    }

    [IsLogged]
    public ActionResult AddBranch(int GroupID)
    {
        using (var db = new EvneNoEntities())
        {
            List<qmBranch> branches
                = new List<qmBranch>();

            branches = db.qmBranch
                .ToList();
            ViewBag.data = branches;
        }
        // A second context loads only the matches for GroupID, so the view receives both the full
        // branch list and the group's current membership.
        using (var db = new EvneNoEntities())
        {
            List<qmBranchGroupMatch> fetchItems
                = new List<qmBranchGroupMatch>();

            fetchItems = db.qmBranchGroupMatch
                .Where(x => x.BranchGroupID == GroupID)
                .ToList();
            ViewBag.dataitems = fetchItems;
        }
        return View();
    }
    [IsLogged]
    [HttpPost]
    public ActionResult AddBranch
        (int GroupID, FormCollection collection)
    {
        // Every existing match for the group is deleted and committed before any new row is added,
        // so the posted list fully replaces the old membership; a missing BranchList field leaves
        // the group with no branches.
        using (var db = new EvneNoEntities())
        {
            List<qmBranchGroupMatch> fetchItems
                = new List<qmBranchGroupMatch>();
            fetchItems = db.qmBranchGroupMatch
                .Where(x => x.BranchGroupID == GroupID)
                .ToList();
            foreach (qmBranchGroupMatch dataitem in fetchItems)
            {
                db.qmBranchGroupMatch.Remove(dataitem);
            }
            db.SaveChanges();
        }
        string branchList
            = collection.Get("BranchList");
        if (branchList != null)
        {
            // Example: "3,,7" splits to "3" and "7" because empty entries are dropped, which gives
            // two match rows and two log rows.
            string[] branchIds
                = branchList.Split(new char[] { ',' },
                StringSplitOptions.RemoveEmptyEntries);
            foreach (string branchIdText in branchIds)
            {
                // A non-numeric entry makes Convert.ToInt32 throw a FormatException; by then the
                // old matches are already deleted and the earlier entries already inserted.
                int branchId
                    = Convert.ToInt32(branchIdText);

                // Each branch gets its own context and two SaveChanges calls, one for the match
                // row and one for its log row.
                using (var db = new EvneNoEntities())
                {
                    qmBranchGroupMatch objBranch
                        = new qmBranchGroupMatch();
                    objBranch.BranchGroupID = GroupID;
                    objBranch.BranchID = branchId;

                    db.qmBranchGroupMatch.Add(objBranch);
                    db.SaveChanges();
                    // Convert.ToInt32 turns a null Session value into 0, so without a logged user
                    // ID the log row records user 0 instead of throwing.
                    qmLog objLog = new qmLog()
                    {
                        Action = "INSERT",
                        ActionDate = DateTime.Now,
                        TableName = "qmBranchGroupMatch",
                        UserID = Convert.ToInt32
                            (Session["MagicUser"])
                    };
                    db.qmLog.Add(objLog);
                    db.SaveChanges();
                }
            }
        }
        return RedirectToAction("/");
    }

    [IsLogged]
    public ActionResult CreateGroup()
    {
        return View();
    }
    [IsLogged]
    [HttpPost]
    public ActionResult CreateGroup(qmBranchGroup formitem)
    {
        using (var db = new EvneNoEntities())
        {
            db.qmBranchGroup.Add(formitem);
            db.SaveChanges();
            qmLog objLog = new qmLog()
            {
                Action = "INSERT",
                ActionDate = DateTime.Now,
                TableName = "qmBranchGroup",
                UserID = Convert.ToInt32(Session["MagicUser"])
            };
            db.qmLog.Add(objLog);
            db.SaveChanges();
        }
        return RedirectToAction("/");
    }

    [IsLogged]
    public ActionResult EditGroup(int GroupID)
    {
        using (var db = new EvneNoEntities())
        {
            qmBranchGroup fetchItem
                = db.qmBranchGroup.Find(GroupID);
            ViewBag.data = fetchItem;
        }
        return View();
    }
    [IsLogged]
    [HttpPost]
    public ActionResult EditGroup
        (qmBranchGroup group, int GroupID)
    {
        using (var db = new EvneNoEntities())
        {
            // Only GroupName is copied from the posted group; marking the tracked entity Modified
            // makes Entity Framework write all its columns, the others with the values just
            // loaded.
            qmBranchGroup fetchItem
                = db.qmBranchGroup.Find(GroupID);
            fetchItem.GroupName = group.GroupName;
            db.Entry(fetchItem).State = System.Data
                .Entity.EntityState.Modified;
            db.SaveChanges();
            qmLog objLog = new qmLog()
            {
                Action = "UPDATE",
                ActionDate = DateTime.Now,
                TableName = "qmBranchGroup",
                UserID = Convert.ToInt32(Session["MagicUser"])
            };
            db.qmLog.Add(objLog);
            db.SaveChanges();
        }
        return RedirectToAction("/");
    }

    [IsLogged]
    [HttpPost]
    [ValidateAntiForgeryToken]
    public ActionResult DeleteGroup(int GroupID)
    {
        using (var db = new EvneNoEntities())
        {
            // Matches are removed and saved before the group row, so no qmBranchGroupMatch row
            // still refers to GroupID when the group itself is deleted.
            List<qmBranchGroupMatch> fetchItems
                = db.qmBranchGroupMatch
                .Where(x => x.BranchGroupID == GroupID)
                .ToList();
            foreach (qmBranchGroupMatch dataitem in fetchItems)
            {
                db.qmBranchGroupMatch.Remove(dataitem);
            }
            db.SaveChanges();
            qmBranchGroup fetchItem = new qmBranchGroup();
            fetchItem = db.qmBranchGroup.Find(GroupID);
            db.qmBranchGroup.Remove(fetchItem);
            db.Entry(fetchItem).State = System
                .Data.Entity.EntityState.Deleted;
            db.SaveChanges();

            qmLog objLog = new qmLog()
            {
                Action = "DELETE",
                ActionDate = DateTime.Now,
                TableName = "qmBranchGroup",
                UserID = Convert.ToInt32(Session["MagicUser"])
            };
            db.qmLog.Add(objLog);
            db.SaveChanges();
        }
        return RedirectToAction("/");
    }
}
}
