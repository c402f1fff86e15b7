/*
 * Serves the admin pages that list, create, edit, delete and link hardware records in the
 * database: digital signage screens, main displays, counter displays, kiosks, interfaces and
 * votebooks. Each action opens its own short-lived EvneNoEntities context, reads or writes rows,
 * and then either fills ViewBag or a view model for a view, or redirects back to the type's list
 * action. Before showing a create form, the GET action runs a license check. It decrypts the
 * newest license code and compares its fields with the stored config and the current row count,
 * and it redirects to the list with r = 99 when the check fails. Each insert, update or delete is
 * followed by a second SaveChanges that adds a qmLog row with the action, the table name and the
 * user ID taken from the session.
 */
using Dorrabex.EvneNo.Web.Domain.Helpers;
using Dorrabex.EvneNo.Web.Models;
using Microsoft.Reporting.WebForms;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Xml.Linq;
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using Dorrabex.EvneNo.Web.Domain.Validators;

namespace Dorrabex.EvneNo.Web.Controllers
{
    /// <summary>
    /// The two Save actions call Validate through base, so BaseController, or a class above it,
    /// must provide that method. The other actions use only standard MVC Controller members.
    /// </summary>
    public class HardwareController : BaseController
    {
        //
        // GET: /Hardware/
        public ActionResult Index()
        {
            RedirectToAction("Index", "Home");
            return View();
        }

        #region Digital Signage

