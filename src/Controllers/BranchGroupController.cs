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
        using (var CTX = new EvneNoEntities())
        {
            List<qmBranchGroup> entity
                = new List<qmBranchGroup>();
            entity = CTX.qmBranchGroup
                .ToList();
            ViewBag.data = entity;
        }
        return View();
    }

    [IsLogged]
    public ActionResult AddBranch(int GroupID)
    {
        using (var CTX = new EvneNoEntities())
        {
            List<qmBranch> entity
                = new List<qmBranch>();

            entity = CTX.qmBranch
                .ToList();
            ViewBag.data = entity;
        }
        using (var CTX = new EvneNoEntities())
        {
            List<qmBranchGroupMatch> fetchItems
                = new List<qmBranchGroupMatch>();

            fetchItems = CTX.qmBranchGroupMatch
                .Where(x => x.BranchGroupID == GroupID)
                .ToList();
            ViewBag.dataitems = fetchItems;
        }
        ActionResult actionReturned = View();
        return actionReturned;
    }
    [IsLogged]
    [HttpPost]
    public ActionResult AddBranch
        (int GroupID, FormCollection collection)
    {
        using (var CTX = new EvneNoEntities())
        {
            List<qmBranchGroupMatch> fetchItems
                = new List<qmBranchGroupMatch>();
            fetchItems = CTX.qmBranchGroupMatch
                .Where(x => x.BranchGroupID == GroupID)
                .ToList();
            foreach (qmBranchGroupMatch dataitem in fetchItems)
            {
                CTX.qmBranchGroupMatch.Remove(dataitem);
            }
            CTX.SaveChanges();
        }
        string entitylist
            = collection.Get("BranchList");
        if (entitylist != null)
        {
            string[] lstEntity
                = entitylist.Split(new char[] { ',' },
                StringSplitOptions.RemoveEmptyEntries);
            foreach (string strEntity in lstEntity)
            {
                int entity
                    = Convert.ToInt32(strEntity.ToString());

                using (var db = new EvneNoEntities())
                {
                    qmBranchGroupMatch objBranch
                        = new qmBranchGroupMatch();
                    objBranch.BranchGroupID = GroupID;
                    objBranch.BranchID = entity;

                    db.qmBranchGroupMatch.Add(objBranch);
                    db.SaveChanges();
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
        ActionResult RDT
            = RedirectToAction("/");
        return RDT;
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
        using (var CTX = new EvneNoEntities())
        {
            CTX.qmBranchGroup.Add(formitem);
            CTX.SaveChanges();
            qmLog objLog = new qmLog()
            {
                Action = "INSERT",
                ActionDate = DateTime.Now,
                TableName = "qmBranchGroup",
                UserID = Convert.ToInt32(Session["MagicUser"])
            };
            CTX.qmLog.Add(objLog);
            CTX.SaveChanges();
        }
        return RedirectToAction("/");
    }

    [IsLogged]
    public ActionResult EditGroup(int GroupID)
    {
        using (var CTX = new EvneNoEntities())
        {
            qmBranchGroup fetchItem
                = CTX.qmBranchGroup.Find(GroupID);
            ViewBag.data = fetchItem;
        }
        return View();
    }
    [IsLogged]
    [HttpPost]
    public ActionResult EditGroup
        (qmBranchGroup group, int GroupID)
    {
        using (var CTX = new EvneNoEntities())
        {
            qmBranchGroup fetchItem
                = CTX.qmBranchGroup.Find(GroupID);
            fetchItem.GroupName = group.GroupName;
            _ = CTX.Entry(fetchItem).State = System.Data
                .Entity.EntityState.Modified;
            CTX.SaveChanges();
            qmLog objLog = new qmLog()
            {
                Action = "UPDATE",
                ActionDate = DateTime.Now,
                TableName = "qmBranchGroup",
                UserID = Convert.ToInt32(Session["MagicUser"])
            };
            CTX.qmLog.Add(objLog);
            CTX.SaveChanges();
        }
        return RedirectToAction("/");
    }

    [IsLogged]
    [HttpPost]
    [ValidateAntiForgeryToken]
    public ActionResult DeleteGroup(int GroupID)
    {
        using (var CTX = new EvneNoEntities())
        {
            List<qmBranchGroupMatch> fetchItems
                = CTX.qmBranchGroupMatch
                .Where(x => x.BranchGroupID == GroupID)
                .ToList();
            foreach (qmBranchGroupMatch dataitem in fetchItems)
            {
                CTX.qmBranchGroupMatch.Remove(dataitem);
            }
            CTX.SaveChanges();
            qmBranchGroup fetchItem = new qmBranchGroup();
            fetchItem = CTX.qmBranchGroup.Find(GroupID);
            _ = CTX.qmBranchGroup.Remove(fetchItem);
            _ = CTX.Entry(fetchItem).State = System
                .Data.Entity.EntityState.Deleted;
            CTX.SaveChanges();

            qmLog objLog = new qmLog()
            {
                Action = "DELETE",
                ActionDate = DateTime.Now,
                TableName = "qmBranchGroup",
                UserID = Convert.ToInt32(Session["MagicUser"])
            };
            CTX.qmLog.Add(objLog);
            CTX.SaveChanges();
        }
        ActionResult RDT
            = RedirectToAction("/");
        return RDT;
    }
}
}
