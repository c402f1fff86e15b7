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
                var dss = db.qmScheduleDS.ToList();
                ViewBag.data = dss;
            }
            return View();
        }

        [IsLogged]
        public ActionResult CreateSchedule()
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {

                var dss1 = db.qmScreenDesign.ToList();
                var dss = db.qmDigitalSignage.ToList();
                ViewBag.dss = dss;
                ViewBag.data = dss1;
            }
            return View();
        }

        [IsLogged]
        [HttpPost]
        public ActionResult CreateSchedule(qmScheduleDS schedule, FormCollection collection)
        {
            var initialScreen = Convert.ToInt32(collection.Get("data_StartScreenDesignID"));
            var endScreen = Convert.ToInt32(collection.Get("data_EndScreenDesignID"));
            using (EvneNoEntities db = new EvneNoEntities())
            {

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

                var id = db.qmScheduleDS.OrderByDescending(x => x.ScheduleDS).Take(1).FirstOrDefault().ScheduleDS;
                var profile = collection.Get("data_DigitalSignage");
                if( profile != null)
                {
                    string[] substrings = profile.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var substring in substrings)
                    {
                        var dsId = Convert.ToInt32(substring.ToString());
                        db.qmDSSchedule.Add(
                            new qmDSSchedule
                            {
                                DigitalSignageID = dsId,
                                ScheduleDSID = id
                            });
                    }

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
                var profile = db.qmDSSchedule.Where(x => x.ScheduleDSID == ScheduleID).ToList();
                foreach (var pro in profile)
                {
                    db.qmDSSchedule.Remove(pro);
                }
                db.SaveChanges();
                var group = new qmScheduleDS();
                group = db.qmScheduleDS.Find(ScheduleID);
                db.qmScheduleDS.Remove(group);
                db.Entry(group).State = System.Data.Entity.EntityState.Deleted;
                db.SaveChanges();
            }
            return RedirectToAction("/");
        }

        [IsLogged]
        public ActionResult EditScheduleDigitalSignage(int ScheduleID)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                var dss = db.qmDigitalSignage.ToList();
                var data = db.qmScreenDesign.ToList();
                var profile = db.qmDSSchedule.Where(x => x.ScheduleDSID == ScheduleID).ToList();
                var profileS = db.qmScheduleDS.Find(ScheduleID);
                ViewBag.dss = dss;
                ViewBag.data = data;
                ViewBag.schedule = profile;
                ViewBag.profile = profileS;
            }
            return View();
        }

        [IsLogged]
        [HttpPost]
        public ActionResult EditScheduleDigitalSignage(int ScheduleID, qmScheduleDS schedule, FormCollection collection)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                var name = collection.Get("profile.ScheduleName");
                var initialScreen = Convert.ToInt32(collection.Get("data_StartScreenDesignID"));
                var endScreen = Convert.ToInt32(collection.Get("data_EndScreenDesignID"));
                var initialDate = Convert.ToDateTime(collection.Get("txtStartDate"));
                var endDate = Convert.ToDateTime(collection.Get("txtEndDate"));
                var list = db.qmScheduleDS.Find(ScheduleID);
                list.EndDate = endDate;
                list.EndScreenDesignID = endScreen;
                list.ScheduleName = name;
                list.StartDate = initialDate;
                list.StartScreenDesignID = initialScreen;

                db.Entry(list).State = System.Data.Entity.EntityState.Modified;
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

                var profile = db.qmDSSchedule.Where(x => x.ScheduleDSID == ScheduleID).ToList();
                foreach (var pro in profile)
                {
                    db.qmDSSchedule.Remove(pro);
                }

                db.SaveChanges();
                var profil2e = collection.Get("data_DigitalSignage");
                if (profil2e != null)
                {
                    string[] substrings = profil2e.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var substring in substrings)
                    {
                        var dsId = Convert.ToInt32(substring.ToString());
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
