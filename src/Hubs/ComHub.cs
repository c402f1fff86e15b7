/*
 * SignalR hub that broadcasts text messages to every connected client and keeps a process-wide
 * list of the names of connected clients. The connect, reconnect and disconnect overrides resolve
 * a name through `GetClientId`, add or remove it under a lock, and then announce the event to all
 * clients through `Send` as "CONNECTED-", "RECONNECTED-" or "DISCONNECTED-" followed by the name.
 */
using Microsoft.AspNet.SignalR;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dorrabex.EvneNo.Web.Hubs
{
    public class ComHub : Hub
    {
        /// <summary>
        /// Static, so one list is shared by every hub instance. Each access locks on it, and each
        /// name is held at most once.
        /// </summary>
        public static List<string> Users = new List<string>();

        public void Send(string message)
        {
            Clients.All.sendMessage(message);
        }

        public void InterSend(string message)
        {
            Clients.All.sendInterMessage(message);
        }

        public override Task OnConnected()
        {
            string name = GetClientId();
            lock (Users)
            {
                if (Users.IndexOf(name) == -1)
                {
                    Users.Add(name);
                }
            }
            Send("CONNECTED-" + name);
            return base.OnConnected();
        }

        public override Task OnReconnected()
        {
            string name = GetClientId();
            lock (Users)
            {
                if (Users.IndexOf(name) == -1)
                {
                    Users.Add(name);
                }
            }
            Send("RECONNECTED-" + name);
            return base.OnReconnected();
        }

        public override Task OnDisconnected(bool stopCalled)
        {
            string name = GetClientId();
            lock (Users)
            {
                if (Users.IndexOf(name) > -1)
                {
                    Users.Remove(name);
                }
            }
            Send("DISCONNECTED-" + name);

            return base.OnDisconnected(stopCalled);
        }

        /// <summary>
        /// Uses the `UserName` query-string value when present. A missing, empty or whitespace-only
        /// value falls back to the connection id, so for example `?UserName=%20` yields the
        /// connection id rather than a blank name.
        /// </summary>
        public string GetClientId()
        {
            string clientId = "";
            if (Context.QueryString["UserName"] != null)
            {
                clientId = Context.QueryString["UserName"];
            }
            if (String.IsNullOrEmpty(clientId.Trim()))
            {
                clientId = Context.ConnectionId;
            }

            return clientId;
        }
    }
}
