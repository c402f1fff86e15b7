/*
 * Stores the requested language in session under MagicLanguage, extends the session timeout to
 * 14400 minutes (ten days), then redirects to Home/Index.
 */
using Dorrabex.EvneNo.Web.Models;
using System;
using System.Web;
using System.Web.Mvc;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public class ChangeLanguageController : Controller
    {
        // GET: /ChangeLanguage/

        public ActionResult Index(string Language)
        {
            Session["MagicLanguage"] = Language;
            Session.Timeout = 14400;
            return RedirectToAction("Index", "Home");
        }
    }
}
