/*
 * Drives the hosted program's actions from tests in two ways: a full request through HttpRuntime,
 * or a direct call that builds an HttpContext with a new in-process session and route data,
 * creates the controller, calls the action lambda and executes its result so the Razor view writes
 * into a StringWriter. Page gathers what came out: body text, redirect location, status code,
 * result object and the context. The static User sets the session's MagicUser for every later
 * direct call, so a test that changes it sets it back to 1.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.SessionState;

namespace Dorrabex.EvneNo.Web.Tests.Harness
{
    /// <summary>What an action gave: the rendered text, the redirect, the result object.</summary>
    public class Page
    {
        public string Body;
        public string Redirect;
        public int Status;
        public ActionResult Result;
        public HttpContext Context;
    }

    /// <summary>
    /// Builds an HttpContext with a session, creates the controller with its ControllerContext,
    /// calls the action directly and executes its result, so the real Razor view renders.
    /// </summary>
    public static class Site
    {
        /// <summary>
        /// Adds to SimpleWorkerRequest a chosen verb, a preloaded form body and an optional cookie
        /// header, so one class serves both GET and POST.
        /// </summary>
        private class WorkerRequest : SimpleWorkerRequest
        {
            private readonly string verb;
            private readonly byte[] body;

            private readonly string cookie;

            /// <summary>
            /// SimpleWorkerRequest takes the page relative to the application root, so the leading
            /// slash is trimmed: "/Home/Index" becomes "Home/Index".
            /// </summary>
            public WorkerRequest(string page, string query, TextWriter output, string verb, byte[] body, string cookie = null)
                : base(page.TrimStart('/'), query, output)
            {
                this.verb = verb;
                this.body = body;
                this.cookie = cookie;
            }

            public override string GetHttpVerbName() { return verb; }

            /// <summary>
            /// A body is always sent as a URL-encoded form with its byte length; every other header
            /// falls back to the base class.
            /// </summary>
            public override string GetKnownRequestHeader(int index)
            {
                if (body != null && index == HeaderContentType) return "application/x-www-form-urlencoded";
                if (body != null && index == HeaderContentLength) return body.Length.ToString();
                if (cookie != null && index == HeaderCookie) return cookie;
                return base.GetKnownRequestHeader(index);
            }

            public override byte[] GetPreloadedEntityBody() { return body; }
            /// <summary>
            /// The whole body is handed over at once, so ASP.NET reads the form from the preloaded
            /// bytes.
            /// </summary>
            public override bool IsEntireEntityBodyIsPreloaded() { return body != null; }
        }

        /// <summary>The signed-in user of the next calls (Session["MagicUser"]); null for none.</summary>
        public static int? User = 1;

        /// <summary>A full request through the ASP.NET pipeline (routing, filters and all); a form makes it a POST.</summary>
        public static string Request(string path, string query = "", NameValueCollection form = null)
        {
            var output = new StringWriter();
            // Runs routing, filters and the real handler; the response text is whatever the
            // program wrote into output. No session or MagicUser is set here.
            HttpRuntime.ProcessRequest(new WorkerRequest(path, query, output, form == null ? "GET" : "POST", Body(form)));
            return output.ToString();
        }

        public static Page Get<TController>(Func<TController, ActionResult> action, string path, string query = "", string cookie = null)
            where TController : Controller, new()
        {
            return Call(action, path, query, null, cookie);
        }

        public static Page Post<TController>(Func<TController, ActionResult> action, string path, NameValueCollection form, string query = "", string cookie = null)
            where TController : Controller, new()
        {
            // A null form becomes an empty one, so Post always makes a POST, even with no fields.
            return Call(action, path, query, form ?? new NameValueCollection(), cookie);
        }

        /// <summary>
        /// Reads the arguments as name, value pairs; an odd last name has no value and is dropped,
        /// so ("a","1","b") gives only a=1.
        /// </summary>
        public static NameValueCollection Form(params string[] pairs)
        {
            var form = new NameValueCollection();
            for (int i = 0; i + 1 < pairs.Length; i += 2)
                form.Add(pairs[i], pairs[i + 1]);
            return form;
        }

        /// <summary>
        /// Encodes the form as name=value pairs joined by "&amp;", each part URL-encoded: a key "x"
        /// with values "1 2" and "3" gives "x=1+2&amp;x=3". A null form gives a null body, which
        /// marks a GET.
        /// </summary>
        private static byte[] Body(NameValueCollection form)
        {
            if (form == null)
                return null;
            var text = new StringBuilder();
            foreach (string key in form)
                foreach (string value in form.GetValues(key))
                    text.Append(text.Length == 0 ? "" : "&").Append(HttpUtility.UrlEncode(key)).Append('=').Append(HttpUtility.UrlEncode(value));
            return Encoding.UTF8.GetBytes(text.ToString());
        }

        private static Page Call<TController>(Func<TController, ActionResult> action, string path, string query, NameValueCollection form, string cookie = null)
            where TController : Controller, new()
        {
            var output = new StringWriter();
            var http = new HttpContext(new WorkerRequest(path, query, output, form == null ? "GET" : "POST", Body(form), cookie));
            // Each call gets its own empty session with a 20-minute timeout, so no session value
            // survives from one call to the next.
            SessionStateUtility.AddHttpSessionStateToContext(http, new HttpSessionStateContainer("test", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            // With User null the session holds no MagicUser, as for a visitor who is not signed
            // in.
            if (User != null)
                http.Session["MagicUser"] = User.Value;
            // As MvcHandler does before any action: request validation turns lazy (per value read), so a
            // [ValidateInput(false)] post with markup still renders a page whose layout reads Request.Form.
            Type.GetType("Microsoft.Web.Infrastructure.DynamicValidationHelper.ValidationUtility, Microsoft.Web.Infrastructure, Version=1.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35", true)
                .GetMethod("EnableDynamicValidation").Invoke(null, new object[] { http });
            // The action and its view may read HttpContext.Current; the finally block clears it so
            // no later code sees this request.
            HttpContext.Current = http;
            try
            {
                var routeData = new RouteData();
                // Route values come from the path alone: "/Home/TicketHistory" gives controller
                // "Home", action "TicketHistory", and "/KioskDesigner/" gives action "Index".
                string[] segments = path.Trim('/').Split('/');
                routeData.Values["controller"] = segments[0];
                routeData.Values["action"] = segments.Length > 1 ? segments[1] : "Index";
                var controller = new TController();
                var requestContext = new RequestContext(new HttpContextWrapper(http), routeData);
                controller.ControllerContext = new ControllerContext(requestContext, controller);
                // Uses the global route table, so generated links such as
                // "/KioskDesigner/EditDesign?DesignID=5" follow the program's registered routes.
                controller.Url = new UrlHelper(requestContext, RouteTable.Routes);
                var page = new Page { Context = http };
                // The action runs first and its result executes afterwards; a null result skips
                // rendering and leaves the body empty.
                page.Result = action(controller);
                if (page.Result != null)
                    page.Result.ExecuteResult(controller.ControllerContext);
                // Flushing writes the buffered response into output before its text is taken.
                http.Response.Flush();
                page.Body = output.ToString();
                page.Redirect = http.Response.RedirectLocation;
                page.Status = http.Response.StatusCode;
                return page;
            }
            finally
            {
                HttpContext.Current = null;
            }
        }
    }
}