        /// <summary>
        /// r is passed straight to the view as returncode, so a redirect such as the license
        /// failure's r = 99 can be shown on the list page. When r is absent, the view gets null.
        /// </summary>
        public ActionResult DigitalSignage(int? r)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // All signage rows are loaded without filtering or paging, and each row then costs
                // one more design lookup below.
                List<qmDigitalSignage> data = db.qmDigitalSignage.ToList();
                List<qmScreenDesign> designs = new List<qmScreenDesign>();
                foreach (var item in data)
                {
                    // designs is filled in the same order as data, so designs[i] belongs to
                    // data[i]. Find returns null when the design row is missing, which keeps the
                    // two lists aligned but hands the view a null entry that it must handle.
                    designs.Add(db.qmScreenDesign.Find(item.ScreenDesignID));
                }
                ViewBag.designs = designs;
                ViewBag.data = data;
                ViewBag.returncode = r;
            }
            return View();
        }

        /// <summary>
        /// Opens the signage create form only when the license allows one more signage row. Every
        /// failure path redirects to the list with r = 99 instead of showing an error page.
        /// </summary>
        public ActionResult CreateDigitalSignage()
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // Only the license row with the latest ActivationDate is checked. If there is no
                // license row, the check fails at once.
                qmLicense licensecontrol = db.qmLicense.OrderByDescending(x => x.ActivationDate).FirstOrDefault();
                qmConfig confighotel = db.qmConfig.FirstOrDefault();
                // The count covers existing rows only, so the cap is compared against rows already
                // saved, not counting the one this form would add.
                int hardcount = db.qmDigitalSignage.Count();
                if (licensecontrol == null)
                {
                    return RedirectToAction("DigitalSignage", "Hardware", new { r = 99 });
                }
                else
                {
                    // The decrypted text is read as '|'-separated fields. Field 0 must equal the
                    // configured place name, and field 1 is parsed as a date. A later field holds
                    // the row cap for each hardware type, which is field 4 here. Too few fields
                    // make the index reads throw, and an unparsable date throws from
                    // DateTime.Parse (current culture) instead of redirecting.
                    string Value = CryptoHelper.Decrypt(licensecontrol.LicenseCode, "LICENSE-KEY-PLACEHOLDER");

                    string[] numbers = Value.Split('|');

                    string PlaceName = numbers[0];
                    string StringDate = numbers[1];


                    //Last Control
                    DateTime ActivationDate = DateTime.Parse(StringDate);
                    // All three conditions must hold: field 0 equals qmConfig.PlaceName (ordinal,
                    // case-sensitive), the current time is not later than the parsed date, and the
                    // row count is below the cap. For example, with a cap field of "5", four rows
                    // open the form and five rows redirect. confighotel is read without a null
                    // check, so an empty qmConfig table throws here.
                    if (licensecontrol != null && confighotel.PlaceName == PlaceName && DateTime.Now <= ActivationDate && hardcount < int.Parse(numbers[4]))
                    {
                        List<qmBranch> branches = db.qmBranch.ToList();
                        // Only designs with DesignType 2 are offered for signage. The list page,
                        // however, looks up whatever ScreenDesignID each row holds.
                        List<qmScreenDesign> designs = db.qmScreenDesign.Where(x => x.DesignType == 2).ToList();
                        ViewBag.branches = branches;
                        ViewBag.designs = designs;
                    }
                    else
                    {
                        return RedirectToAction("DigitalSignage", "Hardware", new { r = 99 });
                    }
                    return View();
                }
            }
        }

        /// <summary>
        /// Builds a new entity from the bound model instead of adding dsinfo itself. Only the seven
        /// listed fields reach the database, and BranchID and ScreenDesignID come from the raw form
        /// values.
        /// </summary>
        [HttpPost]
        public ActionResult CreateDigitalSignage(qmDigitalSignage dsinfo, FormCollection formCollection)
        {
            // Convert.ToInt32 turns a missing form value (null) into 0 and throws FormatException
            // on text that is not a number. The row is only saved after both conversions succeed.
            string branchId = formCollection.Get("BranchID");
            string screenDesignId = formCollection.Get("ScreenDesignID");

            using (EvneNoEntities db = new EvneNoEntities())
            {
                db.qmDigitalSignage.Add(new qmDigitalSignage()
                {
                    BranchID = Convert.ToInt32(branchId),
                    ScreenDesignID = Convert.ToInt32(screenDesignId),
                    DigitalSignageLocation = dsinfo.DigitalSignageLocation,
                    DigitalSignageName = dsinfo.DigitalSignageName,
                    IPAddress = dsinfo.IPAddress,
                    PortNumber = dsinfo.PortNumber,
                    QoSLock = dsinfo.QoSLock
                });
                // The entity is committed before the log row is added. If the second save fails,
                // the insert stays in place without a log entry.
                db.SaveChanges();

                // The user ID comes from the session. Convert.ToInt32 returns 0 when that entry is
                // null, so an action without a session user is still logged, with user 0.
                db.qmLog.Add(new qmLog() { Action = "INSERT", ActionDate = DateTime.Now, TableName = "qmDigitalSignage", UserID = Convert.ToInt32(Session[Constants.SessionKeys.MagicUser]) });
                db.SaveChanges();
            }
            return RedirectToAction("DigitalSignage", "Hardware");
        }

        /// <summary>
        /// Loads everything the assignment page needs: every terminal, the signage row, its current
        /// qmDSTerminal links so the view can pre-select them, and all branches. An unknown DSID
        /// leaves DigitalSignage null in ViewBag.
        /// </summary>
        public ActionResult SetResponsibility(int DSID)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                List<qmTerminal> Terminals = db.qmTerminal.ToList();
                qmDigitalSignage DigitalSignage = db.qmDigitalSignage.Find(DSID);
                List<qmDSTerminal> Responses = db.qmDSTerminal.Where(x => x.DigitalSignageID == DSID).ToList();
                List<qmBranch> Branches = db.qmBranch.ToList();
                ViewBag.Terminals = Terminals;
                ViewBag.Branches = Branches;
                ViewBag.DigitalSignage = DigitalSignage;
                ViewBag.Responses = Responses;
            }
            return View();
        }

        /// <summary>
        /// Replaces the whole set of terminal links for one signage row. The old links are deleted
        /// and saved first in their own context, and then each ID in TerminalList is inserted.
        /// Because the delete is already committed, a missing TerminalList leaves the signage with
        /// no links. A bad ID that throws later leaves only the links inserted before it.
        /// </summary>
        [HttpPost]
        public ActionResult SetResponsibility(int DSID, FormCollection collection)
        {
            using (EvneNoEntities dbe = new EvneNoEntities())
            {
                List<qmDSTerminal> oldLinks = dbe.qmDSTerminal.Where(x => x.DigitalSignageID == DSID).ToList();
                foreach (var item in oldLinks)
                {
                    dbe.qmDSTerminal.Remove(item);
                }
                dbe.SaveChanges();
            }
            // TerminalList is a comma-separated list of terminal IDs posted by the form. It is
            // null when the form sends no such field.
            string TerminalList = collection.Get("TerminalList");
            if (TerminalList != null)
            {
                string[] terminalIds;
                // RemoveEmptyEntries drops empty items, so "3,,7," yields terminals 3 and 7.
                // Repeated IDs are not filtered and produce one link row each.
                terminalIds = TerminalList.Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string terminalIdText in terminalIds)
                {
                    int terminalid = Convert.ToInt32(terminalIdText);

                    // Each link gets its own context, insert and log row, so n terminals cost 2n
                    // saves and leave n log entries. Links saved earlier remain if a later one
                    // fails.
                    using (EvneNoEntities db = new EvneNoEntities())
                    {
                        qmDSTerminal response = new qmDSTerminal()
                        {
                            DigitalSignageID = DSID,
                            TerminalID = terminalid
                        };
                        db.qmDSTerminal.Add(response);
                        db.SaveChanges();
                        db.qmLog.Add(new qmLog()
                        {
                            Action = "INSERT",
                            ActionDate = DateTime.Now,
                            TableName = "qmDSTerminal",
                            UserID = Convert.ToInt32(Session[Constants.SessionKeys.MagicUser])
                        });
                        db.SaveChanges();
                    }
                }
            }
            return RedirectToAction("/DigitalSignage");
        }

        /// <summary>
        /// Loads the row and the branch and DesignType 2 design lists for the edit form. An unknown
        /// ID leaves data null for the view.
        /// </summary>
        public ActionResult EditDigitalSignage(int DigitalSignageID)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                qmDigitalSignage data = db.qmDigitalSignage.Find(DigitalSignageID);
                List<qmBranch> branches = db.qmBranch.ToList();
                List<qmScreenDesign> designs = db.qmScreenDesign.Where(x => x.DesignType == 2).ToList();

                ViewBag.branches = branches;
                ViewBag.designs = designs;
                ViewBag.data = data;
            }
            return View();
        }

        /// <summary>
        /// Edited carries the ID of the row to change. Only the seven listed columns take new
        /// values, and BranchID and ScreenDesignID again come from the raw form values. If Edited
        /// matches no row, Find returns null and the first assignment throws.
        /// </summary>
        [HttpPost]
        public ActionResult EditDigitalSignage(int Edited, qmDigitalSignage digitalsignage, FormCollection formCollection)
        {
            string branchId = formCollection.Get("BranchID");
            string screenDesignId = formCollection.Get("ScreenDesignID");
            using (EvneNoEntities db = new EvneNoEntities())
            {
                qmDigitalSignage existing = db.qmDigitalSignage.Find(Edited);

                existing.BranchID = Convert.ToInt32(branchId);
                existing.ScreenDesignID = Convert.ToInt32(screenDesignId);
                existing.DigitalSignageLocation = digitalsignage.DigitalSignageLocation;
                existing.DigitalSignageName = digitalsignage.DigitalSignageName;
                existing.IPAddress = digitalsignage.IPAddress;
                existing.PortNumber = digitalsignage.PortNumber;
                existing.QoSLock = digitalsignage.QoSLock;
                // The entity is already tracked after Find. Setting Modified marks every property
                // for update, not only the ones that changed.
                db.Entry(existing).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();

                db.qmLog.Add(new qmLog() { Action = "UPDATE", ActionDate = DateTime.Now, TableName = "qmDigitalSignage", UserID = Convert.ToInt32(Session[Constants.SessionKeys.MagicUser]) });
                db.SaveChanges();
            }
            return RedirectToAction("DigitalSignage", "Hardware");
        }

        /// <summary>
        /// Removes the schedule rows and terminal links that point at the signage row before the
        /// row itself, then logs one DELETE. Each dependent row is saved on its own, so a failure
        /// partway through leaves the earlier deletes committed.
        /// </summary>
        public ActionResult DeleteDigitalSignage(int DigitalSignageID)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                List<qmDSSchedule> dsschedule = db.qmDSSchedule.Where(x => x.DigitalSignageID == DigitalSignageID).ToList();
                List<qmDSTerminal> dsterminal = db.qmDSTerminal.Where(x => x.DigitalSignageID == DigitalSignageID).ToList();

                foreach (var item in dsschedule)
                {
                    db.qmDSSchedule.Remove(item);
                    db.Entry(item).State = System.Data.Entity.EntityState.Deleted;
                    db.SaveChanges();
                }

                foreach (var item in dsterminal)
                {
                    db.qmDSTerminal.Remove(item);
                    db.Entry(item).State = System.Data.Entity.EntityState.Deleted;
                    db.SaveChanges();
                }

                // An unknown ID makes Find return null, and Remove(null) then throws after the
                // dependent rows are already gone.
                qmDigitalSignage data = db.qmDigitalSignage.Find(DigitalSignageID);
                db.qmDigitalSignage.Remove(data);
                db.Entry(data).State = System.Data.Entity.EntityState.Deleted;
                db.SaveChanges();

                db.qmLog.Add(new qmLog()
                {
                    Action = "DELETE",
                    ActionDate = DateTime.Now,
                    TableName = "qmDigitalSignage",
                    UserID = Convert.ToInt32(Session[Constants.SessionKeys.MagicUser])
                });
                db.SaveChanges();
            }
            return RedirectToAction("/DigitalSignage");
        }

        #endregion

        #region Main Display

        /// <summary>
        /// Lists every main display together with all terminals, so the view can resolve terminal
        /// references. r is forwarded as returncode in the same way as the other list pages.
        /// </summary>
        public ActionResult MainDisplay(int? r)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                List<qmMainDisplay> display = db.qmMainDisplay.ToList();
                List<qmTerminal> terminal = db.qmTerminal.ToList();

                ViewBag.display = display;
                ViewBag.terminal = terminal;
                ViewBag.returncode = r;
            }

            return View();
        }

        /// <summary>
        /// Opens MainDisplayForm for a new display only when the license check passes, using field
        /// 7 as the cap. It redirects to MainDisplay with r = 99 otherwise.
        /// </summary>
        public ActionResult CreateMainDisplay()
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // Only the newest license row is checked, and a missing row fails at once, as in
                // the other create actions.
                qmLicense licensecontrol = db.qmLicense.OrderByDescending(x => x.ActivationDate).FirstOrDefault();
                qmConfig confighotel = db.qmConfig.FirstOrDefault();
                int hardcount = db.qmMainDisplay.Count();
                if (licensecontrol == null)
                {
                    return RedirectToAction("MainDisplay", "Hardware", new { r = 99 });
                }
                else
                {
                    string Value = CryptoHelper.Decrypt(licensecontrol.LicenseCode, "LICENSE-KEY-PLACEHOLDER");

                    string[] numbers = Value.Split('|');

                    string PlaceName = numbers[0];
                    string StringDate = numbers[1];


                    DateTime ActivationDate = DateTime.Parse(StringDate);
                    // Before int.Parse, the regex removes every character that is not tab, line
                    // feed, carriage return or printable ASCII from space to tilde, so stray
                    // control characters in field 7 do not make the parse throw. For example, "10"
                    // followed by two NUL characters becomes "10", and the form opens while fewer
                    // than 10 main displays exist.
                    if (licensecontrol != null && confighotel.PlaceName == PlaceName && DateTime.Now <= ActivationDate && hardcount < int.Parse(System.Text.RegularExpressions.Regex.Replace(numbers[7], @"[^\u0009\u000A\u000D\u0020-\u007E]", "")))
                    {
                        // Sets the starting values a new display gets in the form. The view
                        // model's constructor must already have created MainDisplay, because its
                        // properties are set directly. MainDisplayID is left as the constructor
                        // set it; SaveMainDisplay inserts when the posted ID is 0.
                        MainDisplayViewModel viewModel = new MainDisplayViewModel();
                        viewModel.MainDisplay.DimmingTime = 0;
                        viewModel.MainDisplay.FlashCount = 3;
                        viewModel.MainDisplay.StandardFont = true;
                        viewModel.MainDisplay.RightToLeft = true;
                        viewModel.MainDisplay.RowID = 1;
                        viewModel.MainDisplay.RowPiece = 2;
                        viewModel.MainDisplay.ArabicTime = 0;
                        viewModel.MainDisplay.ScrollMessageTime = 0;
                        viewModel.MainDisplay.Contrast = 175;

                        return View("MainDisplayForm", viewModel);
                    }
                    else
                    {
                        return RedirectToAction("MainDisplay", "Hardware", new { r = 99 });
                    }
                }
            }
        }

        /// <summary>
        /// Reuses the shared MainDisplayForm view with the stored row. An unknown ID replaces
        /// MainDisplay with null.
        /// </summary>
        public ActionResult EditMainDisplay(int MainDisplayID)
        {
            MainDisplayViewModel viewModel = new MainDisplayViewModel();
            using (EvneNoEntities db = new EvneNoEntities())
            {
                viewModel.MainDisplay = db.qmMainDisplay.Find(MainDisplayID);
            }
            return View("MainDisplayForm", viewModel);
        }

        /// <summary>
        /// Handles both create and edit from MainDisplayForm. The model is checked with
        /// MainDisplayValidator against ModelState. When validation fails, the posted model is
        /// shown again in the form and nothing is saved.
        /// </summary>
        [HttpPost]
        public ActionResult SaveMainDisplay(MainDisplayViewModel viewModel)
        {
            var valid = base.Validate(viewModel, new MainDisplayValidator(), ModelState);
            if (!valid)
                return View("MainDisplayForm", viewModel);

            using (EvneNoEntities db = new EvneNoEntities())
            {
                // MainDisplayID 0 means a new row and a positive ID means an update of that row. A
                // negative ID saves and logs nothing but still redirects to the list.
                if (viewModel.MainDisplay.MainDisplayID == 0)
                {
                    db.qmMainDisplay.Add(viewModel.MainDisplay);
                    db.Entry(viewModel.MainDisplay).State = System.Data.Entity.EntityState.Added;
                    db.SaveChanges();

                    db.qmLog.Add(new qmLog() { Action = "INSERT", ActionDate = DateTime.Now, TableName = "qmMainDisplay", UserID = Convert.ToInt32(Session[Constants.SessionKeys.MagicUser]) });
                    db.SaveChanges();
                }
                else if (viewModel.MainDisplay.MainDisplayID > 0)
                {
                    // The posted object is attached to a fresh context and marked Modified. Every
                    // mapped column is written from it, so any field the form did not post is
                    // stored as whatever the model binder left there.
                    db.qmMainDisplay.Attach(viewModel.MainDisplay);
                    db.Entry(viewModel.MainDisplay).State = System.Data.Entity.EntityState.Modified;
                    db.SaveChanges();

                    db.qmLog.Add(new qmLog() { Action = "UPDATE", ActionDate = DateTime.Now, TableName = "qmMainDisplay", UserID = Convert.ToInt32(Session[Constants.SessionKeys.MagicUser]) });
                    db.SaveChanges();
                }
            }
            return RedirectToAction("MainDisplay");
        }

        /// <summary>
        /// Removes the display's responsibilities and flash rows and then the display in one
        /// SaveChanges, so the three kinds of delete are committed together. An unknown ID makes
        /// Remove(null) throw before anything is saved.
        /// </summary>
        public ActionResult DeleteMainDisplay(int MainDisplayID)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                List<qmMDResponsibility> responsibilities = db.qmMDResponsibility.Where(x => x.MainDisplayID == MainDisplayID).ToList();
                db.qmMDResponsibility.RemoveRange(responsibilities);
                List<qmMainDisplayFlash> flashes = db.qmMainDisplayFlash.Where(x => x.MainDisplayID == MainDisplayID).ToList();
                db.qmMainDisplayFlash.RemoveRange(flashes);
                qmMainDisplay data = db.qmMainDisplay.Find(MainDisplayID);
                db.qmMainDisplay.Remove(data);
                db.Entry(data).State = System.Data.Entity.EntityState.Deleted;
                db.SaveChanges();

                db.qmLog.Add(new qmLog()
                {
                    Action = "DELETE",
                    ActionDate = DateTime.Now,
                    TableName = "qmMainDisplay",
                    UserID = Convert.ToInt32(Session[Constants.SessionKeys.MagicUser])
                });
                db.SaveChanges();
            }
            return RedirectToAction("/MainDisplay");
        }

        /// <summary>
        /// Builds the assignment page from three separate contexts: terminals, then branches and
        /// interfaces with an overload mark, then this display's current responsibilities so the
        /// view can show existing assignments.
        /// </summary>
        public ActionResult AssignMainDisplay(int MainDisplayID)
        {
            List<qmTerminal> Terminals;
            using (EvneNoEntities db = new EvneNoEntities())
            {
                Terminals = db.qmTerminal.ToList();
                ViewBag.terminals = Terminals;
            }

            using (EvneNoEntities db = new EvneNoEntities())
            {
                List<qmBranch> branches = db.qmBranch.ToList();
                ViewBag.branches = branches;

                List<qmInterface> Interfaces = db.qmInterface.ToList();
                // Each interface costs one count query, one responsibility query, and one display
                // query per responsibility.
                foreach (var intfc in Interfaces)
                {
                    // An interface's load is its number of counter displays plus, for each
                    // responsibility pointing at it, the RowPiece of that responsibility's main
                    // display. A display with two responsibilities on one interface therefore
                    // counts twice. For example, 44 counter displays plus three responsibilities
                    // on displays with RowPiece 2 give 50, which is not marked; a fourth such
                    // responsibility gives 52, which is.
                    int counterDisplays = db.qmCounterDisplay.Where(x => x.InterfaceID == intfc.InterfaceID).Count();
                    List<qmMDResponsibility> mdResponsibilities = db.qmMDResponsibility.Where(x => x.InterfaceID == intfc.InterfaceID).ToList();
                    int rowpiecescount = 0;
                    foreach (var resp in mdResponsibilities)
                    {
                        // If a responsibility points to a main display row that does not exist,
                        // display is null and reading RowPiece throws, so the whole page fails.
                        qmMainDisplay display = db.qmMainDisplay.Where(x => x.MainDisplayID == resp.MainDisplayID).FirstOrDefault();
                        rowpiecescount = rowpiecescount + display.RowPiece;
                    }

                    int control = counterDisplays + rowpiecescount;

                    if (control > 50)
                    {
                        // The suffix only changes the tracked entity. This context is disposed
                        // without SaveChanges, so the stored name stays the same and only the view
                        // sees the mark. Adding a save to this context would write the suffix to
                        // the database.
                        intfc.InterfaceName = intfc.InterfaceName + " [OVERLOADED]";
                    }
                }

                ViewBag.Interfaces = Interfaces;
            }

            List<qmMDResponsibility> responsibilities;
            using (EvneNoEntities db = new EvneNoEntities())
            {
                responsibilities = db.qmMDResponsibility.Where(x => x.MainDisplayID == MainDisplayID).ToList();
                ViewBag.responsibilities = responsibilities;
            }
            return View();
        }

        /// <summary>
        /// Replaces every responsibility of this display with the posted ones, in the same
        /// delete-then-insert order as SetResponsibility. A missing TerminalList leaves the display
        /// with none.
        /// </summary>
        [HttpPost]
        public ActionResult AssignMainDisplay(int MainDisplayID, FormCollection collection)
        {
            using (EvneNoEntities dbe = new EvneNoEntities())
            {
                List<qmMDResponsibility> oldResponsibilities = dbe.qmMDResponsibility.Where(x => x.MainDisplayID == MainDisplayID).ToList();
                foreach (var item in oldResponsibilities)
                {
                    dbe.qmMDResponsibility.Remove(item);
                }
                dbe.SaveChanges();
            }
            // Each comma-separated entry packs four '_'-separated parts: terminal ID, arrow
            // direction, FakeID and interface ID. For example, "5_L_2_9" gives terminal 5, arrow
            // "L", FakeID 2 and interface 9.
            string TerminalList = collection.Get("TerminalList");
            if (TerminalList != null)
            {
                string[] assignments;
                assignments = TerminalList.Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string assignment in assignments)
                {
                    string[] parts;
                    // RemoveEmptyEntries also drops empty parts, so the remaining parts shift
                    // position. "5__2_9" yields only three parts, and parts[3] throws after the
                    // old responsibilities were already deleted. A non-numeric ID throws from
                    // Convert.ToInt32 in the same way.
                    parts = assignment.Split(new Char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
                    int terminalid = Convert.ToInt32(parts[0]);
                    string arrowdirection = parts[1];
                    int fakeid = Convert.ToInt32(parts[2]);
                    int interfaceid = Convert.ToInt32(parts[3]);

                    // Each responsibility is inserted and logged in its own context. Rows saved
                    // before a failing entry stay committed.
                    using (EvneNoEntities db = new EvneNoEntities())
                    {
                        qmMDResponsibility response = new qmMDResponsibility()
                        {
                            ArrowDirection = arrowdirection,
                            FakeID = fakeid,
                            MainDisplayID = MainDisplayID,
                            TerminalID = terminalid,
                            InterfaceID = interfaceid
                        };
                        db.qmMDResponsibility.Add(response);
                        db.SaveChanges();
                        db.qmLog.Add(new qmLog()
                        {
                            Action = "INSERT",
                            ActionDate = DateTime.Now,
                            TableName = "qmMDResponsibility",
                            UserID = Convert.ToInt32(Session[Constants.SessionKeys.MagicUser])
                        });
                        db.SaveChanges();
                    }
                }
            }
            return RedirectToAction("/MainDisplay");
        }

        #endregion

        #region Counter Display
        /// <summary>
        /// Lists counter displays with all interfaces, so the view can show each display's
        /// interface name. r is forwarded as returncode.
        /// </summary>
        public ActionResult CounterDisplay(int? r)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                List<qmCounterDisplay> display = db.qmCounterDisplay.ToList();
                List<qmInterface> interfaces = db.qmInterface.ToList();

                ViewBag.display = display;
                ViewBag.interfaces = interfaces;
                ViewBag.returncode = r;
            }

            return View();
        }

        /// <summary>
        /// Opens CounterDisplayForm for a new counter display only when the license check passes,
        /// using field 6 as the cap. Field 6 is parsed without the character cleanup applied to
        /// fields 7, 8 and 9.
        /// </summary>
        public ActionResult CreateCounterDisplay()
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                qmLicense licensecontrol = db.qmLicense.OrderByDescending(x => x.ActivationDate).FirstOrDefault();
                qmConfig confighotel = db.qmConfig.FirstOrDefault();
                int hardcount = db.qmCounterDisplay.Count();
                if (licensecontrol == null)
                {
                    return RedirectToAction("CounterDisplay", "Hardware", new { r = 99 });
                }
                else
                {
                    string Value = CryptoHelper.Decrypt(licensecontrol.LicenseCode, "LICENSE-KEY-PLACEHOLDER");

                    string[] numbers = Value.Split('|');

                    string PlaceName = numbers[0];
                    string StringDate = numbers[1];


                    //Last Control
                    DateTime ActivationDate = DateTime.Parse(StringDate);
                    // For example, a field 6 of "20" with 19 existing counter displays opens the
                    // form, and with 20 it redirects with r = 99.
                    if (licensecontrol != null && confighotel.PlaceName == PlaceName && DateTime.Now <= ActivationDate && hardcount < int.Parse(numbers[6]))
                    {
                        CounterDisplayViewModel viewModel = new CounterDisplayViewModel();
                        // A second context is opened inside the first only to fill the form's
                        // lists. The interface marking is the same calculation as in
                        // AssignMainDisplay and is never saved.
                        using (EvneNoEntities context = new EvneNoEntities())
                        {
                            viewModel.Terminals = context.qmTerminal.ToList();
                            viewModel.Branches = context.qmBranch.ToList();
                            List<qmInterface> interfaces = context.qmInterface.ToList();

                            foreach (var intfc in interfaces)
                            {
                                int counterDisplays = context.qmCounterDisplay.Where(x => x.InterfaceID == intfc.InterfaceID).Count();
                                List<qmMDResponsibility> mdResponsibilities = context.qmMDResponsibility.Where(x => x.InterfaceID == intfc.InterfaceID).ToList();
                                int rowpiecescount = 0;
                                foreach (var resp in mdResponsibilities)
                                {
                                    qmMainDisplay display = context.qmMainDisplay.Where(x => x.MainDisplayID == resp.MainDisplayID).FirstOrDefault();
                                    rowpiecescount = rowpiecescount + display.RowPiece;
                                }

                                int control = counterDisplays + rowpiecescount;

                                // Interfaces whose counter displays plus responsibility RowPieces
                                // exceed 50 get the suffix, which the form's interface list then
                                // shows.
                                if (control > 50)
                                {
                                    intfc.InterfaceName = intfc.InterfaceName + " [OVERLOADED]";
                                }
                            }
                            viewModel.Interfaces = interfaces;
                        }
                        // Starting values for a new counter display. CounterDisplay must already
                        // exist on the view model, because its properties are set directly.
                        viewModel.CounterDisplay.FakeID = 0;
                        viewModel.CounterDisplay.DimmingTime = 0;
                        viewModel.CounterDisplay.FlashCount = 3;
                        viewModel.CounterDisplay.StandartFont = true;
                        viewModel.CounterDisplay.RightToLeft = true;
                        viewModel.CounterDisplay.DisplayID = 1;
                        viewModel.CounterDisplay.ArabicTime = 0;
                        viewModel.CounterDisplay.ScrollMessageTime = 0;
                        viewModel.CounterDisplay.Contrast = 175;
                        return View("CounterDisplayForm", viewModel);
                    }
                    else
                    {
                        return RedirectToAction("CounterDisplay", "Hardware", new { r = 99 });
                    }
                }
            }
        }

        /// <summary>
        /// Fills the same form lists and interface marks as the create form, plus the stored row.
        /// An unknown ID leaves CounterDisplay null, while the lists are still filled.
        /// </summary>
        public ActionResult EditCounterDisplay(int CounterDisplayID)
        {
            CounterDisplayViewModel viewModel = new CounterDisplayViewModel();
            using (EvneNoEntities db = new EvneNoEntities())
            {
                viewModel.CounterDisplay = db.qmCounterDisplay.Find(CounterDisplayID);
                viewModel.Terminals = db.qmTerminal.ToList();
                viewModel.Branches = db.qmBranch.ToList();
                List<qmInterface> interfaces = db.qmInterface.ToList();

                foreach (var intfc in interfaces)
                {
                    int counterDisplays = db.qmCounterDisplay.Where(x => x.InterfaceID == intfc.InterfaceID).Count();
                    List<qmMDResponsibility> mdResponsibilities = db.qmMDResponsibility.Where(x => x.InterfaceID == intfc.InterfaceID).ToList();
                    int rowpiecescount = 0;
                    foreach (var resp in mdResponsibilities)
                    {
                        qmMainDisplay display = db.qmMainDisplay.Where(x => x.MainDisplayID == resp.MainDisplayID).FirstOrDefault();
                        rowpiecescount = rowpiecescount + display.RowPiece;
                    }

                    int control = counterDisplays + rowpiecescount;

                    if (control > 50)
                    {
                        intfc.InterfaceName = intfc.InterfaceName + " [OVERLOADED]";
                    }
                }
                viewModel.Interfaces = interfaces;
            }
            return View("CounterDisplayForm", viewModel);
        }

        /// <summary>
        /// Validates with CounterDisplayValidator against ModelState and shows the posted model
        /// again in the form on failure. Otherwise the row is inserted or updated depending on its
        /// IDs, and each save is followed by a log row.
        /// </summary>
        [HttpPost]
        public ActionResult SaveCounterDisplay(CounterDisplayViewModel viewModel)
        {
            var valid = base.Validate(viewModel, new CounterDisplayValidator(), ModelState);
            if (!valid)
                return View("CounterDisplayForm", viewModel);

            using (EvneNoEntities db = new EvneNoEntities())
            {
                if (viewModel.CounterDisplay.CounterDisplayID == 0 || viewModel.CounterDisplay.InterfaceID == 0)
                {
                    db.qmCounterDisplay.Add(viewModel.CounterDisplay);
                    db.Entry(viewModel.CounterDisplay).State = System.Data.Entity.EntityState.Added;
                    db.SaveChanges();

                    db.qmLog.Add(new qmLog() { Action = "INSERT", ActionDate = DateTime.Now, TableName = "qmCounterDisplay", UserID = Convert.ToInt32(Session[Constants.SessionKeys.MagicUser]) });
                    db.SaveChanges();
                }
                else if (viewModel.CounterDisplay.CounterDisplayID > 0 || viewModel.CounterDisplay.InterfaceID > 0)
                {
                    // Attaching the posted object and marking it Modified writes every mapped
                    // column, so values the form did not post are stored as the binder left them.
                    db.qmCounterDisplay.Attach(viewModel.CounterDisplay);
                    db.Entry(viewModel.CounterDisplay).State = System.Data.Entity.EntityState.Modified;
                    db.SaveChanges();

                    db.qmLog.Add(new qmLog() { Action = "UPDATE", ActionDate = DateTime.Now, TableName = "qmCounterDisplay", UserID = Convert.ToInt32(Session[Constants.SessionKeys.MagicUser]) });
                    db.SaveChanges();
                }
            }
            return RedirectToAction("CounterDisplay");
        }

        /// <summary>
        /// Deletes only the counter display row; no related rows are removed here. An unknown ID
        /// makes Remove(null) throw.
        /// </summary>
        public ActionResult DeleteCounterDisplay(int CounterDisplayID)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                qmCounterDisplay data = db.qmCounterDisplay.Find(CounterDisplayID);
                db.qmCounterDisplay.Remove(data);
                db.Entry(data).State = System.Data.Entity.EntityState.Deleted;
                db.SaveChanges();

                db.qmLog.Add(new qmLog()
                {
                    Action = "DELETE",
                    ActionDate = DateTime.Now,
                    TableName = "qmCounterDisplay",
                    UserID = Convert.ToInt32(Session[Constants.SessionKeys.MagicUser])
                });
                db.SaveChanges();
            }
            return RedirectToAction("/CounterDisplay");
        }

        #endregion

        #region Kiosk

        /// <summary>
        /// Lists kiosks with every design and branch, so the view can resolve each kiosk's design
        /// and branch names. All three tables are read without filtering.
        /// </summary>
        public ActionResult Kiosk(int? r)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                List<qmKiosk> data = db.qmKiosk.ToList();
                List<qmScreenDesign> design = db.qmScreenDesign.ToList();
                List<qmBranch> branch = db.qmBranch.ToList();

                ViewBag.data = data;
                ViewBag.designs = design;
                ViewBag.branches = branch;
                ViewBag.returncode = r;
            }
            return View();
        }

        /// <summary>
        /// Loads the kiosk and resolves its current design and branch names for display. Unlike
        /// CreateKiosk, the design list here is not filtered by DesignType.
        /// </summary>
        public ActionResult EditKiosk(int KioskID)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                qmKiosk kiosk = db.qmKiosk.Find(KioskID);
                List<qmScreenDesign> designs = db.qmScreenDesign.ToList();
                List<qmBranch> branches = db.qmBranch.ToList();
                // Both name lookups call FirstOrDefault() and then read the name, so a kiosk whose
                // design or branch row no longer exists throws here. An unknown KioskID makes
                // kiosk null and fails on the same line.
                string design = designs.Where(x => x.ScreenDesignID == kiosk.ScreenDesignID).FirstOrDefault().DesignName;
                string branch = branches.Where(x => x.BranchID == kiosk.BranchID).FirstOrDefault().BranchName;
                ViewBag.data = kiosk;
                ViewBag.design = design;
                ViewBag.branch = branch;
                ViewBag.designs = designs;
                ViewBag.branches = branches;

            }
            return View();
        }

        /// <summary>
        /// KioskID selects the row to change. ScreenDesignID and BranchID come from the raw form
        /// values, where a missing value becomes 0, and the other five fields come from the bound
        /// kiosk.
        /// </summary>
        [HttpPost]
        public ActionResult EditKiosk(qmKiosk kiosk, FormCollection form, int KioskID)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                qmKiosk existing = db.qmKiosk.Find(KioskID);
                int screenDesignId = Convert.ToInt32(form.Get("ScreenDesignID"));
                int branchId = Convert.ToInt32(form.Get("BranchID"));
                existing.ScreenDesignID = screenDesignId;
                existing.BranchID = branchId;
                existing.IPAddress = kiosk.IPAddress;
                existing.KioskLocation = kiosk.KioskLocation;
                existing.KioskName = kiosk.KioskName;
                existing.PortNumber = kiosk.PortNumber;
                existing.QoSLock = kiosk.QoSLock;
                // The row is already tracked after Find, and Modified marks all of its properties
                // for update.
                db.Entry(existing).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();

                db.qmLog.Add(new qmLog() { Action = "UPDATE", ActionDate = DateTime.Now, TableName = "qmKiosk", UserID = Convert.ToInt32(Session[Constants.SessionKeys.MagicUser]) });
                db.SaveChanges();
            }
            return RedirectToAction("Kiosk", "Hardware");
        }

        /// <summary>
        /// Opens the kiosk create form only when the license check passes, with field 3 as the cap.
        /// Only designs with DesignType 1 are offered.
        /// </summary>
        public ActionResult CreateKiosk()
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                qmLicense licensecontrol = db.qmLicense.OrderByDescending(x => x.ActivationDate).FirstOrDefault();
                qmConfig confighotel = db.qmConfig.FirstOrDefault();
                int hardcount = db.qmKiosk.Count();
                if (licensecontrol == null)
                {
                    return RedirectToAction("Kiosk", "Hardware", new { r = 99 });
                }
                else
                {
                    string Value = CryptoHelper.Decrypt(licensecontrol.LicenseCode, "LICENSE-KEY-PLACEHOLDER");

                    string[] numbers = Value.Split('|');

                    string PlaceName = numbers[0];
                    string StringDate = numbers[1];


                    //Last Control
                    DateTime ActivationDate = DateTime.Parse(StringDate);
                    // For example, a field 3 of "2" allows a third kiosk to be created only while
                    // the table holds fewer than two rows. At two rows the redirect with r = 99 is
                    // taken.
                    if (licensecontrol != null && confighotel.PlaceName == PlaceName && DateTime.Now <= ActivationDate && hardcount < int.Parse(numbers[3]))
                    {
                        List<qmScreenDesign> designs = db.qmScreenDesign.Where(x => x.DesignType == 1).ToList();
                        List<qmBranch> branches = db.qmBranch.ToList();
                        ViewBag.designs = designs;
                        ViewBag.branches = branches;
                    }
                    else
                    {
                        return RedirectToAction("Kiosk", "Hardware", new { r = 99 });
                    }
                    return View();
                }
            }
        }

        /// <summary>
        /// Copies values into a new entity, so only the seven listed fields come from the request.
        /// The design and branch IDs are converted from the form and throw on non-numeric text
        /// before anything is saved.
        /// </summary>
        [HttpPost]
        public ActionResult CreateKiosk(qmKiosk formkiosk, FormCollection form)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                qmKiosk kiosk = new qmKiosk();

                int screenDesignId = Convert.ToInt32(form.Get("ScreenDesignID"));
                int branchId = Convert.ToInt32(form.Get("BranchID"));
                kiosk.ScreenDesignID = screenDesignId;
                kiosk.BranchID = branchId;

                kiosk.IPAddress = formkiosk.IPAddress;
                kiosk.KioskLocation = formkiosk.KioskLocation;
                kiosk.KioskName = formkiosk.KioskName;
                kiosk.PortNumber = formkiosk.PortNumber;
                kiosk.QoSLock = formkiosk.QoSLock;
                db.qmKiosk.Add(kiosk);
                db.Entry(kiosk).State = System.Data.Entity.EntityState.Added;

                db.SaveChanges();

                db.qmLog.Add(new qmLog() { Action = "INSERT", ActionDate = DateTime.Now, TableName = "qmKiosk", UserID = Convert.ToInt32(Session[Constants.SessionKeys.MagicUser]) });
                db.SaveChanges();
            }
            return RedirectToAction("Kiosk", "Hardware");
        }

        /// <summary>
        /// Deletes only the kiosk row and logs it. An unknown ID makes Remove(null) throw before
        /// any save.
        /// </summary>
        public ActionResult DeleteKiosk(int KioskID)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                qmKiosk kiosk = db.qmKiosk.Find(KioskID);
                db.qmKiosk.Remove(kiosk);
                db.Entry(kiosk).State = System.Data.Entity.EntityState.Deleted;
                db.SaveChanges();
                db.qmLog.Add(new qmLog() { Action = "DELETE", ActionDate = DateTime.Now, TableName = "qmKiosk", UserID = Convert.ToInt32(Session[Constants.SessionKeys.MagicUser]) });
                db.SaveChanges();
            }
            return RedirectToAction("Kiosk", "Hardware");
        }

        #endregion Kiosk

        #region Interface

        /// <summary>
        /// Loads the interfaces together with branches, counter displays, main displays and every
        /// responsibility, so the view can show usage for each interface. Every table is read in
        /// full.
        /// </summary>
        public ActionResult Interface(int? r)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                List<qmInterface> data = db.qmInterface.ToList();
                List<qmBranch> branches = db.qmBranch.ToList();
                List<qmCounterDisplay> counters = db.qmCounterDisplay.ToList();
                List<qmMainDisplay> maindisplays = db.qmMainDisplay.ToList();
                List<qmMDResponsibility> maindisplayresponsibility = db.qmMDResponsibility.ToList();

                ViewBag.data = data;
                ViewBag.branches = branches;
                ViewBag.counters = counters;
                ViewBag.maindisplays = maindisplays;
                ViewBag.maindisplayresponsibility = maindisplayresponsibility;
                ViewBag.returncode = r;
            }
            return View();
        }

        /// <summary>
        /// Resolves the branch name of the interface with FirstOrDefault().BranchName, so an
        /// interface whose branch row is missing, or an unknown InterfaceID, throws here.
        /// </summary>
        public ActionResult EditInterface(int InterfaceID)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                qmInterface sinterface = db.qmInterface.Find(InterfaceID);
                List<qmBranch> branches = db.qmBranch.ToList();
                string branch = branches.Where(x => x.BranchID == sinterface.BranchID).FirstOrDefault().BranchName;
                ViewBag.data = sinterface;
                ViewBag.branch = branch;
                ViewBag.branches = branches;

            }
            return View();
        }

        /// <summary>
        /// Copies the branch from the raw form value and the name, IP address, line number and
        /// protocol from the bound model onto the stored row.
        /// </summary>
        [HttpPost]
        public ActionResult EditInterface(qmInterface sinterface, FormCollection form, int InterfaceID)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                qmInterface existing = db.qmInterface.Find(InterfaceID);
                int branchId = Convert.ToInt32(form.Get("BranchID"));
                existing.BranchID = branchId;

                existing.InterfaceName = sinterface.InterfaceName;
                existing.IPAddress = sinterface.IPAddress;
                existing.LineNumber = sinterface.LineNumber;
                existing.Protocol = sinterface.Protocol;
                db.Entry(existing).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();

                db.qmLog.Add(new qmLog() { Action = "UPDATE", ActionDate = DateTime.Now, TableName = "qmInterface", UserID = Convert.ToInt32(Session[Constants.SessionKeys.MagicUser]) });
                db.SaveChanges();
            }
            return RedirectToAction("Interface", "Hardware");
        }

        /// <summary>
        /// Opens the interface create form only when the license check passes, with field 8 as the
        /// cap after removing characters outside tab, line breaks and printable ASCII.
        /// </summary>
        public ActionResult CreateInterface()
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                qmLicense licensecontrol = db.qmLicense.OrderByDescending(x => x.ActivationDate).FirstOrDefault();
                qmConfig confighotel = db.qmConfig.FirstOrDefault();
                int hardcount = db.qmInterface.Count();
                if (licensecontrol == null)
                {
                    return RedirectToAction("Interface", "Hardware", new { r = 99 });
                }
                else
                {
                    string Value = CryptoHelper.Decrypt(licensecontrol.LicenseCode, "LICENSE-KEY-PLACEHOLDER");

                    string[] numbers = Value.Split('|');

                    string PlaceName = numbers[0];
                    string StringDate = numbers[1];


                    //Last Control
                    DateTime ActivationDate = DateTime.Parse(StringDate);
                    // For example, a field 8 of "4" plus a trailing control character is read as
                    // 4, so a fifth interface cannot be created while four exist.
                    if (licensecontrol != null && confighotel.PlaceName == PlaceName && DateTime.Now <= ActivationDate && hardcount < int.Parse(System.Text.RegularExpressions.Regex.Replace(numbers[8], @"[^\u0009\u000A\u000D\u0020-\u007E]", "")))
                    {
                        List<qmBranch> branches = db.qmBranch.ToList();
                        ViewBag.branches = branches;
                    }
                    else
                    {
                        return RedirectToAction("Interface", "Hardware", new { r = 99 });
                    }
                    return View();
                }
            }
        }

        /// <summary>
        /// Builds a new entity, so only the branch and the four copied fields come from the
        /// request. A missing BranchID value is stored as 0.
        /// </summary>
        [HttpPost]
        public ActionResult CreateInterface(qmInterface forminterface, FormCollection form)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                qmInterface sinterface = new qmInterface();

                int branchId = Convert.ToInt32(form.Get("BranchID"));
                sinterface.BranchID = branchId;

                sinterface.InterfaceName = forminterface.InterfaceName;
                sinterface.IPAddress = forminterface.IPAddress;
                sinterface.LineNumber = forminterface.LineNumber;
                sinterface.Protocol = forminterface.Protocol;
                db.qmInterface.Add(sinterface);
                db.Entry(sinterface).State = System.Data.Entity.EntityState.Added;

                db.SaveChanges();

                db.qmLog.Add(new qmLog() { Action = "INSERT", ActionDate = DateTime.Now, TableName = "qmInterface", UserID = Convert.ToInt32(Session[Constants.SessionKeys.MagicUser]) });
                db.SaveChanges();
            }
            return RedirectToAction("Interface", "Hardware");
        }

        /// <summary>
        /// Deleting an interface also deletes its counter displays, the responsibilities pointing
        /// at it, and every main display reached through those responsibilities. This happens even
        /// when such a display also has responsibilities on other interfaces.
        /// </summary>
        public ActionResult DeleteInterface(int InterfaceID)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                qmInterface sinterface = db.qmInterface.Find(InterfaceID);
                List<qmCounterDisplay> counterDisplays = db.qmCounterDisplay.Where(x => x.InterfaceID == InterfaceID).ToList();
                List<qmMDResponsibility> mdresponses = db.qmMDResponsibility.Where(x => x.InterfaceID == InterfaceID).ToList();
                List<qmMainDisplay> mainDisplays = new List<qmMainDisplay>();
                foreach (var item in mdresponses)
                {
                    // One query per responsibility. The same display can be added more than once
                    // when several responsibilities point at it.
                    mainDisplays.AddRange(db.qmMainDisplay.Where(x => x.MainDisplayID == item.MainDisplayID).ToList());
                }
                // Queries within one context return the same tracked object for the same row, so
                // Distinct collapses repeated displays by reference before they are removed.
                mainDisplays = mainDisplays.Distinct().ToList();

                db.qmCounterDisplay.RemoveRange(counterDisplays);
                db.qmMDResponsibility.RemoveRange(mdresponses);
                // All the removals, including the interface itself, are committed by the single
                // SaveChanges below, so they succeed or fail together.
                db.qmMainDisplay.RemoveRange(mainDisplays);

                db.qmInterface.Remove(sinterface);
                db.Entry(sinterface).State = System.Data.Entity.EntityState.Deleted;
                db.SaveChanges();

                db.qmLog.Add(new qmLog()
                {
                    Action = "DELETE",
                    ActionDate = DateTime.Now,
                    TableName = "qmInterface",
                    UserID = Convert.ToInt32(Session[Constants.SessionKeys.MagicUser])
                });
                db.SaveChanges();
            }
            return RedirectToAction("Interface", "Hardware");
        }

        #endregion Interface


        #region Votebook

        /// <summary>
        /// Lists votebooks with their screen design and survey. designs and surveys are filled in
        /// the same order as data, and a missing row leaves a null at that index.
        /// </summary>
        public ActionResult Votebook(int? r)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                List<qmVotebook> data = db.qmVotebook.ToList();
                List<qmScreenDesign> designs = new List<qmScreenDesign>();
                List<qmSurvey> surveys = new List<qmSurvey>();
                foreach (var item in data)
                {
                    designs.Add(db.qmScreenDesign.Find(item.ScreenDesignID));
                    surveys.Add(db.qmSurvey.Find(item.SurveyID));

                }
                ViewBag.designs = designs;
                ViewBag.data = data;
                ViewBag.surveys = surveys;
                ViewBag.returncode = r;
            }
            return View();
        }

        /// <summary>
        /// Opens the votebook create form only when the license check passes, reading the cap from
        /// field 9 after the same character cleanup as fields 7 and 8. It offers designs with
        /// DesignType 4, all surveys, and all terminals for the trigger choice.
        /// </summary>
        public ActionResult CreateVotebook()
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                qmLicense licensecontrol = db.qmLicense.OrderByDescending(x => x.ActivationDate).FirstOrDefault();
                qmConfig confighotel = db.qmConfig.FirstOrDefault();
                int hardcount = db.qmVotebook.Count();
                if (licensecontrol == null)
                {
                    return RedirectToAction("Votebook", "Hardware", new { r = 99 });
                }
                else
                {
                    string Value = CryptoHelper.Decrypt(licensecontrol.LicenseCode, "LICENSE-KEY-PLACEHOLDER");

                    string[] numbers = Value.Split('|');

                    string PlaceName = numbers[0];
                    string StringDate = numbers[1];


                    //Last Control
                    DateTime ActivationDate = DateTime.Parse(StringDate);
                    // The place, date and count conditions are combined the same way as in the
                    // other create forms, with the count compared against the cleaned field 9.
                    if (licensecontrol != null && confighotel.PlaceName == PlaceName && DateTime.Now <= ActivationDate && hardcount <= int.Parse(System.Text.RegularExpressions.Regex.Replace(numbers[9], @"[^\u0009\u000A\u000D\u0020-\u007E]", "")))
                    {
                        List<qmScreenDesign> designs = db.qmScreenDesign.Where(x => x.DesignType == 4).ToList();
                        List<qmSurvey> surveys = db.qmSurvey.ToList();
                        List<qmTerminal> terminals = db.qmTerminal.ToList();
                        ViewBag.designs = designs;
                        ViewBag.surveys = surveys;
                        ViewBag.terminals = terminals;
                    }
                    else
                    {
                        return RedirectToAction("Votebook", "Hardware", new { r = 99 });
                    }
                    return View();
                }
            }
        }

        /// <summary>
        /// Reads the design, terminal and survey IDs from the raw form values and copies the name,
        /// IP and sleep video URL from the bound model into a new entity.
        /// </summary>
        [HttpPost]
        public ActionResult CreateVotebook(qmVotebook formvotebook, FormCollection form)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                int screendesignid = Convert.ToInt32(form.Get("ScreenDesignID"));
                int terminalid = Convert.ToInt32(form.Get("TerminalID"));
                int surveyid = Convert.ToInt32(form.Get("SurveyID"));
                // A TerminalID of 0, or a missing field that Convert.ToInt32 turns into 0, stores
                // no trigger terminal. For example, "0" gives null and "4" gives 4. Negative
                // values are also stored as null.
                int? triggerTerminalId = null;
                if (terminalid > 0)
                {
                    triggerTerminalId = terminalid;
                }

                qmVotebook vote = new qmVotebook()
                {
                    ScreenDesignID = screendesignid,
                    SleepVideoURL = formvotebook.SleepVideoURL,
                    SurveyID = surveyid,
                    TriggerTerminalID = triggerTerminalId,
                    VotebookIP = formvotebook.VotebookIP,
                    VotebookName = formvotebook.VotebookName
                };
                db.qmVotebook.Add(vote);
                db.Entry(vote).State = System.Data.Entity.EntityState.Added;

                db.SaveChanges();

                db.qmLog.Add(new qmLog() { Action = "INSERT", ActionDate = DateTime.Now, TableName = "qmVotebook", UserID = Convert.ToInt32(Session[Constants.SessionKeys.MagicUser]) });
                db.SaveChanges();
            }
            return RedirectToAction("Votebook", "Hardware");
        }

        /// <summary>
        /// Loads the votebook and the same DesignType 4 designs, surveys and terminals as the
        /// create form. An unknown ID leaves data null.
        /// </summary>
        public ActionResult EditVotebook(int VotebookID)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                qmVotebook data = db.qmVotebook.Find(VotebookID);
                List<qmScreenDesign> designs = db.qmScreenDesign.Where(x => x.DesignType == 4).ToList();
                List<qmSurvey> surveys = db.qmSurvey.ToList();
                List<qmTerminal> terminals = db.qmTerminal.ToList();
                ViewBag.designs = designs;
                ViewBag.surveys = surveys;
                ViewBag.terminals = terminals;
                ViewBag.data = data;
            }
            return View();
        }

        /// <summary>
        /// Applies the same trigger rule as CreateVotebook: a terminal ID of 0 or less clears
        /// TriggerTerminalID. An unknown VotebookID makes vote null and the first assignment throw.
        /// </summary>
        [HttpPost]
        public ActionResult EditVotebook(qmVotebook data, FormCollection form, int VotebookID)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                qmVotebook vote = db.qmVotebook.Find(VotebookID);
                int screendesignid = Convert.ToInt32(form.Get("ScreenDesignID"));
                int terminalid = Convert.ToInt32(form.Get("TerminalID"));
                int surveyid = Convert.ToInt32(form.Get("SurveyID"));
                int? triggerTerminalId = null;
                if (terminalid > 0)
                {
                    triggerTerminalId = terminalid;
                }
                vote.ScreenDesignID = screendesignid;
                vote.SleepVideoURL = data.SleepVideoURL;
                vote.SurveyID = surveyid;
                vote.TriggerTerminalID = triggerTerminalId;
                vote.VotebookIP = data.VotebookIP;
                vote.VotebookName = data.VotebookName;
                // The row is already tracked after Find. Modified writes all of its columns,
                // including the six just copied.
                db.Entry(vote).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();

                db.qmLog.Add(new qmLog() { Action = "UPDATE", ActionDate = DateTime.Now, TableName = "qmVotebook", UserID = Convert.ToInt32(Session[Constants.SessionKeys.MagicUser]) });
                db.SaveChanges();
            }
            return RedirectToAction("Votebook", "Hardware");
        }

        /// <summary>
        /// Deletes only the votebook row and logs it. An unknown ID makes Remove(null) throw before
        /// any save.
        /// </summary>
        public ActionResult DeleteVotebook(int VotebookID)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                qmVotebook data = db.qmVotebook.Find(VotebookID);
                db.qmVotebook.Remove(data);
                db.Entry(data).State = System.Data.Entity.EntityState.Deleted;
                db.SaveChanges();

                db.qmLog.Add(new qmLog()
                {
                    Action = "DELETE",
                    ActionDate = DateTime.Now,
                    TableName = "qmVotebook",
                    UserID = Convert.ToInt32(Session[Constants.SessionKeys.MagicUser])
                });
                db.SaveChanges();
            }
            return RedirectToAction("Votebook", "Hardware");
        }


        #endregion

    }
}
