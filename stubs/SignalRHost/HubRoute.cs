// Stand-in for the host package Microsoft.AspNet.SignalR.SystemWeb (and the Owin pipeline it
// needs), which is not served here. It hands System.Web requests under the hub path to the hub
// dispatcher of the real Microsoft.AspNet.SignalR.Core, as an OWIN environment. No WebSockets:
// clients fall back to server-sent events or long polling.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Routing;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using Microsoft.AspNet.SignalR.Infrastructure;

namespace SignalRHost
{
    public class HubRoute : IRouteHandler, IRouteConstraint
    {
        private readonly string path;
        private readonly HubConfiguration configuration = new HubConfiguration();

        private HubRoute(string path)
        {
            this.path = path;
            configuration.Resolver.Register(typeof(IProtectedData), () => new Protection());
        }

        /// <summary>Serves the hubs under the path ("signalr" serves /signalr and /signalr/hubs).</summary>
        public static void Map(RouteCollection routes, string path)
        {
            var handler = new HubRoute(path);
            var incomingOnly = new RouteValueDictionary { { "incoming", handler } };
            routes.Insert(0, new Route(path, null, incomingOnly, handler));
            routes.Insert(0, new Route(path + "/{*operation}", null, incomingOnly, handler));
        }

        /// <summary>The hub routes serve requests but never make the program's links.</summary>
        public bool Match(HttpContextBase httpContext, Route route, string parameterName, RouteValueDictionary values, RouteDirection routeDirection)
        {
            return routeDirection == RouteDirection.IncomingRequest;
        }

        public IHttpHandler GetHttpHandler(RequestContext requestContext)
        {
            return new Handler(this);
        }

        private class Handler : HttpTaskAsyncHandler
        {
            private readonly HubRoute route;

            public Handler(HubRoute route)
            {
                this.route = route;
            }

            public override async Task ProcessRequestAsync(HttpContext context)
            {
                var dispatcher = new HubDispatcher(route.configuration);
                dispatcher.Initialize(route.configuration.Resolver);
                var environment = Environment(context, "/" + route.path);
                await dispatcher.ProcessRequest(environment);
                ((ResponseStream)environment["owin.ResponseBody"]).Start();
            }
        }

        private static IDictionary<string, object> Environment(HttpContext context, string pathBase)
        {
            HttpRequest request = context.Request;
            string basePath = (request.ApplicationPath.TrimEnd('/') + pathBase);
            var requestHeaders = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            foreach (string name in request.Headers)
                requestHeaders[name] = request.Headers.GetValues(name);
            var responseHeaders = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            var environment = new Dictionary<string, object>(StringComparer.Ordinal);
            environment["owin.Version"] = "1.0";
            // This token never fires here, whereas the Microsoft.Owin.Host.SystemWeb host signals
            // owin.CallCancelled when the client disconnects.
            environment["owin.CallCancelled"] = CancellationToken.None;
            environment["owin.RequestMethod"] = request.HttpMethod;
            environment["owin.RequestScheme"] = request.Url.Scheme;
            environment["owin.RequestProtocol"] = request.ServerVariables["SERVER_PROTOCOL"] ?? "HTTP/1.1";
            environment["owin.RequestPathBase"] = basePath;
            environment["owin.RequestPath"] = request.Path.Substring(Math.Min(basePath.Length, request.Path.Length));
            environment["owin.RequestQueryString"] = request.Url.Query.TrimStart('?');
            environment["owin.RequestHeaders"] = requestHeaders;
            environment["owin.RequestBody"] = request.InputStream;
            environment["owin.ResponseHeaders"] = responseHeaders;
            environment["owin.ResponseBody"] = new ResponseStream(context.Response, environment);
            environment["server.User"] = context.User != null && context.User.Identity != null ? context.User : null;
            environment["server.RemoteIpAddress"] = request.UserHostAddress;
            environment["host.AppName"] = request.ApplicationPath;
            // This token never fires either, whereas that host signals host.OnAppDisposing when
            // the application shuts down.
            environment["host.OnAppDisposing"] = CancellationToken.None;
            context.Response.BufferOutput = false;
            return environment;
        }

        /// <summary>Protects connection tokens as the System.Web host does, with the data-protection API.</summary>
        private class Protection : IProtectedData
        {
            public string Protect(string data, string purpose)
            {
                byte[] secret = ProtectedData.Protect(Encoding.UTF8.GetBytes(data), Encoding.UTF8.GetBytes(purpose), DataProtectionScope.CurrentUser);
                return Convert.ToBase64String(secret);
            }

            public string Unprotect(string protectedValue, string purpose)
            {
                byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(protectedValue), Encoding.UTF8.GetBytes(purpose), DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(data);
            }
        }

        /// <summary>Sends the OWIN status and headers before the first byte, then writes through.</summary>
        private class ResponseStream : Stream
        {
            private readonly HttpResponse response;
            private readonly IDictionary<string, object> environment;
            private bool started;

            public ResponseStream(HttpResponse response, IDictionary<string, object> environment)
            {
                this.response = response;
                this.environment = environment;
            }

            public void Start()
            {
                if (started) return;
                started = true;
                object status;
                if (environment.TryGetValue("owin.ResponseStatusCode", out status))
                    response.StatusCode = (int)status;
                foreach (var header in (IDictionary<string, string[]>)environment["owin.ResponseHeaders"])
                {
                    if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                        response.ContentType = header.Value[0];
                    else
                        foreach (string value in header.Value)
                            response.AppendHeader(header.Key, value);
                }
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                Start();
                response.OutputStream.Write(buffer, offset, count);
            }

            public override void Flush()
            {
                Start();
                response.Flush();
            }

            public override bool CanRead { get { return false; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return true; } }
            public override long Length { get { throw new NotSupportedException(); } }
            public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
            public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
            public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
            public override void SetLength(long value) { throw new NotSupportedException(); }
        }
    }
}
