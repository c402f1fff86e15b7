/*
 * Edits the single application configuration row in qmConfig. The GET action shows the first row
 * and creates an empty one if the table has none. The POST action runs the submitted view model
 * through ConfigurationManagerValidator. If it passes, the action overwrites the row and logs an
 * UPDATE; either way it shows the same view model again.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Dorrabex.EvneNo.Web.Domain.Validators;
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using Dorrabex.EvneNo.Web.Models;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public class ConfigurationManagerController : BaseController
    {
        public ActionResult Index()
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                ConfigurationManagerViewModel viewModel = new ConfigurationManagerViewModel();
                viewModel.Config = db.qmConfig.FirstOrDefault();
                // On an empty table a default qmConfig is inserted and saved, so the form always
                // edits a row that already exists in the database.
                if (viewModel.Config == null)
                {
                    viewModel.Config = new qmConfig();
                    db.qmConfig.Add(viewModel.Config);
                    db.Entry(viewModel.Config).State = EntityState.Added;
                    db.SaveChanges();
                }
                return View(viewModel);
            }
        }

        [HttpPost]
        public ActionResult Index(ConfigurationManagerViewModel viewModel)
        {
            if (Validate(viewModel, new ConfigurationManagerValidator(), ModelState))
            {
                using (EvneNoEntities db = new EvneNoEntities())
                {
                    // The posted Config is attached instead of reloaded, and marking it Modified
                    // writes every mapped column from the submitted values rather than only the
                    // changed ones.
                    db.qmConfig.Attach(viewModel.Config);
                    db.Entry(viewModel.Config).State = EntityState.Modified;
                    db.SaveChanges();
                    ViewBag.Success = "Configurations successfully saved.";
                    db.qmLog.Add(new qmLog() { Action = "UPDATE", ActionDate = DateTime.Now, TableName = "qmConfig", UserID = Convert.ToInt32(Session["MagicUser"]) });
                    db.SaveChanges();
                    return View(viewModel);
                }
            }
            else
                return View(viewModel);
        }
    }
}
