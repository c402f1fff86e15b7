/*
 * Index reads the headquarters address from configuration and hands it to its view through
 * ViewBag.HqIp, while IsServerActive probes a fixed HTTPS address and reports the outcome as text.
 */
using System;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using Dorrabex.EvneNo.Web.Models;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public class ActivityController : Controller
    {
        public ActionResult Index()
        {
            string ip = "";
            using (EvneNoEntities context = new EvneNoEntities())
            {
                // Needs at least one qmConfig row. Only the first row's HQIP is used, and it is
                // read before the context is disposed.
                ip = context.qmConfig.FirstOrDefault().HQIP.ToString();
            }
            ViewBag.HqIp = ip;
            return View();
        }

        private string IsServerActive()
        {
            try
            {
                WebRequest objRequest = WebRequest.Create("https://queue.branchsite.example");
                // These ServicePointManager settings are static and affect every later request in
                // the application, not only this one.
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                // Returns "True" once any response arrives. A WebException returns its full text
                // instead, and any other exception propagates.
                using (WebResponse objResponse = objRequest.GetResponse())
                    return true.ToString();
            }
            catch (WebException ex)
            {
                return ex.ToString();
            }
        }
    }
}
