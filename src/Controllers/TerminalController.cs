/*
 * Manages queue terminals: it lists them with an optional branch filter, shows and saves create
 * and edit forms, and deletes a terminal along with the rows that refer to it. Every action opens
 * its own EvneNoEntities context for the request and passes lists to the views through ViewBag.
 * Create and edit both read the branch, macro, transfer rule group and nine status IDs from form
 * fields with a data_ prefix. They store the status IDs on the terminal and add qmStatusTerminal
 * links for them. Creation is gated by LicencePermitsNewTerminal, every save ends with a qmLog row
 * holding the session's user ID, and deletion needs a matching security number and runs inside one
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.Domain.Helpers;


namespace Dorrabex.EvneNo.Web.Controllers
{
    /// <summary>
    /// Every action is marked IsLogged. The nine status roles appear in the same order in both the
    /// edit and the create posts, so adding or removing a role means changing both.
    /// </summary>
    public class TerminalController : Controller
    {
        /// <summary>
        /// Lists every terminal. r is a return code handed to the view unchanged; CreateTerminal
        /// sends 99 here when the licence check refuses.
        /// </summary>
        [IsLogged]
        public ActionResult Index(int? r)
        {
            using (var db = new EvneNoEntities())
            {


                // Both lists are fully loaded with ToList, so the rows can be changed in the loop
                // below and handed to the view.
                List<qmTerminal> gridTerminals = db.qmTerminal.ToList();

                List<qmBranch> branchs = db.qmBranch.ToList();


                foreach (var item in gridTerminals)
                {

                    // Writes the macro and branch names found by the terminal's own MacroID and
                    // BranchID onto its related objects. This runs while the context is still
                    // open, before the using block disposes it.
                    item.qmMacro.MacroName = db.qmMacro.Find(item.MacroID).MacroName;
                    item.qmBranch.BranchName = db.qmBranch.Find(item.BranchID).BranchName;

                }

                ViewBag.data = gridTerminals;
                ViewBag.branch = branchs;
                ViewBag.returncode = r;

                return View();
            }
        }

        /// <summary>
        /// Handles the branch filter posted as "Branches" and rebuilds the same ViewBag data as the
        /// GET action, but sets no return code.
        /// </summary>
        [HttpPost]
        [IsLogged]
        public ActionResult Index(FormCollection collection)
        {
            // A value of 0 means no filter, and a missing field also becomes 0 through
            // Convert.ToInt32. For example, Branches=3 shows only terminals whose BranchID is 3.
            int BranchID = Convert.ToInt32(collection.Get("Branches"));

            using (var db = new EvneNoEntities())
            {
                
                List<qmTerminal> gridTerminals= new List<qmTerminal>();

                if (BranchID!=0)
                {
                    gridTerminals = db.qmTerminal.Where(x => x.BranchID == BranchID).ToList();
                }
                else
                {
                    gridTerminals = db.qmTerminal.ToList();
                }

                List<qmBranch> branchs = db.qmBranch.ToList();


                

                // Same name fill-in as the GET action, applied to the filtered list.
                foreach (var item in gridTerminals)
                {
                    
                    item.qmMacro.MacroName = db.qmMacro.Find(item.MacroID).MacroName;
                    item.qmBranch.BranchName = db.qmBranch.Find(item.BranchID).BranchName;
                   
                }

                ViewBag.data = gridTerminals;
                ViewBag.branch = branchs;

            }
           
           
            return View();
        }

        /// <summary>
        /// Loads one terminal plus every branch, macro, transfer rule group and status, so the edit
        /// form can offer them as choices.
        /// </summary>
        [IsLogged]
        public ActionResult EditTerminal(int TerminalID)
        {
            using (var db = new EvneNoEntities())
            {

                // Find looks the terminal up by primary key and gives null when no row has that
                // ID.
                var data = db.qmTerminal.Find(TerminalID);
            

                ViewBag.data = data;

                List<qmBranch> branchlist = db.qmBranch.ToList();
                ViewBag.branch = branchlist;

                List<qmMacro> macrolist = db.qmMacro.ToList();
                ViewBag.macro = macrolist;

                List<qmTransferRuleGroup> rulelist = db.qmTransferRuleGroup.ToList();
                ViewBag.rules = rulelist;

                List<qmStatus> statuslist = db.qmStatus.ToList();
                ViewBag.status = statuslist;



            }
            return View();
        }

        /// <summary>
        /// The bound terminal supplies only the free-text fields (IP address, floor, location,
        /// name, number). All foreign keys are read by hand from the data_-prefixed form fields.
        /// </summary>
        [HttpPost]
        [IsLogged]
        public ActionResult EditTerminal(qmTerminal terminal,int TerminalID, FormCollection collection)
        {
            
            // These stay strings and are converted below; a missing field becomes 0 through
            // Convert.ToInt32.
            string branchId = collection.Get("data_BranchID");
            string macroId = collection.Get("data_MacroID");
           
            string transferRuleGroupId = collection.Get("data_TransferRuleGroupID");

            // Nine status roles; each posted value is the StatusID the terminal should use for
            // that action.
            int nextCallStatusId = Convert.ToInt32(collection.Get("data_NextCallStatusID"));
            int recallStatusId = Convert.ToInt32(collection.Get("data_RecallStatusID"));
            int parkStatusId = Convert.ToInt32(collection.Get("data_ParkStatusID"));
            int transferStatusId = Convert.ToInt32(collection.Get("data_TransferStatusID"));
            int noShowStatusId = Convert.ToInt32(collection.Get("data_NoShowStatusID"));
            int closeStatusId = Convert.ToInt32(collection.Get("data_CloseStatusID"));
            int readyStatusId = Convert.ToInt32(collection.Get("data_ReadyStatusID"));
            int breakStatusId = Convert.ToInt32(collection.Get("data_BreakStatusID"));
            int exitStatusId = Convert.ToInt32(collection.Get("data_ExitStatusID"));
        
            using (var db = new EvneNoEntities())
            {
                qmTerminal data = new qmTerminal();
                // The tracked row is loaded and changed in place, so columns not assigned below
                // keep their stored values.
                data = db.qmTerminal.Find(TerminalID);

                data.BranchID = Convert.ToInt32(branchId);
                data.IPAddress = terminal.IPAddress;
                data.MacroID = Convert.ToInt32(macroId);

                data.Floor = terminal.Floor;
                data.TerminalLocation = terminal.TerminalLocation;
                data.TerminalName = terminal.TerminalName;
                data.TerminalNumber = terminal.TerminalNumber;

                data.TransferRuleGroupID = Convert.ToInt32(transferRuleGroupId);


                // Each chosen status is looked up so its StatusID can be used for link rows; the
                // list order follows the nine roles above.
                List<qmStatus> lstStatus = new List<qmStatus>();
                lstStatus.Add(db.qmStatus.Find(nextCallStatusId));
                lstStatus.Add(db.qmStatus.Find(recallStatusId));
                lstStatus.Add(db.qmStatus.Find(parkStatusId));
                lstStatus.Add(db.qmStatus.Find(transferStatusId));
                lstStatus.Add(db.qmStatus.Find(noShowStatusId));
                lstStatus.Add(db.qmStatus.Find(closeStatusId));
                lstStatus.Add(db.qmStatus.Find(readyStatusId));
                lstStatus.Add(db.qmStatus.Find(breakStatusId));
                lstStatus.Add(db.qmStatus.Find(exitStatusId));

                foreach (var status in lstStatus)
                {

                    // A link is added only when this terminal and status are not yet paired. The
                    // query hits the database after each save, so if ready and break both name
                    // status 4, only one link is created. This loop only adds rows; it removes no
                    // existing link.
                    if (db.qmStatusTerminal.Where(x=>x.TerminalID == TerminalID && x.StatusID==status.StatusID).Count() <=0 )//CHECK IF EXİST
                    {


                        qmStatusTerminal statusTerminal = new qmStatusTerminal()
                        {
                            StatusID = status.StatusID,
                            TerminalID = TerminalID     
                        };

                        // Each new link is saved at once, which is what lets the next iteration's
                        // count see it.
                        db.qmStatusTerminal.Add(statusTerminal);
                        db.Entry(statusTerminal).State = EntityState.Added;
                        db.SaveChanges();

                    }

                }


                // The role columns are written after the links are in place.
                data.NextCallStatusID = nextCallStatusId;
                data.RecallStatusID = recallStatusId;
                data.ParkStatusID = parkStatusId;
                data.TransferStatusID = transferStatusId;
                data.NoShowStatusID = noShowStatusId;
                data.CloseStatusID = closeStatusId;
                data.ReadyStatusID = readyStatusId;
                data.BreakStatusID = breakStatusId;
                data.ExitStatusID = exitStatusId;

                // Marking the entry Modified flags every column, so the whole row is written, not
                // only the properties assigned above.
                db.Entry(data).State = EntityState.Modified;
                db.SaveChanges();

                   // Audit entry. Convert.ToInt32 gives 0 when the session holds no MagicUser
                   // value, so UserID is then 0.
                   qmLog log = new qmLog()
                    {
                        Action = "UPDATE",
                        ActionDate = DateTime.Now,
                        TableName = "qmTerminal",
                        UserID = Convert.ToInt32(Session["MagicUser"])
                    };

                    db.qmLog.Add(log);
                    db.SaveChanges();

               
            }


            return RedirectToAction("","Terminal");
        }

        /// <summary>
        /// Decides whether one more terminal may be created. It reads the licence with the latest
        /// ActivationDate, the first config row and the terminal count in one short-lived context.
        /// It then checks the decrypted licence outside that context.
        /// </summary>
        private bool LicencePermitsNewTerminal()
        {
            qmLicense license;
            qmConfig configinfo;
            int TerminalCount = 0;
            using (var db = new EvneNoEntities())
            {

                // When several licences exist, the one activated most recently is the one checked.
                license = (from i in db.qmLicense orderby i.ActivationDate descending select i).FirstOrDefault();

                configinfo = (from c in db.qmConfig select c).FirstOrDefault();

                // Counts terminals across all branches, so the licence limit applies to the whole
                // installation rather than per branch.
                TerminalCount = (from i in db.qmTerminal select i).Count();

                // With no licence row at all, creation is refused.
                if (license == null)
                {
                    return false;
                }
            }

            // The decrypted licence text is a pipe-separated record; only fields 0, 1 and 5 are
            // read below.
            string deskey = CryptoHelper.Decrypt(license.LicenseCode, "LICENSE_KEY_PLACEHOLDER");
         

            string[] keydata= deskey.Split('|');
           

            string company = keydata[0];
            string lastdate = keydata[1];
            // DateTime.Parse uses the current culture, so the stored date must be in a form that
            // culture accepts, or an exception is thrown.
            DateTime expiredate = DateTime.Parse(lastdate);

            // All three must hold: field 0 equals the configured PlaceName, now is not past the
            // expiry date, and the count is below the limit in field 5. With a limit of 10, nine
            // existing terminals allow one more and ten refuse.
            return configinfo.PlaceName == company && System.DateTime.Now <= expiredate && TerminalCount < int.Parse(keydata[5]);
        }

        /// <summary>
        /// Shows the creation form only if the licence allows another terminal; otherwise redirects
        /// to the list with r=99.
        /// </summary>
        [IsLogged]
        public ActionResult CreateTerminal()
        {
            if (LicencePermitsNewTerminal())
            {
                using (var db = new EvneNoEntities())
                {


                    List<qmBranch> branchlist = db.qmBranch.ToList();
                    ViewBag.branch = branchlist;

                    List<qmMacro> macrolist = db.qmMacro.ToList();
                    ViewBag.macro = macrolist;

                    List<qmTransferRuleGroup> rulelist = db.qmTransferRuleGroup.ToList();
                    ViewBag.rules = rulelist;

                    List<qmStatus> statuslist = db.qmStatus.ToList();
                    ViewBag.status = statuslist;
                }

                return View();
            }
            return RedirectToAction("Index", "Terminal", new { r = 99 });
        }

        [HttpPost]
        [IsLogged]
        public ActionResult CreateTerminal(qmTerminal terminal, FormCollection collection)
        {
            // The licence is checked again here, because the check in the GET action does not stop
            // a form from being posted directly.
            if (!LicencePermitsNewTerminal())
            {
                return RedirectToAction("Index", "Terminal", new { r = 99 });
            }

            // Same form field layout as the edit post; missing fields become 0.
            string branchId  = collection.Get("data_BranchID");
            string macroId  = collection.Get("data_MacroID");
            string transferRuleGroupId = collection.Get("data_TransferRuleGroupID");


            int nextCallStatusId = Convert.ToInt32(collection.Get("data_NextCallStatusID"));
            int recallStatusId = Convert.ToInt32(collection.Get("data_RecallStatusID"));
            int parkStatusId   = Convert.ToInt32(collection.Get("data_ParkStatusID"));
            int transferStatusId   = Convert.ToInt32(collection.Get("data_TransferStatusID"));
            int noShowStatusId = Convert.ToInt32(collection.Get("data_NoShowStatusID"));
            int closeStatusId  = Convert.ToInt32(collection.Get("data_CloseStatusID"));
            int readyStatusId   = Convert.ToInt32(collection.Get("data_ReadyStatusID"));
            int breakStatusId  = Convert.ToInt32(collection.Get("data_BreakStatusID"));
            int exitStatusId  = Convert.ToInt32(collection.Get("data_ExitStatusID"));

            using (var db = new EvneNoEntities())
            {
                // The nine role IDs are stored on the terminal directly, and
                // AutoTransferTerminalID starts out empty.
                qmTerminal data = new qmTerminal()
                {
                    BranchID = Convert.ToInt32(branchId),
                    MacroID = Convert.ToInt32(macroId),
                    IPAddress = terminal.IPAddress,
                    Floor = terminal.Floor,                   
                    TerminalLocation = terminal.TerminalLocation,
                    TerminalName = terminal.TerminalName,
                    TerminalNumber = terminal.TerminalNumber,
                  
                    AutoTransferTerminalID = null,

                    TransferRuleGroupID = Convert.ToInt32(transferRuleGroupId),



                    NextCallStatusID = nextCallStatusId,
                    RecallStatusID = recallStatusId,
                    ParkStatusID = parkStatusId,
                    TransferStatusID = transferStatusId,
                    NoShowStatusID = noShowStatusId,
                    CloseStatusID = closeStatusId,
                    ReadyStatusID = readyStatusId,
                    BreakStatusID = breakStatusId,
                    ExitStatusID = exitStatusId

                };

                if (data != null)
                {
                    db.qmTerminal.Add(data);
                    // The terminal is saved first because the link rows below read
                    // data.TerminalID.
                    db.SaveChanges();

                  


                    
                }


                // Unlike the edit post, no existence check is made here, so each of the nine roles
                // adds one link. A status chosen for two roles therefore gets two links with the
                // same pair.
                List<qmStatus> lstStatus = new List<qmStatus>();
                lstStatus.Add(db.qmStatus.Find(nextCallStatusId));
                lstStatus.Add(db.qmStatus.Find(recallStatusId));
                lstStatus.Add(db.qmStatus.Find(parkStatusId));
                lstStatus.Add(db.qmStatus.Find(transferStatusId));
                lstStatus.Add(db.qmStatus.Find(noShowStatusId));
                lstStatus.Add(db.qmStatus.Find(closeStatusId));
                lstStatus.Add(db.qmStatus.Find(readyStatusId));
                lstStatus.Add(db.qmStatus.Find(breakStatusId));
                lstStatus.Add(db.qmStatus.Find(exitStatusId));

                foreach (var status in lstStatus)
                {
                    
                        qmStatusTerminal statusTerminal = new qmStatusTerminal()
                        {
                            StatusID = status.StatusID,
                            TerminalID = data.TerminalID
                        };

                        db.qmStatusTerminal.Add(statusTerminal);
                        db.Entry(statusTerminal).State = EntityState.Added;
                        db.SaveChanges();
                    
                }

                // Audit entry, written after the terminal and its links are saved; UserID is 0
                // when the session holds no MagicUser value.
                qmLog log = new qmLog()
                {
                    Action = "INSERT",
                    ActionDate = DateTime.Now,
                    TableName = "qmTerminal",
                    UserID = Convert.ToInt32(Session["MagicUser"])
                };

                db.qmLog.Add(log);
                db.SaveChanges();
               
            }

            return RedirectToAction("","Terminal");
        }

        /// <summary>
        /// Builds a preview of every row that refers to the terminal, so the view can show what
        /// deleting it would touch. Any exception is swallowed and the view is still returned,
        /// carrying only the ViewBag entries set before the failure.
        /// </summary>
        [IsLogged]
        public ActionResult PrepareDelete(int TerminalID)
        {
            try
            {
                using (var db = new EvneNoEntities())
                {
                    // These ten queries match those in DeleteTerminal, and the two sets have to
                    // stay in step for the preview to show what is actually removed or changed.
                    // Transfer and TransferService match the terminal at either of two columns.
                    var DigitalSignageResponsibility = (from x in db.qmDSTerminal where x.TerminalID == TerminalID select x).ToList();
                    var MainDisplayFlash = (from x in db.qmMainDisplayFlash where x.TerminalID == TerminalID select x).ToList();
                    var MDResponsibility = (from x in db.qmMDResponsibility where x.TerminalID == TerminalID select x).ToList();
                    var StatusTerminal = (from x in db.qmStatusTerminal where x.TerminalID == TerminalID select x).ToList();
                    var TerminalConnection = (from x in db.qmTerminalConnection where x.TerminalID == TerminalID select x).ToList();
                    var Ticket = (from x in db.qmTicket where x.CalledTerminalID == TerminalID select x).ToList();
                    var TicketHistory = (from x in db.qmTicketHistory where x.TerminalID == TerminalID select x).ToList();
                    var Transfer = (from x in db.qmTransfer where x.TerminalID == TerminalID || x.TransferTerminalID == TerminalID select x).ToList();
                    var TransferService = (from x in db.qmTransferService where x.TerminalID == TerminalID || x.CalledTerminalID == TerminalID select x).ToList();
                    var Votebook = (from x in db.qmVotebook where x.TriggerTerminalID == TerminalID select x).ToList();

                    var Terminal = new qmTerminal();
                    Terminal = db.qmTerminal.Find(TerminalID);

                    ViewBag.DigitalSignageResponsibility = DigitalSignageResponsibility;
                    ViewBag.MainDisplayFlash = MainDisplayFlash;
                    ViewBag.MDResponsibility = MDResponsibility;
                    ViewBag.StatusTerminal = StatusTerminal;
                    ViewBag.TerminalConnection = TerminalConnection;
                    ViewBag.Ticket = Ticket;
                    ViewBag.TicketHistory = TicketHistory;
                    ViewBag.Transfer = Transfer;
                    ViewBag.TransferService = TransferService;
                    ViewBag.Votebook = Votebook;
                    ViewBag.Terminal = Terminal;
                }
            }
            catch (Exception)
            {
            }
            return View();
        }

        /// <summary>
        /// Deletes a terminal once the number typed by the user matches the security number posted
        /// with the form. Dependent rows are removed or detached first, then the terminal itself,
        /// then an audit row is added.
        /// </summary>
        [HttpPost]
        [IsLogged]
        public ActionResult DeleteTerminal(FormCollection form)
        {
            try
            {
                using (var db = new EvneNoEntities())
                {
                    // txtSecuru carries the expected number, and txtNumber is what the user typed.
                    int TerminalID = Convert.ToInt32(form.Get("txtTerminalID"));
                    int securityNumber = Convert.ToInt32(form.Get("txtSecuru"));
                    int enteredNumber = 0;
                    // A blank or missing txtNumber leaves enteredNumber at 0, instead of passing
                    // an empty string to Convert.ToInt32, which would throw a FormatException.
                    if (form["txtNumber"] != "" && form["txtNumber"] != null)
                    {
                        enteredNumber = Convert.ToInt32(form.Get("txtNumber"));
                    }

                    // On a mismatch nothing is changed and the action still redirects to the list.
                    // For example, expected 4821 with 4812 typed deletes nothing.
                    if (securityNumber == enteredNumber)
                    {
                        // The using declaration disposes the transaction at the end of this if
                        // block, and every SaveChanges below runs inside it. A failure before
                        // Commit therefore rolls all of the steps back together.
                        using var transaction = db.Database.BeginTransaction();
                        var Terminal = new qmTerminal();
                        Terminal = db.qmTerminal.Find(TerminalID);

                        // All dependent rows are loaded before any change, so the set being
                        // cleaned up is fixed up front.
                        var DigitalSignageResponsibility = (from x in db.qmDSTerminal where x.TerminalID == TerminalID select x).ToList();
                        var MainDisplayFlash = (from x in db.qmMainDisplayFlash where x.TerminalID == TerminalID select x).ToList();
                        var MDResponsibility = (from x in db.qmMDResponsibility where x.TerminalID == TerminalID select x).ToList();
                        var StatusTerminal = (from x in db.qmStatusTerminal where x.TerminalID == TerminalID select x).ToList();
                        var TerminalConnection = (from x in db.qmTerminalConnection where x.TerminalID == TerminalID select x).ToList();
                        var Ticket = (from x in db.qmTicket where x.CalledTerminalID == TerminalID select x).ToList();
                        var TicketHistory = (from x in db.qmTicketHistory where x.TerminalID == TerminalID select x).ToList();
                        var Transfer = (from x in db.qmTransfer where x.TerminalID == TerminalID || x.TransferTerminalID == TerminalID select x).ToList();
                        var TransferService = (from x in db.qmTransferService where x.TerminalID == TerminalID || x.CalledTerminalID == TerminalID select x).ToList();
                        var Votebook = (from x in db.qmVotebook where x.TriggerTerminalID == TerminalID select x).ToList();

                        //DEPENDED TO TERMINAL ENTRY DELETES

                        foreach (var item in DigitalSignageResponsibility)
                        {
                            db.qmDSTerminal.Remove(item);
                            db.Entry(item).State = EntityState.Deleted;
                            db.SaveChanges();
                        }

                        foreach (var item in MDResponsibility)
                        {
                            db.qmMDResponsibility.Remove(item);
                            db.Entry(item).State = EntityState.Deleted;
                            db.SaveChanges();
                        }

                        // Status links are removed outright so no qmStatusTerminal row points at
                        // the deleted terminal.
                        foreach (var item in StatusTerminal)
                        {
                            db.qmStatusTerminal.Remove(item);
                            db.Entry(item).State = EntityState.Deleted;
                            db.SaveChanges();
                        }

                        foreach (var item in TerminalConnection)
                        { 
                            db.qmTerminalConnection.Remove(item);
                            db.Entry(item).State = EntityState.Deleted;
                            db.SaveChanges();
                        }

                        //DEPENDED TO TERMINAL ENTRY UPDATES

                        foreach (var item in Ticket)
                        {
                            item.CalledTerminalID = null;
                            item.TicketNote = item.TicketNote + " This ticket was called from " + Terminal.TerminalName + ". IP : " + Terminal.IPAddress;
                            db.Entry(item).State = EntityState.Modified;
                            db.SaveChanges();
                        }

                        foreach (var item in TicketHistory)
                        {
                            // History rows for this terminal are deleted, unlike tickets, which
                            // are kept.
                            db.qmTicketHistory.Remove(item);
                            db.Entry(item).State = EntityState.Deleted;
                            db.SaveChanges();
                        }

                        foreach (var item in Transfer)//terminal id and transfer terminal id that point to this terminal turn to 0
                        {
                            // A transfer may point at this terminal from either end. Each matching
                            // end is set to 0 rather than null, and a transfer matching both ends
                            // gets both set.
                            if (item.TerminalID == TerminalID)
                            {
                                item.TerminalID = 0;                           
                            }
                            if (item.TransferTerminalID == TerminalID)
                            {
                                item.TransferTerminalID = 0;
                            }
                            db.Entry(item).State = EntityState.Modified;
                            db.SaveChanges();
                        }

                        foreach (var item in TransferService)
                        {
                            // Here TerminalID becomes 0 while CalledTerminalID is cleared to null.
                            if (item.TerminalID == TerminalID)
                            {
                                item.TerminalID = 0;
                            }
                            if (item.CalledTerminalID == TerminalID)
                            {
                                item.CalledTerminalID = null;
                            }
                            db.Entry(item).State = EntityState.Modified;
                            db.SaveChanges();
                        }

                        foreach (var item in Votebook)
                        {
                            // Votebook entries are kept with their trigger terminal cleared.
                            item.TriggerTerminalID = null;
                            db.Entry(item).State = EntityState.Modified;
                            db.SaveChanges();
                        }

                        // The terminal is removed last, after every row that referred to it has
                        // been deleted or repointed.
                        db.qmTerminal.Remove(Terminal);
                        db.Entry(Terminal).State = EntityState.Deleted;
                        db.SaveChanges();

                        qmLog log = new qmLog()
                        {
                            Action = "DELETE",
                            ActionDate = DateTime.Now,
                            TableName = "qmTerminal",
                            UserID = Convert.ToInt32(Session["MagicUser"])
                        };

                        db.qmLog.Add(log);
                        db.SaveChanges();
                        // Commit makes all the changes above permanent together, the audit row
                        // included.
                        transaction.Commit();
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, such as a non-numeric form value, ends with a 500 response, and
                // the uncommitted transaction's changes are not kept.
                return new HttpStatusCodeResult(500, "The terminal could not be deleted");
            }
            return RedirectToAction("","Terminal");
        }
    }
}
