/*
 * Manages notification triggers and the users linked to each one through qmTriggerCorrespond rows,
 * each carrying four delivery flags. Every action requires IsLogged, opens its own EvneNoEntities
 * context in a using block, and hands its results to the view through ViewBag. Every write except
 * ChangeCheck saves the change first, then adds a qmLog row with the acting user from
 * Session["MagicUser"] and saves again, so the log entry is a second, separate save. AddUser
 * creates a link with all flags off, and ChangeCheck later switches them.
 */
using Dorrabex.EvneNo.Web.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
namespace Dorrabex.EvneNo.Web.Controllers
{
    
    public class NotificationsController : Controller
    {
        // GET: Notifications
        [IsLogged]
        public ActionResult Index()
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // ToList runs each query while the context is still open, so the view reads
                // in-memory lists after the context is disposed; each list holds the whole table.
                List<qmTrigger> Triggers = db.qmTrigger.ToList();
                List<qmBranch> Branches = db.qmBranch.ToList();
                List<qmSegment> Segments = db.qmSegment.ToList();
                List<qmService> Services = db.qmService.ToList();
                List<qmCustomer> Customers = db.qmCustomer.ToList();
                List<qmStatus> Statuses = db.qmStatus.ToList();
                List<qmTerminal> Terminals = db.qmTerminal.ToList();
                ViewBag.Triggers = Triggers;
                ViewBag.Branches = Branches;
                ViewBag.Segments = Segments;
                ViewBag.Services = Services;
                ViewBag.Customers = Customers;
                ViewBag.Statuses = Statuses;
                ViewBag.Terminals = Terminals;
            }
            return View();
        }

        [IsLogged]
        public ActionResult OpenTrigger(int TriggerID)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // FirstOrDefault yields null when no trigger has this ID, and the view then
                // receives a null Trigger.
                qmTrigger Trigger = db.qmTrigger.Where(x => x.TriggerID == TriggerID).FirstOrDefault();
                ViewBag.Trigger = Trigger;
            }
            return View();
        }

        [IsLogged]
        [HttpPost]
        [ValidateInput(false)]
        public ActionResult CreateTrigger(string Title,string Src,string Msg)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // ValidateInput(false) lets the posted fields carry markup without request
                // validation rejecting them; Src is set here but EditTrigger never changes it.
                qmTrigger trigger = new qmTrigger() { TriggerMessage = Msg, TriggerName = Title, TriggerSource = Src };
                db.qmTrigger.Add(trigger);
                // Add already marks the entity as Added, so this assignment leaves the state
                // unchanged.
                db.Entry(trigger).State = System.Data.Entity.EntityState.Added;
                   // result is the number of entries written by this first save, 1 for the single
                   // new trigger; the count from the log save is not kept.
                   int result =  db.SaveChanges();
                // Convert.ToInt32 turns a missing session value (null) into 0, so the log row then
                // records user 0.
                db.qmLog.Add(new qmLog() { Action = "INSERT", ActionDate = DateTime.Now, TableName = "qmTrigger", UserID = Convert.ToInt32(Session["MagicUser"]) });
                          db.SaveChanges();
                ViewBag.result = result;
            }
            return View();
        }
        [IsLogged]
        public ActionResult DeleteTrigger(int TriggerID)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // Find returns null when no row has this key, and Remove then throws before
                // anything is saved.
                qmTrigger trigger = db.qmTrigger.Find(TriggerID);
                db.qmTrigger.Remove(trigger);
                db.Entry(trigger).State = System.Data.Entity.EntityState.Deleted;
                int result = db.SaveChanges();
                db.qmLog.Add(new qmLog() { Action = "DELETE", ActionDate = DateTime.Now, TableName = "qmTrigger", UserID = Convert.ToInt32(Session["MagicUser"]) });
                db.SaveChanges();
                ViewBag.result = result;
                // Only a count of exactly 1 redirects; any other count renders the DeleteTrigger
                // view with result in ViewBag.
                if(result == 1)
                {
                    return RedirectToAction("");
                }
            }
            return View();
        }

        [IsLogged]
        public ActionResult Corresponds(int TriggerID)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                qmTrigger Trigger = db.qmTrigger.Where(x => x.TriggerID == TriggerID).FirstOrDefault();
                // Only the links for this trigger are loaded, while Users holds every user, so the
                // view can offer users to add.
                List<qmTriggerCorrespond> Corresponds = db.qmTriggerCorrespond.Where(x => x.TriggerID == TriggerID).ToList();
                List<qmUser> Users = db.qmUser.ToList();
                ViewBag.Corresponds = Corresponds;
                ViewBag.Users = Users;
                ViewBag.Trigger = Trigger;
            }
            return View();
        }
        [IsLogged]
        [HttpPost]
        public ActionResult Corresponds(FormCollection form,int TriggerID)
            { 
            return View();
                }

        [IsLogged]
        [HttpPost]
        public ActionResult AddUser(int TriggerID,int UserID)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // All four delivery flags start false; ChangeCheck turns them on one group at a
                // time.
                qmTriggerCorrespond correspond = new qmTriggerCorrespond() { UserID=UserID, TriggerID = TriggerID,SendMail = false,SendMobileNotification = false,SendSMS = false, SendWebNotification = false };
                // The user is loaded only so the view can show who was added; it is null when the
                // ID has no row.
                qmUser user = db.qmUser.Find(UserID);
                db.qmTriggerCorrespond.Add(correspond);
                db.Entry(correspond).State = System.Data.Entity.EntityState.Added;
                db.SaveChanges();
                db.qmLog.Add(new qmLog() { Action = "INSERT", ActionDate = DateTime.Now, TableName = "qmTriggerCorrespond", UserID = Convert.ToInt32(Session["MagicUser"]) });
                db.SaveChanges();
                // Unlike the other actions, result here is the link entity itself rather than a
                // count of saved rows.
                ViewBag.result = correspond;
                ViewBag.user = user;
            }
            return View();
        }
        [IsLogged]
        [HttpPost]
        public ActionResult RemoveUser(int TriggerCorrespondID)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                qmTriggerCorrespond correspond = db.qmTriggerCorrespond.Find(TriggerCorrespondID);
                db.qmTriggerCorrespond.Remove(correspond);
                db.Entry(correspond).State = System.Data.Entity.EntityState.Deleted;
                int result = db.SaveChanges();
                db.qmLog.Add(new qmLog() { Action = "DELETE", ActionDate = DateTime.Now, TableName = "qmTriggerCorrespond", UserID = Convert.ToInt32(Session["MagicUser"]) });
                db.SaveChanges();
                ViewBag.result = result;
            }
            return View();
        }
        [IsLogged]
        [HttpPost]
        [ValidateInput(false)]
        public ActionResult EditTrigger(string Title,string Content,int TriggerID)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // A missing ID makes Find return null, so the next line throws a
                // NullReferenceException.
                qmTrigger trigger = db.qmTrigger.Find(TriggerID);
                trigger.TriggerName = Title;
                trigger.TriggerMessage = Content;
                // Marking the entity Modified updates all of its columns, not only the two changed
                // here.
                db.Entry(trigger).State = System.Data.Entity.EntityState.Modified;
                int result = db.SaveChanges();
                db.qmLog.Add(new qmLog() { Action = "UPDATE", ActionDate = DateTime.Now, TableName = "qmTrigger", UserID = Convert.ToInt32(Session["MagicUser"]) });
                db.SaveChanges();
                ViewBag.result = result;
            }
            return View();
        }
        [HttpPost]
        [IsLogged]
        public ActionResult ChangeCheck(string CheckType,int TriggerID,string IsChecked)
        {
            
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // Although named TriggerID, this value is used as the qmTriggerCorrespond key, so
                // callers must send a link ID, not a trigger ID.
                qmTriggerCorrespond correspond = db.qmTriggerCorrespond.Find(TriggerID);
                // "notification" sets the mobile and web flags together; an unknown CheckType
                // changes nothing but still reaches the save below.
                switch (CheckType)
                {
                    case "mail":
                        // Only the exact string "true" sets the flag; "True", "1" or null all
                        // clear it, for example IsChecked = "True" turns SendMail off.
                        if(IsChecked == "true")
                        {
                            correspond.SendMail = true;
                        }
                        else
                        {
                            correspond.SendMail = false;
                        }
                        break;
                    case "sms":
                        if (IsChecked == "true")
                        {
                            correspond.SendSMS = true;
                        }
                        else
                        {
                            correspond.SendSMS = false;
                        }
                        break;
                    case "notification":
                        if (IsChecked == "true")
                        {
                            correspond.SendMobileNotification = true;
                            correspond.SendWebNotification = true;
                        }
                        else
                        {
                            correspond.SendMobileNotification = false;
                            correspond.SendWebNotification = false;
                        }
                        break;
                    default:
                        break;
                }
                // No qmLog row is written for this change, unlike the other writes in this
                // controller.
                db.Entry(correspond).State = System.Data.Entity.EntityState.Modified;
                int result = db.SaveChanges();
                ViewBag.result = result;
            }
            return View();

        }
    }
}
