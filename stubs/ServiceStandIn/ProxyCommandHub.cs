// Part of the service stand-in (see Program.cs): the remote command hub. A server connects with the
// headers "user" (its account) and "ip" (address_hostname) and calls RegisterServer; a client of the
// same account connecting with the same "ip" header sends it SendCommand(command, parameters).
// Connections of accounts the stand-in does not hold are refused.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;

namespace ServiceStandIn
{
    [HubName("ProxyCommandHub")]
    public class ProxyCommandHub : Hub
    {
        public override Task OnConnected()
        {
            if (!Store.HasAccount(Context.Headers["user"]))
                throw new InvalidOperationException("unknown account");
            return base.OnConnected();
        }

        public override Task OnDisconnected(bool stopCalled)
        {
            Store.UnregisterServer(Context.ConnectionId);
            return base.OnDisconnected(stopCalled);
        }

        public void RegisterServer()
        {
            Store.RegisterServer(Context.Headers["user"], Context.Headers["ip"], Context.ConnectionId, Clients);
        }

        public void SendCommand(string command, Dictionary<string, string> parameters)
        {
            if (!Store.SendCommand(Context.Headers["user"], Context.Headers["ip"], command, parameters))
                throw new InvalidOperationException("no server registered at " + Context.Headers["ip"]);
        }

        public void IsServerAlive_Response(bool alive, string callid)
        {
            Store.AnswerAlive(callid, alive);
        }
    }
}
