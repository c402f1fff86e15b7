/*
 * Manages user roles and the module permissions attached to each role, storing both through an
 * Entity Framework context that each action creates and disposes. CreateUserRole and EditUserRole
 * fill the shared "Form" view with two checkbox lists, top-level modules and sub-modules, each
 * marked by whether a qmModuleDefinition row links it to the role. Save receives that form back
 * and either inserts a new role with rows for every checked box, or updates an existing role and
 * adds or removes definition rows to match the boxes. Nearly every insert or delete is followed by
 * a qmLog row naming the table and the session's user.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.Domain.Validators;
using Dorrabex.EvneNo.Web.Domain.Viewmodels;

namespace Dorrabex.EvneNo.Web.Controllers
{
    /// <summary>
    /// Controller for listing, creating, editing and deleting roles; every action opens its own
    /// EvneNoEntities context, so no tracked entity survives between requests.
    /// </summary>
    public class UserRoleController : BaseController
    {
        /// <summary>
        /// Lists every role in ascending UserRoleID order. The list is materialized with ToList
        /// inside the using block, so the view gets plain objects rather than a query on a disposed
        /// context.
        /// </summary>
        public ActionResult Index()
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                ViewBag.model = db.qmUserRole.OrderBy(role => role.UserRoleID).ToList();
            }

            return View();
        }

        /// <summary>
        /// Handles both insert and update from one form: a UserRoleID of 0 means a new role, a
        /// positive ID means an existing one, and any other ID saves nothing but still redirects to
        /// Index.
        /// </summary>
        [HttpPost]
        public ActionResult Save(UserRoleViewModel viewModel)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // Kullanıcı validasyonu fluent validation kütüphanesi kullanıldığı zaman.
                var isValid = Validate(viewModel, new UserRoleValidator(), ModelState);
                // On validation failure the form is shown again with the posted view model, so the
                // user's input and checkbox states are kept.
                if (!isValid)
                    return View("Form", viewModel);

                // Kullanıcı ekleme modu.
                if (viewModel.UserRole.UserRoleID == 0)
                {
                    // SingleOrDefault returns null when no role has this name and throws if more
                    // than one already does; a match makes the insert stop and the form show the
                    // existing role through ViewBag.Entity.
                    var existUserRole = db.qmUserRole.SingleOrDefault(role => role.UserRoleName == viewModel.UserRole.UserRoleName);

                    if (existUserRole != null)
                    {
                        ViewBag.Error = "This user role has added system before. You can update this user role right ";
                        ViewBag.Entity = existUserRole;
                        return View("Form", viewModel);
                    }

                    db.qmUserRole.Add(viewModel.UserRole);
                    db.Entry(viewModel.UserRole).State = EntityState.Added;
                    // This save has to run before the module loops, because they copy
                    // viewModel.UserRole.UserRoleID into each definition, and that ID was 0 when
                    // insert mode was chosen.
                    db.SaveChanges();
                    // Convert.ToInt32 on an object returns 0 when the session value is null, so a
                    // missing session user is logged as UserID 0.
                    db.qmLog.Add(new qmLog() { Action = "INSERT", ActionDate = DateTime.Now, TableName = "qmUserRole", UserID = Convert.ToInt32(Session["MagicUser"]) });
                    db.SaveChanges();
                    // One definition row per checked top-level module, each with its own save and
                    // log save; three checked modules give six SaveChanges calls. Unchecked
                    // modules are skipped, since a new role has no rows to remove.
                    foreach (var module in viewModel.Modules)
                    {
                        if (module.Checked)
                        {
                            ModuleDefinitionViewModel moduleViewModel = new ModuleDefinitionViewModel();
                            moduleViewModel.ModuleDefinition.ModuleID = module.Id;
                            moduleViewModel.ModuleDefinition.UserRoleID = viewModel.UserRole.UserRoleID;
                            moduleViewModel.ModuleDefinition.AuthorizeDate = DateTime.Now;
                            moduleViewModel.ModuleDefinition.AuthorizeUserID =
                                Convert.ToInt32(Session["MagicUser"].ToString());
                            db.qmModuleDefinition.Add(moduleViewModel.ModuleDefinition);
                            db.Entry(moduleViewModel.ModuleDefinition).State = EntityState.Added;
                            db.SaveChanges();
                            db.qmLog.Add(new qmLog() { Action = "INSERT", ActionDate = DateTime.Now, TableName = "qmModuleDefinition", UserID = Convert.ToInt32(Session["MagicUser"]) });
                            db.SaveChanges();
                        }
                    }

                    // Same insertion as the loop above, applied to sub-modules; both lists write
                    // to the same qmModuleDefinition table.
                    foreach (var altmodule in viewModel.AltModules)
                    {
                        if (altmodule.Checked)
                        {
                            ModuleDefinitionViewModel moduleViewModel = new ModuleDefinitionViewModel();
                            moduleViewModel.ModuleDefinition.ModuleID = altmodule.Id;
                            moduleViewModel.ModuleDefinition.UserRoleID = viewModel.UserRole.UserRoleID;
                            moduleViewModel.ModuleDefinition.AuthorizeDate = DateTime.Now;
                            moduleViewModel.ModuleDefinition.AuthorizeUserID =
                                Convert.ToInt32(Session["MagicUser"].ToString());
                            db.qmModuleDefinition.Add(moduleViewModel.ModuleDefinition);
                            db.Entry(moduleViewModel.ModuleDefinition).State = EntityState.Added;
                            db.SaveChanges();
                            db.qmLog.Add(new qmLog() { Action = "INSERT", ActionDate = DateTime.Now, TableName = "qmModuleDefinition", UserID = Convert.ToInt32(Session["MagicUser"]) });
                            db.SaveChanges();
                        }
                    }

                }

                // Kullanıcı güncelleme modu.
                else if (viewModel.UserRole.UserRoleID > 0)
                {
                    // The duplicate-name check runs only when the name changed, so saving a role
                    // under its unchanged name does not match its own record and get rejected.
                    if (viewModel.OldUserRoleName != viewModel.UserRole.UserRoleName)
                    {
                        var existUserRole = db.qmUserRole.SingleOrDefault(role => role.UserRoleName == viewModel.UserRole.UserRoleName);

                        if (existUserRole != null)
                        {
                            ViewBag.Error = "This user role has added system before. You can update this user role right ";
                            ViewBag.Entity = existUserRole;
                            return View("Form", viewModel);
                        }
                    }

                    // Attaching and marking the posted entity Modified writes all its mapped
                    // columns from the form values without loading the stored row first.
                    db.qmUserRole.Attach(viewModel.UserRole);
                    db.Entry(viewModel.UserRole).State = EntityState.Modified;
                    db.SaveChanges();


                    // Every top-level module is reconciled with the stored state: checked with no
                    // row adds one, unchecked with a row deletes it, and the other two cases
                    // change nothing. For example, module 5 unchecked with an existing row is
                    // deleted and logged as DELETE.
                    foreach (var module in viewModel.Modules)
                    {
                        ModuleDefinitionViewModel modDefViewModel = new ModuleDefinitionViewModel();
                        modDefViewModel.ModuleDefinition.ModuleID = module.Id;
                        modDefViewModel.ModuleDefinition.UserRoleID = viewModel.UserRole.UserRoleID;
                        modDefViewModel.ModuleDefinition.AuthorizeDate = DateTime.Now;
                        modDefViewModel.ModuleDefinition.AuthorizeUserID =
                            Convert.ToInt32(Session["MagicUser"].ToString());
                        // FirstOrDefault picks one matching definition if several link the same
                        // module and role, so a delete removes only that one row.
                        var definition = db.qmModuleDefinition.FirstOrDefault(moduleDefinition => moduleDefinition.ModuleID == module.Id && moduleDefinition.UserRoleID== viewModel.UserRole.UserRoleID);

                        // Modül yetkisi eklenmek isteniyorsa ve daha önce bu yetki için kayıt bulunamamışsa
                        if (module.Checked )
                        {
                            if (definition==null)
                            {
                                db.qmModuleDefinition.Add(modDefViewModel.ModuleDefinition);
                                db.Entry(modDefViewModel.ModuleDefinition).State = EntityState.Added;
                                db.SaveChanges();
                                db.qmLog.Add(new qmLog() { Action = "INSERT", ActionDate = DateTime.Now, TableName = "qmModuleDefinition", UserID = Convert.ToInt32(Session["MagicUser"]) });
                                db.SaveChanges();
                            }
                        }

                        // Modül yetkisi silinmek isteniyorsa ve sistemde bu yetki için tanım varsa
                        else
                        {
                            if (definition != null)
                            {
                                db.qmModuleDefinition.Remove(definition);
                                db.Entry(definition).State = EntityState.Deleted;
                                db.SaveChanges();
                                db.qmLog.Add(new qmLog() { Action = "DELETE", ActionDate = DateTime.Now, TableName = "qmModuleDefinition", UserID = Convert.ToInt32(Session["MagicUser"]) });
                                db.SaveChanges();
                            }
                        }
                    }


                    // Reconciles sub-modules exactly as the loop above does for top-level modules.
                    foreach (var altModule in viewModel.AltModules)
                    {
                        ModuleDefinitionViewModel modDefViewModel = new ModuleDefinitionViewModel();
                        modDefViewModel.ModuleDefinition.ModuleID = altModule.Id;
                        modDefViewModel.ModuleDefinition.UserRoleID = viewModel.UserRole.UserRoleID;
                        modDefViewModel.ModuleDefinition.AuthorizeDate = DateTime.Now;
                        modDefViewModel.ModuleDefinition.AuthorizeUserID =
                            Convert.ToInt32(Session["MagicUser"].ToString());
                        var definition = db.qmModuleDefinition.FirstOrDefault(moduleDefinition => moduleDefinition.ModuleID == altModule.Id && moduleDefinition.UserRoleID == viewModel.UserRole.UserRoleID);

                        // Modül yetkisi eklenmek isteniyorsa ve daha önce bu yetki için kayıt bulunamamışsa
                        if (altModule.Checked)
                        {
                            if (definition == null)
                            {
                                db.qmModuleDefinition.Add(modDefViewModel.ModuleDefinition);
                                db.Entry(modDefViewModel.ModuleDefinition).State = EntityState.Added;
                                db.SaveChanges();
                                db.qmLog.Add(new qmLog() { Action = "INSERT", ActionDate = DateTime.Now, TableName = "qmModuleDefinition", UserID = Convert.ToInt32(Session["MagicUser"]) });
                                db.SaveChanges();
                            }
                        }

                        // Modül yetkisi silinmek isteniyorsa ve sistemde bu yetki için tanım varsa
                        else
                        {
                            if (definition != null)
                            {
                                db.qmModuleDefinition.Remove(definition);
                                db.Entry(definition).State = EntityState.Deleted;
                                db.SaveChanges();
                                db.qmLog.Add(new qmLog() { Action = "DELETE", ActionDate = DateTime.Now, TableName = "qmModuleDefinition", UserID = Convert.ToInt32(Session["MagicUser"]) });
                                db.SaveChanges();
                            }
                        }
                    }
                }

                // Both successful modes end with a redirect to the list.
                return RedirectToAction("Index");
            }
        }

        /// <summary>
        /// Builds an empty form for a new role, using the same module queries as EditUserRole.
        /// </summary>
        public ActionResult CreateUserRole()
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                UserRoleViewModel viewModel = new UserRoleViewModel();
                // Top-level modules are those whose UpModuleID equals their own ModuleID, ordered
                // by name. Checked is computed in the same database query as an existence test on
                // qmModuleDefinition for the view model's role ID.
                var modules = db.qmModule.OrderBy(mod => mod.ModuleName)
                    .Where(module => module.UpModuleID == module.ModuleID).Select(module => new
                    {
                        Id = module.ModuleID,
                        Name = module.ModuleName,
                        Checked = db.qmModuleDefinition.Any(moduleDefinition => (moduleDefinition.UserRoleID == viewModel.UserRole.UserRoleID) && (moduleDefinition.ModuleID == module.ModuleID))
                    });

                // Enumerating the query runs it here, while the context is still open, and copies
                // each row into a CheckBoxViewModel.
                foreach (var module in modules)
                {
                    viewModel.Modules.Add(new CheckBoxViewModel()
                    {
                        Id = module.Id,
                        Name = module.Name,
                        Checked = module.Checked
                    });
                }

                // queryNumber gives each sub-module a 0-based position in name order across all
                // sub-modules, so the first three get 0, 1 and 2.
                int queryNumber = 0;
                // Sub-modules are the modules whose UpModuleID points to a different module;
                // UpModuleId is carried along so each box records its parent.
                var alts = db.qmModule.OrderBy(mod => mod.ModuleName)
                    .Where(module => module.UpModuleID != module.ModuleID).Select(module => new
                    {
                        Id = module.ModuleID,
                        Name = module.ModuleName,
                        UpModuleId = module.UpModuleID,
                        Checked = db.qmModuleDefinition.Any(moduleDefinition => (moduleDefinition.UserRoleID == viewModel.UserRole.UserRoleID) && (moduleDefinition.ModuleID == module.ModuleID))
                    });

                foreach (var altModule in alts)
                {
                    viewModel.AltModules.Add(new CheckBoxViewModel()
                    {
                        Id = altModule.Id,
                        UpModuleId = altModule.UpModuleId,
                        QueryNumber = queryNumber,
                        Name = altModule.Name,
                        Checked = altModule.Checked
                    });

                    queryNumber += 1;
                }

                return View("Form", viewModel);
            }
        }

        /// <summary>
        /// Loads one role by ID and builds the same two checkbox lists as CreateUserRole, with
        /// boxes checked where a definition row exists for that role.
        /// </summary>
        public ActionResult EditUserRole(int id)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                UserRoleViewModel viewModel = new UserRoleViewModel();
                // SingleOrDefault yields null when no role has this ID.
                viewModel.UserRole = db.qmUserRole.SingleOrDefault(userRole => userRole.UserRoleID == id);

                // OldUserRoleName keeps the stored name so Save can tell whether the user renamed
                // the role.
                if (viewModel.UserRole != null)
                    viewModel.OldUserRoleName = viewModel.UserRole.UserRoleName;

                var modules = db.qmModule.OrderBy(mod => mod.ModuleName)
                    .Where(module => module.UpModuleID == module.ModuleID).Select(module => new
                    {
                        Id = module.ModuleID,
                        Name = module.ModuleName,
                        Checked = db.qmModuleDefinition.Any(moduleDefinition => (moduleDefinition.UserRoleID == viewModel.UserRole.UserRoleID) && (moduleDefinition.ModuleID == module.ModuleID))
                    });


                foreach (var module in modules)
                {
                    viewModel.Modules.Add(new CheckBoxViewModel()
                    {
                        Id = module.Id,
                        Name = module.Name,
                        Checked = module.Checked
                    });
                }

                int queryNumber = 0;
                var alts = db.qmModule.OrderBy(mod => mod.ModuleName)
                    .Where(module => module.UpModuleID != module.ModuleID).Select(module => new
                    {
                        Id = module.ModuleID,
                        Name = module.ModuleName,
                        UpModuleId = module.UpModuleID,
                        Checked = db.qmModuleDefinition.Any(moduleDefinition => (moduleDefinition.UserRoleID == viewModel.UserRole.UserRoleID) && (moduleDefinition.ModuleID == module.ModuleID))
                    });

                foreach (var altModule in alts)
                {
                    viewModel.AltModules.Add(new CheckBoxViewModel()
                    {
                        Id = altModule.Id,
                        UpModuleId = altModule.UpModuleId,
                        QueryNumber = queryNumber,
                        Name = altModule.Name,
                        Checked = altModule.Checked
                    });

                    queryNumber += 1;
                }

                return View("Form", viewModel);
            }
        }

        /// <summary>
        /// Deletes a role in three steps: moves its users to another role, removes its module
        /// definitions, then removes the role itself.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteUserRole(int id)
        {

            using (EvneNoEntities db = new EvneNoEntities())
            {
                // Rol silinmeden önce ilgili role bağlı kullanıcıları bul.
                List<qmUser> users = db.qmUser.Where(user => user.UserRoleID == id).ToList();

                // Daha önceden tanımlanmış ilk rolü kullanıcıya veriyoruz.
                qmUser preDefinedFirstUser = db.qmUser.Where(x => x.UserRoleID != id).FirstOrDefault();
                // Each user gets the UserRoleID of the first user found with a different role and
                // is saved on its own, so the users are reassigned before the role row is removed.
                foreach (var user in users)
                {
                    user.UserRoleID = preDefinedFirstUser.UserRoleID;
                    db.qmUser.Attach(user);
                    db.Entry(user).State = EntityState.Modified;
                    db.SaveChanges();
                }

                // Bağlı olduğu modülleri sil.
                var moduleDefinitions = db.qmModuleDefinition.Where(definition => definition.UserRoleID == id);

                // Remove here only marks each definition for deletion; the rows are deleted by the
                // SaveChanges after the role is removed, together with the role.
                foreach (var moduleDefinition in moduleDefinitions)
                {
                    db.qmModuleDefinition.Remove(moduleDefinition);
                }

                // SingleOrDefault returns null when the ID is unknown and throws if several roles
                // share it.
                qmUserRole userRole = db.qmUserRole.SingleOrDefault(role => role.UserRoleID == id);
                db.qmUserRole.Remove(userRole);
                db.SaveChanges();
                // One DELETE entry is logged for qmUserRole; the removed definitions get no log
                // rows of their own.
                db.qmLog.Add(new qmLog() { Action = "DELETE", ActionDate = DateTime.Now, TableName = "qmUserRole", UserID = Convert.ToInt32(Session["MagicUser"]) });
                db.SaveChanges();
            }
            // Returns the action's default view rather than redirecting to Index as Save does.
            return View();
        }
    }
}
