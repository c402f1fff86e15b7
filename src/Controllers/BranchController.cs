/*
 * Lists, creates, edits and deletes branch records, and writes a qmLog row after each create, edit
 * and delete post, taking the user id from Session["MagicUser"]. Every action opens its own
 * EvneNoEntities context in a using block and hands data to its view through ViewBag. Creating a
 * branch is gated by LicenseAllowsNewBranch, on both the form request and the post. Deletion is
 * two steps: PrepareDelete collects the records that reference the branch for display, and
 * DeleteBranch runs the same queries again, then moves or removes those records before removing
 * the branch.
 */
using Dorrabex.EvneNo.Web.Domain.Helpers;
using Dorrabex.EvneNo.Web.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public class BranchController : Controller
    {
        /// <summary>
        /// Loads every branch into ViewBag.model and passes r through as ViewBag.returncode, so the
        /// view can show an outcome code. For example, the create actions redirect here with r = 99
        /// when the license check refuses a new branch.
        /// </summary>
        [IsLogged]
        public ActionResult Index(int? r)
        {

            using (EvneNoEntities context = new EvneNoEntities())
            {
                List<qmBranch> data = new List<qmBranch>();
                data = context.qmBranch.ToList();
                // ToList loads the rows before the context is disposed at the end of the using
                // block, so the view can enumerate them without a live context.
                ViewBag.model = data;
           }
            ViewBag.returncode = r;
            return View();
        }

        /// <summary>
        /// Shows the create form only while the license still allows another branch, and gives the
        /// view the full branch list.
        /// </summary>
        [IsLogged]
        public ActionResult CreateBranch()
        {
            using (EvneNoEntities context = new EvneNoEntities())
            {
                if (LicenseAllowsNewBranch(context))
                {

                    List<qmBranch> data = new List<qmBranch>();
                    data = context.qmBranch.ToList();
                    ViewBag.model = data;
                    return View();
                }
                else
                {
                    return RedirectToAction("Index", "Branch", new { r = 99 });

                }
            }
        }

        /// <summary>
        /// Takes the license with the latest ActivationDate, decrypts its code and splits it on '|'
        /// into a place name, an end date and a branch limit. It returns true only when the place
        /// name equals the configured PlaceName, the current time is not past the end date, and the
        /// current branch count is below the limit. For example, with a limit field of 5, four
        /// existing branches pass (4 &lt; 5) but five fail (5 &lt; 5 is false). When no license row
        /// exists, it returns false.
        /// </summary>
        private static bool LicenseAllowsNewBranch(EvneNoEntities context)
        {
            qmLicense lc = context.qmLicense.OrderByDescending(x => x.ActivationDate).FirstOrDefault();
            qmConfig cf = context.qmConfig.FirstOrDefault();
            // The count covers every branch row, both top-level branches and those under another
            // branch.
            int brcn = (context.qmBranch.Count());
            if (lc == null)
            {
                return false;
            }
            string decvalue = CryptoHelper.Decrypt(lc.LicenseCode, "LICENSE_KEY_PLACEHOLDER");
            string[] licsum = decvalue.Split('|');
            string placename = licsum[0];
            string enddate = licsum[1];
            // DateTime.Parse and int.Parse throw on malformed fields, and a code with fewer than
            // three '|' parts throws when indexed. Such a license therefore raises an exception
            // rather than returning false.
            DateTime enddt = DateTime.Parse(enddate);
            return cf.PlaceName == placename && DateTime.Now <= enddt && brcn < int.Parse(licsum[2]);
        }


        /// <summary>
        /// The license is checked again here, so the branch limit also holds when the form is
        /// posted directly.
        /// </summary>
        [IsLogged]
        [HttpPost]
        public ActionResult CreateBranch(qmBranch branchinfo, FormCollection formCollection)
        {
            using (EvneNoEntities context = new EvneNoEntities())
            {
                if (!LicenseAllowsNewBranch(context))
                {
                    return RedirectToAction("Index", "Branch", new { r = 99 });
                }

                // When the posted value is the literal text "null", the new branch becomes its own
                // central branch below.
                string subBranchId = formCollection.Get("SubBranchID");

                // Only these fields come from the bound model. CreationDate is set on the server,
                // and CentralBranchID is left at its default until the step below.
                qmBranch create = new qmBranch() { BranchCode = branchinfo.BranchCode, BranchName = branchinfo.BranchName, CreationDate = DateTime.Now, IPAddress = branchinfo.IPAddress, PortNumber = branchinfo.PortNumber };

                context.qmBranch.Add(create);
                context.Entry(create).State = EntityState.Added;
                // Saving first lets the database assign BranchID, which the self-reference below
                // needs.
                context.SaveChanges();


                if (subBranchId == "null")
                {

                    // Takes the row with the highest BranchID and sets its CentralBranchID to that
                    // same id, which is how a top-level branch is marked. For example, a branch
                    // saved with BranchID 12 gets CentralBranchID 12.
                    qmBranch selected = context.qmBranch.OrderByDescending(x => x.BranchID).Take(1).FirstOrDefault();

                    selected.CentralBranchID = selected.BranchID;
                    context.qmBranch.Attach(selected);
                    context.Entry(selected).State = EntityState.Modified;
                    context.SaveChanges();

                }

                // Convert.ToInt32 turns a null session value into 0, so the log row then carries
                // user id 0.
                qmLog log = new qmLog() { Action = "INSERT", ActionDate = DateTime.Now, TableName = "qmBranch", UserID = Convert.ToInt32(Session["MagicUser"]) };

                context.qmLog.Add(log);
                context.SaveChanges();

            }
            return RedirectToAction("Index");

        }

        /// <summary>
        /// Find returns null for an unknown id, so the view then receives null in ViewBag.data. The
        /// full branch list is passed as ViewBag.dataitem.
        /// </summary>
        [IsLogged]
        public ActionResult EditBranch(int BranchID)
        {
            using (EvneNoEntities context = new EvneNoEntities())
            {


                qmBranch data = new qmBranch();
                data = context.qmBranch.Find(BranchID);
                ViewBag.data = data;

                List<qmBranch> branches = new List<qmBranch>();

                branches = context.qmBranch.ToList();
                ViewBag.dataitem = branches;
            }



            return View();
        }

        /// <summary>
        /// Loads the tracked row and overwrites its code, name, address, port and CentralBranchID.
        /// CentralBranchID comes from the SubBranchID form value: a missing value converts to 0,
        /// and the text "null" makes Convert.ToInt32 throw a FormatException.
        /// </summary>
        [IsLogged]
        [HttpPost]
        public ActionResult EditBranch(qmBranch branch, int BranchID, FormCollection collection)
        {

            using (EvneNoEntities context = new EvneNoEntities())
            {
                string subBranchId = collection.Get("SubBranchID");
                qmBranch update = new qmBranch();
                update = context.qmBranch.Find(BranchID);
                update.CentralBranchID = Convert.ToInt32(subBranchId);
                update.BranchCode = branch.BranchCode;
                update.BranchName = branch.BranchName;
                update.IPAddress = branch.IPAddress;
                update.PortNumber = branch.PortNumber;

                // Marking the entry Modified makes the update write every mapped column, not only
                // the ones that changed.
                context.Entry(update).State = EntityState.Modified;

                context.SaveChanges();


                qmLog log = new qmLog() { Action = "UPDATE", ActionDate = DateTime.Now, TableName = "qmBranch", UserID = Convert.ToInt32(Session["MagicUser"]) };

                context.qmLog.Add(log);
                context.SaveChanges();

            }

            return RedirectToAction("/");


        }



        /// <summary>
        /// Gathers, without changing anything, every record that references the branch, so the view
        /// can show what a deletion would touch. The child-branch query excludes the branch itself
        /// because a top-level branch points at its own id.
        /// </summary>
        [IsLogged]
        public ActionResult PrepareDelete(int BranchID)
        {
            using (EvneNoEntities context = new EvneNoEntities())
            {
                qmBranch data = new qmBranch();
                data = context.qmBranch.Find(BranchID);

                //Alt Bank
                var CentralBranches = context.qmBranch.Where(x => x.CentralBranchID == BranchID && x.BranchID != BranchID).ToList();

                //Gruplar
                var BranchGroups = context.qmBranchGroupMatch.Where(x => x.BranchID == BranchID).ToList();
                var TargetGroups = new List<qmBranchGroup>();

                foreach (var item in BranchGroups)
                {
                  // Each group is loaded with a separate Find. If a group row is missing, Find
                  // returns null and that null is added to the list.
                  TargetGroups.Add(context.qmBranchGroup.Find(item.BranchGroupID));
                }

                //DigitalSignages
                var DigitalSignages = context.qmDigitalSignage.Where(x => x.BranchID == BranchID).ToList();

                //Kiosklar
                var Kiosks = context.qmKiosk.Where(x => x.BranchID == BranchID).ToList();

                //Limitler
                var Limits = context.qmLimitRule.Where(x => x.BranchID == BranchID).ToList();

                //Anketler
                var BranchSurveys = context.qmSurveyBranchMatch.Where(x => x.BranchID == BranchID).ToList();
                var Surveys = new List<qmSurvey>();

                foreach (var item in BranchSurveys)
                {
                    Surveys.Add(context.qmSurvey.Find(item.SurveyID));
                }

                //Terminaller
                var Terminals = context.qmTerminal.Where(x => x.BranchID == BranchID).ToList();

                //Ticketlar
                var Tickets = context.qmTicket.Where(x => x.BranchID == BranchID).ToList();

                //Kullanıcılar
                var UserBranches = context.qmUserBranch.Where(x => x.BranchID == BranchID).ToList();
                var Users = new List<qmUser>();

                foreach (var item in UserBranches)
                {
                    Users.Add(context.qmUser.Find(item.UserID));
                }
                // Within one context, Find returns the same tracked instance for the same key, so
                // Distinct by reference drops users that are linked to the branch more than once.
                Users = Users.Distinct().ToList();







                ViewBag.CentralBranches = CentralBranches;
                ViewBag.BranchGroups = TargetGroups;
                ViewBag.DigitalSignages = DigitalSignages;
                ViewBag.Kiosks = Kiosks;
                ViewBag.Limits = Limits;
                ViewBag.Surveys = Surveys;
                ViewBag.Terminals = Terminals;
                ViewBag.Tickets = Tickets;
                ViewBag.Users = Users;



                ViewBag.BranchID = BranchID;
            }
            return View();
        }


        /// <summary>
        /// Deletes only when the posted txtNumber equals txtSecuru. An empty or missing txtNumber
        /// counts as 0, so with txtSecuru 4821 and nothing entered, 4821 does not equal 0 and
        /// nothing is removed.
        /// </summary>
        [IsLogged]
        [HttpPost]
        public ActionResult DeleteBranch(FormCollection form)
        {

            using (EvneNoEntities context = new EvneNoEntities())
            {
                int id = Convert.ToInt32(form.Get("txtBranchID"));

                int securityNumber = Convert.ToInt32(form.Get("txtSecuru"));

                int enteredNumber = 0;

                if (form["txtNumber"] != "" && form["txtNumber"] != null)
                {
                    enteredNumber = Convert.ToInt32(form.Get("txtNumber"));
                }


                if (securityNumber == enteredNumber)
                {

                    qmBranch data = new qmBranch();
                    data = context.qmBranch.Find(id);


                    //Alt Bank
                    var CentralBranches = context.qmBranch.Where(x => x.CentralBranchID == id && x.BranchID != id).ToList();

                    //Gruplar
                    var BranchGroups = context.qmBranchGroupMatch.Where(x => x.BranchID == id).ToList();
                    var TargetGroups = new List<qmBranchGroup>();

                    foreach (var item in BranchGroups)
                    {
                        TargetGroups.Add(context.qmBranchGroup.Find(item.BranchGroupID));
                    }

                    //DigitalSignages
                    var DigitalSignages = context.qmDigitalSignage.Where(x => x.BranchID == id).ToList();

                    //Kiosklar
                    var Kiosks = context.qmKiosk.Where(x => x.BranchID == id).ToList();

                    //Limitler
                    var Limits = context.qmLimitRule.Where(x => x.BranchID == id).ToList();

                    //Anketler
                    var BranchSurveys = context.qmSurveyBranchMatch.Where(x => x.BranchID == id).ToList();
                    var Surveys = new List<qmSurvey>();

                    foreach (var item in BranchSurveys)
                    {
                        Surveys.Add(context.qmSurvey.Find(item.SurveyID));
                    }

                    //Terminaller
                    var Terminals = context.qmTerminal.Where(x => x.BranchID == id).ToList();

                    //Ticketlar
                    var Tickets = context.qmTicket.Where(x => x.BranchID == id).ToList();

                    //Kullanıcılar
                    var UserBranches = context.qmUserBranch.Where(x => x.BranchID == id).ToList();
                    var Users = new List<qmUser>();

                    foreach (var item in UserBranches)
                    {
                        Users.Add(context.qmUser.Find(item.UserID));
                    }
                    Users = Users.Distinct().ToList();








                    foreach (var item in CentralBranches)
                    {
                        item.CentralBranchID = CentralBranches.FirstOrDefault().BranchID;
                        context.Entry(item).State = EntityState.Modified;
                        context.SaveChanges();
                    }

                    foreach (var item in BranchGroups)
                    {
                        context.qmBranchGroupMatch.Remove(item);
                        context.SaveChanges();
                    }

                    // Signage is moved rather than deleted: to the first child branch if there is
                    // one, otherwise to the deleted branch's own CentralBranchID. For example,
                    // deleting branch 7 with children 9 and 11 moves it to 9, while with no
                    // children and CentralBranchID 3 it moves to 3.
                    foreach (var item in DigitalSignages)
                    {
                        item.BranchID = CentralBranches.Any() ? CentralBranches.First().BranchID : data.CentralBranchID;
                        context.Entry(item).State = EntityState.Modified;
                        context.SaveChanges();
                    }

                    // Kiosks, limit rules, survey links, terminals and user links are removed
                    // outright; only signage and tickets are reassigned.
                    foreach (var item in Kiosks)
                    {
                        context.qmKiosk.Remove(item);
                        context.SaveChanges();
                    }

                    foreach (var item in Limits)
                    {
                        context.qmLimitRule.Remove(item);
                        context.SaveChanges();
                    }

                    foreach (var item in BranchSurveys)
                    {
                        context.qmSurveyBranchMatch.Remove(item);
                        context.SaveChanges();
                    }

                    foreach (var item in Terminals)
                    {
                        context.qmTerminal.Remove(item);
                        context.SaveChanges();
                    }

                    foreach (var item in Tickets)
                    {
                        // Tickets follow the same reassignment rule as signage, so they stay
                        // attached to an existing branch.
                        item.BranchID = CentralBranches.Any() ? CentralBranches.First().BranchID : data.CentralBranchID;
                        context.Entry(item).State = EntityState.Modified;
                        context.SaveChanges();
                    }

                    foreach (var item in UserBranches)
                    {
                        context.qmUserBranch.Remove(item);
                        context.SaveChanges();
                    }

                    // The branch is removed last, after its dependents have been moved or deleted.
                    // Each SaveChanges in the loops commits on its own, so an exception partway
                    // through leaves the earlier changes saved.
                    context.qmBranch.Remove(data);
                    context.Entry(data).State = EntityState.Deleted;

                    context.SaveChanges();

                }
                qmLog log = new qmLog() { Action = "DELETE", ActionDate = DateTime.Now, TableName = "qmBranch", UserID = Convert.ToInt32(Session["MagicUser"]) };

                context.qmLog.Add(log);
                context.SaveChanges();
            }

            return RedirectToAction("/");
        }

    }
}
