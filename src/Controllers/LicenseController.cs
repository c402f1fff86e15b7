/*
 * Shows the stored license's status alongside every device list, and saves a newly entered license
 * code. Index loads the license with the latest activation, the config row and all device tables
 * into ViewBag. It then decrypts the license code into a place name and an expiry date. Status is
 * "Going" only when the place matches the config and the date is still ahead; otherwise it is
 * "Expired". ActiveEvneNo stores the submitted serial as a new license row, logs the insert and
 * returns to Index, which checks it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public class LicenseController : Controller
    {
        // GET: License
        public ActionResult Index()
        {
            Models.qmLicense license = new Models.qmLicense();
            Models.qmConfig config;
            List<Models.qmBranch> branches = new List<Models.qmBranch>();
            List<Models.qmKiosk> kiosks = new List<Models.qmKiosk>();
            List<Models.qmDigitalSignage> digitalssignages = new List<Models.qmDigitalSignage>();
            List<Models.qmCounterDisplay> counterdisplays = new List<Models.qmCounterDisplay>();
            List<Models.qmMainDisplay> maindisplays = new List<Models.qmMainDisplay>();
            List<Models.qmTerminal> terminals = new List<Models.qmTerminal>();
            List<Models.qmInterface> interfaces = new List<Models.qmInterface>();
            List<Models.qmVotebook> votebooks = new List<Models.qmVotebook>();

            using (Models.EvneNoEntities db = new Models.EvneNoEntities())
            {
                // The most recent activation wins; yields null when no license has been stored.
                license = db.qmLicense.OrderByDescending(x => x.ActivationDate).FirstOrDefault();
                config = db.qmConfig.FirstOrDefault();
                branches = db.qmBranch.ToList();
                kiosks = db.qmKiosk.ToList();
                digitalssignages = db.qmDigitalSignage.ToList();
                counterdisplays = db.qmCounterDisplay.ToList();
                maindisplays = db.qmMainDisplay.ToList();
                terminals = db.qmTerminal.ToList();
                interfaces = db.qmInterface.ToList();
                votebooks = db.qmVotebook.ToList();

                ViewBag.branches = branches;
                ViewBag.kiosks = kiosks;
                ViewBag.digitalsignages = digitalssignages;
                ViewBag.counterdisplays = counterdisplays;
                ViewBag.maindisplays = maindisplays;
                ViewBag.terminals = terminals;
                ViewBag.interfaces = interfaces;
                ViewBag.votebooks = votebooks;


            }

            if (license != null)
            {
                // The decrypted text is split on '|' into place name then expiry date, e.g. "Main
                // Hall|2030-01-01" gives "Main Hall" and 2030-01-01.
                string[] plaintext = Domain.Helpers.CryptoHelper.Decrypt(license.LicenseCode, "LICENSE_KEY_PLACEHOLDER").Split('|');
                string placeName = plaintext[0];
                string licenseDate = plaintext[1];

                // A place mismatch marks the license expired whatever its date.
                if (config.PlaceName == placeName)
                {
                    DateTime expireDate;
                    expireDate = DateTime.Parse(licenseDate);

                    // The expiry instant itself counts as expired: a date-only value parses as
                    // midnight, so from 00:00 that day the status is "Expired".
                    if (DateTime.Now >= expireDate)
                        ViewBag.Status = "Expired";
                    else
                    {
                        ViewBag.Status = "Going";
                    }
                }
                else
                {
                    ViewBag.Status = "Expired";
                }
            }

            // Without a license row ViewBag.Status stays unset, so the view gets null.
            return View();
        }

        public ActionResult ActiveEvneNo(FormCollection form)
        {
            string licenseCode = form["txtSerial"];
            using (Models.EvneNoEntities db = new Models.EvneNoEntities())
            {
                // The serial is stored as typed; its validity is only judged later by Index.
                db.qmLicense.Add(new Models.qmLicense
                {
                    ActivationDate = DateTime.UtcNow,
                    FinishDate = DateTime.UtcNow,
                    LicenseCode = licenseCode,
                    LicenseType = "System License",
                    StartDate = DateTime.UtcNow
                });
                // Saving before the log entry commits the license even if the log insert fails.
                db.SaveChanges();
                // Convert.ToInt32 turns a missing "MagicUser" session value into user 0.
                db.qmLog.Add(new Models.qmLog { Action = "INSERT", ActionDate = DateTime.Now, TableName = "qmLicense (with Studio)", UserID = Convert.ToInt32(Session["MagicUser"]) });
                db.SaveChanges();
                // Index then evaluates this row when its ActivationDate is the latest stored.
                return RedirectToAction("Index");
            }
        }
    }
}
