/*
 * Builds the module list partial view for the signed-in user from the id in Session["MagicUser"]:
 * it loads that user, every module and the module definitions for the user's role into one view
 * model.
 */
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using Dorrabex.EvneNo.Web.Models;
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public class ModuleListController : Controller
    {       
        public ActionResult Index()
        {
            var viewModel = new ModuleListViewModel();
            
            using (var ctx = new EvneNoEntities())
            {
                viewModel.User = ctx.qmUser.Find(Convert.ToInt32(Session["MagicUser"].ToString()));
                viewModel.Modules = ctx.qmModule.ToList();
                // The definitions are filtered by the role of the user loaded above, so this line
                // depends on that lookup finding a user.
                viewModel.Definitions = ctx.qmModuleDefinition.Where(x => x.UserRoleID == viewModel.User.UserRoleID).ToList();
            }
            return PartialView(viewModel);
        }
    }
}
