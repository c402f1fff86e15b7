/*
 * Shows and updates the signed-in user's own profile, finding the user by the ID kept in the
 * session under "MagicUser". The GET loads that user row into a ProfileViewModel. The POST reloads
 * the stored row and copies only FullName, Gender and CorporateNumber from the form onto it. It
 * then either checks the old password and stores a new hashed one, or validates the profile alone.
 * Each successful branch saves the user row, then adds a qmLog entry in a second save and
 * redirects back to the GET.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Dorrabex.EvneNo.Web.Models;
using System.Web.Security;
using System.Dynamic;
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using Dorrabex.EvneNo.Web.Domain.Validators;
using Dorrabex.EvneNo.Web.Domain.Helpers;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public class ProfileController : BaseController
    {
        public ActionResult Index()
        {
            using (var db = new EvneNoEntities())
            {
                var viewModel = new ProfileViewModel();
                // The session value holds the user ID as text, and Single throws if no user row
                // has that ID.
                var userId = Convert.ToInt32(Session["MagicUser"].ToString());

                viewModel.User = db.qmUser
                    .Single(user => user.UserID == userId);

                return View(viewModel);
            }
           
        }

        [HttpPost]
        public ActionResult Index(ProfileViewModel viewModel)
        {
            using (var db = new EvneNoEntities())
            {
                var userId = Convert.ToInt32(Session["MagicUser"].ToString());
                // Only three fields come from the form, so Password and the other columns keep
                // their stored values. The row is loaded untracked, so the later Attach and
                // Modified state are what mark it for saving.
                var stored = db.qmUser.AsNoTracking().Single(user => user.UserID == userId);
                stored.FullName = viewModel.User.FullName;
                stored.Gender = viewModel.User.Gender;
                stored.CorporateNumber = viewModel.User.CorporateNumber;
                // From here the view and validators work on the stored row, so they see the stored
                // password hash rather than posted values.
                viewModel.User = stored;

                // A non-empty old password picks the password-change branch; otherwise only the
                // profile fields are validated and saved.
                if (!string.IsNullOrEmpty(viewModel.OldPassword))
                {
                    // The typed old password is hashed before comparing, because the stored
                    // Password holds the output of UserHelper.HashPassword.
                    viewModel.OldPassword = UserHelper.HashPassword(viewModel.OldPassword);
                    if (viewModel.User.Password != viewModel.OldPassword)
                    {
                        ViewBag.Error = "Please ensure you have entered your password correctly";
                        return View(viewModel);
                    }

                    //Check Password Strength
                    var validator = new ChangePasswordValidator();
                    var isValid = Validate(viewModel, validator, ModelState);

                    // Both the validator result and any model-binding errors must pass before the
                    // new password is saved.
                    if (!isValid || !ModelState.IsValid)
                    {
                        return View(viewModel);
                    }

                    viewModel.User.Password = UserHelper.HashPassword(viewModel.Password);
                    db.qmUser.Attach(viewModel.User);
                    // Modified state writes every column of the row back, including the ones taken
                    // unchanged from the stored row.
                    db.Entry(viewModel.User).State = System.Data.Entity.EntityState.Modified;
                    db.SaveChanges();

                    // The log entry is saved in a second call after the user update, so if the
                    // first save throws, no log row is written.
                    db.qmLog.Add(new qmLog
                    {
                        Action = "UPDATE",
                        ActionDate = DateTime.Now,
                        TableName = "qmUser (Password Changed) [Owner]",
                        UserID = Convert.ToInt32(Session["MagicUser"])
                    });
                    db.SaveChanges();
                }
                else
                {
                    var isValid = Validate(viewModel, new ProfileValidator(), ModelState);

                    if (!isValid)
                    {
                        return View(viewModel);
                    }

                    db.qmUser.Attach(viewModel.User);
                    db.Entry(viewModel.User).State = System.Data.Entity.EntityState.Modified;
                    db.SaveChanges();

                    db.qmLog.Add(new qmLog
                    {
                        Action = "UPDATE",
                        ActionDate = DateTime.Now,
                        TableName = "qmUser (No Password Change) [Owner]",
                        UserID = Convert.ToInt32(Session["MagicUser"])
                    });
                    db.SaveChanges();
                }

                // Redirecting after the post means a browser refresh reloads the page instead of
                // resubmitting the form.
                return RedirectToAction("Index");
            }
      
        }

    }

}
