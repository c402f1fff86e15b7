/*
 * Manages user accounts in an MVC site: lists active users, serves one Form view for both creating
 * and editing, saves that form, soft-deletes users, and uploads and browses profile pictures. Each
 * action opens its own EvneNoEntities context and fills the view model with what the Form view
 * needs: role options for a dropdown and one checkbox per branch. EditUser puts the current
 * username and stored password on the view model, and Save compares against them to decide whether
 * to check the username again and whether to hash the password. Each successful create, update or
 * delete also writes a qmLog row tagged with the id held in Session["MagicUser"].
 */
using Dorrabex.EvneNo.Web.Domain.Helpers;
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using Dorrabex.EvneNo.Web.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.IO;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public class UserController : BaseController
    {
        // GET: Users
        public ActionResult Index()
        {
            using (var db = new EvneNoEntities())
            {
                // Only users that are not soft-deleted are listed, ordered by id. ToList runs the
                // queries before the context is disposed, so the view receives loaded lists.
                var userList = db.qmUser.Where(user => user.IsDeleted == false)
                    .OrderBy(user => user.UserID).ToList();
                var roleList = db.qmUserRole.ToList();

                ViewBag.data = userList;
                ViewBag.roles = roleList;
            }

            return View();
        }

        public ActionResult CreateUser()
        {
            using (var db = new EvneNoEntities())  
            {
                // This starts from a fresh view model, and Save treats a posted UserID of 0 as a
                // new user.
                var viewModel = new UserViewModel();
                var roles = db.qmUserRole.ToList();
                viewModel.Roles = roles.Select(role => new SelectListItem()
                {
                    Value = role.UserRoleID.ToString(),
                    Text = role.UserRoleName,
                    Selected = (role.UserRoleID == viewModel.User.UserRoleID)
                }).ToList();

                var branchs = db.qmBranch.OrderBy(branch => branch.BranchName)
                    .Select(branch => new { BranchID = branch.BranchID, BranchName = branch.BranchName, 
                        Checked = db.qmUserBranch.Where(userBranches => userBranches.UserID == viewModel.User.UserID).Any() }).ToList();

                // Each branch becomes one checkbox in BranchDefinitions, sorted by branch name.
                // Save walks this list to create or remove user-branch links.
                foreach (var branch in branchs)
                {          
                    viewModel.BranchDefinitions.Add(new CheckBoxViewModel()
                    {
                        Id = branch.BranchID,
                        Name = branch.BranchName,
                        Checked = branch.Checked
                    });
                }

                return View("Form", viewModel);
            }
        }

        // GET: Users ID: 1
        public ActionResult EditUser(int id)
        {
            using (var db = new EvneNoEntities())
            {
                var viewModel = new UserViewModel();
                viewModel.User = db.qmUser.SingleOrDefault(user => user.UserID == id);
                var roles = db.qmUserRole.ToList();
                viewModel.Roles = roles.Select(role => new SelectListItem()
                {
                    Value = role.UserRoleID.ToString(),
                    Text = role.UserRoleName,
                    Selected = (role.UserRoleID == viewModel.User.UserRoleID)
                }).ToList();

                if (viewModel.User != null)
                {
                    // These values are kept on the view model so that Save can tell whether the
                    // username or password was changed.
                    viewModel.OldUserName = viewModel.User.Username;
                    viewModel.OldPassword = viewModel.User.Password;
                }

                // A branch is checked when a qmUserBranch row already links it to this user, so
                // the form opens showing the current assignments.
                var branchs = db.qmBranch.OrderBy(branch => branch.BranchName)
                    .Select(branch => new { BranchID = branch.BranchID, BranchName = branch.BranchName,
                        Checked = db.qmUserBranch.Where(userBranches => userBranches.UserID == viewModel.User.UserID && userBranches.BranchID == branch.BranchID).Any() }).ToList();

                foreach (var branch in branchs)
                {
                    viewModel.BranchDefinitions.Add(new CheckBoxViewModel()
                    {
                        Id = branch.BranchID,
                        Name = branch.BranchName,
                        Checked = branch.Checked
                    });
                }

                return View("Form", viewModel);
            }  
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult DeleteUser(int id)
        {
            using (var db = new EvneNoEntities())
            {
                // A user that a terminal connection still references is not deleted. The caller
                // receives the JSON string "hasConnection" instead of "deleted".
                var terminalConnection = db.qmTerminalConnection.SingleOrDefault(terminalCon => terminalCon.UserID == id);
                var message = "";

                if (terminalConnection != null)
                {
                    message = "hasConnection";
                    return Json(message, JsonRequestBehavior.AllowGet);
                }
                else
                {
                    message = "deleted";
                    var user = db.qmUser.SingleOrDefault(usr => usr.UserID == id);
                    // The delete is soft: the row stays in the table, and IsDeleted hides it from
                    // Index and from the username checks in Save.
                    user.IsDeleted = true;
                    db.qmUser.Attach(user);
                    db.Entry(user).State = System.Data.Entity.EntityState.Modified;

                    db.SaveChanges();

                    // The audit row is saved separately, after the user change has succeeded.
                    // Convert.ToInt32 turns a missing session value into 0.
                    db.qmLog.Add(new qmLog
                    {
                        Action = "DELETE",
                        ActionDate = DateTime.Now,
                        TableName = "qmUser",
                        UserID = Convert.ToInt32(Session["MagicUser"])
                    });
                    db.SaveChanges();
                    return Json(message, JsonRequestBehavior.AllowGet);
                }
            }
        }

        [HttpPost]
        public ActionResult Save(UserViewModel viewModel)
        {
            using (var db = new EvneNoEntities())
            {
                // Roles are rebuilt before validation so that every early return to the Form view
                // still has dropdown options.
                var roles = db.qmUserRole.ToList();
                viewModel.Roles = roles.Select(role => new SelectListItem()
                {
                    Value = role.UserRoleID.ToString(),
                    Text = role.UserRoleName,
                    Selected = (role.UserRoleID == viewModel.User.UserRoleID)
                }).ToList();

                // When validation fails, the same form is shown again with the posted values.
                var validation = Validate(viewModel, new Domain.Validators.UserValidator(), ModelState);

                if (!validation)
                {
                    return View("Form", viewModel);
                }

                // UserID 0 marks a new user and a positive id marks an existing one. Any other
                // value skips both branches and goes straight to the redirect.
                if (viewModel.User.UserID == 0)
                {
                    viewModel.User.IsDeleted = false;
                    // Only users that are not deleted block a username, so a name freed by a soft
                    // delete can be used again.
                    var usr = db.qmUser.SingleOrDefault(user => user.Username == viewModel.User.Username && user.IsDeleted == false);

                    if (usr != null)
                    {
                        ViewBag.Error = "This user has added system before. You can update users information right ";
                        ViewBag.Entity = usr;
                        return View("Form", viewModel);

                    }
                    viewModel.User.CreatedUserID = Convert.ToInt32(Session["MagicUser"]);
                    viewModel.User.CreationDate = DateTime.Now;
                    // A user created without a chosen picture gets the default profile image path.
                    if (string.IsNullOrEmpty(viewModel.User.ProfilePicture))
                        viewModel.User.ProfilePicture = "/Upload/Profile/evneno.png";
                    viewModel.User.Password = UserHelper.HashPassword(viewModel.User.Password);

                    db.qmUser.Add(viewModel.User);
                    db.Entry(viewModel.User).State = System.Data.Entity.EntityState.Added;
                    // Saving here first puts the database-generated UserID on viewModel.User, and
                    // the branch links below need that id.
                    db.SaveChanges();

                    foreach (var branch in viewModel.BranchDefinitions)
                    {
                        var userBranch = new UserBranchViewModel();
                        userBranch.UserBranch.UserID = viewModel.User.UserID;
                        userBranch.UserBranch.BranchID = branch.Id;
                        userBranch.UserBranch.CreationDate = DateTime.Now;
                        if (Session["MagicUser"] != null)
                            userBranch.UserBranch.CreatedUserID = Convert.ToInt32(Session["MagicUser"].ToString());

                        // For a new user, only checked branches create rows. The lookup keeps the
                        // same user and branch pair from being linked twice.
                        if (branch.Checked)
                        {
                            var existingUserBranch = db.qmUserBranch.SingleOrDefault(branchs => branchs.UserID == viewModel.User.UserID && branchs.BranchID == branch.Id);

                            if (existingUserBranch == null)
                            {
                                db.qmUserBranch.Add(userBranch.UserBranch);
                                db.Entry(userBranch.UserBranch).State = System.Data.Entity.EntityState.Added;
                            }
                        }
                    }
                    // All new branch links are saved in one call, before the audit row is added.
                    db.SaveChanges();

                    db.qmLog.Add(new qmLog
                    {
                        Action = "INSERT",
                        ActionDate = DateTime.Now,
                        TableName = "qmUser",
                        UserID = Convert.ToInt32(Session["MagicUser"])
                    });
                    db.SaveChanges();
                }
                else if(viewModel.User.UserID > 0)
                {
                    // The username is checked for uniqueness again only when it differs from the
                    // name captured in EditUser.
                    if (viewModel.OldUserName != viewModel.User.Username)
                    {
                        var userEntity = db.qmUser.SingleOrDefault(user => user.Username == viewModel.User.Username
                        && user.IsDeleted == false);

                        if (userEntity != null)
                        {
                            ViewBag.Error = "This username has already taken before. ";
                            ViewBag.Entity = userEntity;
                            return View("Form", viewModel);
                        }
                    }

                    foreach (var branch in viewModel.BranchDefinitions)
                    {
                        var userBranch = new UserBranchViewModel();
                        userBranch.UserBranch.UserID = viewModel.User.UserID;
                        userBranch.UserBranch.BranchID = branch.Id;
                        userBranch.UserBranch.CreationDate = DateTime.Now;
                        if (Session["MagicUser"] != null)
                            userBranch.UserBranch.CreatedUserID = Convert.ToInt32(Session["MagicUser"].ToString());

                        // This brings the branch links in line with the checkboxes. A checked
                        // branch with no link gets one added, an unchecked branch with a link has
                        // it removed, and other cases are left alone. For example, unticking a
                        // branch the user already had deletes just that one link.
                        var entity = db.qmUserBranch.SingleOrDefault(branchs => branchs.UserID == viewModel.User.UserID && branchs.BranchID == branch.Id);

                        if (branch.Checked)
                        {
                            if (entity == null)
                            {
                                db.qmUserBranch.Add(userBranch.UserBranch);
                                db.Entry(userBranch.UserBranch).State = System.Data.Entity.EntityState.Added;
                            }
                        }
                        else
                        {
                            if (entity != null)
                            {
                                db.qmUserBranch.Remove(entity);
                                db.Entry(entity).State = System.Data.Entity.EntityState.Deleted;
                            }
                        }
                    }

                    // OldPassword holds the stored hash. If the posted value still equals it, the
                    // hash is kept; any other value is treated as a new plain password and hashed.
                    if (viewModel.OldPassword != viewModel.User.Password)
                        viewModel.User.Password = UserHelper.HashPassword(viewModel.User.Password);

                    // The posted user is attached and marked Modified, so its columns are written
                    // from the posted values. The pending branch adds and removals are saved in
                    // the same SaveChanges call.
                    db.qmUser.Attach(viewModel.User);
                    db.Entry(viewModel.User).State = System.Data.Entity.EntityState.Modified;

                    db.SaveChanges();

                    db.qmLog.Add(new qmLog
                    {
                        Action = "UPDATE",
                        ActionDate = DateTime.Now,
                        TableName = "qmUser",
                        UserID = Convert.ToInt32(Session["MagicUser"])
                    });
                    db.SaveChanges();
                }

                // Every successful create or update ends on the user list.
                return RedirectToAction("Index");
            }
        }

        public ActionResult ImageBrowser()
        {
            // Every file in the profile upload folder is handed to the browser view.
            var dir = new DirectoryInfo(Server.MapPath("~/Upload/Profile"));
            var fileList = dir.GetFiles().ToList();
            ViewBag.filelist = fileList;

            return View();
        }

        [HttpPost]
        public ActionResult ImageBrowser(HttpPostedFileBase file, string refferance)
        {
            // A missing or empty upload, or a file whose extension no image decoder lists, is
            // ignored without a message. Either way, the browser page is shown again.
            if (file != null && file.ContentLength > 0)
            {
                var fileName = Path.GetFileName(file.FileName);
                var extension = Path.GetExtension(fileName);
                if (IsImageExtension(extension))
                {
                    // The stored name is a new GUID plus the original extension, so two uploads
                    // with the same name do not overwrite each other and the client's file name is
                    // not used on disk.
                    fileName = Guid.NewGuid().ToString() + extension;
                    string path = Path.Combine(Server.MapPath("~/Upload/Profile"), fileName);
                    file.SaveAs(path);
                }
            }

            // refferance is passed on as a route value so the redirected browser page receives it
            // again.
            return RedirectToAction("ImageBrowser", "User", new { @refferance = refferance });
        }

        /// <summary>
        /// Accepts an extension only when one of the installed GDI+ image decoders lists it.
        /// Decoder extension lists are semicolon-separated patterns, so ".jpg" becomes "*.jpg" and
        /// matches an entry such as "*.JPG", ignoring case. A null list counts as empty, and an
        /// empty extension is rejected.
        /// </summary>
        private static bool IsImageExtension(string extension)
        {
            if (string.IsNullOrEmpty(extension))
                return false;

            var pattern = "*" + extension;
            return System.Drawing.Imaging.ImageCodecInfo.GetImageDecoders()
                .SelectMany(codec => (codec.FilenameExtension ?? string.Empty).Split(';'))
                .Any(ext => string.Equals(ext.Trim(), pattern, StringComparison.OrdinalIgnoreCase));
        }
    }
}
