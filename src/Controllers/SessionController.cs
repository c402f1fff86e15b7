/*
 * Handles sign-in, sign-out and session checks, keeping the signed-in user's ID in
 * Session["MagicUser"] and, when remembered, in a "MagicUserCookie" cookie. Index restores a user
 * from the session or the cookie and redirects by role, or else renders the login view, prefilled
 * with Windows identity details when Active Directory is enabled. Login first validates the newest
 * stored license against the configured place name, a last-control date and device counts, and
 * only then matches the posted credentials, logging each attempt. Logout logs the event and clears
 * the cookie and session, and CheckSession reports whether the session's user row still exists.
 */
using Dorrabex.EvneNo.Web.Domain.Helpers;
using Dorrabex.EvneNo.Web.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public class SessionController : Controller
    {
        // GET: Session
        public ActionResult Index()
        {
            // Zero means no remembered user; the session value takes priority and the cookie is
            // read only when the session has none.
            int usrId = 0;
            if (Session["MagicUser"] != null)
            {
                usrId = Convert.ToInt32(Session["MagicUser"]);
            }
            else
            {
                // The null-conditional yields null when the cookie is absent, so a missing cookie
                // skips the lookup instead of throwing.
                if (Request.Cookies["MagicUserCookie"]?.Values["UserID"] != null)
                {
                    // Convert.ToInt32 throws on a non-numeric cookie value.
                    usrId = Convert.ToInt32(Request.Cookies["MagicUserCookie"].Values["UserID"]);
                }
            }
            if (usrId != 0)
            {
                using (EvneNoEntities ctx = new EvneNoEntities())
                {
                    // If no row has this ID, nothing is redirected and control falls through to
                    // the plain login view at the end, without the Active Directory prefill.
                    qmUser usr = ctx.qmUser.Find(usrId); 
                    if (usr != null)
                    {
                        // The cookie is rewritten on every restored visit, so its one-month expiry
                        // slides forward from each use.
                        HttpCookie cook = new HttpCookie("MagicUserCookie");
                        cook.Values.Add("UserID", usr.UserID.ToString());
                        cook.Expires = DateTime.Now.AddMonths(1);
                        Response.Cookies.Add(cook);

                        // The role is loaded explicitly because its name chooses the redirect
                        // target.
                        usr.qmUserRole = ctx.qmUserRole.SingleOrDefault(role => role.UserRoleID == usr.UserRoleID);
                        Session["MagicUser"] = usr.UserID;
                        // A restored session gets a 30-minute timeout, far shorter than the 14400
                        // minutes set by a fresh login.
                        Session.Timeout = 30;
                        if (usr.qmUserRole.UserRoleName == "Hard Terminal")
                            return RedirectToAction("Index", "WebTerminal");
                        return RedirectToAction("", "Home");
                    }
                } 
            }
            else
            {
                // Any failure here, including a missing config row making config null, is
                // swallowed and the login view is shown without prefill.
                try
                {
                    using (EvneNoEntities ctx = new EvneNoEntities())
                    {
                        var config = ctx.qmConfig.FirstOrDefault();
                        if (config.ActiveDirectoryEnabled)
                        {
                            // Under Windows authentication this is the account name, and ViewBag
                            // is filled only when a qmUser row has exactly that username.
                            string controllerUser = HttpContext.User.Identity.Name; 
                            var user = ctx.qmUser.Where(x => x.Username == controllerUser).FirstOrDefault();

                            if (user != null)
                            {
                                ViewBag.Name = controllerUser;
                                ViewBag.AskPin = config.UsePinForADLogin;
                                ViewBag.User = user;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            return View();
        }
        /// <summary>
        /// Checks run in a fixed order and each failure redirects with a result code: 6 no license,
        /// 5 place mismatch or a device count over its limit, 4 last-control date passed, 3 deleted
        /// user, 1 wrong credentials.
        /// </summary>
        [HttpPost]
        public ActionResult Login(bool? IsHashed)
        {
            EvneNoEntities ctx = new EvneNoEntities();
            // The license with the highest LicenseID is treated as the current one.
            qmLicense license = ctx.qmLicense.OrderByDescending(x => x.LicenseID).FirstOrDefault();
            var qmConfig = ctx.qmConfig.FirstOrDefault();
            if (license != null)
            {
                // The decrypted code is pipe-separated: field 0 is the place name, field 1 a date,
                // fields 2 to 7 the limits for branches, kiosks, digital signage, hard terminals,
                // counter displays and main displays; fewer than eight fields throws.
                string[] statue = CryptoHelper.Decrypt(license.LicenseCode, "LICENSE_KEY_PLACEHOLDER").Split('|');
                string qmConfigPlaceName = statue[0];
                string register = statue[1];
                if (qmConfig.PlaceName == qmConfigPlaceName)
                {
                    // DateTime.Parse uses the server's current culture to read the date field.
                    DateTime lastControlDate = DateTime.Parse(register);
                    // Login is allowed up to and including the stored moment.
                    if (DateTime.Now <= lastControlDate)
                    {
                        int branchCount = ctx.qmBranch.Count();
                        int kioskCount = ctx.qmKiosk.Count();
                        int digitalSignageCount = ctx.qmDigitalSignage.Count();
                        int hardTeminalCount = ctx.qmTerminal.Count();
                        int counterDisplayCount = ctx.qmCounterDisplay.Count();
                        int mainDisplayCount = ctx.qmMainDisplay.Count();

                        int LicenseBranchCount = int.Parse(statue[2]);
                        int LicenseKioskCount = int.Parse(statue[3]);
                        int LicenseDigitalSignageCount = int.Parse(statue[4]);
                        int LicenseHardTeminalCount = int.Parse(statue[5]);
                        int LicenseCounterDisplayCount = int.Parse(statue[6]);
                        string LicenseMainDisplayCountStr = statue[7].ToString();
                        // Removes every character outside tab, line feed, carriage return and
                        // printable ASCII, so for example "4" followed by a NUL character becomes
                        // "4" and int.Parse succeeds.
                        string LicenseMainDisplayCount = System.Text.RegularExpressions.Regex.Replace(LicenseMainDisplayCountStr, @"[^\u0009\u000A\u000D\u0020-\u007E]", "");
                        int LicenseMainDisplayCountInt = int.Parse(LicenseMainDisplayCount);

                        // Each current count must not exceed its licensed limit; with a kiosk
                        // limit of 2, two kiosks pass but a third gives result 5.
                        if (LicenseBranchCount >= branchCount &&
                            LicenseKioskCount >= kioskCount && LicenseDigitalSignageCount >= digitalSignageCount &&
                            LicenseHardTeminalCount >= hardTeminalCount && LicenseCounterDisplayCount >= counterDisplayCount &&
                            LicenseMainDisplayCountInt >= mainDisplayCount)
                        {
                            string username = Request.Form["Username"];
                            string userPassword = "";
                            // The Windows path needs IsHashed true, Active Directory enabled and
                            // the posted username equal to the request's Windows identity; the
                            // stored password is then read so the later lookup matches that user
                            // without a typed password.
                            if(IsHashed == true && qmConfig.ActiveDirectoryEnabled && !String.IsNullOrEmpty(username)
                               && HttpContext.User != null && username == HttpContext.User.Identity.Name)
                            {
                                // Windows sign-in: the request's own Windows identity vouches for the user; a posted hash is never taken
                                userPassword = ctx.qmUser.Where(usr => usr.Username == username).Select(usr => usr.Password).FirstOrDefault();
                            }
                            else
                            {
                                string password = Request.Form["Password"];
                                if(!String.IsNullOrWhiteSpace(password))
                                {
                                    // The typed password is hashed so it can be compared with the
                                    // stored hash.
                                    userPassword = UserHelper.HashPassword(password);
                                }
                                else
                                {
                                    userPassword = null;
                                }

                            }
                            // A ticked checkbox posts "on"; anything else means the cookie is not
                            // written.
                            string remember = Request.Form["chkRemember"];

                            // Both username and password hash must match the same row; deleted
                            // users can still match here and are sorted out below.
                            qmUser user = ctx.qmUser.FirstOrDefault(usr => usr.Username == username
                                                                        && usr.Password == userPassword);
                            

                            if (user != null && !user.IsDeleted)
                            {
                                qmLoginLog loginLog = new qmLoginLog();
                                loginLog.AttemptDate = DateTime.Now;
                                loginLog.Process = "LOGIN";
                                loginLog.Result = "OK";
                                loginLog.TryUsername = username;
                                loginLog.TryPassword = null; // no password or hash is kept in the log
                                ctx.qmLoginLog.Add(loginLog);
                                // The log row is saved before the session is set, so a successful
                                // login is recorded even if the role lookup then fails.
                                ctx.SaveChanges();

                                if (remember == "on")
                                {
                                    HttpCookie cook = new HttpCookie("MagicUserCookie");
                                    cook.Values.Add("UserID", user.UserID.ToString());
                                    cook.Expires = DateTime.Now.AddMonths(1);
                                    Response.Cookies.Add(cook);
                                    
                                }
                                Session["MagicUser"] = user.UserID;
                                // Session.Timeout is in minutes, so 14400 keeps a fresh login for
                                // ten days.
                                Session.Timeout = 14400;
                                // Same role-based redirect as in Index.
                                user.qmUserRole = ctx.qmUserRole.SingleOrDefault(role => role.UserRoleID == user.UserRoleID);

                                if (user.qmUserRole.UserRoleName == "Hard Terminal")
                                    return RedirectToAction("Index", "WebTerminal");
                                return RedirectToAction("", "Home");
                            }
                            else if (user != null && user.IsDeleted)
                            {
                                qmLoginLog loginLog = new qmLoginLog();
                                loginLog.AttemptDate = DateTime.Now;
                                loginLog.Process = "LOGIN";
                                loginLog.Result = "ERR";
                                loginLog.TryUsername = username;
                                loginLog.TryPassword = null; // no password or hash is kept in the log
                                ctx.qmLoginLog.Add(loginLog);
                                ctx.SaveChanges();
                                return RedirectToAction("", new { result = "3" }); // HATALI GİRİŞ, USER SİLİNMİŞ

                            }
                            else
                            {
                                qmLoginLog loginLog = new qmLoginLog();
                                loginLog.AttemptDate = DateTime.Now;
                                loginLog.Process = "LOGIN";
                                loginLog.Result = "ERR";
                                loginLog.TryUsername = username;
                                loginLog.TryPassword = null; // no password or hash is kept in the log
                                ctx.qmLoginLog.Add(loginLog);
                                ctx.SaveChanges();
                                return RedirectToAction("", new { result = "1" }); // YANLIŞ USER BILGILERI
                            }
                        }
                        else
                        {
                            // Shares code 5 with the place-name mismatch below, so the two cases
                            // look the same to the login page.
                            return RedirectToAction("", new { result = "5" }); // ŞUBE-KIOSK-DS-HARD TERMINAL-COUNTER DISPLAY-MAIN DISPLAY EMSAL AŞILDI;
                        }
                    }
                    else
                    {
                        return RedirectToAction("", new { result = "4" }); // SON KONTROL TARIHI GECMIS END-USER'A SATIŞ PERSONELINE ULAŞMASI GEREKEN UYARI;
                    }
                }
                else
                {
                    return RedirectToAction("", new { result = "5" }); // KAYITLI YER EMSALLERLE UYUŞMUYOR;
                }
            }
            else
            {
                return RedirectToAction("", new { result = "6" }); // LİSANSI YOK 
            }

            

        }

        // GET: Logout
        public ActionResult Logout()
        {
            using (EvneNoEntities ctx = new EvneNoEntities())
            {
                qmLoginLog loginLog = new qmLoginLog();
                loginLog.AttemptDate = DateTime.Now;
                loginLog.Process = "LOGOUT";
                loginLog.Result = "OK";
                // Convert.ToInt32 returns 0 for a null session value, so logging out without a
                // session logs UserID 0.
                loginLog.UserID = Convert.ToInt32(Session["MagicUser"]);
                ctx.qmLoginLog.Add(loginLog);
                ctx.SaveChanges();
            }

            // Reading Response.Cookies by name creates the cookie if it is absent; a past expiry
            // makes the browser discard it.
            var cook = Response.Cookies["MagicUserCookie"];
            cook.Expires = DateTime.Now.AddYears(-1);
            Response.Cookies.Add(cook);
            cook.Values.Remove("UserID");
            cook.Values.Clear();
            // With both the session entry cleared and the cookie expired, Index finds no
            // remembered user and shows the login view.
            Session["MagicUser"] = null;
            return RedirectToAction("", "Session");
        }

        // GET: CheckSession
        public ActionResult CheckSession()
        {
            // OK++ is returned only when the session holds an ID whose user row still exists;
            // IsDeleted is not consulted here.
            if (Session["MagicUser"] != null)
            {
                int usrId = Convert.ToInt32(Session["MagicUser"].ToString());
                using (EvneNoEntities ctx = new EvneNoEntities())
                {
                    qmUser usr = ctx.qmUser.Find(usrId);
                    if (usr != null)
                    {
                        ViewBag.result = "OK++";
                        return View();
                    }
                    ViewBag.result = "ERR--";
                    return View();
                }
            }
            ViewBag.result = "ERR--";
            return View();

        }
    }
}
