/*
 * Runs the customer admin pages in ASP.NET MVC: listing customers, showing one shared "Form" view
 * for creating and editing, saving, deleting and issuing passwords. Actions that touch data open
 * their own EvneNoEntities context and dispose it before returning. Save and DeleteCustomer add a
 * qmLog row after the main change, using the user id held in Session["MagicUser"]. EditCustomer
 * copies the loaded UniqueID into UniqueIDHash so that Save can tell whether the identifier was
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Dorrabex.EvneNo.Web.Domain.Dtos;
using Dorrabex.EvneNo.Web.Domain.Helpers;
using Dorrabex.EvneNo.Web.Domain.Validators;
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using Dorrabex.EvneNo.Web.Models;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public class CustomerController : BaseController
    {
        //
        // GET: /Customer/
        public ActionResult Index()
        {
            var model = new List<qmCustomer>();

            using (var db = new EvneNoEntities())
            {
                // The sorted list goes to the view through ViewBag, and View() is called with no
                // model.
                model = db.qmCustomer.OrderBy(customer => customer.Name).ToList();

                ViewBag.model = model;
            }

            return View();
        }

        //      POST: /Customer/Save
        [HttpPost]
        public ActionResult Save(CustomerViewModel viewModel)
        {
            using (var db = new EvneNoEntities())
            {
                // A new customer (CustomerID 0) gets a generated password unless the Temporary
                // option is chosen. This runs before validation, so the validator checks the
                // generated value rather than the posted one.
                if (viewModel.Customer.CustomerID == 0)
                {
                    if (viewModel.PasswordOption != Domain.Enums.PasswordOption.Temporary)
                        viewModel.Customer.Password = UniqueCode.GetUniqueKey();
                }

                var result = Validate(viewModel, new CustomerValidator(), ModelState);

                // On failure the form is shown again with the posted values and the ModelState
                // errors, and nothing is saved or logged.
                if (!result)
                    return View("Form", viewModel);

                if (viewModel.Customer.CustomerID == 0)
                {
                    // SingleOrDefault throws if more than one stored row already has this
                    // UniqueID. A single match returns the form with that row in ViewBag.Entity
                    // instead of inserting.
                    var existingCustomer = db.qmCustomer.SingleOrDefault(model => model.UniqueID == viewModel.Customer.UniqueID);

                    if (existingCustomer != null)
                    {
                        ViewBag.Error = "This customer has added system before. You can update customer information right ";
                        ViewBag.Entity = existingCustomer;

                        return View("Form", viewModel);
                    }
                    else
                    {
                        if (viewModel.PasswordOption == Domain.Enums.PasswordOption.Email)
                            MailerDto.MailSenderYandex(viewModel);

                        db.qmCustomer.Add(viewModel.Customer);
                        // Add already marks the entity as Added, so this line leaves the state
                        // unchanged.
                        db.Entry(viewModel.Customer).State = EntityState.Added;
                        db.SaveChanges();
                    }
                }
                else if (viewModel.Customer.CustomerID > 0)
                {
                    // UniqueIDHash holds the UniqueID loaded by EditCustomer. The duplicate check
                    // runs only when the posted value differs from it, so keeping an unchanged ID
                    // never matches the customer's own row.
                    if (viewModel.UniqueIDHash != viewModel.Customer.UniqueID)
                    {
                        var existingCustomer = db.qmCustomer.SingleOrDefault(model => model.UniqueID == viewModel.Customer.UniqueID);

                        if (existingCustomer != null)
                        {
                            ViewBag.Error = "This customer has added system before. You can update customer information right ";
                            ViewBag.Entity = existingCustomer;

                            return View("Form", viewModel);
                        }
                    }

                    // On edit, a new password is generated only with the Email option. With any
                    // other option the posted Password is stored as it is.
                    if (viewModel.PasswordOption == Domain.Enums.PasswordOption.Email)
                    { 
                        viewModel.Customer.Password = UniqueCode.GetUniqueKey();
                        MailerDto.MailSenderYandex(viewModel);
                    }
                 

                    // Attach plus Modified marks every property as changed, so all posted Customer
                    // fields overwrite the stored row.
                    db.qmCustomer.Attach(viewModel.Customer);
                    db.Entry(viewModel.Customer).State = EntityState.Modified;
                    db.SaveChanges();
                }

                // This log row needs a second SaveChanges. A missing session value converts to
                // UserID 0.
                db.qmLog.Add(new qmLog()
                {
                    Action = "INSERT",
                    ActionDate = DateTime.Now,
                    TableName = "qmCustomer",
                    UserID = Convert.ToInt32(Session["MagicUser"]),
                });

                db.SaveChanges();
            }

            return RedirectToAction("Index");
        }

        //
        // GET: /Customer/Create
        public ActionResult CreateCustomer()
        {
            var viewModel = new CustomerViewModel();

            return View("Form", viewModel);
        }

        //      GET: /Customer/Edit/
        public ActionResult EditCustomer(int id)
        {
            using (var db = new EvneNoEntities())
            {
                var viewModel = new CustomerViewModel();

                // Find returns null for an unknown id. The form then gets a null Customer, and
                // UniqueIDHash stays unset.
                viewModel.Customer = db.qmCustomer.Find(id);

                if (viewModel.Customer != null)
                    viewModel.UniqueIDHash = viewModel.Customer.UniqueID;

                return View("Form", viewModel);
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult DeleteCustomer(int id)
        {
            using (var db = new EvneNoEntities())
            {
                // For an unknown id Find returns null, and the next line then throws a
                // NullReferenceException.
                qmCustomer model = db.qmCustomer.Find(id);

                var tickets = db.qmTicket.Where(ticket => ticket.CustomerID == model.CustomerID);

                // Each ticket of this customer has its CustomerID set to null before the removal.
                // The tickets stay in the database without pointing at the deleted customer.
                foreach (var item in tickets)
                {
                    item.CustomerID = null;
                    db.qmTicket.Attach(item);
                    db.Entry(item).State = EntityState.Modified;
                }

                db.qmCustomer.Remove(model);

                db.SaveChanges();

                db.qmLog.Add(new qmLog()
                {
                    Action = "DELETE",
                    ActionDate = DateTime.Now,
                    TableName = "qmCustomer",
                    UserID = Convert.ToInt32(Session["MagicUser"]),
                });

                db.SaveChanges();
            }

            return Json(JsonRequestBehavior.AllowGet);
        }

        //      GET: /Customer/GeneratePassword
        public JsonResult GeneratePassword()
        {
            // AllowGet is required for the JSON result to be returned to a GET request.
            var generatedPassword = UniqueCode.GetUniqueKey();

            return Json(generatedPassword, JsonRequestBehavior.AllowGet);
        }

        public void UpdatePassword(CustomerViewModel viewModel)
        {
            using (var db = new EvneNoEntities())
            {
                // The row is loaded by the posted CustomerID and only Password is replaced.
                // Marking it Modified rewrites the other columns with the values just loaded.
                qmCustomer model = db.qmCustomer.Find(viewModel.Customer.CustomerID);
                model.Password = viewModel.Customer.Password;

                db.qmCustomer.Attach(model);
                db.Entry(model).State = EntityState.Modified;

                db.SaveChanges();
            }
        }
    }
}
