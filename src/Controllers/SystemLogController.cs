/*
 * Serves an empty index view and a log list view, both behind IsLogged; the list gets the 200
 * highest-ID qmLog rows and all qmUser rows through ViewBag.
 */
using Dorrabex.EvneNo.Web.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public class SystemLogController : Controller
    {
        // GET: SystemLog
        [IsLogged]
        public ActionResult Index()
        {

            return View();
        }

        [IsLogged]
        public ActionResult LogList()
        {
            List<qmLog> logs;
            List<qmUser> users;
            using (EvneNoEntities entities = new EvneNoEntities())
            {
                // ToList runs both queries before the using block disposes the context.
                logs = entities.qmLog.OrderByDescending(x => x.LogID).Take(200).ToList();
                users = entities.qmUser.ToList<qmUser>();

            }
            ViewBag.logs = logs;
            ViewBag.users = users;
            return View();
        }
    }
}
