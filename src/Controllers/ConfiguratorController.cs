/*
 * Serves one GET action that renders the Index view with no model or data.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public class ConfiguratorController : Controller
    {
        // GET: /Configurator/

        public ActionResult Index()
        {
            return View();
        }
    }
}
