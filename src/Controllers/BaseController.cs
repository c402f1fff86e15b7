/*
 * Gates every action of derived MVC controllers before it runs. It first checks a user id kept in
 * session, then limits non-public paths to the modules granted to the user's role, and then checks
 * the newest license record against the configured place name, redirecting when a check fails. Any
 * exception raised during these checks is logged to the database and ends in a logout redirect.
 * After an action, an unhandled exception is shown through the Error view. A generic helper copies
 * FluentValidation failures into model state.
 */
using Dorrabex.EvneNo.Web.Domain.Helpers;
using Dorrabex.EvneNo.Web.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using FluentValidation;
using FluentValidation.Internal;
using FluentValidation.Results;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public class BaseController : Controller
    {
        protected override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            try
             {
                #region Route permission
                // With no user id in session the result becomes the Session controller's Logout
                // action; setting filterContext.Result keeps the action from running, but the
                // checks below still execute.
                if (System.Web.HttpContext.Current.Session["MagicUser"] == null)
                {
                    RouteValueDictionary routes = new RouteValueDictionary()
                    {
                    { "action", "Logout" },
                    { "controller", "Session" }
                    };
                    filterContext.Result = new RedirectToRouteResult(routes);
                }
                else
                {
                    // The session value is unboxed as int, so it must have been stored as an int;
                    // zero is treated the same as no user.
                    if (((int)System.Web.HttpContext.Current.Session["MagicUser"]) == 0)
                    {
                        RouteValueDictionary routes = new RouteValueDictionary()
                        {
                        { "action", "Logout" },
                        { "controller", "Session" }
                        };
                        filterContext.Result = new RedirectToRouteResult(routes);
                    }
                    else if (((int)System.Web.HttpContext.Current.Session["MagicUser"]) > 0)
                    {
                        using (EvneNoEntities ctx = new EvneNoEntities())
                        {
                        }

                    }
                }

                // The public list below is matched with List.Contains, which is exact and
                // case-sensitive, so "/home" would not count as "/Home".
                string path = Request.Path;//sayfanın adı
                string actionName = filterContext.ActionDescriptor.ActionName;//işlem adı
                //Herkese açık sayfalar
                List<string> AllowedActions = new List<string>();
                AllowedActions.Add("/Home");
                AllowedActions.Add("/Home/TicketHistory");
                AllowedActions.Add("/Search");
                AllowedActions.Add("/Search/Search");
                AllowedActions.Add("/Profile");
                AllowedActions.Add("/Profile/Index");
                if (!AllowedActions.Contains(path))
                {
                    using (EvneNoEntities ctx = new EvneNoEntities())
                    {
                        //kullanıcı rolüne göre modüller
                        if(Session["MagicUser"] != null)
                        {
                            int userid = Convert.ToInt32(Session["MagicUser"].ToString());
                            var user = ctx.qmUser.SingleOrDefault(usr => usr.UserID == userid);
                            // Module definitions for the user's role, in module id order; the loop
                            // stops at the first module whose path covers the request.
                            var permissions = ctx.qmModuleDefinition.Where(definition => definition.UserRoleID == user.UserRoleID).OrderBy(definition => definition.ModuleID).ToList();
                            bool allowed = false;
                            // The app-relative form, such as "~/Reports/List", is preferred; the
                            // raw request path is used only when it is null.
                            string relativePath = Request.AppRelativeCurrentExecutionFilePath ?? path;
                            foreach (var definition in permissions)
                            {
                                // Example: "~/Reports/List" against module path "/Reports" splits
                                // into [Reports, List] and [Reports], so the first segment matches
                                // and access is allowed.
                                if (IsUnderModulePath(relativePath, definition.qmModule.ModulePath))
                                {
                                    allowed = true;
                                }

                                if (allowed)
                                {
                                    break;
                                }
                            }

                            if (!allowed)
                                Response.Redirect("/Home");
                        }
                    }
                }
                #endregion

                #region lisans
                qmLicense license= new qmLicense();
                qmConfig config = new qmConfig();
                using (EvneNoEntities ctx = new EvneNoEntities())
                {
                    // Only the license with the latest ActivationDate and the first config row are
                    // used.
                    license = ctx.qmLicense.OrderByDescending(x => x.ActivationDate).FirstOrDefault();
                    config = ctx.qmConfig.FirstOrDefault();
                }
                //lisans var mı
                if (license != null && license.LicenseCode != null) 
                {
                    // The decrypted code holds pipe-separated fields, with the place name first
                    // and a date second; a missing field or an unparsable date throws and is
                    // handled by the catch block below.
                    string[] dec = CryptoHelper.Decrypt(license.LicenseCode, "LICENSE_KEY_PLACEHOLDER").Split('|');
                    string PlaceName = dec[0];
                    string add = dec[1];
                    DateTime addDate = Convert.ToDateTime(add);
                    // Before the decoded date is reached, any place name passes; from that moment
                    // the place name must equal the configured one.
                    if (DateTime.Now >= addDate)
                    {
                        if (config.PlaceName != PlaceName)
                        {
                            Session["MagicUser"] = null;//user session silinir böylece route permissiondan pass geçmez
                            Response.Redirect("/Session/Index" + "?err=4");
                        }
                    }
                }
                else
                    Response.Redirect("/Session/Index" + "?err=4");
                #endregion             
                // This is reached only when no check above threw an exception.
                base.OnActionExecuting(filterContext);
            }
            catch (Exception ex)
            {
                // The full exception text is stored under the "SYSTEM CRASH" table name; if saving
                // the log fails, that exception leaves this method.
                using (EvneNoEntities ctx = new EvneNoEntities())
                {
                    //logger
                    ctx.qmLog.Add(new qmLog
                    {
                        Action = ex.ToString(),
                        TableName = "SYSTEM CRASH",
                        ActionDate = DateTime.Now
                    });
                    ctx.SaveChanges();
                    RouteValueDictionary routes = new RouteValueDictionary()
                    {
                    { "action", "Logout" },
                    { "controller", "Session" }
                    };
                    filterContext.Result = new RedirectToRouteResult(routes);
                }
            }
        }

        protected override void OnActionExecuted(ActionExecutedContext context)
        {
            // Only exceptions thrown by the action itself arrive here.
            if (context.Exception != null)
            {
                ViewResult view = new ViewResult()
                {
                    ViewName = "Error"                  
                };

                // The Error view reads the exception from ViewData under "ErrorException"; marking
                // it handled stops it from propagating further.
                view.ViewData = new ViewDataDictionary(new EmptyModelMetadataProvider())
                {
                    {"ErrorException",context.Exception }
                };
         
                context.Result = view;
                context.ExceptionHandled = true;
            }          
            base.OnActionExecuted(context);
        }


        /// <summary>
        /// Compares whole path segments case-insensitively, treating the module path as a prefix;
        /// splitting on both '/' and '~' makes "~/a/b" and "/a/b" equal. "/Rep" does not cover
        /// "~/Reports", and a module path with no segments never matches.
        /// </summary>
        private static bool IsUnderModulePath(string path, string modulePath)
        {
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(modulePath))
                return false;
            char[] separators = new[] { '/', '~' };
            string[] pathSegments = path.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            string[] moduleSegments = modulePath.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            if (moduleSegments.Length == 0 || moduleSegments.Length > pathSegments.Length)
                return false;
            for (int i = 0; i < moduleSegments.Length; i++)
            {
                if (!string.Equals(pathSegments[i], moduleSegments[i], StringComparison.OrdinalIgnoreCase))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Each failure is added to modelState under its property name without clearing earlier
        /// errors, so repeated calls accumulate entries; the return value reflects only this
        /// validation run.
        /// </summary>
        public bool Validate<TViewModel, TValidator>(TViewModel viewModel, TValidator validator, ModelStateDictionary modelState)
            where TValidator : AbstractValidator<TViewModel>
        {
            ValidationResult results = validator.Validate(viewModel);
            foreach (ValidationFailure failure in results.Errors)
            {
                modelState.AddModelError(failure.PropertyName, failure.ErrorMessage);
            }
            return results.IsValid;
        }
    }
}
