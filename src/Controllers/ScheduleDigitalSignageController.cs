/*
 * Manages signage schedules through an MVC controller that opens a new Entity Framework context in
 * each action. Each schedule has a start and an end screen design and a date range. It is linked
 * to digital signage units through qmDSSchedule rows. The create and edit posts save the schedule,
 * then a qmLog row, then rebuild the links from a comma-separated form field, while delete removes
 * the links before the schedule. Every action requires IsLogged, and the GET actions pass lists to
 * their views through ViewBag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Dorrabex.EvneNo.Web.Models;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public class ScheduleDigitalSignageController : Controller
    {
        #region Schedule

        [IsLogged]
        public ActionResult Index()
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // ToList runs the query while the context is still open, so the view gets loaded
                // entities after the using block disposes the context.
                var schedules = db.qmScheduleDS.ToList();
                ViewBag.data = schedules;
            }
            return View();
        }

        [IsLogged]
        public ActionResult CreateSchedule()
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {

                // Both lists fill the form's choices for the start and end designs and for the
                // signage units.
                var designs = db.qmScreenDesign.ToList();
                var signages = db.qmDigitalSignage.ToList();
                ViewBag.signages = signages;
                ViewBag.designs = designs;
            }
            return View();
        }

        [IsLogged]
        [HttpPost]
        public ActionResult CreateSchedule(qmScheduleDS schedule, FormCollection collection)
        {
            // The design ids come from raw form fields rather than the bound model, and
            // Convert.ToInt32 turns a missing field into 0.
            var initialScreen = Convert.ToInt32(collection.Get("data_StartScreenDesignID"));
            var endScreen = Convert.ToInt32(collection.Get("data_EndScreenDesignID"));
            using (EvneNoEntities db = new EvneNoEntities())
            {

                // A new entity is built instead of adding the bound one, copying only the name,
                // the dates and the two design ids.
                db.qmScheduleDS.Add(
                       new qmScheduleDS
                       {
                           EndDate = schedule.EndDate,
                           EndScreenDesignID = endScreen,
                           ScheduleName = schedule.ScheduleName,
                           StartDate = schedule.StartDate,
                           StartScreenDesignID = initialScreen
                       }
                    );

                // The schedule is saved before the audit row is added, and the log's UserID is the
                // session value "MagicUser" converted to an int.
                db.SaveChanges();

                db.qmLog.Add(
                    new qmLog
                    {
                        Action = "INSERT",
                        ActionDate = DateTime.Now,
                        TableName = "qmScheduleDS",
                        UserID = Convert.ToInt32(Session["MagicUser"])
                    }
                    );
                db.SaveChanges();

                // The new schedule's key is taken as the largest ScheduleDS in the table, so this
                // relies on keys growing with each insert.
                var id = db.qmScheduleDS.OrderByDescending(x => x.ScheduleDS).Take(1).FirstOrDefault().ScheduleDS;
                var signageIds = collection.Get("data_DigitalSignage");
                if( signageIds != null)
                {
                    // For "3,,7", RemoveEmptyEntries gives ["3","7"] and so two link rows. A
                    // non-numeric entry makes Convert.ToInt32 throw before SaveChanges, which
                    // leaves the schedule and log saved but no links.
                    string[] substrings = signageIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var substring in substrings)
                    {
                        var dsId = Convert.ToInt32(substring);
                        db.qmDSSchedule.Add(
                            new qmDSSchedule
                            {
                                DigitalSignageID = dsId,
                                ScheduleDSID = id
                            });
                    }

                    // All links are written in one save after the loop.
                    db.SaveChanges();
                }
            }
            return RedirectToAction("", "ScheduleDigitalSignage");
        }

        [IsLogged]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteScheduleDigitalSignage(int ScheduleID)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // Links are removed and saved first, so no qmDSSchedule row still points at the
                // schedule when it is deleted.
                var signageLinks = db.qmDSSchedule.Where(x => x.ScheduleDSID == ScheduleID).ToList();
                foreach (var link in signageLinks)
                {
                    db.qmDSSchedule.Remove(link);
                }
                db.SaveChanges();
                // Find looks the schedule up by key, using the tracked entity if the context
                // already has it.
                var schedule = db.qmScheduleDS.Find(ScheduleID);
                db.qmScheduleDS.Remove(schedule);
                db.Entry(schedule).State = System.Data.Entity.EntityState.Deleted;
                db.SaveChanges();
            }
            return RedirectToAction("/");
        }

        [IsLogged]
        public ActionResult EditScheduleDigitalSignage(int ScheduleID)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                var signages = db.qmDigitalSignage.ToList();
                var designs = db.qmScreenDesign.ToList();
                // The current links let the view mark which signage units are already attached.
                var signageLinks = db.qmDSSchedule.Where(x => x.ScheduleDSID == ScheduleID).ToList();
                var existing = db.qmScheduleDS.Find(ScheduleID);
                ViewBag.signages = signages;
                ViewBag.designs = designs;
                ViewBag.signageLinks = signageLinks;
                ViewBag.schedule = existing;
            }
            return View();
        }

        [IsLogged]
        [HttpPost]
        public ActionResult EditScheduleDigitalSignage(int ScheduleID, qmScheduleDS schedule, FormCollection collection)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // Every value is read from raw form fields. A missing date field gives
                // DateTime.MinValue through Convert.ToDateTime, and a missing name gives null.
                var name = collection.Get("profile.ScheduleName");
                var initialScreen = Convert.ToInt32(collection.Get("data_StartScreenDesignID"));
                var endScreen = Convert.ToInt32(collection.Get("data_EndScreenDesignID"));
                var initialDate = Convert.ToDateTime(collection.Get("txtStartDate"));
                var endDate = Convert.ToDateTime(collection.Get("txtEndDate"));
                var existing = db.qmScheduleDS.Find(ScheduleID);
                existing.EndDate = endDate;
                existing.EndScreenDesignID = endScreen;
                existing.ScheduleName = name;
                existing.StartDate = initialDate;
                existing.StartScreenDesignID = initialScreen;

                // Marking the whole entity Modified makes the update write every mapped column,
                // not only the changed ones.
                db.Entry(existing).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();

                db.qmLog.Add(
                    new qmLog
                    {
                        Action = "UPDATE",
                        ActionDate = DateTime.Now,
                        TableName = "qmScheduleDS",
                        UserID = Convert.ToInt32(Session["MagicUser"])
                    }
                );
                db.SaveChanges();

                // Links are replaced rather than compared: all existing ones are deleted and
                // saved, then the submitted list is inserted. An empty or absent field therefore
                // leaves the schedule with no signage.
                var signageLinks = db.qmDSSchedule.Where(x => x.ScheduleDSID == ScheduleID).ToList();
                foreach (var link in signageLinks)
                {
                    db.qmDSSchedule.Remove(link);
                }

                db.SaveChanges();
                var signageIds = collection.Get("data_DigitalSignage");
                if (signageIds != null)
                {
                    string[] substrings = signageIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var substring in substrings)
                    {
                        var dsId = Convert.ToInt32(substring);
                        db.qmDSSchedule.Add(
                            new qmDSSchedule
                            {
                                DigitalSignageID = dsId,
                                ScheduleDSID = ScheduleID
                            });
                    }
                    db.SaveChanges();
                }
            }

            return RedirectToAction("/");
        }

        #endregion
    }
}
