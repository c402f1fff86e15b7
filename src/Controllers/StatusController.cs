/*
 * Lists, creates, edits and deletes status records and manages the links between statuses and
 * terminals, backed by an Entity Framework context. Most actions open their own EvneNoEntities
 * context in a using block and run every query before it is disposed. Save and the Assign post
 * check input with Validate and a validator, reject duplicates by name or by status-terminal pair,
 * and then write the row. Each write is followed by a qmLog row for the session user, saved in a
 * second SaveChanges call. The Assign actions build the same dropdown lists in three places, so a
 * change to one copy must be repeated in the others.
 */
using Dorrabex.EvneNo.Web.Domain.Validators;
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using Dorrabex.EvneNo.Web.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Dorrabex.EvneNo.Web.Controllers
{
   
    public class StatusController : BaseController
    {
        /// <summary>
        /// ToList runs the query before the using block disposes the context. The sorted list
        /// reaches the view through ViewBag.model, not as the view's model.
        /// </summary>
        public ActionResult Index()
        {
            using (var entities = new EvneNoEntities())
            {
                var statuses = entities.qmStatus.OrderBy(status => status.StatusName).ToList();
                ViewBag.model = statuses;
                return View();
            }
        }

        /// <summary>
        /// The posted StatusID picks the branch: 0 inserts and a positive value updates. A negative
        /// ID matches neither branch, so nothing is written and the action just redirects to Index.
        /// If validation fails, the Form view is shown again with the posted model.
        /// </summary>
        public ActionResult Save(StatusViewModel viewModel)
        {
            using (var entities = new EvneNoEntities())
            {
                var validated = Validate(viewModel,new StatusValidator(),ModelState);
                if (!validated)
                {
                    return View("Form", viewModel);
                }

                if (viewModel.Status.StatusID == 0)
                {
                    // SingleOrDefault throws if more than one row already has this name. If one
                    // row matches, the form is shown again with an error, and ViewBag.Entity holds
                    // the existing row so the view can point to it.
                    var hasStatus = entities.qmStatus.SingleOrDefault(model => model.StatusName == viewModel.Status.StatusName);
                    if (hasStatus != null)
                    {
                        ViewBag.Error = "This status has added to system before. You can update this status right ";
                        ViewBag.Entity = hasStatus;
                        return View("Form", viewModel);
                    }

                    
                    entities.qmStatus.Add(viewModel.Status);
                    entities.Entry(viewModel.Status).State = System.Data.Entity.EntityState.Added;
                    // The status is saved before the log row is added, so a failure while saving
                    // the log still leaves the status stored. Convert.ToInt32 turns a missing
                    // session value into a UserID of 0.
                    entities.SaveChanges();
                    entities.qmLog.Add(new qmLog() { Action = "INSERT", ActionDate = DateTime.Now, TableName = "qmStatus", UserID = Convert.ToInt32(Session["MagicUser"]) });
                    entities.SaveChanges();


                }
                else if (viewModel.Status.StatusID > 0)
                {
                    // StatusNameHashed holds the name as EditStatus loaded it, so the duplicate
                    // check runs only when the name was changed. For example, a status loaded as
                    // "Open" and posted as "Open" skips the check. If it is posted as "Closed"
                    // while another row is already named "Closed", the form is shown again with
                    // the error.
                    if (viewModel.StatusNameHashed != viewModel.Status.StatusName)
                    {
                        var hasstatus = entities.qmStatus.SingleOrDefault(model => model.StatusName == viewModel.Status.StatusName);
                        if (hasstatus != null)
                        {
                            ViewBag.Error = "This status has added to system before. You can update this status right ";
                            ViewBag.Entity = hasstatus;
                            return View("Form", viewModel);
                        }
                    }

                    // Attaching the posted object and marking it Modified updates every column
                    // from the form without loading the row first. Fields the form leaves empty
                    // are written as empty too.
                    entities.qmStatus.Attach(viewModel.Status);
                    entities.Entry(viewModel.Status).State = System.Data.Entity.EntityState.Modified;
                    entities.SaveChanges();
                    entities.qmLog.Add(new qmLog() { Action = "UPDATE", ActionDate = DateTime.Now, TableName = "qmStatus", UserID = Convert.ToInt32(Session["MagicUser"]) });
                    entities.SaveChanges();
                }

                return RedirectToAction("Index");
            }
        }

        public ActionResult CreateStatus()
        {
            // The empty view model leaves StatusID at 0, so Save treats this form's submission as
            // an insert.
            return View("Form",new StatusViewModel());
        }

        public ActionResult EditStatus(int id)
        {
            using (var entities = new EvneNoEntities())
            {
                var viewModel = new StatusViewModel();
                // Find looks up the primary key. If no row matches, Status is null,
                // StatusNameHashed stays unset and the form is shown anyway.
                viewModel.Status = entities.qmStatus.Find(id);

                if(viewModel.Status != null)
                  viewModel.StatusNameHashed = viewModel.Status.StatusName;

                return View("Form", viewModel);
            }
        }

        [HttpPost]
        public JsonResult DeleteStatus(int id)
        {
            using(var entities = new EvneNoEntities())
            {
                // The status's terminal assignments are removed along with the status, and one
                // SaveChanges deletes them all together.
                var deletedAssignments = entities.qmStatusTerminal.Where(sts => sts.StatusID == id).ToList();
                foreach(var assignment in deletedAssignments)
                {
                    entities.qmStatusTerminal.Remove(assignment);
                }

                var deleted = entities.qmStatus.SingleOrDefault(status => status.StatusID == id);
                entities.qmStatus.Remove(deleted);
                entities.SaveChanges();
                entities.qmLog.Add(new qmLog() { Action = "DELETE", ActionDate = DateTime.Now, TableName = "qmStatus", UserID = Convert.ToInt32(Session["MagicUser"]) });
                entities.SaveChanges();
                return Json(JsonRequestBehavior.AllowGet);
            
            }   
        }

        public ActionResult Assign()
        {
            using(var entities = new EvneNoEntities())
            {
                var viewModel = new StatusTerminalViewModel();
                // AsEnumerable below makes the SelectListItem projection run in memory, so
                // ToString on the ID is not translated to SQL. The terminal and status queries
                // each run twice: once for the entity lists and once for the dropdown items.
                var terminals = entities.qmTerminal.OrderBy(terminal => terminal.TerminalName);
                viewModel.QmTerminals = entities.qmTerminal.OrderBy(terminal => terminal.TerminalName).ToList();
                viewModel.Terminals = terminals.AsEnumerable().Select(terminal => new SelectListItem() { Text = terminal.TerminalName, Value = terminal.TerminalID.ToString() }).ToList();
                // The placeholder has value "0" and is inserted first and selected, so the
                // dropdown starts on it.
                viewModel.Terminals.Insert(0, new SelectListItem() { Text = "Select.", Value = "0", Selected = true });

                var statuses = entities.qmStatus.OrderBy(status => status.StatusName);
                viewModel.QmStatuses = entities.qmStatus.OrderBy(status => status.StatusName).ToList();
                viewModel.Statuses = statuses.AsEnumerable().Select(status => new SelectListItem() { Text = status.StatusName, Value = status.StatusID.ToString() }).ToList();
                viewModel.Statuses.Insert(0, new SelectListItem() { Text = "Select", Value = "0", Selected = true });

                // If there are no assignments, StatusTerminals keeps whatever value the new view
                // model gave it.
                if (entities.qmStatusTerminal.Any())
                   viewModel.StatusTerminals = entities.qmStatusTerminal.ToList();

                return View("Assign", viewModel);
            }
        }

        [HttpPost]
        public ActionResult Assign(StatusTerminalViewModel viewModel)
        {
            using(var entities = new EvneNoEntities())
            {
                // On failure, the lists are rebuilt exactly as in the GET action so the Assign
                // view can render again with the errors.
                var validated = Validate(viewModel, new StatusTerminalValidator(), ModelState);
                if (!validated)
                {
                    var terminals = entities.qmTerminal.OrderBy(terminal => terminal.TerminalName);
                    viewModel.QmTerminals = entities.qmTerminal.OrderBy(terminal => terminal.TerminalName).ToList();
                    viewModel.Terminals = terminals.AsEnumerable().Select(terminal => new SelectListItem() { Text = terminal.TerminalName, Value = terminal.TerminalID.ToString() }).ToList();
                    viewModel.Terminals.Insert(0, new SelectListItem() { Text = "Select.", Value = "0", Selected = true });

                    var statuses = entities.qmStatus.OrderBy(status => status.StatusName);
                    viewModel.QmStatuses = entities.qmStatus.OrderBy(status => status.StatusName).ToList();
                    viewModel.Statuses = statuses.AsEnumerable().Select(status => new SelectListItem() { Text = status.StatusName, Value = status.StatusID.ToString() }).ToList();
                    viewModel.Statuses.Insert(0, new SelectListItem() { Text = "Select", Value = "0", Selected = true });

                    if (entities.qmStatusTerminal.Any())
                        viewModel.StatusTerminals = entities.qmStatusTerminal.ToList();
                    return View("Assign", viewModel);
                }

                // This looks for an existing link with the same status and terminal.
                // SingleOrDefault throws if such a pair is already stored twice.
                var alreadyAssigned = entities.qmStatusTerminal.SingleOrDefault(assign => assign.StatusID == viewModel.StatusTerminal.StatusID
                                                      && assign.TerminalID == viewModel.StatusTerminal.TerminalID);
                if (alreadyAssigned != null)
                {
                    ViewBag.Error = "This assignment already done before. Please check list down below";

                    var terminals = entities.qmTerminal.OrderBy(terminal => terminal.TerminalName);
                    viewModel.QmTerminals = entities.qmTerminal.OrderBy(terminal => terminal.TerminalName).ToList();
                    viewModel.Terminals = terminals.AsEnumerable().Select(terminal => new SelectListItem() { Text = terminal.TerminalName, Value = terminal.TerminalID.ToString() }).ToList();
                    // On a duplicate, the posted choices are preselected by comparing string
                    // values. For example, a TerminalID of 7 selects the item with Value "7".
                    foreach (var terminal in viewModel.Terminals)
                    {
                        if (terminal.Value == viewModel.StatusTerminal.TerminalID.ToString())
                            terminal.Selected = true;
                    }

                    // The placeholder is added after the loop and left unselected, so the posted
                    // terminal stays the one selected.
                    viewModel.Terminals.Insert(0, new SelectListItem() { Text = "Select.", Value = "0", Selected = false });

                    var statuses = entities.qmStatus.OrderBy(status => status.StatusName);
                    viewModel.QmStatuses = entities.qmStatus.OrderBy(status => status.StatusName).ToList();
                    viewModel.Statuses = statuses.AsEnumerable().Select(status => new SelectListItem() { Text = status.StatusName, Value = status.StatusID.ToString() }).ToList();
                    foreach (var status in viewModel.Statuses)
                    {
                        if (status.Value == viewModel.StatusTerminal.StatusID.ToString())
                            status.Selected = true;
                    }

                    viewModel.Statuses.Insert(0, new SelectListItem() { Text = "Select", Value = "0", Selected = false });

                    if (entities.qmStatusTerminal.Any())
                        viewModel.StatusTerminals = entities.qmStatusTerminal.ToList();

                    return View("Assign", viewModel);
                }

                entities.qmStatusTerminal.Add(viewModel.StatusTerminal);
                entities.Entry(viewModel.StatusTerminal).State = System.Data.Entity.EntityState.Added;
                entities.SaveChanges();

                entities.qmLog.Add(new qmLog() { Action = "INSERT", ActionDate = DateTime.Now, TableName = "qmStatusTerminal", UserID = Convert.ToInt32(Session["MagicUser"]) });
                entities.SaveChanges();

                // Redirecting to the GET action means a browser refresh repeats the listing, not
                // the insert.
                return RedirectToAction("Assign");
            }
        }

        [HttpPost]
        public JsonResult DeleteAssignment(int id)
        {
            using (var entities = new EvneNoEntities())
            {
                // The id here is the qmStatusTerminal key, not a status or terminal ID.
                var found = entities.qmStatusTerminal.Find(id);
                entities.qmStatusTerminal.Remove(found);
                entities.SaveChanges();
                entities.qmLog.Add(new qmLog() { Action = "DELETE", ActionDate = DateTime.Now, TableName = "qmStatusTerminal", UserID = Convert.ToInt32(Session["MagicUser"]) });
                entities.SaveChanges();
                return Json(JsonRequestBehavior.AllowGet);
               
            }
        }

        [HttpPost]
        public JsonResult GetTerminalAssign(int? id)
        {
           var entities = new EvneNoEntities();
           var viewModel = new StatusViewModel();
            // With a null id, "id > 0" is false, so null, zero and negative ids all return every
            // assignment. A positive id returns only that terminal's assignments.
            if (id > 0)
                viewModel.Assignments = entities.qmStatusTerminal.Where(assignment => assignment.TerminalID == id).ToList();
            else
                viewModel.Assignments = entities.qmStatusTerminal.ToList();

            // Each related status and terminal is replaced with a new object that holds only the
            // name, plus the ID for the terminal. The JSON then carries those fields and not the
            // rest of the related entity. No SaveChanges follows, so these replacements are never
            // written to the database.
            foreach(var assignment in viewModel.Assignments)
            {
                var statusName = assignment.qmStatus.StatusName;
                assignment.qmStatus = new qmStatus() { StatusName = statusName };

                var terminalId = assignment.qmTerminal.TerminalID;
                var terminalName = assignment.qmTerminal.TerminalName;
                assignment.qmTerminal = new qmTerminal() { TerminalName=terminalName,TerminalID=terminalId};
            }

            return Json(viewModel.Assignments, JsonRequestBehavior.AllowGet);
        }
    }
}
