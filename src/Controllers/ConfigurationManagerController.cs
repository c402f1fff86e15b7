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
            using (EvneNoEntities _Entites = new EvneNoEntities())
            {
                ConfigurationManagerViewModel viewModel = new ConfigurationManagerViewModel();
                viewModel.Config = _Entites.qmConfig.FirstOrDefault();
                if (viewModel.Config == null)
                {
                    viewModel.Config = new qmConfig();
                    _Entites.qmConfig.Add(viewModel.Config);
                    _Entites.Entry(viewModel.Config).State = EntityState.Added;
                    _Entites.SaveChanges();
                }
                return View(viewModel);
            }
        }

        [HttpPost]
        public ActionResult Index(ConfigurationManagerViewModel viewModel)
        {
            if (Validate(viewModel, new ConfigurationManagerValidator(), ModelState))
            {
                using (EvneNoEntities _Entities = new EvneNoEntities())
                {
                    _Entities.qmConfig.Attach(viewModel.Config);
                    _Entities.Entry(viewModel.Config).State = EntityState.Modified;
                    _Entities.SaveChanges();
                    ViewBag.Success = "Configurations successfully saved.";
                    _Entities.qmLog.Add(new qmLog() { Action = "UPDATE", ActionDate = DateTime.Now, TableName = "qmConfig", UserID = Convert.ToInt32(Session["MagicUser"]) });
                    _Entities.SaveChanges();
                    return View(viewModel);
                }
            }
            else
                return View(viewModel);
        }
    }
}
