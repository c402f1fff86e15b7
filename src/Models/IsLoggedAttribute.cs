using System;
using System.Web.Mvc;
using System.Web.Routing;

namespace Dorrabex.EvneNo.Web.Models
{
    /// <summary>
    /// Session check only: a request whose session holds no "MagicUser" is sent to the login
    /// page (Session/Index). No licence or module check is made here.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
    public class IsLoggedAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // A request without session state counts as not logged in.
            var session = filterContext.HttpContext.Session;
            if (session == null || session["MagicUser"] == null)
            {
                RouteValueDictionary routes = new RouteValueDictionary()
                {
                    { "action", "Index" },
                    { "controller", "Session" }
                };
                filterContext.Result = new RedirectToRouteResult(routes);
                return;
            }

            base.OnActionExecuting(filterContext);
        }
    }
}
